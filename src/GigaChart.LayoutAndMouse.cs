/*
 * Part of the GigaChart user control: it fills the location tree lazily, refreshes and re-themes
 * the chart views, turns mouse moves over the main graph into marker drags, data-edit picks and
 * right-drag time ranges, and lays out the toolbar, panels and scatter controls whenever the size
 * or icon mode changes. Tree selection sets the graph properties' type name, units and location. A
 * right-drag builds a TimeRange, draws it as annotations and selects the matching rows in the data
 * grid. Resize, icon-size and palette changes all funnel into LayoutPanels or the tab-change
 * handler so each view is redrawn.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Drawing2D;
using Gigasoft.ProEssentials;
using PCSWMM;

public partial class GigaChart : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Builds a function node's location children on first use. A node that already has children
    /// returns at once, so repeated expand or select events never duplicate entries. The tree is
    /// disabled while it works and re-enabled and focused in the finally block, even when an error
    /// dialog is shown.
    /// </summary>
    private void LoadFunctionNodes(System.Windows.Forms.TreeNode node, bool expand)
    {
        if (node.Nodes.Count > 0)
        {
            return;
        }

        try
        {
            node.TreeView.Enabled = false;
            FunctionType functionType = (FunctionType)node.Tag;
            int value = functionType.Locations.Count;
            // The progress bar's maximum is the location count. Value is then reused as a step
            // interval of about one percent of that count.
            mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("5134"), functionType.Type), value);
            value /= 100;
            int num = 0;


            //Sort The Location name views.
            System.Data.DataTable tbl = new DataTable();
            tbl.Columns.Add("name", typeof(string));
            tbl.Columns.Add("index", typeof(int));
            object[] vals = new object[2];
            for (int i = 0; i < functionType.Locations.Count; i++)
            {
                var loc = functionType.Locations[i];
                vals[0] = loc.ID;
                vals[1] = i;
                tbl.Rows.Add(vals);
            }
            tbl.DefaultView.Sort = "name ASC";

            // ToTable copies the rows in the view's sort order. The unsorted table is disposed and
            // replaced by the sorted copy.
            var sortedTbl = tbl.DefaultView.ToTable();
            tbl.Dispose();
            tbl = null;
            tbl = sortedTbl;

            TimeSeriesType timeSeriesType;
            System.Windows.Forms.TreeNode treeNode;
            System.Windows.Forms.TreeNode[] nodes = new TreeNode[tbl.Rows.Count];

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                // ItemArray[1] is the original index into Locations, not the sorted position i.
                int index = (int)tbl.Rows[i].ItemArray[1];
                timeSeriesType = functionType.Locations[index];
                treeNode = new System.Windows.Forms.TreeNode(timeSeriesType.ID);
                treeNode.Tag = timeSeriesType;
                // The image key records the series' selection state. ApplyTreeSelection later uses
                // the keys "Selected" and "Unselected" to tell location leaves from folder nodes.
                if (timeSeriesType.IsSelected)
                {
                    treeNode.ImageKey = "Selected";
                    treeNode.SelectedImageKey = "Selected";
                }
                else
                {
                    treeNode.ImageKey = "Unselected";
                    treeNode.SelectedImageKey = "Unselected";
                }
                nodes[i] = treeNode;
                num++;
                // The bar advances once num passes the interval. With 500 locations the interval
                // is 5, so it steps every 6 nodes. With fewer than 100 locations the interval is
                // 0, so it steps on every node.
                if (num > value)
                {
                    num = 0;
                    mainForm.Step(i);
                }
            }

            // All children are added in one AddRange call instead of one Add per node.
            node.Nodes.AddRange(nodes);

            mainForm.CloseBar();
            tbl.Dispose();
            tbl = null;
            if (expand)
            {
                node.Expand();
                // The parent is expanded too, so the new children are visible even when the
                // function node sits inside a collapsed category. This assumes the node has a
                // parent.
                node.Parent.Expand();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            node.TreeView.Enabled = true;
            node.TreeView.Focus();
        }
    }

    /// <summary>
    /// Control.Invoke runs RefreshView(true) synchronously on the UI thread when called from
    /// another thread. On the UI thread it is called directly.
    /// </summary>
    internal void RefreshOnUiThread()
    {
        if(this.InvokeRequired == true)
        {
            Action<bool> a = new Action<bool>(RefreshView);
            this.Invoke(a, new object[] { true });
        }
        else
        {
            RefreshView(true);
        }
    }
    /// <summary>
    /// Refreshes the selected locations and post-selection state first, then redraws only the
    /// active view: scatter, duration/exceedance, IDF, or the main chart together with its active
    /// function tab. Exceptions are written to the console, and the cursor is reset in every case.
    /// </summary>
    internal void RefreshView(bool refreshEvents)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            RefreshSelectedLocations();
            RefreshAfterSelection();
            if (IsScatterTabSelected())
            {
                RefreshScatterPlot(true);
            }
            else if (IsDurationTabSelected())
            {
                exceedancePlot.RenderPlot();
            }
            else if (IsIdfTabSelected())
            {
                idfTab.PlotCurve();
            }
            else
            {
                UpdateChart();
                UpdateActiveTab(refreshEvents, true);
            }
            UpdateCommandStates();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    internal void ReloadRealtimeDatabases()
    {
        // Only entries whose file exists and that are flagged realtime are reloaded. Missing files
        // are skipped silently.
        for (int i = 0; i < mainForm.GetContext().list_0.Count; i++)
        {
            if (File.Exists(mainForm.GetContext().list_0[i].FilePath) && mainForm.GetContext().list_0[i].IsRealtimeDB)
            {
                RefreshRealtimeFile(i, false);
                // The FileInfo is read after the reload. Both LastCheckDate and LastLoad are set
                // to the file's write time as seen at that point.
                FileInfo fileInfo = new FileInfo(mainForm.GetContext().list_0[i].FilePath);
                mainForm.GetContext().list_0[i].LastCheckDate = fileInfo.LastWriteTime;
                mainForm.GetContext().list_0[i].LastLoad = fileInfo.LastWriteTime;
            }
        }
    }
    /// <summary>
    /// Clears the location before looking at the node, so any path that does not set it again
    /// leaves no location selected. A null node leaves type name and units unchanged.
    /// </summary>
    private void ApplyTreeSelection(System.Windows.Forms.TreeNode node)
    {
        gclass69_0.Properties.Location = string.Empty;
        if (node != null)
        {
            string imageKey;
            imageKey = node.ImageKey;
            // A location leaf takes its type name and units from its parent function node's text,
            // and the leaf text becomes the location.
            if (imageKey == "Selected" || imageKey == "Unselected")
            {
                ApplyNodeText(node.Parent.Text);
                gclass69_0.Properties.Location = node.Text;
                return;
            }
            if (imageKey == "Expanded" || imageKey == "Collapsed")
            {
               // Expandable nodes whose Name starts with "Cat" clear the type name. Other
               // expandable nodes use their own text as type and units.
               if (node.Name.StartsWith("Cat"))
                {
                    ApplyNodeText(string.Empty);
                    return;
                }
               ApplyNodeText(node.Text);
               return;
            }
            ApplyNodeText(string.Empty);
            return;
        }
    }
    /// <summary>
    /// Splits a trailing parenthesised part off a name, working from the last '(' and last ')'.
    /// "Flow (cms)" gives "Flow" and "cms". "Flow" or an empty string give the input back with null
    /// units. The '(' must be past index 0, so "(cms)" is not split. A null input throws.
    /// </summary>
    internal void SplitSelectionName(string string_76, out string string_77, out string string_78)
    {
        string_77 = string_76;
        string_78 = null;
        int closeIndex = string_77.LastIndexOf(')');
        int openIndex = string_77.LastIndexOf('(');
        if (openIndex > 0 && closeIndex > openIndex)
        {
            string_78 = string_77.Substring(openIndex + 1, closeIndex - openIndex - 1);
            string_77 = string_77.Substring(0, openIndex).Trim();
        }
    }
    /// <summary>
    /// Looks up the graph style for the split name and units before storing them in the graph
    /// properties.
    /// </summary>
    private void ApplyNodeText(string name)
    {
        string units;
        SplitSelectionName(name, out name, out units);
        gclass69_0.GetGraphStyle(name, units);
        gclass69_0.Properties.TypeName = name;
        gclass69_0.Properties.Units = units;
    }

    public LocationStyle FindGraphItem(string name)
    {
        return gclass69_0.GetLocationStyle(name);
    }

    /// <summary>
    /// Re-applies the current palette to each child view and grid. If the function tabs are visible
    /// and refresh is not deferred, it calls the tab-change handler so the active tab is redrawn in
    /// the new colours.
    /// </summary>
    public void ReloadAll()
    {
        data.ApplyTheme();
        objFn.RefreshPalette();
        errFn.RefreshPalette();
        storageFn.ApplyTheme();
        EventsManager.RefreshPalette();
        patternCreator.ApplyTheme();
        ConfigureGrid(dgvEvents);
        treatmentPanel.ReapplyPalette();

        dgvEvents.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        idfTab.ApplyPalette();

        if (control4_0.Visible && !mainForm.isRefreshDeferred)
        {
            functionTabs_SelectedTabChanged(null, null);
        }
    }

    /// <summary>
    /// Applies the shared grid palette, then styles the first column from a clone of the header
    /// style: left-aligned, keeping that column's own number format, and frozen so it stays in view
    /// during horizontal scrolling.
    /// </summary>
    internal void ConfigureGrid(System.Windows.Forms.DataGridView grid)
    {
        AppHelpers.ApplyPaletteToGrid(grid);
        if (grid.Columns.Count > 0)
        {
            DataGridViewCellStyle style = grid.ColumnHeadersDefaultCellStyle.Clone();
            style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style.Format = grid.Columns[0].DefaultCellStyle.Format;
            grid.Columns[0].DefaultCellStyle = style;
            grid.Columns[0].Frozen = true;
        }
        
        grid.ScrollBars = ScrollBars.Both;
        grid.DefaultCellStyle.BackColor = mainForm.color_3;
    }

    /// <summary>
    /// Dispatches graph mouse moves. On the IDF tab a left button only sets ScrollFlag. Elsewhere,
    /// and only when the project model has entries, a right drag builds a time range, a left drag
    /// moves the marker or picks a time, and no button updates the cursor and zoom mode.
    /// </summary>
    private void Graph_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.IsIdfTabSelected())
            {
                this.ScrollFlag = (e.Button == MouseButtons.Left);
            }
            else if (this.GetProjectModel() != null && this.GetProjectModel().list_0.Count != 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    this.HandleRightDrag(e);
                }
                else if (e.Button == MouseButtons.Left)
                {
                    this.HandleLeftDrag();
                }
                else
                {
                    this.UpdateCursorForZoom(e);
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            return;
        }
    }
    /// <summary>
    /// Converts pixels x-5 and x+5 to graph X values, giving a 10-pixel window around the pointer.
    /// If MarkerX lies inside that window, zooming is turned off and a west-east resize cursor is
    /// shown, so a left drag moves the marker instead of starting a zoom box.
    /// </summary>
    private void UpdateCursorForZoom(MouseEventArgs e)
    {
        Point lastMouseMove = ((Gigasoft.ProEssentials.CursorUIItems)this.Graph.PeUserInterface.Cursor).LastMouseMove;
        int y = lastMouseMove.Y;
        int subset = 0;
        int x = e.X;
        int pixelX = x - 5;
        double leftX = (double)0;
        double rightX = (double)0;
        double graphY = (double)0;
        ((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref pixelX, ref y, ref leftX, ref graphY, false, false, false);
        pixelX = x + 5;
        ((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref pixelX, ref y, ref rightX, ref graphY, false, false, false);
        double markerX = this.MarkerX;
        if (leftX < markerX && markerX < rightX)
        {
            this.Graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.None;

            this.Graph.Cursor = Cursors.SizeWE;
            if (!this.Graph.Focused)
            {
                this.Graph.Focus();
            }
        }
        else if (leftX >= scaleFactor || scaleFactor >= rightX)
        {
            if (this.Graph.Cursor == Cursors.SizeWE)
            {
                this.Graph.Cursor = Cursors.Default;
            }
            // Zooming is restored according to the chosen zoom style: FullZoom allows both axes,
            // XZoomOnly allows horizontal only, and any other style allows none.
            if (this.gclass69_0.Properties.ZoomStyle == FormGraphProperties.ZoomStyleType.FullZoom)
            {
                this.Graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
            }
            else if (this.gclass69_0.Properties.ZoomStyle == FormGraphProperties.ZoomStyleType.XZoomOnly)
            {
                this.Graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.Horizontal;
            }
            else
            {
                this.Graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.None;
            }
        }
        else
        {
            this.Graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.None;
            this.Graph.Cursor = Cursors.SizeWE;
            if (!this.Graph.Focused)
            {
               // IsBusy on the main form is true only while Focus runs, so focus-change handling
               // sees the form as busy.
               this.mainForm.IsBusy = true;
               this.Graph.Focus();
               this.mainForm.IsBusy = false;
            }
        }
    }

    /// <summary>
    /// During a left drag, either moves the playback marker or, in data edit mode, selects the grid
    /// time under the pointer. The pointer position comes from the graph's LastMouseMove.
    /// </summary>
    private void HandleLeftDrag()
    {
        System.Drawing.Point lastMouseMove;
        int subset = 0;
        double graphX = 0;
        double graphY = 0;
        if (hasPendingSelection && gclass69_0.Properties.Playback == FormGraphProperties.HideShowType.Show)
        {
            lastMouseMove = ((Gigasoft.ProEssentials.CursorUIItems)this.Graph.PeUserInterface.Cursor).LastMouseMove;
            int x = lastMouseMove.X;
            lastMouseMove = ((Gigasoft.ProEssentials.CursorUIItems)this.Graph.PeUserInterface.Cursor).LastMouseMove;
            int y = lastMouseMove.Y;
            ((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref x, ref y, ref graphX, ref graphY, false, false, false);
            this.MarkerX = graphX;
            this.mainForm.SetTimeFromOleDate(graphX);
            int num2;
            AddHideShowAnnotations(out num2);
        }
        else if (this.dataEditMode)
        {
            lastMouseMove = ((Gigasoft.ProEssentials.CursorUIItems)this.Graph.PeUserInterface.Cursor).LastMouseMove;
            int x1 = lastMouseMove.X;
            lastMouseMove = ((Gigasoft.ProEssentials.CursorUIItems)this.Graph.PeUserInterface.Cursor).LastMouseMove;
            int y1 = lastMouseMove.Y;
            // Positions left or right of the graph's width return early, so ScrollFlag is not set
            // for them.
            if (x1 >= 0 && x1 <= this.Graph.Width)
            {
                ((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref x1, ref y1, ref graphX, ref graphY, false, false, false);
                this.data.SelectTimeByDate(graphX);
                if (this.control4_0.SelectedTab as System.Windows.Forms.Control == this.dataTab)
                {
                    this.treatmentPanel.SyncRowToTime(graphX);
                }
                this.Graph.Refresh();
            }
            else
            {
                return;
            }
        }
       
        // ScrollFlag is set after any left drag that reaches here, including when neither branch
        // applied.
        this.ScrollFlag = true;
    }

    /// <summary>
    /// Builds a time range from a right drag. The first event of a drag creates the range and
    /// clears ScrollFlag. The start time then comes from the pixel column in dividerX. Later events
    /// move only the end time to the pointer's X.
    /// </summary>
    private void HandleRightDrag(MouseEventArgs e)
    {
        int num;
        // Variable x holds the pointer's Y coordinate and is passed as the vertical pixel.
        int x = e.Y;
        int subset = 0;
        if (this.gclass65_0 == null)
        {
            this.gclass65_0 = new TimeRange();
            this.ScrollFlag = false;
        }
        double graphX = (double)0;
        double graphY = (double)0;
        if (!this.ScrollFlag)
        {
            this.ScrollFlag = true;
            // ScrollFlag is set before converting, so the start is fixed once per drag. dividerX
            // is passed by ref, so the conversion may write back to the field.
            if (((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref this.dividerX, ref x, ref graphX, ref graphY, false, false, false) > 0)
            {
                this.gclass65_0.StartTime = System.DateTime.FromOADate(graphX);
                this.gclass65_0.ClampStart(this.Graph);
            }
        }
        // IsLocked is set on each right-drag move.
        this.gclass65_0.IsLocked = true;
        // A move that keeps the same X column as the previous event returns here. Vertical-only
        // motion therefore causes no redraw or grid update.
        if (this.firstIndex == e.X)
        {
            return;
        }
        this.firstIndex = e.X;
        num = e.X;
        x = e.Y;
        if (((Gigasoft.ProEssentials.GraphFunctionItems)this.Graph.PeFunction).ConvPixelToGraph(ref subset, ref num, ref x, ref graphX, ref graphY, false, false, false) > 0)
        {
            this.gclass65_0.EndTime = System.DateTime.FromOADate(graphX);
            this.gclass65_0.ClampEnd(this.Graph);
            this.gclass65_0.UpdateValidity();
            // A valid range resets annotationCount to selectionIndex and redraws the range
            // annotations in the primary colour. An invalid range outside the data tab sets
            // selectionIndex back to annotationCount instead.
            if (this.gclass65_0.IsValid)
            {
                this.annotationCount = this.selectionIndex;
                this.AddSeriesAnnotations(this.gclass65_0, this.GetPrimaryColor());
            }
            else if (this.control4_0.SelectedTab as System.Windows.Forms.Control != this.dataTab)
            {
                this.selectionIndex = this.annotationCount;
            }
            this.ResetGraphCursor();
            this.Graph.Refresh();
            this.SelectRowsForRange(this.data.GetGrid(), this.gclass65_0);
        }
    }

    /// <summary>
    /// Selects the grid rows whose times fall in the range and scrolls them into view. Start and
    /// end may be in either order. A null series does nothing. A null, empty or zero-length range
    /// clears the selection, as does a series with no times. Exceptions are only written to the
    /// console.
    /// </summary>
    internal void SelectRowsForRange(SeriesGridView seriesGrid, TimeRange range)
    {
        TimeSeriesType timeSeriesType = (TimeSeriesType)seriesGrid.GetSeries();
        try
        {
            if (timeSeriesType == null)
            {
                return;
            }
            if (range == null)
            {
                seriesGrid.ClearSelection();
                return;
            }

            DateTime c;
            DateTime d;
            if (range.StartTime <= range.EndTime)
            {
                c = range.StartTime;
                d = range.EndTime;
            }
            else
            {
                c = range.EndTime;
                d = range.StartTime;
            }
            if (!(c >= d) && timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
            {

                // BinarySearchIndex gives the first row index for each bound. The end search
                // starts at the start index. num1 is an exclusive upper bound for the loop. If the
                // start index is past the last row, num1 becomes 0 so the selection is cleared
                // below.
                int num = timeSeriesType.BinarySearchIndex(c, 0, timeSeriesType.Time.Length);
                int num1;
                if (num < (int)timeSeriesType.Time.Length)
                {
                    num1 = timeSeriesType.BinarySearchIndex(d, num, timeSeriesType.Time.Length);
                }
                else
                {
                    num1 = 0;
                }
                // When both bounds land on the same row and the range is a StormEvent of the
                // Missing kind, the span is widened by one row on each side, with the lower side
                // kept at 0 or above. Start and end at row 10 then select rows 9 and 10.
                if (num1 == num)
                {
                    DisaggregationEngine.StormEvent _gclass66 = range as DisaggregationEngine.StormEvent;
                    if (_gclass66 != null && _gclass66.DataKind == PCSWMM.Enums.DataType.Missing)
                    {
                        num1++;
                        if (num > 0)
                        {
                            num--;
                        }
                    }
                }
                if (num >= 0 && num1 > num)
                {
                    // SetUpdating(true) is called before selecting the rows one by one and
                    // SetUpdating(false) after the loop.
                    seriesGrid.SetUpdating(true);
                    seriesGrid.ClearSelection();
                    for (int i = num; i < num1; i++)
                    {
                        seriesGrid.Rows[i].Selected = true;
                    }

                    seriesGrid.SetUpdating(false);
                    // height is the number of rows that fit in the grid. A selection shorter than
                    // that is centred. With 20 visible rows and rows 50 to 53 selected, the first
                    // shown row is 50 - (20 - 4) / 2 = 42. The result is then clamped to the valid
                    // row range.
                    int height = seriesGrid.Height / seriesGrid.Rows[0].Height;
                    int fscri = num;
                    if (num1 - fscri < height)
                    {
                        fscri = num - (height - (num1 - num)) / 2;
                    }
                    if (fscri < 0)
                    {
                        fscri = 0;
                    }
                    if (fscri >= seriesGrid.Rows.Count)
                    {
                        fscri = seriesGrid.Rows.Count - 1;
                    }
                    seriesGrid.FirstDisplayedScrollingRowIndex = fscri;
                    // Only for the main data grid: a single selected row updates the selection
                    // annotation from the grid, and any other count resets the graph cursor.
                    if (seriesGrid == data.GetGrid())
                    {
                        if (this.data.GetGrid().SelectedRows != null && this.data.GetGrid().SelectedRows.Count == 1)
                        {
                            TimeRange _gclass65 = range;
                            range = null;
                            UpdateSelectionAnnotation(this.data.GetGrid(), false);
                            range = _gclass65;
                        }
                        else
                        {
                            this.ResetGraphCursor();
                        }

                    }
                }
                else
                {
                    seriesGrid.ClearSelection();
                }
            }
            else
            {
                seriesGrid.ClearSelection();
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    internal bool IsHideShowVisible()
    {
        return gclass69_0.Properties.Playback == FormGraphProperties.HideShowType.Show;
    }

    /// <summary>
    /// Runs only in the Alternate icon mode with gclass113_2 visible. It picks the zoom buttons'
    /// style by width and then places and fits gcontrol7_0.
    /// </summary>
    internal void LayoutCommands()
    {
        if (this.Tab.IconSize != FormMain.ExportMode.Alternate)
        {
            return;
        }
        if (!this.gclass113_2.Visible)
        {
            return;
        }
        // buttonWidth starts as the wider of the two zoom button captions in gclass113_2's font.
        float buttonWidth = AppHelpers.MeasureTextWidth(this.CommandZoomOut.Properties.Text, this.gclass113_2.Font);
        float zoomInWidth = AppHelpers.MeasureTextWidth(this.CommandZoomIn.Properties.Text, this.gclass113_2.Font);
        if (zoomInWidth > buttonWidth)
        {
            buttonWidth = zoomInWidth;
        }

        // The available width is the control width minus 188, a 12-pixel margin and gclass113_1's
        // width. With Width 800 and gclass113_1 200 wide, that is 400.
        zoomInWidth = 188;
        zoomInWidth = (float)this.Width - zoomInWidth - 12f - (float)this.gclass113_1.Width;
        // The width compared is gclass113_2's width, plus the caption width only when the buttons
        // currently show icon and text.
        if (this.CommandZoomIn.Properties.Style == Nevron.UI.WinForm.Controls.CommandStyle.IconAndText)
        {
            buttonWidth = (float)this.gclass113_2.Width + buttonWidth;
        }
        else
        {
            buttonWidth = (float)this.gclass113_2.Width;
        }
        // Both buttons get Icon when that width is below the available width, and IconAndText
        // otherwise.
        if (buttonWidth < zoomInWidth)
        {
            this.CommandZoomOut.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Icon;
            this.CommandZoomIn.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Icon;
        }
        else
        {
            this.CommandZoomIn.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.IconAndText;
            this.CommandZoomOut.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.IconAndText;
        }
        // gcontrol7_0 is placed 6 pixels right of gclass113_1. If it overflows the control, it is
        // narrowed to end 6 pixels before the right edge, but only when more than 10 pixels
        // remain.
        int x = this.gclass113_1.Location.X + this.gclass113_1.Width + 6;
        this.gcontrol7_0.Location = new System.Drawing.Point(x, this.gcontrol7_0.Location.Y);
        if (this.gcontrol7_0.Bounds.Right > this.Width)
        {
            buttonWidth = this.Width - 6 - x;
            if (buttonWidth > 10)
            {
                this.gcontrol7_0.Width = (int)buttonWidth;
            }
        }
    }

    /// <summary>
    /// Each resize stops delayTimer, lays out again, sets the status to Idle and starts the timer
    /// again. Restarting the timer on every event delays its tick until resizing pauses. Nothing
    /// happens until the main form, its draggableTab3 and Tab all exist.
    /// </summary>
    private void GigaChart_Resize(object sender, EventArgs e)
    {
        try
        {
            if (mainForm != null && mainForm.draggableTab3 != null && this.Tab != null)
            {
                delayTimer.Stop();
                this.Tab.RefreshHomeStrip();
                LayoutPanels();
                enum3_0 = ChartStatus.Idle;
                delayTimer.Start();
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Arranges the main areas from the top: header height from gclass113_2, an optional left
    /// panel, the function tab panel at the bottom, and pnlMain filling the space between. It then
    /// lays out the scatter controls, the error label and the time-span box. Errors show a dialog.
    /// </summary>
    private void LayoutPanels()
    {
        try
        {
            if (this.gclass113_2 != null && mainForm != null && this.Parent != null)
            {
                // Height and width start one pixel past the client size, and the x origin starts
                // at -1, so the panels overlap the control's edges by a pixel.
                int clientSize = this.ClientSize.Height + 1;
                int y = this.gclass113_2.Height;
                // The toolbars are laid out again only when the header height differs from
                // gclass113_2's height by more than 3 pixels.
                if (Math.Abs(this.headerPanel.Height - y) > 3)
                {
                    this.headerPanel.LayoutToolbars();
                }
                int width = -1;
                int num = this.ClientSize.Width + 1;
                // While IsBusy is true, the left panel is shown from the header down to the
                // bottom. Its right edge plus the splitter width becomes the x origin for
                // everything else, and CurrentControl is made 2 pixels taller than the panel.
                if (this.IsBusy)
                {
                    this.pnlLeft.Location = new System.Drawing.Point(width, y);
                    width = this.pnlLeft.Bounds.Right + mainForm.OuterSplitterWidth();
                    this.pnlLeft.Height = clientSize - y + 1;
                    this.pnlLeft.Visible = true;
                    this.CurrentControl.Height = this.pnlLeft.Height + 2;
                }
                else
                {
                    this.pnlLeft.Visible = false;
                }
                // When GetHideFunctionPanel is true, the function panel gets its fixed height and
                // sits at the bottom. Otherwise it moves down so only the tab strip's height stays
                // above the bottom edge.
                if (GetHideFunctionPanel())
                {
                    if (this.functionsPanel.Height != GigaChart.FunctionsPanelHeight)
                    {
                        this.functionsPanel.Height = GigaChart.FunctionsPanelHeight;
                    }
                    clientSize = clientSize - this.functionsPanel.Height;
                    this.functionsPanel.Location = new System.Drawing.Point(width, clientSize);
                    this.functionsPanel.Width = num - width;
                    this.functionsPanel.Visible = true;
                    this.gcontrol12_0.Height = this.functionsPanel.Height;
                }
                else
                {
                    clientSize = clientSize - this.control4_0.GetTabStripHeight();
                    this.functionsPanel.Location = new System.Drawing.Point(width, clientSize);
                    this.functionsPanel.Width = num - width;
                }
                this.btnHideFn.Location = new System.Drawing.Point(this.functionsPanel.Width - this.btnHideFn.Width - 4, 4);

                this.control4_0.Size = new System.Drawing.Size(this.functionsPanel.Width - this.control4_0.Location.X, this.functionsPanel.Height - this.control4_0.Location.Y);

                // Adds one pixel so pnlMain overlaps the function panel's top edge.
                clientSize++;
                lblCalibration.Location = new System.Drawing.Point(dgvEvents.Location.X, this.lblScatterType.Location.Y);

                this.pnlMain.Location = new System.Drawing.Point(width, y);
                this.pnlMain.Size = new System.Drawing.Size(num - width, clientSize - y);

                LayoutScatterControls();

                dgvEvents.Location = new System.Drawing.Point(dgvEvents.Location.X, gclass199_0.Bounds.Bottom + 6);
                dgvEvents.Width = ntpScatter.ClientSize.Width - dgvEvents.Location.X - GigaChart.EventGridRightMargin;
                dgvEvents.Height = ntpScatter.ClientSize.Height - dgvEvents.Location.Y - 3;

                // If the scatter label's right edge plus 6 passes the combo's left edge, the combo
                // is moved right and narrowed so its right edge stays where it was.
                width = this.lblScatter.Bounds.Right + 6;
                if (width > this.cmbScatter.Location.X)
                {
                    this.cmbScatter.Width = this.cmbScatter.Bounds.Right - width;
                    this.cmbScatter.Location = new System.Drawing.Point(width, this.cmbScatter.Location.Y);
                }

                if (lblError.Visible)
                {
                    width = (this.pnlMain.Width - lblError.Width) / 2;
                    y = (this.pnlMain.Height - lblError.Height) / 2;
                    lblError.Location = new System.Drawing.Point(width, y);
                }

                this.LayoutTimeSpanBox();

                // While the left mouse button is held during layout, the first visible graph with
                // annotations shown has them hidden and is refreshed. The IDF tab is excluded for
                // the main graph.
                if (!this.IsSelectionSuppressed && !this.control4_0.IsDisposed)
                {
                    if (MouseButtons == System.Windows.Forms.MouseButtons.Left)
                    {
                        if (this.graphScatter.Visible && this.graphScatter.PeAnnotation.Show)
                        {
                            this.graphScatter.PeAnnotation.Show = false;
                            this.graphScatter.PeAnnotation.Graph.Show = false;
                            this.graphScatter.Refresh();
                        }
                        else if (this.Graph.Visible && this.Graph.PeAnnotation.Show && this.control4_0.SelectedTab as System.Windows.Forms.Control != idfTab2)
                        {
                            this.Graph.PeAnnotation.Show = false;
                            this.Graph.PeAnnotation.Graph.Show = false;
                            this.Graph.Refresh();
                        }
                    }
                }
                return;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            return;
        }
    }

    /// <summary>
    /// Places the scatter controls in one row left of barSRTC, which sits at the panel's right edge
    /// inside the tab padding. At each group (type, delta, delta units with gclass199_0) it checks
    /// whether the rest of the row, plus 18 pixels, would reach barSRTC. If so, that group and all
    /// later ones wrap to a second row under cmbScatter and the method returns.
    /// </summary>
    private void LayoutScatterControls()
    {
        this.barSRTC.Location = new System.Drawing.Point(this.pnlMain.Width - this.barSRTC.Width - this.control4_0.TabBorderPadding - this.control4_0.TabWidthPadding, 0);

        int width = this.cmbScatter.Bounds.Right + this.lblScatterType.Width + this.cmbScatterType.Width + 18;
        if (this.barSRTC.Location.X < width)
        {
            // Labels on the second row are 8 pixels below the combo and inputs 6 pixels below, so
            // they line up with the first row.
            this.lblScatterType.Location = new System.Drawing.Point(this.lblScatter.Location.X, this.cmbScatter.Bounds.Bottom + 8);
            this.cmbScatterType.Location = new System.Drawing.Point(this.lblScatterType.Bounds.Right + 6, this.cmbScatter.Bounds.Bottom + 6);

            this.lblDelta.Location = new System.Drawing.Point(this.cmbScatterType.Bounds.Right + 6, this.lblScatterType.Location.Y);
            this.cmbDelta.Location = new System.Drawing.Point(this.lblDelta.Bounds.Right + 6, this.cmbScatterType.Location.Y);
            this.deltaUnitsLabel.Location = new System.Drawing.Point(this.cmbDelta.Bounds.Right + 6, this.lblDelta.Location.Y);
            this.gclass199_0.Location = new System.Drawing.Point(this.deltaUnitsLabel.Bounds.Right + 6, this.cmbDelta.Location.Y);
            return;
        }
        this.lblScatterType.Location = new System.Drawing.Point(this.cmbScatter.Bounds.Right + 6, this.lblScatter.Location.Y);
        this.cmbScatterType.Location = new System.Drawing.Point(this.lblScatterType.Bounds.Right + 6, this.cmbScatter.Location.Y);
        width = this.cmbScatterType.Bounds.Right + this.lblDelta.Width + this.cmbDelta.Width + 18;
        if (this.barSRTC.Location.X < width)
        {
            this.lblDelta.Location = new System.Drawing.Point(this.lblScatter.Location.X, this.cmbScatter.Bounds.Bottom + 8);
            this.cmbDelta.Location = new System.Drawing.Point(this.lblDelta.Bounds.Right + 6, this.cmbScatter.Bounds.Bottom + 6);
            this.deltaUnitsLabel.Location = new System.Drawing.Point(this.cmbDelta.Bounds.Right + 6, this.lblDelta.Location.Y);
            this.gclass199_0.Location = new System.Drawing.Point(this.deltaUnitsLabel.Bounds.Right + 6, this.cmbDelta.Location.Y);
            return;
        }
        this.lblDelta.Location = new System.Drawing.Point(this.cmbScatterType.Bounds.Right + 6, this.lblScatterType.Location.Y);
        this.cmbDelta.Location = new System.Drawing.Point(this.lblDelta.Bounds.Right + 6, this.cmbScatterType.Location.Y);
        width = this.cmbDelta.Bounds.Right + this.deltaUnitsLabel.Width + this.gclass199_0.Width + 18;
        if (this.barSRTC.Location.X < width)
        {
            this.deltaUnitsLabel.Location = new System.Drawing.Point(this.lblScatter.Location.X, this.cmbScatter.Bounds.Bottom + 8);
            this.gclass199_0.Location = new System.Drawing.Point(this.deltaUnitsLabel.Bounds.Right + 6, this.cmbScatter.Bounds.Bottom + 6);
            return;
        }
        this.deltaUnitsLabel.Location = new System.Drawing.Point(this.cmbDelta.Bounds.Right + 6, this.lblScatter.Location.Y);
        this.gclass199_0.Location = new System.Drawing.Point(this.deltaUnitsLabel.Bounds.Right + 6, this.cmbScatter.Location.Y);
    }

    /// <summary>
    /// Places gcontrol7_0 in the header next to the command toolbar and sizes it. In the Alternate
    /// icon mode it sits after gclass113_1, leaving room for the title label below. Otherwise it
    /// sits after gclass113_2 and is centred vertically.
    /// </summary>
    private void LayoutTimeSpanBox()
    {
        if (mainForm == null)
        {
            return;
        }
        int width;
        int height;
        if (this.Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            width = this.gclass113_1.Location.X + this.gclass113_1.Width + 6;
            height = (this.headerPanel.Height - this.gcontrol7_0.Height - 6 - this.titleLabel.Height) / 2;
        }
        else
        {
            width = this.gclass113_2.Location.X + this.gclass113_2.Width + 6;
            height = (this.headerPanel.Height - this.gcontrol7_0.Height) / 2;
        }
        this.gcontrol7_0.Location = new System.Drawing.Point(width, height);
        // When the box overflows and the main form is not minimized, it shrinks to end 6 pixels
        // before the right edge, but only if more than 88 pixels remain. Otherwise it widens to
        // fill that space, capped at PreferredWidth when one is set.
        if (this.gcontrol7_0.Bounds.Right > this.ClientSize.Width - 6 && mainForm.WindowState != FormWindowState.Minimized)
        {
            width = this.ClientSize.Width - 6 - this.gcontrol7_0.Location.X;
            if (width > 88)
            {
                this.gcontrol7_0.Width = width;
            }
        }
        else
        {
            width = this.ClientSize.Width - 6 - this.gcontrol7_0.Location.X;
            if (this.gcontrol7_0.PreferredWidth > 0 && width > this.gcontrol7_0.PreferredWidth)
            {
                width = this.gcontrol7_0.PreferredWidth;
            }
            this.gcontrol7_0.Width = width;
        }
        this.gcontrol7_0.Invalidate();
        // In the Alternate mode the title label is centred under the box, 8 pixels above the
        // header's bottom.
        if (this.Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            width = this.gcontrol7_0.Location.X + (this.gcontrol7_0.Width - this.titleLabel.Width) / 2;
            height = this.headerPanel.Height - 8 - this.titleLabel.Height;
            this.titleLabel.Location = new System.Drawing.Point(width, height);
        }
    }

    /// <summary>
    /// Returns 16 only when the control has a parent of non-zero width, is visible, and that parent
    /// is narrower than narrowWidthThreshold. Every other case returns 32.
    /// </summary>
    internal int GetSidebarWidth()
    {
        if (this.Parent == null)
        {
            return 32;
        }
        if (this.Parent.Width == 0)
        {
            return 32;
        }
        int width = this.Parent.Width;
        if (!base.Visible)
        {
            return 32;
        }
        if (width >= this.narrowWidthThreshold)
        {
            return 32;
        }
        return 16;
    }

    /// <summary>
    /// gridDivisions and bandCount hold the width and height from the last layout. When the size is
    /// unchanged and gclass113_2 already has the requested icon size, nothing is redone. Otherwise
    /// the size is recorded, the large or small command layout is applied, and the panels are laid
    /// out again.
    /// </summary>
    internal void OnIconSizeChanged(FormMain.ExportMode iconSize)
    {
        if (this.Width == this.gridDivisions && this.Height == this.bandCount && this.gclass280_0.gcontrol11_0.IsToolbarIconSize(this.gclass113_2, iconSize))
        {
            return;
        }
        this.bandCount = this.Height;
        this.gridDivisions = this.Width;
        if (iconSize == FormMain.ExportMode.Alternate)
        {
            this.ApplyLargeCommandLayout();
        }
        else
        {
            this.ApplySmallCommandLayout();
        }
        this.LayoutPanels();
    }

}
