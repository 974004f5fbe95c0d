/*
 * Lets the user pick a date and an hour:minute time, then hands the combined value back through
 * SelectedDate. The caller sets SelectedDate before the form loads and reads it after OK. The
 * constructor stores the editor service, and OK closes both the form and that service's drop-down.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Nevron.UI.WinForm.Controls;

public class FormDateEditor : Form
{
	/// <summary>
	/// A value with year 1, the default DateTime, counts as unset.
	/// </summary>
	public DateTime SelectedDate;

	private IWindowsFormsEditorService editorService;

	private IContainer components;

	private DropButtonDateTimePicker datePicker;

	private DropButtonDateTimePicker timePicker;

	private Label label3;

	private Label label2;

	private NButton btnOK;

	public FormDateEditor(IWindowsFormsEditorService service)
	{
		editorService = service;
		InitializeComponent();
		label3.Text = Localizer2.GetLocalizedString("3915");
		label2.Text = Localizer2.GetLocalizedString("3916");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		Load += FormDateEditor_Load;
		btnOK.Renderer = new ButtonThemeRenderer(btnOK);
	}

	private void FormDateEditor_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		try
		{
			if (SelectedDate.Year == 1)
			{
				SelectedDate = DateTime.Now;
			}
			// Both pickers get the same value; each shows only its own part through its custom
			// format.
			datePicker.Value = SelectedDate;
			timePicker.Value = SelectedDate;
		}
		catch
		{
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Day from datePicker, hour and minute from timePicker, seconds zeroed: day D with 9:05
		// gives D at 09:05:00.
		DateTime dateTime = new DateTime(datePicker.Value.Year, datePicker.Value.Month, datePicker.Value.Day, timePicker.Value.Hour, timePicker.Value.Minute, 0);
		SelectedDate = dateTime;
		Close();
		// The service may be null, so the form still closes without one.
		if (editorService != null)
		{
			editorService.CloseDropDown();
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
		datePicker = new DropButtonDateTimePicker();
		timePicker = new DropButtonDateTimePicker();
		label3 = new Label();
		label2 = new Label();
		btnOK = new NButton();
		SuspendLayout();
		datePicker.BackColor = Color.FromArgb(255, 255, 255);
		datePicker.Border.Style = Nevron.UI.BorderStyle3D.Line;
		datePicker.CalendarForeColor = Color.FromArgb(0, 0, 0);
		datePicker.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		datePicker.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		datePicker.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		datePicker.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		datePicker.CustomFormat = "MM/dd/yyyy";
		datePicker.ForeColor = Color.FromArgb(0, 0, 0);
		datePicker.Format = DateTimePickerFormat.Custom;
		datePicker.Location = new Point(12, 31);
		datePicker.Name = "dat";
		datePicker.Size = new Size(106, 21);
		datePicker.TabIndex = 1;
		timePicker.BackColor = Color.FromArgb(255, 255, 255);
		timePicker.Border.Style = Nevron.UI.BorderStyle3D.Line;
		timePicker.CalendarForeColor = Color.FromArgb(0, 0, 0);
		timePicker.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		timePicker.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		timePicker.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		timePicker.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		timePicker.CustomFormat = "H:mm";
		timePicker.ForeColor = Color.FromArgb(0, 0, 0);
		timePicker.Format = DateTimePickerFormat.Custom;
		timePicker.Location = new Point(125, 31);
		timePicker.Margin = new Padding(0, 0, 3, 0);
		timePicker.Name = "tim";
		timePicker.ShowUpDown = true;
		timePicker.Size = new Size(70, 21);
		timePicker.TabIndex = 2;
		label3.AutoSize = true;
		label3.Location = new Point(122, 9);
		label3.Name = "label3";
		label3.Size = new Size(59, 13);
		label3.TabIndex = 5;
		label3.Text = "Time (H:M)";
		label2.AutoSize = true;
		label2.Location = new Point(9, 9);
		label2.Name = "label2";
		label2.Size = new Size(73, 13);
		label2.TabIndex = 4;
		label2.Text = "Date (M/D/Y)";
		btnOK.Location = new Point(201, 30);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "&OK";
		btnOK.Click += btnOK_Click;
		AcceptButton = btnOK;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(288, 63);
		ControlBox = false;
		Controls.Add(btnOK);
		Controls.Add(datePicker);
		Controls.Add(timePicker);
		Controls.Add(label3);
		Controls.Add(label2);
		FormBorderStyle = FormBorderStyle.None;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormDateEditor";
		ShowIcon = false;
		ShowInTaskbar = false;
		ResumeLayout(false);
		PerformLayout();
	}
}
