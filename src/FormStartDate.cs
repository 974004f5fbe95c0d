/*
 * Modal dialog that lets the user edit a start date and, when shown, a time step in minutes. The
 * caller sets StartDate, TimeStepMinutes and TimeOfDayEnabled before showing it. The Load handler
 * copies these values into the text boxes, and the OK handler parses them back into the same
 * fields. The FormClosing handler then turns the private accepted flag into DialogResult.OK or
 * Cancel.
 */
using System;
using System.Windows.Forms;

public class FormStartDate : System.Windows.Forms.Form
{

	private bool accepted;

	public DateTime StartDate;

	public int TimeStepMinutes;

	public bool TimeOfDayEnabled;

	private System.ComponentModel.IContainer components;

	private CaptionTextBox txtDay;

	private CaptionTextBox txtMinute;

	private CaptionTextBox txtHour;

	private CaptionTextBox txtMonth;

	private CaptionTextBox txtYear;

	private CaptionTextBox txtTimeStep;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private System.Windows.Forms.Label Label2;

	private System.Windows.Forms.Label lblTimeStep;

	private System.Windows.Forms.Label lblMinute;

	private System.Windows.Forms.Label lblHour;

	private System.Windows.Forms.Label _Label1_2;

	private System.Windows.Forms.Label _Label1_1;

	private System.Windows.Forms.Label _Label1_0;

    #region " Windows Form Designer generated code "

