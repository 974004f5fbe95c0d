/*
 * Edits the line-tool parameter set held by the main window's transect manager. The constructor
 * builds and localizes the controls, fills the flow-line list, wires the handlers and copies the
 * current settings into the controls. OK validates the input, writes the controls back into that
 * same object and closes the dialog; Cancel closes without writing anything. Defaults only reloads
 * the controls from a new options object, so nothing is stored until OK. The smoothing checkbox
 * decides whether the vertex factor and the second straightening bar are enabled, validated and
 * saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormAdvancedOptions : HelpAwareForm
{
	/// <summary>
	/// Index into flowLineCounts used when a loaded value matches no entry; index 1 selects "4".
	/// </summary>
	private const int DefaultFlowLinesIndex = 1;

	private FormMain formMain;

	/// <summary>
	/// The parameter set owned by the transect manager; SaveOptions changes its properties in
	/// place, so the edits go straight to that object.
	/// </summary>
	private LineToolOptions options;

	private System.ComponentModel.IContainer components;

	private Label lblStraightening2;

	private Label lblVertexSpace;

	private CaptionTextBox txtVertexFactor;

	private NCheckBox chkSmoothPath;

	private Label lblStraitenValue;

	private ClickJumpTrackBar barStraightening;

	private Label lblStraightening;

	private Label lblFlowLines;

	private ItemGridControl cmbFlowLines;

	private NButton btnOK;

	private NButton btnCancel;

	private Label lblNotes;

	private Label lblStraitenValue2;

	private ClickJumpTrackBar barStraightening2;

	private NCheckBox chkOutput;

	private NButton btnDefault;

	private Label lblFactorEq;

	private NCheckBox chkJoinLines;

	/// <summary>
	/// These are the only flow-line choices. SaveOptions parses the combo text back to an int, so
	/// each entry must stay an integer string.
	/// </summary>
	private readonly string[] flowLineCounts = new string[5] { "2", "4", "6", "8", "10" };

	public FormAdvancedOptions()
	{
		this.HelpTopic = 231;
		this.formMain = AppContext.MainForm;
		this.options = this.formMain.GetTransectManager().parameterSet;
		this.InitializeComponent();
		this.setText();
		AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, FormMain.ApplyButtonTheme);
		base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.cmbFlowLines.items.AddTexts(this.flowLineCounts);
		// LoadOptions runs last because it needs the filled flow-line list and the controls built
		// above.
		this.attachEventHandlers();
		this.LoadOptions(this.options);
	}

	protected override void setText()
	{
		base.Text = Localizer2.GetLocalizedString("10018");
		this.lblNotes.Text = Localizer2.GetLocalizedString("10019");
		this.chkSmoothPath.Text = Localizer2.GetLocalizedString("10020");
		this.lblVertexSpace.Text = Localizer2.GetLocalizedString("10021") + AppConstants.ColonSeparator();
		this.lblFactorEq.Text = "x " + Localizer2.GetLocalizedString("6651")?.ToLower();
		this.lblStraightening2.Text = Localizer2.GetLocalizedString("10022") + AppConstants.ColonSeparator();
		this.lblFlowLines.Text = Localizer2.GetLocalizedString("9982") + AppConstants.ColonSeparator();
		this.lblStraightening.Text = Localizer2.GetLocalizedString("9983") + AppConstants.ColonSeparator();
		this.chkOutput.Text = Localizer2.GetLocalizedString("10023");
		this.chkJoinLines.Text = Localizer2.GetLocalizedString("10024");
		this.btnDefault.Text = Localizer2.GetLocalizedString("462");
		this.btnOK.Text = Localizer2.GetLocalizedString("4");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Stretches the first bar to end where its value label starts, and gives the second bar
		// the same width so both bars line up.
		this.barStraightening.Width = this.lblStraitenValue.Location.X - this.barStraightening.Location.X;
		this.barStraightening2.Width = this.barStraightening.Width;
		int right = this.lblVertexSpace.Bounds.Right;
		// The factor box moves right only when the localized label now reaches past it; the "x"
		// suffix label then follows the box at a fixed gap.
		if (right > this.txtVertexFactor.Location.X)
		{
			this.txtVertexFactor.Location = new Point(right, this.txtVertexFactor.Location.Y);
			this.lblFactorEq.Location = new Point(this.txtVertexFactor.Bounds.Right + LayoutHelpers.ControlGap, this.lblFactorEq.Location.Y);
		}
	}

	protected override void attachEventHandlers()
	{
		this.barStraightening.TrackBarElement.ValueChanged += barStraightening_ValueChanged;
		this.chkSmoothPath.CheckedChanged += chkSmoothPath_CheckedChanged;
		this.txtVertexFactor.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.barStraightening2.TrackBarElement.ValueChanged += barStraightening2_ValueChanged;
		this.btnCancel.Click += btnCancel_Click;
		this.btnOK.Click += btnOK_Click;
		this.btnDefault.Click += btnDefault_Click;
	}

	private void btnDefault_Click(object sender, EventArgs e)
	{
		// Only the controls are refreshed from a new default object; the shared options stay
		// unchanged until OK saves them.
		LineToolOptions settings = new LineToolOptions();
		this.LoadOptions(settings);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			// On invalid input the dialog stays open with focus in the factor box. Any exception
			// from converting or saving is shown in an error dialog, and the dialog is not closed.
			if (!this.ValidateInput())
			{
				return;
			}
			this.SaveOptions();
			this.Close();
		}
		catch (Exception x)
		{
			AppHelpers.ShowErrorDialog(x, null);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void barStraightening_ValueChanged(object sender, EventArgs e)
	{
		this.lblStraitenValue.Text = this.barStraightening.TrackBarElement.Value.ToString();
	}

	private void barStraightening2_ValueChanged(object sender, EventArgs e)
	{
		this.lblStraitenValue2.Text = this.barStraightening2.TrackBarElement.Value.ToString();
	}

	private void chkSmoothPath_CheckedChanged(object sender, EventArgs e)
	{
		// Every control in the smoothing group follows the checkbox, so unchecking it greys out
		// the factor box, the second bar and their labels.
		bool enabled = (this.lblStraightening2.Enabled = (this.lblVertexSpace.Enabled = (this.lblStraitenValue2.Enabled = this.chkSmoothPath.Checked)));
		this.lblStraightening2.Enabled = enabled;
		this.txtVertexFactor.Enabled = (this.barStraightening2.Enabled = (this.lblFactorEq.Enabled = this.chkSmoothPath.Checked));
	}

	private void SelectFlowLines(int flowLines)
	{
		// The match is made on strings, so a value such as 5 finds no entry and the fallback below
		// is used. A value of 6 selects index 2.
		string text = flowLines.ToString();
		for (int num = 0; num < this.flowLineCounts.Length; num++)
		{
			if (this.flowLineCounts[num] == text)
			{
				this.cmbFlowLines.SelectedIndex(num);
				break;
			}
		}
		if (this.cmbFlowLines.SelectedIndex() < 0)
		{
			this.cmbFlowLines.SelectedIndex(DefaultFlowLinesIndex);
		}
	}

	private void LoadOptions(LineToolOptions settings)
	{
		this.SelectFlowLines(settings.FlowLines);
		this.barStraightening.TrackBarElement.Value = settings.Straightening;
		this.chkSmoothPath.Checked = settings.SmoothFlowPath;
		this.txtVertexFactor.Text = settings.SpaceFactor.ToString();
		this.barStraightening2.TrackBarElement.Value = settings.StraighteningDistance;
		// Sets the enabled state directly so it matches the loaded value even when Checked did not
		// change.
		this.chkSmoothPath_CheckedChanged(null, null);
		this.chkOutput.Checked = settings.OutputToLayer;
		this.chkJoinLines.Checked = settings.JoinLines;
	}

	private bool ValidateInput()
	{
		// The factor is checked only when smoothing is on, which matches SaveOptions storing it
		// only then.
		if (!this.chkSmoothPath.Checked)
		{
			return true;
		}
		double num = this.GetVertexFactor();
		// Zero or negative values are rejected. The message shows the label text without its unit
		// suffix, along with the parsed value. Text that does not parse throws in GetVertexFactor,
		// and btnOK_Click reports it.
		if (num <= 0.0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8456"), AppHelpers.StripUnitSuffix(this.lblVertexSpace.Text), num), MessageBoxIcon.Hand);
			this.txtVertexFactor.SelectAll();
			this.txtVertexFactor.Focus();
			return false;
		}
		return true;
	}

	private void SaveOptions()
	{
		this.options.Straightening = this.barStraightening.TrackBarElement.Value;
		this.options.FlowLines = Convert.ToInt32(this.cmbFlowLines.Text);
		this.options.SmoothFlowPath = this.chkSmoothPath.Checked;
		// With smoothing off, the stored factor and the second straightening distance keep their
		// previous values.
		if (this.chkSmoothPath.Checked)
		{
			this.options.SpaceFactor = this.GetVertexFactor();
			this.options.StraighteningDistance = this.barStraightening2.TrackBarElement.Value;
		}
		this.options.OutputToLayer = this.chkOutput.Checked;
		this.options.JoinLines = this.chkJoinLines.Checked;
		this.formMain.gclass1_0.method_115();
	}

	private double GetVertexFactor()
	{
		// Parses with the current culture, so "1.5" reads as 1.5 only where "." is the decimal
		// separator.
		return Convert.ToDouble(this.txtVertexFactor.Text);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.lblStraightening2 = new System.Windows.Forms.Label();
		this.lblVertexSpace = new System.Windows.Forms.Label();
		this.txtVertexFactor = new CaptionTextBox();
		this.chkSmoothPath = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblStraitenValue = new System.Windows.Forms.Label();
		this.barStraightening = new ClickJumpTrackBar();
		this.lblStraightening = new System.Windows.Forms.Label();
		this.lblFlowLines = new System.Windows.Forms.Label();
		this.cmbFlowLines = new ItemGridControl();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.lblNotes = new System.Windows.Forms.Label();
		this.lblStraitenValue2 = new System.Windows.Forms.Label();
		this.barStraightening2 = new ClickJumpTrackBar();
		this.chkOutput = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnDefault = new Nevron.UI.WinForm.Controls.NButton();
		this.lblFactorEq = new System.Windows.Forms.Label();
		this.chkJoinLines = new Nevron.UI.WinForm.Controls.NCheckBox();
		((System.ComponentModel.ISupportInitialize)this.barStraightening).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.barStraightening2).BeginInit();
		this.SuspendLayout();
		this.lblStraightening2.AutoSize = true;
		this.lblStraightening2.Location = new System.Drawing.Point(66, 107);
		this.lblStraightening2.Name = "lblStraightening2";
		this.lblStraightening2.Size = new System.Drawing.Size(110, 13);
		this.lblStraightening2.TabIndex = 135;
		this.lblStraightening2.Text = "Straightening amount:";
		this.lblVertexSpace.AutoSize = true;
		this.lblVertexSpace.Location = new System.Drawing.Point(66, 76);
		this.lblVertexSpace.Name = "lblVertexSpace";
		this.lblVertexSpace.Size = new System.Drawing.Size(102, 13);
		this.lblVertexSpace.TabIndex = 133;
		this.lblVertexSpace.Text = "Vertex space factor:";
		this.txtVertexFactor.Caption = null;
		this.txtVertexFactor.SetPasteFilterEnabled(false);
		this.txtVertexFactor.Location = new System.Drawing.Point(191, 74);
		this.txtVertexFactor.Name = "txtVertexFactor";
		this.txtVertexFactor.Size = new System.Drawing.Size(45, 18);
		this.txtVertexFactor.TabIndex = 2;
		this.chkSmoothPath.ButtonProperties.BorderOffset = 2;
		this.chkSmoothPath.Location = new System.Drawing.Point(39, 46);
		this.chkSmoothPath.Name = "chkSmoothPath";
		this.chkSmoothPath.Size = new System.Drawing.Size(223, 17);
		this.chkSmoothPath.TabIndex = 1;
		this.chkSmoothPath.Text = "Smooth flow path";
		this.lblStraitenValue.AutoSize = true;
		this.lblStraitenValue.Location = new System.Drawing.Point(403, 183);
		this.lblStraitenValue.Name = "lblStraitenValue";
		this.lblStraitenValue.Size = new System.Drawing.Size(52, 13);
		this.lblStraitenValue.TabIndex = 130;
		this.lblStraitenValue.Text = "map units";
		this.barStraightening.Location = new System.Drawing.Point(180, 175);
		this.barStraightening.Name = "barStraightening";
		this.barStraightening.Size = new System.Drawing.Size(218, 33);
		this.barStraightening.TabIndex = 5;
		this.barStraightening.TrackBarElement.Maximum = 50;
		this.barStraightening.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 5, System.Windows.Forms.TickStyle.None);
		this.barStraightening.TrackBarElement.Value = 2;
		this.lblStraightening.AutoSize = true;
		this.lblStraightening.Location = new System.Drawing.Point(38, 183);
		this.lblStraightening.Name = "lblStraightening";
		this.lblStraightening.Size = new System.Drawing.Size(110, 13);
		this.lblStraightening.TabIndex = 129;
		this.lblStraightening.Text = "Straightening amount:";
		this.lblFlowLines.AutoSize = true;
		this.lblFlowLines.Location = new System.Drawing.Point(38, 151);
		this.lblFlowLines.Name = "lblFlowLines";
		this.lblFlowLines.Size = new System.Drawing.Size(78, 13);
		this.lblFlowLines.TabIndex = 128;
		this.lblFlowLines.Text = "Num Flow lines";
		this.cmbFlowLines.IsHighlighted(false);
		this.cmbFlowLines.HighlightColor(Color.White);
		this.cmbFlowLines.Caption(null);
		this.cmbFlowLines.PopupWidth(64);
		this.cmbFlowLines.IsActive(true);
		this.cmbFlowLines.Location = new System.Drawing.Point(191, 146);
		this.cmbFlowLines.Name = "cmbFlowLines";
		this.cmbFlowLines.Size = new System.Drawing.Size(64, 21);
		this.cmbFlowLines.TabIndex = 4;
		this.btnOK.Location = new System.Drawing.Point(312, 280);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 9;
		this.btnOK.Text = "Create";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(393, 280);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 11;
		this.btnCancel.Text = "Close";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new System.Drawing.Point(38, 18);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(208, 13);
		this.lblNotes.TabIndex = 138;
		this.lblNotes.Text = "Adjust flow path and flow line options here:";
		this.lblStraitenValue2.AutoSize = true;
		this.lblStraitenValue2.Location = new System.Drawing.Point(403, 107);
		this.lblStraitenValue2.Name = "lblStraitenValue2";
		this.lblStraitenValue2.Size = new System.Drawing.Size(52, 13);
		this.lblStraitenValue2.TabIndex = 140;
		this.lblStraitenValue2.Text = "map units";
		this.barStraightening2.Location = new System.Drawing.Point(180, 99);
		this.barStraightening2.Name = "barStraightening2";
		this.barStraightening2.Size = new System.Drawing.Size(218, 33);
		this.barStraightening2.TabIndex = 3;
		this.barStraightening2.TrackBarElement.Maximum = 50;
		this.barStraightening2.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 5, System.Windows.Forms.TickStyle.None);
		this.barStraightening2.TrackBarElement.Value = 2;
		this.chkOutput.ButtonProperties.BorderOffset = 2;
		this.chkOutput.Location = new System.Drawing.Point(39, 214);
		this.chkOutput.Name = "chkOutput";
		this.chkOutput.Size = new System.Drawing.Size(223, 17);
		this.chkOutput.TabIndex = 6;
		this.chkOutput.Text = "Smooth flow path";
		this.btnDefault.Location = new System.Drawing.Point(12, 280);
		this.btnDefault.Name = "btnDefault";
		this.btnDefault.Size = new System.Drawing.Size(75, 23);
		this.btnDefault.TabIndex = 8;
		this.btnDefault.Text = "Create";
		this.btnDefault.UseVisualStyleBackColor = false;
		this.lblFactorEq.AutoSize = true;
		this.lblFactorEq.Location = new System.Drawing.Point(242, 76);
		this.lblFactorEq.Name = "lblFactorEq";
		this.lblFactorEq.Size = new System.Drawing.Size(102, 13);
		this.lblFactorEq.TabIndex = 141;
		this.lblFactorEq.Text = "Vertex space factor:";
		this.chkJoinLines.ButtonProperties.BorderOffset = 2;
		this.chkJoinLines.Location = new System.Drawing.Point(39, 243);
		this.chkJoinLines.Name = "chkJoinLines";
		this.chkJoinLines.Size = new System.Drawing.Size(223, 17);
		this.chkJoinLines.TabIndex = 7;
		this.chkJoinLines.Text = "Smooth flow path";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(480, 315);
		base.Controls.Add(this.chkJoinLines);
		base.Controls.Add(this.lblFactorEq);
		base.Controls.Add(this.btnDefault);
		base.Controls.Add(this.chkOutput);
		base.Controls.Add(this.lblStraitenValue2);
		base.Controls.Add(this.barStraightening2);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblStraightening2);
		base.Controls.Add(this.lblVertexSpace);
		base.Controls.Add(this.txtVertexFactor);
		base.Controls.Add(this.chkSmoothPath);
		base.Controls.Add(this.lblStraitenValue);
		base.Controls.Add(this.barStraightening);
		base.Controls.Add(this.lblStraightening);
		base.Controls.Add(this.lblFlowLines);
		base.Controls.Add(this.cmbFlowLines);
		base.Name = "FormAdvancedOptions";
		this.Text = "FormAdancedOptions";
		((System.ComponentModel.ISupportInitialize)this.barStraightening).EndInit();
		((System.ComponentModel.ISupportInitialize)this.barStraightening2).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
