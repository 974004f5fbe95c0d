using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Dialog for applying 2D inflows from the inflow lines. After it closes, the caller reads
/// IsApplied and IsSelectedOnly.
/// </summary>
public class FormApplyInflow : HelpAwareForm
{
	private bool applied;

	private IContainer components;

	private NCheckBox chkSelectedOnly;

	private NButton btnApply;

	private NButton btnCancel;

	private Label lblTitle;

	private Label lblNotes;

	internal bool IsApplied()
	{
		return applied;
	}

	private void SetApplied(bool value)
	{
		applied = value;
	}

	internal bool IsSelectedOnly()
	{
		return ((CheckBox)chkSelectedOnly).Checked;
	}

	public FormApplyInflow()
	{
		HelpTopic = 268;
		// Starts false, and only the Apply button sets it true. Cancel or the title-bar close
		// therefore report nothing applied.
		SetApplied(false);
		InitializeComponent();
		Owner = AppContext.MainForm;
		AppHelpers.ConfigureDialog(this, btnApply, btnCancel, FormMain.ApplyFormStyle);
		setText();
		attachEventHandlers();
	}

	protected override void setText()
	{
		base.Text = (lblTitle.Text = Localizer2.GetLocalizedString("10875"));
		lblNotes.Text = Localizer2.GetLocalizedString("10876");
		((Control)chkSelectedOnly).Text = Localizer2.GetLocalizedString("7221");
		((Control)btnApply).Text = Localizer2.GetLocalizedString("31");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("3");
	}

	protected override void attachEventHandlers()
	{
		((Control)btnApply).Click += new EventHandler(btnApply_Click);
		((Control)btnCancel).Click += new EventHandler(btnCancel_Click);
		base.Load += new EventHandler(FormApplyInflow_Load);
		base.Shown += new EventHandler(FormApplyInflow_Shown);
	}

	private void FormApplyInflow_Shown(object sender, EventArgs e)
	{
		// Width needed to keep the notes label's left margin on both sides. For example, Left 25
		// and Width 289 give 339. Shown runs after layout, so the auto-sized label already fits
		// the localized text.
		int val = lblNotes.Width + lblNotes.Left * 2;
		// The form only ever widens here, never shrinks.
		if (val > base.Width)
		{
			base.ClientSize = new System.Drawing.Size(val, base.ClientSize.Height);
		}
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		SetApplied(true);
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
	}

	private void FormApplyInflow_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Ticked only when an inflow layer exists and has selected shapes. With no selection the
		// box stays unticked and disabled, so the whole layer is used.
		if (AppContext.MainForm.GetMeshBuilder().TryGetInflowLayer(out var inflowLayer) && AppHelpers.GetSelectedShapeIds(inflowLayer).Count > 0)
		{
			((CheckBox)chkSelectedOnly).Checked = true;
		}
		((Control)chkSelectedOnly).Enabled = ((CheckBox)chkSelectedOnly).Checked;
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
		chkSelectedOnly = new NCheckBox();
		btnApply = new NButton();
		btnCancel = new NButton();
		lblTitle = new Label();
		lblNotes = new Label();
		SuspendLayout();
		((Control)chkSelectedOnly).AutoSize = true;
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		((Control)chkSelectedOnly).Location = new System.Drawing.Point(58, 98);
		((Control)chkSelectedOnly).Name = "chkSelectedOnly";
		((Control)chkSelectedOnly).Size = new System.Drawing.Size(90, 17);
		((Control)chkSelectedOnly).TabIndex = 19;
		((Control)chkSelectedOnly).Text = "Selected only";
		((Control)btnApply).Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		((Control)btnApply).Location = new System.Drawing.Point(286, 145);
		((Control)btnApply).Name = "btnApply";
		((Control)btnApply).Size = new System.Drawing.Size(75, 23);
		((Control)btnApply).TabIndex = 20;
		((Control)btnApply).Text = "OK";
		((Control)btnCancel).Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.DialogResult = DialogResult.Cancel;
		((Control)btnCancel).Location = new System.Drawing.Point(367, 145);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new System.Drawing.Size(75, 23);
		((Control)btnCancel).TabIndex = 21;
		((Control)btnCancel).Text = "&Cancel";
		lblTitle.AutoSize = true;
		lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new System.Drawing.Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new System.Drawing.Size(77, 13);
		lblTitle.TabIndex = 90;
		lblTitle.Text = "place holder";
		lblNotes.AutoSize = true;
		lblNotes.Location = new System.Drawing.Point(25, 39);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new System.Drawing.Size(289, 13);
		lblNotes.TabIndex = 89;
		lblNotes.Text = "\"Apply inflows directly from the inflow lines for 2D modeling.\"";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(454, 180);
		base.Controls.Add(lblTitle);
		base.Controls.Add(lblNotes);
		base.Controls.Add(chkSelectedOnly);
		base.Controls.Add(btnApply);
		base.Controls.Add(btnCancel);
		base.Name = "FormApplyInflow";
		base.Text = "FormApplyInflow";
		ResumeLayout(false);
		PerformLayout();
	}
}