    /// <summary>
    /// Localized captions replace the designer defaults here, while the button click handlers are
    /// attached later, in the Load handler.
    /// </summary>
    public FormStartDate() : base()
	{
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		Label2.Text = Localizer2.GetLocalizedString("6373");
		lblTimeStep.Text = Localizer2.GetLocalizedString("6374");
		lblMinute.Text = Localizer2.GetLocalizedString("915") + AppConstants.ColonSeparator();
		lblHour.Text = Localizer2.GetLocalizedString("914") + AppConstants.ColonSeparator();
		_Label1_2.Text = Localizer2.GetLocalizedString("913") + AppConstants.ColonSeparator();
		_Label1_1.Text = Localizer2.GetLocalizedString("912") + AppConstants.ColonSeparator();
		_Label1_0.Text = Localizer2.GetLocalizedString("911") + AppConstants.ColonSeparator();
		this.Text = Localizer2.GetLocalizedString("6380");
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, new Action<System.Windows.Forms.Form>(FormMain.InitializeForm));
        this.Load += new EventHandler(FormStartDate_Load);
		this.FormClosing += FormStartDate_FormClosing;
	}

	private void FormStartDate_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		// FormClosing runs for every way the dialog closes, so the result is OK only after
		// btnOK_Click has set accepted; the close box and Cancel both give Cancel.
		if (accepted)
		{
			this.DialogResult = DialogResult.OK;
		}
		else
		{
			this.DialogResult = DialogResult.Cancel;
		}
	}

    //Form overrides dispose to clean up the component list.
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
		txtDay = new CaptionTextBox();
		txtMinute = new CaptionTextBox();
		txtHour = new CaptionTextBox();
		txtMonth = new CaptionTextBox();
		txtYear = new CaptionTextBox();
		txtTimeStep = new CaptionTextBox();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		Label2 = new System.Windows.Forms.Label();
		lblTimeStep = new System.Windows.Forms.Label();
		lblMinute = new System.Windows.Forms.Label();
		lblHour = new System.Windows.Forms.Label();
		_Label1_2 = new System.Windows.Forms.Label();
		_Label1_1 = new System.Windows.Forms.Label();
		_Label1_0 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		//
		// txtDay
		//
		txtDay.Location = new System.Drawing.Point(243, 41);
		txtDay.Name = "txtDay";
		txtDay.Size = new System.Drawing.Size(49, 18);
		txtDay.TabIndex = 3;
		//
		// txtMinute
		//
		txtMinute.Location = new System.Drawing.Point(150, 82);
		txtMinute.Name = "txtMinute";
		txtMinute.Size = new System.Drawing.Size(49, 18);
		txtMinute.TabIndex = 5;
		//
		// txtHour
		//
		txtHour.Location = new System.Drawing.Point(55, 82);
		txtHour.Name = "txtHour";
		txtHour.Size = new System.Drawing.Size(49, 18);
		txtHour.TabIndex = 4;
		//
		// txtMonth
		//
		txtMonth.Location = new System.Drawing.Point(150, 41);
		txtMonth.Name = "txtMonth";
		txtMonth.Size = new System.Drawing.Size(49, 18);
		txtMonth.TabIndex = 2;
		//
		// txtYear
		//
		txtYear.Location = new System.Drawing.Point(55, 41);
		txtYear.Name = "txtYear";
		txtYear.Size = new System.Drawing.Size(49, 18);
		txtYear.TabIndex = 1;
		//
		// txtTimeStep
		//
		txtTimeStep.Location = new System.Drawing.Point(150, 123);
		txtTimeStep.Name = "txtTimeStep";
		txtTimeStep.Size = new System.Drawing.Size(49, 18);
		txtTimeStep.TabIndex = 6;
		//
		// btnOK
		//
		btnOK.Location = new System.Drawing.Point(88, 154);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 8;
		btnOK.Text = "OK";
		//
		// btnCancel
		//
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(174, 154);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 9;
		btnCancel.Text = "Cancel";
		//
		// Label2
		//
		Label2.BackColor = System.Drawing.Color.Transparent;
		Label2.Cursor = System.Windows.Forms.Cursors.Default;
		Label2.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		Label2.ForeColor = System.Drawing.SystemColors.ControlText;
		Label2.Location = new System.Drawing.Point(22, 19);
		Label2.Name = "Label2";
		Label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
		Label2.Size = new System.Drawing.Size(305, 17);
		Label2.TabIndex = 29;
		Label2.Text = "Please enter the starting date and time of the timeseries:";
		//
		// lblTimeStep
		//
		lblTimeStep.AutoSize = true;
		lblTimeStep.BackColor = System.Drawing.Color.Transparent;
		lblTimeStep.Cursor = System.Windows.Forms.Cursors.Default;
		lblTimeStep.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblTimeStep.ForeColor = System.Drawing.SystemColors.ControlText;
		lblTimeStep.Location = new System.Drawing.Point(22, 124);
		lblTimeStep.Name = "lblTimeStep";
		lblTimeStep.Size = new System.Drawing.Size(113, 14);
		lblTimeStep.TabIndex = 28;
		lblTimeStep.Text = "Timeseries in minutes:";
		lblTimeStep.Visible = false;
		//
		// lblMinute
		//
		lblMinute.BackColor = System.Drawing.Color.Transparent;
		lblMinute.Cursor = System.Windows.Forms.Cursors.Default;
		lblMinute.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblMinute.ForeColor = System.Drawing.SystemColors.ControlText;
		lblMinute.Location = new System.Drawing.Point(110, 83);
		lblMinute.Name = "lblMinute";
		lblMinute.RightToLeft = System.Windows.Forms.RightToLeft.No;
		lblMinute.Size = new System.Drawing.Size(49, 17);
		lblMinute.TabIndex = 24;
		lblMinute.Text = "Minute:";
		//
		// lblHour
		//
		lblHour.BackColor = System.Drawing.Color.Transparent;
		lblHour.Cursor = System.Windows.Forms.Cursors.Default;
		lblHour.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblHour.ForeColor = System.Drawing.SystemColors.ControlText;
		lblHour.Location = new System.Drawing.Point(22, 83);
		lblHour.Name = "lblHour";
		lblHour.RightToLeft = System.Windows.Forms.RightToLeft.No;
		lblHour.Size = new System.Drawing.Size(49, 17);
		lblHour.TabIndex = 22;
		lblHour.Text = "Hour:";
		//
		// _Label1_2
		//
		_Label1_2.BackColor = System.Drawing.Color.Transparent;
		_Label1_2.Cursor = System.Windows.Forms.Cursors.Default;
		_Label1_2.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		_Label1_2.ForeColor = System.Drawing.SystemColors.ControlText;
		_Label1_2.Location = new System.Drawing.Point(214, 43);
		_Label1_2.Name = "_Label1_2";
		_Label1_2.RightToLeft = System.Windows.Forms.RightToLeft.No;
		_Label1_2.Size = new System.Drawing.Size(49, 17);
		_Label1_2.TabIndex = 21;
		_Label1_2.Text = "Day:";
		//
		// _Label1_1
		//
		_Label1_1.BackColor = System.Drawing.Color.Transparent;
		_Label1_1.Cursor = System.Windows.Forms.Cursors.Default;
		_Label1_1.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		_Label1_1.ForeColor = System.Drawing.SystemColors.ControlText;
		_Label1_1.Location = new System.Drawing.Point(110, 43);
		_Label1_1.Name = "_Label1_1";
		_Label1_1.RightToLeft = System.Windows.Forms.RightToLeft.No;
		_Label1_1.Size = new System.Drawing.Size(49, 17);
		_Label1_1.TabIndex = 19;
		_Label1_1.Text = "Month:";
		//
		// _Label1_0
		//
		_Label1_0.BackColor = System.Drawing.Color.Transparent;
		_Label1_0.Cursor = System.Windows.Forms.Cursors.Default;
		_Label1_0.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		_Label1_0.ForeColor = System.Drawing.SystemColors.ControlText;
		_Label1_0.Location = new System.Drawing.Point(22, 43);
		_Label1_0.Name = "_Label1_0";
		_Label1_0.RightToLeft = System.Windows.Forms.RightToLeft.No;
		_Label1_0.Size = new System.Drawing.Size(49, 17);
		_Label1_0.TabIndex = 17;
		_Label1_0.Text = "Year:";
		//
		// FormStartDate
		//
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(336, 189);
		this.Controls.Add(txtDay);
		this.Controls.Add(txtMinute);
		this.Controls.Add(txtHour);
		this.Controls.Add(txtMonth);
		this.Controls.Add(txtYear);
		this.Controls.Add(txtTimeStep);
		this.Controls.Add(btnOK);
		this.Controls.Add(btnCancel);
		this.Controls.Add(Label2);
		this.Controls.Add(lblTimeStep);
		this.Controls.Add(lblMinute);
		this.Controls.Add(lblHour);
		this.Controls.Add(_Label1_2);
		this.Controls.Add(_Label1_1);
		this.Controls.Add(_Label1_0);
		this.Name = "FormStartDate";
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion

	#region " Form Events and Methods "

	private void FormStartDate_Load(object sender, System.EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // Only NTextBox controls get the select-all and key-press handlers.
        foreach (Control control_ in this.Controls)
        {
            if (control_ is Nevron.UI.WinForm.Controls.NTextBox)
            {
                Nevron.UI.WinForm.Controls.NTextBox nTextBox = (Nevron.UI.WinForm.Controls.NTextBox)control_;
                nTextBox.Enter += new System.EventHandler(TextBox_Enter);
                nTextBox.Click += new System.EventHandler(TextBox_Click);
                nTextBox.KeyPress += AppHelpers.HandleIntegerKeyPress;
            }
        }
        btnCancel.Click += btnCancel_Click;
        btnOK.Click += btnOK_Click;
        txtYear.Text = StartDate.Year.ToString();
		txtMonth.Text = StartDate.Month.ToString();
		txtDay.Text = StartDate.Day.ToString();
		txtHour.Text = StartDate.Hour.ToString();
		txtMinute.Text = StartDate.Minute.ToString();
		txtTimeStep.Text = TimeStepMinutes.ToString();
		// One chained assignment sets all four Enabled flags to TimeOfDayEnabled.
		lblHour.Enabled = (lblMinute.Enabled = (txtMinute.Enabled = (txtHour.Enabled = TimeOfDayEnabled)));
		// A zero time step hides the time-step field, and because btnOK_Click reads that field
		// only while it is visible, TimeStepMinutes then stays 0.
		if (TimeStepMinutes == 0)
		{
			txtTimeStep.Visible = false;
			lblTimeStep.Visible = false;
		}
		else
		{
			txtTimeStep.Visible = true;
			lblTimeStep.Visible = true;
		}
	}

	private void btnOK_Click(object sender, System.EventArgs e)
    {
        try
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            int num5 = 0;
            num = System.Convert.ToInt32(txtYear.Text);
            num2 = System.Convert.ToInt32(txtMonth.Text);
            num3 = System.Convert.ToInt32(txtDay.Text);
            // With the time of day disabled, hour and minute stay 0, so StartDate becomes midnight
            // of the chosen day.
            if (TimeOfDayEnabled)
            {
                num4 = System.Convert.ToInt32(txtHour.Text);
                num5 = System.Convert.ToInt32(txtMinute.Text);
            }
            // Out-of-range parts throw here, for example day 31 in a 30-day month or month 13; the
            // catch below shows the error and the dialog stays open.
            StartDate = new DateTime(num, num2, num3, num4, num5, 0);
            if (txtTimeStep.Visible)
            {
                TimeStepMinutes = System.Convert.ToInt32(txtTimeStep.Text);
                // A zero or negative step is rejected and the field refocused; returning before
                // accepted is set keeps the dialog open.
                if (TimeStepMinutes <= 0)
                {
                    txtTimeStep.Focus();
                    txtTimeStep.SelectAll();
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6381"), MessageBoxIcon.Hand);
                    return;
                }
            }
            accepted = true;
            this.Close();
        }
        catch (System.Exception ex)
        {
            // Non-numeric text makes Convert.ToInt32 throw, which lands here with accepted still
            // false.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

	private void btnCancel_Click(object sender, System.EventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// Both Click and Enter select the whole text, so typing replaces the current number.
	/// </summary>
	private void TextBox_Click(object sender, System.EventArgs e)
	{
		((Nevron.UI.WinForm.Controls.NTextBox)sender).SelectAll();
	}

	private void TextBox_Enter(object sender, System.EventArgs e)
	{
		((Nevron.UI.WinForm.Controls.NTextBox)sender).SelectAll();
	}

	#endregion

}
