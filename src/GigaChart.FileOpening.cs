/*
 * Manages the chart control's data files: it opens them, rebuilds their tree nodes, pastes
 * clipboard text as temporary files, handles mouse releases on the graph and draws time-range
 * annotations. OpenFiles collects paths and passes them to OpenFilePaths, which calls OpenFile for
 * each one. OpenFile loads a file through the context's method_12 and hands it to AddFileNode,
 * which finds or creates the file's node with FindOrAddTreeNode and rebuilds its category and
 * function children. Expansion is saved before that rebuild and restored after it. Graph_MouseUp
 * uses the ScrollFlag, hasPendingSelection and dataEditMode flags to tell a legend click, an event
 * pick, a finished zoom and a right-click cancel apart. The selected range lives in gclass65_0,
 * which SelectEventAtPoint sets and RemoveSelectedRange clears.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Path = System.IO.Path;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Adds the vertical start and end lines and the direction marker of a time range to the graph annotations
    /// </summary>
    public static void AddRangeAnnotations(Pesgo Graph, ref int nextItem, int TotalGElemNumber, TimeRange database, Color col, bool direction, bool startInside)
    {
        // A null range returns before the annotation display flags are touched, so nothing changes
        // and nextItem is left as it was.
        if (database == null)
        {
            return;
        }
        // Annotation display is switched on before the validity check, so an invalid range still
        // leaves annotations enabled but adds no items.
        Graph.PeAnnotation.Graph.Show = true;
        Graph.PeAnnotation.Show = true;
        Graph.PeAnnotation.InFront = false;
        // UpdateValidity refreshes IsValid before it is read on the next line.
        database.UpdateValidity();
        if (!database.IsValid)
        {
            return;
        }
        DateTime dtmin, dtmax;
        // Orders the endpoints so dtmin is the earlier one: a range from 10:00 back to 08:00 gives
        // dtmin 08:00 and dtmax 10:00.
        if (database.EndTime < database.StartTime)
        {
            dtmin = database.EndTime;
            dtmax = database.StartTime;
        }
        else
        {
            dtmin = database.StartTime;
            dtmax = database.EndTime;
        }
        // With a single axis, three items are written on axis 0. nextItem is incremented before
        // each write, so it ends on the last slot used: a caller passing 5 fills slots 6, 7 and 8
        // and gets 8 back.
        if (TotalGElemNumber == 1)
        {
            nextItem = nextItem + 1;
            // WorkingAxis is set before ManualMaxY and ManualMinY are read, so those limits come
            // from the axis being annotated.
            Graph.PeGrid.WorkingAxis = 0;
            Graph.PeAnnotation.Graph.Axis[nextItem] = 0;
            Graph.PeAnnotation.Graph.X[nextItem] = dtmin.ToOADate();
            // The start line's Y is placed 1000000 above the axis's configured manual maximum.
            Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMaxY + 1000000;
            Graph.PeAnnotation.Graph.Type[nextItem] = 46;
            Graph.PeAnnotation.Graph.Text[nextItem] = "";
            Graph.PeAnnotation.Graph.Color[nextItem] = col;
            nextItem = nextItem + 1;
            Graph.PeAnnotation.Graph.Axis[nextItem] = 0;
            Graph.PeAnnotation.Graph.X[nextItem] = dtmax.ToOADate();
            // With startInside the end line's Y comes from GetYAtPixelOffset; otherwise it goes
            // 1000000 below the manual minimum.
            if (startInside)
            {
                Graph.PeAnnotation.Graph.Y[nextItem] = GetYAtPixelOffset(Graph);
            }
            else
            {
                Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMinY - 1000000;
            }
            Graph.PeAnnotation.Graph.Type[nextItem] = 47;
            Graph.PeAnnotation.Graph.Text[nextItem] = "";
            Graph.PeAnnotation.Graph.Color[nextItem] = col;
            // The third item has X and Y of 0 and carries only the type chosen by direction, plus
            // the colour.
            nextItem = nextItem + 1;
            Graph.PeAnnotation.Graph.Axis[nextItem] = 0;
            Graph.PeAnnotation.Graph.X[nextItem] = 0;
            Graph.PeAnnotation.Graph.Y[nextItem] = 0;
            if (direction)
            {
                Graph.PeAnnotation.Graph.Type[nextItem] = 55;
            }
            else
            {
                Graph.PeAnnotation.Graph.Type[nextItem] = 54;
            }
            Graph.PeAnnotation.Graph.Text[nextItem] = "";
            Graph.PeAnnotation.Graph.Color[nextItem] = col;
        }
        else
        {
            // With several axes, three items are written per axis, so 3 × TotalGElemNumber slots
            // are used: 3 axes starting from nextItem 5 fill slots 6 to 14. A count of 0 writes
            // nothing.
            for (int i = 0; i < TotalGElemNumber; i++)
            {
                Graph.PeGrid.WorkingAxis = i;
                nextItem = nextItem + 1;
                Graph.PeAnnotation.Graph.Axis[nextItem] = i;
                Graph.PeAnnotation.Graph.X[nextItem] = dtmin.ToOADate();
                // Only the first axis puts the start line's Y exactly at ManualMaxY; every other
                // axis gets it 1000000 higher.
                if (i == 0)
                {
                    Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMaxY;
                }
                else
                {
                    Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMaxY + 1000000;
                }
                Graph.PeAnnotation.Graph.Type[nextItem] = 46;
                Graph.PeAnnotation.Graph.Text[nextItem] = "";
                Graph.PeAnnotation.Graph.Color[nextItem] = col;
                nextItem = nextItem + 1;
                Graph.PeAnnotation.Graph.Axis[nextItem] = i;
                Graph.PeAnnotation.Graph.X[nextItem] = dtmax.ToOADate();
                if (startInside)
                {
                    Graph.PeAnnotation.Graph.Y[nextItem] = GetYAtPixelOffset(Graph);
                }
                else
                {
                    // This mirrors the start line: only the last axis puts the end line's Y
                    // exactly at ManualMinY, and the others go 1000000 lower.
                    if (i == TotalGElemNumber - 1)
                    {
                        Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMinY;
                    }
                    else
                    {
                        Graph.PeAnnotation.Graph.Y[nextItem] = Graph.PeGrid.Configure.ManualMinY - 1000000;
                    }
                }
                Graph.PeAnnotation.Graph.Type[nextItem] = 47;
                Graph.PeAnnotation.Graph.Text[nextItem] = "";
                Graph.PeAnnotation.Graph.Color[nextItem] = col;
                nextItem = nextItem + 1;
                Graph.PeAnnotation.Graph.Axis[nextItem] = i;
                Graph.PeAnnotation.Graph.X[nextItem] = 0;
                Graph.PeAnnotation.Graph.Y[nextItem] = 0;
                if (direction)
                {
                    Graph.PeAnnotation.Graph.Type[nextItem] = 55;
                }
                else
                {
                    Graph.PeAnnotation.Graph.Type[nextItem] = 54;
                }
                Graph.PeAnnotation.Graph.Text[nextItem] = "";
                Graph.PeAnnotation.Graph.Color[nextItem] = col;
            }
        }
    }

    /// <summary>
    /// Resets the graph functions and reapplies the image and data settings
    /// </summary>
    public void ResetFunctions()
    {
        // After the function reset, the image and data settings are applied again so that the
        // refresh draws with them.
        Graph.PeFunction.Reset();
        ApplyImageAndDataSettings(Graph);
        Graph.Refresh();
    }

    /// <summary>
    /// Selects the event whose time range contains the clicked point
    /// </summary>
    /// <param name="point"></param>
    private void SelectEventAtPoint(Point point)
    {
        // ConvPixelToGraph takes all its values by ref. It starts from axis 0 and the click's
        // pixel position, and graphX comes back on the same scale as the ToOADate values compared
        // below.
        int axis = 0;
        int x = point.X;
        int y = point.Y;
        double graphX = 0;
        double graphY = 0;
        bool found = false;
        Graph.PeFunction.ConvPixelToGraph(ref axis, ref x, ref y, ref graphX, ref graphY, false, false, false);

        // The first non-null selected event whose span contains the click wins, and the loop stops
        // there.
        foreach (DisaggregationEngine.StormEvent stormEvent in EventsManager.selectedEvents)
        {
            if (stormEvent == null)
                continue;

            DateTime dateStart, dateEnd;
            // A reversed event is compared with its endpoints swapped, just as AddRangeAnnotations
            // does.
            if (stormEvent.EndTime < stormEvent.StartTime)
            {
                dateStart = stormEvent.EndTime;
                dateEnd = stormEvent.StartTime;
            }
            else
            {
                dateStart = stormEvent.StartTime;
                dateEnd = stormEvent.EndTime;
            }

            // The comparisons are strict, so a click exactly on an event's start or end does not
            // select it.
            if (graphX > dateStart.ToOADate() && graphX < dateEnd.ToOADate())
            {
                // The stored range keeps the event's original start and end order, while
                // SetTimeRange below gets the ordered pair.
                gclass65_0 = new TimeRange { StartTime = stormEvent.StartTime, EndTime = stormEvent.EndTime, Label = stormEvent.Label };
                Redraw(false);
                // Grid rows are synced only when the events tab is showing. SelectEventRow is
                // called first with a null grid and false, then with dgvEvents and true.
                if (control4_0.SelectedTab == ntpEvents)
                {
                    EventsManager.SelectEventRow(null, stormEvent.Label, false);
                    EventsManager.SelectEventRow(dgvEvents, stormEvent.Label, true);
                }
                found = true;
                mainForm.SetTimeRange(dateStart.ToOADate(), dateEnd.ToOADate());
                break;
            }
        }

        // The main form's time range is reset only when no event was hit and no range is still
        // selected; a miss that leaves gclass65_0 set keeps the current range.
        if (!found && gclass65_0 == null)
        {
            mainForm.ResetTimeRange();
        }
    }

    private void Graph_MouseUp(object sender, MouseEventArgs eventArgs)
    {
        try
        {
            // This early return still runs the finally block, which resets Mode, the edit panel,
            // the date label and ScrollFlag.
            if ((eventArgs.X == 0 && eventArgs.Y == 0 && Graph.PeUserInterface.Allow.Zooming == AllowZooming.None))//0: no reset
            {
                return;
            }

            // On the IDF tab, only a left-button release after scrolling finishes a zoom, and the
            // rest of the handling is skipped.
            if (IsIdfTabSelected())
            {
                if ((eventArgs.Button == MouseButtons.Left) && ScrollFlag)
                {
                    ApplyZoomStyle();
                }
                return;
            }

            // With no project model or no loaded files there is nothing to select, so the release
            // is ignored.
            if (GetProjectModel() == null || GetProjectModel().list_0.Count == 0)
            {
                return;
            }

            if ((eventArgs.Button == MouseButtons.Left))
            {
                // interactionFlag records whether the treatment panel consumed the click, so its
                // chart is not refreshed a second time below.
                bool interactionFlag = false;
                // ScrollFlag false means a plain click rather than a drag, so hot spots and
                // selections are checked instead of finishing a zoom.
                if (ScrollFlag == false)
                {
                    Graph.PeFunction.GetHotSpot((int)(eventArgs.X), (int)(eventArgs.Y));
                    Gigasoft.ProEssentials.Structs.HotSpotData hotSpot = Graph.PeFunction.GetHotSpotData();

                    //Catches the legend items
                    if (hotSpot.Type == HotSpotType.Subset)
                    {
                        //Find the list index that was clicked and get the timeseriesType object
                        int index = hotSpot.Data1;
                        // Data1 is a flat index over every location of every function type, in
                        // order. With function types holding 3 and 2 locations, index 4 counts 0,
                        // 1, 2, then 3, and stops on functionTypes[1].Locations[1].
                        int tmpCount = 0;
                        TimeSeriesType datum = null;
                        for (int i = 0; i < functionTypes.Count; i++)
                        {
                            FunctionType functionType = functionTypes[i];
                            for (int j = 0; j < functionType.Locations.Count; j++)
                            {
                                if (tmpCount == index)
                                {
                                    datum = functionType.Locations[j];
                                    break;
                                }
                                tmpCount++;
                            }
                            if (datum != null)
                                break;
                        }
                        if (datum != null)
                        {
                            TreeNode treeNode;
                            if (TrySelectTimeSeriesNode(fileTree, datum, true, out treeNode))
                            {
                                fileTree.SelectedNode = treeNode;
                                ShowGraphProperties();
                            }
                        }
                        // A legend click returns before the tab refresh and the flag reset below,
                        // although the finally block still runs.
                        return;
                    }

                    if (control4_0.SelectedTab == dataTab)
                    {
                        interactionFlag = treatmentPanel.TrySelectFromChartPoint(eventArgs.Location);
                    }
                    else
                    {
                        SelectEventAtPoint(new Point(eventArgs.X, eventArgs.Y));
                    }
                }
                else if (!hasPendingSelection && !dataEditMode)
                {
                    // A drag that is neither a pending selection nor a data edit is treated as a
                    // finished zoom.
                    ApplyZoomStyle();
                }
                else if (dataEditMode)
                {
                    // In data edit mode, the dragged selection is written back as an annotation
                    // from the data grid.
                    UpdateSelectionAnnotation(data.GetGrid(), false);
                }

                if (control4_0.SelectedTab == dataTab)
                {
                    if (!interactionFlag)
                    {
                        treatmentPanel.RefreshChart(null);
                    }
                }
                else
                {
                    UpdateActiveTab(false, false);
                }
                // Both flags are cleared after each left-button release, so the next drag starts
                // from a clean state.
                hasPendingSelection = false;
                dataEditMode = false;
            }
            else
            {
                // Any release other than the left button clears ScrollFlag at once, before the
                // right-button checks.
                ScrollFlag = false;

                if ((eventArgs.Button == MouseButtons.Right))
                {
                    // A right click strictly within 2 pixels of dividerX cancels the selection:
                    // with dividerX at 100, X from 98 to 102 qualifies.
                    if (eventArgs.X < dividerX + 3 && eventArgs.X > dividerX - 3)
                    {
                        CancelSelection();
                        return;
                    }

                    if (gclass65_0 != null)
                    {
                        // Otherwise a selected range is pushed to the main form again and
                        // unlocked.
                        gclass65_0.ApplyToGraph(mainForm);
                        gclass65_0.IsLocked = false;
                    }
                    if (control4_0.SelectedTab != dataTab)
                    {
                        UpdateActiveTab(false, false);
                    }
                }
            }
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
        finally
        {
            // Whatever path was taken, the graph mode and ScrollFlag are reset and the edit panel
            // and date label are updated.
            Graph.Mode = YesNo.Value0;
            editControl.UpdateEditPanel();
            patternCreator.UpdateDateLabel();
            ScrollFlag = false;
        }
    }

    /// <summary>
    /// Finishes the zoom after the left mouse button is released.
    /// </summary>
    private void ApplyZoomStyle()
    {
        // The zoom is pushed onto the history before the scatter selection is refreshed.
        // ScrollingScaleControl is then turned off for FullZoom and on for every other zoom style.
        PushZoomHistory();
        RefreshScatterSelection();
        if (gclass69_0.Properties.ZoomStyle == FormGraphProperties.ZoomStyleType.FullZoom)
        {
            Graph.PeUserInterface.Scrollbar.ScrollingScaleControl = false;
        }
        else
        {
            Graph.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
        }
        Graph.Refresh();
    }

    /// <summary>
    /// Removes the current selection.
    /// </summary>
    private void CancelSelection()
    {
        // The selected range is removed only when one exists; the grid selection and cursor are
        // cleared either way.
        if (gclass65_0 != null)
        {
            RemoveSelectedRange();
            UpdateActiveTab(false, false);
        }

        data.ClearGridSelection();
        ResetGraphCursor();

        if (control4_0.SelectedTab == dataTab)
        {
            treatmentPanel.ClearActiveSelection();
            treatmentPanel.RefreshChart(null);
        }
    }

    private void RemoveSelectedRange()
    {
        // Requires gclass65_0 to be non-null. Its Label is read before the field is cleared in
        // each branch, since reading it afterwards would throw.
        if (control4_0.SelectedTab == dataTab)
        {
            treatmentPanel.DeselectEventByName(gclass65_0.Label);
            gclass65_0 = null;
            treatmentPanel.RefreshChart(null);
        }
        else
        {
            EventsManager.DeselectRowByName(gclass65_0.Label);
            gclass65_0 = null;
            Redraw(false);
            mainForm.ResetTimeRange();
        }
    }

    /// <summary>
    /// Pastes clipboard (function text) to a temporary file and loads it
    /// </summary>
    public void PasteFileFromClipboard()
    {
        // Whitespace-only clipboard text counts as empty and only shows an information message.
        string text = Clipboard.GetText().Trim();
        if (text == "")
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5128"), MessageBoxIcon.Information);
            return;
        }

        // The generated name is unique among the loaded file names, so the paste cannot collide
        // with an earlier clipboard file.
        string filePath = GenerateClipboardFileName();
        FileType fileType = FileType.FromPath(filePath);

        // The import dialog receives the clipboard text directly; returning false cancels the
        // paste without adding anything.
        if (!fileType.ShowDatabaseImport(null, text, true))
            return;

        fileType.HasChanged = true;

        // The node is added only when AddFile accepts the file. FilePath is cleared first, so
        // FindOrAddTreeNode matches the node by Name instead of by path.
        if (GetProjectModel().AddFile(fileType))
        {
            fileType.FilePath = null;
            AddFileNode(fileTree, fileType, true);
        }
        // The view is refreshed even when AddFile rejected the file.
        RefreshView(true);
    }

    public void PasteClipboardText()
    {
        // Pasting is ignored while the IDF tab is selected.
        if (!IsIdfTabSelected())
        {
            string text = Clipboard.GetText().Trim();
            if (string.IsNullOrEmpty(text))
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5128"), DataLabel(), MessageBoxIcon.Information);
                return;
            }

            // The prefix check ignores case. Text without the prefix is offered as a plain import,
            // and PasteFileFromClipboard reads the clipboard again for it.
            if (!text.StartsWith("IDS:", true, null))
            {
                var format = Localizer2.GetLocalizedString("5129") + Localizer2.GetLocalizedString("5130");
                if (FormMessage.ShowTextWithKindCaption(format, DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                {
                    PasteFileFromClipboard();
                }
            }
            else
            {
                // Prefixed text is written unchanged to a new temporary file in the default
                // encoding, and the project is saved before method_12 loads that file.
                string filePath = GenerateClipboardFileName();

                StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding());
                sw.Write(text);
                sw.Close();

                mainForm.SaveAll();
                FileType fileType;
                if (GetProjectModel().method_12(filePath, false, false, out fileType))
                {
                    fileType.HasChanged = true;
                    AddFileNode(fileTree, fileType, true);
                    RefreshView(true);
                }
            }
        }
    }

    private string GenerateClipboardFileName()
    {
        // Counts up from 1 until it finds a name that no loaded file uses: with clipboard1.tmp and
        // clipboard2.tmp loaded it returns clipboard3.tmp. Only loaded file names are checked, not
        // files on disk.
        int index = 0, i;
        string fileName;
        while (true)
        {
            index++;
            fileName = "clipboard" + index + ".tmp";
            for (i = 0; i < GetProjectModel().list_0.Count; i++)
            {
                if (GetProjectModel().list_0[i].Name == fileName)
                {
                    break;
                }
            }
            if (i >= GetProjectModel().list_0.Count)
            {
                break;
            }
        }
        // The temp directory and the file name are joined by plain concatenation, with no
        // separator added between them.
        fileName = AppHelpers.GetTempDirectory() + "clipboard" + index + ".tmp";
        return fileName;
    }

    internal static bool IsTemporaryFile(FileType fileType)
    {
        // A null file or an empty path is never temporary; otherwise the path must end with
        // ".tmp", compared case-sensitively.
        if (fileType == null || string.IsNullOrEmpty(fileType.FilePath))
        {
            return false;
        }
        return fileType.FilePath.EndsWith(".tmp");
    }

    /// <summary>
    /// Opens the template dialog
    /// </summary>
    public void ShowTemplateDialog()
    {
        // Without plottable data, only a warning is shown and the dialog is not opened.
        if (HasPlottableData() == false)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5131"), MessageBoxIcon.Hand);
        }
        else
        {
            try
            {
                FormTemplate dlg = new FormTemplate(FormTemplate.TemplateMode.ThirdOption);
                dlg.ShowDialog();
                dlg.Dispose();
            }
            catch (Exception ex2)
            {
                // Failures while showing the template dialog are written to the console only, with
                // no message to the user.
                Console.WriteLine(ex2.Message.ToString());
            }
        }
    }

    public void ShowCopyTimeseriesDialog()
    {
        try
        {
            // The scatter tab may open the dialog even with no function types; other tabs need at
            // least one.
            if (!IsScatterTabSelected() && this.functionTypes.Count == 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5132"), DataLabel(), MessageBoxIcon.Hand);
            }
            else
            {
                var dialog = new FormCopyTimeseries(this);
                dialog.ShowDialog();
                dialog.Dispose();
            }
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
    }

    private void CommandClose_Click(Object sender, CommandEventArgs e)
    {
        // Opens the standard file dialog for any supported data file, not only rainfall files.
        OpenFiles(false);
    }

    /// <summary>
    /// Lets the user pick data files and opens them
    /// </summary>
    internal void OpenFiles(bool getRainfall)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            // SuppressRefresh stays true through the dialog and the loading; AddFileNode reads it
            // to load a lone series automatically, and the finally block clears it.
            SuppressRefresh = true;
            string filter;

            List<string> listFiles = new List<string>();
            // Rainfall mode limits the filter to the first two sources, each written as "name
            // (pattern)|pattern".
            if (getRainfall)
            {
                filter = String.Format("{0} ({1})|{1}", SourceNames()[0], FilterExtensions[0]);
                filter += String.Format("|{0} ({1})|{1}", SourceNames()[1], FilterExtensions[1]);
                openFileDialog.Filter = filter;
            }
            else
                openFileDialog.Filter = FileDialogFilter();

            // The dialog starts in the stored location path, and the same slot is updated below
            // from the first chosen file.
            openFileDialog.InitialDirectory = mainForm.locationPaths.GetPath(25);
            openFileDialog.Multiselect = true;
            openFileDialog.Title = Localizer2.GetLocalizedString("5142");
            // Title-casing is applied only when the language index is 0.
            if (Localizer2.GetLanguage() == 0)
            {
                openFileDialog.Title = AppHelpers.TitleCaseWords(openFileDialog.Title);
            }

            if (openFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                bool directoryFound = false;
                // Only the first selected file's directory is remembered.
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    listFiles.Add(openFileDialog.FileNames[i]);
                    if (!directoryFound)
                    {
                        mainForm.locationPaths.SetPath(25, Path.GetDirectoryName(listFiles[i]));
                        directoryFound = true;
                    }
                }

                OpenFilePaths(listFiles, false);
            }
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
        finally
        {
            openFileDialog.Dispose();
            openFileDialog = null;
            SuppressRefresh = false;
        }
    }

    internal void LoadFiles(List<FileType> fileTypeCollection)
    {
        // The refresh timer is stopped while nodes are added and re-enabled in the finally block,
        // even after an error.
        StopRefreshTimer();

        try
        {
            AppHelpers.ShowWaitCursor();
            foreach (FileType fileType in fileTypeCollection)
            {
                AddFileNode(fileTree, fileType, true);
            }
            mainForm.SaveAll();
            // Loading moves away from the IDF tab to the objective tab so the new files can be
            // seen.
            if (IsIdfTabSelected())
            {
                control4_0.SelectedTab = ntpObjective;
            }
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            SetRefreshTimerEnabledCore(true);
        }
    }

    internal void OpenFilePaths(List<string> fileNames, bool isFormatKnown)
    {
        // Null or empty input returns before the wait cursor is shown.
        if (fileNames == null || fileNames.Count == 0)
        {
            return;
        }

        AppHelpers.ShowWaitCursor();

        try
        {
            // The progress bar is used only for more than one file, and its value counts from 1.
            if (fileNames.Count > 1)
            {
                mainForm.SetProgressBar("", fileNames.Count);
            }
            for (int i = 0; i < fileNames.Count; i++)
            {
                if (fileNames.Count > 1)
                {
                    mainForm.UpdateProgressTextAndValue(String.Format(Localizer2.GetLocalizedString("5133"), fileNames[i]), i + 1);
                }
                // OpenFile catches and shows its own errors and returns false, so one failed file
                // does not stop the rest; its result is not checked here.
                OpenFile(fileNames[i], isFormatKnown);
            }
            if (fileNames.Count > 1)
            {
                mainForm.CloseBar();
            }

            // The view and command states are refreshed once, after all files have been opened.
            RefreshView(true);
            UpdateCommandStates();
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Given the file name, loads the file and adds it to the tree
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="isFormatKnown"></param>
    /// <returns></returns>
    public bool OpenFile(string fileName, bool isFormatKnown)
    {
        bool success = false;

        StopRefreshTimer();

        try
        {
            AppHelpers.ShowWaitCursor();
            FileType fileType;
            // method_12 loads the file; only when it returns true is a node added and the project
            // saved.
            if (mainForm.GetContext().method_12(fileName, isFormatKnown, false, out fileType))
            {
                success = true;

                TreeNode treeNode = AddFileNode(fileTree, fileType, true);
                if (treeNode != null)
                {
                    fileTree.SelectedNode = treeNode;

                    // When the file's node is selected, the graph's type name and units are
                    // cleared.
                    gclass69_0.Properties.TypeName = "";
                    gclass69_0.Properties.Units = null;
                }

                mainForm.SaveAll();

                if (IsIdfTabSelected())
                {
                    control4_0.SelectedTab = ntpObjective;
                }
            }
        }
        catch (Exception ec)
        {
            AppHelpers.ShowErrorDialog(ec, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            // The timer is re-enabled even when loading threw.
            SetRefreshTimerEnabledCore(true);
        }
        return success;
    }

    internal List<string> CollectFilePaths(List<string> layerFiles)
    {
        var fileNames = new List<string>();

        // Walks only the top-level file nodes and returns the paths of files that still exist on
        // disk.
        foreach (var obj in mainForm.Graph.fileTree.Nodes)
        {
            TreeNode treeNode;
            if (!(obj is TreeNode) || (treeNode = (TreeNode)obj).Tag == null)
                continue;

            var fileType = treeNode.Tag as FileType;
            if (fileType == null)
                continue;

            string fileName = fileType.FilePath;
            // The file whose path equals gclass1_0.string_110 is skipped unless bool_7 is set.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, mainForm.gclass1_0.string_110) && !mainForm.gclass1_0.bool_7)
            {
                continue;
            }
            // Under the SWMM engine, the file matching string_114 and files for which method_41
            // returns true are also skipped.
            if (mainForm.IsSwmmEngine() && AppHelpers.EqualsIgnoreCaseTrimmed(fileName, mainForm.gclass1_0.string_114))
            {
                continue;
            }
            if (mainForm.IsSwmmEngine() && mainForm.GetMeshBuilder().method_41(fileName))
            {
                continue;
            }
            // Layer files never enter the result; they go to layerFiles, when that list is given
            // and the file exists.
            if (fileType.tgis_LayerVector_0 != null)
            {
                if (layerFiles != null && File.Exists(fileName))
                {
                    layerFiles.Add(fileName);
                }
                continue;
            }

            if (!File.Exists(fileName))
                continue;

            fileNames.Add(fileName);
        }
        return fileNames;
    }

    /// <summary>
    /// Returns null if does not exist
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private TreeNode FindNodeByPath2(string fileName)
    {
        TreeNode treeNode = null;

        // Find the file if it is already loaded
        int index = 0;
        // Finds the first loaded file whose path matches, ignoring case and surrounding
        // whitespace.
        for (; index < GetProjectModel().list_0.Count; index++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, GetProjectModel().list_0[index].FilePath))
            {
                break;
            }
        }

        if (index < GetProjectModel().list_0.Count)
        {
            // doAdd is false, so this returns null when the file is loaded but has no node in the
            // tree.
            treeNode = FindOrAddTreeNode(fileTree, GetProjectModel().list_0[index], false);
        }
        return treeNode;
    }

    /// <summary>
    /// Finds the tree node of the file and optionally adds it when it is missing
    /// </summary>
    /// <param name="treeView"></param>
    /// <param name="fileType"></param>
    /// <param name="doAdd"></param>
    /// <returns></returns>
    internal TreeNode FindOrAddTreeNode(TreeView treeView, FileType fileType, bool doAdd)
    {
        if (fileType == null)
            return null;

        TreeNode treeNode;
        // A node matches under three rules, checked in order: it is the same instance; it has the
        // same non-null path and the same format; or it has a null path and the same Name. Two
        // files with one path but different formats therefore get separate nodes.
        for (int i = 0; i < treeView.Nodes.Count; i++)
        {
            treeNode = treeView.Nodes[i];
            FileType nodeFile = (FileType)treeNode.Tag;
            if (ReferenceEquals(nodeFile, fileType))
                return treeNode;
            if (nodeFile.FilePath != null && nodeFile.FilePath == fileType.FilePath && nodeFile.Format == fileType.Format)
                return treeNode;
            if (nodeFile.FilePath == null && nodeFile.Name == fileType.Name)
                return treeNode;
        }

        treeNode = null;
        // A new node starts with the file's name, which ApplyNodeText may then replace. Its icon
        // shows whether the file has unsaved changes.
        if (doAdd)
        {
            treeNode = new TreeNode(fileType.Name);
            ApplyNodeText(treeNode, fileType);
            treeNode.Tag = fileType;
            if (fileType.HasChanged)
            {
                treeNode.ImageKey = ChangedFileImage;
                treeNode.SelectedImageKey = ChangedFileImage;
            }
            else
            {
                treeNode.ImageKey = FileImage;
                treeNode.SelectedImageKey = FileImage;
            }
            treeView.Nodes.Add(treeNode);
            treeNode.Expand();
        }
        return treeNode;
    }

    private void ApplyNodeText(TreeNode treeNode, FileType fileType)
    {
        // Titles change only under the SWMM or EPANET engines and only once gclass1_0 exists;
        // otherwise the file name stays.
        if (!mainForm.IsSwmmEngine() && !mainForm.IsEpanetEngine())
            return;
        if (mainForm.gclass1_0 == null)
            return;

        // The output file whose path matches string_110 and the scenario file whose path matches
        // string_115 each get a localized title and skip the layer name.
        if (fileType.IsOutput && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.gclass1_0.string_110))
        {
            treeNode.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8495"), false);
            return;
        }
        if (fileType.Format == FileFormat.FileScenario && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.gclass1_0.string_115))
        {
            treeNode.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8496"), false);
            return;
        }
        ApplyLayerName(treeNode, fileType);
    }

    private void ApplyLayerName(TreeNode treeNode, FileType fileType)
    {
        if (!mainForm.IsSwmmEngine() && !mainForm.IsEpanetEngine())
            return;

        // Formats 0 and const_2 show the layer's own name, but only when the main form recognises
        // that name.
        if (fileType.Format == 0 || fileType.Format == FileFormat.const_2)
        {
            if (fileType.tgis_LayerVector_0 != null && mainForm.IsKnownLayerName(fileType.tgis_LayerVector_0.Name))
            {
                treeNode.Text = fileType.tgis_LayerVector_0.Name;
            }
        }
    }

    /// <summary>
    /// Adds the file to the timeseries treeview on the control's thread
    /// </summary>
    /// <param name="fileType"></param>
    /// <returns></returns>
    internal TreeNode GetTreeNodeForFile(FileType fileType)
    {
        // Called from another thread, this re-invokes itself on the control's thread, where
        // InvokeRequired is false and the node is added directly.
        if (InvokeRequired)
        {
            Func<FileType, TreeNode> method = GetTreeNodeForFile;
            return Invoke(method, new object[] { fileType }) as TreeNode;
        }
        return AddFileNode(fileTree, fileType, true);
    }

    /// <summary>
    /// Adds the file to the timeseries treeview
    /// </summary>
    /// <param name="treeView"></param>
    /// <param name="fileType"></param>
    /// <param name="doAdd"></param>
    /// <returns></returns>
    internal TreeNode AddFileNode(TreeView treeView, FileType fileType, bool doAdd = true)
    {
        if (fileType != null)
        {
            // A file that is both output and scenario gets no node.
            if (fileType.IsOutput && fileType.IsScenario)
                return null;

            // FindOrAddTreeNode is always asked to add, whatever doAdd is; doAdd only controls the
            // automatic series load below. An existing node is reused and rebuilt.
            TreeNode newFileNode = FindOrAddTreeNode(treeView, fileType, true);
            if (newFileNode != null)
            {
                newFileNode.Tag = fileType;

                try
                {
                    AppHelpers.ShowWaitCursor();
                    Dictionary<string, int> categoriesByName;
                    Dictionary<string, int> subCategoriesByName;
                    List<string> categoryNames = new List<string>();

                    if (fileType.HasChanged)
                    {
                        newFileNode.ImageKey = ChangedFileImage;
                        newFileNode.SelectedImageKey = ChangedFileImage;
                    }
                    else
                    {
                        newFileNode.ImageKey = FileImage;
                        newFileNode.SelectedImageKey = FileImage;
                    }

                    // Expansion is captured before the children are cleared, so it can be restored
                    // after the rebuild.
                    SaveExpandedState(newFileNode, out categoriesByName, out subCategoriesByName);

                    // Start loading the file into the tree view....
                    newFileNode.Nodes.Clear();
                    newFileNode.Text = fileType.Name;
                    ApplyNodeText(newFileNode, fileType);

                    // A file with no functions returns null but keeps its node, now empty; the
                    // finally block still resets the cursor.
                    if (fileType.Fns.Count == 0)
                        return null;

                    // This loop goes through all the FunctionType objects to create a list of 
                    // categories and then creates the nodes in treeView.
                    for (int i = 0; i < fileType.Fns.Count; i++)
                    {
                        FunctionType functionType = fileType.Fns[i];

                        // Functions with a blank category are moved into GeneralGroup so they
                        // still get a category node.
                        if (String.IsNullOrWhiteSpace(functionType.Category))
                        {
                            functionType.Category = GeneralGroup;
                        }

                        // First pass: one node per distinct category, matched with CategoryIs and
                        // tagged with the first function found in that category.
                        int j = 0;
                        for (; j < categoryNames.Count; j++)
                        {
                            if (functionType.CategoryIs(categoryNames[j]))
                                break;
                        }
                        if (j >= categoryNames.Count)
                        {
                            categoryNames.Add(functionType.Category);
                            TreeNode categoryNode = new TreeNode(functionType.Category);
                            categoryNode.Tag = functionType;
                            categoryNode.ImageKey = CollapsedKey;
                            categoryNode.SelectedImageKey = CollapsedKey;
                            newFileNode.Nodes.Add(categoryNode);
                        }
                    }

                    for (int i = 0; i < fileType.Fns.Count; i++)
                    {
                        FunctionType functionType = fileType.Fns[i];

                        // Can't add an empty category node
                        if (functionType.Locations.Count == 0)
                            continue;

                        int nodesCount = 0;
                        // Second pass: each function with locations finds its category node by the
                        // node's text.
                        for (; nodesCount < newFileNode.Nodes.Count; nodesCount++)
                        {
                            TreeNode node = newFileNode.Nodes[nodesCount];
                            if (functionType.CategoryIs(node.Text))
                                break;
                        }

                        TreeNode categoryNode;
                        if (nodesCount < newFileNode.Nodes.Count)
                        {
                            categoryNode = newFileNode.Nodes[nodesCount];
                        }
                        else
                        {
                            // When no category node matches, a message is shown and the loop
                            // stops, so the remaining functions get no nodes.
                            FormMessage.ShowTextWithKind(String.Format(Localizer2.GetLocalizedString("5135"), functionType.Category, nodesCount), Localizer2.GetLocalizedString("182"), MessageButtons.const_0);
                            break;
                        }

                        TreeNode nodeFunction = new TreeNode(functionType.Name);
                        nodeFunction.Tag = functionType;

                        // This loop finds where the new function should go in the category node, by its name.
                        int nodeIndex;
                        // Inserts in sorted order by CompareTo: with B and D present, C stops at
                        // index 1 and goes between them.
                        for (nodeIndex = 0; nodeIndex < categoryNode.Nodes.Count; nodeIndex++)
                        {
                            if (categoryNode.Nodes[nodeIndex].Text.CompareTo(nodeFunction.Text) > 0)
                            {
                                break;
                            }
                        }

                        if (nodeIndex < categoryNode.Nodes.Count)
                        {
                            categoryNode.Nodes.Insert(nodeIndex, nodeFunction);
                        }
                        else
                        {
                            categoryNode.Nodes.Add(nodeFunction);
                        }

                        // Automatically load the timeseries if there is only one location and one function type in the file.
                        if (SuppressRefresh && fileType.Fns.Count == 1 && functionType.Locations.Count == 1 && doAdd)
                        {
                            TimeSeriesType timeSeriesType = functionType.Locations[0];
                            if (!timeSeriesType.IsLoaded)
                            {
                                timeSeriesType.EnsureLoaded();
                            }
                            // IsLoaded is checked again because EnsureLoaded may leave the series
                            // unloaded, in which case no child node is added.
                            if (timeSeriesType.IsLoaded)
                            {
                                timeSeriesType.IsSelected = true;
                                TreeNode datumNode = new TreeNode(timeSeriesType.ID);
                                datumNode.Tag = timeSeriesType;
                                datumNode.ImageKey = SelectedKey;
                                datumNode.SelectedImageKey = SelectedKey;
                                nodeFunction.Nodes.Add(datumNode);

                                nodeFunction.Expand();
                                categoryNode.Expand();
                                idfTab.OnSingleSeriesLoaded(timeSeriesType);
                            }
                        }

                        // A function with no series node gets the collapsed icon.
                        if (nodeFunction.Nodes.Count == 0)
                        {
                            nodeFunction.ImageKey = CollapsedKey;
                            nodeFunction.SelectedImageKey = CollapsedKey;
                        }
                    }
                    // Remove any empty category nodes
                    for (int i = newFileNode.Nodes.Count - 1; i >= 0; i--)
                    {
                        TreeNode treeNode = newFileNode.Nodes[i];
                        if (treeNode != null &&
                            treeNode.Nodes != null &&
                            treeNode.Nodes.Count == 0)
                        {
                            newFileNode.Nodes.Remove(treeNode);
                        }
                    }

                    newFileNode.Expand();
                    RestoreExpandedState(newFileNode, categoriesByName, subCategoriesByName);
                    mainForm.CloseBar();

                    return newFileNode;
                }
                catch (Exception ex)
                {
                    // Errors go to the console only, and the caller gets null.
                    Console.Write(ex.ToString());
                    return null;
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
            }
            else
            {
                return null;
            }
        }
        return null;
    }

    private void SaveExpandedState(TreeNode treeNode, out Dictionary<string, int> expandedCategories, out Dictionary<string, int> expandedSubCategories)
    {
        // Both maps ignore case and are keyed by node text; only the keys are used later.
        expandedCategories = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        expandedSubCategories = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        try
        {
            foreach (TreeNode category in treeNode.Nodes)
            {
                if (category.IsExpanded)
                {
                    // Add throws on a repeated text, and the empty catch then ends the capture
                    // early, so expansions after that point are not recorded.
                    expandedCategories.Add(category.Text, 8);
                }

                foreach (TreeNode subCategory in category.Nodes)
                {
                    if (subCategory.IsExpanded)
                    {
                        expandedSubCategories.Add(subCategory.Text, 8);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void RestoreExpandedState(TreeNode treeNode, Dictionary<string, int> expandedCategories, Dictionary<string, int> expandedSubCategories)
    {
        try
        {
            foreach (TreeNode category in treeNode.Nodes)
            {
                // Matching is by text alone, so a subcategory name that appears under several
                // categories expands under each of them.
                if (expandedCategories.ContainsKey(category.Text))
                {
                    category.Expand();
                }

                foreach (TreeNode subCategory in category.Nodes)
                {
                    if (expandedSubCategories.ContainsKey(subCategory.Text))
                    {
                        // A subcategory with no children gets its function nodes loaded before it
                        // is expanded.
                        if (subCategory.Nodes.Count == 0)
                        {
                            LoadFunctionNodes(subCategory, false);
                        }
                        subCategory.Expand();
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Loads the function nodes on the control's thread
    /// </summary>
    /// <param name="treeNode"></param>
    /// <param name="doAdd"></param>
    internal void ExpandNodeSafe(TreeNode treeNode, bool doAdd)
    {
        // Off the control's thread, LoadFunctionNodes is invoked on that thread. On it, the load
        // runs only when mainForm's thread check passes.
        if (InvokeRequired)
        {
            var method = new ExpandNodeHandler(LoadFunctionNodes);
            Invoke(method, new object[] { treeNode, doAdd });
        }
        else
        {
            if (mainForm.IsPcswmmThread())
            {
                LoadFunctionNodes(treeNode, doAdd);
            }
        }
    }
}
