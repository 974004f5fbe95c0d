/*
 * Handles the chart control's clipboard and export commands, plus importing a displayed series
 * into the project as a rain gage. ImportTimeSeries converts a series, asks before overwriting
 * existing entries, and hands off to RegisterTimeSeries, which stores the series and gage and
 * points every subcatchment at the gage. Each image export follows one sequence: ComputeExportSize
 * picks the pixel size, ApplyExportLayout enlarges and restyles the chart on the selected tab, the
 * image is copied, then RestoreDisplayLayout puts the on-screen look back. The IsPaused and
 * IsRefreshing toggles are saved to the registry and decide whether GetExportFilePath supplies a
 * file path for the export titles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Timeseries;
using PCSWMM.Utility;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

#pragma warning disable IDE1006, IDE0090

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Converts a displayed series to a project timeseries and registers it with a rain gage of the
    /// same ID. The existence checks use the ID with spaces turned into underscores. The series
    /// needs at least two time samples, because the interval search reads Time[0] and Time[1].
    /// </summary>
    private void ImportTimeSeries(TimeSeriesType series, string rainFormat, string comment)
    {
        string listName = series.ID;
        if (listName.IndexOf(' ') >= 0)
        {
            listName = listName.Replace(' ', '_');
        }

        // A failed conversion shows a localized error naming the series and stops before anything
        // in the project is changed.
        if (!FormTSEditor.ToProjectTimeseries(series, series.Fn.IsRainfall, series.Fn.Name, out TTimeseries tTimeseries))
        {
            string errorPrefix = string.Format(Localizer2.GetLocalizedString("8430"), Localizer2.GetLocalizedString("299").ToLower()) + ": ";
            FormMessage.ShowTextWithIcon(errorPrefix + series.ID, MessageBoxIcon.Hand);
            return;
        }

        tTimeseries.Comment = comment;
        string warning = null;
        // If the ID is already used in list 22 or list 2, the user is asked whether to continue.
        // When both are used, only the first line of the first message is kept and the second
        // message is added after it, so the prompt holds one line per clash.
        if (mainForm.GetProject().Lists[22].ContainsKey(listName))
        {
            warning = BuildErrorMessage(listName);
        }

        if (mainForm.GetProject().Lists[2].ContainsKey(listName))
        {
            if (warning == null)
            {
                warning = string.Format(Localizer2.GetLocalizedString("4518"), listName);
            }
            else
            {
                int lineEnd = warning.IndexOf("\r\n");
                if (lineEnd > 0)
                {
                    warning = warning.Substring(0, lineEnd);
                }

                warning = warning + "\r\n" + string.Format(Localizer2.GetLocalizedString("4518"), listName);
            }
        }

        // Any answer other than Yes, including closing the dialog, cancels the import.
        if (warning != null && FormMessage.ShowTextWithKindAndIcon(warning, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return;
        }

        // The gage interval is the smallest gap between consecutive samples. For samples at 0, 15,
        // 20 and 50 minutes the gaps are 15, 5 and 30, so the interval is 5 minutes.
        TimeSpan timeSpan = series.Time[1] - series.Time[0];
        for (int i = 2; i < series.Time.Length; i++)
        {
            TimeSpan gap = series.Time[i] - series.Time[i - 1];
            if (gap.TotalMinutes < timeSpan.TotalMinutes)
            {
                timeSpan = gap;
            }
        }

        string interval = FormTSEditor.FormatMinutes(timeSpan.TotalMinutes);
        int lastIndex = series.Time.Length - 1;
        DateTime endTime = series.Time[lastIndex];
        timeSpan = endTime - series.Time[0];
        // A record shorter than a day has its end pushed out by its own length. For a start of
        // 00:00 and a last sample at 06:00, the span is 6 hours and the view ends at 12:00.
        if (timeSpan.TotalHours < 24.0)
        {
            endTime = endTime.AddHours(timeSpan.TotalHours);
        }

        DisaggregationEngine.StormEvent viewSettings = new DisaggregationEngine.StormEvent
        {
            StartTime = series.Time[0],
            EndTime = endTime
        };
        RegisterTimeSeries(tTimeseries, rainFormat, interval, viewSettings);
    }

    /// <summary>
    /// Puts the timeseries in list 22 and a new gage with the same ID in list 2. Any entry already
    /// under that ID is removed first, so the Add calls cannot fail on a duplicate key and a
    /// re-import replaces the old entries. It then assigns the gage to all subcatchments.
    /// </summary>
    internal void RegisterTimeSeries(TTimeseries timeseries, string rainFormat, string interval, DisaggregationEngine.StormEvent stormEvent)
    {
        string iD = timeseries.ID;
        if (mainForm.GetProject().Lists[22].ContainsKey(iD))
        {
            mainForm.GetProject().Lists[22].Remove(iD);
        }

        mainForm.GetProject().Lists[22].Add(timeseries.ID, timeseries);
        TRaingage tRaingage = new TRaingage
        {
            ID = iD
        };
        // The gage starts from a copy of the default gage data, then its slots 5 and 6 and the
        // EventGridRightMargin slot are overwritten with the rain format, the interval and the
        // timeseries ID.
        Array.Copy(FormRaingage.DefaultGageData, tRaingage.Data, FormRaingage.DefaultGageData.Length);
        tRaingage.Data[5] = rainFormat;
        tRaingage.Data[6] = interval;
        tRaingage.Data[EventGridRightMargin] = iD;
        if (mainForm.GetProject().Lists[2].ContainsKey(iD))
        {
            mainForm.GetProject().Lists[2].Remove(iD);
        }

        mainForm.GetProject().Lists[2].Add(tRaingage.ID, tRaingage);
        // Each object in list 3 is cast to TSubcatch, so the list must hold only subcatchments.
        // The gage ID goes into data slot 5 and, when a map shape is found for the object, into
        // its RainGage field.
        foreach (TObject value3 in mainForm.GetProject().Lists[3].Values)
        {
            ((TSubcatch)value3).Data[5] = iD;
            TatukGIS.NDK.TGIS_Shape tGIS_Shape = mainForm.gclass27_0.method_55(value3.ID);
            tGIS_Shape?.SetField("RainGage", iD);
        }

        // The project's date range is set to the storm window built by the caller, and then the
        // gallery and status are refreshed.
        mainForm.GetProject().ApplyDateRange(stormEvent, 0.0);
        mainForm.ProjectCtrl.RefreshGallery();
        mainForm.RefreshStatusSafe(true);
    }

    /// <summary>
    /// Keeps lineControl flush against the left edge of gclass113_1 and 9 pixels shorter than it.
    /// This applies only in the Alternate icon mode and only when both controls exist.
    /// </summary>
    private void headerPanel_Paint(object sender, PaintEventArgs e)
    {
        if (gclass280_0.gcontrol11_0 == null)
        {
            return;
        }

        if (Tab.IconSize == FormMain.ExportMode.Alternate && lineControl != null)
        {
            if (gclass113_1.Visible && gclass113_1.Height < gclass113_2.Height)
            {
                gclass113_1.UpdateCommands(true, true);
            }

            int lineLeft = gclass113_1.Location.X - lineControl.Width;
            lineControl.Height = gclass113_1.Height - 9;
            // The location is reassigned only when it actually differs and the control is visible,
            // so repeated paints do not keep moving it.
            if (lineLeft != lineControl.Location.X && lineControl.Visible)
            {
                lineControl.Location = new Point(lineLeft, 4);
            }
        }
    }

    private void PropertiesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // The grid selection is cleared before the popup opens. Failures in either step are
            // reported in an error dialog rather than thrown.
            data?.GetGrid()?.ClearSelection();
            ShowScenarioPropertiesPopup();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Flips the Properties command's checked state and propagates it to the file tree. With
    /// auto-refresh on, the series tree is rebuilt at once; otherwise the scenario files are only
    /// marked as changed. The view and output columns are refreshed in both cases.
    /// </summary>
    internal void ToggleSelectionView()
    {
        if (mainForm.gclass1_0 == null)
        {
            return;
        }

        PropertiesCommand.Checked = !PropertiesCommand.Checked;
        UpdateTreeSelection();
        if (!IsAutoRefreshChecked())
        {
            MarkScenarioFilesChanged();
        }
        else
        {
            RebuildSeriesTree();
        }

        RefreshView(true);
        data.AddOutputColumns();
    }

    /// <summary>
    /// Acts only under the EPANET engine. The list item whose file path matches
    /// gclass1_0.string_110 gets its tree node, and every other item gets null. All items receive
    /// the same auto-refresh flag and the same allValid result, which is computed once before the
    /// loop.
    /// </summary>
    private void UpdateTreeSelection()
    {
        if (mainForm.IsEpanetEngine())
        {
            bool allValid = AnyCheckedItemsValid();
            for (int i = 0; i < mainForm.GetContext().list_0.Count; i++)
            {
                TreeNode treeNode;
                if (mainForm.GetContext().list_0[i].FilePath == mainForm.gclass1_0.string_110)
                {
                    treeNode = FindOrAddTreeNode(fileTree, mainForm.GetContext().list_0[i], false);
                }
                else
                {
                    treeNode = null;
                }

                mainForm.GetContext().list_0[i].UpdateEpanetQuality(IsAutoRefreshChecked(), treeNode, allValid);
            }
        }
    }

    /// <summary>
    /// Returns true only when auto-refresh is on, gclass1_0 exists, at least one item has bool_3
    /// set, and every such item is source tracing. With three flagged items where the second is not
    /// source tracing, it returns false at the second. With no flagged items, the count stays 0 and
    /// it returns false.
    /// </summary>
    private bool AnyCheckedItemsValid()
    {
        int num = 0;
        if (IsAutoRefreshChecked() && mainForm.gclass1_0 != null)
        {
            for (int i = 0; i < mainForm.gclass1_0.list_0.Count; i++)
            {
                if (mainForm.gclass1_0.list_0[i].bool_3)
                {
                    if (!mainForm.gclass1_0.list_0[i].IsSourceTracing())
                    {
                        return false;
                    }
                    num++;
                }
            }
            return num > 0;
        }
        return false;
    }

    private void CommandOptions_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormOpenSQL formOpenSQL = new FormOpenSQL(37);
            DialogResult dialogResult = formOpenSQL.ShowDialog();
            // The chosen link is read before Dispose, because the form is not used after that.
            TimeseriesLink timeseriesLink = formOpenSQL.currentLink;
            formOpenSQL.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                new TimeseriesSqlLoader(mainForm, true);
                // The link loads into a new FileType, and only a successful load replaces the
                // context's file. The follow-up refresh depends on the engine: the radar refresh
                // request when neither the SWMM nor the EPANET engine is active, otherwise
                // gclass1_0.method_115.
                FileType fileType = FileType.FromPath(null);
                if (timeseriesLink.LoadTimeseries(fileType))
                {
                    mainForm.GetContext().ReplaceFile(fileType);
                    RefreshView(true);
                    if (!mainForm.IsSwmmEngine() && !mainForm.IsEpanetEngine())
                    {
                        mainForm.radarDataManager.RequestProjectRefresh();
                    }
                    else
                    {
                        mainForm.gclass1_0.method_115();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Creates the eleven subcommands of the CommandPrint drop-down, wires each to its handler, and
    /// adds them in this order. BeginGroup on CommandReport starts a new group with that item.
    /// </summary>
    private void BuildCopyMenu()
    {
        CommandPause = new NCommand();
        CommandPause.Click += CommandPause_Click;
        CommandStop = new NCommand();
        CommandStop.Click += CommandStop_Click;
        CommandRewind = new NCommand();
        CommandRewind.Click += CommandRewind_Click;
        CommandForward = new NCommand();
        CommandForward.Click += CommandForward_Click;
        CommandCalibrate = new NCommand();
        CommandCalibrate.Click += CommandCalibrate_Click;
        CommandAnalyze = new NCommand();
        CommandAnalyze.Click += CommandAnalyze_Click;
        CommandCompare = new NCommand();
        CommandCompare.Click += CommandCompare_Click;
        CommandRestore = new NCommand();
        CommandRestore.Click += CommandRestore_Click;
        CommandValidate = new NCommand();
        CommandValidate.Click += CommandValidate_Click;
        CommandReport = new NCommand();
        CommandReport.Properties.BeginGroup = true;
        CommandReport.Click += CommandReport_Click;
        CommandArchive = new NCommand();
        CommandArchive.Click += CommandArchive_Click;
        ListBoxExtensions.AddCommands(CommandPrint.Commands, new NCommand[] { CommandPause, CommandStop, CommandRewind, CommandForward, CommandCalibrate, CommandAnalyze, CommandCompare, CommandRestore, CommandValidate, CommandReport, CommandArchive });
        CommandPrint.Properties.ShowArrowStyle = ShowArrowStyle.Always;
        CommandPrint.Properties.DropDownBehavior = DropDownBehavior.Stretched;
        CommandPrint.Popup += CommandPrint_Popup;
    }

    /// <summary>
    /// Copies the scatter renderer's trendline text. Nothing happens when no renderer exists.
    /// </summary>
    private void CommandValidate_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (Renderer != null)
            {
                Renderer.CopyTrendlineText();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void CommandRestore_Click(object sender, CommandEventArgs e)
    {
        treatmentPanel.CopyDataToClipboard();
    }

    /// <summary>
    /// Flips IsRefreshing and stores it as the Graph/General "Show File Name" setting. When either
    /// this flag or IsPaused is on, GetExportFilePath returns a path for the export titles.
    /// </summary>
    private void CommandReport_Click(object sender, CommandEventArgs e)
    {
        IsRefreshing = !IsRefreshing;
        CommandReport.Checked = IsRefreshing;
        AppHelpers.WriteRegistryObject("Graph", "General", "Show File Name", IsRefreshing);
    }

    /// <summary>
    /// Flips IsPaused and stores it as "Show File Date". Together with IsRefreshing it lets
    /// GetExportFilePath return a path instead of null.
    /// </summary>
    private void CommandArchive_Click(object sender, CommandEventArgs e)
    {
        IsPaused = !IsPaused;
        CommandArchive.Checked = IsPaused;
        AppHelpers.WriteRegistryObject("Graph", "General", "Show File Date", IsPaused);
    }

    private void CommandPause_Click(object sender, CommandEventArgs e)
    {
        CopyText();
    }

    /// <summary>
    /// Copies the selected tab's data as text. Scatter, duration and IDF tabs each build their own
    /// text. Any other tab exports the plotted functions, after ConfirmLargeRange asks whether to
    /// limit the range.
    /// </summary>
    internal void CopyText()
    {
        try
        {
            // The clipboard is cleared first, so a cancel at the range prompt or an empty export
            // leaves it empty rather than holding older content.
            Clipboard.Clear();
            string text;
            if (IsScatterTabSelected())
            {
                if (Renderer != null)
                {
                    text = Renderer.BuildExportText();
                }
                else
                {
                    text = string.Empty;
                }
            }
            else if (IsDurationTabSelected())
            {
                text = exceedancePlot.BuildExportText();
            }
            else if (IsIdfTabSelected())
            {
                text = idfTab.GetTablesText();
            }
            else
            {
                if (!ConfirmLargeRange(gclass65_0, timeSeriesTypes.Count, out bool useRange))
                {
                    return;
                }

                FileType fileType = BuildFileType(useRange);
                text = ExportFileToText(fileType);
            }
            // Clipboard.SetText rejects null or empty text, so an empty export skips the call.
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }

            UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Builds a new file holding one function per entry in functionTypes, in index order. useSubset
    /// is passed through to GetSelectedFunction to choose between the limited range and the full
    /// range.
    /// </summary>
    internal FileType BuildFileType(bool useSubset)
    {
        FileType fileType = FileType.FromPath(null);
        for (int i = 0; i < functionTypes.Count; i++)
        {
            GetSelectedFunction(out FunctionType function, i, true, true, useSubset);
            fileType.AddFunction(function);
        }

        return fileType;
    }

    private void CommandStop_Click(object sender, CommandEventArgs e)
    {
        CopyBitmap();
    }

    /// <summary>
    /// Copies the selected tab's chart as a bitmap at the size from ComputeExportSize, with fonts
    /// scaled by 4. RestoreDisplayLayout has to run after the copy so the control returns to its
    /// docked screen appearance.
    /// </summary>
    internal void CopyBitmap()
    {
        try
        {
            ComputeExportSize(out int width, out int height);
            ApplyExportLayout(width, height, 4f);
            if (IsScatterTabSelected())
            {
                graphScatter.PeFunction.Image.BitmapToClipboard(width, height);
            }
            else if (IsDurationTabSelected())
            {
                SecondaryChart.PeFunction.Image.BitmapToClipboard(width, height);
            }
            else
            {
                Graph.PeFunction.Image.BitmapToClipboard(width, height);
            }

            RestoreDisplayLayout();
            UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Lets callers tell which chart owns a window handle. This one matches the duration chart, and
    /// IsScatterHandle matches the scatter chart.
    /// </summary>
    internal bool IsPesgoHandle(IntPtr handle)
    {
        return handle == SecondaryChart.Handle;
    }

    internal bool IsScatterHandle(IntPtr handle)
    {
        return handle == graphScatter.Handle;
    }

    private void CommandForward_Click(object sender, CommandEventArgs e)
    {
        CopyPrintWithMargins();
    }

    /// <summary>
    /// Copies the active chart as a print-styled bitmap with fonts scaled by 5. When it is the main
    /// graph with several axes, each Y-axis label has its spaces turned into line breaks, so "Flow
    /// (cms)" becomes two lines, and the left annotation margin is turned on.
    /// </summary>
    private void CopyPrintWithMargins()
    {
        string[] array = null;
        ShowMargins showMargins = ShowMargins.None;
        try
        {
            ComputeExportSize(out int width, out int height);
            ApplyExportLayout(width, height, 5f);
            Pesgo pesgo = GetActiveGraph();
            if (pesgo == Graph && functionTypes.Count > 1)
            {
                array = new string[functionTypes.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    Graph.PeGrid.WorkingAxis = i;
                    array[i] = Graph.PeString.YAxisLabel;
                    if (!string.IsNullOrEmpty(array[i]))
                    {
                        Graph.PeString.YAxisLabel = array[i].Replace(" ", "\r\n");
                    }
                }

                showMargins = Graph.PeAnnotation.Line.ShowMargins;
                Graph.PeAnnotation.Line.LeftMargin = "XXXXXXXXX";
                Graph.PeAnnotation.Line.ShowMargins = ShowMargins.Left;
            }

            GigaChart.RenderStyledBitmap(pesgo, width, height);
            RestoreDisplayLayout();
            UpdateCommandStates();
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            // The finally block runs after either return and undoes the label and margin changes.
            // It does so only when they were made, which happens only on the main graph, so other
            // charts are never touched here.
            if (array != null)
            {
                for (int j = 0; j < array.Length; j++)
                {
                    Graph.PeGrid.WorkingAxis = j;
                    Graph.PeString.YAxisLabel = array[j];
                }

                Graph.PeAnnotation.Line.LeftMargin = "";
                Graph.PeAnnotation.Line.ShowMargins = showMargins;
                Graph.Refresh();
            }
        }
    }

    /// <summary>
    /// Temporarily thickens lines and grid for a printable bitmap, copies it, and then restores the
    /// saved line types and grid style. The border is reset to SingleLine rather than to a saved
    /// value.
    /// </summary>
    internal static void RenderStyledBitmap(Pesgo chart, int width, int height)
    {
        LineType[] savedLineTypes = GigaChart.GetLineTypes(chart);
        GridStyle gridStyle = chart.PeGrid.Style;
        GigaChart.MapLineTypesToPrintable(chart);
        GigaChart.ApplyPrintStyle(chart);
        chart.PeFunction.Image.BitmapToClipboard(width, height);
        GigaChart.RestoreLineTypes(chart, savedLineTypes);
        GigaChart.RestoreGridStyle(chart, gridStyle);
    }

    /// <summary>
    /// Saves one line type for each subset, so RestoreLineTypes can put them back by index.
    /// </summary>
    private static LineType[] GetLineTypes(Pesgo chart)
    {
        LineType[] lineTypes = new LineType[chart.PeData.Subsets];
        for (int i = 0; i < lineTypes.Length; i++)
        {
            lineTypes[i] = chart.PePlot.SubsetLineTypes[i];
        }

        return lineTypes;
    }

    private static void MapLineTypesToPrintable(Pesgo chart)
    {
        for (int num = chart.PeData.Subsets, i = 0; i < num; i++)
        {
            chart.PePlot.SubsetLineTypes[i] = GigaChart.ConvertLineType(chart.PePlot.SubsetLineTypes[i]);
        }
    }

    /// <summary>
    /// Widens thin and dashed styles to their medium versions; for example, ExtraThinDash becomes
    /// MediumDash. Any style not listed, including ones already medium or thick, is returned
    /// unchanged.
    /// </summary>
    internal static LineType ConvertLineType(LineType lineType)
    {
        LineType result = lineType;
        switch (lineType)
        {
            case LineType.ThinSolid:
            case LineType.ExtraThinSolid:
            case LineType.ExtraExtraThinSolid:
                result = LineType.MediumSolid;
                break;
            case LineType.Dash:
            case LineType.ExtraThinDash:
                result = LineType.MediumDash;
                break;
            case LineType.Dot:
            case LineType.ExtraThinDot:
                result = LineType.MediumDot;
                break;
            case LineType.DashDot:
            case LineType.ExtraThinDashDot:
                result = LineType.MediumDashDot;
                break;
            case LineType.DashDotDot:
            case LineType.ExtraThinDashDotDot:
                result = LineType.MediumDashDotDot;
                break;
        }

        return result;
    }

    private static void ApplyPrintStyle(Pesgo chart)
    {
        chart.PeGrid.Style = GridStyle.Thick;
        chart.PeConfigure.BorderTypes = TABorder.Custom;
    }

    private static void RestoreLineTypes(Pesgo chart, LineType[] lineTypes)
    {
        // A null or empty array leaves the chart as it is.
        if (lineTypes == null || lineTypes.Length == 0)
        {
            return;
        }

        for (int i = 0; i < lineTypes.Length; i++)
        {
            chart.PePlot.SubsetLineTypes[i] = lineTypes[i];
        }
    }

    private static void RestoreGridStyle(Pesgo chart, GridStyle gridStyle)
    {
        chart.PeGrid.Style = gridStyle;
        chart.PeConfigure.BorderTypes = TABorder.SingleLine;
    }

    private void CommandRewind_Click(object sender, CommandEventArgs e)
    {
        CopyEmf();
    }

    /// <summary>
    /// Copies the selected chart as a GDI+ metafile. The layout still uses the computed pixel size
    /// with font scale 4, but the metafile dimensions are the fixed values 22960 by 16510.
    /// </summary>
    internal void CopyEmf()
    {
        try
        {
            ComputeExportSize(out int width, out int height);
            ApplyExportLayout(width, height, 4f);
            if (IsScatterTabSelected())
            {
                graphScatter.PeFunction.Image.EmfToClipboard(22960, 16510, EmfType.GdiPlus, EmfDC.None, false);
            }
            else if (IsDurationTabSelected())
            {
                SecondaryChart.PeFunction.Image.EmfToClipboard(22960, 16510, EmfType.GdiPlus, EmfDC.None, false);
            }
            else
            {
                Graph.PeFunction.Image.EmfToClipboard(22960, 16510, EmfType.GdiPlus, EmfDC.None, false);
            }

            RestoreDisplayLayout();
            UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Sizes the export at 9 by 6.5 times the chart's DPI, using the export DPI for any axis that
    /// reports 0, and never below 1024 by 768. At 96 DPI this gives 864 by 624, which is raised to
    /// 1024 by 768. At 300 DPI it gives 2700 by 1950.
    /// </summary>
    private void ComputeExportSize(out int width, out int height)
    {
        Pesgo pesgo = GetActiveGraph();
        int dpiX = pesgo.PeFunction.Image.DpiX;
        if (dpiX == 0)
        {
            dpiX = pesgo.PeFunction.Image.ExportImageDpi;
        }

        int dpiY = pesgo.PeFunction.Image.DpiY;
        if (dpiY == 0)
        {
            dpiY = pesgo.PeFunction.Image.ExportImageDpi;
        }

        width = 9 * dpiX;
        height = (int)(6.5 * dpiY);
        if (width < 1024)
        {
            width = 1024;
        }

        if (height < 768)
        {
            height = 768;
        }
    }

    /// <summary>
    /// Prepares the selected tab's chart for capture. It sets the file title, undocks the chart to
    /// the given size at the origin, whitens the desk, scales the fonts, enlarges the points, and
    /// redraws the content. Every change here is undone branch for branch by RestoreDisplayLayout.
    /// </summary>
    internal void ApplyExportLayout(int width, int height, float fontScale)
    {
        ScaleFactor = fontScale;
        if (IsScatterTabSelected())
        {
            string scatterExportPath = GetExportFilePath();
            UpdateFileTitles(scatterExportPath, graphScatter);
            graphScatter.Dock = DockStyle.None;
            graphScatter.Location = new Point(0, 0);
            graphScatter.Size = new Size(width, height);
            graphScatter.PeColor.Desk = Color.White;
            graphScatter.PeConfigure.BorderTypes = TABorder.Custom;
            graphScatter.PeFont.SizeGlobalCntl = fontScale;
            graphScatter.PePlot.PointSize = PointSize.Large;
            graphScatter.Refresh();
            if (Renderer != null)
            {
                Renderer.DrawChart(true, false);
            }

            return;
        }

        if (IsDurationTabSelected())
        {
            string durationExportPath = GetExportFilePath();
            UpdateFileTitles(durationExportPath, SecondaryChart);
            SecondaryChart.Dock = DockStyle.None;
            SecondaryChart.Location = new Point(0, 0);
            SecondaryChart.Size = new Size(width, height);
            SecondaryChart.PeColor.Desk = Color.White;
            SecondaryChart.PeFont.SizeGlobalCntl = fontScale;
            SecondaryChart.PePlot.PointSize = PointSize.Large;
            SecondaryChart.Refresh();
            exceedancePlot.RedrawAnnotations();
            return;
        }

        string exportPath = GetExportFilePath();
        UpdateFileTitles(exportPath, Graph);
        Graph.Dock = DockStyle.None;
        Graph.Location = new Point(0, 0);
        Graph.Size = new Size(width, height);
        Graph.PeColor.Desk = Color.White;
        Graph.PeFont.SizeGlobalCntl = fontScale;
        Graph.PePlot.PointSize = PointSize.Large;
        Graph.Refresh();
        // The IDF tab uses the main graph but skips Redraw.
        if (!IsIdfTabSelected())
        {
            Redraw(true);
        }
    }

    /// <summary>
    /// Reverses ApplyExportLayout for the selected tab. It resets ScaleFactor to 1, clears the
    /// bottom titles, docks the chart to fill, and restores the single-line border, gray
    /// foreground, default fonts and medium points.
    /// </summary>
    internal void RestoreDisplayLayout()
    {
        ScaleFactor = 1f;
        if (IsScatterTabSelected())
        {
            graphScatter.PeString.MultiBottomTitles.Clear();
            graphScatter.Dock = DockStyle.Fill;
            graphScatter.PeConfigure.BorderTypes = TABorder.SingleLine;
            graphScatter.PeColor.GraphForeground = Color.Gray;
            GigaChart.ApplyFontDefaults(graphScatter);
            graphScatter.PePlot.PointSize = PointSize.Medium;
            graphScatter.Refresh();
            if (Renderer != null)
            {
                Renderer.DrawChart(false, false);
            }

            return;
        }

        if (IsDurationTabSelected())
        {
            SecondaryChart.PeConfigure.BorderTypes = TABorder.SingleLine;
            SecondaryChart.PeColor.GraphForeground = Color.Gray;
            SecondaryChart.PeString.MultiBottomTitles.Clear();
            SecondaryChart.Dock = DockStyle.Fill;
            GigaChart.ApplyFontDefaults(SecondaryChart);
            SecondaryChart.PePlot.PointSize = PointSize.Medium;
            SecondaryChart.Refresh();
            exceedancePlot.RedrawAnnotations();
            return;
        }

        // The main graph's zoom window is shown again only when the graph properties have it
        // turned on.
        if (gclass69_0.Properties.ZoomWindow == FormGraphProperties.OnOffType.On)
        {
            Graph.PePlot.ZoomWindow.Show = true;
        }

        Graph.PeConfigure.BorderTypes = TABorder.SingleLine;
        Graph.PeColor.GraphForeground = Color.Gray;
        Graph.PeString.MultiBottomTitles.Clear();
        Graph.Dock = DockStyle.Fill;
        GigaChart.ApplyFontDefaults(Graph);
        Graph.PePlot.PointSize = PointSize.Medium;
        Graph.Refresh();

        if (!IsIdfTabSelected())
        {
            Redraw(false);
        }
    }

    /// <summary>
    /// Chooses the file path shown in export titles. It returns null unless IsPaused or
    /// IsRefreshing is set, and null when there are no series.
    /// </summary>
    private string GetExportFilePath()
    {
        string result = null;
        try
        {
            if (!IsPaused && !IsRefreshing)
            {
                return null;
            }

            FileType fileType;
            // With several series, the file matching gclass1_0.string_110 (compared ignoring case
            // and surrounding spaces) wins. Otherwise the first series' path is used, but only if
            // every series refers to that same FileType object; a single different file gives
            // null.
            if (timeSeriesTypes.Count == 1)
            {
                fileType = timeSeriesTypes[0].Fn.TSFile;
                return fileType.FilePath;
            }

            if (timeSeriesTypes.Count > 1)
            {
                if (mainForm.gclass1_0 != null)
                {
                    int index = 0;
                    while (index < timeSeriesTypes.Count)
                    {
                        fileType = timeSeriesTypes[index].Fn.TSFile;
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.gclass1_0.string_110))
                        {
                            return fileType.FilePath;
                        }

                        index++;
                    }
                }

                fileType = timeSeriesTypes[0].Fn.TSFile;
                result = fileType.FilePath;
                for (int i = 1; i < timeSeriesTypes.Count; i++)
                {
                    if ((object)timeSeriesTypes[i].Fn.TSFile != fileType)
                    {
                        return null;
                    }
                }
            }
        }
        catch
        {
        }

        return result;
    }
}
