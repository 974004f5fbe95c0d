/*
 * Dialog for pathway/profile options: a six-entry priority list, a tag text box that is enabled
 * only for the last entry, and two check boxes. On load it reads the current values from the main
 * form and its model bridge. OK rejects a blank tag when the last entry is selected. It clears the
 * pathway tracer cache if any value changed, then writes the values back and persists the two
 * check-box flags to the registry.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class frmDHGLOptions : HelpAwareForm
{
	/// <summary>
	/// The values 0 to 5 line up with the six priority entries added on load. Index 5 is the entry
	/// that enables the tag.
	/// </summary>
	internal const int PriorityLevel0 = 0;

	internal const int PriorityLevel1 = 1;

	internal const int PriorityLevel2 = 2;

	internal const int PriorityLevel3 = 3;

	internal const int PriorityLevel4 = 4;

	internal const int PriorityLevel5 = 5;

	private FormMain formMain;

	private ProfileView profileView;

	private IContainer components;

	private Label lblTag;

	private CaptionTextBox txtTag;

	private ItemGridControl cmbPriority;

	private Label label3;

	private NButton btnCancel;

	private NButton btnOK;

	private NCheckBox chkAvoidOutlets;

	private NCheckBox chkDownStreamOnly;

	public frmDHGLOptions(FormMain owner)
	{
		HelpTopic = 100;
		formMain = owner;
		base.Owner = owner;
		profileView = owner.HydraulicPanel;
		InitializeComponent();
		lblTag.Text = Localizer2.GetLocalizedString("2881") + AppConstants.ColonSeparator();
		label3.Text = Localizer2.GetLocalizedString("5915");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		Text = Localizer2.GetLocalizedString("5918");
		chkAvoidOutlets.Text = Localizer2.GetLocalizedString("5916");
		chkDownStreamOnly.Text = Localizer2.GetLocalizedString("5917");
		FormMain.ApplyFormStyle(this);
		// After localization, a wide label may run into the text box. In that case it is shifted
		// left to end 6 px before the box; for example, box X 172 and label width 60 give X 106.
		if (lblTag.Bounds.Right + 6 > txtTag.Location.X)
		{
			lblTag.Location = new Point(txtTag.Location.X - 6 - lblTag.Width, lblTag.Location.Y);
		}
	}

	private void frmDHGLOptions_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		string[] priorityNames = new string[6]
		{
			Localizer2.GetLocalizedString("202"),
			Localizer2.GetLocalizedString("5911"),
			Localizer2.GetLocalizedString("5912"),
			Localizer2.GetLocalizedString("5913"),
			Localizer2.GetLocalizedString("5914"),
			Localizer2.GetLocalizedString("2881")
		};
		cmbPriority.SelectedIndexChanged(UpdateTagState);
		cmbPriority.items.AddRange(priorityNames);
		// `CurrentMode` is used directly as an index into the six entries.
		cmbPriority.SelectedIndex(formMain.ModelBridge.CurrentMode);
		txtTag.Text = formMain.ModelBridge.ProfileName;
		// Called explicitly so the tag field's enabled state matches the loaded selection.
		UpdateTagState(null, null);
		chkDownStreamOnly.Checked = formMain.downstreamPathwayOnlyEnabled;
		chkAvoidOutlets.Checked = formMain.AvoidOutlets;
		// OK is wired here and has no `DialogResult`, so the form closes only through `Close`
		// after validation passes.
		btnOK.Click += btnOK_Click;
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void UpdateTagState(object sender, EventArgs e)
	{
		txtTag.Enabled = cmbPriority.SelectedIndex() == 5;
		lblTag.Enabled = txtTag.Enabled;
		if (txtTag.Enabled)
		{
			txtTag.Focus();
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (cmbPriority.SelectedIndex() == 5 && string.IsNullOrEmpty(txtTag.Text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5919"), MessageBoxIcon.Hand);
			txtTag.Focus();
			return;
		}
		AnalysisState state = formMain.ModelBridge;
		// The tag is compared ignoring case and surrounding whitespace. The cached pathways are
		// cleared only when at least one setting differs.
		if (state.CurrentMode != cmbPriority.SelectedIndex() || !AppHelpers.EqualsIgnoreCaseTrimmed(state.ProfileName, txtTag.Text) || formMain.AvoidOutlets != chkAvoidOutlets.Checked || formMain.downstreamPathwayOnlyEnabled != chkDownStreamOnly.Checked)
		{
			formMain.PathwayTracer.ClearCache();
		}
		state.CurrentMode = cmbPriority.SelectedIndex();
		state.ProfileName = txtTag.Text;
		formMain.AvoidOutlets = chkAvoidOutlets.Checked;
		formMain.downstreamPathwayOnlyEnabled = chkDownStreamOnly.Checked;
		// Both flags are written on every OK, even when they are unchanged.
		AppHelpers.WriteRegistryObject(null, "General", "Avoid Outlets", formMain.AvoidOutlets);
		AppHelpers.WriteRegistryObject(null, "General", "Downstream Pathway Only", formMain.downstreamPathwayOnlyEnabled);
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

	/// <summary>
	/// Cancel closes the form through its `DialogResult` and the form's `CancelButton`.
	/// </summary>
	private void InitializeComponent()
	{
		lblTag = new System.Windows.Forms.Label();
		txtTag = new CaptionTextBox();
		cmbPriority = new ItemGridControl();
		label3 = new System.Windows.Forms.Label();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		chkAvoidOutlets = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkDownStreamOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		base.SuspendLayout();
		lblTag.AutoSize = true;
		lblTag.Location = new System.Drawing.Point(119, 61);
		lblTag.Name = "lblTag";
		lblTag.Size = new System.Drawing.Size(29, 13);
		lblTag.TabIndex = 18;
		lblTag.Text = "Tag:";
		txtTag.Location = new System.Drawing.Point(172, 60);
		txtTag.Name = "txtTag";
		txtTag.Size = new System.Drawing.Size(117, 18);
		txtTag.TabIndex = 2;
		cmbPriority.Location = new System.Drawing.Point(122, 30);
		cmbPriority.Name = "cmbPriority";
		cmbPriority.Size = new System.Drawing.Size(167, 19);
		cmbPriority.TabIndex = 1;
		cmbPriority.Text = "nComboBox2";
		label3.AutoSize = true;
		label3.Location = new System.Drawing.Point(31, 32);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(41, 13);
		label3.TabIndex = 14;
		label3.Text = "Priority:";
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(163, 144);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Cancel";
		btnOK.Location = new System.Drawing.Point(82, 144);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 5;
		btnOK.Text = "OK";
		chkAvoidOutlets.ButtonProperties.BorderOffset = 2;
		chkAvoidOutlets.Location = new System.Drawing.Point(34, 115);
		chkAvoidOutlets.Name = "chkAvoidOutlets";
		chkAvoidOutlets.Size = new System.Drawing.Size(200, 17);
		chkAvoidOutlets.TabIndex = 4;
		chkAvoidOutlets.Text = "Avoid Outlets";
		chkDownStreamOnly.ButtonProperties.BorderOffset = 2;
		chkDownStreamOnly.Location = new System.Drawing.Point(34, 88);
		chkDownStreamOnly.Name = "chkDownStreamOnly";
		chkDownStreamOnly.Size = new System.Drawing.Size(250, 17);
		chkDownStreamOnly.TabIndex = 3;
		chkDownStreamOnly.Text = "Downstream Pathway Only";
		AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(320, 179);
		base.Controls.Add(chkAvoidOutlets);
		base.Controls.Add(chkDownStreamOnly);
		base.Controls.Add(lblTag);
		base.Controls.Add(txtTag);
		base.Controls.Add(cmbPriority);
		base.Controls.Add(label3);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "frmDHGLOptions";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Pathway/Profile Options";
		base.Load += new System.EventHandler(frmDHGLOptions_Load);
		base.ResumeLayout(performLayout: false);
		base.PerformLayout();
	}
}
