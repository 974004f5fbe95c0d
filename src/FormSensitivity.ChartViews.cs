/*
 * Switches the sensitivity window's chart panels between view modes and redraws them, and runs the
 * background sensitivity evaluations that feed those charts. Toolbar handlers check one view-mode
 * command, set the selected panel's mode, and then call RefreshAllViews or RefreshChart.
 * RefreshView then picks a plotting routine from the panel's mode. The shared timeRange field is
 * narrowed by event selection and zooming, and the objective-function, error-function and
 * annotation code all read it. Two BackgroundWorkers run the evaluations off the UI thread and
 * report progress through BeginInvoke-marshalled helpers. When a worker completes, it refreshes
 * the views and restores the controls.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.Presentation;
using Nevron.UI.WinForm.Docking;

using PCSWMM;
using PCSWMM.Utility;

public partial class FormSensitivity : Form
{
    #region Time Series Types

    /// <summary>
    /// Puts the selected panel in ScaleUnit.Value0 mode and redraws every panel. It then reapplies
    /// the event currently selected in the events manager without zooming, so the shared timeRange
    /// and the annotations follow that event.
    /// </summary>
    private void GraphCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // All view-mode commands are unchecked first so that only the command just clicked
            // stays checked.
            ClearViewModeChecks();
            GraphCommand.Checked = true;

            SensitivityChartPanel chartPanel = GetSelectedPanel();
            if (chartPanel != null)
            {
                chartPanel.SetViewMode(ScaleUnit.Value0);
            }

            SetToolbarImages(true);
            RefreshAllViews(false);

            DisaggregationEngine.StormEvent dateTimeRange = eventsManager.GetSelectedDateTimeRange();
            ApplyEventSelection(dateTimeRange, false);
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Puts the selected panel in ScaleUnit.Value2 mode. Unlike the other view-mode handlers, it
    /// redraws only the selected panel, through RefreshChart.
    /// </summary>
    private void ApplyCommand3_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ClearViewModeChecks();
            ApplyCommand3.Checked = true;

            SensitivityChartPanel chartPanel = GetSelectedPanel();
            if (chartPanel != null)
            {
                chartPanel.SetViewMode(ScaleUnit.Value2);

                // Max, Min and Mean are tested in that order, so the first checked one wins. If
                // none is checked, Total is used.
                if (MaxCommand.Checked)
                    chartPanel.SelectedPlotType = PlotType.Max;
                else if (MinCommand.Checked)
                    chartPanel.SelectedPlotType = PlotType.Min;
                else if (MeanCommand.Checked)
                    chartPanel.SelectedPlotType = PlotType.Mean;
                else
                    chartPanel.SelectedPlotType = PlotType.Total;
            }
            SetToolbarImages(false);
            RefreshChart(chartPanel, false);

        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Puts the selected panel in ScaleUnit.Value3 mode. That mode matches none of RefreshView's
    /// plotting branches, so the panel's StatusPanel is pointed at the report path and reloaded
    /// here.
    /// </summary>
    private void PauseCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ClearViewModeChecks();
            PauseCommand.Checked = true;
            SensitivityChartPanel chartPanel = GetSelectedPanel();
            if (chartPanel != null)
            {
                chartPanel.SetViewMode(ScaleUnit.Value3);
                chartPanel.HostPanel.Visible = true;

                chartPanel.StatusPanel.string_11 = GetReportPath();
                chartPanel.StatusPanel.ReloadViews();
            }
            RefreshAllViews(false);
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Puts the selected panel in ScaleUnit.Value1 mode, which RefreshView draws with
    /// PlotEncroachmentGraph.
    /// </summary>
    private void HelpLinkCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ClearViewModeChecks();
            HelpLinkCommand.Checked = true;
            SensitivityChartPanel chartPanel = GetSelectedPanel();
            if (chartPanel != null)
            {
                chartPanel.SetViewMode(ScaleUnit.Value1);
            }
            RefreshAllViews(false);
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Sends the gradient tab's summary text through the selected panel's chart binder. It does
    /// nothing when no panel is selected.
    /// </summary>
    void ApplyGradientSettings()
    {
        SensitivityChartPanel chartPanels = GetSelectedPanel();
        if (chartPanels != null)
        {
            (chartPanels).ChartBinder.CopyReportToClipboard(gradientTab.BuildSummaryText());
        }

    }

    /// <summary>
    /// Redraws only the selected panel, without forcing a chart refresh. It is a no-op when
    /// GetSelectedPanel returns null, because RefreshView returns on null.
    /// </summary>
    internal void RefreshCurrentView()
    {
        RefreshView(GetSelectedPanel(), false);
    }

    /// <summary>
    /// Updates compatible charts (and also the graph the needs updating)
    /// </summary>
    /// <param name="updateTree">If true, reloads the series of the selected node</param>
    internal void RefreshAllViews(bool updateTree)
    {
        // The counter is declared outside the try because the finally block reuses it to walk the
        // tuning commands.
        int pass;
        SensitivityChartPanel summaryPanel = null; //needs to be updated last
        try
        {
            // With no panels there is nothing to draw. The finally block still runs on this
            // return, and since summaryPanel is still null, every tuning command is disabled.
            if (methods_panels == null)
            {
                SetPanelsVisible(false);
                return;
            }

            if (updateTree)
            {
                LoadSelectedSeries(SelectedNode);
            }

            // The active panel is skipped in this loop and redrawn after all the others.
            for (pass = 0; pass < methods_panels.Length; pass++)
            {
                if (methods_panels[pass].GetActive())
                {
                    summaryPanel = methods_panels[pass];
                    continue; //summaryPanel needs to be updated last
                }
                RefreshView(methods_panels[pass], false);
            }

            RefreshView(summaryPanel, false);

        }
        finally
        {
            // A tuning command is enabled only when a non-root node is selected, an active panel
            // exists in mode Value0 or Value2, and the run at the same index has loaded series.
            // tuningCommands and ChartOptions.runs are indexed in parallel.
            bool showOFPlot = false;
            if (SelectedNode != null && SelectedNode.Parent != null && summaryPanel != null)
            {
                if (summaryPanel.GetViewMode() == ScaleUnit.Value2 || summaryPanel.GetViewMode() == ScaleUnit.Value0)
                    showOFPlot = true;
            }
            if (tuningCommands != null)
            {
                for (pass = 0; pass < tuningCommands.Length; pass++)
                {
                    tuningCommands[pass].Enabled = showOFPlot && ChartOptions.runs[pass].HasLoadedSeries();
                }

            }
        }
    }

    /// <summary>
    /// Process the plot that needs to be updated
    /// </summary>
    internal void RefreshView(SensitivityChartPanel chartPanel, bool refresh)
    {
        // Dispatches on the panel's view mode: Value0 goes to PlotSubsetData, Value2 to
        // RefreshChart, Value1 to PlotEncroachmentGraph, and Value4 or Value5 to
        // RenderOrPromptView. Any other mode, such as Value3, falls through to the function-chart
        // branch at the end.
        try
        {
            if (chartPanel == null)
            {
                return;
            }
            // The host panel is made visible before the mode is checked, so even a panel whose
            // mode draws nothing is still shown.
            chartPanel.HostPanel.Visible = true;
            if (chartPanel.GetViewMode() == ScaleUnit.Value0)
            {
                PlotSubsetData(chartPanel, refresh);
            }
            else if (chartPanel.GetViewMode() == ScaleUnit.Value2)
            {
                RefreshChart(chartPanel, refresh);
            }
            else if (chartPanel.GetViewMode() == ScaleUnit.Value1)
            {
                PlotEncroachmentGraph(chartPanel, refresh);
            }
            else if (chartPanel.GetViewMode() == ScaleUnit.Value4 || chartPanel.GetViewMode() == ScaleUnit.Value5
                    )
            {
                RenderOrPromptView(chartPanel, refresh);
            }
            else
            {
                // For the remaining modes, the objective- or error-function chart is redrawn only
                // for the active panel, and only when its tab is the one selected.
                chartPanel.ClearMessage();
                if (chartPanel.GetActive())
                {
                    if (tabControl.SelectedTab == ntpObjFn)
                    {
                        UpdateObjectiveFunctionChart(chartPanel);
                    }
                    else if (tabControl.SelectedTab == ntpErrFn)
                    {
                        UpdateErrorFunctionChart(chartPanel);
                    }
                }

            }

        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private void RenderOrPromptView(SensitivityChartPanel chartPanel, bool refresh)
    {
        // The chart is loaded only when a location is set and a tree node is selected. Otherwise
        // the panel shows localized message 6226 in place of a chart.
        if (!string.IsNullOrEmpty(fittingPanel.Properties.Location) && SelectedNode != null)
        {
            ChartLoader.Load(chartPanel, fittingPanel.Properties, refresh);
        }
        else
        {
            chartPanel.ShowMessage(Localizer2.GetLocalizedString("6226"));
        }
    }

    private void UpdateObjectiveFunctionChart(SensitivityChartPanel chartPanel)
    {
        if (chartPanel == null)
        {
            return;
        }
        // In time-series mode (Value0), the shared timeRange is first clamped to what the chart
        // currently shows. If clamping changed the range, the graph panel is redrawn afterwards so
        // its annotations match the new range.
        Pesgo pesgo = chartPanel.GetActiveChart();
        bool rangeChanged = false;
        if (chartPanel.GetViewMode() == ScaleUnit.Value0)
        {
            GigaChart.ClampDateRange(pesgo, ref timeRange, out rangeChanged);
        }

        // Call the update
        objFn.ShowResults(pesgo, FunctionTypes, timeRange, true, null);


        if (rangeChanged)
        {
            RefreshGraphPanel(chartPanel, false);
        }
    }

    private void UpdateErrorFunctionChart(SensitivityChartPanel chartPanel)
    {
        if (chartPanel == null)
        {
            return;
        }
        Pesgo pesgo = chartPanel.GetActiveChart();
        bool rangeChanged = false;
        if (chartPanel.GetViewMode() == ScaleUnit.Value0)
        {
            GigaChart.ClampDateRange(pesgo, ref timeRange, out rangeChanged);
        }
        // Error functions are drawn only for a node at tree level 3 while FlowSeries is loaded.
        // With no FlowSeries, a load error is shown. With a node at any other level, nothing is
        // drawn.
        if (SelectedNode != null && SelectedNode.Level == 3 && FlowSeries != null)
        {
            errFn.ShowErrorFunctions(pesgo, FunctionTypes, timeRange, SelectedNode, true, null);
        }
        else if (FlowSeries == null)
        {
            errFn.ShowLoadError();
        }
        if (rangeChanged)
        {
            RefreshGraphPanel(chartPanel, false);
        }
    }

    private void RenderFunctionChart(out FunctionType functionType, int nSeries, bool option1, bool option2, bool option3)
    {
        // functionType stays null when no panel is selected, so callers must handle a null result.
        // The copied flag returned by the library call is not used.
        functionType = null;
        SensitivityChartPanel chartPanel = GetSelectedPanel();
        if (chartPanel == null)
        {
            return;
        }
        bool copied;
        GigaChart.CopyFunctionWithLocations(chartPanel.GetActiveChart(), out functionType, nSeries, FunctionTypes, timeRange, false, option1, option2, option3, out copied);
    }

    /// <summary>
    /// Delegates directly to the main form's graph, so the result does not depend on which panel is
    /// selected.
    /// </summary>
    public string ExportGraphAsText(FileType fileType)
    {
        return (MainForm.Graph.ExportFileToText(fileType));
    }


    private void tabControl_SelectedTabChanged(object sender, EventArgs e)
    {
        // Tab changes that happen during a save, or before MainForm is set, are ignored.
        if (!isSaving)
        {
            if (MainForm != null)
            {
                try
                {
                    SensitivityChartPanel chartPanel = GetSelectedPanel();
                    if (tabControl.SelectedTab == ntpObjFn) 
                    { 
                        UpdateObjectiveFunctionChart(chartPanel); 
                    }
                    else if (tabControl.SelectedTab == ntpErrFn) 
                    {
                        UpdateErrorFunctionChart(chartPanel); 
                    }
                    else if (tabControl.SelectedTab == mainTabPage) 
                    {
                        gradientTab.RefreshEventList(); 
                    }
                    else if (tabControl.SelectedTab == ntpEvents)
                    {
                        // The label is read before UpdateEventsTab rebuilds the rows, and is used
                        // afterwards to reselect the row for the event the time-series view is
                        // showing. It is read only when the selected panel is in Value0 mode and a
                        // range is set.
                        string sBadDataLabel = null;
                        if (chartPanel != null && chartPanel.GetViewMode() == ScaleUnit.Value0 && timeRange != null)
                        {
                            sBadDataLabel = timeRange.Label;
                        }
                        //Update Events Tab
                        eventsManager.UpdateEventsTab();
                        if (!string.IsNullOrEmpty(sBadDataLabel))
                        {
                            eventsManager.SelectEventRow(null, sBadDataLabel, false);
                        }
                    }
                }
                catch (Exception exc)
                {
                    AppHelpers.ShowErrorDialog(exc, null);
                }
            }
        }
    }

    /// <summary>
    /// Adds horizontal limit lines to the primary chart in time-series mode, using the graph style
    /// of the first function type. Each line takes the next slot from AnnotationIndex, so it is
    /// numbered after any annotations already drawn in the same pass.
    /// </summary>
    private void AddLimitAnnotations(SensitivityChartPanel chartPanel)
    {
        if (chartPanel != null && chartPanel.GetViewMode() == ScaleUnit.Value0)
        {
            Pesgo penspo = chartPanel.PrimaryChart;
            int iAxis = 0;
            if (FunctionTypes != null && FunctionTypes.Count != 0)
            {
                FunctionGraph functionGraph = fittingPanel.GetGraphStyle(FunctionTypes[0].Type, FunctionTypes[0].DataUnits);
                float upperLimit = functionGraph.RangeMin;
                float lowerLimit = functionGraph.RangeMax;
                // A limit value of zero is treated as unset. If both values are zero, no line is
                // added.
                if (upperLimit != 0f || lowerLimit != 0f)
                {
                    penspo.PeGrid.WorkingAxis = iAxis;
                    // A line is added only when its value lies strictly inside the chart's manual
                    // Y range. For example, with ManualMinY 0 and ManualMaxY 10, a value of 12 is
                    // skipped and a value of 5 is drawn.
                    if (upperLimit != 0f && penspo.PeGrid.Configure.ManualMaxY > upperLimit && penspo.PeGrid.Configure.ManualMinY < upperLimit)
                    {
                        AnnotationIndex++;
                        penspo.PeAnnotation.Line.YAxis[AnnotationIndex] = upperLimit;
                        penspo.PeAnnotation.Line.YAxisType[AnnotationIndex] = LineAnnotationType.Thin;
                        penspo.PeAnnotation.Line.YAxisColor[AnnotationIndex] = Color.Red;
                        penspo.PeAnnotation.Line.YAxisText[AnnotationIndex] = "|rExceedance";
                        penspo.PeAnnotation.Line.YAxisAxis[AnnotationIndex] = iAxis;
                    }
                    if (lowerLimit != 0f && penspo.PeGrid.Configure.ManualMaxY > lowerLimit && penspo.PeGrid.Configure.ManualMinY < lowerLimit)
                    {
                        AnnotationIndex++;
                        penspo.PeAnnotation.Line.YAxis[AnnotationIndex] = lowerLimit;
                        penspo.PeAnnotation.Line.YAxisType[AnnotationIndex] = LineAnnotationType.Thin;
                        penspo.PeAnnotation.Line.YAxisColor[AnnotationIndex] = Color.Blue;
                        penspo.PeAnnotation.Line.YAxisText[AnnotationIndex] = "|rDeficit";
                        penspo.PeAnnotation.Line.YAxisAxis[AnnotationIndex] = iAxis;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any objective-function track bar is non-zero. When all are zero, or
    /// the array is null, it shows message 6294 and returns false.
    /// </summary>
    private bool ValidateTrackBarsNonZero()
    {
        bool hasValue = false;
        if (objFnTrackBars != null)
        {
            for (int i = 0; i < objFnTrackBars.Length; i++)
            {
                if (objFnTrackBars[i].TrackBarElement.Value != 0)
                {
                    hasValue = true;
                    break;
                }
            }
        }
        if (!hasValue)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6294"), MessageBoxIcon.Hand);
        }
        return hasValue;
    }

    /// <summary>
    /// After the user confirms and the sensitivities are applied to the current project, a page
    /// table is written to the log for each object group that has a non-zero track bar.
    /// </summary>
    private void ExportSelectedReports()
    {
        try
        {
            int nSeries;
            int pass;
            string text = string.Format(Localizer2.GetLocalizedString("6295"), Path.GetFileName(MainForm.gclass1_0.InputFilePath));
            if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            {
                return;
            }
            if (!ApplySensitivities(MainForm.imethod_0()))
            {
                return;
            }

            // Group tags 3 to 12 map onto indexes 0 to 9. For example, a run whose level-1 node
            // has a parent tagged 5 sets selectedTypes[2], and the second loop turns that back
            // into nSeries 5.
            bool[] selectedTypes = new bool[AppConstants.ObjectTypeNames.Length];
            pass = 0;
            for (; pass < objFnTrackBars.Length; pass++)
            {
                if (objFnTrackBars[pass].TrackBarElement.Value != 0)
                {
                    TreeNode treeNode = ChartOptions.runs[pass].Node;
                    // Only runs whose node sits at tree level 1 are counted. Runs at other levels
                    // are ignored even if their track bar is non-zero.
                    if (treeNode.Level == 1)
                    {
                        nSeries = (int)treeNode.Parent.Tag;
                        if (nSeries >= 3 && nSeries <= 12)
                        {
                            int index = nSeries - 3;
                            selectedTypes[index] = true;
                        }
                    }
                }
            }

            for (pass = 0; pass < selectedTypes.Length; pass++)
            {
                // A fresh builder is created on every pass. Unselected groups therefore produce
                // empty text and log nothing.
                StringBuilder stringBuilder = new StringBuilder();
                if (selectedTypes[pass])
                {
                    nSeries = pass + 3;
                    MainForm.ModelBridge.WritePageTable(nSeries, stringBuilder);
                }
                text = stringBuilder.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    MainForm.WriteLogMessage(text, AppConstants.ApplicationTitle);
                }
            }
            MainForm.RefreshStableView();
            MainForm.method_487(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Draws a table of error statistics onto a chart. In Value2 mode it uses the secondary chart
    /// with summary rows; in Value0 mode it uses the primary chart with rows for the current
    /// timeRange. In any other mode it returns without drawing.
    /// </summary>
    private void PlotErrorSeries(SensitivityChartPanel chartPanel, bool refresh)
    {
        bool foundHeader = false;
        if (chartPanel == null)
        {
            return;
        }
        bool useSummary = chartPanel.GetViewMode() == ScaleUnit.Value2;
        Pesgo pesgo;
        if (chartPanel.GetViewMode() == ScaleUnit.Value2)
        {
            pesgo = chartPanel.SecondaryChart;
        }
        else
        {
            if (chartPanel.GetViewMode() != ScaleUnit.Value0)
            {
                return;
            }
            pesgo = chartPanel.PrimaryChart;
        }
        if (RedrawOnChange && FlowSeries != null && pesgo != null)
        {
            if (!pesgo.Visible)
            {
                return;
            }
            // Charts smaller than 400 by 200 pixels get no table.
            if (pesgo.Width >= 400 && pesgo.Height >= 200)
            {
                ChartLabels[] array;
                if (useSummary)
                {
                    array = errFn.BuildSensitivityRows(true);
                }
                else
                {
                    array = errFn.GetErrFnItems(pesgo, FunctionTypes, timeRange, SelectedNode, true, true);
                }
                if (array != null && array.Length != 0)
                {
                    int pass;
                    for (pass = 0; pass < array.Length; pass++)
                    {
                        // The search only records whether a row labelled with GetHeaderText
                        // exists. The Edit command uses that result below.
                        if (array[pass].label == GetHeaderText())
                        {
                            break;
                        }
                    }
                    if (pass < array.Length)
                    {
                        foundHeader = true;
                    }
                    List<ChartLabels> list = new List<ChartLabels>();
                    // Rows are collected in a fixed order: Add, then Remove, then Edit. If Add or
                    // Remove is checked but its labelled row is missing, the whole table is
                    // skipped rather than drawn partially.
                    if (AddCommand.Checked)
                    {
                        for (pass = 0; pass < array.Length; pass++)
                        {
                            if (array[pass].label == GetSrtcPath())
                            {
                                break;
                            }
                        }
                        if (pass < array.Length)
                        {
                            list.Add(array[pass]);
                        }
                        if (pass >= array.Length)
                        {
                            return;
                        }
                    }
                    if (RemoveCommand.Checked)
                    {
                        for (pass = 0; pass < array.Length; pass++)
                        {
                            if (array[pass].label == GetExtension())
                            {
                                break;
                            }
                        }
                        if (pass < array.Length)
                        {
                            list.Add(array[pass]);
                        }
                        if (pass >= array.Length)
                        {
                            return;
                        }
                    }
                    if (foundHeader && EditCommand.Checked)
                    {
                        for (pass = 0; pass < array.Length; pass++)
                        {
                            if (array[pass].label == GetHeaderText())
                            {
                                break;
                            }
                        }
                        if (pass < array.Length)
                        {
                            list.Add(array[pass]);
                        }
                        if (pass >= array.Length)
                        {
                            return;
                        }
                    }
                    // Slot 0 holds the column headers from BuildReportHeaders. Each later slot
                    // holds one selected row: its label followed by its values as text.
                    List<string>[] array2 = new List<string>[list.Count + 1];
                    array2[0] = BuildReportHeaders();
                    pass = 0;
                    for (; pass < list.Count; pass++)
                    {
                        array2[pass + 1] = new List<string>();
                        array2[pass + 1].Add(list[pass].label);
                        for (int i = 0; i < list[pass].values.Length; i++)
                        {
                            string text = list[pass].values[i].ToString();
                            // Text "-999999" is shown as N/A. This check runs before the
                            // first-column rule, so a first value with that text also becomes N/A
                            // instead of going through GetErrorLabel.
                            if (text == "-999999")
                            {
                                text = "N/A";
                            }
                            else if (i == 0)
                            {
                                text = ErrFunction.GetErrorLabel(list[pass].values[i]);

                            }
                            array2[pass + 1].Add(text);
                        }
                    }
                    double start = 0.0;
                    double extent = 0.0f;
                    double position = start;
                    // AnnotationIndex is passed by ref, so the table's annotations continue the
                    // numbering that RedrawAnnotations and AddLimitAnnotations left behind.
                    GraphLabelPlacer.Place(pesgo, array2, refresh, chartPanel.GetViewMode() == ScaleUnit.Value0, ref AnnotationIndex, 0, ref position, ref extent, scaleFactor);
                    return;
                }
                return;
            }
            return;
        }
        return;
    }

    /// <summary>
    /// Returns eleven header cells that form row 0 of the table built in PlotErrorSeries. The first
    /// is localized string 182 followed by the colon separator.
    /// </summary>
    internal static List<string> BuildReportHeaders()
    {
        return new List<string>
        {
            Localizer2.GetLocalizedString("182") + AppConstants.ColonSeparator(),
            GetFooterText(),
            GetTitleText(),
            "NSE; " + GetTempPath(),
            "r",
            GetMetricLabel(),
            GetImperialLabel(),
            GetRealizationLabel(),
            GetNoteText(),
            GetUnitsLabel(),
            GetUnitsSuffix()
        };
    }

    private void RefreshGraphPanel(SensitivityChartPanel chartPanel, bool refresh)
    {
        try
        {
            if (chartPanel == null)
            {
                return;
            }
            // In time-series mode, annotations are rebuilt and then the limit lines are appended.
            // In Value2 mode, AnnotationIndex is restarted from the panel's own index before the
            // table is placed.
            if (chartPanel.GetViewMode() == ScaleUnit.Value0)
            {
                RedrawAnnotations(chartPanel);
                AddLimitAnnotations(chartPanel);
            }
            else if (chartPanel.GetViewMode() == ScaleUnit.Value2)
            {
                AnnotationIndex = chartPanel.GetIndex();
            }
            
            if (!SkipSeriesRedraw && RedrawOnChange && FlowSeries != null)
            {
                PlotErrorSeries(chartPanel, refresh);
            }
            // Exceptions from any step are only written to the console, so a failed redraw leaves
            // the chart as it was without notifying the user.
            chartPanel.PrimaryChart.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Saves the current model, with the sensitivities applied, as a new scenario. The duplicate is
    /// swapped into the main form while CreateNewScenario runs, and the finally block always puts
    /// the original project back, including on early returns.
    /// </summary>
    private void SaveProjectAsCopy()
    {
        int num;
        string newPath;
        TProject tproject;
        // The model is duplicated before the file-type check, so the copy is simply discarded when
        // that check fails.
        tproject = (TProject)MainForm.imethod_0().DuplicateModel();
        if (currentFileType == null)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8947"), MessageBoxIcon.Hand);
            return;
        }
        if (!ApplySensitivities(tproject))
        {
            return;
        }
        TProject activeProject = MainForm.imethod_0();
        MainForm.SetProject(tproject);
        try
        {
            string text = currentFileType.FilePath;
            string path = System.IO.Path.ChangeExtension(text, ".rpt");
            bool copyResults = false;
            // Results are copied only when both the input file and its .rpt sibling exist and the
            // form is not flagged as initialized.
            if (File.Exists(text) && File.Exists(path) && !isInitialized)
            {
                copyResults = true;
            }
            MainForm.gclass1_0.CreateNewScenario(out newPath, true, copyResults);
            if (string.IsNullOrEmpty(newPath))
            {
                return;
            }
            if (copyResults)
            {
                ProjectFile newProject = new ProjectFile(newPath, false);
                ProjectFile sourceProject = new ProjectFile(text, false);
                // All the copies share one try block, so a failure on one file skips the files
                // after it. Each copy overwrites any file already at the destination.
                try
                {
                    if (System.IO.File.Exists(sourceProject.OutputFilePath))
                    {
                        System.IO.File.Copy(sourceProject.OutputFilePath, newProject.OutputFilePath, true);
                    }
                    if (System.IO.File.Exists(sourceProject.ReportFilePath))
                    {
                        System.IO.File.Copy(sourceProject.ReportFilePath, newProject.ReportFilePath, true);
                    }
                    if (System.IO.File.Exists(sourceProject.IniFilePath2))
                    {
                        System.IO.File.Copy(sourceProject.IniFilePath2, newProject.IniFilePath2, true);
                    }
                    if (System.IO.File.Exists(sourceProject.ExtraLayerPath))
                    {
                        System.IO.File.Copy(sourceProject.ExtraLayerPath, newProject.ExtraLayerPath, true);
                    }
                    if (System.IO.File.Exists(sourceProject.ArmFilePath))
                    {
                        System.IO.File.Copy(sourceProject.ArmFilePath, newProject.ArmFilePath, true);
                    }
                    if (System.IO.File.Exists(sourceProject.ArmReportPath))
                    {
                        System.IO.File.Copy(sourceProject.ArmReportPath, newProject.ArmReportPath, true);
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }
            }
            // Scenario paths are compared case-insensitively after trimming. The new path is added
            // only when no existing scenario matches it.
            for (num = 0; num < MainForm.gclass1_0.Scenarios.Count; num++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(newPath, MainForm.gclass1_0.Scenarios[num].InputPath))
                {
                    break;
                }
            }
            if (num >= MainForm.gclass1_0.Scenarios.Count)
            {
                ProjectScenario scenario = new ProjectScenario(newPath, true);
                MainForm.gclass1_0.Scenarios.Add(scenario);
                MainForm.ResetStatusDetails();
                if (System.IO.File.Exists(scenario.gclass1_0.OutputFilePath))
                {
                    // The flag is true when the new scenario's input differs from the main
                    // project's input, and it is passed on to method_12 with the output path.
                    bool flag = !AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, MainForm.gclass1_0.InputFilePath);
                    FileType loadedFile;
                    MainForm.GetContext().method_12(scenario.gclass1_0.OutputFilePath, false, flag, out loadedFile);
                }
            }
            MainForm.gclass1_0.RefreshLinkedScenarios();
        }
        finally
        {
            MainForm.SetProject(activeProject);
        }
    }

    /// <summary>
    /// STARTS THE WORK
    /// </summary>
    private void StartBackgroundCalculation()
    {
        // Does nothing without a selected node. Otherwise the tree, the outer panel, the
        // saved-locations list and AddCommand2 are disabled, and the wait cursor is shown until
        // calibrationWorker_RunWorkerCompleted re-enables them.
        if (SelectedNode == null)
        {
            return;
        }

        // Handle appearance of UI
        tvwProject.Enabled = false;
        pnlOutside.Enabled = false;
        cmbSavedLocations.Enabled = false;
        AddCommand2.Enabled = false;
        AppHelpers.ShowWaitCursor();

        // start work
        calibrationWorker.RunWorkerAsync();
    }

    private void calibrationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Passing true reloads the selected node's series before the panels are redrawn.
        RefreshAllViews(true);
        //update the summary
        List<ListItem> tags = new List<ListItem>();
        // The events manager receives one entry naming the location, type and units when a
        // location is set, and an empty list otherwise.
        if (!string.IsNullOrEmpty(fittingPanel.Properties.Location))
        {
            var tag = new ListItem(PrimarySeries);
            tag.SetText(string.Format("{0} {1}", fittingPanel.Properties.Location, GigaChart.FormatLabel(fittingPanel.Properties.TypeName, fittingPanel.Properties.Units)));
            tags.Add(tag);
        }
        eventsManager.LoadSeriesList(tags);

        // restore UI
        tvwProject.Enabled = true;
        pnlOutside.Enabled = true;
        cmbSavedLocations.Enabled = true;
        AddCommand2.Enabled = true;
        AppHelpers.ResetCursor();

        tvwProject.Focus();
    }

    /// <summary>
    /// Runs on a worker thread. It touches the UI only through SetProgressValue and StartProgress,
    /// which marshal their calls with BeginInvoke.
    /// </summary>
    private void calibrationWorker_DoWork(object sender, DoWorkEventArgs e) // Do Work
    {
        if (SelectedNode == null)
        {
            return;
        }

        try
        {
            bool hasDataFile = currentFileType != null;
            // The bar's maximum counts one step for the project series, two per track bar, and one
            // more when a data file is loaded. For example, 3 track bars plus a data file give 1 +
            // 6 + 1 = 8.
            int progress = 1 + (objFnTrackBars.Length * 2); // start include getting time series
            if (hasDataFile) { ++progress; }
            StartProgress(progress);
            // Each callback increments the counter before reporting it, so the first step reports
            // 1. The final step equals the maximum and is dropped by UpdateProgressValue's strict
            // bounds.
            progress = 0;

            ReadNodeKeys(SelectedNode);
            var timeSeriesType = LoadProjectSeries(() => SetProgressValue(++progress));

            if (objFnTrackBars != null)
            {
                for (int pass = 0; pass < objFnTrackBars.Length; pass++)
                {
                    //disregard returns
                    ChartOptions.runs[pass].Evaluate(((float)objFnTrackBars[pass].TrackBarElement.Value) / 100, fittingPanel.Properties, () => SetProgressValue(++progress), timeSeriesType, out bool bool1, out bool bool2);
                }
            }
            LoadFileSeries(() => SetProgressValue(++progress));
        }
        catch (Exception exc)
        {
            // Exceptions are swallowed here, so the completed handler still runs and restores the
            // UI.
            Console.Write(exc.ToString());
        }
    }

    private void objFnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            object objResult = e.Result;
            int nIndex;
            // Result holds the run index only when DoWork finished without an exception. Otherwise
            // it stays null and nothing is redrawn.
            if (objResult is int)
            {
                nIndex = (int)objResult;
                // The same run is evaluated again on the UI thread, this time against
                // PrimarySeries instead of the project series used in DoWork. The file series is
                // then copied and all views are redrawn.
                ChartOptions.runs[nIndex].Evaluate(((float)objFnTrackBars[nIndex].TrackBarElement.Value) / 100, fittingPanel.Properties
                    , () => { }
                    , PrimarySeries, out bool bool1, out bool bool2);

                CopySeriesToFile();
                RefreshAllViews(false);
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.Message);
        }
    }

    /// <summary>
    /// Evaluates the single run whose index is passed as the argument, then echoes that index as
    /// the result for objFnWorker_RunWorkerCompleted.
    /// </summary>
    private void objFnWorker_DoWork(object sender, DoWorkEventArgs e) // Do Work
    {
        try
        {
            TimeSeriesType timeSeriesType0 = LoadProjectSeries(() => { });

            if (objFnTrackBars != null)
            {
                int pass;
                object argument = e.Argument;
                if (argument is int)
                {
                    pass = (int)argument;

                    //disregard returns
                    ChartOptions.runs[pass].Evaluate(((float)objFnTrackBars[pass].TrackBarElement.Value) / 100, fittingPanel.Properties, () => { }, timeSeriesType0, out bool bool1, out bool bool2);
                }
            }
            e.Result = e.Argument;
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }


    /// <summary>
    /// Shows the bar and resets it to zero. A non-positive maximum leaves the previous maximum in
    /// place. Any exception is ignored.
    /// </summary>
    private void ShowProgressBar(int newMax)
    {
        try
        {
            barProgress.Visible = true;
            barProgress.Properties.Value = 0;
            if (newMax > 0)
            {
                barProgress.Properties.Maximum = newMax;
            }
        }
        catch
        {
        }
    }
    public void StartProgress(int maximum)
    {
        // From a worker thread, the call is posted to the UI thread with BeginInvoke and the
        // method returns without waiting. Posted updates still run in the order they were posted.
        if (this.InvokeRequired)
        {
            StepHandler d = new StepHandler(ShowProgressBar);
            this.BeginInvoke(d, new object[] { maximum });
            return;
        }
        ShowProgressBar(maximum);
    }
    public void SetProgressValue(int newValue)
    {
        if (this.InvokeRequired)
        {
            CountHandler d = new CountHandler(UpdateProgressValue);
            this.BeginInvoke(d, new object[] { newValue });
            return;
        }
        UpdateProgressValue(newValue);
    }
    private void UpdateProgressValue(int newValue)
    {
        try
        {
            // Only values strictly between the minimum and the maximum are applied. With a maximum
            // of 8, for example, values 1 to 7 are shown, while 0 and 8 are ignored.
            if (newValue > barProgress.Properties.Minimum && newValue < barProgress.Properties.Maximum)
            {
                barProgress.Properties.Value = newValue;
                barProgress.Refresh();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    public void CompleteProgress()
    {
        if (this.InvokeRequired)
        {
            CompletedHandler d = new CompletedHandler(HideProgressBar);
            this.BeginInvoke(d, new object[0]);
            return;
        }
        HideProgressBar();
    }
    private void HideProgressBar()
    {
        try
        {
            // The bar is filled to its maximum and repainted before it is hidden, then reset to
            // zero for the next run.
            barProgress.Properties.Value = barProgress.Properties.Maximum;
            barProgress.Refresh();
            barProgress.Visible = false;
            barProgress.Properties.Value = 0;
        }
        catch
        {
        }
    }


    /// <summary>
    /// Toggles backupObservedFlag and mirrors it on the command. Toolbar images are reset only when
    /// the selected panel is not in Value2 mode.
    /// </summary>
    private void RetryCommand_Click(object sender, CommandEventArgs e)
    {
        backupObservedFlag = !backupObservedFlag;
        RetryCommand.Checked = backupObservedFlag;
        SensitivityChartPanel chartPanel = GetSelectedPanel();
        if (chartPanel != null && chartPanel.GetViewMode() != ScaleUnit.Value2)
        {
            SetToolbarImages(true);
        }
        RefreshAllViews(false);
    }

    private void ReportCommand_Click(object sender, CommandEventArgs e)
    {
        ToggleGraphFlag();
    }

    internal void ToggleGraphFlag()
    {
        // The toolbar command and the events manager's ShowChartCommand are both kept in step with
        // Graph.HasEvents.
        MainForm.Graph.HasEvents = !MainForm.Graph.HasEvents;
        ReportCommand.Checked = MainForm.Graph.HasEvents;
        eventsManager.ShowChartCommand.Checked = MainForm.Graph.HasEvents;
        RefreshAllViews(false);
    }

    private void BackStepCommand_Click(object sender, CommandEventArgs e)
    {
        ToggleErrorFlag();
    }

    /// <summary>
    /// Toggles the plot for the gap statistics
    /// </summary>
    internal void ToggleErrorFlag()
    {
        // RedrawOnChange gates PlotErrorSeries. The two command check states mirror it so both
        // toolbars agree.
        RedrawOnChange = !RedrawOnChange;
        BackStepCommand.Checked = RedrawOnChange;
        errFn.refreshCommand.Checked = RedrawOnChange;
        RefreshAllViews(false);
    }

    private void FilterTreeCommand_Click(object sender, CommandEventArgs e)
    {
        // Checking the filter is blocked while ChartOptions has unsaved changes. Unchecking it is
        // always allowed, and a call with a null sender bypasses the check.
        if (ChartOptions.isDirty && sender != null && !FilterTreeCommand.Checked) //block except when de-selecting
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6298"), Localizer2.GetLocalizedString("6231"), MessageBoxIcon.Hand);
            return;
        }

        FilterTreeCommand.Checked = !FilterTreeCommand.Checked;

        ResetProjectTree();
        RefreshAllViews(true);
    }

    internal void ApplyEventSelection(DisaggregationEngine.StormEvent selectedDatetimeRange, bool zoom)
    {
        TimeRange newDatetimeRange;

        // A null selection becomes a null range, which ZoomToDateRange ignores, so the current
        // timeRange is kept.
        if (selectedDatetimeRange == null)
        {
            newDatetimeRange = null;
        }
        else
        {
            newDatetimeRange = new TimeRange();
            newDatetimeRange.StartTime = selectedDatetimeRange.StartTime;
            // The end time is the start plus the event's duration. For example, a 2-hour event
            // starting at 10:00 gives 10:00 to 12:00.
            newDatetimeRange.EndTime = newDatetimeRange.StartTime + selectedDatetimeRange.Duration;
            newDatetimeRange.Label = selectedDatetimeRange.Label;
        }

        if (methods_panels != null && methods_panels.Length != 0)
        {
            object[] eventTimes = eventsManager.GetSelectedRowValues();
            for (int i = 0; i < methods_panels.Length; i++)
            {
                if (methods_panels[i].GetViewMode() == ScaleUnit.Value0)
                {
                    // Only the active time series panel is zoomed, since all of them share
                    // timeRange.
                    if (methods_panels[i].GetActive())
                    {
                        ZoomToDateRange(methods_panels[i], newDatetimeRange, zoom);
                    }
                }
                else if (methods_panels[i].GetViewMode() == ScaleUnit.Value2)
                {
                    // Panels in Value2 mode are not zoomed. Instead they get an x-axis marker
                    // taken from the selected event row's values.
                    AnnotateXAxisMarker(methods_panels[i], eventTimes);
                }
            }
        }
    }

    private void ZoomToDateRange(SensitivityChartPanel chartPanel, TimeRange range, bool zoom)
    {
        // The shared timeRange is replaced only in time-series mode with a non-null range.
        if (chartPanel != null && chartPanel.GetViewMode() == ScaleUnit.Value0 && range != null)
        {
            timeRange = range;
            if (zoom)
            {
                //zoom
                double start = range.StartTime.ToOADate();
                double end = range.EndTime.ToOADate();
                // The zoom window is widened by a tenth of the range on each side. For example,
                // OADates 100 to 110 give a margin of 1 and a window from 99 to 111.
                double margin = (end - start) / 10;
                start -= margin;
                end += margin;
                chartPanel.PrimaryChart.PeGrid.Zoom.MinX = start;
                chartPanel.PrimaryChart.PeGrid.Zoom.MaxX = end;
                chartPanel.PrimaryChart.PeGrid.Zoom.Mode = true;

                chartPanel.PrimaryChart.Refresh();
                bool gotTimeRange;
                // After the zoom is applied, timeRange is clamped back to what the chart actually
                // shows. The same is done when zoom is already on without a new zoom request.
                GigaChart.ClampDateRange(chartPanel.PrimaryChart, ref timeRange, out gotTimeRange);
            }
            else if (chartPanel.PrimaryChart.PeGrid.Zoom.Mode)
            {
                bool bool2;
                GigaChart.ClampDateRange(chartPanel.PrimaryChart, ref timeRange, out bool2);
            }
            RefreshGraphPanel(chartPanel, false);
        }
    }

    /// <summary>
    /// Draws one red vertical marker in slot 0 of the secondary chart in Value2 mode. Existing line
    /// annotations are cleared first, and the finally block repaints the chart on every path,
    /// including early returns and exceptions.
    /// </summary>
    private void AnnotateXAxisMarker(SensitivityChartPanel chartPanel, object[] eventValues)
    {
        Pesgo pesgo = null;
        try
        {
            if (chartPanel != null)
            {
                if (chartPanel.GetViewMode() != ScaleUnit.Value2)
                {
                    return;
                }
                pesgo = chartPanel.SecondaryChart;
                GigaChart.ClearLineAnnotations(pesgo);
                pesgo.PeAnnotation.Line.XAxisShow = true;
                if (SelectedColumnKinds != null && SelectedColumnKinds.Count != 0 && eventValues != null)
                {
                    // The column is found from a base of 4 plus an offset that depends on the plot
                    // type: Max adds 0, Min adds one count of the column kinds, Mean adds two and
                    // Total adds three. The flow column's position is added last. For example, 3
                    // kinds with Mean and flow at position 1 give 4 + 6 + 1 = 11.
                    int num = 4;
                    if (chartPanel.SelectedPlotType == PlotType.Min)
                    {
                        num += SelectedColumnKinds.Count;
                    }
                    else if (chartPanel.SelectedPlotType == PlotType.Mean)
                    {
                        num += SelectedColumnKinds.Count * 2;
                    }
                    else if (chartPanel.SelectedPlotType == PlotType.Total)
                    {
                        num += SelectedColumnKinds.Count * 3;
                    }

                    int nFlowIndex = -1; //flow
                    int num2;
                    // The flow column is the first entry whose kind equals 1. With no such entry,
                    // or no FlowSeries, no marker is drawn.
                    for (num2 = 0; num2 < SelectedColumnKinds.Count; num2++)
                    {
                        if (SelectedColumnKinds[num2] == 1)
                        {
                            break;
                        }
                    }
                    if (num2 < SelectedColumnKinds.Count)
                    {
                        nFlowIndex = num2;
                    }

                    if (nFlowIndex >= 0 && FlowSeries != null)
                    {
                        num += nFlowIndex;
                        // The marker is placed only when the computed index falls inside the row
                        // and the value there is a non-empty string.
                        if (num < eventValues.Length && eventValues[num] != null && eventValues[num].ToString().Length > 0)
                        {
                            float markerValue = Convert.ToSingle(eventValues[num]);
                            pesgo.PeAnnotation.Line.XAxis[0] = markerValue;
                            pesgo.PeAnnotation.Line.XAxisColor[0] = Color.Red;
                            pesgo.PeAnnotation.Line.XAxisText[0] = string.Empty;
                            pesgo.PeAnnotation.Line.XAxisInFront[0] = AnnotationInFront.InFront;
                            pesgo.PeAnnotation.Line.XAxisType[0] = LineAnnotationType.Thin;
                        }
                        return;
                    }
                    return;

                }
                return;
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
            return;
        }
        finally
        {
            if (pesgo != null)
            {
                pesgo.Refresh();
            }
        }
    }

    internal TimeRange TryGetRunRange(out bool isTimeSeries)
    {
        // The range is returned only in time-series view, and it may still be null. In any other
        // view, message 5334 is shown and null is returned.
        if (GraphCommand.Checked) //time series plot
        {
            isTimeSeries = true;
            return timeRange;
        }
        isTimeSeries = false;
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5334"), MessageBoxIcon.Hand);
        return null;
    }


    internal void ResetGraphState()
    {
        // The data file is reopened and the groups rebuilt before the views are redrawn. The
        // events tab is updated last, from the rebuilt state.
        MainForm.Graph.OpenDataFile();
        eventsManager.RebuildGroupList();
        RefreshAllViews(false);
        eventsManager.UpdateEventsTab();
    }
    #endregion
}
