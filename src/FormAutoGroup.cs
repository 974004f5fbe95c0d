/*
 * A dialog that tags the main graph's events into a named group using a date range, a duration
 * range, and value ranges for a statistic of one chosen time series. The constructor restores the
 * criteria used last time from static fields and fills the series and group lists. It also draws
 * small arrow markers between each pair of range inputs and then adjusts the layout. Pressing OK
 * validates every checked range, calls the EventsManager tagging method for each checked criterion
 * with the same group text, sets accepted and closes. The closing handler copies all inputs back
 * into the static fields and turns accepted into the DialogResult, so Cancel and OK both remember
 * what was typed.
 */
using PCSWMM;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class FormAutoGroup : HelpAwareForm
{
	public FormAutoGroup()
	{
		this.HelpTopic = 21;
		this.accepted = false;
		this.formMain = AppContext.MainForm;
		base.Owner = this.formMain;
		// InitializeComponent must run first, because the marker positions below are read from the
		// bounds of the designer-placed controls.
		this.InitializeComponent();
		AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, delegate(Form form)
		{
			FormMain.ApplyButtonTheme(form);
		});
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		// Twelve marker positions, one per row on each side of the two inputs. The left six sit at
		// datStart's right edge plus 6 (86 + 85 + 6 = 177 with the designer layout). The right six
		// sit 17 pixels left of datEnd (296 - 17 = 279). Each marker takes the Y of its row's
		// middle label.
		List<Point> list = new List<Point>();
		int num = this.datStart.Bounds.Right + 6;
		int x = num;
		Point location = this.lblDate.Location;
		list.Add(new Point(x, location.Y - 0));
		int x2 = num;
		location = this.lblDuration.Location;
		list.Add(new Point(x2, location.Y - 0));
		int x3 = num;
		location = this.lblMax.Location;
		list.Add(new Point(x3, location.Y - 0));
		int x4 = num;
		location = this.lblMin.Location;
		list.Add(new Point(x4, location.Y - 0));
		int x5 = num;
		location = this.lblMean.Location;
		list.Add(new Point(x5, location.Y - 0));
		int x6 = num;
		location = this.lblTotal.Location;
		list.Add(new Point(x6, location.Y - 0));
		location = this.datEnd.Location;
		num = location.X - 6 - 11;
		int x7 = num;
		location = this.lblDate.Location;
		list.Add(new Point(x7, location.Y - 0));
		int x8 = num;
		location = this.lblDuration.Location;
		list.Add(new Point(x8, location.Y - 0));
		int x9 = num;
		location = this.lblMax.Location;
		list.Add(new Point(x9, location.Y - 0));
		int x10 = num;
		location = this.lblMin.Location;
		list.Add(new Point(x10, location.Y - 0));
		int x11 = num;
		location = this.lblMean.Location;
		list.Add(new Point(x11, location.Y - 0));
		int x12 = num;
		location = this.lblTotal.Location;
		list.Add(new Point(x12, location.Y - 0));
		// The first 9x11 image is an angle opening to the right with a horizontal line under it.
		// The second image is the same angle without the line.
		Bitmap bitmap = new Bitmap(9, 11);
		Graphics graphics = Graphics.FromImage(bitmap);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		Pen pen = new Pen(Color.Black);
		graphics.DrawLine(pen, 1, 5, 9, 1);
		graphics.DrawLine(pen, 1, 5, 9, 8);
		graphics.DrawLine(pen, 1, 10, 9, 10);
		Bitmap bitmap2 = new Bitmap(9, 11);
		Graphics graphics2 = Graphics.FromImage(bitmap2);
		graphics2.SmoothingMode = SmoothingMode.AntiAlias;
		graphics2.DrawLine(pen, 1, 5, 9, 1);
		graphics2.DrawLine(pen, 1, 5, 9, 8);
		// Markers 0 to 5 use the first image and stay put. Markers 6 to 11 use the second image
		// and go into shiftedControls, so they move together with the right-hand input column.
		this.shiftedControls = new List<Control>();
		for (int i = 0; i < list.Count; i++)
		{
			PictureBox pictureBox = new PictureBox();
			pictureBox.Location = list[i];
			pictureBox.Size = new System.Drawing.Size(9, 11);
			base.Controls.Add(pictureBox);
			if (i > 5)
			{
				this.shiftedControls.Add(pictureBox);
				pictureBox.Image = bitmap2;
			}
			else
			{
				pictureBox.Image = bitmap;
			}
		}
		// The right-hand inputs are added after the markers, so shiftedControls[0] is always the
		// top right marker, and UpdateLabels uses its X as the column's reference position.
		this.shiftedControls.Add(this.datEnd);
		this.shiftedControls.Add(this.txtDuration2);
		this.shiftedControls.Add(this.txtMax2);
		this.shiftedControls.Add(this.txtMin2);
		this.shiftedControls.Add(this.txtMean2);
		this.shiftedControls.Add(this.txtTotal2);
		this.Text = Localizer2.GetLocalizedString("4789");
		this.lblNotes.Text = Localizer2.GetLocalizedString("5109");
		this.lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
		this.lblTS.Text = Localizer2.GetLocalizedString("2032");
		this.lblCriteria.Text = Localizer2.GetLocalizedString("6553") + AppConstants.ColonSeparator();
		this.lblDate.Text = Localizer2.GetLocalizedString("7872");
		this.lblDuration.Text = Localizer2.GetLocalizedString("4139");
		this.btnClear.Text = Localizer2.GetLocalizedString("36");
		this.btnOK.Text = Localizer2.GetLocalizedString("4953");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		// Drops the last character of the localized OK caption. An empty or null caption is left
		// alone.
		if (this.btnOK.Text != null && this.btnOK.Text.Length > 0)
		{
			this.btnOK.Text = this.btnOK.Text.Substring(0, this.btnOK.Text.Length - 1);
		}
		this.cmbGroup.DefaultText = Localizer2.GetLocalizedString("4332");
		// Checkbox states are set before their CheckedChanged handlers are attached, so no handler
		// runs here. The explicit calls further down bring the enabled states in line with these
		// values.
		this.chkDate.Checked = FormAutoGroup.savedDateChecked;
		this.chkDuration.Checked = FormAutoGroup.savedDurationChecked;
		this.chkMax.Checked = FormAutoGroup.savedMaxChecked;
		this.chkMin.Checked = FormAutoGroup.savedMinChecked;
		// The mean and total checkboxes are restored from hasTimeArray and isPlaying, which
		// FormAutoGroup_FormClosing fills from these same two boxes.
		this.chkMean.Checked = FormAutoGroup.hasTimeArray;
		this.chkTotal.Checked = FormAutoGroup.isPlaying;
		// A DateTime field that has never been assigned holds year 1. On the first opening this
		// sets the start to today's date one year back and the end to today, both at midnight.
		if (FormAutoGroup.timeArray.Year < 1000)
		{
			DateTime now = DateTime.Now;
			FormAutoGroup.timeArray = new DateTime(now.Year, now.Month, now.Day).AddYears(-1);
			FormAutoGroup.savedEndDate = new DateTime(now.Year, now.Month, now.Day);
		}
		this.datStart.Value = FormAutoGroup.timeArray;
		this.datEnd.Value = FormAutoGroup.savedEndDate;
		this.txtDuration1.Text = FormAutoGroup.savedDurationFrom;
		this.txtDuration2.Text = FormAutoGroup.savedDurationTo;
		this.txtMax1.Text = FormAutoGroup.savedMaxFrom;
		this.txtMax2.Text = FormAutoGroup.savedMaxTo;
		this.txtMin1.Text = FormAutoGroup.savedMinFrom;
		this.txtMin2.Text = FormAutoGroup.savedMinTo;
		this.txtMean1.Text = FormAutoGroup.savedMeanFrom;
		// The upper bounds for mean and total come from flagSettingKey and profileSettingKey,
		// which the closing handler writes back from txtMean2 and txtTotal2.
		this.txtMean2.Text = FormAutoGroup.flagSettingKey;
		this.txtTotal1.Text = FormAutoGroup.savedTotalFrom;
		this.txtTotal2.Text = FormAutoGroup.profileSettingKey;
		this.btnClear.Click += this.btnClear_Click;
		this.btnOK.Click += this.btnOK_Click;
		this.btnCancel.Click += this.btnCancel_Click;
		this.chkDate.CheckedChanged += this.chkDate_CheckedChanged;
		this.chkDuration.CheckedChanged += this.chkDuration_CheckedChanged;
		this.chkMax.CheckedChanged += this.chkMax_CheckedChanged;
		this.chkMin.CheckedChanged += this.chkMin_CheckedChanged;
		this.chkMean.CheckedChanged += this.chkMean_CheckedChanged;
		this.chkTotal.CheckedChanged += this.chkTotal_CheckedChanged;
		// Changing the selected series rebuilds the statistic labels and may move the right
		// column.
		this.cmbList.SelectedIndexChanged(new EventHandler(this.UpdateLabels));
		base.FormClosing += this.FormAutoGroup_FormClosing;
		// The duration boxes get the decimal key filter, and the four statistic pairs get the
		// numeric key filter.
		this.txtDuration1.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtDuration2.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtMax1.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtMax2.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtMin1.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtMin2.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtMean1.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtMean2.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtTotal1.KeyPress += AppHelpers.HandleNumericKeyPress;
		this.txtTotal2.KeyPress += AppHelpers.HandleNumericKeyPress;
		// Without any graph series, the series list and the four statistic checkboxes are
		// disabled. Their handlers then also disable the matching text boxes, because those
		// handlers require the checkbox to be enabled. The date and duration criteria stay usable.
		if (this.formMain.Graph.list_0 == null || this.formMain.Graph.list_0.Count == 0)
		{
			this.cmbList.Enabled = false;
			this.chkMax.Enabled = false;
			this.chkMin.Enabled = false;
			this.chkMean.Enabled = false;
			this.chkTotal.Enabled = false;
		}
		List<TimeSeriesType> seriesList = this.formMain.Graph.list_0;
		// The null check sits in the loop condition, so a null series list simply adds nothing.
		// Each entry reads "ID Type [File]", or "ID Type (Units) [File]" when data units are set.
		for (int j = 0; seriesList != null && j < seriesList.Count; j++)
		{
			TimeSeriesType timeSeriesType = seriesList[j];
			FunctionType fn = timeSeriesType.Fn;
			FileType tSFile = fn.TSFile;
			ListItem listItem = new ListItem(seriesList[j]);
			if (string.IsNullOrEmpty(fn.DataUnits))
			{
				listItem.SetText(string.Format("{0} {1} [{2}]", timeSeriesType.ID, fn.Type, tSFile.Name));
			}
			else
			{
				listItem.SetText(string.Format("{0} {1} ({2}) [{3}]", new object[]
				{
					timeSeriesType.ID,
					fn.Type,
					fn.DataUnits,
					tSFile.Name
				}));
			}
			this.cmbList.items.AddItem(listItem);
		}
		if (this.cmbList.items.method_2() > 0)
		{
			this.cmbList.SelectedIndex(0);
		}
		// Existing group names are offered in the combo. The combo is editable, so the user can
		// also type a new name, and that text is what the tagging calls receive.
		if (this.formMain.Graph.EventsManager.EventGroups.Count > 0)
		{
			foreach (string item in this.formMain.Graph.EventsManager.EventGroups.Keys)
			{
				this.cmbGroup.Items.Add(item);
			}
		}
		// These calls run each handler once by hand so labels and enabled states match the
		// restored values. UpdateLabels must run before the layout step below, because it can
		// resize the combos.
		this.UpdateLabels(null, null);
		this.chkDate_CheckedChanged(null, null);
		this.chkDuration_CheckedChanged(null, null);
		this.chkMax_CheckedChanged(null, null);
		this.chkMin_CheckedChanged(null, null);
		this.chkMean_CheckedChanged(null, null);
		this.chkTotal_CheckedChanged(null, null);
		// Finds the right edge of the wider of lblGroup and lblTS, plus 6. With the designer text,
		// 25 + 92 + 6 = 123 equals cmbGroup.X, so nothing moves. A longer localized label ending
		// at 140 gives 146. Both combos then move to 146 and shrink to 381 - 146 = 235, which
		// keeps their right edge fixed.
		x5 = this.lblGroup.Bounds.Right;
		if (x5 < this.lblTS.Bounds.Right)
		{
			x5 = this.lblTS.Bounds.Right;
		}
		x5 += 6;
		int right = x5;
		location = this.cmbGroup.Location;
		if (right > location.X)
		{
			this.cmbList.Width = this.cmbGroup.Width = this.cmbGroup.Bounds.Right - x5;
			location = this.cmbGroup.Location;
			this.cmbGroup.Location = new Point(x5, location.Y);
			location = this.cmbList.Location;
			this.cmbList.Location = new Point(x5, location.Y);
		}
	}

	/// <summary>
	/// Runs on every close, OK or Cancel, and stores all inputs in the static fields. These fields
	/// live for the whole process and are shared by every instance of this form.
	/// </summary>
	private void FormAutoGroup_FormClosing(object sender, FormClosingEventArgs e)
	{
		FormAutoGroup.savedDateChecked = this.chkDate.Checked;
		FormAutoGroup.savedDurationChecked = this.chkDuration.Checked;
		FormAutoGroup.savedMaxChecked = this.chkMax.Checked;
		FormAutoGroup.savedMinChecked = this.chkMin.Checked;
		FormAutoGroup.hasTimeArray = this.chkMean.Checked;
		FormAutoGroup.isPlaying = this.chkTotal.Checked;
		FormAutoGroup.timeArray = this.datStart.Value;
		FormAutoGroup.savedEndDate = this.datEnd.Value;
		FormAutoGroup.savedDurationFrom = this.txtDuration1.Text;
		FormAutoGroup.savedDurationTo = this.txtDuration2.Text;
		FormAutoGroup.savedMaxFrom = this.txtMax1.Text;
		FormAutoGroup.savedMaxTo = this.txtMax2.Text;
		FormAutoGroup.savedMinFrom = this.txtMin1.Text;
		FormAutoGroup.savedMinTo = this.txtMin2.Text;
		FormAutoGroup.savedMeanFrom = this.txtMean1.Text;
		FormAutoGroup.flagSettingKey = this.txtMean2.Text;
		FormAutoGroup.savedTotalFrom = this.txtTotal1.Text;
		FormAutoGroup.profileSettingKey = this.txtTotal2.Text;
		if (this.accepted)
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		base.DialogResult = DialogResult.Cancel;
	}

	/// <summary>
	/// The date pickers depend only on the checkbox, because the date criterion never needs a
	/// series.
	/// </summary>
	private void chkDate_CheckedChanged(object sender, EventArgs e)
	{
		this.datStart.Enabled = (this.datEnd.Enabled = this.chkDate.Checked);
	}

	/// <summary>
	/// The statistic inputs need the checkbox to be both checked and enabled, so they stay disabled
	/// when no series exists.
	/// </summary>
	private void chkMax_CheckedChanged(object sender, EventArgs e)
	{
		this.txtMax1.Enabled = (this.txtMax2.Enabled = (this.chkMax.Checked && this.chkMax.Enabled));
	}

	private void chkDuration_CheckedChanged(object sender, EventArgs e)
	{
		this.txtDuration1.Enabled = (this.txtDuration2.Enabled = this.chkDuration.Checked);
	}

	private void chkMin_CheckedChanged(object sender, EventArgs e)
	{
		this.txtMin1.Enabled = (this.txtMin2.Enabled = (this.chkMin.Checked && this.chkMin.Enabled));
	}

	private void chkMean_CheckedChanged(object sender, EventArgs e)
	{
		this.txtMean1.Enabled = (this.txtMean2.Enabled = (this.chkMean.Checked && this.chkMean.Enabled));
	}

	private void chkTotal_CheckedChanged(object sender, EventArgs e)
	{
		this.txtTotal1.Enabled = (this.txtTotal2.Enabled = (this.chkTotal.Checked && this.chkTotal.Enabled));
	}

	/// <summary>
	/// Asks for confirmation, then clears the group tags through the EventsManager. The dialog
	/// stays open afterwards.
	/// </summary>
	private void btnClear_Click(object sender, EventArgs e)
	{
		if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("8478"), this.Text, MessageButtons.const_1, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.OK)
		{
			return;
		}
		this.formMain.Graph.EventsManager.ClearGroupTags();
	}

	/// <summary>
	/// Nothing is tagged unless ValidateInputs passes. The criteria are then applied in order
	/// (date, duration, max, min, mean, total), each with the current group text. Any exception
	/// goes to an error dialog, and the form stays open because accepted is only set after the last
	/// call.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (this.ValidateInputs())
			{
				if (this.chkDate.Checked)
				{
					DateTime value = this.datStart.Value;
					DateTime value2 = this.datEnd.Value;
					this.formMain.Graph.EventsManager.TagEventsByDate(value, value2, this.cmbGroup.Text);
				}
				if (this.chkDuration.Checked)
				{
					double value = AppHelpers.ParseDoubleOrZero(this.txtDuration1.Text);
					double value2 = AppHelpers.ParseDoubleOrZero(this.txtDuration2.Text);
					this.formMain.Graph.EventsManager.TagEventsByDuration(value, value2, this.cmbGroup.Text);
				}
				// fn0 stays null when no entry is selected or when the selected value is not a
				// TimeSeriesType. In that case the range calls receive null as the series.
				TimeSeriesType fn0 = null;
				if (this.cmbList.SelectedIndex() >= 0)
				{
					ListItem listItem = this.cmbList.items.method_10(this.cmbList.SelectedIndex());
					if (listItem.Value is TimeSeriesType)
					{
						fn0 = (TimeSeriesType)listItem.Value;
					}
				}
				// The four statistic criteria share TagEventsInRange and differ only in the
				// integer code passed after the series.
				if (this.chkMax.Enabled && this.chkMax.Checked)
				{
					double value = AppHelpers.ParseDoubleOrZero(this.txtMax1.Text);
					double value2 = AppHelpers.ParseDoubleOrZero(this.txtMax2.Text);
					this.formMain.Graph.EventsManager.TagEventsInRange(fn0, 0, value, value2, this.cmbGroup.Text);
				}
				if (this.chkMin.Enabled && this.chkMin.Checked)
				{
					double value = AppHelpers.ParseDoubleOrZero(this.txtMin1.Text);
					double value2 = AppHelpers.ParseDoubleOrZero(this.txtMin2.Text);
					this.formMain.Graph.EventsManager.TagEventsInRange(fn0, 1, value, value2, this.cmbGroup.Text);
				}
				if (this.chkMean.Enabled && this.chkMean.Checked)
				{
					double value = AppHelpers.ParseDoubleOrZero(this.txtMean1.Text);
					double value2 = AppHelpers.ParseDoubleOrZero(this.txtMean2.Text);
					this.formMain.Graph.EventsManager.TagEventsInRange(fn0, 2, value, value2, this.cmbGroup.Text);
				}
				if (this.chkTotal.Enabled && this.chkTotal.Checked)
				{
					double value = AppHelpers.ParseDoubleOrZero(this.txtTotal1.Text);
					double value2 = AppHelpers.ParseDoubleOrZero(this.txtTotal2.Text);
					this.formMain.Graph.EventsManager.TagEventsInRange(fn0, 9, value, value2, this.cmbGroup.Text);
				}
				this.accepted = true;
				base.Close();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Each checked range needs its first value strictly below its second. Equal values fail too,
	/// so "5" and "5" for max shows the message with 5, focuses txtMax1 and returns false. Checks
	/// run top to bottom and stop at the first failure, so only one message appears. The date check
	/// compares the full picker values.
	/// </summary>
	private bool ValidateInputs()
	{
		string format = Localizer2.GetLocalizedString("4474") + " {0}";
		if (this.chkDate.Checked && this.datStart.Value >= this.datEnd.Value)
		{
			FormMessage.ShowTextWithIcon(string.Format(format, this.datStart.Value.ToString()), MessageBoxIcon.Hand);
			this.datStart.Focus();
			return false;
		}
		if (this.chkDuration.Checked)
		{
			double value = AppHelpers.ParseDoubleOrZero(this.txtDuration1.Text);
			double value2 = AppHelpers.ParseDoubleOrZero(this.txtDuration2.Text);
			if (value >= value2)
			{
				FormMessage.ShowTextWithIcon(string.Format(format, value), MessageBoxIcon.Hand);
				this.txtDuration1.Focus();
				return false;
			}
		}
		if (this.chkMax.Enabled && this.chkMax.Checked)
		{
			double value = AppHelpers.ParseDoubleOrZero(this.txtMax1.Text);
			double value2 = AppHelpers.ParseDoubleOrZero(this.txtMax2.Text);
			if (value >= value2)
			{
				FormMessage.ShowTextWithIcon(string.Format(format, value), MessageBoxIcon.Hand);
				this.txtMax1.Focus();
				return false;
			}
		}
		if (this.chkMin.Enabled && this.chkMin.Checked)
		{
			double value = AppHelpers.ParseDoubleOrZero(this.txtMin1.Text);
			double value2 = AppHelpers.ParseDoubleOrZero(this.txtMin2.Text);
			if (value >= value2)
			{
				FormMessage.ShowTextWithIcon(string.Format(format, value), MessageBoxIcon.Hand);
				this.txtMin1.Focus();
				return false;
			}
		}
		if (this.chkMean.Enabled && this.chkMean.Checked)
		{
			double value = AppHelpers.ParseDoubleOrZero(this.txtMean1.Text);
			double value2 = AppHelpers.ParseDoubleOrZero(this.txtMean2.Text);
			if (value >= value2)
			{
				FormMessage.ShowTextWithIcon(string.Format(format, value), MessageBoxIcon.Hand);
				this.txtMean1.Focus();
				return false;
			}
		}
		if (this.chkTotal.Enabled && this.chkTotal.Checked)
		{
			double value = AppHelpers.ParseDoubleOrZero(this.txtTotal1.Text);
			double value2 = AppHelpers.ParseDoubleOrZero(this.txtTotal2.Text);
			if (value >= value2)
			{
				FormMessage.ShowTextWithIcon(string.Format(format, value), MessageBoxIcon.Hand);
				this.txtTotal1.Focus();
				return false;
			}
		}
		return true;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		base.Close();
	}

	/// <summary>
	/// Builds the series name and a "Type (units)" text, or just the type when the display units
	/// are empty. In languages that ParseCJK does not cover, both get a leading space before being
	/// appended. lblMin and lblTotal insert them through a format string, while lblMax and lblMean
	/// simply concatenate them.
	/// </summary>
	private void UpdateLabels(object sender, EventArgs e)
	{
		string text = string.Empty;
		string text2 = string.Empty;
		if (this.cmbList.SelectedIndex() >= 0)
		{
			TimeSeriesType tsType = this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value as TimeSeriesType;
			if (tsType != null)
			{
				if (tsType.Fn != null)
				{
					text = tsType.Fn.Name;
					text2 = ObjFunction.GetDisplayUnits(tsType.Fn.DataUnits);
					if (!string.IsNullOrEmpty(text2))
					{
						text2 = tsType.Fn.Type + " (" + text2 + ")";
					}
					else
					{
						text2 = tsType.Fn.Type;
					}
				}
				if (!Localizer2.IsCjkLanguage())
				{
					text = " " + text;
					text2 = " " + text2;
				}
			}
		}
		this.lblMax.Text = Localizer2.GetLocalizedString("5305") + text;
		this.lblMin.Text = string.Format(Localizer2.GetLocalizedString("4726"), text);
		this.lblMean.Text = Localizer2.GetLocalizedString("4734") + text;
		this.lblTotal.Text = string.Format(Localizer2.GetLocalizedString("4728"), text2);
		// Takes the width of the widest of the four statistic labels.
		int num = this.lblMax.Width;
		if (this.lblMin.Width > num)
		{
			num = this.lblMin.Width;
		}
		if (this.lblMean.Width > num)
		{
			num = this.lblMean.Width;
		}
		if (this.lblTotal.Width > num)
		{
			num = this.lblTotal.Width;
		}
		// This is the X the right column needs: left input edge plus 17 for the marker gap, the
		// widest label, and 6 of padding. With 171 + 17 + 77 + 6 = 271 and the column at 279,
		// nothing moves. A 100-pixel label gives 294, which shifts every right-hand control by 15.
		// The column only ever moves right.
		num = this.txtDuration1.Bounds.Right + 6 + 11 + num + 6;
		if (num > this.shiftedControls[0].Location.X)
		{
			num -= this.shiftedControls[0].Location.X;
			for (int i = 0; i < this.shiftedControls.Count; i++)
			{
				this.shiftedControls[i].Location = new Point(this.shiftedControls[i].Location.X + num, this.shiftedControls[i].Location.Y);
			}
		}
		// Widens the form when the right column plus a 28-pixel margin overflows it. Cancel is
		// then placed to end 12 pixels from the right edge, with OK 6 pixels to its left. With the
		// designer layout, 381 + 28 = 409 fits in 416, so nothing changes.
		num = this.datEnd.Bounds.Right + 28;
		if (num > base.ClientSize.Width)
		{
			base.ClientSize = new System.Drawing.Size(num, base.ClientSize.Height);
			num = num - 12 - this.btnCancel.Width - 6 - this.btnOK.Width;
			this.btnOK.Location = new Point(num, this.btnOK.Location.Y);
			num = num + this.btnOK.Width + 6;
			this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
		}
		// Stretches both combos so their right edge lines up with datEnd.
		this.cmbGroup.Width = (this.cmbList.Width = this.datEnd.Bounds.Right - this.cmbList.Location.X);
		// Centres each row label in the gap between the left marker's right edge and the right
		// marker column. With 188 and 279 and a 77-wide label, (279 - 77 - 188) / 2 + 188 = 195,
		// which is the designer position.
		num = this.txtDuration1.Bounds.Right + 6 + 11;
		int x = this.shiftedControls[0].Location.X;
		this.lblDate.Location = new Point((x - this.lblDate.Width - num) / 2 + num, this.lblDate.Location.Y);
		this.lblDuration.Location = new Point((x - num - this.lblDuration.Width) / 2 + num, this.lblDuration.Location.Y);
		this.lblMax.Location = new Point((x - num - this.lblMax.Width) / 2 + num, this.lblMax.Location.Y);
		this.lblMin.Location = new Point((x - num - this.lblMin.Width) / 2 + num, this.lblMin.Location.Y);
		this.lblMean.Location = new Point((x - num - this.lblMean.Width) / 2 + num, this.lblMean.Location.Y);
		this.lblTotal.Location = new Point((x - num - this.lblTotal.Width) / 2 + num, this.lblTotal.Location.Y);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout: these positions and sizes are the baseline that the constructor and
	/// UpdateLabels measure against and shift.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnOK = new NButton();
		this.lblTS = new Label();
		this.cmbGroup = new ComboBoxWithDefaultText();
		this.btnCancel = new NButton();
		this.lblGroup = new Label();
		this.chkDate = new NCheckBox();
		this.lblDate = new Label();
		this.lblCriteria = new Label();
		this.chkDuration = new NCheckBox();
		this.lblDuration = new Label();
		this.txtDuration2 = new CaptionTextBox();
		this.txtDuration1 = new CaptionTextBox();
		this.chkMax = new NCheckBox();
		this.lblMax = new Label();
		this.txtMax2 = new CaptionTextBox();
		this.txtMax1 = new CaptionTextBox();
		this.chkMin = new NCheckBox();
		this.lblMin = new Label();
		this.txtMin2 = new CaptionTextBox();
		this.txtMin1 = new CaptionTextBox();
		this.chkMean = new NCheckBox();
		this.lblMean = new Label();
		this.txtMean2 = new CaptionTextBox();
		this.txtMean1 = new CaptionTextBox();
		this.chkTotal = new NCheckBox();
		this.lblTotal = new Label();
		this.txtTotal2 = new CaptionTextBox();
		this.txtTotal1 = new CaptionTextBox();
		this.datEnd = new DropButtonDateTimePicker();
		this.datStart = new DropButtonDateTimePicker();
		this.cmbList = new ItemGridControl();
		this.btnClear = new NButton();
		this.lblNotes = new Label();
		base.SuspendLayout();
		this.btnOK.Location = new Point(204, 292);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(119, 23);
		this.btnOK.TabIndex = 28;
		this.btnOK.Text = "OK";
		this.lblTS.AutoSize = true;
		this.lblTS.Location = new Point(25, 79);
		this.lblTS.Name = "lblTS";
		this.lblTS.Size = new System.Drawing.Size(15, 13);
		this.lblTS.TabIndex = 43;
		this.lblTS.Text = "ts";
		this.cmbGroup.DefaultText = null;
		this.cmbGroup.Editable = true;
		this.cmbGroup.ListProperties.CheckBoxDataMember = "";
		this.cmbGroup.ListProperties.DataSource = null;
		this.cmbGroup.ListProperties.DisplayMember = "";
		this.cmbGroup.Location = new Point(123, 49);
		this.cmbGroup.Name = "cmbGroup";
		this.cmbGroup.Size = new System.Drawing.Size(258, 21);
		this.cmbGroup.TabIndex = 1;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(329, 292);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 29;
		this.btnCancel.Text = "&Cancel";
		this.lblGroup.AutoSize = true;
		this.lblGroup.Location = new Point(25, 52);
		this.lblGroup.Name = "lblGroup";
		this.lblGroup.Size = new System.Drawing.Size(92, 13);
		this.lblGroup.TabIndex = 44;
		this.lblGroup.Text = "Extend events by:";
		this.chkDate.ButtonProperties.BorderOffset = 2;
		this.chkDate.Location = new Point(61, 131);
		this.chkDate.Name = "chkDate";
		this.chkDate.Size = new System.Drawing.Size(19, 19);
		this.chkDate.TabIndex = 3;
		this.lblDate.AutoSize = true;
		this.lblDate.Location = new Point(195, 133);
		this.lblDate.Name = "lblDate";
		this.lblDate.Size = new System.Drawing.Size(77, 13);
		this.lblDate.TabIndex = 48;
		this.lblDate.Text = "hours following";
		this.lblDate.TextAlign = ContentAlignment.MiddleLeft;
		this.lblCriteria.AutoSize = true;
		this.lblCriteria.Location = new Point(25, 106);
		this.lblCriteria.Name = "lblCriteria";
		this.lblCriteria.Size = new System.Drawing.Size(15, 13);
		this.lblCriteria.TabIndex = 49;
		this.lblCriteria.Text = "ts";
		this.chkDuration.ButtonProperties.BorderOffset = 2;
		this.chkDuration.Location = new Point(61, 155);
		this.chkDuration.Name = "chkDuration";
		this.chkDuration.Size = new System.Drawing.Size(19, 19);
		this.chkDuration.TabIndex = 6;
		this.lblDuration.AutoSize = true;
		this.lblDuration.Location = new Point(195, 158);
		this.lblDuration.Name = "lblDuration";
		this.lblDuration.Size = new System.Drawing.Size(77, 13);
		this.lblDuration.TabIndex = 53;
		this.lblDuration.Text = "hours following";
		this.lblDuration.TextAlign = ContentAlignment.MiddleLeft;
		this.txtDuration2.Location = new Point(296, 156);
		this.txtDuration2.Name = "txtDuration2";
		this.txtDuration2.Size = new System.Drawing.Size(85, 18);
		this.txtDuration2.TabIndex = 8;
		this.txtDuration1.Location = new Point(86, 156);
		this.txtDuration1.Name = "txtDuration1";
		this.txtDuration1.Size = new System.Drawing.Size(85, 18);
		this.txtDuration1.TabIndex = 7;
		this.chkMax.ButtonProperties.BorderOffset = 2;
		this.chkMax.Location = new Point(61, 179);
		this.chkMax.Name = "chkMax";
		this.chkMax.Size = new System.Drawing.Size(19, 19);
		this.chkMax.TabIndex = 9;
		this.lblMax.AutoSize = true;
		this.lblMax.Location = new Point(195, 182);
		this.lblMax.Name = "lblMax";
		this.lblMax.Size = new System.Drawing.Size(77, 13);
		this.lblMax.TabIndex = 57;
		this.lblMax.Text = "hours following";
		this.lblMax.TextAlign = ContentAlignment.MiddleLeft;
		this.txtMax2.Location = new Point(296, 180);
		this.txtMax2.Name = "txtMax2";
		this.txtMax2.Size = new System.Drawing.Size(85, 18);
		this.txtMax2.TabIndex = 11;
		this.txtMax1.Location = new Point(86, 180);
		this.txtMax1.Name = "txtMax1";
		this.txtMax1.Size = new System.Drawing.Size(85, 18);
		this.txtMax1.TabIndex = 10;
		this.chkMin.ButtonProperties.BorderOffset = 2;
		this.chkMin.Location = new Point(61, 203);
		this.chkMin.Name = "chkMin";
		this.chkMin.Size = new System.Drawing.Size(19, 19);
		this.chkMin.TabIndex = 12;
		this.lblMin.AutoSize = true;
		this.lblMin.Location = new Point(195, 206);
		this.lblMin.Name = "lblMin";
		this.lblMin.Size = new System.Drawing.Size(77, 13);
		this.lblMin.TabIndex = 61;
		this.lblMin.Text = "hours following";
		this.lblMin.TextAlign = ContentAlignment.MiddleLeft;
		this.txtMin2.Location = new Point(296, 204);
		this.txtMin2.Name = "txtMin2";
		this.txtMin2.Size = new System.Drawing.Size(85, 18);
		this.txtMin2.TabIndex = 14;
		this.txtMin1.Location = new Point(86, 204);
		this.txtMin1.Name = "txtMin1";
		this.txtMin1.Size = new System.Drawing.Size(85, 18);
		this.txtMin1.TabIndex = 13;
		this.chkMean.ButtonProperties.BorderOffset = 2;
		this.chkMean.Location = new Point(61, 227);
		this.chkMean.Name = "chkMean";
		this.chkMean.Size = new System.Drawing.Size(19, 19);
		this.chkMean.TabIndex = 15;
		this.lblMean.AutoSize = true;
		this.lblMean.Location = new Point(195, 230);
		this.lblMean.Name = "lblMean";
		this.lblMean.Size = new System.Drawing.Size(77, 13);
		this.lblMean.TabIndex = 65;
		this.lblMean.Text = "hours following";
		this.lblMean.TextAlign = ContentAlignment.MiddleLeft;
		this.txtMean2.Location = new Point(296, 228);
		this.txtMean2.Name = "txtMean2";
		this.txtMean2.Size = new System.Drawing.Size(85, 18);
		this.txtMean2.TabIndex = 17;
		this.txtMean1.Location = new Point(86, 228);
		this.txtMean1.Name = "txtMean1";
		this.txtMean1.Size = new System.Drawing.Size(85, 18);
		this.txtMean1.TabIndex = 16;
		this.chkTotal.ButtonProperties.BorderOffset = 2;
		this.chkTotal.Location = new Point(61, 251);
		this.chkTotal.Name = "chkTotal";
		this.chkTotal.Size = new System.Drawing.Size(19, 19);
		this.chkTotal.TabIndex = 18;
		this.lblTotal.AutoSize = true;
		this.lblTotal.Location = new Point(195, 254);
		this.lblTotal.Name = "lblTotal";
		this.lblTotal.Size = new System.Drawing.Size(77, 13);
		this.lblTotal.TabIndex = 69;
		this.lblTotal.Text = "hours following";
		this.lblTotal.TextAlign = ContentAlignment.MiddleLeft;
		this.txtTotal2.Location = new Point(296, 252);
		this.txtTotal2.Name = "txtTotal2";
		this.txtTotal2.Size = new System.Drawing.Size(85, 18);
		this.txtTotal2.TabIndex = 20;
		this.txtTotal1.Location = new Point(86, 252);
		this.txtTotal1.Name = "txtTotal1";
		this.txtTotal1.Size = new System.Drawing.Size(85, 18);
		this.txtTotal1.TabIndex = 19;
		this.datEnd.BackColor = Color.FromArgb(245, 245, 245);
		this.datEnd.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datEnd.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datEnd.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datEnd.CalendarTrailingForeColor = Color.FromArgb(153, 153, 153);
		this.datEnd.CustomFormat = "MMM d";
		this.datEnd.ForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.Format = DateTimePickerFormat.Custom;
		this.datEnd.Location = new Point(296, 129);
		this.datEnd.Name = "datEnd";
		this.datEnd.Size = new System.Drawing.Size(85, 21);
		this.datEnd.TabIndex = 5;
		this.datStart.BackColor = Color.FromArgb(245, 245, 245);
		this.datStart.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datStart.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datStart.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datStart.CalendarTrailingForeColor = Color.FromArgb(153, 153, 153);
		this.datStart.CustomFormat = "MMM d";
		this.datStart.ForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.Format = DateTimePickerFormat.Custom;
		this.datStart.Location = new Point(86, 129);
		this.datStart.Name = "datStart";
		this.datStart.Size = new System.Drawing.Size(85, 21);
		this.datStart.TabIndex = 4;
		this.cmbList.Caption(null);
		this.cmbList.PopupWidth(258);
		this.cmbList.IsActive(true);
		this.cmbList.Location = new Point(123, 76);
		this.cmbList.Name = "cmbList";
		this.cmbList.Size = new System.Drawing.Size(258, 21);
		this.cmbList.TabIndex = 2;
		this.btnClear.Location = new Point(12, 292);
		this.btnClear.Name = "btnClear";
		this.btnClear.Size = new System.Drawing.Size(75, 23);
		this.btnClear.TabIndex = 22;
		this.btnClear.Text = "OK";
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new Point(25, 20);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(15, 13);
		this.lblNotes.TabIndex = 70;
		this.lblNotes.Text = "ts";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(416, 327);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.btnClear);
		base.Controls.Add(this.datEnd);
		base.Controls.Add(this.datStart);
		base.Controls.Add(this.chkTotal);
		base.Controls.Add(this.lblTotal);
		base.Controls.Add(this.txtTotal2);
		base.Controls.Add(this.txtTotal1);
		base.Controls.Add(this.chkMean);
		base.Controls.Add(this.lblMean);
		base.Controls.Add(this.txtMean2);
		base.Controls.Add(this.txtMean1);
		base.Controls.Add(this.chkMin);
		base.Controls.Add(this.lblMin);
		base.Controls.Add(this.txtMin2);
		base.Controls.Add(this.txtMin1);
		base.Controls.Add(this.chkMax);
		base.Controls.Add(this.lblMax);
		base.Controls.Add(this.txtMax2);
		base.Controls.Add(this.txtMax1);
		base.Controls.Add(this.chkDuration);
		base.Controls.Add(this.lblDuration);
		base.Controls.Add(this.txtDuration2);
		base.Controls.Add(this.txtDuration1);
		base.Controls.Add(this.lblCriteria);
		base.Controls.Add(this.chkDate);
		base.Controls.Add(this.lblDate);
		base.Controls.Add(this.cmbList);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.lblTS);
		base.Controls.Add(this.cmbGroup);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblGroup);
		base.Name = "FormAutoGroup";
		this.Text = "FormAutoGroup";
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// The start date kept between openings. While it holds the default year-1 value, the
	/// constructor fills in defaults.
	/// </summary>
	private static DateTime timeArray;

	private static DateTime savedEndDate;

	private static bool savedDateChecked = false;

	private static bool savedDurationChecked = false;

	private static bool savedMaxChecked = false;

	private static bool savedMinChecked = false;

	private static bool hasTimeArray = false;

	private static bool isPlaying = false;

	/// <summary>
	/// The lower bounds default to "0" and the upper bounds to "1", so the defaults pass the strict
	/// less-than check in ValidateInputs.
	/// </summary>
	private static string savedDurationFrom = "0";

	private static string savedMaxFrom = "0";

	private static string savedMinFrom = "0";

	private static string savedMeanFrom = "0";

	private static string savedTotalFrom = "0";

	private static string savedDurationTo = "1";

	private static string savedMaxTo = "1";

	private static string savedMinTo = "1";

	private static string flagSettingKey = "1";

	private static string profileSettingKey = "1";

	private const int MarkerHeight = 11;

	/// <summary>
	/// The right-hand markers followed by the right-hand inputs. UpdateLabels shifts them together,
	/// using the first element's X as the reference.
	/// </summary>
	private List<Control> shiftedControls;

	/// <summary>
	/// Set only after a successful OK. The closing handler reads it to choose between OK and Cancel
	/// as the DialogResult.
	/// </summary>
	private bool accepted;

	private FormMain formMain;

	private IContainer components;

	private ItemGridControl cmbList;

	private NButton btnOK;

	private Label lblTS;

	private ComboBoxWithDefaultText cmbGroup;

	private NButton btnCancel;

	private Label lblGroup;

	private NCheckBox chkDate;

	private Label lblDate;

	private Label lblCriteria;

	private NCheckBox chkDuration;

	private Label lblDuration;

	private CaptionTextBox txtDuration2;

	private CaptionTextBox txtDuration1;

	private NCheckBox chkMax;

	private Label lblMax;

	private CaptionTextBox txtMax2;

	private CaptionTextBox txtMax1;

	private NCheckBox chkMin;

	private Label lblMin;

	private CaptionTextBox txtMin2;

	private CaptionTextBox txtMin1;

	private NCheckBox chkMean;

	private Label lblMean;

	private CaptionTextBox txtMean2;

	private CaptionTextBox txtMean1;

	private NCheckBox chkTotal;

	private Label lblTotal;

	private CaptionTextBox txtTotal2;

	private CaptionTextBox txtTotal1;

	private DropButtonDateTimePicker datEnd;

	private DropButtonDateTimePicker datStart;

	private NButton btnClear;

	private Label lblNotes;
}
