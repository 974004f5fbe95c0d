/*
 * Dialog that builds or edits one interface-file line of the form KEYWORD TYPE "path" in a
 * caller's list box. KEYWORD is SAVE or USE, and TYPE is one of the FileTypeKeywords. In edit
 * mode, Load splits the selected line into its three fields and fills the controls from them.
 * Choosing INFLOWS or OUTFLOWS forces USE or SAVE respectively and locks both options. OK writes
 * the rebuilt line back, either replacing the selected item or appending a new one. The form's
 * DialogResult becomes OK only on that path.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

public class FormFileSelector : Form
{
	private const int AddMode = 0;

	private const int EditMode = 1;

	public static readonly string[] UseSaveKeywords = new string[] { "USE", "SAVE" };

	/// <summary>
	/// Order must match the indices used in the Load switch: RAINFALL is 0 and OUTFLOWS is 5.
	/// </summary>
	public static readonly string[] FileTypeKeywords = new string[] { "RAINFALL", "RUNOFF", "RDII", "HOTSTART", "INFLOWS", "OUTFLOWS" };

	private OpenFileDialog openFileDialog;

	private SaveFileDialog saveFileDialog;

	private NListBox listBox;

	/// <summary>
	/// Either AddMode or EditMode. Any other value leaves the controls at their defaults on load,
	/// and OK then changes nothing in the list.
	/// </summary>
	private int mode;

	/// <summary>
	/// Set only by a successful OK, and turned into DialogResult.OK while the form closes.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// Not set by the constructor. The browse handler reads its location paths, so the caller must
	/// assign it before Browse is used.
	/// </summary>
	internal FormMain mainForm;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private Label label24;

	private Label label1;

	private NRadioButton optUse;

	private NRadioButton optSave;

	private CaptionTextBox txtFileName;

	private NButton btnBrowse;

	private ItemGridControl cmbFileType;

	public FormFileSelector(NListBox targetList, int selectorMode, Form owner)
	{
		listBox = targetList;
		base.Owner = owner;
		mode = selectorMode;
		InitializeComponent();
		FormMain.ApplyButtonTheme(this);
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("32");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("66");
		label24.Text = Localizer2.GetLocalizedString("174");
		label1.Text = Localizer2.GetLocalizedString("175");
		((Control)optUse).Text = Localizer2.GetLocalizedString("176");
		((Control)optSave).Text = Localizer2.GetLocalizedString("177");
		((Control)btnBrowse).Text = Localizer2.GetLocalizedString("178");
		Text = Localizer2.GetLocalizedString("179");
		BackColor = NUIManager.Palette.Control;
		openFileDialog = new OpenFileDialog();
		saveFileDialog = new SaveFileDialog();
		accepted = false;
	}

	private void FormFileSelector_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		cmbFileType.items.Clear();
		cmbFileType.items.AddTexts(FileTypeKeywords);
		cmbFileType.SelectedIndex(0);
		// In add mode the selection is reset to RAINFALL with SAVE and an empty file name.
		if (mode == AddMode)
		{
			cmbFileType.SelectedIndex(0);
			optSave.Checked = true;
			txtFileName.Text = "";
		}
		else if (mode == EditMode && listBox.SelectedIndex >= 0)
		{
			string line = listBox.Items[listBox.SelectedIndex].Text;
			List<string> fields = new List<string>();
			int fieldCount = 0;
			AppHelpers.SplitQuotedFields(line, ref fields, ref fieldCount);
			// A valid line has exactly three fields, for example USE, RAINFALL and a file path.
			// Any other count reports the line and leaves the controls unfilled.
			if (fieldCount != 3)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("180") + line, MessageBoxIcon.Hand);
				return;
			}
			// An unrecognised type keeps the RAINFALL selection made above.
			switch (fields[1])
			{
			case "RAINFALL":
				cmbFileType.SelectedIndex(0);
				break;
			case "RUNOFF":
				cmbFileType.SelectedIndex(1);
				break;
			case "RDII":
				cmbFileType.SelectedIndex(2);
				break;
			case "HOTSTART":
				cmbFileType.SelectedIndex(3);
				break;
			case "INFLOWS":
				cmbFileType.SelectedIndex(4);
				break;
			case "OUTFLOWS":
				cmbFileType.SelectedIndex(5);
				break;
			}
			// A first field that is neither USE nor SAVE leaves the option buttons as they are.
			if (fields[0] == "USE")
			{
				optUse.Checked = true;
			}
			else
			{
				if (fields[0] == "SAVE")
				{
					optSave.Checked = true;
				}
			}
			txtFileName.Text = fields[2];
		}
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		// A type outside the switch leaves the filter empty.
		string filter = "";
		string fileType = cmbFileType.Text;
		switch (fileType)
		{
		case "RAINFALL":
			filter = "Rainfall files (*.RFF)|*.RFF|All files|*.*";
			break;
		case "RUNOFF":
			filter = "Runoff files (*.ROF)|*.ROF|All files|*.*";
			break;
		case "RDII":
			filter = "RDII files (*.TXT)|*.TXT|All files|*.*";
			break;
		case "HOTSTART":
			filter = "Hotstart files (*.HSF)|*.HSF|All files|*.*";
			break;
		case "INFLOWS":
		case "OUTFLOWS":
			filter = "Routing files (*.TXT)|*.TXT|All files|*.*";
			break;
		}
		if (optSave.Checked)
		{
			saveFileDialog.Filter = filter;
			// Location slot 12 gives the starting folder. The folder of an existing file name
			// takes precedence when it exists, and a chosen file's folder is stored back into slot
			// 12.
			saveFileDialog.InitialDirectory = mainForm.locationPaths.GetPath(12);
			if (!string.IsNullOrEmpty(txtFileName.Text))
			{
				string directoryName = Path.GetDirectoryName(txtFileName.Text);
				if (Directory.Exists(directoryName))
				{
					saveFileDialog.InitialDirectory = directoryName;
				}
			}
			if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				txtFileName.Text = saveFileDialog.FileName;
				mainForm.locationPaths.SetPath(12, Path.GetDirectoryName(saveFileDialog.FileName));
			}
		}
		else if (optUse.Checked)
		{
			openFileDialog.Filter = filter;
			openFileDialog.InitialDirectory = mainForm.locationPaths.GetPath(12);
			if (!string.IsNullOrEmpty(txtFileName.Text))
			{
				string directoryName2 = Path.GetDirectoryName(txtFileName.Text);
				if (Directory.Exists(directoryName2))
				{
					openFileDialog.InitialDirectory = directoryName2;
				}
			}
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				txtFileName.Text = openFileDialog.FileName;
				mainForm.locationPaths.SetPath(12, Path.GetDirectoryName(openFileDialog.FileName));
			}
		}
	}

	private void cmbFileType_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The comparison ignores case and surrounding spaces. Ordinary types re-enable both
		// options and reset the choice to SAVE. INFLOWS is fixed to USE and OUTFLOWS to SAVE, with
		// both options disabled.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(cmbFileType.Text, "INFLOWS") && !AppHelpers.EqualsIgnoreCaseTrimmed(cmbFileType.Text, "OUTFLOWS"))
		{
			((Control)optUse).Enabled = true;
			((Control)optSave).Enabled = true;
			optSave.Checked = true;
		}
		else
		{
			((Control)optSave).Enabled = false;
			((Control)optUse).Enabled = false;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbFileType.Text, "INFLOWS"))
			{
				optUse.Checked = true;
			}
			else
			{
				optSave.Checked = true;
			}
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// An empty file name is rejected and focus returns to the text box so it can be filled in.
		if (((Control)txtFileName).Text == "")
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("181"), Localizer2.GetLocalizedString("182"), MessageBoxIcon.Hand);
			((Control)txtFileName).Focus();
			return;
		}
		string text;
		if (optSave.Checked)
		{
			text = "SAVE ";
		}
		else if (optUse.Checked)
		{
			text = "USE ";
		}
		else
		{
			text = "";
		}
		// For example, SAVE with HOTSTART and C:\x.hsf gives SAVE HOTSTART "C:\x.hsf". With no
		// option checked the keyword prefix is empty.
		text = text + cmbFileType.Text + " \"" + txtFileName.Text + "\"";
		switch (mode)
		{
		case EditMode:
			// Assumes the list's selection still points at the line that was loaded for editing.
			listBox.Items[listBox.SelectedIndex].Text = text;
			break;
		case AddMode:
			listBox.Items.Add(text);
			break;
		}
		listBox.Refresh();
		accepted = true;
		Close();
	}

	private void FormFileSelector_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Closing by any path other than OK leaves the DialogResult as the button or close action
		// set it.
		if (accepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		// The file dialogs are disposed and cleared when the form closes, so Browse cannot be used
		// after that.
		if (saveFileDialog != null)
		{
			saveFileDialog.Dispose();
			saveFileDialog = null;
		}
		if (openFileDialog != null)
		{
			openFileDialog.Dispose();
			openFileDialog = null;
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
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.label24 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.optUse = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optSave = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.txtFileName = new CaptionTextBox();
		this.btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		this.cmbFileType = new ItemGridControl();
		this.SuspendLayout();
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(216, 130);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 6;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		this.btnOK.Location = new System.Drawing.Point(135, 130);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "OK";
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		this.label24.AutoSize = true;
		this.label24.Location = new System.Drawing.Point(12, 23);
		this.label24.Name = "label24";
		this.label24.Size = new System.Drawing.Size(49, 13);
		this.label24.TabIndex = 37;
		this.label24.Text = "File type:";
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(12, 80);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(55, 13);
		this.label1.TabIndex = 38;
		this.label1.Text = "File name:";
		this.optUse.ButtonProperties.BorderOffset = 2;
		this.optUse.Location = new System.Drawing.Point(299, 47);
		this.optUse.Name = "optUse";
		this.optUse.Size = new System.Drawing.Size(109, 17);
		this.optUse.TabIndex = 2;
		this.optUse.Text = "Use file";
		this.optSave.ButtonProperties.BorderOffset = 2;
		this.optSave.Checked = true;
		this.optSave.Location = new System.Drawing.Point(167, 47);
		this.optSave.Name = "optSave";
		this.optSave.Size = new System.Drawing.Size(128, 17);
		this.optSave.TabIndex = 1;
		this.optSave.TabStop = true;
		this.optSave.Text = "Save file";
		this.txtFileName.Location = new System.Drawing.Point(15, 96);
		this.txtFileName.Name = "txtFileName";
		this.txtFileName.Size = new System.Drawing.Size(318, 18);
		this.txtFileName.TabIndex = 3;
		this.btnBrowse.Location = new System.Drawing.Point(339, 92);
		this.btnBrowse.Name = "btnBrowse";
		this.btnBrowse.Size = new System.Drawing.Size(75, 23);
		this.btnBrowse.TabIndex = 4;
		this.btnBrowse.Text = "Browse...";
		this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
		this.cmbFileType.Location = new System.Drawing.Point(15, 43);
		this.cmbFileType.Name = "cmbFileType";
		this.cmbFileType.Size = new System.Drawing.Size(144, 22);
		this.cmbFileType.TabIndex = 0;
		this.cmbFileType.SelectedIndexChanged(new System.EventHandler(this.cmbFileType_SelectedIndexChanged));
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(427, 167);
		base.Controls.Add(this.cmbFileType);
		base.Controls.Add(this.btnBrowse);
		base.Controls.Add(this.txtFileName);
		base.Controls.Add(this.optUse);
		base.Controls.Add(this.optSave);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.label24);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormFileSelector";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Interface File Selector";
		base.Load += new System.EventHandler(FormFileSelector_Load);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormFileSelector_FormClosing);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
