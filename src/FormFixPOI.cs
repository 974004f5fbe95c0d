/*
 * A dialog that repairs missing file paths of POI entries held by FormMain. The user gives a new
 * folder, and btnOK tries each missing file's name in that folder, only for entries with MediaType
 * 0. With chkAll checked it also strips the trailing folder names that the old and new paths
 * share, then rebases missing files found under the old ancestor onto the new one. FormClosing
 * turns fixApplied into the DialogResult, and callers read documentsChanged to learn whether any
 * entry was rewritten. The static lastLocation carries the chosen folder from one dialog to the
 * next.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;

public class FormFixPOI : Form
{
	/// <summary>
	/// Static, so it outlives the dialog: seeded from Options on first use and overwritten by every
	/// successful fix.
	/// </summary>
	private static string lastLocation;

	private FormMain formMain;

	/// <summary>
	/// Gains a trailing backslash in btnOK and, with chkAll, is replaced by the shared ancestor
	/// path, so it differs from the constructor argument afterwards.
	/// </summary>
	private string oldFolder;

	/// <summary>
	/// Set only after a fix pass finishes; FormClosing maps it to DialogResult.
	/// </summary>
	private bool fixApplied;

	/// <summary>
	/// Becomes true when any FilePath is reassigned; internal so the caller can check it after the
	/// dialog closes.
	/// </summary>
	internal bool documentsChanged;

	private NCommand optionsPopupCommand;

	private IContainer components;

	private StyledToolbar barOpen;

	private NCommand pageCommandOne;

	private CaptionTextBox txtLocation;

	private Label label3;

	private Label label1;

	private NButton btnCancel;

	private NButton btnOK;

	private NCheckBox chkAll;

	private PictureBox picBox;

	private Label lblFolder;

	private Label lblNotes;

	public FormFixPOI(FormMain mainForm, string folder)
	{
		this.Owner = mainForm;
		formMain = mainForm;
		oldFolder = folder;
		InitializeComponent();
		label3.Text = Localizer2.GetLocalizedString("183");
		label1.Text = Localizer2.GetLocalizedString("184");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnOK.Text = Localizer2.GetLocalizedString("185");
		chkAll.Text = Localizer2.GetLocalizedString("186");
		Text = Localizer2.GetLocalizedString("187");
		// Once lastLocation is set, later dialogs ignore the saved option.
		if (lastLocation == null && mainForm.Options != null)
		{
			lastLocation = mainForm.Options.LastDocumentFolder;
		}
		txtLocation.Text = lastLocation;
		barOpen.TabStop = false;
		barOpen.TabStop = false;
		lblFolder.Text = folder;
		lblNotes.Text = Localizer2.GetLocalizedString("188");
		picBox.BackgroundImage = Resources.find48;
		picBox.BackgroundImageLayout = ImageLayout.Center;
		FormMain.ApplyDefaultFont(this);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		fixApplied = false;
		documentsChanged = false;
		pageCommandOne.Click += pageCommandOne_Click;
		FormClosing += FormFixPOI_FormClosing;
		// Added after InitializeComponent; clicking it copies the old folder into the text box.
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.ImageInfo.Image = Resources.copy24;
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		barOpen.Commands.Add(optionsPopupCommand);
	}

	/// <summary>
	/// Overrides whatever DialogResult the closing button set, so every close, including the
	/// window's X or an error path, reports Cancel unless a fix pass completed.
	/// </summary>
	private void FormFixPOI_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (fixApplied)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		txtLocation.Text = oldFolder;
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		formMain.GetPOIStore().SelectFile(Localizer2.GetLocalizedString("189"), txtLocation, null, this, null);
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			string text = txtLocation.Text;
			if (text != null)
			{
				text = text.Trim();
			}
			// A blank or nonexistent folder shows message 190 and leaves the dialog open.
			if (!string.IsNullOrEmpty(text) && Directory.Exists(text))
			{
				// Both folders must end in a backslash so the comparison and the concatenation
				// below line up, e.g. "C:\Docs" becomes "C:\Docs\" and a file becomes "C:\Docs\"
				// plus its name.
				if (!oldFolder.EndsWith("\\"))
				{
					oldFolder += "\\";
				}
				if (!text.EndsWith("\\"))
				{
					text += "\\";
				}
				lastLocation = text;
				int num = 0;
				for (int i = 0; i < formMain.GetPOIs().Count; i++)
				{
					PoiEntry poi = formMain.GetPOIs()[i];
					// Existing files are skipped; only missing files of MediaType 0 are
					// retargeted.
					if (poi == null || poi.MediaType != 0)
					{
						continue;
					}
					string text2 = formMain.GetPOIs()[i].FilePath;
					if (File.Exists(text2))
					{
						continue;
					}
					string text3 = Path.GetDirectoryName(text2);
					if (!text3.EndsWith("\\"))
					{
						text3 += "\\";
					}
					// Unchecked, only files whose folder equals the old folder qualify; checked,
					// every missing file is tried by name in the new folder.
					if (!(AppHelpers.EqualsIgnoreCaseTrimmed(text3, oldFolder) || chkAll.Checked))
					{
						continue;
					}
					text2 = text + Path.GetFileName(text2);
					// Reassigned only when the candidate exists, so num counts real repairs.
					if (File.Exists(text2))
					{
						poi.FilePath = text2;
						documentsChanged = true;
						num++;
					}
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(oldFolder);
				DirectoryInfo directoryInfo2 = new DirectoryInfo(text);
				bool flag = false;
				// Climbs both paths while their last folder names match: old "C:\A\Proj\Docs\" and
				// new "D:\B\Proj\Docs\" end at "C:\A" and "D:\B".
				if (chkAll.Checked)
				{
					while (AppHelpers.EqualsIgnoreCaseTrimmed(directoryInfo.Name, directoryInfo2.Name) && directoryInfo.Parent != null && directoryInfo2.Parent != null)
					{
						directoryInfo = directoryInfo.Parent;
						directoryInfo2 = directoryInfo2.Parent;
						flag = true;
						oldFolder = directoryInfo.FullName;
						text = directoryInfo2.FullName;
					}
				}
				// Runs only if at least one level was climbed; a missing "C:\A\Proj\Sub\f.pdf"
				// becomes "D:\B\Proj\Sub\f.pdf", keeping its relative subpath.
				if (flag)
				{
					for (int i = 0; i < formMain.GetPOIs().Count; i++)
					{
						PoiEntry poi = formMain.GetPOIs()[i];
						if (poi == null || poi.MediaType != 0)
						{
							continue;
						}
						string text2 = formMain.GetPOIs()[i].FilePath;
						if (!File.Exists(text2) && text2.StartsWith(oldFolder, StringComparison.InvariantCultureIgnoreCase))
						{
							text2 = text + text2.Substring(oldFolder.Length);
							if (File.Exists(text2))
							{
								poi.FilePath = text2;
								documentsChanged = true;
								num++;
							}
						}
					}
				}
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("191"), num), MessageBoxIcon.Asterisk);
				// Must precede Close so FormClosing reports OK.
				fixApplied = true;
				Close();
			}
			else
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
			}
		}
		catch (Exception ex)
		{
			// The form stays open and fixApplied is unchanged.
			AppHelpers.ShowErrorDialog(ex, null);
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
		barOpen = new StyledToolbar();
		pageCommandOne = new NCommand();
		txtLocation = new CaptionTextBox();
		label3 = new Label();
		label1 = new Label();
		btnCancel = new NButton();
		btnOK = new NButton();
		chkAll = new NCheckBox();
		picBox = new PictureBox();
		lblFolder = new Label();
		lblNotes = new Label();
		((System.ComponentModel.ISupportInitialize)picBox).BeginInit();
		SuspendLayout();
		barOpen.Commands.AddRange(new NCommand[1] { pageCommandOne });
		barOpen.CommandSize = new System.Drawing.Size(24, 24);
		barOpen.HasGripper = false;
		barOpen.ImageSize = new System.Drawing.Size(24, 24);
		barOpen.Location = new System.Drawing.Point(520, 109);
		barOpen.Name = "barOpen";
		barOpen.Size = new System.Drawing.Size(34, 34);
		barOpen.Tag = "";
		pageCommandOne.Properties.ImageInfo.Image = Resources.openProject24;
		txtLocation.Caption = null;
		txtLocation.SetPasteFilterEnabled(false);
		txtLocation.Location = new System.Drawing.Point(123, 117);
		txtLocation.Name = "txtLocation";
		txtLocation.Size = new System.Drawing.Size(391, 18);
		txtLocation.TabIndex = 1;
		label3.AutoSize = true;
		label3.Location = new System.Drawing.Point(29, 119);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(72, 13);
		label3.TabIndex = 8;
		label3.Text = "New location:";
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(29, 72);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(66, 13);
		label1.TabIndex = 5;
		label1.Text = "Old location:";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(322, 184);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "Cancel";
		btnCancel.Click += btnCancel_Click;
		btnOK.Location = new System.Drawing.Point(241, 184);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "Fix";
		btnOK.Click += btnOK_Click;
		chkAll.ButtonProperties.BorderOffset = 2;
		chkAll.Location = new System.Drawing.Point(32, 152);
		chkAll.Name = "chkAll";
		chkAll.Size = new System.Drawing.Size(271, 17);
		chkAll.TabIndex = 2;
		chkAll.Text = "Try to fix similar broken document links";
		picBox.Location = new System.Drawing.Point(32, 12);
		picBox.Name = "picBox";
		picBox.Size = new System.Drawing.Size(48, 48);
		picBox.TabIndex = 20;
		picBox.TabStop = false;
		lblFolder.Location = new System.Drawing.Point(120, 72);
		lblFolder.Name = "lblFolder";
		lblFolder.Size = new System.Drawing.Size(434, 38);
		lblFolder.TabIndex = 23;
		lblFolder.Text = "place holder";
		lblNotes.AutoSize = true;
		lblNotes.BackColor = System.Drawing.Color.Transparent;
		lblNotes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblNotes.Location = new System.Drawing.Point(86, 28);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new System.Drawing.Size(83, 16);
		lblNotes.TabIndex = 40;
		lblNotes.Text = "place holder";
		AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(638, 219);
		base.Controls.Add(lblNotes);
		base.Controls.Add(lblFolder);
		base.Controls.Add(picBox);
		base.Controls.Add(chkAll);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(barOpen);
		base.Controls.Add(txtLocation);
		base.Controls.Add(label3);
		base.Controls.Add(label1);
		FormBorderStyle = FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		base.Name = "FormFixPOI";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		((System.ComponentModel.ISupportInitialize)picBox).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
