/*
 * Lets the user edit a project's simulation options and writes them back into the project when OK
 * is pressed. btnOK_Click checks flow units and the event grid, then calls SaveOptionsToProject,
 * which copies every control into fixed slots of project.Options.Data, project.IfaceFiles and
 * project.Events. It then compares the slots with originalOptions to decide whether the project
 * changed. Other handlers keep related controls in step: the hours-based step text boxes, the
 * analysis end and the duration box, the interface file list, and analysis periods taken from the
 * project's time series. The form-level flags isChanged and infiltrationModelChanged collect edits
 * made before OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;

public partial class FormOptionsEditor : HelpAwareForm
{
    /// <summary>
    /// Returns ActiveOptionIndex, first filling it with Environment.ProcessorCount when it is still
    /// negative, so later calls reuse the cached value.
    /// </summary>
    public static int GetProcessorCount()
    {
        if (ActiveOptionIndex < 0)
        {
            ActiveOptionIndex = Environment.ProcessorCount;
        }
        return ActiveOptionIndex;
    }

    /// <summary>
    /// Splits a step text of the form hours:minutes:seconds, where hours may exceed 24, into whole
    /// days for numReportDays and a time of day for timReport. For example "50:30:00" gives hours
    /// 50, days 2, and rebuilt text "2:30:00". SaveOptionsToProject rebuilds the same text from
    /// these two controls.
    /// </summary>
    private void SetReportTime(string text)
    {
        int days, hours;
        DateTime time = DateTime.Now;
        try
        {
            int colonIndex = text.IndexOf(":");
            // Empty text, or text with no colon, leaves both controls unchanged.
            if (!(text == "") && colonIndex >= 0)
            {
                string hoursText = text.Substring(0, colonIndex);
                // The remainder keeps its leading colon, so prefixing the reduced hour later gives
                // a full time string again.
                text = text.Substring(colonIndex);
                hours = Convert.ToInt32(hoursText);
                // Negative hours are reported and reset to zero, and isChanged is set so the
                // corrected value counts as an edit.
                if (hours < 0)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4181"), (object)hours),
                        MessageBoxIcon.Hand);
                    hours = 0;
                    isChanged = true;
                }

                days = hours / 24;
                // Days beyond the control's maximum are capped at that maximum, and the lost part
                // is dropped.
                if ((decimal)days > numReportDays.Maximum)
                {
                    FormMessage.ShowTextWithIcon(
                        string.Format(Localizer2.GetLocalizedString("4182"), (object)days, (object)numReportDays.Maximum),
                        MessageBoxIcon.Hand);
                    days = (int)numReportDays.Maximum;
                    isChanged = true;
                }

                numReportDays.Value = days;
                hours %= 24;
                text = hours.ToString() + text;
                // If the rebuilt text does not parse with the main form's date-time format,
                // timReport keeps its old value.
                if (AppHelpers.TryParseDateTimeWithFormat(text, mainForm.dateTimeFormat, ref time))
                {
                    timReport.Value = time;
                }

                return;
            }
        }
        catch (Exception ex)
        {
            // A non-numeric hour part makes Convert.ToInt32 throw, which ends up here.
            FormMessage.ShowTextWithIcon(text + "\r\n" + AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Same day/hour split as SetReportTime, for numDryDays and timDry; SaveOptionsToProject writes
    /// the result back to Data[14].
    /// </summary>
    private void SetDryTime(string text)
    {
        int days, hours;
        DateTime time = DateTime.Now;
        try
        {
            int colonIndex = text.IndexOf(":");
            if (!(text == "") && colonIndex >= 0)
            {
                string hoursText = text.Substring(0, colonIndex);
                text = text.Substring(colonIndex);
                hours = Convert.ToInt32(hoursText);
                if (hours < 0)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4183"), (object)hours),
                        MessageBoxIcon.Hand);
                    hours = 0;
                    isChanged = true;
                }

                days = hours / 24;
                if ((decimal)days > numDryDays.Maximum)
                {
                    FormMessage.ShowTextWithIcon(
                        string.Format(Localizer2.GetLocalizedString("4184"), (object)days, (object)numDryDays.Maximum),
                        MessageBoxIcon.Hand);
                    days = (int)numDryDays.Maximum;
                    isChanged = true;
                }

                numDryDays.Value = days;
                hours %= 24;
                text = hours.ToString() + text;
                if (AppHelpers.TryParseDateTimeWithFormat(text, mainForm.dateTimeFormat, ref time))
                {
                    timDry.Value = time;
                }

                return;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(text + "\r\n" + AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Same day/hour split as SetReportTime, for numWetDays and timWet; SaveOptionsToProject writes
    /// the result back to Data[13].
    /// </summary>
    private void SetWetTime(string text)
    {
        int days, hours;
        DateTime time = DateTime.Now;
        try
        {
            int colonIndex = text.IndexOf(":");
            if (!(text == "") && colonIndex >= 0)
            {
                string hoursText = text.Substring(0, colonIndex);
                text = text.Substring(colonIndex);
                hours = Convert.ToInt32(hoursText);
                if (hours < 0)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4185"), (object)hours),
                        MessageBoxIcon.Hand);
                    hours = 0;
                    isChanged = true;
                }

                days = hours / 24;
                if ((decimal)days > numWetDays.Maximum)
                {
                    FormMessage.ShowTextWithIcon(
                        string.Format(Localizer2.GetLocalizedString("4186"), (object)days, (object)numWetDays.Maximum),
                        MessageBoxIcon.Hand);
                    days = (int)numWetDays.Maximum;
                    isChanged = true;
                }

                numWetDays.Value = days;
                hours %= 24;
                text = hours.ToString() + text;
                if (AppHelpers.TryParseDateTimeWithFormat(text, mainForm.dateTimeFormat, ref time))
                {
                    timWet.Value = time;
                }

                return;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(text + "\r\n" + AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Commits the form to the project. A declined flow-unit switch or an invalid event row returns
    /// early and leaves the form open; the other paths close it.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            bool pondingChanged = false;
            // Moving focus away from the control being edited runs its Leave and Validating
            // handlers, so the values read below are final.
            btnOK.Focus();
            // If either run-manager check returns true, nothing is saved; help is shown and the
            // form closes.
            if (!mainForm.GetRealtimeRunManager().method_0() && !mainForm.GetRealtimeRunManager().method_1())
            {
                if (cmbFlowUnits.SelectedIndex() < 0)
                {
                    cmbFlowUnits.SelectedIndex(0);
                }

                string flowUnits = cmbFlowUnits.Text;
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(flowUnits, project.Options.Data[0]))
                {
                    // Shows the first page so the flow-unit choice is visible while the user
                    // confirms the switch.
                    if (lstItems.SelectedIndex != 0)
                    {
                        lstItems.SelectedIndex = 0;
                    }

                    // A refusal leaves the form open with focus on the units box and nothing
                    // saved.
                    if (!mainForm.ConfirmProjectSwitch(flowUnits))
                    {
                        cmbFlowUnits.Focus();
                        return;
                    }
                }

                if (!ValidateEvents())
                {
                    return;
                }

                SaveOptionsToProject();
                SaveReportSettings();
                // When no handler has flagged a change, every option slot is compared with the
                // snapshot, stopping at the first difference. pondingChanged is set only if that
                // first difference is slot 16, the slot SaveOptionsToProject fills from
                // chkAllowPonding.
                if (!isChanged)
                {
                    int index = 0;
                    while (index < project.Options.Data.Length)
                    {
                        if (project.Options.Data[index] != originalOptions[index])
                        {
                            isChanged = true;
                            if (index == 16)
                            {
                                pondingChanged = true;
                            }

                            break;
                        }

                        index++;
                    }
                }

                // A changed infiltration model refreshes attributes only while the main form has
                // layer index 0 selected.
                if (infiltrationModelChanged && mainForm.GetSelectedLayerIndex() == 0)
                {
                    mainForm.RefreshAttributesAsync();
                }

                if (isChanged)
                {
                    project.SetHasChanged(false);
                    mainForm.method_487(true);
                }

                if (pondingChanged)
                {
                    mainForm.HydraulicPanel.RefreshProfilePanel();
                }

                Close();
            }
            else
            {
                mainForm.GetRealtimeRunManager().ShowHelp();
                Close();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Copies every control into project.Options.Data slots, so the slot numbers here must match
    /// those read elsewhere. A radio group with no checked button leaves its slot unchanged.
    /// </summary>
    private void SaveOptionsToProject()
    {
        int hours;
        DateTime value;
        string optionText;
        if (optHorton.Checked)
        {
            optionText = "HORTON";
        }
        else if (optGreenAmpt.Checked)
        {
            optionText = "GREEN_AMPT";
        }
        else if (optCurveNumber.Checked)
        {
            optionText = "CURVE_NUMBER";
        }
        else if (optMHorton.Checked)
        {
            optionText = "MODIFIED_HORTON";
        }
        else if (optMGreenAmpt.Checked)
        {
            optionText = FieldCatalog.InfiltrationModelKeywords[4];
        }
        else
        {
            optionText = project.Options.Data[1];
        }

        string oldInfiltration = project.Options.Data[1];
        // ConfirmReplace receives both the old and the new infiltration keyword, and its result is
        // passed along with the new keyword.
        mainForm.ChangeProjectOption(optionText, mainForm.ConfirmReplace(oldInfiltration, optionText));
        if (optKinWave.Checked)
        {
            project.Options.Data[2] = "KINWAVE";
        }
        else if (optSteadyFlow.Checked)
        {
            project.Options.Data[2] = "STEADY";
        }
        else if (optDynWave.Checked)
        {
            project.Options.Data[2] = "DYNWAVE";
        }

        // The chosen routing keyword is also copied into DefProp[1].Data[2], so both hold the same
        // value.
        project.DefProp[1].Data[2] = project.Options.Data[2];
        value = datStartAnalysis.Value;
        // Dates are stored as month/day/year and times as hour:minute:second, each part padded
        // with FormatTwoDigits.
        project.Options.Data[3] = AppHelpers.FormatTwoDigits(value.Month) + "/" + AppHelpers.FormatTwoDigits(value.Day) + "/" +
                                  value.Year.ToString();
        value = timStartAnalysis.Value;
        project.Options.Data[4] = AppHelpers.FormatTwoDigits(value.Hour) + ":" + AppHelpers.FormatTwoDigits(value.Minute) + ":" +
                                  AppHelpers.FormatTwoDigits(value.Second);
        value = datStartReport.Value;
        project.Options.Data[5] = AppHelpers.FormatTwoDigits(value.Month) + "/" + AppHelpers.FormatTwoDigits(value.Day) + "/" +
                                  value.Year.ToString();
        value = timStartReport.Value;
        project.Options.Data[6] = AppHelpers.FormatTwoDigits(value.Hour) + ":" + AppHelpers.FormatTwoDigits(value.Minute) + ":" +
                                  AppHelpers.FormatTwoDigits(value.Second);
        value = datEndAnalysis.Value;
        project.Options.SetEndDate(value);
        value = timEndAnalysis.Value;
        project.Options.SetEndTime(value);
        value = datStartSweep.Value;
        // Sweep start and end keep only month and day; the year is dropped.
        project.Options.Data[9] = AppHelpers.FormatTwoDigits(value.Month) + "/" + AppHelpers.FormatTwoDigits(value.Day);
        value = datEndSweep.Value;
        project.Options.Data[10] = AppHelpers.FormatTwoDigits(value.Month) + "/" + AppHelpers.FormatTwoDigits(value.Day);
        project.Options.Data[11] = txtDryDays.Text;
        // The report step is rebuilt as total hours, so 1 day with 02:15:00 becomes "26:15:00";
        // this reverses the split done in SetReportTime.
        hours = (int)numReportDays.Value * 24;
        hours += timReport.Value.Hour;
        optionText = AppHelpers.FormatTwoDigits(hours) + ":" + AppHelpers.FormatTwoDigits(timReport.Value.Minute) + ":" +
                     AppHelpers.FormatTwoDigits(timReport.Value.Second);
        project.Options.Data[12] = optionText;
        value = timWet.Value;
        hours = (int)numWetDays.Value * 24 + value.Hour;
        optionText = AppHelpers.FormatTwoDigits(hours) + ":" + AppHelpers.FormatTwoDigits(value.Minute) + ":" + AppHelpers.FormatTwoDigits(value.Second);
        project.Options.Data[13] = optionText;
        value = timDry.Value;
        hours = (int)numDryDays.Value * 24 + value.Hour;
        optionText = AppHelpers.FormatTwoDigits(hours) + ":" + AppHelpers.FormatTwoDigits(value.Minute) + ":" + AppHelpers.FormatTwoDigits(value.Second);
        project.Options.Data[14] = optionText;
        // The routing step is passed through ParseDoubleOrZero and stored as the string of the
        // resulting number, not as the typed text.
        optionText = AppHelpers.ParseDoubleOrZero(txtRouting.Text).ToString() ?? "";
        project.Options.Data[15] = optionText;
        if (chkAllowPonding.Checked)
        {
            project.Options.Data[16] = yesText;
        }
        else
        {
            project.Options.Data[16] = noText;
        }

        if (chkRptControl.Checked)
        {
            project.Options.Data[24] = yesText;
        }
        else
        {
            project.Options.Data[24] = noText;
        }

        if (chkReportInput.Checked)
        {
            project.Options.Data[25] = yesText;
        }
        else
        {
            project.Options.Data[25] = noText;
        }

        if (chkSkipSteady.Checked)
        {
            project.Options.Data[22] = yesText;
        }
        else
        {
            project.Options.Data[22] = noText;
        }

        // Slots 29 to 33 store the inverse of their boxes: a checked box writes noText and a
        // cleared one writes yesText. A disabled box leaves its slot as it was.
        if (chkRainfall.Enabled)
        {
            if (!chkRainfall.Checked)
            {
                project.Options.Data[29] = yesText;
            }
            else
            {
                project.Options.Data[29] = noText;
            }
        }

        if (chkSnowMelt.Enabled)
        {
            if (!chkSnowMelt.Checked)
            {
                project.Options.Data[30] = yesText;
            }
            else
            {
                project.Options.Data[30] = noText;
            }
        }

        if (chkGroundWater.Enabled)
        {
            if (!chkGroundWater.Checked)
            {
                project.Options.Data[31] = yesText;
            }
            else
            {
                project.Options.Data[31] = noText;
            }
        }

        if (chkFlowRouting.Enabled)
        {
            if (!chkFlowRouting.Checked)
            {
                project.Options.Data[32] = yesText;
            }
            else
            {
                project.Options.Data[32] = noText;
            }
        }

        if (chkWaterQuality.Enabled)
        {
            if (!chkWaterQuality.Checked)
            {
                project.Options.Data[33] = yesText;
            }
            else
            {
                project.Options.Data[33] = noText;
            }
        }

        // Unlike the boxes above, a disabled water-age box still writes noText.
        if (chkWaterAge.Checked && chkWaterAge.Enabled)
        {
            project.Options.Data[43] = yesText;
        }
        else
        {
            project.Options.Data[43] = noText;
        }

        if (cmbInertialTerms.SelectedIndex == 0)
        {
            project.Options.Data[17] = "NONE";
        }
        else if (cmbInertialTerms.SelectedIndex == 1)
        {
            project.Options.Data[17] = "PARTIAL";
        }
        else if (cmbInertialTerms.SelectedIndex == 2)
        {
            project.Options.Data[17] = "FULL";
        }

        // Index 0 maps to SLOPE and 1 to FROUDE; an index outside 0 to 3 leaves slot 21 unchanged.
        if (cmbNormalFlow.SelectedIndex == 1)
        {
            project.Options.Data[21] = "FROUDE";
        }
        else if (cmbNormalFlow.SelectedIndex == 0)
        {
            project.Options.Data[21] = "SLOPE";
        }
        else if (cmbNormalFlow.SelectedIndex == 2)
        {
            project.Options.Data[21] = "BOTH";
        }
        else if (cmbNormalFlow.SelectedIndex == 3)
        {
            project.Options.Data[21] = "NONE";
        }

        // Any index other than 0, including no selection, writes D-W.
        if (cmbForceMainEq.SelectedIndex == 0)
        {
            project.Options.Data[26] = "H-W";
        }
        else
        {
            project.Options.Data[26] = "D-W";
        }

        // With variable steps off, slot 18 is set to "0" and slot 39 keeps its previous value.
        if (chkUseTimeStep.Checked)
        {
            project.Options.Data[18] = numFactor.Value.ToString() ?? "";
            project.Options.Data[39] = txtMinStep.Text;
        }
        else
        {
            project.Options.Data[18] = "0";
        }

        project.Options.Data[19] = txtTimeStep.Text;
        project.Options.Data[20] = txtSurfaceArea.Text;
        project.Options.Data[28] = txtMinSlope.Text;
        project.Options.Data[40] = cmbThreads.Text;
        // The interface file list is rebuilt in list order, so removals in the form carry over.
        project.IfaceFiles.Clear();
        if (lstFiles.Items.Count > 0)
        {
            for (int i = 0; i < lstFiles.Items.Count; i++)
            {
                project.IfaceFiles.Add(lstFiles.Items[i].Text);
            }
        }

        if (chkRDII.Enabled)
        {
            // Slot 34 uses the same inverted mapping as slots 29 to 33.
            if (!chkRDII.Checked)
            {
                project.Options.Data[34] = yesText;
            }
            else
            {
                project.Options.Data[34] = noText;
            }
        }

        project.Options.Data[37] = numSysFlowTol.Value.ToString();
        project.Options.Data[38] = numLatFlowTol.Value.ToString();
        project.Options.Data[35] = numMaxTrials.Value.ToString();
        project.Options.Data[36] = txtHeadTol.Text;
        SaveEvents();
        project.Options.Data[41] = cmbSurchargeMethod.Text?.ToUpper();
        value = timRuleStep.Value;
        optionText = AppHelpers.FormatTwoDigits(value.Hour) + ":" + AppHelpers.FormatTwoDigits(value.Minute) + ":" +
                     AppHelpers.FormatTwoDigits(value.Second);
        project.Options.Data[42] = optionText;
        project.Options.ReportAverage = chkReportAverage.Checked;
    }

    /// <summary>
    /// Checks that every event row gives a readable period whose start is not after its end; equal
    /// start and end pass. The first bad row is selected, item 6 is chosen in lstItems, and a
    /// message is shown. Without a loaded grid there is nothing to check.
    /// </summary>
    private bool ValidateEvents()
    {
        if (!eventsLoaded)
        {
            return true;
        }

        // Clearing the selection first leaves only the offending row highlighted.
        gridEvents.ClearSelection();
        for (var row = 0; row < gridEvents.Rows.Count; row++)
        {
            DateTime start, end;
            if (!TryGetEventPeriod(row, out start, out end))
            {
                gridEvents.Rows[row].Selected = true;
                lstItems.SelectedIndex = 6;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9276"), MessageBoxIcon.Hand);
                return false;
            }

            if (start <= end)
            {
                continue;
            }

            gridEvents.Rows[row].Selected = true;
            lstItems.SelectedIndex = 6;
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9277"), MessageBoxIcon.Hand);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces project.Events with one line per grid row. If the grid was never loaded, the
    /// project's events are left as they were; a loaded but empty grid clears them.
    /// </summary>
    private void SaveEvents()
    {
        if (!eventsLoaded)
        {
            return;
        }

        project.Events.Clear();
        if (gridEvents.Rows.Count <= 0)
        {
            return;
        }

        for (int row = 0; row < gridEvents.Rows.Count; row++)
        {
            project.Events.Add(BuildEventLine(row));
        }
    }

    /// <summary>
    /// Joins the cells after column 0 with spaces; string.Join writes null cell values as empty.
    /// Column 0 holds the enabled flag, and a disabled row is prefixed with ";", so cells "A" and
    /// "B" give ";A B".
    /// </summary>
    private string BuildEventLine(int rowIndex)
    {
        string line;
        bool enabled = (bool)gridEvents.Rows[rowIndex].Cells[0].Value;
        List<string> values = new List<string>();
        for (int column = 1; column < gridEvents.Columns.Count; column++)
        {
            values.Add(gridEvents.Rows[rowIndex].Cells[column].Value?.ToString());
        }

        line = string.Join(" ", values.ToArray());
        if (!enabled)
        {
            line = ";" + line;
        }

        return line;
    }

    private void chkUseTimeStep_CheckedChanged(object sender, EventArgs e)
    {
        // The minimum-step controls need both the variable-step box and an enabled cmbThreads.
        numFactor.Enabled = lblAdjustedPercent.Enabled = chkUseTimeStep.Checked;
        lblMinStep.Enabled = lblMinStepUnits.Enabled = txtMinStep.Enabled =
            chkUseTimeStep.Checked && cmbThreads.Enabled;
    }

    /// <summary>
    /// Removes the selected file and reselects the same position, or the new last item when the
    /// last one was removed. An empty list gets index -1, which clears the selection.
    /// </summary>
    private void btnDeleteFile_Click(object sender, EventArgs e)
    {
        int selectedIndex = lstFiles.SelectedIndex;
        if (lstFiles.SelectedIndex < 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5041"), Localizer2.GetLocalizedString("182"),
                MessageBoxIcon.Hand);
            return;
        }

        lstFiles.Items.RemoveAt(lstFiles.SelectedIndex);
        isChanged = true;
        if (lstFiles.Items.Count == 0)
        {
            btnAddFile.Focus();
            btnEditFile.Enabled = false;
            btnDeleteFile.Enabled = false;
        }

        if (selectedIndex < lstFiles.Items.Count)
        {
            lstFiles.SelectedIndex = selectedIndex;
        }
        else
        {
            lstFiles.SelectedIndex = lstFiles.Items.Count - 1;
        }
    }

    /// <summary>
    /// lstFiles itself is passed to the selector. This handler adds nothing to the list; it only
    /// enables the buttons and sets isChanged when the dialog returns OK and the list is not empty.
    /// </summary>
    private void btnAddFile_Click(object sender, EventArgs e)
    {
        try
        {
            FormFileSelector selector = new FormFileSelector(lstFiles, 0, this) { mainForm = mainForm };
            if (selector.ShowDialog() == DialogResult.OK && lstFiles.Items.Count > 0)
            {
                btnDeleteFile.Enabled = true;
                btnEditFile.Enabled = true;
                isChanged = true;
            }

            selector.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens the same selector on lstFiles with the mode value 1, after checking that a file is
    /// selected.
    /// </summary>
    private void btnEditFile_Click(object sender, EventArgs e)
    {
        try
        {
            if (lstFiles.SelectedIndex < 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5041"), Localizer2.GetLocalizedString("182"),
                    MessageBoxIcon.Hand);
                return;
            }

            FormFileSelector selector = new FormFileSelector(lstFiles, 1, this) { mainForm = mainForm };
            if (selector.ShowDialog() == DialogResult.OK && lstFiles.Items.Count > 0)
            {
                isChanged = true;
            }

            selector.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Resets the dynamic-wave controls to fixed values, with surface area and head tolerance
    /// chosen by project.UnitSystem. isChanged is not set here; OK detects the resets by comparing
    /// option slots with the snapshot.
    /// </summary>
    private void btnDefaults_Click(object sender, EventArgs e)
    {
        try
        {
            cmbInertialTerms.SelectedIndex = 1;
            cmbNormalFlow.SelectedIndex = 2;
            cmbForceMainEq.SelectedIndex = 0;
            cmbSurchargeMethod.SelectedIndex = 0;
            chkUseTimeStep.Checked = true;
            txtTimeStep.Text = "0";
            numFactor.Value = 75;
            if (project.UnitSystem == 0)
            {
                txtSurfaceArea.Text = "12.566";
                txtHeadTol.Text = "0.005";
            }
            else
            {
                txtSurfaceArea.Text = "1.167";
                txtHeadTol.Text = "0.0015";
            }

            numMaxTrials.Value = 8;
            txtMinStep.Text = "0.5";
            cmbThreads.SelectedIndex = 1;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Two combo entries stand for all series together or for their shared span; any other text is
    /// taken as a series name.
    /// </summary>
    private void OnTimeSeriesSelected(object sender, EventArgs e)
    {
        if (cmbTimeSeries.Text == allSeriesText)
        {
            SetAnalysisPeriodToAllSeries();
            return;
        }

        if (cmbTimeSeries.Text == commonPeriodText)
        {
            SetAnalysisPeriodToCommonSpan();
            return;
        }

        SetAnalysisPeriodFromSeries(cmbTimeSeries.Text);
    }

    /// <summary>
    /// Sets the analysis and report start to the earliest series start and the analysis end to the
    /// latest series end, each trimmed to the minute. Year 3000 and year 1 are sentinels; if no
    /// series gives a range, they are written to the pickers unchanged.
    /// </summary>
    private void SetAnalysisPeriodToAllSeries()
    {
        DateTime earliest, latest;
        DateTime startDate = datStartAnalysis.Value;
        earliest = new DateTime(3000, 1, 1);
        latest = new DateTime(1, 1, 1);
        DateTime seriesStart = startDate;
        DateTime seriesEnd = startDate;
        try
        {
            foreach (var entry in project.Lists[22])
            {
                // Series without a usable range are skipped; seriesStart and seriesEnd are
                // overwritten only when a range is returned.
                if (!GetSeriesDateRange((TTimeseries)entry.Value, startDate, ref seriesStart, ref seriesEnd))
                {
                    continue;
                }

                if (seriesStart < earliest)
                {
                    earliest = seriesStart;
                }

                if (seriesEnd > latest)
                {
                    latest = seriesEnd;
                }
            }

            earliest = TrimToMinute(earliest);
            latest = TrimToMinute(latest);
            datStartAnalysis.Value = earliest;
            datStartReport.Value = earliest;
            timStartAnalysis.Value = earliest;
            timStartReport.Value = earliest;
            datEndAnalysis.Value = latest;
            timEndAnalysis.Value = latest;
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Drops seconds and fractions, so 10:15:42.5 becomes 10:15:00; the result's Kind is
    /// Unspecified.
    /// </summary>
    private DateTime TrimToMinute(DateTime value)
    {
        return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute,
            0);
    }

    /// <summary>
    /// Narrows the period to the overlap of all series: the latest start to the earliest end. If
    /// the overlap is empty, a message is shown and the pickers stay as they were.
    /// </summary>
    private void SetAnalysisPeriodToCommonSpan()
    {
        DateTime latestStart, earliestEnd;
        DateTime startDate = datStartAnalysis.Value;
        latestStart = new DateTime(1, 1, 1);
        earliestEnd = new DateTime(3000, 1, 1);
        DateTime seriesStart = startDate;
        DateTime seriesEnd = startDate;
        try
        {
            foreach (var entry in project.Lists[22])
            {
                if (!GetSeriesDateRange((TTimeseries)entry.Value, startDate, ref seriesStart, ref seriesEnd))
                {
                    continue;
                }

                if (seriesStart > latestStart)
                {
                    latestStart = seriesStart;
                }

                if (seriesEnd < earliestEnd)
                {
                    earliestEnd = seriesEnd;
                }
            }

            if (latestStart > earliestEnd)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4189"), MessageBoxIcon.Asterisk);
                return;
            }

            latestStart = TrimToMinute(latestStart);
            earliestEnd = TrimToMinute(earliestEnd);
            datStartAnalysis.Value = latestStart;
            datStartReport.Value = latestStart;
            timStartAnalysis.Value = latestStart;
            timStartReport.Value = latestStart;
            datEndAnalysis.Value = earliestEnd;
            timEndAnalysis.Value = earliestEnd;
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Takes the period from one named series. An unknown name or a series without a usable range
    /// changes nothing.
    /// </summary>
    private void SetAnalysisPeriodFromSeries(string name)
    {
        try
        {
            TObject item;
            project.Lists[22].TryGetValue(name, out item);
            if (item == null)
            {
                return;
            }

            TTimeseries series = (TTimeseries)item;
            if (series == null)
            {
                return;
            }

            DateTime startDate = datStartAnalysis.Value;
            DateTime seriesStart = startDate;
            DateTime seriesEnd = startDate;
            if (!GetSeriesDateRange(series, startDate, ref seriesStart, ref seriesEnd))
            {
                return;
            }

            seriesStart = TrimToMinute(seriesStart);
            seriesEnd = TrimToMinute(seriesEnd);
            datStartAnalysis.Value = seriesStart;
            datStartReport.Value = seriesStart;
            timStartAnalysis.Value = seriesStart;
            timStartReport.Value = seriesStart;
            datEndAnalysis.Value = seriesEnd;
            timEndAnalysis.Value = seriesEnd;
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Gets a series' first and last timestamps, loading its data first if no times are present.
    /// The start day is the first entry's date, falling back to defaultDate's day; the end day is
    /// the last entry with a readable date, searched backwards. Returns false, leaving both refs
    /// untouched, when the series is null or has no times.
    /// </summary>
    public static bool GetSeriesDateRange(TTimeseries series, DateTime defaultDate, ref DateTime startTime,
        ref DateTime endTime)
    {
        if (series == null)
        {
            return false;
        }

        // Only the date part of defaultDate is used, so its time of day never shifts the result.
        DateTime day = new DateTime(defaultDate.Year, defaultDate.Month, defaultDate.Day);
        if (series.Times.Count < 1)
        {
            series.LoadIfNeeded();
        }

        if (series.Times.Count < 1)
        {
            return false;
        }

        DateTime parsedDate;
        if (series.Dates[0] != null && series.Dates[0] != "" &&
            AppHelpers.TryParseUsDateOut(series.Dates[0], out parsedDate))
        {
            day = new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day);
        }

        startTime = ParseTimeOfDay(series.Times[0], day);
        // The backward scan reaches index 0, so a series dated only on its first entry ends on
        // that day; undated entries carry no day of their own.
        for (int i = series.Times.Count - 1; i >= 0; i--)
        {
            if (series.Dates[i] == null || series.Dates[i] == "" ||
                !AppHelpers.TryParseUsDateOut(series.Dates[i], out parsedDate))
            {
                continue;
            }

            day = new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day);
            break;
        }

        endTime = ParseTimeOfDay(series.Times[series.Times.Count - 1], day);
        return true;
    }

    /// <summary>
    /// Adds the parsed hours, minutes and seconds to the given day, so hours past 24 roll forward:
    /// "30:00" on a day gives 06:00 the next day. The parse result is ignored, and whatever
    /// TryParseDms puts in its outputs is used.
    /// </summary>
    private static DateTime ParseTimeOfDay(string text, DateTime day)
    {
        int hours, minutes, seconds;
        AppHelpers.TryParseDms(text, out hours, out minutes, out seconds);
        DateTime result = day.AddHours(hours);
        result = result.AddMinutes(minutes);
        result = result.AddSeconds(seconds);
        return result;
    }

    private void optHorton_CheckedChanged(object sender, EventArgs e)
    {
        // The flag is never cleared here; btnOK_Click uses it to refresh layer attributes.
        infiltrationModelChanged = true;
    }

    /// <summary>
    /// Sets the analysis end to the start plus the typed number of hours, so 36 gives start plus
    /// one day and twelve hours.
    /// </summary>
    private void txtDuration_TextChanged(object sender, EventArgs e)
    {
        try
        {
            DateTime start = new DateTime(datStartAnalysis.Value.Year, datStartAnalysis.Value.Month,
                datStartAnalysis.Value.Day, timStartAnalysis.Value.Hour, timStartAnalysis.Value.Minute,
                timStartAnalysis.Value.Second);
            double hours = AppHelpers.ParseDoubleOrZero(txtDuration.Text);
            DateTime end = start.AddHours(hours);
            datEndAnalysis.Value = end;
            timEndAnalysis.Value = end;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void timEndAnalysis_ValueChanged(object sender, EventArgs e)
    {
        UpdateDurationText();
    }

    /// <summary>
    /// Writes end minus start, as total hours, into the duration box; for example 1 day 6 h gives
    /// "30" and 90 minutes gives "1.5". Date and time are read from separate controls and combined
    /// before subtracting.
    /// </summary>
    private void UpdateDurationText()
    {
        DateTime start = new DateTime(datStartAnalysis.Value.Year, datStartAnalysis.Value.Month,
            datStartAnalysis.Value.Day, timStartAnalysis.Value.Hour, timStartAnalysis.Value.Minute,
            timStartAnalysis.Value.Second);
        DateTime end = new DateTime(datEndAnalysis.Value.Year, datEndAnalysis.Value.Month, datEndAnalysis.Value.Day,
            timEndAnalysis.Value.Hour, timEndAnalysis.Value.Minute, timEndAnalysis.Value.Second);
        // While the user is typing in the duration box it is not overwritten; without this check,
        // txtDuration_TextChanged setting the end would rewrite the text being typed.
        if (!txtDuration.Focused)
        {
            TimeSpan span = end - start;
            txtDuration.Text = span.TotalHours.ToString() ?? "";
        }
    }
}
