/*
 * Builds the per-run adjustment rows of the sensitivity form, keeps them laid out on resize, and
 * tunes a single run automatically. For each entry in ChartOptions.runs it creates a label, a
 * vertical track bar from -100 to 100, a text box, an arrow picture, a percent label and a small
 * toolbar, all sharing one row index that is stored in Tag and used by every handler to reach the
 * matching array slot. Track bars and text boxes mirror each other through OnTrackValueChanged and
 * OnValueTextChanged, which share the isWorking, isProgressShown, isSaving and isDirtyFlag flags
 * so that a change is echoed once and recorded once through RecordLocation. OptimizeParameter
 * sweeps one run through all 201 steps, scores each step with the error functions of the active
 * chart panel, and leaves the track on the best step. A static helper recognises an .inp file by
 * its name pattern and a sibling .chi file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using PCSWMM;
using PCSWMM.Utility;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;

public partial class FormSensitivity : Form
{
    /// <summary>
    /// Sets up the form chrome and builds one row of controls per run, so it must run after
    /// ChartOptions.runs is filled; FormSensitivity_Resize later positions these rows. Any
    /// exception is shown in an error dialog, and the form may then be left partly built.
    /// </summary>
    private void InitializeLayout()
    {
        try
        {
            // Enabled first so that resize events raised by the size and state changes below lay
            // the form out.
            isAutoRefreshEnabled = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(800, 600);
            // Hides the labels, attribute list, buttons, check box and realization selector, which
            // this layout does not use.
            lblTitle.Visible = false;
            lblNotes.Visible = false;
            lblParas.Visible = false;
            lblSummary.Visible = false;
            lstAttributes.Visible = false;
            ((Control)btnCancel).Visible = false;
            ((Control)btnNext).Visible = false;
            ((Control)chkObservedOnly).Visible = false;
            MaximizeBox = true;
            ((Control)spltMain).Location = new Point(5, ((Control)barOptions).Height);
            ((Control)spltMain).Visible = true;
            ((Control)barOptions).Visible = true;
            Label realizationLabel = lblRealization;
            ((Control)cmbRealization).Visible = false;
            ((Control)realizationLabel).Visible = false;
            ((Control)lstAttributes).TabStop = false;
            ((Control)chkObservedOnly).TabStop = false;
            ((Control)btnCancel).TabStop = false;
            ((Control)btnNext).TabStop = false;
            ((Control)barOptions).Dock = DockStyle.Left;
            // SetToolbarImages and UpdateNavigationState read toolbar state, so they run after
            // GraphCommand is checked.
            ApplyCommand2.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.treelist24;
            GraphCommand.Checked = true;
            SetToolbarImages(true);
            UpdateNavigationState();
            ((Control)barProgress).Location = new Point(((Control)barOptions).Location.X + ((Control)barOptions).Width + 6, ((Control)barOptions).Location.Y + 6);
            ((Control)barProgress).Width = ((Control)this).ClientSize.Width - ((Control)barProgress).Location.X - 12;
            // Draws an 8x7 arrow whose tip is at (0,3) and whose base is the right edge, so it
            // points left; the single bitmap is shared by every row's picture box.
            Image arrowImage = new Bitmap(8, 7);
            Graphics graphics = Graphics.FromImage(arrowImage);
            // Clears the bitmap with a transparent fill before the anti-aliased triangle is drawn.
            SolidBrush brush = new SolidBrush(Color.Transparent);
            graphics.FillRectangle(brush, 0, 0, 8, 7);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Point[] points = new Point[4] {
                new Point(0, 3),
                new Point(8, 0),
                new Point(8, 7),
                new Point(0, 3)
            };
            brush = new SolidBrush(Color.Black);
            graphics.FillPolygon(brush, points);
            // Every per-row array is sized to the run count, so index i means the same run in all
            // of them and in ChartOptions.runs.
            int count = ChartOptions.runs.Count;
            labelCells = new Label[count];
            trackBars = new ClickJumpTrackBar[count];
            statusLabels = new Label[count];
            textBoxes = new NTextBox[count];
            pictureBoxes = new PictureBox[count];
            tabOrderIndices = new int[count];
            navCommands = new NCommand[count];
            tuningCommands = new NCommand[count];
            ((Control)pnlInside).Controls.Clear();
            ((Control)pnlInside).BackColor = NUIManager.Palette.Control;
            ((Control)pnlOutside).BackColor = NUIManager.Palette.Control;
            // Text boxes get consecutive tab indexes starting at 12, so with three runs they are
            // 12, 13 and 14 in run order; track bars are kept out of the tab order.
            int tabIndex = 12;
            for (int i = 0; i < count; i++)
            {
                labelCells[i] = new Label();
                // Assigns the label text and keeps a copy in text for the tooltips built further
                // down.
                string text = (labelCells[i].Text = ChartOptions.runs[i].PatternName + "\r\n" + ChartOptions.runs[i].NodeText);
                ((Control)labelCells[i]).AutoSize = true;
                ((Control)pnlInside).Controls.Add((Control)labelCells[i]);
                // Tag on the track element holds the row index that OnTrackValueChanged casts back
                // to int.
                trackBars[i] = new ClickJumpTrackBar();
                ((NUIFrameworkElement)trackBars[i].TrackBarElement).Tag = i;
                ((NRangeElement)trackBars[i].TrackBarElement).Orientation = System.Windows.Forms.Orientation.Vertical;
                ((NRangeElement)trackBars[i].TrackBarElement).Maximum = 100;
                ((NRangeElement)trackBars[i].TrackBarElement).Minimum = -100;
                ((NRangeElement)trackBars[i].TrackBarElement).SmallChange = 1;
                // TickInfo is read, changed and written back as a whole, so the new tick style
                // takes effect only through the assignment.
                NTickInfo tickInfo = trackBars[i].TrackBarElement.TickInfo;
                tickInfo.Style = System.Windows.Forms.TickStyle.None;
                trackBars[i].TrackBarElement.TickInfo = tickInfo;
                ((NRangeElement)trackBars[i].TrackBarElement).ValueChanged += OnTrackValueChanged;
                ((Control)trackBars[i]).MouseUp += OnTrackMouseUp;
                ((Control)trackBars[i]).MouseDown += OnTrackMouseDown;
                ((Control)trackBars[i]).TabStop = false;
                ((Control)pnlInside).Controls.Add((Control)trackBars[i]);
                // The text box starts at "0" to match the track's initial value, and its Tag holds
                // the row index read by OnValueTextChanged.
                textBoxes[i] = new NTextBox();
                ((Control)textBoxes[i]).Tag = i;
                ((Control)textBoxes[i]).Size = new Size(32, 17);
                ((Control)textBoxes[i]).Text = "0";
                ((TextBox)textBoxes[i]).TextAlign = HorizontalAlignment.Right;
                ((Control)textBoxes[i]).TextChanged += OnValueTextChanged;
                ((Control)textBoxes[i]).KeyPress += AppHelpers.HandleSignedIntegerKeyPress;
                ((TextBoxBase)textBoxes[i]).MouseClick += SelectAllOnClick;
                ((Control)textBoxes[i]).TabIndex = tabIndex;
                ((Control)textBoxes[i]).TabStop = true;
                tabIndex++;
                ((Control)pnlInside).Controls.Add((Control)textBoxes[i]);
                // The arrow stays hidden here; ResetTrackToSuggested and ShowPictureTooltip handle
                // its clicks and hover.
                pictureBoxes[i] = new PictureBox();
                ((Control)pictureBoxes[i]).Size = new Size(8, 7);
                pictureBoxes[i].Image = arrowImage;
                ((Control)pictureBoxes[i]).Visible = false;
                ((Control)pictureBoxes[i]).Click += ResetTrackToSuggested;
                ((Control)pictureBoxes[i]).MouseEnter += ShowPictureTooltip;
                ((Control)pnlInside).Controls.Add((Control)pictureBoxes[i]);
                // Shows a percent sign next to the text box, since track values are read as
                // percentages elsewhere (step / 100f).
                statusLabels[i] = new Label();
                statusLabels[i].Text = "%";
                ((Control)statusLabels[i]).AutoSize = true;
                ((Control)pnlInside).Controls.Add((Control)statusLabels[i]);
                // The tooltips are HTML-like, so line breaks become <br/> and the run text is
                // lowercased before it is inserted.
                text = text.Replace("\r\n", "<br/>").ToLower();
                // Each row gets its own toolbar holding two commands; FormSensitivity_Resize
                // reaches it through navCommands[i].Parent.
                StyledToolbar toolbar = new StyledToolbar();
                // The navigation command shows a lock image while the track is at zero, and
                // clicking it calls ClearTrackValue to return the track to zero.
                navCommands[i] = new NCommand();
                navCommands[i].Properties.Tag = i;
                navCommands[i].Properties.Text = Localizer2.GetLocalizedString("2233");
                navCommands[i].Properties.TooltipHeading = false;
                navCommands[i].Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", navCommands[i].Properties.Text) + string.Format(Localizer2.GetLocalizedString("6273"), text);
                navCommands[i].Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_lock;
                navCommands[i].Click += ClearTrackValue;
                ((NCommandParent)toolbar).Commands.Add(navCommands[i]);
                // The tuning command zeroes the row and then runs OptimizeParameter for this row's
                // index.
                tuningCommands[i] = new NCommand();
                tuningCommands[i].Properties.Tag = i;
                tuningCommands[i].Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Wizard16;
                tuningCommands[i].Properties.Text = Localizer2.GetLocalizedString("6274");
                tuningCommands[i].Properties.TooltipHeading = false;
                tuningCommands[i].Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", tuningCommands[i].Properties.Text) + string.Format(Localizer2.GetLocalizedString("6275"), text);
                tuningCommands[i].Click += OnOptimizeCommand;
                ((NCommandParent)toolbar).Commands.Add(tuningCommands[i]);
                ((Control)pnlInside).Controls.Add((Control)toolbar);
                // A run with missing series keeps its row visible, but every control and command
                // in the row is disabled.
                if (ChartOptions.runs[i].HasMissingSeries())
                {
                    ((Control)labelCells[i]).Enabled = false;
                    ((Control)trackBars[i]).Enabled = false;
                    ((Control)statusLabels[i]).Enabled = false;
                    ((Control)textBoxes[i]).Enabled = false;
                    ((Control)pictureBoxes[i]).Enabled = false;
                    navCommands[i].Enabled = false;
                    tuningCommands[i].Enabled = false;
                }
            }
            ((Control)pnlInside).Location = new Point(1, 1);
            // Centers the form on the primary working area at 80% of its size; on a 1920x1040 area
            // it sits at (192,104) with size 1536x832.
            WindowState = FormWindowState.Normal;
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            ((Control)this).Location = new Point(workingArea.Width / 10, workingArea.Height / 10);
            ((Control)this).Size = new Size(workingArea.Width * 8 / 10, workingArea.Height * 8 / 10);
            // The tree is repopulated and every view refreshed once the rows exist, because the
            // refresh reads their state.
            ResetProjectTree();
            RefreshAllViews(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }


    /// <summary>
    /// Builds a tooltip for an arrow picture from a localized format and the row's tabOrderIndices
    /// entry; any exception is swallowed so hovering never shows an error.
    /// </summary>
    private void ShowPictureTooltip(object sender, EventArgs e)
    {
        try
        {
            PictureBox pictureBox = (PictureBox)sender;
            int trackIndex = (int)pictureBox.Tag;
            NTooltip nTooltip = new NTooltip();
            ((NImageAndTextItem)nTooltip.Content).Text = string.Format(Localizer2.GetLocalizedString("6276"), tabOrderIndices[trackIndex]);
            nTooltip.SetTooltip((Control)pictureBox);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Moves the row's track to its tabOrderIndices value; the move raises OnTrackValueChanged,
    /// which updates the text box and records the change.
    /// </summary>
    private void ResetTrackToSuggested(object sender, EventArgs e)
    {
        try
        {
            int trackIndex = (int)((PictureBox)sender).Tag;
            ((NRangeElement)trackBars[trackIndex].TrackBarElement).Value = tabOrderIndices[trackIndex];
        }
        catch
        {
        }
    }

    /// <summary>
    /// Selecting everything on click lets a typed value replace the old one instead of being
    /// inserted into it.
    /// </summary>
    private void SelectAllOnClick(object sender, MouseEventArgs e)
    {
        ((TextBoxBase)(NTextBox)sender).SelectAll();
    }

    /// <summary>
    /// Mirrors a typed value onto the row's track bar after clamping it to -100..100, for example
    /// turning "150" into "100" and "abc" into "0".
    /// </summary>
    private void OnValueTextChanged(object sender, EventArgs e)
    {
        try
        {
            // isSaving is set during layout, when text changes must not move any track.
            if (isSaving)
            {
                return;
            }
            NTextBox textBox = (NTextBox)sender;
            int index = (int)((Control)textBox).Tag;
            // An empty box or a lone minus sign is left alone so the user can finish typing a
            // negative number.
            if (string.IsNullOrEmpty(((Control)textBox).Text) || ((Control)textBox).Text.Trim() == "-")
            {
                return;
            }
            int value;
            // A value that does not parse as Int32 resets the box to "0" instead of raising an
            // error.
            try
            {
                value = Convert.ToInt32(((Control)textBox).Text);
            }
            catch
            {
                value = 0;
                ((Control)textBox).Text = "0";
            }
            // The caret is put after the clamped text, at position 3 for "100" and 4 for "-100",
            // so typing continues at the end.
            if (value > 100)
            {
                value = 100;
                ((Control)textBox).Text = "100";
                ((TextBoxBase)textBox).SelectionStart = 3;
            }
            if (value < -100)
            {
                value = -100;
                ((Control)textBox).Text = "-100";
                ((TextBoxBase)textBox).SelectionStart = 4;
            }
            // Only a real change is pushed to the track, which avoids a redundant ValueChanged
            // event.
            if (((NRangeElement)trackBars[index].TrackBarElement).Value != value)
            {
                // isProgressShown is set while OnTrackValueChanged itself writes this box, so that
                // path is not recorded a second time; the old track value and the typed value are
                // passed as low and high.
                if (!isDirtyFlag && !isProgressShown)
                {
                    IndexHolder holder = new IndexHolder(index);
                    holder.low = ((NRangeElement)trackBars[index].TrackBarElement).Value;
                    holder.high = value;
                    RecordLocation(holder);
                }
                // isWorking tells OnTrackValueChanged that the change came from the text box, so
                // it neither records it again nor rewrites the box.
                isWorking = true;
                ((NRangeElement)trackBars[index].TrackBarElement).Value = value;
            }
        }
        catch
        {
        }
        finally
        {
            // Cleared in finally so a failure cannot leave later track events treated as
            // text-driven.
            isWorking = false;
        }
    }

    /// <summary>
    /// SkipSeriesRedraw is held true while a mouse button is down on a track bar.
    /// </summary>
    private void OnTrackMouseDown(object sender, MouseEventArgs e)
    {
        SkipSeriesRedraw = true;
    }

    /// <summary>
    /// On release the flag is cleared, the affected chart panels are redrawn through
    /// ApplyPendingValues, and the events are refreshed.
    /// </summary>
    private void OnTrackMouseUp(object sender, MouseEventArgs e)
    {
        SkipSeriesRedraw = false;
        ApplyPendingValues();
        eventsManager.RefreshEvents();
    }

    /// <summary>
    /// Redraws, with RefreshGraphPanel and false, every chart panel whose view mode is
    /// ScaleUnit.Value2 or ScaleUnit.Value0; panels in other modes are skipped.
    /// </summary>
    private void ApplyPendingValues()
    {
        for (int i = 0; i < chartPanels.Length; i++)
        {
            if (chartPanels[i].GetViewMode() != ScaleUnit.Value3 && (chartPanels[i].GetViewMode() == ScaleUnit.Value2 || chartPanels[i].GetViewMode() == ScaleUnit.Value0))
            {
                RefreshGraphPanel(chartPanels[i], false);
            }
        }
    }

    /// <summary>
    /// When the track is already zero, only the run's stored Percent is reset to 0; otherwise the
    /// track is moved to zero, and OnTrackValueChanged then updates the text box, image and
    /// recording.
    /// </summary>
    private void ClearTrackValue(object sender, EventArgs e)
    {
        try
        {
            NCommand nCommand = (NCommand)sender;
            int trackIndex = (int)nCommand.Properties.Tag;
            if (((NRangeElement)trackBars[trackIndex].TrackBarElement).Value == 0)
            {
                ChartOptions.runs[trackIndex].Percent = 0f;
            }
            else
            {
                nCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_lock;
                ((NRangeElement)trackBars[trackIndex].TrackBarElement).Value = 0;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The row is zeroed before tuning, so the sweep starts from a neutral track and the lock image
    /// is shown again.
    /// </summary>
    private void OnOptimizeCommand(object sender, EventArgs e)
    {
        try
        {
            int trackIndex = (int)((NCommand)sender).Properties.Tag;
            if (((NRangeElement)trackBars[trackIndex].TrackBarElement).Value != 0)
            {
                navCommands[trackIndex].Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_lock;
                ((NRangeElement)trackBars[trackIndex].TrackBarElement).Value = 0;
            }
            OptimizeParameter(trackIndex);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Sweeps one run's adjustment from -100 to 100, scores each step with the active error
    /// function, and sets the track to the lowest-scoring step.
    /// </summary>
    private void OptimizeParameter(int parameterIndex)
    {
        try
        {
            int functionIndex;
            // The checked toolbar command picks the column read from each error row, 1 or 2; with
            // neither checked there is nothing to tune and the method returns quietly.
            if (SelectAllCommand.Checked)
            {
                functionIndex = 1;
            }
            else if (ClearCommand.Checked)
            {
                functionIndex = 2;
            }
            else
            {
                return;
            }
            // A selected node with a parent is needed because the parent's text and the node's
            // text together name the series to score.
            if (SelectedNode == null || SelectedNode.Parent == null)
            {
                return;
            }
            if (parameterIndex < 0 || parameterIndex >= ChartOptions.runs.Count)
            {
                return;
            }
            // Tuning needs RemoveCommand on; after the user confirms, it is turned on and all
            // views are refreshed before the sweep.
            if (!RemoveCommand.Checked)
            {
                if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6277"), MessageButtons.OKCancel, MessageBoxIcon.Question) != DlgResult.OK)
                {
                    return;
                }
                RemoveCommand.Checked = true;
                RefreshAllViews(true);
            }
            // Only the first active panel is used, and its view mode decides which chart supplies
            // the scores; in any other mode the method stops.
            SensitivityChartPanel activePanel = null;
            for (int i = 0; i < chartPanels.Length; i++)
            {
                if (chartPanels[i].GetActive())
                {
                    activePanel = chartPanels[i];
                    break;
                }
            }
            if (activePanel == null)
            {
                return;
            }
            Pesgo chart;
            if (activePanel.GetViewMode() == ScaleUnit.Value2)
            {
                chart = activePanel.SecondaryChart;
            }
            else if (activePanel.GetViewMode() == ScaleUnit.Value0)
            {
                chart = activePanel.PrimaryChart;
            }
            else
            {
                return;
            }
            string text = SelectedNode.Text;
            if (text != null)
            {
                text = text.Trim();
            }
            TreeNode parent = SelectedNode.Parent;
            // FlowSeries is replaced by the lookup result, and a null result shows a localized
            // message naming the trimmed node text.
            FlowSeries = ChartOptions.GetSeries(parent.Text, text);
            if (FlowSeries == null)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6224"), text), MessageBoxIcon.Hand);
                return;
            }
            // When RedrawOnChange is off, the user must confirm before ToggleErrorFlag is called;
            // cancelling stops the tuning.
            if (!RedrawOnChange)
            {
                if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6278"), MessageButtons.OKCancel, MessageBoxIcon.Question) != DlgResult.OK)
                {
                    return;
                }
                ToggleErrorFlag();
            }
            TimeSeriesType simulatedSeries = simulatedTimeSeriesType;
            // array holds a copy of the simulated values taken before the sweep and is passed,
            // together with the simulated series, to ApplyAdjustment on every successful step.
            float[] array = new float[simulatedSeries.Value.Length];
            Array.Copy(simulatedSeries.Value, array, array.Length);
            AppHelpers.ShowWaitCursor();
            // -200 lies outside the -100..100 range, so it marks that no step produced a matching
            // error row.
            int bestStep = -200;
            double bestError = double.MaxValue;
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6279"), 200, false);
            // Each step maps to a fraction, so step 25 is evaluated at 0.25 and step -100 at -1.
            for (int step = -100; step <= 100; step++)
            {
                bool changed;
                bool succeeded;
                // Steps that do not succeed are skipped entirely and do not advance the progress
                // counter.
                ChartOptions.runs[parameterIndex].Evaluate(step / 100f, graphStyles.Properties, new Action(NoOpOne), PrimarySeries, out changed, out succeeded);
                if (succeeded)
                {
                    ChartOptions.runs[parameterIndex].ApplyAdjustment(simulatedTimeSeriesType, array);
                    ChartLabels[] curves;
                    // In view mode Value2 the error rows come from the selected plot column loaded
                    // by LoadPlotRange; otherwise they are computed from the primary chart.
                    if (activePanel.GetViewMode() == ScaleUnit.Value2)
                    {
                        LoadPlotRange(activePanel);
                        curves = errFn.BuildSensitivityRows(false);
                    }
                    else
                    {
                        curves = errFn.GetErrFnItems(chart, FunctionTypes, timeRange, SelectedNode, true, false);
                    }
                    for (int i = 0; i < curves.Length; i++)
                    {
                        // Only the row whose label equals GetExtension() is scored, and the search
                        // stops at the first match.
                        if (curves[i].label == GetExtension())
                        {
                            double error = curves[i].values[functionIndex];
                            if (ClearCommand.Checked)
                            {
                                // With ClearCommand checked the target is 1 rather than 0, so 0.8
                                // and 1.2 both score 0.2.
                                error = Math.Abs(error - 1.0);
                            }
                            // A strictly lower score wins, so among equal scores the earliest step
                            // is kept, except that step 0 takes a tie; with 0.2 at step -3 and
                            // again at step 0, step 0 is chosen.
                            if (error < bestError)
                            {
                                bestError = error;
                                bestStep = step;
                            }
                            else if (step == 0 && error == bestError)
                            {
                                bestStep = step;
                            }
                            break;
                        }
                    }
                    progress.Increment(0);
                }
            }
            MainForm.CloseBar();
            // Setting the track raises OnTrackValueChanged; the views are refreshed only when the
            // run's stored Percent still differs from the chosen fraction by at least 0.01, and
            // always when no step was found.
            if (bestStep > -200)
            {
                ((NRangeElement)trackBars[parameterIndex].TrackBarElement).Value = bestStep;
                if (Math.Abs(ChartOptions.runs[parameterIndex].Percent - bestStep / 100f) >= 0.01)
                {
                    RefreshAllViews(true);
                }
            }
            else
            {
                RefreshAllViews(true);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // The wait cursor set before the sweep is reset here even if the sweep throws.
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Gathers one block of numeric columns from the result table and hands them to
    /// LoadSensitivityFunction, one list per selected column kind.
    /// </summary>
    private void LoadPlotRange(SensitivityChartPanel panel)
    {
        DataTable table = BuildResultTable();
        List<float>[] columns = new List<float>[SelectedColumnKinds.Count];
        // Blocks start at column 4 and are one column-kind count wide: Min adds n, Mean 2n, Total
        // 3n and any other type 0, so with n = 3 and Mean the block is columns 10 to 12.
        int columnOffset = 4 + (panel.SelectedPlotType != PlotType.Min ? ((panel.SelectedPlotType == PlotType.Mean) ? (SelectedColumnKinds.Count * 2) : ((panel.SelectedPlotType != PlotType.Total) ? 0 : SelectedColumnKinds.Count * 3)) : SelectedColumnKinds.Count);
        for (int row = 0; row < table.Rows.Count; row++)
        {
            // A row with a null or empty cell anywhere in the block is skipped as a whole, so
            // every list keeps the same length and row order.
            bool missing = false;
            for (int col = 0; col < SelectedColumnKinds.Count; col++)
            {
                // Lists are created lazily during the scan, so a list whose position is never
                // reached because earlier cells are missing stays null until a later row reaches
                // it.
                if (columns[col] == null)
                {
                    columns[col] = new List<float>();
                }
                if (table.Rows[row].ItemArray[col + columnOffset] == null || table.Rows[row].ItemArray[col + columnOffset].ToString() == "")
                {
                    missing = true;
                    break;
                }
            }
            if (!missing)
            {
                for (int col = 0; col < SelectedColumnKinds.Count; col++)
                {
                    // Cell text is parsed with AppHelpers.ParseFloatOrZero, so non-numeric text
                    // becomes 0 instead of skipping the row.
                    float value = AppHelpers.ParseFloatOrZero(table.Rows[row].ItemArray[col + columnOffset].ToString());
                    columns[col].Add(value);
                }
            }
        }
        LoadSensitivityFunction(columns);
    }

    /// <summary>
    /// Acts only when the project tree has exactly one root node; it rebuilds that root from
    /// ChartOptions, filtering only when the filter command is both enabled and checked.
    /// </summary>
    internal void ResetProjectTree()
    {
        TreeView treeView = tvwProject;
        if (treeView.Nodes != null && treeView.Nodes.Count == 1)
        {
            ClearTreeNodeSelection();
            ChartOptions.PopulateTree(tvwProject.Nodes[0], FilterTreeCommand.Enabled && FilterTreeCommand.Checked);
            // The column kinds, source index and series references refer to the old tree, so they
            // are cleared together with it.
            if (SelectedColumnKinds != null)
            {
                SelectedColumnKinds.Clear();
            }
            sourceIndex = 0;
            PrimarySeries = null;
            FlowSeries = null;
            OtherSeries = null;
        }
    }

    /// <summary>
    /// Mirrors a track move into the text box, records it, switches the lock image and starts the
    /// background tuning worker.
    /// </summary>
    private void OnTrackValueChanged(object sender, EventArgs e)
    {
        try
        {
            // isInitialized is set before the isSaving check, so even moves made during layout
            // mark it.
            isInitialized = true;
            if (isSaving)
            {
                return;
            }
            NTrackBarElement trackElement = (NTrackBarElement)sender;
            int index = (int)((NUIFrameworkElement)trackElement).Tag;
            ClickJumpTrackBar trackBar = trackBars[index];
            // Moves driven by the text box have isWorking set and are already recorded; here the
            // old value is read back from the text box, with non-numeric text counted as 0.
            if (!isDirtyFlag && !isWorking)
            {
                IndexHolder holder = new IndexHolder(index);
                holder.low = AppHelpers.ToIntOrZero(((Control)textBoxes[index]).Text);
                holder.high = ((NRangeElement)trackElement).Value;
                RecordLocation(holder);
            }
            if (!isWorking)
            {
                try
                {
                    // isProgressShown stops OnValueTextChanged from recording this programmatic
                    // text change a second time.
                    isProgressShown = true;
                    ((Control)textBoxes[index]).Text = string.Format("{0}", ((NRangeElement)trackElement).Value);
                    ((Control)textBoxes[index]).Refresh();
                }
                finally
                {
                    isProgressShown = false;
                }
            }
            // The lock image marks a zero track and the unlock image any other value, and the
            // toolbar is repainted to show the change.
            if (((NRangeElement)trackBars[index].TrackBarElement).Value == 0)
            {
                navCommands[index].Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_lock;
            }
            else
            {
                navCommands[index].Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_unlock;
            }
            ((Control)navCommands[index].Parent).Refresh();
            if (trackBar != null)
            {
                ((Control)trackBar).Refresh();
            }
            // A move made while the worker is still busy starts no new run, so only moves made
            // while it is idle reach the worker.
            if (!tuningWorker.IsBusy)
            {
                tuningWorker.RunWorkerAsync(index);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns true only for a file with an .inp extension whose base name ends in ",Max]" or
    /// ",Min]" and whose sibling .chi file has 4 to 8 lines with a fourth line starting "SWMM5
    /// Version="; for example, "a[b,Max].inp" is checked against "a[b,Max].chi".
    /// </summary>
    internal static bool IsSwmmInputFile(string fileName)
    {
        string fileExtension = Path.GetExtension(fileName);
        if (AppHelpers.EqualsIgnoreCaseTrimmed(fileExtension, ".inp"))
        {
            // The same variable is reused, first for the base name and then for the .chi path.
            fileExtension = Path.GetFileNameWithoutExtension(fileName);
            if (fileExtension.EndsWith(",Max]") || fileExtension.EndsWith(",Min]"))
            {
                fileExtension = Path.ChangeExtension(fileName, ".chi");
                if (File.Exists(fileExtension))
                {
                    string[] lines = File.ReadAllLines(fileExtension);
                    if (lines.Length >= 4)
                    {
                        int num = lines.Length;
                        if (num <= 8 && lines[3].StartsWith("SWMM5 Version="))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lays out the splitter, function tabs, track rows, scroll bar and saved-locations combo box
    /// to fit the client area, and stops early when any dimension drops below a small minimum.
    /// </summary>
    private void FormSensitivity_Resize(object sender, EventArgs e)
    {
        if (!isAutoRefreshEnabled)
        {
            return;
        }
        try
        {
            int panelHeight = GigaChart.FunctionsPanelHeight;
            int width = ((Control)this).ClientSize.Width;
            int height = ((Control)this).ClientSize.Height;
            int size;
            if ((size = width - 10) < 10)
            {
                return;
            }
            ((Control)spltMain).Width = size;
            if ((size = height - LayoutHelpers.ControlGap - ((Control)barOptions).Height) < 10)
            {
                return;
            }
            ((Control)spltMain).Height = size;
            if ((size -= panelHeight + LayoutHelpers.ButtonMargin) < 5)
            {
                return;
            }
            // isSaving makes both value handlers return at once while controls are moved, and it
            // is cleared before the pending redraw.
            isSaving = true;
            LayoutPanels();
            ((Control)functionTabs).Width = ((Control)spltMain.Panel2).Width - LayoutHelpers.ButtonMargin;
            ((Control)functionTabs).Height = panelHeight;
            ((Control)functionTabs).Location = new Point(5, ((Control)spltMain.Panel2).Height - ((Control)functionTabs).Height);
            ((Control)sbarH).Width = ((Control)pnlOutside).Width;
            ((Control)sbarH).Height = AppHelpers.ScaleHorizontal(17);
            ((Control)sbarH).Location = new Point(-1, ((Control)pnlOutside).Height - ((Control)sbarH).Height - 1);
            // Rows are placed only after InitializeLayout has built the arrays and at least one
            // run exists.
            if (labelCells != null && trackBars != null && statusLabels != null && navCommands != null && textBoxes != null && navCommands.Length != 0)
            {
                int left = LayoutHelpers.ControlGap;
                int top = LayoutHelpers.ControlGap;
                int trackTop = top;
                // Each column is at least 80 pixels wide and a narrower label is centered in it;
                // with a gap of 5, labels 50 and 120 wide are placed at x = 20 and x = 90, leaving
                // left at 215.
                int minWidth = 80;
                for (int i = 0; i < labelCells.Length; i++)
                {
                    labelCells[i].Location = new Point(left, top);
                    if (labelCells[i].Width < minWidth)
                    {
                        left = left + minWidth + LayoutHelpers.ControlGap;
                        labelCells[i].Location = new Point(labelCells[i].Location.X + (minWidth - labelCells[i].Width) / 2, top);
                    }
                    else
                    {
                        left = left + labelCells[i].Width + LayoutHelpers.ControlGap;
                    }
                    // trackTop ends just below the tallest label, so all track bars start on one
                    // line.
                    if (top + labelCells[i].Height > trackTop)
                    {
                        trackTop = top + labelCells[i].Height;
                    }
                }
                trackTop += LayoutHelpers.ControlGap;
                // When the columns are wider than the outer panel, the scroll bar spans the
                // overflow plus one average column, and a page is one average column; with left =
                // 1200, 10 labels, an outer width of 1000 and a gap of 5, Maximum is 325 and
                // LargeChange is 120.
                if (left > ((Control)pnlOutside).Width)
                {
                    ((Control)sbarH).Visible = true;
                    ((Control)pnlInside).Height = ((Control)pnlOutside).Height - ((Control)sbarH).Height;
                    ((NScrollBar)sbarH).Maximum = left + LayoutHelpers.ControlGap - ((Control)pnlOutside).Width + left / labelCells.Length;
                    ((NScrollBar)sbarH).LargeChange = left / labelCells.Length;
                }
                else
                {
                    ((Control)sbarH).Visible = false;
                    ((Control)pnlInside).Height = ((Control)pnlOutside).Height;
                    ((Control)pnlInside).Location = new Point(0, ((Control)pnlInside).Location.Y);
                }
                ((Control)pnlInside).Width = left;
                int trackHeight;
                // The track takes the height left after the labels, text box, toolbar and margins,
                // but never less than 10 pixels.
                if ((trackHeight = ((Control)pnlInside).Height - trackTop - LayoutHelpers.FormMargin - ((Control)textBoxes[0]).Height - ((Control)navCommands[0].Parent).Height - LayoutHelpers.ControlGap) < 10)
                {
                    trackHeight = 10;
                }
                for (int i = 0; i < trackBars.Length; i++)
                {
                    // Each track is centered under its label, the text box sits below it with the
                    // percent label to its right, and the toolbar starts 8 pixels left of the
                    // track below the text box.
                    int x = labelCells[i].Location.X + (labelCells[i].Width - ((Control)trackBars[i]).Width) / 2;
                    ((Control)trackBars[i]).Location = new Point(x, trackTop);
                    ((Control)trackBars[i]).Height = trackHeight;
                    ((Control)textBoxes[i]).Location = new Point(x, ((Control)trackBars[i]).Location.Y + trackHeight + LayoutHelpers.ControlGap / 2);
                    x = x + ((Control)textBoxes[i]).Width + 2;
                    statusLabels[i].Location = new Point(x, ((Control)textBoxes[i]).Location.Y + (((Control)textBoxes[i]).Height - statusLabels[i].Height) / 2);
                    x = ((Control)trackBars[i]).Location.X - 8;
                    ((Control)navCommands[i].Parent).Location = new Point(x, ((Control)textBoxes[i]).Bounds.Bottom + LayoutHelpers.ControlGap);
                }
            }
            ((Control)barProgress).Width = ((Control)this).ClientSize.Width - ((Control)barProgress).Location.X - 12;
            // The combo box starts after the measured widths of all tab headers, each plus
            // LabelGap, and stretches to the left edge of barCommands.
            int right = ((Control)functionTabs).Width + ((Control)functionTabs).Location.X - ((Control)barCommands).Width + 2 - LayoutHelpers.ControlGap;
            int comboTop = ((Control)functionTabs).Location.Y - LayoutHelpers.ControlGap;
            int comboLeft = LayoutHelpers.ControlGap;
            for (int i = 0; i < functionTabs.TabPages.Count; i++)
            {
                comboLeft += LayoutHelpers.LabelGap + AppHelpers.MeasureTextWidth(((Control)functionTabs.TabPages[i]).Text, ((Control)functionTabs).Font);
            }
            ((Control)cmbSavedLocations).Location = new Point(comboLeft, comboTop);
            ((Control)cmbSavedLocations).Width = right - comboLeft;
            LayoutHelpers.AlignRightOf(barCommands, cmbSavedLocations);
            isSaving = false;
            // Redraws the graph panels after layout, once isSaving has been cleared.
            ApplyPendingValues();
        }
        catch (Exception ex)
        {
            // Layout errors are written to the console rather than shown to the user.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Stores the click's x coordinate in selectedNodeIndex; a right click also selects the node
    /// under the pointer, so anything acting on the selection uses that node.
    /// </summary>
    private void tvwProject_MouseDown(object sender, MouseEventArgs e)
    {
        selectedNodeIndex = e.X;
        if (e.Button == MouseButtons.Right)
        {
            TreeNode nodeAt = tvwProject.GetNodeAt(e.X, e.Y);
            if (nodeAt != null)
            {
                tvwProject.SelectedNode = nodeAt;
            }
        }
    }

}
