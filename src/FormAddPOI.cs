/*
 * Edits the PoiEntry placed in the internal poi field, pointing it either at a file path or at
 * inline HTML. The load handler copies poi into the controls and shows the matching input. OK
 * validates the name and the chosen input, writes them back into poi and sets accepted, which the
 * closing handler turns into DialogResult.OK. Browse and New note fill in the path and name, and
 * remember their folders in user settings slots 7 and 6. Three flags make the first mouse click in
 * each text box select all of its text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using PCSWMM;

public class FormAddPOI : HelpAwareForm
{
	/// <summary>
	/// Set only by a successful OK, so closing through Cancel, Escape or the close box never yields
	/// DialogResult.OK.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// Must be assigned before OK is pressed, because OK writes into it without a null check; the
	/// load handler just leaves the controls empty when it is null.
	/// </summary>
	internal PoiEntry poi;

	private FormMain formMain;

	/// <summary>
	/// Each of these three flags turns true after the first click in its box, and any of the three
	/// boxes resets all of them on Enter.
	/// </summary>
	private bool htmlSelected;

	private bool filePathSelected;

	private bool nameSelected;

	private IContainer components;

	private Nevron.UI.WinForm.Controls.NButton btnBrowse;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private CaptionTextBox txtFilePath;

	private Nevron.UI.WinForm.Controls.NRadioButton optFile;

	private Nevron.UI.WinForm.Controls.NRadioButton optHTML;

	private CaptionTextBox txtHTML;

	private CaptionTextBox txtName;

	private Label label2;

	private Nevron.UI.WinForm.Controls.NButton btnNewRTF;

	public FormAddPOI(FormMain mainForm)
	{
		HelpTopic = 163;
		formMain = mainForm;
		base.Owner = mainForm;
		InitializeComponent();
		btnBrowse.Text = Localizer2.GetLocalizedString("19");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		optFile.Text = Localizer2.GetLocalizedString("20");
		optHTML.Text = Localizer2.GetLocalizedString("21");
		label2.Text = Localizer2.GetLocalizedString("22");
		btnNewRTF.Text = Localizer2.GetLocalizedString("23");
		base.Text = Localizer2.GetLocalizedString("24");
		base.ShowIcon = false;
		FormMain.ApplyTheme(this);
		// Widens the button leftwards so its right edge stays fixed: a text width plus gap of 110
		// against a width of 75 gives num 35, so X moves left by 35 and the width grows to 110.
		int num = AppHelpers.MeasureTextWidth(btnNewRTF.Text, btnNewRTF.Font) + LayoutHelpers.ControlGap;
		if (num > btnNewRTF.Width)
		{
			num -= btnNewRTF.Width;
			btnNewRTF.Location = new Point(btnNewRTF.Location.X - num, btnNewRTF.Location.Y);
			btnNewRTF.Width += num;
		}
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// The name is checked first, and every failed check returns before poi is touched, so poi
		// only changes when all input is valid.
		if (txtName.Text != null && !(txtName.Text == ""))
		{
			if (optFile.Checked)
			{
				if (txtFilePath.Text != null && !(txtFilePath.Text == ""))
				{
					// The HTML field of poi is left as it was; Source alone decides which of the
					// two values applies.
					poi.FilePath = txtFilePath.Text;
					poi.Source = PoiEntry.PoiSource.File;
				}
				else
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("26"), MessageBoxIcon.Hand);
					txtFilePath.Focus();
					return;
				}
			}
			else
			{
				if (txtHTML.Text == null || txtHTML.Text == "")
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("27"), MessageBoxIcon.Hand);
					txtHTML.Focus();
					return;
				}
				poi.HTML = txtHTML.Text;
				poi.Source = PoiEntry.PoiSource.Html;
			}
			poi.Name = txtName.Text;
			// Called only after Source, the path or HTML, and Name have all been written.
			poi.UpdateMediaType();
			accepted = true;
			Close();
			return;
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("25"), MessageBoxIcon.Hand);
		txtName.Focus();
	}

	private void FormAddPOI_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			// Only the OK case is set here; the Cancel button gets DialogResult.Cancel from the
			// designer code.
			base.DialogResult = DialogResult.OK;
		}
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		string directoryName = txtFilePath.Text;
		// Starts in the folder of the current path if there is one, otherwise in the last folder
		// stored in slot 7.
		if (directoryName != null && directoryName != "")
		{
			directoryName = Path.GetDirectoryName(directoryName);
			openFileDialog.InitialDirectory = directoryName;
		}
		else
		{
			directoryName = formMain.GetUserSettings().GetLastFolder(7);
			if (!string.IsNullOrEmpty(directoryName))
			{
				openFileDialog.InitialDirectory = directoryName;
			}
		}
		if (openFileDialog.ShowDialog() == DialogResult.OK)
		{
			txtFilePath.Text = openFileDialog.FileName;
			formMain.GetUserSettings().SetLastFolder(7, Path.GetDirectoryName(openFileDialog.FileName));
			optFile.Checked = true;
			// The file name without its extension becomes the default name, selected so typing
			// replaces it.
			txtName.Text = Path.GetFileNameWithoutExtension(txtFilePath.Text);
			txtName.SelectAll();
			txtName.Focus();
		}
		openFileDialog.Dispose();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void FormAddPOI_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		if (poi != null)
		{
			txtName.Text = poi.Name;
			if (poi.Source == PoiEntry.PoiSource.File)
			{
				optFile.Checked = true;
				txtFilePath.Text = poi.FilePath;
				ShowFileInput();
			}
			else
			{
				optHTML.Checked = true;
				txtHTML.Text = poi.HTML;
				ShowHtmlInput();
			}
			// The title format is given an empty string and the entry's EntityID.
			Text = string.Format(Localizer2.GetLocalizedString("28"), string.Empty, poi.EntityID);
		}
	}

	private void ShowHtmlInput()
	{
		txtHTML.Visible = true;
		txtFilePath.Visible = false;
		btnBrowse.Visible = false;
		btnNewRTF.Visible = false;
	}

	private void ShowFileInput()
	{
		txtHTML.Visible = false;
		txtFilePath.Visible = true;
		btnBrowse.Visible = true;
		btnNewRTF.Visible = true;
	}

	private void btnNewRTF_Click(object sender, EventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = "Rich Text Format (*.rtf)|*.rtf|All files (*.*)|*.*";
			string initialDirectory = formMain.GetUserSettings().GetLastFolder(6);
			if (!string.IsNullOrEmpty(initialDirectory))
			{
				saveFileDialog.InitialDirectory = initialDirectory;
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				initialDirectory = saveFileDialog.FileName;
				formMain.GetUserSettings().SetLastFolder(6, Path.GetDirectoryName(initialDirectory));
				// Example: "notes" becomes "notes.rtf", "notes.RTF" is kept, and "notes.txt"
				// becomes "notes.txt.rtf".
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(initialDirectory), ".rtf"))
				{
					initialDirectory += ".rtf";
				}
				// An existing file is kept as is. Only a missing file gets an empty RTF document,
				// and a write failure returns without changing the path or name.
				if (!File.Exists(initialDirectory))
				{
					System.Windows.Forms.RichTextBox richTextBox = new System.Windows.Forms.RichTextBox();
					richTextBox.Text = "";
					try
					{
						richTextBox.SaveFile(initialDirectory);
					}
					catch (Exception ex)
					{
						FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
						return;
					}
				}
				txtFilePath.Text = initialDirectory;
				txtName.Text = Path.GetFileNameWithoutExtension(txtFilePath.Text);
				txtName.SelectAll();
				txtName.Focus();
				// Switches to the file input if the HTML option was selected.
				optFile.Checked = true;
			}
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, null);
		}
		finally
		{
			saveFileDialog.Dispose();
			saveFileDialog = null;
		}
	}

	/// <summary>
	/// Ignores the Checked value, so it runs on both checking and unchecking.
	/// </summary>
	private void optFile_CheckedChanged(object sender, EventArgs e)
	{
		ShowFileInput();
	}

	private void optHTML_CheckedChanged(object sender, EventArgs e)
	{
		ShowHtmlInput();
	}

	private void txtName_MouseClick(object sender, MouseEventArgs e)
	{
		if (!nameSelected)
		{
			txtName.SelectAll();
			nameSelected = true;
		}
	}

	private void txtHTML_MouseClick(object sender, MouseEventArgs e)
	{
		if (!htmlSelected)
		{
			txtHTML.SelectAll();
			htmlSelected = true;
		}
	}

	private void txtFilePath_MouseClick(object sender, MouseEventArgs e)
	{
		if (!filePathSelected)
		{
			txtFilePath.SelectAll();
			filePathSelected = true;
		}
	}

	/// <summary>
	/// Shared Enter handler for all three text boxes.
	/// </summary>
	private void txtName_Enter(object sender, EventArgs e)
	{
		htmlSelected = false;
		filePathSelected = false;
		nameSelected = false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// txtHTML and txtFilePath share one location, so the show methods swap them by visibility.
	/// optFile starts checked.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddPOI));
		btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		txtFilePath = new CaptionTextBox();
		optFile = new Nevron.UI.WinForm.Controls.NRadioButton();
		optHTML = new Nevron.UI.WinForm.Controls.NRadioButton();
		txtHTML = new CaptionTextBox();
		txtName = new CaptionTextBox();
		label2 = new Label();
		btnNewRTF = new Nevron.UI.WinForm.Controls.NButton();
		SuspendLayout();
		btnBrowse.Location = new System.Drawing.Point(268, 121);
		btnBrowse.Name = "btnBrowse";
		btnBrowse.Size = new System.Drawing.Size(75, 23);
		btnBrowse.TabIndex = 6;
		btnBrowse.Text = "&Browse...";
		btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
		btnOK.Location = new System.Drawing.Point(187, 175);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 7;
		btnOK.Text = "&OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(268, 175);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 8;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		txtFilePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		txtFilePath.Location = new System.Drawing.Point(24, 97);
		txtFilePath.Name = "txtFilePath";
		txtFilePath.Size = new System.Drawing.Size(319, 18);
		txtFilePath.TabIndex = 3;
		txtFilePath.MouseClick += new System.Windows.Forms.MouseEventHandler(txtFilePath_MouseClick);
		txtFilePath.Enter += new System.EventHandler(txtName_Enter);
		optFile.ButtonProperties.BorderOffset = 2;
		optFile.Checked = true;
		optFile.Location = new System.Drawing.Point(24, 76);
		optFile.Name = "optFile";
		optFile.Size = new System.Drawing.Size(104, 17);
		optFile.TabIndex = 1;
		optFile.TabStop = true;
		optFile.Text = "File/URL";
		optFile.CheckedChanged += new System.EventHandler(optFile_CheckedChanged);
		optHTML.ButtonProperties.BorderOffset = 2;
		optHTML.Location = new System.Drawing.Point(143, 76);
		optHTML.Name = "optHTML";
		optHTML.Size = new System.Drawing.Size(144, 17);
		optHTML.TabIndex = 2;
		optHTML.Text = "HTML code";
		optHTML.CheckedChanged += new System.EventHandler(optHTML_CheckedChanged);
		txtHTML.Location = new System.Drawing.Point(24, 97);
		txtHTML.Multiline = true;
		txtHTML.Name = "txtHTML";
		txtHTML.Size = new System.Drawing.Size(319, 65);
		txtHTML.TabIndex = 4;
		txtHTML.MouseClick += new System.Windows.Forms.MouseEventHandler(txtHTML_MouseClick);
		txtHTML.Enter += new System.EventHandler(txtName_Enter);
		txtName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		txtName.Location = new System.Drawing.Point(24, 41);
		txtName.Name = "txtName";
		txtName.Size = new System.Drawing.Size(319, 18);
		txtName.TabIndex = 0;
		txtName.MouseClick += new System.Windows.Forms.MouseEventHandler(txtName_MouseClick);
		txtName.Enter += new System.EventHandler(txtName_Enter);
		label2.AutoSize = true;
		label2.Location = new System.Drawing.Point(21, 25);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(38, 13);
		label2.TabIndex = 24;
		label2.Text = "Name:";
		btnNewRTF.Location = new System.Drawing.Point(187, 121);
		btnNewRTF.Name = "btnNewRTF";
		btnNewRTF.Size = new System.Drawing.Size(75, 23);
		btnNewRTF.TabIndex = 5;
		btnNewRTF.Text = "&New note...";
		btnNewRTF.Click += new System.EventHandler(btnNewRTF_Click);
		AcceptButton = btnOK;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new System.Drawing.Size(367, 210);
		Controls.Add(txtName);
		Controls.Add(btnNewRTF);
		Controls.Add(btnBrowse);
		Controls.Add(label2);
		Controls.Add(txtFilePath);
		Controls.Add(optHTML);
		Controls.Add(optFile);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		Controls.Add(txtHTML);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormAddPOI";
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "Add Document";
		Load += new System.EventHandler(FormAddPOI_Load);
		FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormAddPOI_FormClosing);
		ResumeLayout(false);
		PerformLayout();
	}
}
