/*
 * Shows a dialog that edits the options and output path stored on a MapControl for building a
 * submodel project. On Load, five map flags and the model path are copied into the checkboxes and
 * text box. Create checks the path, then writes the same six values back to the map and closes.
 * Cancel or the window's close box closes without writing anything. FormClosing turns the
 * isConfirmed flag into the dialog result, so the caller should read the map's values only after
 * an OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormSplitModel : HelpAwareForm
{
	/// <summary>
	/// Used by Browse to read and store the remembered folder in setting slot 10.
	/// </summary>
	private FormMain formMain;

	private MapControl mapControl;

	/// <summary>
	/// Only Create sets this to true. FormClosing reads it, so every other way of closing gives a
	/// Cancel result.
	/// </summary>
	private bool isConfirmed;

	private IContainer components;

	private NButton btnCreate;

	private NButton btnCancel;

	private Label label3;

	private Label label2;

	private NCheckBox chkAddtoScenario;

	private NCheckBox chkRemoveEntities;

	private NCheckBox chkRemoveUnused;

	private NCheckBox chkOpenSubmodel;

	private Label label1;

	private Label label4;

	private CaptionTextBox txtPath;

	private NButton btnBrowse;

	private NCheckBox chkConvert;

	public FormSplitModel(FormMain owner, MapControl map)
	{
		HelpTopic = 122;
		formMain = owner;
		base.Owner = owner;
		mapControl = map;
		isConfirmed = false;
		// Localized texts must be assigned after this call, because InitializeComponent creates
		// the controls that receive them. Those texts replace the designer defaults.
		InitializeComponent();
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		label3.Text = Localizer2.GetLocalizedString("2084");
		label2.Text = Localizer2.GetLocalizedString("2085");
		chkAddtoScenario.Text = Localizer2.GetLocalizedString("2086");
		chkRemoveEntities.Text = Localizer2.GetLocalizedString("2087");
		chkRemoveUnused.Text = Localizer2.GetLocalizedString("2088");
		chkOpenSubmodel.Text = Localizer2.GetLocalizedString("2089");
		label1.Text = Localizer2.GetLocalizedString("2090");
		label4.Text = Localizer2.GetLocalizedString("2091");
		btnBrowse.Text = Localizer2.GetLocalizedString("178");
		chkConvert.Text = Localizer2.GetLocalizedString("2092");
		// This replaces the designer title with the shared warning caption.
		base.Text = FormMain.WarningCaption();
		FormMain.ApplyFormScaling(this);
	}

	private void FormSplitModel_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			base.BackColor = NUIManager.Palette.Control;
			// The pairing of checkboxes and map fields here must match the one in btnCreate_Click,
			// or settings will drift between runs.
			chkRemoveEntities.Checked = mapControl.exportAfterRun;
			chkRemoveUnused.Checked = mapControl.hasPendingRedraw;
			chkConvert.Checked = mapControl.includeReport;
			chkAddtoScenario.Checked = mapControl.saveLayersFirst;
			chkOpenSubmodel.Checked = mapControl.openResultsAfter;
			txtPath.Text = mapControl.modelFilePath;
			AppHelpers.ResizeCheckAndRadioButtons(this);
		}
		catch (Exception exception)
		{
			FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.GetExceptionDetails(exception), FormMain.WarningCaption(), MessageBoxIcon.Hand);
		}
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(txtPath.Text))
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2093"), FormMain.WarningCaption(), MessageBoxIcon.Hand);
			txtPath.Focus();
			return;
		}
		string text = txtPath.Text.Trim();
		string directoryName;
		// Path.GetDirectoryName can throw on malformed paths. In that case the whole text is
		// tested as a directory, which makes the next check fail and show the message.
		try
		{
			directoryName = System.IO.Path.GetDirectoryName(text);
		}
		catch (ArgumentException)
		{
			directoryName = text;
		}
		// A bare name such as "sub" has an empty directory part, which does not exist, so the user
		// is asked for a full path.
		if (!System.IO.Directory.Exists(directoryName))
		{
			txtPath.Focus();
			txtPath.SelectAll();
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), directoryName), MessageBoxIcon.Hand);
			return;
		}
		// For example, "C:\\data\\sub" passes the folder check on "C:\\data" and becomes
		// "C:\\data\\sub.inp". The text box is updated to show that.
		if (!text.EndsWith(".inp"))
		{
			text += ".inp";
			txtPath.Text = text;
		}
		mapControl.exportAfterRun = chkRemoveEntities.Checked;
		mapControl.hasPendingRedraw = chkRemoveUnused.Checked;
		mapControl.saveLayersFirst = chkAddtoScenario.Checked;
		mapControl.openResultsAfter = chkOpenSubmodel.Checked;
		mapControl.includeReport = chkConvert.Checked;
		mapControl.modelFilePath = text;
		isConfirmed = true;
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = Localizer2.GetLocalizedString("2094");
			// The overwrite prompt is off, so choosing an existing file gives no warning here.
			saveFileDialog.OverwritePrompt = false;
			saveFileDialog.InitialDirectory = formMain.GetSettings().GetFolder(10);
			saveFileDialog.FileName = txtPath.Text;
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				txtPath.Text = saveFileDialog.FileName;
				// Stores the chosen folder so the next Browse starts there.
				formMain.GetSettings().SetFolder(10, System.IO.Path.GetDirectoryName(saveFileDialog.FileName));
			}
		}
		catch (Exception x)
		{
			AppHelpers.ShowErrorDialog(x, null);
		}
		finally
		{
			saveFileDialog.Dispose();
			saveFileDialog = null;
		}
	}

	private void FormSplitModel_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (isConfirmed)
		{
			// This runs for every close path, so the result set here overrides the Cancel that
			// btnCancel's DialogResult property would give.
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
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
		btnCreate = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		label3 = new System.Windows.Forms.Label();
		label2 = new System.Windows.Forms.Label();
		chkAddtoScenario = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkRemoveEntities = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkRemoveUnused = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkOpenSubmodel = new Nevron.UI.WinForm.Controls.NCheckBox();
		label1 = new System.Windows.Forms.Label();
		label4 = new System.Windows.Forms.Label();
		txtPath = new CaptionTextBox();
		btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		chkConvert = new Nevron.UI.WinForm.Controls.NCheckBox();
		base.SuspendLayout();
		btnCreate.Location = new System.Drawing.Point(292, 264);
		btnCreate.Name = "btnCreate";
		btnCreate.Size = new System.Drawing.Size(75, 23);
		btnCreate.TabIndex = 8;
		btnCreate.Text = "Create";
		btnCreate.Click += new System.EventHandler(btnCreate_Click);
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(373, 264);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 9;
		btnCancel.Text = "Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		label3.AutoSize = true;
		label3.BackColor = System.Drawing.Color.Transparent;
		label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		label3.Location = new System.Drawing.Point(25, 19);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(101, 13);
		label3.TabIndex = 126;
		label3.Text = "Create submodel";
		label2.AutoSize = true;
		label2.BackColor = System.Drawing.Color.Transparent;
		label2.Location = new System.Drawing.Point(25, 39);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(307, 13);
		label2.TabIndex = 127;
		label2.Text = "Creates a new SWMM5 project containing the selected entities.";
		chkAddtoScenario.ButtonProperties.BorderOffset = 2;
		chkAddtoScenario.Location = new System.Drawing.Point(69, 212);
		chkAddtoScenario.Name = "chkAddtoScenario";
		chkAddtoScenario.Size = new System.Drawing.Size(316, 17);
		chkAddtoScenario.TabIndex = 6;
		chkAddtoScenario.Text = "Add submodel project to scenario list";
		chkRemoveEntities.ButtonProperties.BorderOffset = 2;
		chkRemoveEntities.Location = new System.Drawing.Point(69, 124);
		chkRemoveEntities.Name = "chkRemoveEntities";
		chkRemoveEntities.Size = new System.Drawing.Size(304, 17);
		chkRemoveEntities.TabIndex = 3;
		chkRemoveEntities.Text = "Remove submodel entities from current project";
		chkRemoveUnused.ButtonProperties.BorderOffset = 2;
		chkRemoveUnused.Location = new System.Drawing.Point(69, 147);
		chkRemoveUnused.Name = "chkRemoveUnused";
		chkRemoveUnused.Size = new System.Drawing.Size(304, 17);
		chkRemoveUnused.TabIndex = 4;
		chkRemoveUnused.Text = "Remove unused objects from submodel";
		chkOpenSubmodel.ButtonProperties.BorderOffset = 2;
		chkOpenSubmodel.Location = new System.Drawing.Point(69, 235);
		chkOpenSubmodel.Name = "chkOpenSubmodel";
		chkOpenSubmodel.Size = new System.Drawing.Size(316, 17);
		chkOpenSubmodel.TabIndex = 7;
		chkOpenSubmodel.Text = "Open submodel project after creation";
		label1.AutoSize = true;
		label1.BackColor = System.Drawing.Color.Transparent;
		label1.Location = new System.Drawing.Point(84, 167);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(164, 13);
		label1.TabIndex = 132;
		label1.Text = "(e.g. Transects, Time series, etc.)";
		label4.AutoSize = true;
		label4.BackColor = System.Drawing.Color.Transparent;
		label4.Location = new System.Drawing.Point(25, 71);
		label4.Name = "label4";
		label4.Size = new System.Drawing.Size(97, 13);
		label4.TabIndex = 133;
		label4.Text = "Save submodel as:";
		txtPath.Location = new System.Drawing.Point(28, 87);
		txtPath.Name = "txtPath";
		txtPath.Size = new System.Drawing.Size(319, 18);
		txtPath.TabIndex = 1;
		btnBrowse.Location = new System.Drawing.Point(353, 84);
		btnBrowse.Name = "btnBrowse";
		btnBrowse.Size = new System.Drawing.Size(75, 23);
		btnBrowse.TabIndex = 2;
		btnBrowse.Text = "Browse...";
		btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
		chkConvert.ButtonProperties.BorderOffset = 2;
		chkConvert.Location = new System.Drawing.Point(69, 189);
		chkConvert.Name = "chkConvert";
		chkConvert.Size = new System.Drawing.Size(255, 17);
		chkConvert.TabIndex = 5;
		chkConvert.Text = "Convert downstream node(s) to outfall(s)";
		base.AcceptButton = btnCreate;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(460, 299);
		base.Controls.Add(chkConvert);
		base.Controls.Add(btnBrowse);
		base.Controls.Add(txtPath);
		base.Controls.Add(label4);
		base.Controls.Add(label1);
		base.Controls.Add(chkOpenSubmodel);
		base.Controls.Add(chkRemoveUnused);
		base.Controls.Add(chkRemoveEntities);
		base.Controls.Add(chkAddtoScenario);
		base.Controls.Add(label3);
		base.Controls.Add(label2);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnCreate);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormSplitModel";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		base.Text = "Create Submodel Project";
		base.Load += new System.EventHandler(FormSplitModel_Load);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormSplitModel_FormClosing);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
