/*
 * Dialog that edits the minimum and maximum of a TimeSeriesTracker together with a section count,
 * showing the step (max − min) / sections rounded to three decimals. Every edit to either box or
 * to the section spinner recomputes that step. Apply writes min and max back to the tracker and
 * stores SectionCount only when both boxes are non-empty and max is strictly greater than min. The
 * closing handler maps the accepted flag to DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class FormRange : HelpAwareForm
{
	/// <summary>
	/// Defaults to 5; a caller may change it before showing, Load pushes it into the spinner, and
	/// Apply updates it.
	/// </summary>
	internal int SectionCount;

	private TimeSeriesTracker tracker;

	private bool accepted;

	private IContainer components;

	private Nevron.UI.WinForm.Controls.NButton btnApply;

	private Label lblMin;

	private SkinnedUpDown numSections;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	private CaptionTextBox txtMin;

	private Label lblMax;

	private CaptionTextBox txtMax;

	private Label lblSections;

	private Label lblIncrement;

	private Label lblValue;

	public FormRange(TimeSeriesTracker rangeSource)
	{
		HelpTopic = 34;
		accepted = false;
		SectionCount = 5;
		tracker = rangeSource;
		InitializeComponent();
		lblMin.Text = Localizer2.GetLocalizedString("4733") + AppConstants.ColonSeparator();
		lblMax.Text = Localizer2.GetLocalizedString("4732") + AppConstants.ColonSeparator();
		// French gets a literal caption without the colon separator.
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			lblSections.Text = "Classes";
		}
		else
		{
			lblSections.Text = Localizer2.GetLocalizedString("1687") + AppConstants.ColonSeparator();
		}
		lblIncrement.Text = Localizer2.GetLocalizedString("8579");
		btnApply.Text = Localizer2.GetLocalizedString("31");
		btnClose.Text = Localizer2.GetLocalizedString("199");
		Text = Localizer2.GetLocalizedString("2145");
		Owner = AppContext.MainForm;
		// Only rounded values are shown, so Apply writes them back. For example, 1.23456 is
		// displayed as 1.235, and Apply stores 1.235 even if the box was never touched.
		txtMin.Text = Math.Round(rangeSource.MinValue, 3).ToString();
		txtMax.Text = Math.Round(rangeSource.MaxValue, 3).ToString();
		AppHelpers.ConfigureDialog(this, btnApply, btnClose, FormMain.ApplyFormStyle);
		txtMin.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
		txtMax.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
		// Overrides the designer range of 5 to 50 with 1 to 255; a minimum of 1 keeps the step
		// division away from zero.
		numSections.Minimum = 1m;
		numSections.Maximum = 255m;
		FormClosing += new FormClosingEventHandler(FormRange_FormClosing);
		base.Load += new EventHandler(FormRange_Load);
		btnApply.Click += new EventHandler(btnApply_Click);
		btnClose.Click += new EventHandler(btnClose_Click);
		txtMax.TextChanged += new EventHandler(txtMax_TextChanged);
		txtMin.TextChanged += new EventHandler(txtMin_TextChanged);
		numSections.ValueChanged += new EventHandler(numSections_ValueChanged);
		// KeyUp also recomputes, so typed digits refresh the step alongside ValueChanged.
		numSections.KeyUp += new KeyEventHandler(numSections_KeyUp);
	}

	private void numSections_KeyUp(object sender, KeyEventArgs e)
	{
		UpdateIncrement();
	}

	private void numSections_ValueChanged(object sender, EventArgs e)
	{
		UpdateIncrement();
	}

	private void txtMin_TextChanged(object sender, EventArgs e)
	{
		UpdateIncrement();
	}

	private void txtMax_TextChanged(object sender, EventArgs e)
	{
		UpdateIncrement();
	}

	/// <summary>
	/// Example: min 0, max 10, 3 sections gives 10 / 3, which rounds to 3.333.
	/// </summary>
	private void UpdateIncrement()
	{
		double num = AppHelpers.ParseDoubleOrZero(txtMin.Text);
		double num2 = AppHelpers.ParseDoubleOrZero(txtMax.Text);
		int num3 = (int)numSections.Value;
		double num4 = Math.Round((num2 - num) / (double)num3, 3);
		lblValue.Text = num4.ToString();
	}

	private void FormRange_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void FormRange_Load(object sender, EventArgs e)
	{
		// Applied at load rather than in the constructor so a SectionCount set after construction
		// is used.
		numSections.Value = SectionCount;
		UpdateIncrement();
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		// Each box must be non-empty before it is parsed; an empty box reports the error next to
		// its label.
		if (string.IsNullOrEmpty(txtMin.Text))
		{
			AppHelpers.ShowInvalidInputMessage(lblMin.Text, txtMin);
			return;
		}
		double num = AppHelpers.ParseDoubleOrZero(txtMin.Text);
		if (string.IsNullOrEmpty(txtMax.Text))
		{
			AppHelpers.ShowInvalidInputMessage(lblMax.Text, txtMax);
			return;
		}
		double num2 = AppHelpers.ParseDoubleOrZero(txtMax.Text);
		// Equal bounds are rejected too; the dialog stays open with focus on the max box.
		if (num2 <= num)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), txtMax.Text), MessageBoxIcon.Hand);
			txtMax.Focus();
		}
		else
		{
			// The tracker is changed only on this successful path.
			tracker.MinValue = num;
			tracker.MaxValue = num2;
			SectionCount = (int)numSections.Value;
			accepted = true;
			Close();
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		accepted = false;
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
	/// Designer layout; the captions and the spinner range set here are replaced in the
	/// constructor.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
		this.lblMin = new System.Windows.Forms.Label();
		this.numSections = new SkinnedUpDown();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.txtMin = new CaptionTextBox();
		this.lblMax = new System.Windows.Forms.Label();
		this.txtMax = new CaptionTextBox();
		this.lblSections = new System.Windows.Forms.Label();
		this.lblIncrement = new System.Windows.Forms.Label();
		this.lblValue = new System.Windows.Forms.Label();
		this.numSections.BeginInit();
		base.SuspendLayout();
		this.btnApply.Location = new System.Drawing.Point(74, 139);
		this.btnApply.Name = "btnApply";
		this.btnApply.Size = new System.Drawing.Size(75, 23);
		this.btnApply.TabIndex = 5;
		this.btnApply.Text = "A&pply";
		this.btnApply.UseVisualStyleBackColor = false;
		this.lblMin.Location = new System.Drawing.Point(28, 28);
		this.lblMin.Name = "lblMin";
		this.lblMin.Size = new System.Drawing.Size(104, 13);
		this.lblMin.TabIndex = 151;
		this.lblMin.Text = "Fill color:";
		this.lblMin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.numSections.Location = new System.Drawing.Point(138, 80);
		this.numSections.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
		this.numSections.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
		this.numSections.Name = "numSections";
		this.numSections.Size = new System.Drawing.Size(71, 20);
		this.numSections.TabIndex = 3;
		this.numSections.Value = new decimal(new int[] { 5, 0, 0, 0 });
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(155, 139);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 6;
		this.btnClose.Text = "&Close";
		this.btnClose.UseVisualStyleBackColor = false;
		this.txtMin.Location = new System.Drawing.Point(138, 27);
		this.txtMin.Name = "txtMin";
		this.txtMin.Size = new System.Drawing.Size(71, 18);
		this.txtMin.TabIndex = 1;
		this.lblMax.Location = new System.Drawing.Point(28, 55);
		this.lblMax.Name = "lblMax";
		this.lblMax.Size = new System.Drawing.Size(104, 13);
		this.lblMax.TabIndex = 154;
		this.lblMax.Text = "Fill color:";
		this.lblMax.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.txtMax.Location = new System.Drawing.Point(138, 54);
		this.txtMax.Name = "txtMax";
		this.txtMax.Size = new System.Drawing.Size(71, 18);
		this.txtMax.TabIndex = 2;
		this.lblSections.Location = new System.Drawing.Point(28, 82);
		this.lblSections.Name = "lblSections";
		this.lblSections.Size = new System.Drawing.Size(104, 13);
		this.lblSections.TabIndex = 156;
		this.lblSections.Text = "Fill color:";
		this.lblSections.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.lblIncrement.Location = new System.Drawing.Point(28, 109);
		this.lblIncrement.Name = "lblIncrement";
		this.lblIncrement.Size = new System.Drawing.Size(104, 13);
		this.lblIncrement.TabIndex = 158;
		this.lblIncrement.Text = "Fill color:";
		this.lblIncrement.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.lblValue.AutoSize = true;
		this.lblValue.Location = new System.Drawing.Point(135, 109);
		this.lblValue.Name = "lblValue";
		this.lblValue.Size = new System.Drawing.Size(69, 13);
		this.lblValue.TabIndex = 4;
		this.lblValue.Text = "Outline color:";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(304, 174);
		base.Controls.Add(this.lblValue);
		base.Controls.Add(this.lblIncrement);
		base.Controls.Add(this.lblSections);
		base.Controls.Add(this.lblMax);
		base.Controls.Add(this.txtMax);
		base.Controls.Add(this.btnApply);
		base.Controls.Add(this.lblMin);
		base.Controls.Add(this.numSections);
		base.Controls.Add(this.btnClose);
		base.Controls.Add(this.txtMin);
		base.Name = "FormRange";
		this.Text = "FormRange";
		this.numSections.EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
