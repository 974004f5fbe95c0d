/*
 * Edits the start time, end time and group of one or more storm events handed in by the main form,
 * writing changes straight into those event objects on OK and then redrawing the main graph. The
 * constructor stores the list and localizes captions. The Load handler fills the pickers and the
 * group list from the first event and wires the change handlers. With one event, the pickers and
 * the hours box stay linked both ways; with several, only the group can change. On closing,
 * DialogResult is set from the accepted flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// This file contains a class to edit an event
/// </summary>
public class FormEditEvent : HelpAwareForm
{
	#region User Variables
	private FormMain formMain;
	/// <summary>
	/// Held by reference: btnOK_Click changes these elements in place, so the caller sees the edits
	/// without any copy-back.
	/// </summary>
	private List<DisaggregationEngine.StormEvent> events;
	/// <summary>
	/// Set to true only by a valid OK; FormClosing turns it into DialogResult.OK, and anything else
	/// into Cancel.
	/// </summary>
	private bool accepted;
	/// <summary>
	/// Read only in the Load handler, so it must be set before the form is shown.
	/// </summary>
	internal bool readOnlyMode;
	#endregion

	public FormEditEvent(FormMain mainForm, List<DisaggregationEngine.StormEvent> stormEvents)
	{
		HelpTopic = 21;
		this.events = stormEvents;
		this.formMain = mainForm;
		this.Owner = mainForm;
		this.accepted = false;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.label1.Text = Localizer2.GetLocalizedString("7872") + AppConstants.ColonSeparator();
		this.label19.Text = Localizer2.GetLocalizedString("7873") + AppConstants.ColonSeparator();
		this.lblDuration.Text = Localizer2.GetLocalizedString("4139") + AppConstants.ColonSeparator();
		this.label3.Text = Localizer2.GetLocalizedString("4146");
		this.label2.Text = Localizer2.GetLocalizedString("3916");
		this.lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
		this.Text = Localizer2.GetLocalizedString("4863");
		// An empty list falls to the else branch and gets the multi-event suffix.
		if (events.Count == 1)
		{
			this.Text = this.Text + ": " + Localizer2.GetLocalizedString("4724") + " " + stormEvents[0].Label;
		}
		else
		{
			this.Text = this.Text + ": " + Localizer2.GetLocalizedString("6192");
		}
		this.cmbGroup.DefaultText = Localizer2.GetLocalizedString("4332");
		FormMain.ApplyButtonTheme(this);
	}

	#region Methods

	#region Controls

	private void FormEditEvent_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		if (this.readOnlyMode)
		{
			this.Text = Localizer2.GetLocalizedString("8132");
			this.cmbGroup.Visible = (this.lblGroup.Visible = false);
			// Collapses the hidden group row by moving the buttons 12 px below the duration box.
			// With the designer layout, its bottom is 119, so the buttons sit at 131 and the
			// client height becomes 131 + 23 + 18 = 172.
			int yvalue = this.txtDuration.Bounds.Bottom + 12;
			this.btnOK.Location = new Point(this.btnOK.Location.X, yvalue);
			this.btnCancel.Location = new Point(this.btnCancel.Location.X, yvalue);
			this.ClientSize = new Size(this.ClientSize.Width, yvalue + this.btnCancel.Height + 18);
		}
		// Handlers are attached before the pickers are filled below, so assigning those values
		// already runs the duration sync.
		this.FormClosing += this.FormEditEvent_FormClosing;
		this.txtDuration.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtDuration.MouseClick += this.txtDuration_MouseClick;
		this.txtDuration.TextChanged += this.txtDuration_TextChanged;
		// All four pickers share one handler that recomputes the duration text.
		this.datStart.ValueChanged += this.timEnd_ValueChanged;
		this.timStart.ValueChanged += this.timEnd_ValueChanged;
		this.datEnd.ValueChanged += this.timEnd_ValueChanged;
		this.timEnd.ValueChanged += this.timEnd_ValueChanged;
		if (this.formMain.Graph.EventsManager.EventGroups.Count > 0)
		{
			foreach (string text in this.formMain.Graph.EventsManager.EventGroups.Keys)
			{
				this.cmbGroup.Items.Add(text);
			}
		}
		DisaggregationEngine.StormEvent stormEvent;
		if (this.events != null && this.events.Count > 0)
		{
			stormEvent = this.events[0];
		}
		else
		{
			// A default event only supplies picker values when there is nothing to edit.
			stormEvent = new DisaggregationEngine.StormEvent();
		}
		// Only values strictly inside the picker's MinDate–MaxDate range are applied. Assigning an
		// out-of-range value to a DateTimePicker throws, so other values leave the picker
		// unchanged.
		if (stormEvent.StartTime > this.datStart.MinDate && stormEvent.StartTime < this.datStart.MaxDate)
		{
			this.datStart.Value = stormEvent.StartTime;
			this.timStart.Value = stormEvent.StartTime;
		}
		if (stormEvent.EndTime > this.datEnd.MinDate && stormEvent.EndTime < this.datEnd.MaxDate)
		{
			this.datEnd.Value = stormEvent.EndTime;
			this.timEnd.Value = stormEvent.EndTime;
		}
		string groupText = null;
		if (this.events.Count == 1)
		{
			// Shown as decimal hours: for example, 06:00 to 07:30 gives "1.5".
			this.txtDuration.Text = (stormEvent.EndTime - stormEvent.StartTime).TotalHours.ToString();
			this.cmbGroup.SelectMatchingItem(stormEvent.Group);
			groupText = stormEvent.Group.ToString();
		}
		else if (this.events.Count > 1)
		{
			this.datStart.Enabled = false;
			this.timStart.Enabled = false;
			this.datEnd.Enabled = false;
			this.timEnd.Enabled = false;
			this.txtDuration.Enabled = false;
			this.txtDuration.Text = Localizer2.GetLocalizedString("6192");
			// The group text is kept only if every event has the same GroupString. The first
			// mismatch sets it to null, so nothing is preselected.
			groupText = this.events[0].Group.GroupString;
			int i = 1;
			while (i < this.events.Count)
			{
				if (groupText != this.events[i].Group.GroupString)
				{
					groupText = null;
					break;
				}
				i++;
			}
			this.cmbGroup.SelectMatchingItem(groupText);
		}
		// If no list item matched, the raw group text is typed into the editable combo instead.
		if (string.IsNullOrEmpty(this.cmbGroup.Text))
		{
			this.cmbGroup.Text = groupText;
		}
	}

	private void FormEditEvent_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.accepted)
		{
			// Overrides any DialogResult set by a button, so closing from the title bar also
			// yields Cancel.
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
			return;
		}
		base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	}

	private void timEnd_ValueChanged(object sender, EventArgs e)
	{
		// Date parts come from the date picker and clock parts from the time picker; milliseconds
		// are dropped.
		DateTime dateTime0 = new DateTime(this.datStart.Value.Year, this.datStart.Value.Month, this.datStart.Value.Day, this.timStart.Value.Hour, this.timStart.Value.Minute, this.timStart.Value.Second);
		DateTime dateTime1 = new DateTime(this.datEnd.Value.Year, this.datEnd.Value.Month, this.datEnd.Value.Day, this.timEnd.Value.Hour, this.timEnd.Value.Minute, this.timEnd.Value.Second);
		// Skipped while the user is typing hours. Otherwise the end-picker change made by
		// txtDuration_TextChanged would loop back and overwrite the text being typed.
		if (!this.txtDuration.Focused)
		{
			TimeSpan timeSpan = dateTime1 - dateTime0;
			this.txtDuration.Text = timeSpan.TotalHours.ToString();
		}
	}

	private void txtDuration_TextChanged(object sender, EventArgs e)
	{
		// In multi-event mode the box is disabled before the placeholder text is set, so that text
		// never moves the end pickers.
		if (!this.txtDuration.Enabled)
		{
			return;
		}
		DateTime dateTime = new DateTime(this.datStart.Value.Year, this.datStart.Value.Month, this.datStart.Value.Day, this.timStart.Value.Hour, this.timStart.Value.Minute, this.timStart.Value.Second);
		DateTime value;
		double hours = AppHelpers.ParseDoubleOrZero(this.txtDuration.Text);
		try
		{
			// AddHours throws when the result leaves the DateTime range. The box is then reset to
			// 1 hour, and the end becomes start plus one hour.
			value = dateTime.AddHours(hours);
		}
		catch
		{
			this.txtDuration.Text = "1";
			this.txtDuration.SelectAll();
			value = dateTime.AddHours(1.0);
		}
		this.datEnd.Value = value;
		this.timEnd.Value = value;
	}

	private void txtDuration_MouseClick(object sender, MouseEventArgs e)
	{
		this.txtDuration.SelectAll();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.accepted = false;
		base.Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		DateTime dateTime = new DateTime(this.datStart.Value.Year, this.datStart.Value.Month, this.datStart.Value.Day, this.timStart.Value.Hour, this.timStart.Value.Minute, this.timStart.Value.Second);
		DateTime dateTime2 = new DateTime(this.datEnd.Value.Year, this.datEnd.Value.Month, this.datEnd.Value.Day, this.timEnd.Value.Hour, this.timEnd.Value.Minute, this.timEnd.Value.Second);
		// An end before the start is rejected with a message, and focus moves to the end date. An
		// equal start and end is accepted.
		if (dateTime > dateTime2)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4865"), MessageBoxIcon.Hand);
			this.datEnd.Focus();
			return;
		}
		// Only a single event receives new times and a recomputed Duration. With several events,
		// each one only has its group rewritten from the combo text.
		if (this.events.Count == 1)
		{
			this.events[0].StartTime = dateTime;
			this.events[0].EndTime = dateTime2;
			this.events[0].Duration = this.events[0].EndTime - this.events[0].StartTime;
			this.events[0].Group.SetGroupsFromText(this.cmbGroup.Text);
		}
		else
		{
			for (int i = 0; i < this.events.Count; i++)
			{
				this.events[i].Group.SetGroupsFromText(this.cmbGroup.Text);
			}
		}
		// The flag is set before Close so that FormClosing reports OK; the graph is redrawn
		// afterwards to show the edited events.
		this.accepted = true;
		base.Close();
		this.formMain.Graph.Redraw(false);
	}

	#endregion

	#endregion

	#region Designer

	#region Variables

	private IContainer components;
	private NButton btnOK;
	private NButton btnCancel;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label19;
	private CaptionTextBox txtDuration;
	private System.Windows.Forms.Label lblDuration;
	private DropButtonDateTimePicker datEnd;
	private DropButtonDateTimePicker datStart;
	private DropButtonDateTimePicker timEnd;
	private DropButtonDateTimePicker timStart;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Label label2;
	private ComboBoxWithDefaultText cmbGroup;
	private System.Windows.Forms.Label lblGroup;

	#endregion

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		// The designer container is released only on explicit disposal, not from a finalizer.
		if (disposing)
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnOK = new NButton();
		this.btnCancel = new NButton();
		this.label1 = new System.Windows.Forms.Label();
		this.label19 = new System.Windows.Forms.Label();
		this.txtDuration = new CaptionTextBox();
		this.lblDuration = new System.Windows.Forms.Label();
		this.datEnd = new DropButtonDateTimePicker();
		this.datStart = new DropButtonDateTimePicker();
		this.timEnd = new DropButtonDateTimePicker();
		this.timStart = new DropButtonDateTimePicker();
		this.label3 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.lblGroup = new System.Windows.Forms.Label();
		this.cmbGroup = new ComboBoxWithDefaultText();
		base.SuspendLayout();
		this.btnOK.Location = new Point(151, 160);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new Size(75, 23);
		this.btnOK.TabIndex = 7;
		this.btnOK.Text = "&OK";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnOK.Click += this.btnOK_Click;
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new Point(232, 160);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 8;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.btnCancel.Click += this.btnCancel_Click;
		this.label1.Location = new Point(12, 50);
		this.label1.Name = "label1";
		this.label1.Size = new Size(102, 13);
		this.label1.TabIndex = 96;
		this.label1.Text = "Start date:";
		this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
		this.label19.Location = new Point(12, 77);
		this.label19.Name = "label19";
		this.label19.Size = new Size(102, 13);
		this.label19.TabIndex = 95;
		this.label19.Text = "End date:";
		this.label19.TextAlign = System.Drawing.ContentAlignment.TopRight;
		this.txtDuration.Location = new Point(120, 101);
		this.txtDuration.Name = "txtDuration";
		this.txtDuration.Size = new Size(59, 18);
		this.txtDuration.TabIndex = 5;
		this.txtDuration.Text = "0";
		this.txtDuration.TextAlign = HorizontalAlignment.Center;
		this.lblDuration.Location = new Point(15, 103);
		this.lblDuration.Name = "lblDuration";
		this.lblDuration.Size = new Size(99, 13);
		this.lblDuration.TabIndex = 104;
		this.lblDuration.Text = "Duration (h)";
		this.lblDuration.TextAlign = System.Drawing.ContentAlignment.TopRight;
		this.datEnd.BackColor = Color.FromArgb(255, 255, 255);
		this.datEnd.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.datEnd.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datEnd.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datEnd.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datEnd.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.datEnd.CustomFormat = "MM/dd/yyyy";
		this.datEnd.ForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.Format = DateTimePickerFormat.Custom;
		this.datEnd.Location = new Point(120, 74);
		this.datEnd.Name = "datEnd";
		this.datEnd.Size = new Size(104, 21);
		this.datEnd.TabIndex = 3;
		this.datStart.BackColor = Color.FromArgb(255, 255, 255);
		this.datStart.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.datStart.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datStart.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datStart.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datStart.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.datStart.CustomFormat = "MM/dd/yyyy";
		this.datStart.ForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.Format = DateTimePickerFormat.Custom;
		this.datStart.Location = new Point(120, 47);
		this.datStart.Name = "datStart";
		this.datStart.Size = new Size(104, 21);
		this.datStart.TabIndex = 1;
		this.timEnd.BackColor = Color.FromArgb(255, 255, 255);
		this.timEnd.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.timEnd.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.timEnd.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.timEnd.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.timEnd.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.timEnd.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.timEnd.CustomFormat = "H:mm:ss";
		this.timEnd.ForeColor = Color.FromArgb(0, 0, 0);
		this.timEnd.Format = DateTimePickerFormat.Custom;
		this.timEnd.Location = new Point(254, 74);
		this.timEnd.Name = "timEnd";
		this.timEnd.ShowUpDown = true;
		this.timEnd.Size = new Size(80, 21);
		this.timEnd.TabIndex = 4;
		this.timStart.BackColor = Color.FromArgb(255, 255, 255);
		this.timStart.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.timStart.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.timStart.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.timStart.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.timStart.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.timStart.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.timStart.CustomFormat = "H:mm:ss";
		this.timStart.ForeColor = Color.FromArgb(0, 0, 0);
		this.timStart.Format = DateTimePickerFormat.Custom;
		this.timStart.Location = new Point(254, 47);
		this.timStart.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
		this.timStart.Name = "timStart";
		this.timStart.ShowUpDown = true;
		this.timStart.Size = new Size(80, 21);
		this.timStart.TabIndex = 2;
		this.label3.AutoSize = true;
		this.label3.Location = new Point(251, 25);
		this.label3.Name = "label3";
		this.label3.Size = new Size(69, 13);
		this.label3.TabIndex = 99;
		this.label3.Text = "Time (H:M:S)";
		this.label2.AutoSize = true;
		this.label2.Location = new Point(117, 25);
		this.label2.Name = "label2";
		this.label2.Size = new Size(73, 13);
		this.label2.TabIndex = 97;
		this.label2.Text = "Date (M/D/Y)";
		this.lblGroup.Location = new Point(15, 128);
		this.lblGroup.Name = "lblGroup";
		this.lblGroup.Size = new Size(99, 13);
		this.lblGroup.TabIndex = 106;
		this.lblGroup.Text = "Group:";
		this.lblGroup.TextAlign = System.Drawing.ContentAlignment.TopRight;
		this.cmbGroup.DefaultText = "test";
		this.cmbGroup.Editable = true;
		this.cmbGroup.ListProperties.CheckBoxDataMember = "";
		this.cmbGroup.ListProperties.DataSource = null;
		this.cmbGroup.ListProperties.DisplayMember = "";
		this.cmbGroup.Location = new Point(120, 125);
		this.cmbGroup.Name = "cmbGroup";
		this.cmbGroup.Size = new Size(288, 21);
		this.cmbGroup.TabIndex = 6;
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new Size(458, 195);
		base.Controls.Add(this.cmbGroup);
		base.Controls.Add(this.lblGroup);
		base.Controls.Add(this.txtDuration);
		base.Controls.Add(this.lblDuration);
		base.Controls.Add(this.datEnd);
		base.Controls.Add(this.datStart);
		base.Controls.Add(this.timEnd);
		base.Controls.Add(this.timStart);
		base.Controls.Add(this.label3);
		base.Controls.Add(this.label2);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.label19);
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormEditEvent";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Event Editor";
		base.Load += this.FormEditEvent_Load;
		base.ResumeLayout(false);
		base.PerformLayout();
	}
	#endregion
}
