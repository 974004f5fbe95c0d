/*
 * Shows a dialog that collects a new project's name and folder, plus a description and
 * abbreviation for two of the project kinds, then builds the project file path from them. The
 * constructor fills in localized labels and, for other project kinds, hides the description and
 * abbreviation fields and shrinks the form. Clicking OK validates the input, creating the folder
 * if needed, and picks a file extension by section. The dialog then closes only if no file with
 * that name exists yet. The FormClosing handler turns the isConfirmed flag into the dialog result,
 * so callers read ProjectPath, ProjectDescription and ProjectAbbreviation only after an OK result.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormNewProject : System.Windows.Forms.Form
{
	private FormMain formMain;

	/// <summary>
	/// Set to true only in btnOK_Click once the target files are known not to exist; every other
	/// way of closing leaves it false and yields Cancel.
	/// </summary>
	private bool isConfirmed;

	internal string ProjectPath;

	private ReportSection section;

	internal string ProjectDescription;

	internal string ProjectAbbreviation;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label label1;

	private CaptionTextBox txtName;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private CaptionTextBox txtLocation;

	private System.Windows.Forms.Label lblFolder;

	private StyledToolbar barOpen;

	private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;

	private System.Windows.Forms.Label lblDesc;

	private CaptionTextBox txtDesc;

	private CaptionTextBox txtAbbr;

	private System.Windows.Forms.Label lblAbbr;

	public FormNewProject(FormMain mainForm, ReportSection projectSection)
	{
		this.section = projectSection;
		this.formMain = mainForm;
		this.Owner = this.formMain;
		this.InitializeComponent();
		FormMain.ApplyButtonTheme(this);
		this.label1.Text = Localizer2.GetLocalizedString("22");
		this.btnOK.Text = Localizer2.GetLocalizedString("880");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.lblFolder.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
		this.lblDesc.Text = Localizer2.GetLocalizedString("888");
		this.Text = Localizer2.GetLocalizedString("889");
		this.lblAbbr.Text = Localizer2.GetLocalizedString("8476");
		this.txtAbbr.Text = string.Empty;
		this.isConfirmed = false;
		// Only sections Value0 and Value1 use a description and abbreviation. For the others, the
		// buttons move up to the description label's Y (100), so the client height becomes 100 +
		// 23 + 12 = 135.
		if (this.section != ReportSection.Value0 && projectSection != ReportSection.Value1)
		{
			this.lblDesc.Visible = false;
			this.txtDesc.Visible = false;
			this.lblAbbr.Visible = false;
			this.txtAbbr.Visible = false;
			this.btnOK.Location = new System.Drawing.Point(this.btnOK.Location.X, this.lblDesc.Location.Y);
			this.btnCancel.Location = new System.Drawing.Point(this.btnCancel.Location.X, this.lblDesc.Location.Y);
			base.ClientSize = new System.Drawing.Size(base.ClientSize.Width, this.btnCancel.Bounds.Bottom + 12);
		}
		LayoutHelpers.AlignRightOf(this.barOpen, this.txtLocation);
	}

	private void btnCancel_Click(object sender, System.EventArgs e)
	{
		base.Close();
	}

	private void FormNewProject_Load(object sender, System.EventArgs e)
	{
		// Starts from the folder stored on the main form, which optionsPopupCommand_Click updates
		// whenever a folder is picked.
		this.txtLocation.Text = this.formMain.string_49;
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("890");
		this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("891");
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		base.ActiveControl = this.txtName;
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, focusing the offending box: a trimmed
	/// non-empty name, a name without invalid file name characters, a non-empty location, and then
	/// the folder itself. A missing folder is created here, before OK checks for existing files, so
	/// it stays even if the dialog is later cancelled.
	/// </summary>
	private bool ValidateInput()
	{
		string name = this.txtName.Text;
		if (name != null)
		{
			name = name.Trim();
		}
		if (string.IsNullOrEmpty(name))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("892") + "\r\n\r\n" + Localizer2.GetLocalizedString("893"), System.Windows.Forms.MessageBoxIcon.Hand);
			this.txtName.Focus();
			this.txtName.SelectAll();
			return false;
		}
		if (!FormNewProject.IsValidFileName(name))
		{
			return false;
		}
		if (string.IsNullOrEmpty(this.txtLocation.Text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("894"), System.Windows.Forms.MessageBoxIcon.Hand);
			this.txtLocation.Focus();
			this.txtLocation.SelectAll();
			return false;
		}
		if (!System.IO.Directory.Exists(this.txtLocation.Text))
		{
			try
			{
				System.IO.Directory.CreateDirectory(this.txtLocation.Text);
			}
			catch (System.Exception ex)
			{
				FormMessage.ShowTextWithIcon(ex.Message, System.Windows.Forms.MessageBoxIcon.Hand);
				this.txtLocation.Focus();
				this.txtLocation.SelectAll();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Shows its own message naming the first offending character, in the order
	/// GetInvalidFileNameChars returns them, so callers only need to return false. An empty name
	/// fails with no message.
	/// </summary>
	internal static bool IsValidFileName(string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			return false;
		}
		char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
		foreach (char c in invalidFileNameChars)
		{
			if (fileName.IndexOf(c) >= 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10068"), c), System.Windows.Forms.MessageBoxIcon.Hand);
				return false;
			}
		}
		return true;
	}

	private void btnOK_Click(object sender, System.EventArgs e)
	{
		// When method_0 reports true, help is shown instead and nothing is validated or created.
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		if (!this.ValidateInput())
		{
			return;
		}
		string name = this.txtName.Text.Trim();
		string companionPath = null;
		// For example, name "Site" in C:\P gives C:\P\Site.inp with companion C:\P\Site.chi for
		// Value0/Value1. Value2 gives .rap and Value3 gives .tsp, but only while
		// FormMain.IsNetworkLoaded. Any other case shows message 895 and leaves the dialog open.
		switch (this.section)
		{
		case ReportSection.Value0:
		case ReportSection.Value1:
			companionPath = System.IO.Path.Combine(this.txtLocation.Text, name + ".chi");
			this.ProjectPath = System.IO.Path.Combine(this.txtLocation.Text, name + ".inp");
			this.ProjectDescription = this.txtDesc.Text;
			this.ProjectAbbreviation = this.txtAbbr.Text;
			break;
		default:
			if (FormMain.IsNetworkLoaded)
			{
				switch (this.section)
				{
				case ReportSection.Value2:
					this.ProjectPath = System.IO.Path.Combine(this.txtLocation.Text, name + ".rap");
					break;
				case ReportSection.Value3:
					this.ProjectPath = System.IO.Path.Combine(this.txtLocation.Text, name + ".tsp");
					break;
				default:
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("895"), System.Windows.Forms.MessageBoxIcon.Hand);
					return;
				}
				break;
			}
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("895"), System.Windows.Forms.MessageBoxIcon.Hand);
			return;
		}
		// Accepts only when neither the project file nor, where one applies, the companion file
		// already exists.
		if (!System.IO.File.Exists(this.ProjectPath) && (companionPath == null || !System.IO.File.Exists(companionPath)))
		{
			this.isConfirmed = true;
			base.Close();
			return;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("896"), this.txtName.Text), System.Windows.Forms.MessageBoxIcon.Hand);
		this.txtName.Focus();
		this.txtName.SelectAll();
	}

	private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		// When SelectFile returns true, the chosen folder is in txtLocation. It is saved on the
		// main form and in the registry under General/New Project Folder, so later dialogs start
		// there.
		if (this.formMain.GetPOIStore().SelectFile(Localizer2.GetLocalizedString("897"), this.txtLocation, null, this, null))
		{
			this.formMain.string_49 = this.txtLocation.Text;
			AppHelpers.WriteRegistryString(null, "General", "New Project Folder", this.formMain.string_49);
		}
	}

	/// <summary>
	/// Runs on every close, including the Cancel button, Escape and the title bar close box, and
	/// replaces any result set earlier.
	/// </summary>
	private void FormNewProject_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		if (this.isConfirmed)
		{
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
			return;
		}
		base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Several texts set here, including the abbreviation's sample text, are replaced by the
	/// constructor's localized strings or cleared right after this call.
	/// </summary>
	private void InitializeComponent()
	{
		this.label1 = new System.Windows.Forms.Label();
		this.txtName = new CaptionTextBox();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.txtLocation = new CaptionTextBox();
		this.lblFolder = new System.Windows.Forms.Label();
		this.barOpen = new StyledToolbar();
		this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblDesc = new System.Windows.Forms.Label();
		this.txtDesc = new CaptionTextBox();
		this.txtAbbr = new CaptionTextBox();
		this.lblAbbr = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(12, 19);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(38, 13);
		this.label1.TabIndex = 0;
		this.label1.Text = "Name:";
		this.txtName.Caption = null;
		this.txtName.SetPasteFilterEnabled(false);
		this.txtName.Location = new System.Drawing.Point(106, 19);
		this.txtName.Name = "txtName";
		this.txtName.Size = new System.Drawing.Size(294, 18);
		this.txtName.TabIndex = 1;
		this.btnOK.Location = new System.Drawing.Point(250, 291);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(102, 23);
		this.btnOK.TabIndex = 8;
		this.btnOK.Text = "Create Project";
		this.btnOK.Click += new System.EventHandler(btnOK_Click);
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(358, 291);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.Click += new System.EventHandler(btnCancel_Click);
		this.txtLocation.Caption = null;
		this.txtLocation.SetPasteFilterEnabled(false);
		this.txtLocation.Location = new System.Drawing.Point(106, 45);
		this.txtLocation.Name = "txtLocation";
		this.txtLocation.Size = new System.Drawing.Size(294, 18);
		this.txtLocation.TabIndex = 2;
		this.lblFolder.AutoSize = true;
		this.lblFolder.Location = new System.Drawing.Point(12, 47);
		this.lblFolder.Name = "lblFolder";
		this.lblFolder.Size = new System.Drawing.Size(51, 13);
		this.lblFolder.TabIndex = 4;
		this.lblFolder.Text = "Location:";
		this.barOpen.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1] { this.optionsPopupCommand });
		this.barOpen.HasGripper = false;
		this.barOpen.Location = new System.Drawing.Point(406, 37);
		this.barOpen.Name = "barOpen";
		this.barOpen.Size = new System.Drawing.Size(34, 34);
		this.barOpen.Tag = "";
		this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(optionsPopupCommand_Click);
		this.lblDesc.AutoSize = true;
		this.lblDesc.Location = new System.Drawing.Point(12, 100);
		this.lblDesc.Name = "lblDesc";
		this.lblDesc.Size = new System.Drawing.Size(92, 13);
		this.lblDesc.TabIndex = 16;
		this.lblDesc.Text = "Description (Title):";
		this.txtDesc.AcceptsReturn = true;
		this.txtDesc.Caption = null;
		this.txtDesc.SetPasteFilterEnabled(false);
		this.txtDesc.Location = new System.Drawing.Point(15, 116);
		this.txtDesc.Multiline = true;
		this.txtDesc.Name = "txtDesc";
		this.txtDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.txtDesc.Size = new System.Drawing.Size(418, 169);
		this.txtDesc.TabIndex = 4;
		this.txtAbbr.Caption = null;
		this.txtAbbr.SetPasteFilterEnabled(false);
		this.txtAbbr.Location = new System.Drawing.Point(106, 71);
		this.txtAbbr.Name = "txtAbbr";
		this.txtAbbr.Size = new System.Drawing.Size(78, 18);
		this.txtAbbr.TabIndex = 3;
		this.txtAbbr.Text = "abcdefghijklmn";
		this.lblAbbr.AutoSize = true;
		this.lblAbbr.Location = new System.Drawing.Point(12, 73);
		this.lblAbbr.Name = "lblAbbr";
		this.lblAbbr.Size = new System.Drawing.Size(51, 13);
		this.lblAbbr.TabIndex = 19;
		this.lblAbbr.Text = "Location:";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(445, 326);
		base.Controls.Add(this.txtAbbr);
		base.Controls.Add(this.lblAbbr);
		base.Controls.Add(this.txtDesc);
		base.Controls.Add(this.lblDesc);
		base.Controls.Add(this.barOpen);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.txtLocation);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.lblFolder);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.txtName);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormNewProject";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "New Project";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormNewProject_FormClosing);
		base.Load += new System.EventHandler(FormNewProject_Load);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
