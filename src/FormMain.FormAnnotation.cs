using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Form to create patterns for time series data.
/// <para>
/// This form allows the user to select how the pattern is generated:
/// <list type="bullet">
/// <item>
/// Do not generate pattern
/// </item>
/// <item>
/// Use previously defined value
/// </item>
/// <item>
/// Linear interpolation
/// </item>
/// </list>
/// </para>
/// <para>
/// The form also allows the user to select whether this setting is
/// applied equally to all patterns, or only to the currently selected
/// pattern series.
/// </para>
/// </summary>
public class FormCreatePattern : Form
{
	/// <summary>
	/// Pattern generation options.
	/// </summary>
	public enum PatternSource
	{
		/// <summary>
		/// Do not generate pattern.
		/// </summary>
		None,
		/// <summary>
		/// Use previous value.
		/// </summary>
		Previous,
		/// <summary>
		/// Use linear interpolation.
		/// </summary>
		Linear

	}

	/// <summary>
	/// Define how the pattern is generated.
	/// </summary>
	internal PatternSource SelectedSource;

	/// <summary>
	/// <see langword="true"/> to apply this setting to all patterns.
	/// <see langword="false"/> to apply only to the currently selected pattern.
	/// </summary>
	internal bool UseForAllPatterns;

	private IContainer components;

	private NButton btnOK;

	private NRadioButton optLinear;

	private NRadioButton optNone;

	private NRadioButton optPrevious;

	private Label timeLabel;

	private NCheckBox chkAll;

	private readonly string titlePrefix = Localizer2.GetLocalizedString("101");

    /// <summary>
    /// Create new form instance.
    /// </summary>
    /// <param name="formMain">Owner form.</param>
    /// <param name="isRainfall">
    /// <see langword="true"/> to indicate initialising a Rainfall form.
    /// <see langword="false"/> to indicate initialising a Flow form.
    /// </param>
    public FormCreatePattern(FormMain formMain, bool isRainfall)
	{
		// Caption texts are assigned after InitializeComponent so the localized strings replace
		// the designer defaults.
		InitializeComponent();
		((Control)btnOK).Text = Localizer2.GetLocalizedString("4");
		((Control)optLinear).Text = Localizer2.GetLocalizedString("102");
		((Control)optNone).Text = Localizer2.GetLocalizedString("103");
		((Control)optPrevious).Text = Localizer2.GetLocalizedString("104");
		((Control)chkAll).Text = Localizer2.GetLocalizedString("105");
		((Form)this).Text = Localizer2.GetLocalizedString("106");
		((Form)this).Owner = formMain;
		string text;
		// The series word chosen here feeds both the heading label and the check box caption, so
		// both name the same kind of series.
		if (isRainfall)
		{
			text = Localizer2.GetLocalizedString("7834");
		}
		else
		{
			text = Localizer2.GetLocalizedString("4957");
		}
		timeLabel.Text = new StringBuilder()
            .Append(titlePrefix)
			.Append(text)
			.Append(AppConstants.WordSpacing())
			.Append(Localizer2.GetLocalizedString("2652"))
			.Append(AppConstants.ColonSeparator())
			.ToString();
		((Control)chkAll).Text = string.Format(Localizer2.GetLocalizedString("107"), text);
		FormMain.ApplyFormStyle((Form)(object)this);
	}

	/// <summary>
	/// The palette is applied on Load rather than in the constructor, and resizing runs after it so
	/// the measurement uses the final styling.
	/// </summary>
	private void FormCreatePattern_Load(object sender, EventArgs e)
	{
		((Control)this).BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette((Control)(object)this);
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

	private void btnOK_Click(object sender, EventArgs e)
	{
		((Form)this).Close();
	}

	/// <summary>
	/// Results are read on closing, so they are set however the form closes, including by Escape,
	/// since the OK button is also the cancel button.
	/// </summary>
	private void FormCreatePattern_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (((RadioButton)optLinear).Checked)
		{
			SelectedSource = PatternSource.Linear;
		}
		else if (((RadioButton)optPrevious).Checked)
		{
			SelectedSource = PatternSource.Previous;
		}
		else
		{
			// With no option checked the result falls back to None, matching the designer default
			// where optNone starts checked.
			SelectedSource = PatternSource.None;
		}
		// The check box starts checked, so an untouched dialog applies the choice to all patterns.
		UseForAllPatterns = ((CheckBox)chkAll).Checked;
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
        btnOK = new NButton();
        optLinear = new NRadioButton();
        optNone = new NRadioButton();
        optPrevious = new NRadioButton();
        timeLabel = new Label();
        chkAll = new NCheckBox();
        SuspendLayout();
        // 
        // btnOK
        // 
        btnOK.DialogResult = DialogResult.Cancel;
        btnOK.Location = new Point(114, 142);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 5;
        btnOK.Text = "&OK";
        btnOK.Click += new EventHandler(btnOK_Click);
        // 
        // optLinear
        // 
        optLinear.ButtonProperties.BorderOffset = 2;
        optLinear.Location = new Point(54, 92);
        optLinear.Name = "optLinear";
        optLinear.Size = new Size(187, 17);
        optLinear.TabIndex = 3;
        optLinear.Text = "Linear interpolation";
        // 
        // optNone
        // 
        optNone.ButtonProperties.BorderOffset = 2;
        optNone.Checked = true;
        optNone.Location = new Point(54, 46);
        optNone.Name = "optNone";
        optNone.Size = new Size(187, 17);
        optNone.TabIndex = 1;
        optNone.TabStop = true;
        optNone.Text = "Do not generate pattern";
        // 
        // optPrevious
        // 
        optPrevious.ButtonProperties.BorderOffset = 2;
        optPrevious.Location = new Point(54, 69);
        optPrevious.Name = "optPrevious";
        optPrevious.Size = new Size(187, 17);
        optPrevious.TabIndex = 2;
        optPrevious.Text = "Use previous";
        // 
        // timeLabel
        // 
        timeLabel.AutoSize = true;
        timeLabel.Location = new Point(33, 13);
        timeLabel.Name = "lbl";
        timeLabel.Size = new Size(17, 26);
        timeLabel.TabIndex = 4;
        timeLabel.Text = "lbl\r\nlbl";
        // 
        // chkAll
        // 
        chkAll.ButtonProperties.BorderOffset = 2;
        chkAll.Checked = true;
        chkAll.CheckState = CheckState.Checked;
        chkAll.Location = new Point(81, 119);
        chkAll.Name = "chkAll";
        chkAll.Size = new Size(219, 17);
        chkAll.TabIndex = 4;
        chkAll.Text = "Use for all patterns";
        // 
        // FormCreatePattern
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnOK;
        ClientSize = new Size(303, 177);
        Controls.Add(chkAll);
        Controls.Add(timeLabel);
        Controls.Add(optPrevious);
        Controls.Add(optNone);
        Controls.Add(optLinear);
        Controls.Add(btnOK);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormCreatePattern";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Generate Pattern";
        Load += new EventHandler(FormCreatePattern_Load);
        FormClosing += new FormClosingEventHandler(FormCreatePattern_FormClosing);
        ResumeLayout(false);
        PerformLayout();
    }
}
