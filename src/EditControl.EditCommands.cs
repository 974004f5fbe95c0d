/*
 * Runs the edit panel of a time-series editing control. It reads the chosen edit type from the
 * gallery, lays out the panel for that type, and runs the chosen command on the series picked in
 * the location combo box. UpdateEditPanel and ShowError share the title label, picture, location
 * combo and edit button; ShowError hides the combo and button so no command can be started from an
 * error state. btnEdit_Click turns the selection into a list of series, refuses writes to output
 * or read-only files for most edit types, then dispatches to one edit method, which reports
 * through an out flag whether the graph must be redrawn. Duplicates and sums go into a new file
 * object copied to the clipboard, while timestep edits and constant addition change the selected
 * series in place. ConsolidateSeries packs the samples that fall inside storm events into one
 * continuous series, using SampleSeriesAt to add interpolated points at event edges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Properties;
using Utility = PCSWMM.Utility;

public partial class EditControl : UserControl {

  /// <summary>
  /// Empties the item list and text of all five operand combo boxes and repaints each, so no stale
  /// choice from earlier series stays visible.
  /// </summary>
  private void ResetComboBoxes() {
    this.cmbAdd.ItemList.Clear();
    this.cmbAdd.Text = string.Empty;
    this.cmbAdd.Refresh();
    this.cmbSubtract.ItemList.Clear();
    this.cmbSubtract.Text = string.Empty;
    this.cmbSubtract.Refresh();
    this.cmbSum.ItemList.Clear();
    this.cmbSum.Text = string.Empty;
    this.cmbSum.Refresh();
    this.cmbDivide.ItemList.Clear();
    this.cmbDivide.Text = string.Empty;
    this.cmbDivide.Refresh();
    this.cmbMultiply.ItemList.Clear();
    this.cmbMultiply.Text = string.Empty;
    this.cmbMultiply.Refresh();
  }

  /// <summary>
  /// An out-of-range index throws inside the try and is only written to the console, so the current
  /// gallery selection is left as it was.
  /// </summary>
  public void SelectGalleryItem(int index) {
    try {
      Nevron.UI.WinForm.Controls.NGalleryItem nGalleryItem = this.lstItems.Items[index];
      this.lstItems.DeselectAllButOne(nGalleryItem);
    }
    catch (Exception arg) {
      Console.Write(arg.ToString());
    }
  }

  /// <summary>
  /// Returns 0 both when nothing is selected and when the first item is selected, so callers can't
  /// tell those two cases apart.
  /// </summary>
  public int GetSelectedIndex() {
    if (this.lstItems.SelectedItems == null) {
      return 0;
    }
    int result = 0;
    if (this.lstItems.SelectedItems.Length > 0) {
      result = this.lstItems.SelectedItems[0].Index;
    }
    return result;
  }

  /// <summary>
  /// The edit type is kept in the Tag of the selected gallery item's label; a null selection
  /// collection yields Duplicate.
  /// </summary>
  private EditControl.EditType GetEditType() {
    if (this.lstItems.SelectedItems == null) {
      return EditControl.EditType.Duplicate;
    }
    try {
      return (EditControl.EditType)((Nevron.UI.NUIFrameworkElement)this.lstItems.SelectedItems[0].Label).Tag;
    }
    catch {
      Nevron.UI.WinForm.Controls.NGalleryItem item = this.lstItems.Items[0];
      this.lstItems.DeselectAllButOne(item);
      return (EditControl.EditType)((Nevron.UI.NUIFrameworkElement)item.Label).Tag;
    }
  }

  /// <summary>
  /// Sets the panel's title, duration text and layout for the current edit type. With no series
  /// loaded it shows an error and stops. When the location combo is empty, nothing after the series
  /// check runs and the labels keep their earlier text.
  /// </summary>
  public void UpdateEditPanel() {
    bool hasTimeRange = false;
    bool hasSeries = false;
    EditControl.EditType editType = this.GetEditType();
    string titleText = Localizer2.GetLocalizedString("4653");
    string rangeTitleText = Localizer2.GetLocalizedString("4654");
    // Without a main form or graph both flags stay false, so the panel ends at the no-series
    // error.
    if (this.mainForm != null && this.mainForm.Graph != null) {
      hasTimeRange = this.mainForm.Graph.IsTimeRangeSet();
      hasSeries = (this.mainForm.Graph.timeSeriesTypes.Count > 0);
    }
    this.chkSelectedEventsOnly.Enabled = hasTimeRange;
    if (!hasSeries) {
      this.ShowError(Localizer2.GetLocalizedString("4655"));
      return;
    }
    if (this.cmbLocation.ItemList != null && this.cmbLocation.ItemList.GetCount() != 0) {
      // The duration label is cleared first so that only the range-based cases below make it
      // visible again.
      this.lblDuration.Text = string.Empty;
      this.lblDuration.Visible = false;
      switch (editType) {
        default:
        this.ShowError("Unknown edit function " + editType.ToString());
        return;
        // Stitch sets only lblStitch, not lblTitle. The count text is used when the selected item
        // is a function with more than one location; any other selection gets the generic text.
        case EditControl.EditType.Stitch:
        if (this.cmbLocation.ItemList.GetCount() > 0 && this.cmbLocation.GetSelectedIndex() >= 0) {
          PCSWMM.FunctionType functionType = this.cmbLocation.ItemList.GetItem(this.cmbLocation.GetSelectedIndex()).Tag as PCSWMM.FunctionType;
          if (functionType != null && functionType.Locations.Count > 1) {
            this.lblStitch.Text = string.Format(Localizer2.GetLocalizedString("10735"), functionType.Locations.Count, functionType.Name);
            break;
          }
        }
        this.lblStitch.Text = Localizer2.GetLocalizedString("4710");
        break;
        case EditControl.EditType.Add:
        case EditControl.EditType.Subtract:
        case EditControl.EditType.Multiply:
        case EditControl.EditType.Divide:
        case EditControl.EditType.MaxMin:
        case EditControl.EditType.Crop:
        // Crop is the only type here that requires a selected time range; the others use the range
        // when there is one.
        if (!hasTimeRange && editType == EditControl.EditType.Crop) {
          this.ShowError(EditControl.GetSumCaption());
          return;
        }
        if (hasTimeRange) {
          this.lblTitle.Text = rangeTitleText;
        }
        else {
          this.lblTitle.Text = titleText;
        }
        if (hasTimeRange) {
          DateTime startTime = this.mainForm.Graph.SelectedRange.StartTime;
          DateTime dateTime = this.mainForm.Graph.SelectedRange.EndTime;
          // The range can be selected right to left, so start and end are swapped to keep timeSpan
          // non-negative.
          if (startTime > dateTime) {
            startTime = dateTime;
            dateTime = this.mainForm.Graph.SelectedRange.StartTime;
          }
          TimeSpan timeSpan = dateTime - startTime;
          string rangeText = string.Format(Localizer2.GetLocalizedString("4656"), AppHelpers.FormatDateTime(startTime), AppHelpers.FormatDateTime(dateTime));
          // The unit is chosen by length and rounded to two decimals: over 72 hours in days, under
          // one hour in minutes, otherwise hours. For example, 90 minutes shows as 1.5 hours, and
          // 96 hours as 4 days.
          if (timeSpan.TotalHours > 72.0) {
            rangeText += string.Format(Localizer2.GetLocalizedString("4657"), Math.Round(timeSpan.TotalDays, 2));
          }
          else if (timeSpan.TotalHours < 1.0) {
            rangeText += string.Format(Localizer2.GetLocalizedString("4658"), Math.Round(timeSpan.TotalMinutes, 2));
          }
          else {
            rangeText += string.Format(Localizer2.GetLocalizedString("4659"), Math.Round(timeSpan.TotalHours, 2));
          }
          this.lblDuration.Text = rangeText;
          this.lblDuration.Visible = true;
        }
        break;
        case EditControl.EditType.Duplicate:
        case EditControl.EditType.Timestep:
        case EditControl.EditType.Split:
        case EditControl.EditType.Convert:
        // All four of these types are refused when a range is set and the split-by-value option is
        // checked.
        if (hasTimeRange && this.optSplitByValue.Checked) {
          this.ShowError(EditControl.GetTimestepCaption());
          return;
        }
        this.lblTitle.Text = titleText;
        break;
      }
      this.cmbLocation.Visible = true;
      this.btnEdit.Visible = true;
      // The combo is placed 6 px to the right of the title label because the title text, and so
      // the label's width, changes with the edit type.
      int comboX = this.lblTitle.Location.X + this.lblTitle.Width + 6;
      this.cmbLocation.Location = new Point(comboX, this.cmbLocation.Location.Y);
      this.picTitle.BackgroundImage = Resources.editTool32;
      // The button goes 9 px right of the combo, unless that would push it past a 9 px margin from
      // the panel's right edge. For example, with a 400 px panel, an 80 px button and a combo
      // ending at 350, the candidates are 311 and 359, and 311 is used.
      int buttonX = this.pnlMain.Width - 9 - this.btnEdit.Width;
      int besideComboX = this.cmbLocation.Location.X + this.cmbLocation.Width + 9;
      if (besideComboX < buttonX) {
        buttonX = besideComboX;
      }
      // Centres the button vertically on the combo: a 30 px button beside a 20 px combo is raised
      // by 5 px.
      int buttonY = this.cmbLocation.Location.Y - (this.btnEdit.Height - this.cmbLocation.Height) / 2;
      this.btnEdit.Location = new Point(buttonX, buttonY);
    }
  }

  /// <summary>
  /// Hides the combo, duration and edit button so only the message remains; UpdateEditPanel shows
  /// the combo and button again on its success path.
  /// </summary>
  private void ShowError(string message) {
    this.picTitle.BackgroundImage = Resources.error;
    this.lblTitle.Text = message;
    this.cmbLocation.Visible = false;
    this.lblDuration.Visible = false;
    this.btnEdit.Visible = false;
  }

  private void btnEdit_Click(object sender, EventArgs e) {
    try {
      // conversionPending stays true for the whole command and is cleared in finally, so it is
      // reset on every early return and on exceptions too.
      this.conversionPending = true;
      EditControl.EditType editType = this.GetEditType();
      object selectedTag;
      bool flag = false;
      List<TimeSeriesType> seriesList = null;
      // A function tag gives all of its locations and a series tag gives a one-item list. Any
      // other tag, or an out-of-range index, ends at the localized "4660" message.
      if (this.cmbLocation.GetSelectedIndex() >= 0 && this.cmbLocation.GetSelectedIndex() < this.cmbLocation.ItemList.GetCount()) {
        selectedTag = this.cmbLocation.ItemList.GetItem(this.cmbLocation.GetSelectedIndex()).Tag;
        PCSWMM.FunctionType functionType = selectedTag as PCSWMM.FunctionType;
        if (functionType != null) {
          seriesList = functionType.Locations;
        }
        else {
          TimeSeriesType timeSeriesType = selectedTag as TimeSeriesType;
          if (timeSeriesType != null) {
            seriesList = new List<TimeSeriesType> {
              timeSeriesType
            };
          }
        }
        if (seriesList != null && seriesList.Count != 0) {
          bool checkWritable = true;
          // Summing builds a new series and Duplicate only copies, so neither writes to the
          // selected series and both skip the writability check.
          if (editType == EditControl.EditType.Add && this.optAddSum.Checked) {
            checkWritable = false;
          }
          if (checkWritable && editType != EditControl.EditType.Duplicate) {
            for (int i = 0; i < seriesList.Count; i++) {
              // Series without a function or file are not checked. The first output or read-only
              // file found stops the whole command before any series is edited.
              if (seriesList[i].Fn != null && seriesList[i].Fn.TSFile != null) {
                if (seriesList[i].Fn.TSFile.IsOutput) {
                  string message = Localizer2.GetLocalizedString("4661");
                  // For Epanet2-format files, the model name in the message text is replaced to
                  // match the file's format.
                  if (seriesList[i].Fn.TSFile.Format == FileFormat.Epanet2) {
                    message = message.Replace("SWMM5", "EPANET2");
                  }
                  FormMessage.ShowTextWithCaptionAndIcon(message, EditControl.GetCaptionText(), MessageBoxIcon.Hand);
                  return;
                }
                if (seriesList[i].Fn.TSFile.ReadOnly) {
                  FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("8457"), seriesList[i].Fn.TSFile.Name), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
                  return;
                }
              }
            }
          }
          switch (editType) {
            case EditControl.EditType.Duplicate:
              this.DuplicateSeries(seriesList, out flag);
              break;
            case EditControl.EditType.Timestep:
              this.ApplyTimestep(seriesList, out flag);
              break;
            case EditControl.EditType.Add:
              this.ApplyAdd(seriesList, out flag);
              break;
            case EditControl.EditType.Subtract:
              this.ApplySubtract(seriesList, out flag);
              break;
            case EditControl.EditType.Multiply:
              this.ApplyMultiply(seriesList, out flag);
              break;
            case EditControl.EditType.Divide:
              this.ApplyDivide(seriesList, out flag);
              break;
            case EditControl.EditType.MaxMin:
              this.ApplyMinMax(seriesList, out flag);
              break;
            case EditControl.EditType.Split:
              this.SplitSeries(seriesList, out flag);
              break;
            case EditControl.EditType.Stitch:
              // When fewer than two series are selected and the graph holds exactly one function,
              // Stitch falls back to all locations of that function.
              if (seriesList.Count < 2 && this.mainForm.Graph.functionTypes.Count == 1) {
                seriesList = this.mainForm.Graph.functionTypes[0].Locations;
              }
              this.StitchSeries(seriesList, out flag);
              break;
            case EditControl.EditType.Crop:
              this.CropOrInterpolate(seriesList, out flag);
              break;
            case EditControl.EditType.Convert:
              this.ApplySeriesChanges(seriesList, out flag);
              break;
          }
          // The node images and view are refreshed only when the command reports a change.
          if (flag) {
            this.mainForm.Graph.UpdateNodeImages();
            this.mainForm.Graph.RefreshView(false);
          }
          return;
        }
        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4660"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
        return;
      }
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4660"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      return;
    }
    catch (Exception e2) {
      AppHelpers.ShowErrorDialog(e2, null);
      return;
    }
    finally {
      this.conversionPending = false;
    }
  }

  /// <summary>
  /// Clones each series into a fresh file object under a function with the source's category, type
  /// and units, then copies that file to the clipboard. The originals stay in their own functions,
  /// and changed stays false, so the graph is not redrawn.
  /// </summary>
  private void DuplicateSeries(List<TimeSeriesType> seriesList, out bool changed) {
    changed = false;
    PCSWMM.FileType fileType = PCSWMM.FileType.Create(null);
    for (int i = 0; i < seriesList.Count; i++) {
      TimeSeriesType current = seriesList[i];
      PCSWMM.FunctionType functionType = current.Fn;
      current = current.Clone();
      functionType = fileType.GetOrAddFunction(functionType.Category, functionType.Type, functionType.DataUnits);
      functionType.AddLocation(current);
    }
    this.CopyToClipboard(fileType);
  }
  /// <summary>
  /// The checked option button picks one timestep operation; they are tested in order and each
  /// branch returns, so only the first checked one runs.
  /// </summary>
  private void ApplyTimestep(List<TimeSeriesType> seriesList, out bool changed) {
    int seriesCount = seriesList.Count;
    changed = false;
    // Each series is passed as both source and target, so it is resampled in place to the entered
    // integer timestep.
    if (this.optTimestep0.Checked) {
      int timestep;
      try {
        timestep = Convert.ToInt32(this.txtTimestep.Text);
      }
      catch (Exception ex) {
        FormMessage.ShowTextWithCaptionAndIcon(ex.Message + Localizer2.GetLocalizedString("4662"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
        this.txtTimestep.Text = null;
        this.txtTimestep.Focus();
        return;
      }
      // Zero and negative timesteps are refused before any series is touched.
      if (timestep <= 0) {
        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4663"), EditControl.GetCaptionText(), MessageBoxIcon.Asterisk);
        return;
      }
      for (int i = 0; i < seriesCount; i++) {
        TimeSeriesType timeSeriesType = seriesList[i];
        GigaChart.AccumulateRainfallSeries(timeSeriesType, timestep, timeSeriesType, timeSeriesType.Fn, false);
        timeSeriesType.IsLoaded = true;
        timeSeriesType.Fn.TSFile.HasChanged = true;
      }
      changed = true;
      return;
    }
    else {
      // Every other series is resampled onto the base series' time points, which are passed
      // instead of a timestep of 0. The base itself is skipped so it is not resampled onto itself.
      if (this.optTimestep1.Checked) {
        TimeSeriesType baseSeries = null;
        if (this.cmbBaseLocation.GetSelectedIndex() >= 0 && this.cmbBaseLocation.GetSelectedIndex() < this.cmbBaseLocation.ItemList.GetCount()) {
          baseSeries = (TimeSeriesType)this.cmbBaseLocation.ItemList.GetItem(this.cmbBaseLocation.GetSelectedIndex()).Tag;
        }
        if (baseSeries == null) {
          FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4664"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
          return;
        }
        for (int j = 0; j < seriesCount; j++) {
          if (seriesList[j] != baseSeries) {
            TimeSeriesType resampledSeries = seriesList[j];
            GigaChart.AccumulateRainfallSeries(resampledSeries, 0, baseSeries, resampledSeries.Fn, false);
            changed = true;
            resampledSeries.IsLoaded = true;
            resampledSeries.Fn.TSFile.HasChanged = true;
          }
        }
        return;
      }
      if (this.optTimestep2.Checked) {
        double shift;
        try {
          shift = Convert.ToDouble(this.txtShift.Text);
        }
        catch (Exception ex2) {
          FormMessage.ShowTextWithCaptionAndIcon(ex2.Message + Localizer2.GetLocalizedString("4665"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
          this.txtShift.Text = "";
          this.txtShift.Focus();
          return;
        }
        // A zero shift would change nothing, so it is refused.
        if (shift == 0.0) {
          FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4666"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
          return;
        }
        // The entry is multiplied by 60 before ShiftTime, and the limit applies to that scaled
        // value: an entry of 40,000,000 becomes 2.4E+09 and is refused.
        shift *= 60.0;
        if (Math.Abs(shift) > 2E+09) {
          FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4667"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
          return;
        }
        for (int k = 0; k < seriesCount; k++) {
          TimeSeriesType shiftedSeries = seriesList[k];
          shiftedSeries.ShiftTime(shift);
        }
        changed = true;
        return;
      }
      else if (this.optTimestep3.Checked) {
        DateTime shiftDate;
        try {
          // Parsing always uses en-US rules, whatever the user's culture is. With
          // NoCurrentDateDefault, a time-only entry gets the minimum date instead of today's.
          IFormatProvider formatProvider = new CultureInfo("en-US", true);
          shiftDate = DateTime.Parse(this.txtShiftDate.Text, formatProvider, DateTimeStyles.NoCurrentDateDefault);
        }
        catch (Exception ex3) {
          FormMessage.ShowTextWithCaptionAndIcon(ex3.Message + Localizer2.GetLocalizedString("4668"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
          // Selecting the bad text lets the user type over it at once.
          this.txtShiftDate.SelectAll();
          this.txtShiftDate.Focus();
          return;
        }
        for (int l = 0; l < seriesCount; l++) {
          TimeSeriesType shiftedSeries = seriesList[l];
          shiftedSeries.ShiftStartTime(shiftDate);
          changed = true;
        }
        return;
      }
      else if (this.optTimestep4.Checked) {
        for (int m = 0; m < seriesCount; m++) {
          TimeSeriesType trimmedSeries = seriesList[m];
          if (trimmedSeries.TrimZeroEnds()) {
            changed = true;
          }
        }
        return;
      }
      else if (this.optMakeStep.Checked) {
        double edgeOffsetSeconds = -1.0;
        for (int n = 0; n < seriesCount; n++) {
          TimeSeriesType timeSeriesType = seriesList[n];
          // The first sample is read directly, so each series needs at least one point.
          float previousValue = timeSeriesType.Value[0];
          DateTime previousTime = timeSeriesType.Time[0];
          List<DateTime> stepTimes = new List<DateTime>();
          List<float> stepValues = new List<float>();
          int pointIndex;
          for (pointIndex = 1; pointIndex < timeSeriesType.Time.Length; pointIndex++) {
            DateTime sampleTime = timeSeriesType.Time[pointIndex];
            DateTime edgeTime = sampleTime.AddSeconds(edgeOffsetSeconds);
            // The shift of -1 s would land before the previous sample when samples are under 1 s
            // apart. The loop stops, and because pointIndex then stays below the length, SetData is
            // skipped and the series is left unchanged.
            if (edgeTime < previousTime) {
              FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4669"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
              break;
            }
            stepTimes.Add(previousTime);
            stepValues.Add(previousValue);
            float nextValue = timeSeriesType.Value[pointIndex];
            if (edgeTime > previousTime && previousValue != nextValue) {
              stepTimes.Add(edgeTime);
              stepValues.Add(previousValue);
            }
            previousTime = sampleTime;
            previousValue = nextValue;
          }
          // The loop appends only the points before each sample, so the final sample is added
          // here.
          stepTimes.Add(previousTime);
          stepValues.Add(previousValue);
          if (pointIndex >= timeSeriesType.Time.Length) {
            timeSeriesType.SetData(stepTimes, stepValues, true);
            changed = true;
            timeSeriesType.Fn.TSFile.HasChanged = true;
          }
        }
        return;
      }
      else {
        // Consolidation needs at least two storm events to have anything to join. gapHours is the
        // spacing inserted between packed events.
        if (this.optConsolidate.Checked) {
          List<DisaggregationEngine.StormEvent> stormEvents = this.mainForm.Graph.EventsManager.GetEvents();
          if (stormEvents.Count < 2) {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4670"), MessageBoxIcon.Hand);
            return;
          }
          int gapHours = (int)this.numConsolidate.Value;
          for (int seriesIndex = 0; seriesIndex < seriesCount; seriesIndex++) {
            TimeSeriesType timeSeriesType = seriesList[seriesIndex];
            bool isRainfall = timeSeriesType.Fn.IsRainfall;
            this.ConsolidateSeries(ref timeSeriesType, stormEvents, gapHours, isRainfall, this.chkSetZero.Checked);
            timeSeriesType.IsLoaded = true;
            timeSeriesType.Fn.TSFile.HasChanged = true;
          }
          changed = true;
          // If confirmed, the events after the first are moved to their packed positions, keeping
          // their durations. For example, a first event ending at 10:00 with a 2-hour gap puts a
          // 3-hour second event at 12:00–15:00.
          if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("4671"), MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.Yes) {
            // The first event keeps its times; each later event starts from the running eventTime.
            DateTime eventTime = stormEvents[0].EndTime;
            for (int eventIndex = 1; eventIndex < stormEvents.Count; eventIndex++) {
              if (gapHours > 0) {
                eventTime = eventTime.AddHours((double)gapHours);
              }
              TimeSpan eventDuration = stormEvents[eventIndex].EndTime - stormEvents[eventIndex].StartTime;
              stormEvents[eventIndex].StartTime = eventTime;
              eventTime = eventTime.AddHours(eventDuration.TotalHours);
              stormEvents[eventIndex].EndTime = eventTime;
            }
          }
        }
        return;
      }
    }
  }

  /// <summary>
  /// Adds a point at targetTime carrying the series value at sourceTime. The value is taken from
  /// sample index on an exact match, or linearly interpolated toward index + 1 when sourceTime lies
  /// strictly between them; otherwise nothing is added. With padZeros and a non-zero value, a zero
  /// point is added one step before (leading) or after (trailing).
  /// </summary>
  private void SampleSeriesAt(TimeSeriesType series, DateTime targetTime, DateTime sourceTime, int index, List<DateTime> times, List<float> values, double stepSeconds, bool leading, bool padZeros) {
    if (index >= 0 && index < series.Time.Length) {
      DateTime sampleTime = series.Time[index];
      DateTime nextTime;
      if (index + 1 < series.Time.Length) {
        nextTime = series.Time[index + 1];
      }
      else {
        // For the last sample the interval is empty, so only an exact match can add a point and
        // index + 1 is never read.
        nextTime = sampleTime;
      }
      if (sourceTime == sampleTime) {
        float sampleValue = series.Value[index];
        if (padZeros && sampleValue != 0f && leading) {
          DateTime item = targetTime.AddSeconds(-stepSeconds);
          times.Add(item);
          values.Add(0f);
        }
        times.Add(targetTime);
        values.Add(sampleValue);
        if (padZeros && sampleValue != 0f && !leading) {
          DateTime item = targetTime.AddSeconds(stepSeconds);
          times.Add(item);
          values.Add(0f);
          return;
        }
      }
      else if (sourceTime > sampleTime && sourceTime < nextTime) {
        float value = series.Value[index];
        float value2 = series.Value[index + 1];
        TimeSpan timeSpan = sourceTime - sampleTime;
        TimeSpan timeSpan2 = nextTime - sampleTime;
        // Linear interpolation: with 4 at 0 s, 10 at 60 s and sourceTime at 15 s, the value is 4 +
        // 6 × 15 / 60 = 5.5.
        float interpolatedValue = (float)(value + (value2 - value) * timeSpan.TotalSeconds / timeSpan2.TotalSeconds);
        if (padZeros && interpolatedValue != 0f && leading) {
          DateTime item = targetTime.AddSeconds(-stepSeconds);
          times.Add(item);
          values.Add(0f);
        }
        times.Add(targetTime);
        values.Add(interpolatedValue);
        if (padZeros && interpolatedValue != 0f && !leading) {
          DateTime item = targetTime.AddSeconds(stepSeconds);
          times.Add(item);
          values.Add(0f);
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds the series so that the parts inside events are laid end to end, starting at the first
  /// event's start. outTime is the running output clock, and the time between events is dropped
  /// except for gapHours. Non-rainfall series get interpolated points at event edges, while
  /// rainfall keeps only its samples. Time and Value are replaced only if at least one point was
  /// produced.
  /// </summary>
  private void ConsolidateSeries(ref TimeSeriesType series, List<DisaggregationEngine.StormEvent> events, int gapHours, bool isRainfall, bool padZeros) {
    if (series.Time != null && series.Value != null) {
      if (events != null && events.Count != 0) {
        List<DateTime> list = new List<DateTime>();
        List<float> outValues = new List<float>();
        DateTime outTime = events[0].StartTime;
        // The step used for zero padding is the smallest interval between consecutive samples. It
        // is computed only for more than two samples and otherwise stays 1 s; for example,
        // intervals of 300, 60 and 300 s give 60.
        double stepSeconds = 1.0;
        if (series.Time.Length > 2) {
          DateTime previousTime = series.Time[0];
          DateTime currentTime = series.Time[1];
          TimeSpan timeSpan = currentTime - previousTime;
          stepSeconds = timeSpan.TotalSeconds;
          for (int i = 2; i < series.Time.Length; i++) {
            previousTime = series.Time[i - 1];
            currentTime = series.Time[i];
            timeSpan = currentTime - previousTime;
            if (timeSpan.TotalSeconds < stepSeconds) {
              stepSeconds = timeSpan.TotalSeconds;
            }
          }
          if (stepSeconds <= 0.0) {
            stepSeconds = 1.0;
          }
        }
        for (int i = 0; i < events.Count; i++) {
          int startIndex = 0;
          DateTime seriesStart = series.Time[0];
          int lastIndex = series.Time.Length - 1;
          DateTime seriesEnd = series.Time[lastIndex];
          // Only events that overlap the series span produce points.
          if (events[i].StartTime <= seriesEnd && events[i].EndTime >= seriesStart) {
            int j;
            for (j = 0; j < series.Time.Length; j++) {
              // j ends at the first sample at or after the event start, or at the length if there
              // is none.
              DateTime dateTime4 = series.Time[j];
              if (dateTime4 >= events[i].StartTime) {
                break;
              }
            }
            startIndex = j;
            // endIndex is the exclusive end index: the first sample after the event end, or the series
            // length when the event runs past the last sample.
            int endIndex = series.Time.Length;
            if (events[i].EndTime < seriesEnd) {
              for (; j < series.Time.Length; j++) {
                DateTime dateTime4 = series.Time[j];
                if (dateTime4 > events[i].EndTime) {
                  endIndex = j;
                  break;
                }
              }
            }
            // Fewer than two samples fall inside the event, so the output clock simply advances by
            // the event's duration. Non-rainfall series still get edge values where they can be
            // sampled.
            if (endIndex - startIndex < 2) {
              if (gapHours > 0 && i > 0) {
                outTime = outTime.AddHours((double)gapHours);
              }
              bool advanceByDuration = true;
              if (!isRainfall) {
                if (series.Time[startIndex] == events[i].StartTime) {
                  this.SampleSeriesAt(series, outTime, events[i].StartTime, startIndex, list, outValues, stepSeconds, true, padZeros);
                }
                else if (startIndex > 0) {
                  this.SampleSeriesAt(series, outTime, events[i].StartTime, startIndex - 1, list, outValues, stepSeconds, true, padZeros);
                  if (startIndex < endIndex) {
                    DateTime dateTime4 = series.Time[startIndex];
                    TimeSpan timeSpan = dateTime4 - events[i].StartTime;
                    if (timeSpan.TotalSeconds > 0.0) {
                      outTime = outTime.AddSeconds(timeSpan.TotalSeconds);
                      list.Add(outTime);
                      outValues.Add(series.Value[startIndex]);
                      advanceByDuration = false;
                      timeSpan = events[i].EndTime - dateTime4;
                      outTime = outTime.AddHours(timeSpan.TotalHours);
                    }
                  }
                }
              }
              if (advanceByDuration) {
                TimeSpan timeSpan = events[i].EndTime - events[i].StartTime;
                outTime = outTime.AddHours(timeSpan.TotalHours);
              }
              // The end value is interpolated only when a sample exists after the event; endIndex
              // equal to the length means the event runs past the series.
              if (!isRainfall && endIndex < series.Time.Length && endIndex > 0) {
                this.SampleSeriesAt(series, outTime, events[i].EndTime, endIndex - 1, list, outValues, stepSeconds, false, padZeros);
              }
            }
            else {
              // Between events the clock advances by gapHours when one is set, otherwise by the
              // last output interval, or by one step when fewer than three points exist.
              if (i > 0) {
                if (gapHours > 0) {
                  outTime = outTime.AddHours((double)gapHours);
                }
                else if (list.Count > 2) {
                  TimeSpan timeSpan = list[list.Count - 1] - list[list.Count - 2];
                  outTime = outTime.AddSeconds(timeSpan.TotalSeconds);
                }
                else {
                  outTime = outTime.AddSeconds(stepSeconds);
                }
              }
              bool startSampled = false;
              if (!isRainfall) {
                // An exact start match is emitted here at outTime. startSampled makes the copy
                // loop below begin at the following sample so that point is not added twice.
                if (series.Time[startIndex] == events[i].StartTime) {
                  this.SampleSeriesAt(series, outTime, events[i].StartTime, startIndex, list, outValues, stepSeconds, true, padZeros);
                  startSampled = true;
                }
                else if (startIndex > 0) {
                  this.SampleSeriesAt(series, outTime, events[i].StartTime, startIndex - 1, list, outValues, stepSeconds, true, padZeros);
                }
              }
              // Keeps the offset between the event start and its first sample. It is zero when the
              // start matched exactly.
              DateTime dateTime4 = series.Time[startIndex];
              TimeSpan timeSpan2 = dateTime4 - events[i].StartTime;
              if (timeSpan2.TotalSeconds > 0.0) {
                outTime = outTime.AddSeconds(timeSpan2.TotalSeconds);
              }
              float edgeValue = series.Value[startIndex];
              // For rainfall, a zero is placed one step before a non-zero first value. It is added
              // only if it comes after the last output time, so the times keep increasing.
              if (gapHours > 0 && edgeValue != 0f && isRainfall && padZeros) {
                dateTime4 = outTime.AddSeconds(-stepSeconds);
                if (list.Count == 0 || dateTime4 > list[list.Count - 1]) {
                  list.Add(dateTime4);
                  outValues.Add(0f);
                }
              }
              if (startSampled) {
                startIndex++;
                int k = startIndex;
                timeSpan2 = series.Time[k] - series.Time[k - 1];
                outTime = outTime.AddSeconds(timeSpan2.TotalSeconds);
              }
              // Copies the samples inside the event, keeping their original spacing on the output
              // clock.
              for (int k = startIndex; k < endIndex; k++) {
                if (k == startIndex) {
                  list.Add(outTime);
                }
                else {
                  timeSpan2 = series.Time[k] - series.Time[k - 1];
                  outTime = outTime.AddSeconds(timeSpan2.TotalSeconds);
                  list.Add(outTime);
                }
                outValues.Add(series.Value[k]);
              }
              // edgeValue now holds the last value emitted, which decides the trailing zero pad.
              edgeValue = outValues[outValues.Count - 1];
              if (gapHours > 0 && edgeValue != 0f && isRainfall && padZeros) {
                dateTime4 = outTime.AddSeconds(stepSeconds);
                list.Add(dateTime4);
                outValues.Add(0f);
              }
              // Advances from the last sample in the event to the event's end, so the next event
              // starts after the full duration.
              dateTime4 = series.Time[endIndex - 1];
              timeSpan2 = events[i].EndTime - dateTime4;
              if (timeSpan2.TotalSeconds > 0.0) {
                outTime = outTime.AddSeconds(timeSpan2.TotalSeconds);
              }
              if (!isRainfall) {
                if (endIndex < series.Time.Length && endIndex > 0) {
                  // An event ending exactly on a sample needs only the optional zero pad;
                  // otherwise the end value is interpolated.
                  if (events[i].EndTime == series.Time[endIndex - 1]) {
                    if (padZeros && edgeValue != 0f) {
                      dateTime4 = outTime.AddSeconds(stepSeconds);
                      list.Add(dateTime4);
                      outValues.Add(0f);
                    }
                  }
                  else {
                    this.SampleSeriesAt(series, outTime, events[i].EndTime, endIndex - 1, list, outValues, stepSeconds, false, padZeros);
                  }
                }
              }
            }
          }
          else {
            // An event outside the series adds no points, but the clock still moves by its gap and
            // duration. This keeps later events aligned with the way ApplyTimestep re-times the
            // events.
            if (gapHours > 0 && i > 0) {
              outTime = outTime.AddHours((double)gapHours);
            }
            TimeSpan timeSpan2 = events[i].EndTime - events[i].StartTime;
            outTime = outTime.AddHours(timeSpan2.TotalHours);
          }
        }
        // When no point was produced, the series keeps its original data.
        if (list.Count > 0) {
          series.Time = list.ToArray();
          series.Value = outValues.ToArray();
          series.IsLoaded = true;
          list.Clear();
          outValues.Clear();
        }
        return;
      }
      return;
    }
  }

  /// <summary>
  /// The constant and sum options have their own methods; any other choice goes to ApplyAdd2.
  /// </summary>
  private void ApplyAdd(List<TimeSeriesType> seriesList, out bool changed) {
    changed = false;
    if (this.optAdd0.Checked) {
      this.AddConstant(seriesList, ref changed);
      return;
    }
    if (this.optAddSum.Checked) {
      this.AddSum(seriesList, ref changed);
      return;
    }
    this.ApplyAdd2(seriesList, ref changed);
  }

  /// <summary>
  /// Parses the constant as a float, then adds it over the index range that GetTimeIndexRange gives
  /// for each series. Series whose range can't be found are listed in a log, shown once after all
  /// series are processed.
  /// </summary>
  private void AddConstant(List<TimeSeriesType> seriesList, ref bool changed) {
    StringBuilder stringBuilder = new StringBuilder();
    float constant;
    try {
      constant = Convert.ToSingle(this.txtAdd.Text);
    }
    catch (Exception ex) {
      FormMessage.ShowTextWithCaptionAndIcon(ex.Message + Localizer2.GetLocalizedString("4672"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      this.txtAdd.Text = string.Empty;
      this.txtAdd.Focus();
      return;
    }
    int startIndex = 0;
    int endIndex = 0;
    for (int i = 0; i < seriesList.Count; i++) {
      TimeSeriesType timeSeriesType = seriesList[i];
      // startIndex and endIndex are reused across series; each call sets them before they are
      // used.
      if (!this.GetTimeIndexRange(timeSeriesType, ref startIndex, ref endIndex)) {
        stringBuilder.AppendLine(timeSeriesType.ID + ": " + EditControl.GetShiftCaption());
      }
      else {
        timeSeriesType.AddConstant(startIndex, endIndex, constant);
        changed = true;
      }
    }
    string log = stringBuilder.ToString();
    if (!string.IsNullOrEmpty(log)) {
      this.mainForm.ShowMessageLog(log, EditControl.GetCaptionText());
    }
  }

  /// <summary>
  /// Builds a new series: the base series plus every other location of the graph function that
  /// matches the base's type and units. It is named from txtSumID and copied to the clipboard. The
  /// command is refused with a time range set, fewer than two series, no base chosen, or a blank
  /// ID.
  /// </summary>
  private void AddSum(List<TimeSeriesType> seriesList, ref bool changed) {
    int functionCount = this.mainForm.Graph.functionTypes.Count;
    List<PCSWMM.FunctionType> functions = this.mainForm.Graph.functionTypes;
    if (this.mainForm.Graph.IsTimeRangeSet()) {
      FormMessage.ShowTextWithCaptionAndIcon(EditControl.GetTimestepCaption().Replace(". ", ". \r\n\r\n"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      return;
    }
    if (seriesList.Count < 2) {
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4673"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      return;
    }
    TimeSeriesType baseSeries = null;
    if (this.cmbSum.GetSelectedIndex() >= 0 && this.cmbSum.GetSelectedIndex() < this.cmbSum.ItemList.GetCount()) {
      object selectedItem = this.cmbSum.ItemList.GetItem(this.cmbSum.GetSelectedIndex()).Tag;
      if (selectedItem is TimeSeriesType) {
        baseSeries = (TimeSeriesType)selectedItem;
      }
    }
    if (baseSeries == null) {
      FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3396"), this.cmbSum.Text), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      return;
    }
    string sumId = this.txtSumID.Text;
    if (sumId != null) {
      sumId = sumId.Trim();
    }
    if (string.IsNullOrEmpty(sumId)) {
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4674"), EditControl.GetCaptionText(), MessageBoxIcon.Hand);
      this.txtSumID.Focus();
      return;
    }
    // The clone's Fn is cleared so it belongs to no function until it is added to the new file.
    TimeSeriesType sum = baseSeries.Clone();
    sum.ID = sumId;
    sum.IsLoaded = true;
    sum.IsSelected = true;
    sum.Fn = null;
    PCSWMM.FunctionType functionType = baseSeries.Fn;
    int i;
    // Finds the graph function that matches the base's type and units; if none matches, the error
    // below names the base function's type.
    for (i = 0; i < functionCount; i++) {
      if (functions[i].MatchesTypeAndUnits(functionType)) {
        break;
      }
    }
    if (i < functionCount) {
      this.mainForm.Graph.GetSelectedFunction(out PCSWMM.FunctionType functionType2, i, true, true, false);
      // sumId now holds the base series' ID, so the loop skips the base, and any location sharing
      // its ID, when adding the others.
      sumId = baseSeries.ID;
      for (i = 0; i < functionType2.Locations.Count; i++) {
        TimeSeriesType location = functionType2.Locations[i];
        if (location.ID != sumId) {
          sum.AddSeries(location, this.chkExtendSum.Checked);
        }
      }
      PCSWMM.FileType fileType = PCSWMM.FileType.Create(null);
      fileType.GetOrAddFunction(functionType.Category, functionType.Type, functionType.DataUnits).AddLocation(sum);
      changed = true;
      this.CopyToClipboard(fileType);
      return;
    }
    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4675") + functionType.Type, EditControl.GetCaptionText(), MessageBoxIcon.Hand);
  }
}
