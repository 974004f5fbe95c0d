/*
 * Keeps the chart's file tree, zoom window and titles in step with data files that change on disk
 * or are pushed from time-series links, and adds related tools for scenario properties, event
 * display, annual peaks, event durations and image export. A timer tick runs CheckFilesForChanges,
 * which compares each loaded file's last write time with its stored check date and reloads the
 * file or re-summarizes it. After any reload, RefreshView runs, then ZoomToLatestTime. Public
 * entry points that may be called off the UI thread marshal through BeginInvoke to private Core
 * methods. The refresh timer is stopped around each check and restarted afterwards so that ticks
 * don't overlap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials;
using System.Drawing;
using Nevron.GraphicsCore;
using System.IO;
using System.Text;
using PCSWMM;
using PCSWMM.Timeseries;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Clears the tree selection of project files that belong to a scenario other than the active
    /// one. A file matches when its path equals, ignoring case and outer whitespace, the scenario's
    /// input, output or report path. A scenario file whose format is FileFormat.const_0 also
    /// matches. The active scenario and null entries are skipped. Nothing happens when there is no
    /// project or scenario list.
    /// </summary>
    internal void MarkScenarioFilesChanged()
    {
        if (this.mainForm.CurrentProject != null && this.mainForm.CurrentProject.Scenarios != null)
        {
            for (int i = 0; i < this.mainForm.CurrentProject.Scenarios.Count; i++)
            {
                var scenario = this.mainForm.CurrentProject.Scenarios[i];
                if (scenario == null || AppHelpers.EqualsIgnoreCaseTrimmed(scenario.GetName(), this.mainForm.CurrentProject.ActiveScenarioName))
                {
                    continue;
                }
                for (int j = 0; j < this.GetProjectModel().Files.Count; j++)
                {
                    FileType fileType = this.GetProjectModel().Files[j];
                    string filePath = this.GetProjectModel().Files[j].FilePath;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(scenario.projectFile.InputFilePath, filePath)
                        || AppHelpers.EqualsIgnoreCaseTrimmed(scenario.projectFile.OutputFilePath, filePath)
                        || AppHelpers.EqualsIgnoreCaseTrimmed(scenario.projectFile.ReportFilePath, filePath))
                    {
                        fileType?.ClearSelection();
                    }
                    else if (fileType.IsScenario && fileType.Format == FileFormat.const_0)
                    {
                        fileType.ClearSelection();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prepares all the node items for the time series and 2D cells.
    /// </summary>
    internal void RebuildSeriesTree()
    {
        // The context is passed by ref to every ProcessSelectedNodes call, so FirstSelected
        // carries over from one root to the next and keeps the first selected node found in any of
        // them.
        TreeRefreshContext context = default(TreeRefreshContext);
        context.Owner = this;
        // With the scatter tab showing and auto refresh on, the scatter type is forced back to
        // index 0. IsSelectionSuppressed is raised only while the index is set here, so code that
        // reads the flag can tell this change from a user pick.
        if (IsScatterTabSelected() && IsAutoRefreshChecked())
        {
            if (this.scatterTypeCombo.SelectedIndex != 0)
            {
                this.IsSelectionSuppressed = true;
                this.scatterTypeCombo.SelectedIndex = 0;
                this.IsSelectionSuppressed = false;
            }
            this.IsTreeReset = false;
        }
        
        // FirstSelected is reset just before the first root is processed. This way only nodes
        // found during this rebuild can become the tree selection.
        context.Root = this.FindNodeForKind(FileFormat.Value12);
      
        context.FirstSelected = null;
      
        this.ProcessSelectedNodes(ref context);
        context.Root = this.FindNodeForKind(FileFormat.FileScenario);
        this.ProcessSelectedNodes(ref context);
        context.Root = this.FindNodeForKind(FileFormat.const_1);
        this.ProcessSelectedNodes(ref context);
        // The 2D roots are processed only for the SWMM engine with the 2D model enabled. Their
        // roots are found by tree path rather than by file kind.
        if (this.mainForm.IsSwmmEngine() && this.mainForm.GetTwoDModel().IsEnabled)
        {
            // Adds the node for the grids.


            String path = this.mainForm.GetTwoDModel().GetTreePath(this.mainForm.GetTwoDModel().FirstGroupName);
            context.Root = this.FindNodeByPath(path);
            this.ProcessSelectedNodes(ref context);
            path = this.mainForm.GetTwoDModel().GetTreePath(this.mainForm.GetTwoDModel().SecondGroupName);
            context.Root = this.FindNodeByPath(path);
            this.ProcessSelectedNodes(ref context);
            path = this.mainForm.GetTwoDModel().GetTreePath("2D cells");
            context.Root = this.FindNodeByPath(path);
            this.ProcessSelectedNodes(ref context);

        }

        // When no selected node was found under any root, the tree's current selection is left as
        // it is.
        if (context.FirstSelected != null)
        {
            this.fileTree.SelectedNode = context.FirstSelected;
        }
    }
   
   

    /// <summary>
    /// Reports whether a file belongs to the project's scenarios. A file of format
    /// FileFormat.const_0 counts as linked only when it is flagged as a scenario file. Any other
    /// file is linked when a non-active scenario names it as its input, output or report file. The
    /// input path is compared ignoring case and outer whitespace; the output and report paths use
    /// plain string equality. A null file or a missing project gives false.
    /// </summary>
    private static bool IsFileLinked(FileType fileType, FormMain form)
    {
        if (form.CurrentProject != null && (fileType != null))
        {
            if (fileType.Format == FileFormat.const_0)
            {
                if (fileType.IsScenario)
                {
                    return true;
                }
                return false;
            }
            string filePath = fileType.FilePath;
            for (int i = 0; i < form.CurrentProject.Scenarios.Count; i++)
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(form.CurrentProject.Scenarios[i].GetName(), form.CurrentProject.ActiveScenarioName))
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(form.CurrentProject.Scenarios[i].projectFile.InputFilePath, filePath))
                    {
                        return true;
                    }
                    if (form.CurrentProject.Scenarios[i].projectFile.OutputFilePath == filePath)
                    {
                        return true;
                    }
                    if (form.CurrentProject.Scenarios[i].projectFile.ReportFilePath == filePath)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Shows the scenario properties grid in a popup under the Properties command. The grid is
    /// filled in the scatter style when the scatter tab is active and in the default style
    /// otherwise. StartFileCheck is deferred to the Displayed event so it runs once the popup is on
    /// screen. MyPopup.CanActivate gates the display, and MyPopup.lastClickTime is stamped
    /// afterwards. Without a project, a message is shown instead.
    /// </summary>
    private void ShowScenarioPropertiesPopup()
    {
        if (this.mainForm != null && this.mainForm.CurrentProject != null)
        {
            try
            {
                if (MyPopup.CanActivate())
                {
                    NPopup popUp = this.mainForm.CreatePopup(this);
                    ScenarioProperties scenarioProperties = null;
                    if (this.IsScatterTabSelected())
                    {
                        scenarioProperties = new ScenarioProperties(popUp, ScenarioFillStyle.Value2, null);
                    }
                    else
                    {
                        scenarioProperties = new ScenarioProperties(popUp, ScenarioFillStyle.Value0, null);
                    }
                    scenarioProperties.RefreshGrid();
                    scenarioProperties.UpdateScenarioButton(this.IsAutoRefreshChecked());
                    popUp.PlacementTarget = this.PropertiesCommand.Parent;
                    popUp.PlacementInfo.Offset = new NPoint(this.PropertiesCommand.VisualState.Bounds.Left, -2);
                    popUp.HostedControl = scenarioProperties;
                    popUp.Size = new NSize(scenarioProperties.Size);
                    popUp.Displayed += new EventHandler(this.OnPropertiesPopupDisplayed);
                    popUp.Display();
                    MyPopup.lastClickTime = DateTime.Now;
                    scenarioProperties.Dispose();
                    scenarioProperties = null;
                    popUp.Dispose();
                    popUp = null;
                }
            }
            catch (Exception exception)
            {
                AppHelpers.ShowErrorDialog(exception, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Handles the popup's Displayed event. It starts the file check only when the hosted control
    /// is a ScenarioProperties.
    /// </summary>
    private void OnPropertiesPopupDisplayed(object sender, EventArgs e)
    {
        ScenarioProperties scenarioProperties = (sender as NPopup).HostedControl as ScenarioProperties;
        if (scenarioProperties != null)
        {
            scenarioProperties.StartFileCheck();
        }
    }

    internal void CheckPropertiesCommand()
    {
        this.PropertiesCommand.Checked = true;
    }

    /// <summary>
    /// Zooms the main graph to a window of samples centred on timeIndex. The window is 0x3e8 (1000)
    /// samples long, or a tenth of the series when it is shorter than that. Series with fewer than
    /// 100 samples, or none, are left unzoomed. For example, 500 samples and index 10 give a span
    /// of 50: the start of -15 is clamped to 0 and the end is 50. With 5000 samples and index 4900,
    /// the window runs from 4400 to 5400, and the end is clamped to 4999.
    /// </summary>
    internal void ZoomToTimeIndex(TimeSeriesType timeSeries, int timeIndex)
    {
        int start;
        int end;
        int span = 0x3e8;
        if ((timeSeries != null) && ((timeSeries.Time != null) && (timeSeries.Time.Length >= 100)))
        {
            if (timeSeries.Time.Length < span)
            {
                span = timeSeries.Time.Length / 10;
            }
            start = timeIndex - (span / 2);
            if (start < 0)
            {
                start = 0;
            }
            end = start + span;
            if (end >= timeSeries.Time.Length)
            {
                end = timeSeries.Time.Length - 1;
            }
            this.Graph.PeGrid.Zoom.MinX = timeSeries.Time[start].ToOADate();
            this.Graph.PeGrid.Zoom.MaxX = timeSeries.Time[end].ToOADate();
            this.Graph.PeGrid.Zoom.Mode = true;
            this.Graph.Refresh();
            // The new zoom is pushed onto the zoom history after the refresh, so a later zoom-back
            // can return to it.
            this.PushZoomHistory();
        }
    }

    /// <summary>
    /// Makes an event the current time range. It selects the event's row, may set the graph titles,
    /// and may zoom to the event. A null event returns at once, before the try block, so the edit
    /// panel is not updated in that case.
    /// </summary>
    internal void ShowEvent(TimeRange eventRange, bool zoomToEvent)
    {
        TimeRange range;
        bool redraw = false;
        if (eventRange == null)
            return;
           
        try
        {
            range = new TimeRange();
            range.StartTime = eventRange.StartTime;
            // The event is stored as start plus duration, so timeRange holds an end time rather
            // than a length.
            range.EndTime = eventRange.StartTime + eventRange.Duration;
            range.Label = eventRange.Label;
            this.timeRange = range;
            if (!zoomToEvent)
            {
                // Without zooming, the stored range is clamped to the graph's dates, and the event
                // is also selected in the IDF tab by its label.
                GigaChart.ClampDateRange(this.Graph, ref this.timeRange, out redraw);
                this.idfTab.SelectEvent(eventRange.Label);
                
            }
            this.EventsManager.SelectEventRow(this.dgvEvents, eventRange.Label, true);
            // Titles are rewritten only when ClearTitleCommand is checked and the view zooms to
            // the event. The subtitle gets the event length in hours, rounded to 2 places, plus a
            // label and a value text.
            if (this.EventsManager.ClearTitleCommand.Checked && zoomToEvent)
            {
                this.Graph.PeString.MainTitle = string.Format(Localizer2.GetLocalizedString("5280"), range.StartTime.ToString("MMMM d, yyyy"));
                TimeSpan timeSpan = range.EndTime - range.StartTime;
                string label;
                string valueText;
                int index;
                bool found = false;
                index = 0;
                // Looks for the first rainfall function whose units, lower-cased, are one of the
                // four listed intensity units and that has exactly one location. On a match, index
                // stays on that function.
                while (index < this.functionTypes.Count)
                {
                    if (this.functionTypes[index].IsRainfall)
                    {
                        valueText = this.functionTypes[index].DataUnits.ToLower();
                        if (valueText == "mm/hr" || valueText == "in/hr" || valueText == "in./hr" || valueText == "inches/hr")
                        {
                            if (this.functionTypes[index].Locations.Count == 1)
                            {
                                found = true;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                    index++;
                }
                valueText = string.Empty;
                label = string.Empty;
                if (found)
                {
                    label = GigaChart.DefaultFileLabel();
                    found = false;
                    try
                    {
                        TimeSeriesType timeSeriesType = this.functionTypes[index].Locations[0];
                        FunctionDisplayInfo info = new FunctionDisplayInfo();
                        bool option = true;
                        FunctionType functionType;
                        // Computes a statistic for the event from the single location's series.
                        // Element [9, 0] of the result and unit label 9 become the value text,
                        // rounded to 6 places. If this fails or throws, found stays false and the
                        // header parsed by EventsManager is used instead.
                        if (EventsManager.TryBuildFunction(timeSeriesType, eventRange, out functionType, ref option) && ObjFunction.ComputeSeries(info, functionType, option))
                        {
                            valueText = valueText + Math.Round(info.values[9, 0], 6).ToString() + " (" + info.unitLabels[9] + ")";
                            found = true;
                        }
                    }
                    catch
                    {
                    }
                }
                if (!found)
                {
                    this.EventsManager.ParseDurationHeader(out label, out valueText);
                }
                this.Graph.PeString.SubTitle = string.Format(Localizer2.GetLocalizedString("5281"), Math.Round(timeSpan.TotalHours, 2), label, valueText);
            }
            else
            {
                string mainTitle = this.Graph.PeString.MainTitle;
                // Without a title rewrite, both titles are cleared only when the main title starts
                // with the localized string 4724, so other titles are kept.
                if (!string.IsNullOrEmpty(mainTitle) && mainTitle.StartsWith(Localizer2.GetLocalizedString("4724")))
                {
                    this.Graph.PeString.MainTitle = null;
                    this.Graph.PeString.SubTitle = null;
                }
            }
            if (zoomToEvent)
            {
                double dstart = range.StartTime.ToOADate();
                double dstop = range.EndTime.ToOADate();
                // Pads the event by a tenth of its length on each side. A 10-hour event gets 1
                // hour before and after, so the view covers 12 hours.
                double dfactor = (dstop - dstart) / 10.0;
                dstart -= dfactor;
                dstop += dfactor;
                this.Graph.PeGrid.Zoom.MinX = dstart;
                this.Graph.PeGrid.Zoom.MaxX = dstop;
                this.Graph.PeGrid.Zoom.Mode = true;
                this.CommandZoomReset.Enabled = true;
                this.PushZoomHistory();
                GigaChart.ClampDateRange(this.Graph, ref this.timeRange, out redraw);
                this.RefreshScatterSelection();
                // With derive enabled, a full Redraw is forced after the zoom even if clamping
                // didn't ask for one.
                if (this.GetIsDeriveEnabled())
                {
                    redraw = true;
                }
            }
            this.Graph.Refresh();
            // Grid rows inside the clamped time range are selected after the graph refresh, so the
            // table and the plot show the same period.
            this.SelectRowsForRange(this.data.GetGrid(), this.timeRange);
            if (redraw)
            {
                this.Redraw(false);
            }
        }
        finally
        {
            // The edit panel is updated even when a step above throws.
            this.editControl.UpdateEditPanel();
        }
    }

    private void refreshTimer_Tick(object sender, EventArgs e)
    {
        this.CheckFilesForChanges(false);
    }

    /// <summary>
    /// Reloads every loadable file whose last write time is later than its stored check date. This
    /// runs only when auto refresh is on or force is true. A realtime database is re-summarized;
    /// other files are reloaded and their tree node replaced. When anything changed and functions
    /// are plotted, the view is refreshed and scrolled to the latest time. Errors are shown in a
    /// dialog.
    /// </summary>
    internal void CheckFilesForChanges(bool force)
    {
        FileType reloadedFile;
        try
        {
            // The timer is stopped for the whole check and restarted in finally, so a slow reload
            // can't overlap the next tick and an error doesn't leave the timer off.
            this.refreshTimer.Stop();
            if ((((this.mainForm != null) && (this.mainForm.GetContext() != null)) && ((this.mainForm.GetContext().Files != null) && (this.AutoRefreshCommand.Checked | force))))
            {
                bool changed = false;
                for (int i = 0; i < this.mainForm.GetContext().Files.Count; i++)
                {
                    FileType fileType = this.mainForm.GetContext().Files[i];
                    string filePath = this.mainForm.GetContext().Files[i].FilePath;
                    if (fileType.CanBeLoaded())
                    {
                        FileInfo info = new FileInfo(filePath);
                        DateTime lastCheckDate = this.mainForm.GetContext().Files[i].LastCheckDate;
                        if (info.LastWriteTime > lastCheckDate)
                        {
                            // The database the running realtime service writes to is skipped
                            // unless forced. Its check date is not advanced, so it is looked at
                            // again on the next tick.
                            if (!force && fileType.IsRealtimeDB && this.mainForm.IsSwmmEngine() && this.mainForm.GetRealtimeSettings().IsRunning() && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, this.mainForm.GetRealtimeSettings().DatabasePath))
                            {
                                continue;
                            }
                            // The check date is advanced before reloading, so a file that fails to
                            // reload is not retried until it is written again.
                            this.mainForm.GetContext().Files[i].LastCheckDate = info.LastWriteTime;
                            if (this.mainForm.GetContext().Files[i].IsRealtimeDB)
                            {
                                this.RefreshRealtimeFile(i, false);
                            }
                            else if (this.mainForm.GetContext().ReloadFile(fileType.FilePath, true, fileType.IsScenario, out reloadedFile))
                            {
                                this.AddFileNode(this.fileTree, reloadedFile, true);
                            }
                            changed = true;
                            this.mainForm.GetContext().Files[i].LastLoad = info.LastWriteTime;
                        }
                    }
                }
                if ((changed && (this.functionTypes.Count > 0)))
                {
                    this.RefreshView(true);
                    this.ZoomToLatestTime();
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.refreshTimer.Start();
        }
    }

    /// <summary>
    /// Refreshes every file of format FileFormat.const_5 from its time-series link and collects
    /// each link's error message into errors. The view is refreshed and scrolled only when at least
    /// one link reports loaded data and functions are plotted.
    /// </summary>
    internal void ReloadTimeseriesLinks(StringBuilder errors)
    {
        try
        {
            if ((((this.mainForm != null) && (this.mainForm.GetContext() != null)) && (this.mainForm.GetContext().Files != null)))
            {
                TimeseriesLink tsl = null;
                bool loadData = false;
                bool anyLoaded = false;
                AccessTableExporter exporter = new AccessTableExporter(this.mainForm, false);
                for (int i = 0; i < this.mainForm.GetContext().Files.Count; i++)
                {
                    if (this.mainForm.GetContext().Files[i].Format == FileFormat.const_5)
                    {
                        tsl = this.mainForm.GetContext().Files[i].TSL;
                        if (tsl != null)
                        {
                            // ErrorMsg is cleared before each refresh, so only a message set by
                            // this refresh is collected.
                            tsl.ErrorMsg = null;
                            tsl.RefreshFileSeries(this.mainForm.GetContext().Files[i], true, out loadData);
                            if (tsl.ErrorMsg != null && errors != null)
                            {
                                errors.AppendLine(tsl.ErrorMsg);
                            }
                            if (loadData)
                            {
                                anyLoaded = true;
                            }
                        }
                    }
                }
                if (anyLoaded && (this.functionTypes.Count > 0))
                {
                    this.RefreshView(true);
                    this.ZoomToLatestTime();
                }
            }
        }
        catch (Exception exception)
        {
            errors.AppendLine(Localizer2.GetLocalizedString("5283") + AppHelpers.GetExceptionDetails(exception));
        }
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread, the work is queued with BeginInvoke and
    /// this call returns before it runs.
    /// </summary>
    public void UpdateTimeseriesLink(FormMain form, PCSWMM.Timeseries.TimeseriesLink timeseriesLink, bool fullReload)
    {
        if (this.InvokeRequired)
        {
            FileUpdateDelegate method = new FileUpdateDelegate(this.UpdateTimeseriesLinkCore);
            this.BeginInvoke(method, new object[] { form, timeseriesLink, fullReload });
        }
        else
        {
            this.UpdateTimeseriesLinkCore(form, timeseriesLink, fullReload);
        }
    }

    /// <summary>
    /// Applies an update from a time-series link. If a file for the link already exists, its series
    /// are refreshed. A full reload passes false as the second argument, and a partial one passes
    /// true. The tree node is re-added only when the file gained functions. If no file exists yet,
    /// a new one is created, loaded from the link and added to the context. In that branch loadData
    /// stays false, so the view is not refreshed.
    /// </summary>
    private void UpdateTimeseriesLinkCore(FormMain form, PCSWMM.Timeseries.TimeseriesLink timeseriesLink, bool fullReload)
    {
        bool loadData = false;
        AccessTableExporter exporter = new AccessTableExporter(form, false);
        FileType fileType = exporter.FindFile(timeseriesLink);
        if (fileType != null && fileType.TSL != null)
        {
            int count = fileType.Fns.Count;
            fileType.TSL.RefreshFileSeries(fileType, !fullReload, out loadData);
            if (fileType.Fns.Count > count)
            {
                this.AddFileNode(this.fileTree, fileType, true);
            }
        }
        else
        {
            fileType = FileType.Create(timeseriesLink.FilePath);
            if (timeseriesLink.LoadTimeseries(fileType))
            {
                form.GetContext().AddFile(fileType);
            }
        }
        if (form.Graph.functionTypes.Count > 0 && loadData)
        {
            RefreshView(true);
            ZoomToLatestTime();
        }
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread, the work is queued with BeginInvoke, as in
    /// UpdateTimeseriesLink.
    /// </summary>
    public void UpdateFileByPath(string filePath, bool force)
    {
        if (this.InvokeRequired)
        {
            PathUpdateDelegate method = new PathUpdateDelegate(this.UpdateFileByPathCore);
            this.BeginInvoke(method, new object[] { filePath, force });
        }
        else
        {
            this.UpdateFileByPathCore(filePath, force);
        }
    }

    /// <summary>
    /// Refreshes a loaded realtime database whose path matches, ignoring case and outer whitespace,
    /// and that exists on disk. Its check and load dates are then set to the file's write time.
    /// When no such entry is found, the path is loaded as a new file and added with the current
    /// time as its check date. A non-realtime file already loaded under the same path also takes
    /// the new-file branch.
    /// </summary>
    private void UpdateFileByPathCore(string path, bool force)
    {
        bool found = false;
        try
        {
            AppHelpers.ShowWaitCursor();
            for (int i = 0; i < this.mainForm.GetContext().Files.Count; i++)
            {
                string filePath = this.mainForm.GetContext().Files[i].FilePath;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(filePath, path) && File.Exists(filePath) && this.mainForm.GetContext().Files[i].IsRealtimeDB)
                {
                    this.RefreshRealtimeFile(i, force);
                    FileInfo fileInfo = new FileInfo(path);
                    this.mainForm.GetContext().Files[i].LastCheckDate = fileInfo.LastWriteTime;
                    this.mainForm.GetContext().Files[i].LastLoad  = fileInfo.LastWriteTime;
                    if (this.functionTypes.Count > 0)
                    {
                        this.RefreshView(true);
                        this.ZoomToLatestTime();
                    }
                    found = true;
                    break;

                }
            }
            if (!found)
            {
                FileType fileType = FileType.Create(path);
                if (fileType.LoadContents(false))
                {
                    fileType.LastCheckDate = DateTime.Now;
                    mainForm.GetContext().AddFile(fileType);
                }
            }
        }
        finally
        {
            // The refresh timer is started in finally whatever its earlier state, and the wait
            // cursor is reset.
            this.SetRefreshTimerEnabledCore(true);
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// When auto scroll is on with a positive hour count, shows the last AutoScrollHours before the
    /// latest sample, padded by a tenth on each side. With 24 hours, the window starts 26.4 hours
    /// before the latest time and ends 2.4 hours after it. Errors are written to the console only.
    /// </summary>
    internal void ZoomToLatestTime()
    {
        try
        {
            if (this.AutoScrollEnabled && (this.AutoScrollHours > 0.0))
            {
                DateTime time;
                this.GetLatestTime(out time);
                DateTime time2 = time.AddHours(-this.AutoScrollHours);
                double dstart = time2.ToOADate();
                double dstop = time.ToOADate();
                double dfactor = (dstop - dstart) / 10.0;
                dstart -= dfactor;
                dstop += dfactor;
                this.Graph.PeGrid.Zoom.MinX = dstart;
                this.Graph.PeGrid.Zoom.MaxX = dstop;
                this.Graph.PeGrid.Zoom.Mode = true;
                this.Graph.Refresh();
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Returns the latest final timestamp across timeSeriesTypes, taking each series' last sample
    /// as its latest. With no series, the result stays at the default DateTime.
    /// </summary>
    private void GetLatestTime(out DateTime latest)
    {
        latest = new DateTime();
        foreach (TimeSeriesType series in timeSeriesTypes)
        {
            if (series.Time[series.Time.Length - 1] > latest)
            {
                latest = series.Time[series.Time.Length - 1];
            }
        }
    }

    internal void StopRefreshTimer()
    {
        this.refreshTimer.Stop();
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread, the start or stop is queued with
    /// BeginInvoke.
    /// </summary>
    public void SetRefreshTimerEnabled(bool enabled)
    {
        if (this.InvokeRequired)
        {
            BoolHandler method = new BoolHandler(this.SetRefreshTimerEnabledCore);
            this.BeginInvoke(method, new object[] { enabled });
        }
        else
        {
            this.SetRefreshTimerEnabledCore(enabled);
        }
    }

    private void SetRefreshTimerEnabledCore(bool enabled)
    {
        if (enabled)
        {
            this.refreshTimer.Start();
        }
        else
        {
            this.refreshTimer.Stop();
        }
    }

    /// <summary>
    /// Refreshes one context file by index. An out-of-range index or a null entry does nothing. A
    /// realtime database that already has functions is summarized in full, or only its latest part
    /// when forced while the realtime service is active. The latest-part summary also needs a
    /// loaded network and a run period from the project. A file without functions is loaded and
    /// gets a tree node.
    /// </summary>
    private void RefreshRealtimeFile(int fileIndex, bool force)
    {
        if ((((this.mainForm != null) && (this.mainForm.GetContext() != null)) && (this.mainForm.GetContext().Files != null)))
        {
            if ((fileIndex < 0) || (fileIndex >= this.mainForm.GetContext().Files.Count))
            {
                return;
            }
            FileType fileType = this.mainForm.GetContext().Files[fileIndex];
            if (fileType == null)
            {
                return;
            }
            if ((fileType.Fns != null) && (fileType.Fns.Count != 0))
            {
                    if (fileType.IsRealtimeDB)
                    {
                        if (force && this.mainForm.RealtimeService != null && this.mainForm.RealtimeService.IsActive())
                        {
                            DateTime end;
                            DateTime start = end = DateTime.Now;
                            if (FormMain.IsNetworkLoaded && this.mainForm.ProjectCtrl.TryGetRunPeriod(ref start, ref end))
                            {
                                AccessDatabase.SummarizeLatest(fileType, this.mainForm);
                            }
                        }
                        else
                        {
                            AccessDatabase.Summarize(fileType, this.mainForm);
                        }
                    }
            }
            else if (fileType.LoadContents(false))
            {
                fileType.LastCheckDate = DateTime.Now;
                this.mainForm.GetContext().Files[fileIndex] = fileType;
                // SuppressRefresh is raised while the node is added and then set back to its
                // previous value, so a caller that had already suppressed refreshes keeps it.
                bool suppress = this.mainForm.Graph.SuppressRefresh;
                this.mainForm.Graph.SuppressRefresh = true;
                this.mainForm.Graph.AddFileNode(this.mainForm.Graph.fileTree, fileType, true);
                this.mainForm.Graph.SuppressRefresh = suppress;
               
            }
        }
    }

    /// <summary>
    /// Toggles auto refresh to the opposite of the command's current checked state.
    /// </summary>
    private void AutoRefreshCommand_Click(object sender, CommandEventArgs e)
    {
        this.SetAutoRefresh(!this.AutoRefreshCommand.Checked);
    }

    /// <summary>
    /// Edits the auto-scroll settings in a dialog. They are copied back, and the view re-scrolled,
    /// only when the dialog returns OK. The dialog's properties are read after Dispose.
    /// </summary>
    private void AutoScrollCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormAutoScroll scroll = new FormAutoScroll(this.mainForm)
            {
                AutoScrollEnabled = this.AutoScrollEnabled,
                AutoScrollHours = this.AutoScrollHours,
            };
            DialogResult result = scroll.ShowDialog();
            scroll.Dispose();
            if (result == DialogResult.OK)
            {
                this.AutoScrollEnabled = scroll.AutoScrollEnabled;
                this.AutoScrollHours = scroll.AutoScrollHours;
                this.AutoScrollCommand.Checked = this.AutoScrollEnabled;
                this.ZoomToLatestTime();
            }
            scroll = null;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Offers the two analyses for the selected series as command links with ids 8 and 9. Any other
    /// result, such as Cancel, does nothing. The dialog text names the selected series' function
    /// and ID when the node holds a series with a function.
    /// </summary>
    private void ShowSeriesActionsDialog()
    {
        string peakTitle = Localizer2.GetLocalizedString("4801");
        string durationTitle = Localizer2.GetLocalizedString("5285");
        string text = string.Empty;
     
        TimeSeriesType tag;
        if (this.fileTree.SelectedNode != null)
        {
            tag = this.fileTree.SelectedNode.Tag as TimeSeriesType;
            if (tag != null && tag.Fn != null)
            {
                text = string.Format(Localizer2.GetLocalizedString("5286"), tag.Fn.Name, tag.ID);
            }
        }
        TaskDialog dialog = new TaskDialog(this.mainForm);
        dialog.AddCommandLink(8, null, peakTitle, Localizer2.GetLocalizedString("5288"));
        dialog.AddCommandLink(9, null, durationTitle, Localizer2.GetLocalizedString("5289"));
        dialog.SetContent(Localizer2.GetLocalizedString("4932"), Localizer2.GetLocalizedString("5290"), text, TaskDialogButtons.Cancel, 7);
        int choice = dialog.Run();
        if (choice == 8)
        {
            this.ShowAnnualPeakValues(peakTitle);
        }
        else if (choice == 9)
        {
            this.ShowEventDurationAnalysis(durationTitle);
        }
    }

    /// <summary>
    /// Builds the annual peaks of the selected series, sorted largest first, and passes them to
    /// FormAnnualPeakValues after the options dialog returns OK. At least 3 samples and a span of
    /// 366 days or more are needed.
    /// </summary>
    private void ShowAnnualPeakValues(string title)
    {
        try
        {
            TimeSeriesType timeSeries = null;
            TimeSeriesType tag;
            bool hasData = false;
            if (this.fileTree.SelectedNode != null)
            {
                tag = this.fileTree.SelectedNode.Tag as TimeSeriesType;
                if (tag != null)
                {
                    timeSeries = tag;
                    if (!timeSeries.IsLoaded)
                    {
                        timeSeries.EnsureLoaded();
                    }
                    if (timeSeries.Time != null)
                    {
                        hasData = true;
                    }
                }
            }
            if (hasData && timeSeries.Time.Length >= 3)
            {
                if (!IdfCurveBuilder.CheckSeriesLength(timeSeries, true))
                {
                    return;
                }
                DateTime time = timeSeries.Time[0];
                DateTime lastTime = timeSeries.Time[timeSeries.Time.Length - 1];
                TimeSpan span = lastTime - time;
                if (span.TotalDays < 366.0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5291"), MessageBoxIcon.Hand);
                }
                else
                {
                    List<float> source = new List<float>();
                    int year = time.Year;
                    float peak = timeSeries.Value[0];
                    bool firstYear = true;
                    int yearStart = timeSeries.Time.Length;
                    // Scans samples in time order and keeps a running peak per calendar year. The
                    // first year's peak is kept only when the series starts in January, and the
                    // last year's only when it ends in December, so partial years are dropped. For
                    // Jan 2000 to Jun 2002, the peaks of 2000 and 2001 are kept. For Mar 2000 to
                    // Dec 2002, the peaks of 2001 and 2002 are kept.
                    for (int i = 1; i < timeSeries.Time.Length; i++)
                    {
                        time = timeSeries.Time[i];
                        if (time.Year != year)
                        {
                            // This runs at the first year change only. firstYear is cleared
                            // whether or not the first year is kept, so later changes always take
                            // the else branch.
                            if (source.Count == 0 & firstYear)
                            {
                                firstYear = false;
                                if (timeSeries.Time[0].Month == 1)
                                {
                                    source.Add(peak);
                                }
                            }
                            else
                            {
                                source.Add(peak);
                            }
                            year = time.Year;
                            peak = timeSeries.Value[i];
                            yearStart = i;
                        }
                        else if (timeSeries.Value[i] > peak)
                        {
                            peak = timeSeries.Value[i];
                        }
                    }
                    // yearStart moves below the sample count once any year change is seen.
                    // Together with a December end, that makes the running peak a full final year.
                    if ((yearStart < timeSeries.Time.Length) && (lastTime.Month == 12))
                    {
                        source.Add(peak);
                    }
                    // Exchange sort that swaps whenever a later value is larger, leaving the peaks
                    // in descending order.
                    for (int j = 0; j < (source.Count - 1); j++)
                    {
                        for (int k = j + 1; k < source.Count; k++)
                        {
                            if (source[j] < source[k])
                            {
                                float swap = source[j];
                                source[j] = source[k];
                                source[k] = swap;
                            }
                        }
                    }
                    FormIDFOptions options = new FormIDFOptions(this.mainForm, false, false)
                    {
                        Text = title
                    };
                    DialogResult result = options.ShowDialog();
                    PeriodAnalysis analysis = options.Analysis;
                    options.Dispose();
                    if (result == DialogResult.OK)
                    {
                        FormAnnualPeakValues values = new FormAnnualPeakValues(analysis, source, timeSeries)
                        {
                            Owner = this.mainForm
                        };
                        values.ShowDialog();
                        values.Dispose();
                    }
                }
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4660"), MessageBoxIcon.Hand);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Runs the event duration analysis on the selected series once it has at least 3 samples.
    /// PrepareSeries may replace the series and gives its interval. A null result returns without a
    /// message. An interval that fails IsDurationMinute shows the localized message with the
    /// interval.
    /// </summary>
    private void ShowEventDurationAnalysis(string title)
    {
        try
        {
            TimeSeriesType timeSeriesType = null;
            if (this.fileTree.SelectedNode != null)
            {
                TimeSeriesType tag = this.fileTree.SelectedNode.Tag as TimeSeriesType;
                if (tag != null)
                {
                    timeSeriesType = tag;
                    if (!timeSeriesType.IsLoaded)
                    {
                        timeSeriesType.EnsureLoaded();
                    }
                }
            }
            if ((timeSeriesType != null) && (timeSeriesType.Time != null) && (timeSeriesType.Time.Length >= 3))
            {
                int interval;
                timeSeriesType = IdfCurveBuilder.PrepareSeries(timeSeriesType, true, out interval);
                if (timeSeriesType == null)
                {
                    return;
                }
                if (!FormEventDurationAnalysis.IsDurationMinute(interval))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2293"), interval) + "\r\n" + Localizer2.GetLocalizedString("835"), MessageBoxIcon.Hand);
                }
                else
                {
                    FormIDFOptions options = new FormIDFOptions(this.mainForm, true, false)
                    {
                        Text = title
                    };
                    DialogResult result = options.ShowDialog();
                    PeriodAnalysis analysis = options.Analysis;
                    options.Dispose();
                    if (result == DialogResult.OK)
                    {
                        // The prepared series' interval is selected as the analysis duration
                        // before the form opens.
                        analysis.SelectDuration(interval);
                        FormEventDurationAnalysis durationAnalysis = new FormEventDurationAnalysis(this.mainForm, timeSeriesType, analysis)
                        {
                            Text = title
                        };
                        durationAnalysis.ShowDialog();
                        durationAnalysis.Dispose();
                    }
                }
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4660"), MessageBoxIcon.Hand);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Writes a PNG for each named graph in the report into folder. When the report asks for one,
    /// it also writes a smaller thumbnail with the name as its subtitle. onImageSaved receives each
    /// path written. The exporter gets a heading once, before the first file, then each full-size
    /// file with its name. Names whose snapshot doesn't load, or whose stage has no chart, are
    /// skipped. An exception ends the loop. Collected errors go to log under a localized heading.
    /// </summary>
    internal void ExportGraphImages(ReportItem report, StringBuilder log, string folder, Action<string> onImageSaved, IExporter exporter = null)
    {
        StringBuilder errors = new StringBuilder();
        string name;
        string fileName;
        bool isFirstImage = true;
        int width = report.GraphThumbWidth;
        int height = report.GraphThumbHeight;
        Pesgo chart = null;
        try
        {
            // Charts are undocked so their Size can be set for rendering. They are docked to Fill
            // again in finally, which also runs on the early returns.
            this.UndockCharts();
            if (!Directory.Exists(folder))
            {
                return;
            }
            List<string> list = report.GraphNames;
            if ((list == null) || (list.Count == 0))
            {
                return;
            }
            int index = 0;
            while (index < report.GraphNames.Count)
            {
                name = report.GraphNames[index];
                GraphFavorite slot = null;
                if (this.TryLoadFunctionSnapshot(name, errors, out slot))
                {
                    chart = this.GetGraphForSlot(slot);
                    if (chart != null)
                    {
                        chart.Size = new System.Drawing.Size(report.GraphWidth, report.GraphHeight);
                        // A Value0-stage slot needs a full Redraw when derive is on or ForceRedraw
                        // is set. Otherwise the renderer redraws the chart, if there is one.
                        if (slot.Stage == ProcessStage.Value0 && (this.GetIsDeriveEnabled() || this.ForceRedraw))
                        {
                            this.Redraw(false);
                        }
                        else if (this.Renderer != null)
                        {
                            this.Renderer.DrawChart(false, false);
                        }
                        fileName = folder + ProfileView.GetImageFileName(name);
                        chart.PeFunction.Image.PngToFile(report.GraphWidth, report.GraphHeight, fileName);
                        if (onImageSaved != null)
                        {
                            onImageSaved(fileName);
                        }
                        if (isFirstImage)
                        {
                            isFirstImage = false;
                            if (exporter != null)
                            {
                                exporter.ExportText(Localizer2.GetLocalizedString("5176"), true);
                            }
                        }
                        if (exporter != null)
                        {
                            exporter.ExportFile(fileName, report.GraphNames[index]);
                        }
                        if (report.GraphThumbnail)
                        {
                            // The thumbnail pass resizes and redraws before changing titles and
                            // fonts. Those changes are left on the chart after the image is
                            // written.
                            chart.Size = new System.Drawing.Size(width, height);
                            if (slot.Stage == ProcessStage.Value0 && (this.GetIsDeriveEnabled() || this.ForceRedraw))
                            {
                                this.Redraw(false);
                            }
                            else if (this.Renderer != null)
                            {
                                this.Renderer.DrawChart(false, false);
                            }
                            chart.PeString.MainTitle = null;
                            chart.PeString.SubTitle = name;
                            chart.PeFont.FontSize = FontSize.Large;
                            chart.PeFont.SizeTitleCntl = 1.25f;
                            string thumbnailName = folder + ProfileView.GetThumbnailFileName(name);
                            chart.PeFunction.Image.PngToFile(width, height, thumbnailName);
                            if (onImageSaved != null)
                            {
                                onImageSaved(thumbnailName);
                            }
                        }
                    }
                }
                index++;
            }
        }
        catch (Exception exception)
        {
            errors.AppendLine(exception.Message);
            errors.AppendLine(exception.StackTrace);
        }
        finally
        {
            this.DockChartsFill();
        }
        if (errors.Length > 0)
        {
            log.AppendLine(Localizer2.GetLocalizedString("616"));
            log.AppendLine();
            log.AppendLine(errors.ToString());
        }
    }

    /// <summary>
    /// Maps a slot's stage to its chart: Value0 and Value3 use the main graph, Value1 the scatter
    /// graph, and Value2 the secondary chart. Any other stage gives null.
    /// </summary>
    private Pesgo GetGraphForSlot(GraphFavorite slot)
    {
        ProcessStage kind = slot.Stage;
        switch (kind)
        {
            case ProcessStage.Value0:
            case ProcessStage.Value3:
                {
                    return this.Graph;
                }
            case ProcessStage.Value1:
                {
                    return this.graphScatter;
                }
            case ProcessStage.Value2:
                {
                    return this.SecondaryChart;
                }
        }
        return null;
    }

    /// <summary>
    /// Picks the chart of the visible tab. The scatter tab is checked first, then the duration tab,
    /// and the main graph is the fallback.
    /// </summary>
    internal Pesgo GetActiveGraph()
    {
        if (this.IsScatterTabSelected())
        {
            return this.graphScatter;
        }
        if (this.IsDurationTabSelected())
        {
            return this.SecondaryChart;
        }
        return this.Graph;
    }

    private void DockChartsFill()
    {
        this.Graph.Dock = DockStyle.Fill;
        this.graphScatter.Dock = DockStyle.Fill;
        this.SecondaryChart.Dock = DockStyle.Fill;
    }

    private void UndockCharts()
    {
        this.Graph.Dock = DockStyle.None;
        this.graphScatter.Dock = DockStyle.None;
        this.SecondaryChart.Dock = DockStyle.None;
    }

    /// <summary>
    /// Replaces ActiveSlot with a new snapshot of the graph that uses the current units label.
    /// </summary>
    public void RefreshActiveSlot(bool refresh)
    {
        ActiveSlot = CreateGraphSnapshot(UnitsLabel(), refresh);
    }

    /// <summary>
    /// Captures the main graph at its full current width and height.
    /// </summary>
    internal Image CaptureGraphImage()
    {
        Rectangle bounds = new Rectangle(0, 0, this.Graph.Width, this.Graph.Height);
        return PrintPage.CaptureControlImage(this.Graph, bounds);
    }

}
