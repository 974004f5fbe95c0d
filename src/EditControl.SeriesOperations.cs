/*
 * Applies arithmetic, clamping, stitching, splitting and cropping edits to the time series picked
 * in the edit panel, reading operands from text boxes, option buttons and combo boxes. Each
 * operation validates its inputs first and, on failure, shows a message and returns with changed
 * still false. Operations with a constant operand work only on the index range from
 * GetTimeIndexRange. Series that have no points in that range are gathered into one log message
 * written through the main form. Operations with a series operand refuse to run while a graph time
 * range is set, and call GigaChart.AccumulateRainfallSeries when the two series' times differ.
 * Split options are loaded from and saved to the shared TimeSeriesSplitter instance, so they carry
 * over between uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

public partial class EditControl : UserControl
{
    /// <summary>
    /// Adds the series chosen in cmbAdd into every other series in the list, passing chkExtend to
    /// AddSeries. changed is a ref parameter that is only ever set to true here, never reset, so
    /// the caller's earlier value survives when nothing is added.
    /// </summary>
    private void ApplyAdd2(List<TimeSeriesType> seriesList, ref bool changed)
	{
		// Series-to-series operations are blocked while a time range is set; the message text has
		// each ". " followed by a blank line.
		if (this.mainForm.Graph.IsTimeRangeSet())
		{
			FormMessage.ShowTextWithCaptionAndIcon(GetTimestepCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		TimeSeriesType addSeries = null;
		// The selected index is checked against items.method_2() before method_10 reads the entry,
		// and the entry's object_0 must be a TimeSeriesType; otherwise addSeries stays null and
		// the message below quotes the combo text.
		if (this.cmbAdd.SelectedIndex() >= 0 && this.cmbAdd.SelectedIndex() < this.cmbAdd.items.method_2())
		{
			object item = this.cmbAdd.items.method_10(this.cmbAdd.SelectedIndex()).object_0;
			if (item is TimeSeriesType)
			{
				addSeries = (TimeSeriesType)item;
			}
		}
		if (addSeries == null)
		{
			FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3396"), this.cmbAdd.Text), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		foreach (TimeSeriesType series in seriesList)
		{
			// The operand is skipped by reference, so it is never added to itself even when it is
			// also in the list.
			if (series != addSeries)
			{
				series.AddSeries(addSeries, this.chkExtend.Checked);
				changed = true;
			}
		}
	}

	/// <summary>
	/// A null file or an empty export does nothing. Otherwise the exported text is put on the
	/// clipboard before PasteClipboardText runs, because that call reads it back from there. Any
	/// exception from either step is shown in an error dialog instead of propagating.
	/// </summary>
	private void CopyToClipboard(FileType file)
	{
		if (file == null)
		{
			return;
		}
		try
		{
            string text = this.mainForm.Graph.ExportFileToText(file);
			if (!string.IsNullOrEmpty(text))
			{
                Clipboard.SetText(text);
				this.mainForm.Graph.PasteClipboardText();
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Subtracts either the number in txtSubtract (optSubtract0) or the series chosen in
	/// cmbSubtract from each selected series.
	/// </summary>
	private void ApplySubtract(List<TimeSeriesType> seriesList, out bool changed)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		int endIndex;
		int startIndex = endIndex = 0;
		changed = false;
        float value;
        if (this.optSubtract0.Checked)
		{
			try
			{
                // A parse failure clears and refocuses the box and returns before any series is
                // touched, leaving changed false.
                value = System.Convert.ToSingle(this.txtSubtract.Text);
			}
			catch (Exception exception)
			{
                FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4676"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtSubtract.Text = string.Empty;
				this.txtSubtract.Focus();
				return;
			}
			foreach (TimeSeriesType timeSeriesType in seriesList)
			{
				// startIndex and endIndex are reused across iterations; GetTimeIndexRange
				// overwrites both on every call.
				if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex))
				{
					stringBuilder.AppendLine(timeSeriesType.ID + ": " + GetShiftCaption());
				}
				else
				{
					// chkNegativeValues is handed to SubtractRange, which applies it within the
					// range; the series branch below applies the same check itself.
					timeSeriesType.SubtractRange(startIndex, endIndex, value, this.chkNegativeValues.Checked);
					changed = true;
				}
			}
		}
		else
		{
			if (this.mainForm.Graph.IsTimeRangeSet())
			{
				FormMessage.ShowTextWithCaptionAndIcon(GetTimestepCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			TimeSeriesType subtractSeries = null;
			if (this.cmbSubtract.SelectedIndex() >= 0 && this.cmbSubtract.SelectedIndex() < this.cmbSubtract.items.method_2())
			{
				object item = this.cmbSubtract.items.method_10(this.cmbSubtract.SelectedIndex()).object_0;
				if (item is TimeSeriesType)
				{
					subtractSeries = (TimeSeriesType)item;
				}
			}
			if (subtractSeries == null)
			{
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3396"), this.cmbSubtract.Text), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
            TimeSeriesType timeSeriesType2 = subtractSeries;
            for (int j = 0; j < seriesList.Count; j++)
            {
                TimeSeriesType timeSeriesType = seriesList[j];
                // Subtract skips the source series by reference. A warning is shown only when it is the
                // only series selected. A skipped series still falls through to mark its file as
                // changed.
                if (timeSeriesType != timeSeriesType2)
                {
                    // The loop below indexes both series by the same position up to the operand's
                    // NumPoints, so it relies on the target holding at least that many values
                    // after this call.
                    if (!timeSeriesType.HasSameTimes(timeSeriesType2))
                    {
                        GigaChart.AccumulateRainfallSeries(timeSeriesType, 0, timeSeriesType2, timeSeriesType.Fn, false);
                    }
					for (int index = 0; index < timeSeriesType2.NumPoints; index++)
					{
                        // For example, 5.0 minus 7.5 gives -2.5, which is stored as 0 when
                        // chkNegativeValues is unchecked.
                        value = timeSeriesType.Value[index] - timeSeriesType2.Value[index];
                        if (!this.chkNegativeValues.Checked && value < 0f)
						{
                            value = 0f;
						}
                        timeSeriesType.Value[index] = value;
                    }
                }
                else if (seriesList.Count == 1)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4677"), MessageBoxIcon.Hand);
					continue;
				}
				timeSeriesType.Fn.TSFile.HasChanged = true;
			}
			// Once validation passes, changed is true even if the loop edited nothing, for example
			// when the only series was the operand.
			changed = true;
		}
		// Only the constant branch appends to the builder, so a log entry can come only from that
		// branch.
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			this.mainForm.WriteLogMessage(text, GetCaptionText());
		}
	}

	/// <summary>
	/// Multiplies each selected series by the constant in txtMultiply (optMultiply0) or by the
	/// series in cmbMultiply (optMultiply1); with neither option checked, nothing happens and
	/// changed stays false.
	/// </summary>
	private void ApplyMultiply(List<TimeSeriesType> seriesList, out bool changed)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		changed = false;
		int startIndex = 0;
		int endIndex = 0;
		if (this.optMultiply0.Checked)
		{
			try
			{
				// This conversion only validates the text; its result is discarded and the text is
				// converted again for each MultiplyRange call.
				Convert.ToSingle(this.txtMultiply.Text);
			}
			catch (Exception exception)
			{
				FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4678"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtMultiply.Text = "";
				this.txtMultiply.Focus();
				return;
			}
			foreach (TimeSeriesType timeSeriesType in seriesList)
			{
				if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex))
				{
					stringBuilder.AppendLine(timeSeriesType.ID + ": " + GetShiftCaption());
				}
				else
				{
					timeSeriesType.MultiplyRange(startIndex, endIndex, System.Convert.ToSingle(this.txtMultiply.Text));
					changed = true;
				}
			}
		}
		else if (this.optMultiply1.Checked)
		{
			if (this.mainForm.Graph.IsTimeRangeSet())
			{
				FormMessage.ShowTextWithCaptionAndIcon(GetTimestepCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			TimeSeriesType timeSeriesType2 = null;
			if (this.cmbMultiply.SelectedIndex() >= 0 && this.cmbMultiply.SelectedIndex() < this.cmbMultiply.items.method_2())
			{
				object item = this.cmbMultiply.items.method_10(this.cmbMultiply.SelectedIndex()).object_0;
				if (item is TimeSeriesType)
				{
					timeSeriesType2 = (TimeSeriesType)item;
				}
			}
			if (timeSeriesType2 == null)
			{
				// An empty combo gets a different message from unmatched text, and focus goes back
				// to the combo in both cases.
				if (string.IsNullOrEmpty(this.cmbMultiply.Text))
				{
					FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6165"), GetCaptionText(), MessageBoxIcon.Hand);
				}
				else
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3396"), this.cmbMultiply.Text), GetCaptionText(), MessageBoxIcon.Hand);
				}
				this.cmbMultiply.Focus();
				return;
			}
			TimeSeriesType timeSeriesType = timeSeriesType2;
            bool extend = this.chkExtendMultiply.Checked ? true : false;
            
            for (int j = 0; j < seriesList.Count; j++)
			{
				TimeSeriesType timeSeriesType3 = seriesList[j];
				// A series is never combined with itself. Series are compared by reference here,
				// as in subtract.
				if (timeSeriesType3 != timeSeriesType)
				{
					if (!timeSeriesType.HasSameTimes(timeSeriesType3))
					{
						// extend is passed on here and also chooses which of the two loops below
						// aligns the values.
						GigaChart.AccumulateRainfallSeries(timeSeriesType3, 0, timeSeriesType, timeSeriesType3.Fn, extend);
					}
					if (extend)
					{
						// With extend, i becomes the first target index whose time equals the
						// operand's first time, or the target length if none matches. The operand
						// is then applied from there: if it starts at the target's third
						// timestamp, i is 2 and target[2] is multiplied by operand[0], target[3]
						// by operand[1], and so on. This needs the target to have values up to
						// index i plus the operand length minus one.
						DateTime d = timeSeriesType.Time[0];
						int i = 0;
						while (i < timeSeriesType3.Time.Length)
						{
							DateTime t = timeSeriesType3.Time[i];
							if (d.CompareTo(t) == 0)
							{
								break;
							}
							i++;
						}
						for (int k = 0; k < timeSeriesType.Time.Length; k++)
						{
							float val = timeSeriesType3.Value[i + k] * timeSeriesType.Value[k];
							timeSeriesType3.Value[i + k] = val;
						}
					}
					else
					{
						// Without extend, positions are matched one to one over the target's
						// length, so the operand must hold at least as many values as the target.
						for (int i = 0; i < timeSeriesType3.Time.Length; i++)
						{
							float val = timeSeriesType.Value[i] * timeSeriesType3.Value[i];
							timeSeriesType3.Value[i] = val;
						}
					}
					// The file is flagged changed and the target loaded, so the edit is kept and
					// shown.
					timeSeriesType3.Fn.TSFile.HasChanged = true;
					timeSeriesType3.IsLoaded = true;
					changed = true;
				}
			}
		}
		if (stringBuilder.Length > 0)
		{
			this.mainForm.WriteLogMessage(stringBuilder.ToString(), GetCaptionText());
		}
	}

	/// <summary>
	/// Divides each selected series by the constant in txtDivide or by the series in cmbDivide,
	/// following the same steps as ApplyMultiply.
	/// </summary>
	private void ApplyDivide(List<TimeSeriesType> seriesList, out bool changed)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		changed = false;
		int startIndex = 0;
		int endIndex = 0;
		if (this.optDivide0.Checked)
		{
			try
			{
				float divisor = Convert.ToSingle(this.txtDivide.Text);
				// A zero divisor is rejected before any series is touched; only a parse failure
				// clears and refocuses the box.
				if (divisor == 0f)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4679"), MessageBoxIcon.Hand);
					return;
				}
			}
			catch (Exception exception)
			{
				FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4680"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtDivide.Text = "";
				this.txtDivide.Focus();
				return;
			}
			foreach (TimeSeriesType timeSeriesType in seriesList)
			{
				if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex))
				{
					stringBuilder.AppendLine(timeSeriesType.ID + ": " + GetShiftCaption());
				}
				else
				{
					timeSeriesType.DivideRange(startIndex, endIndex, Convert.ToSingle(this.txtDivide.Text));
					changed = true;
				}
			}
		}
		else if (this.optDivide1.Checked)
		{
			if (this.mainForm.Graph.IsTimeRangeSet())
			{
				FormMessage.ShowTextWithCaptionAndIcon(GetTimestepCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			TimeSeriesType timeSeriesType2 = null;
			if (this.cmbDivide.SelectedIndex() >= 0 && this.cmbDivide.SelectedIndex() < this.cmbDivide.items.method_2())
			{
				object item = this.cmbDivide.items.method_10(this.cmbDivide.SelectedIndex()).object_0;
				if (item is TimeSeriesType)
				{
					timeSeriesType2 = (TimeSeriesType)item;
				}
			}
			if (timeSeriesType2 == null)
			{
				if (string.IsNullOrEmpty(this.cmbDivide.Text))
				{
					FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6165"), GetCaptionText(), MessageBoxIcon.Hand);
				}
				else
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3396"), this.cmbDivide.Text), GetCaptionText(), MessageBoxIcon.Hand);
				}
				this.cmbDivide.Focus();
				return;
			}
			// Any exact zero in the operand stops the whole operation before any target is
			// changed, so no series is left partly divided.
			for (int k = 0; k < timeSeriesType2.Value.Length; k++)
			{
				if (timeSeriesType2.Value[k] == 0f)
				{
					FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3397") + string.Format(Localizer2.GetLocalizedString("8468"), timeSeriesType2.ID), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
			}
			TimeSeriesType timeSeriesType = timeSeriesType2;
			bool extend = this.chkExtendDivide.Checked ? true : false;
			int j = 0;
			while (j < seriesList.Count)
			{
				TimeSeriesType timeSeriesType3 = seriesList[j];
				if (timeSeriesType3 != timeSeriesType)
				{
					if (!timeSeriesType.HasSameTimes(timeSeriesType3))
					{
						GigaChart.AccumulateRainfallSeries(timeSeriesType3, 0, timeSeriesType, timeSeriesType3.Fn, extend);
					}
					if (extend)
					{
						// The same alignment as in multiply: the target's value at i + k is
						// divided by operand[k], with the same length requirement on the target.
						DateTime d = timeSeriesType.Time[0];
						int i = 0;
						while (i < timeSeriesType3.Time.Length)
						{
							DateTime t = timeSeriesType3.Time[i];
							if (d.CompareTo(t) == 0)
							{
								break;
							}
							i++;
						}
						for (int k = 0; k < timeSeriesType.Time.Length; k++)
						{
							float val = timeSeriesType3.Value[i + k] / timeSeriesType.Value[k];
							timeSeriesType3.Value[i + k] = val;
						}
					}
					else
					{
						for (int i = 0; i < timeSeriesType3.Time.Length; i++)
						{
							// The target is the dividend here: target[i] / operand[i], over the
							// target's length.
							float val = timeSeriesType3.Value[i] / timeSeriesType.Value[i];
							timeSeriesType3.Value[i] = val;
						}
					}
					timeSeriesType3.Fn.TSFile.HasChanged = true;
					timeSeriesType3.IsLoaded = true;
					changed = true;
				}
				j++;
			}
		}
		if (stringBuilder.Length > 0)
		{
			this.mainForm.WriteLogMessage(stringBuilder.ToString(), GetCaptionText());
		}
	}

	/// <summary>
	/// Clamps each selected series within its range. Only the bounds whose options are checked are
	/// parsed; an unchecked bound stays 0 and is passed to ClampRange together with its false flag.
	/// </summary>
	private void ApplyMinMax(List<TimeSeriesType> seriesList, out bool changed)
	{
		float max = 0f;
		float min = 0f;
		StringBuilder stringBuilder = new StringBuilder();
		changed = false;
		try
		{
			if (this.optMin.Checked)
			{
				min = System.Convert.ToSingle(this.txtMin.Text);
			}
			if (this.optMax.Checked)
			{
				max = System.Convert.ToSingle(this.txtMax.Text);
			}
		}
		catch (Exception exception)
		{
			// One catch serves both boxes, so when both options are checked both messages appear
			// and both boxes are cleared even if only one failed; focus ends on txtMin.
			if (this.optMax.Checked)
			{
				FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4681"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtMax.Text = string.Empty;
				this.txtMax.Focus();
			}
			if (this.optMin.Checked)
			{
				FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4682"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtMin.Text = string.Empty;
				this.txtMin.Focus();
			}
			return;
		}
		int startIndex = 0;
		int endIndex = 0;
		foreach (TimeSeriesType timeSeriesType in seriesList)
		{
			if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex))
			{
				stringBuilder.AppendLine(timeSeriesType.ID + ": " + GetShiftCaption());
			}
			else
			{
                timeSeriesType.ClampRange(startIndex, endIndex, this.optMax.Checked, max, this.optMin.Checked, min);
				changed = true;
			}
		}
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			this.mainForm.WriteLogMessage(text, GetCaptionText());
		}
	}

	/// <summary>
	/// Builds a new series in the first series' file by stitching all the selected series together;
	/// at least two series are needed.
	/// </summary>
	private void StitchSeries(List<TimeSeriesType> seriesList, out bool changed)
	{
		changed = false;
		if (seriesList.Count <= 1)
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("10736"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		double interval;
		// The first series sets the reference interval. Every other series must have a constant
		// interval exactly equal to it and a start offset that is a whole number of intervals.
		if (!seriesList[0].IsConstantInterval(out interval))
		{
			FormMessage.ShowTextWithCaptionAndIcon(seriesList[0].ID + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("5294"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		for (int i = 1; i < seriesList.Count; i++)
		{
			double otherInterval;
			if (!seriesList[i].IsConstantInterval(out otherInterval))
			{
				FormMessage.ShowTextWithCaptionAndIcon(seriesList[i].ID + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("5294"), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			if (otherInterval != interval)
			{
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3648"), seriesList[i].ID, seriesList[0].ID), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			TimeSpan timeSpan = seriesList[i].Time[0] - seriesList[0].Time[0];
			// The interval is divided into TotalMinutes, so it is treated as minutes. With 15, an
			// offset of 45 minutes gives 3.0 and passes, while 50 minutes gives about 3.333 and
			// fails. Only a fraction just above a whole number passes, so 2.9995 fails too.
			double steps = Math.Abs(timeSpan.TotalMinutes) / otherInterval;
			if (!(steps - (int)steps <= 0.001))
			{
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3648"), seriesList[i].ID, seriesList[0].ID), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
		}
		// The name is trimmed, and a null Text is handled before the emptiness check.
		string text = this.txtStitchName.Text;
		if (text != null)
		{
			text = text.Trim();
		}
		if (string.IsNullOrEmpty(text))
		{
			FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatCaption(this.lblStitchName.Text), GetCaptionText(), MessageBoxIcon.Hand);
			txtStitchName.Text = string.Empty;
			txtStitchName.Focus();
			return;
		}
		TimeSeriesType timeSeriesType = seriesList[0];
		// The name must not already exist in the first series' file, because GetOrAddLocation
		// below would otherwise return that existing series.
		if (timeSeriesType.Fn.HasLocation(text))
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6825"), GetCaptionText(), MessageBoxIcon.Hand);
			txtStitchName.Text = string.Empty;
			txtStitchName.Focus();
			return;
		}
		// UseAverage is the default when neither preceding nor following is chosen.
		StitchTSType stitchType;
		if (this.optUsePreceding.Checked)
		{
			stitchType = StitchTSType.UsePreceding;
		}
		else if (this.optUseFollowing.Checked)
		{
			stitchType = StitchTSType.UseFollowing;
		}
		else
		{
			stitchType = StitchTSType.UseAverage;
		}
		// The new series is marked loaded and selected, and the file is marked changed, before
		// StitchUtilities fills it. Afterwards the file's tree node is re-added so the new series
		// shows up.
		TimeSeriesType timeSeriesType2 = timeSeriesType.Fn.GetOrAddLocation(text);
		timeSeriesType2.IsLoaded = true;
		timeSeriesType2.IsSelected = true;
		if (timeSeriesType.Fn.TSFile != null)
		{
			timeSeriesType.Fn.TSFile.HasChanged = true;
		}
        StitchUtilities.StitchSeries(timeSeriesType2, seriesList, stitchType, interval, chkGaps2Zeros.Checked);
		this.mainForm.Graph.AddFileNode(this.mainForm.Graph.fileTree, timeSeriesType.Fn.TSFile, true);
		changed = true;
	}

	/// <summary>
	/// Copies the shared splitter's state onto the form. Logging maps to splitting by events and
	/// ClipToRange maps to cropping. The selected-events box is enabled only when the graph returns
	/// a time range; the null-conditional calls also disable it when mainForm or Graph is null.
	/// </summary>
	private void LoadSplitSettings()
	{
		TimeSeriesSplitter splitter = TimeSeriesSplitter.GetInstance();
		this.optSplitByValue.Checked = !splitter.Logging;
		this.optSplitByEvents.Checked = splitter.Logging;
		this.optInterpolate.Checked = !splitter.ClipToRange;
		this.optCrop.Checked = splitter.ClipToRange;
		DisaggregationEngine.StormEvent selectedEvent = this.mainForm?.Graph?.GetTimeRange();
		this.chkSelectedEventsOnly.Enabled = (selectedEvent != null);
		this.chkSelectedEventsOnly.Checked = splitter.Enabled;
	}

	/// <summary>
	/// Enabled is stored as true only when the selected-events box is both enabled and checked, so
	/// a disabled box always saves false.
	/// </summary>
	private void SaveSplitSettings()
	{
		TimeSeriesSplitter.GetInstance().Logging = this.optSplitByEvents.Checked;
		TimeSeriesSplitter.GetInstance().ClipToRange = this.optCrop.Checked;
		TimeSeriesSplitter.GetInstance().Enabled = this.chkSelectedEventsOnly.Enabled && this.chkSelectedEventsOnly.Checked;
	}

	/// <summary>
	/// Splits exactly one series, either into storm events or at a value threshold into a new
	/// series.
	/// </summary>
	private void SplitSeries(List<TimeSeriesType> seriesList, out bool changed)
	{
		changed = false;
		if (seriesList.Count != 1)
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4683"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		if (this.optSplitByEvents.Checked)
		{
			// Settings are saved before splitting, so the splitter instance reads the current form
			// choices.
			this.SaveSplitSettings();
			List<DisaggregationEngine.StormEvent> list;
			DisaggregationEngine.StormEvent selectedEvent = this.mainForm.Graph.GetTimeRange();
			// A single selected event is used only when the box is checked and a time range
			// exists; otherwise every event from EventsManager is used, and an empty or null list
			// ends in message 4670.
			if (this.chkSelectedEventsOnly.Checked && selectedEvent != null)
			{
				list = new List<DisaggregationEngine.StormEvent>
				{
					selectedEvent
				};
			}
			else
			{
				list = this.mainForm.Graph.EventsManager.GetAllEvents();
			}
			if (list != null && list.Count != 0)
			{
				TimeSeriesSplitter.GetInstance().SplitSeries(seriesList[0], list);
				this.mainForm.Graph.AddFileNode(this.mainForm.Graph.fileTree, seriesList[0].Fn.TSFile, true);
				changed = true;
				return;
			}
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4670"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
		else
		{
			if (this.mainForm.Graph.IsTimeRangeSet())
			{
				FormMessage.ShowTextWithCaptionAndIcon(GetTimestepCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
				return;
			}
			float threshold;
			try
			{
				threshold = System.Convert.ToSingle(this.txtSplit.Text);
			}
			catch (Exception exception)
			{
				FormMessage.ShowTextWithCaptionAndIcon(exception.Message + Localizer2.GetLocalizedString("4684"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtSplit.Text = string.Empty;
				this.txtSplit.Focus();
				return;
			}
			// The threshold must be positive; zero or a negative value clears the box and returns.
			if (threshold <= 0f)
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4685"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtSplit.Text = string.Empty;
				this.txtSplit.Focus();
				return;
			}
			string text = this.txtNewSplitID.Text;
			if (text != null)
			{
				text = text.Trim();
			}
			if (string.IsNullOrEmpty(text))
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4686"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtNewSplitID.Text = string.Empty;
				this.txtNewSplitID.Focus();
				return;
			}
			TimeSeriesType timeSeriesType = seriesList[0];
			// A name that is already taken gets the same message as an empty name.
			if (timeSeriesType.Fn.HasLocation(text))
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4686"), GetCaptionText(), MessageBoxIcon.Hand);
				this.txtNewSplitID.Text = string.Empty;
				this.txtNewSplitID.Focus();
				return;
			}
			TimeSeriesType newSeries = timeSeriesType.Fn.GetOrAddLocation(text);
			newSeries.IsLoaded = true;
            newSeries.IsSelected = true;
            // The new series is sized to the source's point count before SplitAboveThreshold fills
            // it.
            newSeries.ResizeData(timeSeriesType.NumPoints);
			StitchUtilities.SplitAboveThreshold(timeSeriesType, newSeries, threshold);
			this.mainForm.Graph.AddFileNode(this.mainForm.Graph.fileTree, timeSeriesType.Fn.TSFile, true);
			changed = true;
			return;
		}
	}

	/// <summary>
	/// Crops, or interpolates at the edges, each selected series to the graph's time range. Unlike
	/// the series operations, it requires that range to be set.
	/// </summary>
	private void CropOrInterpolate(List<TimeSeriesType> seriesList, out bool changed)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		changed = false;
		if (!this.mainForm.Graph.IsTimeRangeSet())
		{
			FormMessage.ShowTextWithCaptionAndIcon(GetSumCaption().Replace(". ", ". \r\n\r\n"), GetCaptionText(), MessageBoxIcon.Hand);
			return;
		}
        DateTime dateTime = this.mainForm.Graph.gclass65_0.StartTime;
        DateTime dateTime2 = this.mainForm.Graph.gclass65_0.EndTime;
		// The ends are swapped when the range was set backwards, so ClipToPeriod always gets start
		// before end.
		if (dateTime > dateTime2)
		{
			DateTime dt = dateTime;
			dateTime = dateTime2;
			dateTime2 = dt;
		}
		int endIndex;
		int startIndex = endIndex = 0;
		bool interpolate = this.optCropInterpolate.Checked;
		foreach (TimeSeriesType timeSeriesType in seriesList)
		{
			if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex))
			{
				stringBuilder.AppendLine(timeSeriesType.ID + ": " + GetShiftCaption());
			}
			else
			{
				bool isRainfall = timeSeriesType.Fn.IsRainfall;
				// The file's rainfall flag goes to ClipToPeriod together with the interpolate
				// choice.
				timeSeriesType.ClipToPeriod(startIndex, endIndex, dateTime, dateTime2, interpolate, isRainfall);
				changed = true;
			}
		}
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			this.mainForm.WriteLogMessage(text, GetCaptionText());
		}
	}

	/// <summary>
	/// Finds the index range of a series inside the selected time range, or inside the chart's
	/// manual X limits when no valid range exists. Those limits are converted from OLE Automation
	/// dates.
	/// </summary>
	private bool GetTimeIndexRange(TimeSeriesType series, ref int startIndex, ref int endIndex)
	{
		DateTime dateTime;
		DateTime dateTime2;
		TimeRange range = this.mainForm.Graph.gclass65_0;
		if (range != null && range.IsValid)
		{
			if (range.StartTime > range.EndTime)
			{
				dateTime = range.EndTime;
				dateTime2 = range.StartTime;
			}
			else
			{
				dateTime = range.StartTime;
				dateTime2 = range.EndTime;
			}
		}
		else
		{
			dateTime = DateTime.FromOADate(this.mainForm.Graph.Graph.PeGrid.Configure.ManualMinX);
			dateTime2 = DateTime.FromOADate(this.mainForm.Graph.Graph.PeGrid.Configure.ManualMaxX);
		}
		// Both scans treat Time as ascending. startIndex is the first point at or after the start,
		// or -1 when every point is earlier.
		startIndex = -1;
		int index;
		for (index = 0; index < series.NumPoints; index++)
		{
			if (series.Time[index] >= dateTime)
			{
				break;
			}
		}
		if (index < series.NumPoints)
		{
			startIndex = index;
		}
		endIndex = series.NumPoints;
		// The second scan goes on from startIndex, so endIndex is the first point after the end
		// and is exclusive. For times 0:00, 0:15, 0:30 and 0:45 and a range of 0:10 to 0:35,
		// startIndex is 1 and endIndex is 3.
		while (index < series.NumPoints)
		{
			if (series.Time[index] > dateTime2)
			{
				break;
			}
			index++;
		}
		endIndex = index;
		// Since the second scan never moves backwards, the result is false only when startIndex is
		// -1. A range that holds no points but has a point after it gives endIndex equal to
		// startIndex and still returns true.
		return endIndex >= startIndex && startIndex != -1;
	}
}
