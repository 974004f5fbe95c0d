/*
 * Handles mouse interaction on the sensitivity charts and the attribute-tree step that launches a
 * batch of scenario runs. Right-button presses build a time range in gclass65_0, left clicks pick
 * the stored storm event under the cursor, the wheel zooms or pans the x axis, and a middle click
 * resets the zoom. isDragging and SkipSeriesRedraw pass state from mouse-down to mouse-up, and
 * isSaving stops the tree's check handler from re-entering itself. On Next, checked attribute
 * nodes are collected, old .out files are deleted, runs are created and executed in a modal
 * dialog, and the form is then rebuilt from the results.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public partial class FormSensitivity : Form
{
    /// <summary>
    /// Acts only while SkipSeriesRedraw is set, and mouse-up clears it, so it works as a one-shot
    /// gate that other code must raise again. A left press just flags a drag. A right press, when
    /// GraphCommand is checked, fixes the range start once per drag and moves the range end with
    /// each new pixel x. Both ends are clamped to the visible x window, and any error goes to the
    /// shared error dialog.
    /// </summary>
    private void OnGraphMouseDown(object sender, MouseEventArgs e)
    {
        int x;
        int y = e.Y;
        int axis = 0;
        try
        {
            if (!SkipSeriesRedraw)
            {
                return;
            }
            // The sender is cast directly, so this handler must only be wired to Pesgo charts.
            Gigasoft.ProEssentials.Pesgo pesgo = (Gigasoft.ProEssentials.Pesgo) sender;
            double initialX = 0.0;
            double graphY = 0f;
            double graphX = initialX;
            if (e.Button != MouseButtons.Right)
            {
                isDragging = true;
            }
            else
            {
                if (!GraphCommand.Checked)
                {
                    return;
                }
                // The range object is created lazily and kept across presses, so a right-drag that
                // follows a left-click selection reuses and overwrites that event's range.
                if (gclass65_0 == null)
                {
                    gclass65_0 = new TimeRange();
                }
                // The start is computed only when no drag is flagged yet, so repeated runs during
                // one drag keep the first start and only change the end.
                if (!isDragging)
                {
                    isDragging = true;
                    // MaxIterations is passed as the pixel x of the start point. Mouse-up later
                    // compares the release x against this same field to detect a click that did
                    // not move.
                    if (pesgo.PeFunction.ConvPixelToGraph(ref axis, ref MaxIterations, ref y, ref graphX, ref graphY, false, false, false) > 0)
                    {
                        // X values are OLE Automation dates, so chart x numbers convert directly
                        // to DateTime.
                        gclass65_0.StartTime = DateTime.FromOADate(graphX);
                        // When zoom is off the bounds come from the manual axis range, and when
                        // zoomed they come from the zoom window. Either way the point cannot fall
                        // outside what is drawn.
                        if (!pesgo.PeGrid.Zoom.Mode)
                        {
                            if (gclass65_0.StartTime.ToOADate() < pesgo.PeGrid.Configure.ManualMinX)
                            {
                                gclass65_0.StartTime = DateTime.FromOADate(pesgo.PeGrid.Configure.ManualMinX);
                            }
                            if (gclass65_0.StartTime.ToOADate() > pesgo.PeGrid.Configure.ManualMaxX)
                            {
                                gclass65_0.StartTime = DateTime.FromOADate(pesgo.PeGrid.Configure.ManualMaxX);
                            }
                        }
                        else
                        {
                            if (gclass65_0.StartTime.ToOADate() < pesgo.PeGrid.Zoom.MinX)
                            {
                                gclass65_0.StartTime = DateTime.FromOADate(pesgo.PeGrid.Zoom.MinX);
                            }
                            if (gclass65_0.StartTime.ToOADate() > pesgo.PeGrid.Zoom.MaxX)
                            {
                                gclass65_0.StartTime = DateTime.FromOADate(pesgo.PeGrid.Zoom.MaxX);
                            }
                        }
                    }
                }
                // Locking marks the range as being edited. Mouse-up unlocks it after a right
                // release.
                gclass65_0.IsLocked = true;
                // IterationCount keeps the last pixel x that was handled, so the end is recomputed
                // and the chart redrawn only when the cursor has moved horizontally.
                if (IterationCount != e.X)
                {
                    IterationCount = e.X;
                    x = e.X;
                    y = e.Y;
                    if (pesgo.PeFunction.ConvPixelToGraph(ref axis, ref x, ref y, ref graphX, ref graphY, false, false, false) > 0)
                    {
                        gclass65_0.EndTime = DateTime.FromOADate(graphX);
                        if (!pesgo.PeGrid.Zoom.Mode)
                        {
                            if (gclass65_0.EndTime.ToOADate() < pesgo.PeGrid.Configure.ManualMinX)
                            {
                                gclass65_0.EndTime = DateTime.FromOADate(pesgo.PeGrid.Configure.ManualMinX);
                            }
                            if (gclass65_0.EndTime.ToOADate() > pesgo.PeGrid.Configure.ManualMaxX)
                            {
                                gclass65_0.EndTime = DateTime.FromOADate(pesgo.PeGrid.Configure.ManualMaxX);
                            }
                        }
                        else
                        {
                            if (gclass65_0.EndTime.ToOADate() < pesgo.PeGrid.Zoom.MinX)
                            {
                                gclass65_0.EndTime = DateTime.FromOADate(pesgo.PeGrid.Zoom.MinX);
                            }
                            if (gclass65_0.EndTime.ToOADate() > pesgo.PeGrid.Zoom.MaxX)
                            {
                                gclass65_0.EndTime = DateTime.FromOADate(pesgo.PeGrid.Zoom.MaxX);
                            }
                        }
                        // Annotations are rebuilt from scratch, so the stored events and the
                        // updated range are all redrawn before the chart refresh.
                        SensitivityChartPanel panel = this.FindChartOf(pesgo);
                        this.RedrawAnnotations(panel);
                        if (panel != null)
                        {
                            panel.PrimaryChart?.Refresh();
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Ends a press. A left release with no drag flagged selects the event under the cursor. After
    /// either button, the panel and whichever function tab is open (objective or error) are
    /// refreshed. A right release within two pixels of the press x discards the current range and
    /// deselects its row.
    /// </summary>
    private void OnGraphMouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            // Clearing this gate disables the mouse-down logic until something sets it again.
            this.SkipSeriesRedraw = false;
            Gigasoft.ProEssentials.Pesgo pesgo = (Gigasoft.ProEssentials.Pesgo) sender;
            SensitivityChartPanel panel = this.FindChartOf(pesgo);
            if (panel != null)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Selection and refresh apply only in the ScaleUnit.Value0 view. The drag flag
                    // is still cleared in every view.
                    if (panel.GetViewMode() == ScaleUnit.Value0)
                    {
                        if (!this.isDragging)
                        {
                            this.SelectEventAt(panel, new Point(e.X, e.Y));
                        }
                        this.RefreshGraphPanel(panel, false);
                        if (this.control4_0.SelectedTab == this.ntpObjFn)
                        {
                            this.UpdateObjectiveFunctionChart(panel);
                        }
                        else if (this.control4_0.SelectedTab == this.ntpErrFn)
                        {
                            this.UpdateErrorFunctionChart(panel);
                        }
                    }
                    this.isDragging = false;
                }
                else
                {
                    this.isDragging = false;
                    if (e.Button == MouseButtons.Right && panel.GetViewMode() == ScaleUnit.Value0)
                    {
                        // The bounds are exclusive on both sides. For a press at x=200 the release
                        // must be 198 to 202, so 197 and 203 keep the range.
                        if ((e.X < (this.MaxIterations + 3)) && (e.X > (this.MaxIterations - 3)))
                        {
                            if (this.gclass65_0 != null)
                            {
                                this.eventsManager.DeselectRowByName(this.gclass65_0.Label);
                            }
                            this.gclass65_0 = null;
                        }
                        // A range that survives the release is unlocked so it is no longer treated
                        // as being dragged.
                        if (this.gclass65_0 != null)
                        {
                            this.gclass65_0.IsLocked = false;
                        }
                        this.RefreshGraphPanel(panel, false);
                        if (this.control4_0.SelectedTab == this.ntpObjFn)
                        {
                            this.UpdateObjectiveFunctionChart(panel);
                        }
                        else if (this.control4_0.SelectedTab == this.ntpErrFn)
                        {
                            this.UpdateErrorFunctionChart(panel);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Converts the click pixel to an x value and finds the first selected storm event whose span
    /// contains it strictly. That event's original times and label become the current range, and
    /// the matching grid row is selected. A click on an exact boundary or outside every event
    /// leaves the range unchanged.
    /// </summary>
    private void SelectEventAt(SensitivityChartPanel panel, Point point)
    {
        if (panel != null)
        {
            if (panel.GetViewMode() == ScaleUnit.Value0)
            {
                int x = point.X;
                int y = point.Y;
                int axis = 0;
                double graphX = 0.0;
                double graphY = 0.0;
                panel.PrimaryChart.PeFunction.ConvPixelToGraph(ref axis, ref x, ref y, ref graphX, ref graphY, false, false, false);
                foreach (DisaggregationEngine.StormEvent stormEvent in this.eventsManager.selectedEvents)
                {
                    DateTime start;
                    DateTime end;
                    if (stormEvent == null)
                    {
                        continue;
                    }
                    // Events stored with the end before the start are swapped only for the hit
                    // test. The range still copies the raw StartTime and EndTime.
                    if (stormEvent.EndTime < stormEvent.StartTime)
                    {
                        start = stormEvent.EndTime;
                        end = stormEvent.StartTime;
                    }
                    else
                    {
                        start = stormEvent.StartTime;
                        end = stormEvent.EndTime;
                    }
                    // For an event spanning OA dates 45000 to 45001, x=45000.5 matches, while
                    // 45000 or 45001 do not.
                    if ((graphX > start.ToOADate()) && !(graphX >= end.ToOADate()))
                    {
                        this.gclass65_0 = new TimeRange();
                        this.gclass65_0.StartTime = stormEvent.StartTime;
                        this.gclass65_0.EndTime = stormEvent.EndTime;
                        this.gclass65_0.Label = stormEvent.Label;
                        this.RedrawAnnotations(panel);
                        if (panel != null)
                        {
                            panel.PrimaryChart?.Refresh();
                        }
                        this.eventsManager.SelectEventRow(null, stormEvent.Label, false);
                        // Only the first matching event is used, even when events overlap.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every annotation on the primary chart. It clears both annotation kinds, restarts
    /// the running index at -1, and then adds range annotations, each call advancing the index by
    /// ref. Stored events are drawn in the graph's event colour, and the current range is drawn
    /// last in the primary colour.
    /// </summary>
    private void RedrawAnnotations(SensitivityChartPanel panel)
    {
        if (panel != null)
        {
            GigaChart.ClearGraphAnnotations(panel.PrimaryChart);
            GigaChart.ClearLineAnnotations(panel.PrimaryChart);
            this.AnnotationIndex = -1;
            // Only the ScaleUnit.Value0 view gets annotations. In other views the chart is just
            // left cleared.
            if (panel.GetViewMode() == ScaleUnit.Value0)
            {
                if (this.MainForm.Graph.HasEvents)
                {
                    // 100 or more selected events are not drawn. A message is shown instead,
                    // although the current range below is still added.
                    if (this.eventsManager.selectedEvents.Count < 100)
                    {
                        // When nothing is selected but events exist, the event grid is refreshed
                        // before the loop reads selectedEvents.
                        if ((this.eventsManager.selectedEvents.Count == 0) && (this.eventsManager.EventCount() > 0))
                        {
                            this.eventsManager.RefreshEventGrid();
                        }
                        foreach (DisaggregationEngine.StormEvent stormEvent in this.eventsManager.selectedEvents)
                        {
                            GigaChart.AddRangeAnnotations(panel.PrimaryChart, ref this.AnnotationIndex, 1, stormEvent, this.MainForm.Graph.EventColor, true, false);
                        }
                    }
                    else
                    {
                        FormMessage.ShowTextWithIcon(EventsManager.NoGroupLabel(), MessageBoxIcon.Asterisk);
                    }
                }
                // Annotations are placed behind the plotted data.
                panel.PrimaryChart.PeAnnotation.InFront = false;
                GigaChart.AddRangeAnnotations(panel.PrimaryChart, ref this.AnnotationIndex, 1, this.gclass65_0, this.MainForm.Graph.GetPrimaryColor(), true, false);
            }
        }
    }

    /// <summary>
    /// Resets the zoom only for the middle button; other buttons are ignored here.
    /// </summary>
    private void OnGraphMiddleClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Middle)
        {
            this.ResetZoom();
        }
    }

    /// <summary>
    /// In the ScaleUnit.Value1 view only the library zoom is undone. In the Value0 view the zoom
    /// window is also set to 0..100 and the subset data is replotted. The mouse-wheel handler
    /// treats those two numbers as "no zoom" and replaces them with the data extent.
    /// </summary>
    public void ResetZoom()
    {
        try
        {
            SensitivityChartPanel panel = this.GetSelectedPanel();
            if ((panel != null) && (panel.GetViewMode() == ScaleUnit.Value1))
            {
                panel.PrimaryChart.PeFunction.UndoZoom();
            }
            else if ((panel != null) && (panel.GetViewMode() == ScaleUnit.Value0))
            {
                panel.PrimaryChart.PeFunction.UndoZoom();
                panel.PrimaryChart.PeGrid.Zoom.MaxX = 100.0;
                panel.PrimaryChart.PeGrid.Zoom.MinX = 0.0;
                this.PlotSubsetData(panel, false);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Zooms the x axis by half the current window per wheel notch, keeping the cursor's relative
    /// position fixed, or pans by half a window when Shift is held. It does nothing when
    /// FunctionTypes is empty. The new window is clamped to the data extent, zoom mode is turned
    /// off once the full extent is shown, and all views are refreshed only if the window changed.
    /// </summary>
    private void OnGraphMouseWheel(object sender, MouseEventArgs e)
    {
        double bound;
        double newMin;
        Gigasoft.ProEssentials.Pesgo pesgo = (Gigasoft.ProEssentials.Pesgo) sender;
        if (this.FunctionTypes.Count != 0)
        {
            int axis = 0;
            int pixelX = e.X;
            int pixelY = e.Y;
            double graphX = 0.0;
            double graphY = 0.0;
            bool shiftPressed = Control.ModifierKeys == Keys.Shift;
            pesgo.PeFunction.ConvPixelToGraph(ref axis, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, false);
            // The data extent is taken from each row's first and last x, so rows are read as
            // ordered by x.
            int upperBound = pesgo.PeData.Xii.GetUpperBound(1);
            double dataMax = pesgo.PeData.Xii[0, upperBound];
            double dataMin = pesgo.PeData.Xii[0, 0];
            for (int i = 0; i < pesgo.PeData.Xii.GetLength(0); i++)
            {
                upperBound = pesgo.PeData.Xii.GetUpperBound(1);
                bound = pesgo.PeData.Xii[i, upperBound];
                if (bound > dataMax)
                {
                    dataMax = bound;
                }
                bound = pesgo.PeData.Xii[i, 0];
                if (bound < dataMin)
                {
                    dataMin = bound;
                }
            }
            double zoomMax = pesgo.PeGrid.Zoom.MaxX;
            // 100 and 0 are the values ResetZoom writes, so they count as unset here and fall back
            // to the data extent, as do bounds already outside it.
            if ((zoomMax == 100.0) || (zoomMax > dataMax))
            {
                zoomMax = dataMax;
            }
            double zoomMin = pesgo.PeGrid.Zoom.MinX;
            if ((zoomMin == 0.0) || (zoomMin < dataMin))
            {
                zoomMin = dataMin;
            }
            // Only the sign of Delta is used, so a wheel movement of any size is one step. Forward
            // gives +1 and zooms in; backward gives -1 and zooms out.
            double step = Math.Abs(e.Delta) / e.Delta;
            step = (step * (zoomMax - zoomMin)) / 2.0;
            // Shift pans by the step. Near the data edge the far bound is held instead, so the
            // window grows toward that edge rather than sliding past it.
            if (shiftPressed)
            {
                if (step > 0.0)
                {
                    bound = zoomMax + step;
                    if (bound < dataMax)
                    {
                        newMin = zoomMin + step;
                    }
                    else
                    {
                        newMin = zoomMin;
                    }
                }
                else
                {
                    newMin = zoomMin + step;
                    if (newMin > dataMin)
                    {
                        bound = zoomMax + step;
                    }
                    else
                    {
                        bound = zoomMax;
                    }
                }
            }
            else if (graphX < zoomMin)
            {
                newMin = zoomMin;
                bound = zoomMax - step;
            }
            else if (graphX > zoomMax)
            {
                newMin = zoomMin + step;
                bound = zoomMax;
            }
            else
            {
                // Worked example: window 10..110, cursor at 60, forward notch. The step is 50 and
                // the ratio is 0.5, so the new window is 35..85, half as wide and still centred on
                // 60.
                double ratio = (graphX - zoomMin) / (zoomMax - zoomMin);
                bound = zoomMax - (step * (1.0 - ratio));
                newMin = zoomMin + (step * ratio);
            }
            if (bound > dataMax)
            {
                bound = dataMax;
            }
            if (newMin < dataMin)
            {
                newMin = dataMin;
            }
            // When both ends reach the data extent the zoom is switched off, so the chart shows
            // its manual range again.
            if ((newMin == dataMin) && (bound == dataMax))
            {
                pesgo.PeGrid.Zoom.Mode = false;
            }
            else
            {
                pesgo.PeGrid.Zoom.Mode = true;
            }
            pesgo.PeUserInterface.Scrollbar.MouseWheelFunction = Gigasoft.ProEssentials.Enums.MouseWheelFunction.HorizontalZoom;
            // A window that collapsed or inverted is ignored, and an unchanged window skips the
            // costly full refresh.
            if (bound > newMin)
            {
                if ((bound != zoomMax) || (newMin != zoomMin))
                {
                    pesgo.PeGrid.Zoom.MaxX = bound;
                    pesgo.PeGrid.Zoom.MinX = newMin;
                    this.RefreshAllViews(false);
                }
            }
        }
    }

    /// <summary>
    /// Copies the two current flags into their backup fields.
    /// </summary>
    private void SaveFlags()
    {
        this.RedrawOnChange = IsUnitsMetric;
        this.backupObservedFlag = IsEventSelected;
    }

    /// <summary>
    /// Returns the comma-separated items after key, skipping one separator character after the key
    /// and dropping the final character of the text. For key "Names" and text "Names=[a,b,,c]" this
    /// yields a, b and c, with empty items removed. Empty text, text without the key, or text too
    /// short to cut (such as the bare key) gives an empty array, because the exception is
    /// swallowed.
    /// </summary>
    internal static string[] ParseListValue(string key, string text)
    {
        List<string> list = new List<string>();
        try
        {
            if (!string.IsNullOrEmpty(text) && text.StartsWith(key))
            {
                string listText = text.Substring(key.Length + 1);
                return listText.Substring(0, listText.Length - 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        catch
        {
        }
        return list.ToArray();
    }

    /// <summary>
    /// Keeps the three-level attribute tree consistent after a user check. A root pushes its state
    /// to all children and grandchildren. A child pushes its state down and sets its parent to
    /// checked if any sibling is checked. A grandchild updates its parent and grandparent the same
    /// way. Next is then enabled only while some root is checked, and the summary is refreshed.
    /// </summary>
    private void lstAttributes_AfterCheck(object sender, TreeViewEventArgs e)
    {
        try
        {
            // Setting Checked in code raises AfterCheck again, so each programmatic change is
            // wrapped in isSaving to stop that nested call from cascading.
            if (!this.isSaving)
            {
                TreeNode node = e.Node;
                if (node.Level == 0)
                {
                    IEnumerator enumerator = node.Nodes.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            TreeNode current = (TreeNode) enumerator.Current;
                            this.isSaving = true;
                            current.Checked = node.Checked;
                            this.isSaving = false;
                            if (current.Nodes.Count > 0)
                            {
                                IEnumerator enumerator2 = current.Nodes.GetEnumerator();
                                try
                                {
                                    while (enumerator2.MoveNext())
                                    {
                                        TreeNode grandChild = (TreeNode) enumerator2.Current;
                                        this.isSaving = true;
                                        grandChild.Checked = node.Checked;
                                        this.isSaving = false;
                                    }
                                }
                                finally
                                {
                                    if (enumerator2 is IDisposable)
                                    {
                                        (enumerator2 as IDisposable).Dispose();
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator is IDisposable)
                        {
                            (enumerator as IDisposable).Dispose();
                        }
                    }
                }
                else if (node.Level == 1)
                {
                    // Unchecking the last checked child unchecks the parent, and checking any
                    // child checks it.
                    IEnumerator enumerator3;
                    bool flag = false;
                    TreeNode parent = node.Parent;
                    IEnumerator enumerator4 = parent.Nodes.GetEnumerator();
                    try
                    {
                        while (enumerator4.MoveNext())
                        {
                            if (((TreeNode) enumerator4.Current).Checked)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator4 is IDisposable)
                        {
                            (enumerator4 as IDisposable).Dispose();
                        }
                    }
                    this.isSaving = true;
                    parent.Checked = flag;
                    this.isSaving = false;
                    if (node.Nodes.Count > 0)
                    {
                        enumerator3 = node.Nodes.GetEnumerator();
                        try
                        {
                            while (enumerator3.MoveNext())
                            {
                                TreeNode child = (TreeNode) enumerator3.Current;
                                this.isSaving = true;
                                child.Checked = node.Checked;
                                this.isSaving = false;
                            }
                        }
                        finally
                        {
                            if (enumerator3 is IDisposable)
                            {
                                (enumerator3 as IDisposable).Dispose();
                            }
                        }
                    }
                }
                else if (node.Level == 2)
                {
                    IEnumerator enumerator5;
                    bool flag2 = false;
                    TreeNode parentNode = node.Parent;
                    enumerator5 = parentNode.Nodes.GetEnumerator();
                    try
                    {
                        while (enumerator5.MoveNext())
                        {
                            if (((TreeNode) enumerator5.Current).Checked)
                            {
                                flag2 = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator5 is IDisposable)
                        {
                            (enumerator5 as IDisposable).Dispose();
                        }
                    }
                    this.isSaving = true;
                    parentNode.Checked = flag2;
                    this.isSaving = false;
                    // The grandparent is reconsidered after the parent has been updated, so a
                    // change at the bottom can uncheck a root.
                    flag2 = false;
                    TreeNode grandParent = parentNode.Parent;
                    enumerator5 = grandParent.Nodes.GetEnumerator();
                    try
                    {
                        while (enumerator5.MoveNext())
                        {
                            if (((TreeNode) enumerator5.Current).Checked)
                            {
                                flag2 = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator5 is IDisposable)
                        {
                            (enumerator5 as IDisposable).Dispose();
                        }
                    }
                    this.isSaving = true;
                    grandParent.Checked = flag2;
                    this.isSaving = false;
                }
                // Next needs at least one checked root. CollectCheckedNodes only descends into
                // checked roots, so without one the run list would be empty.
                bool flag3 = false;
                IEnumerator enumerator6 = this.lstAttributes.Nodes.GetEnumerator();
                try
                {
                    while (enumerator6.MoveNext())
                    {
                        if (((TreeNode) enumerator6.Current).Checked)
                        {
                            flag3 = true;
                            break;
                        }
                    }
                }
                finally
                {
                    if (enumerator6 is IDisposable)
                    {
                        (enumerator6 as IDisposable).Dispose();
                    }
                }
                this.btnNext.Enabled = flag3;
                this.UpdateSummary();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// When the button shows the localized finish text it just closes the form. Otherwise it runs
    /// the whole batch. The order matters: checked nodes are read first, old outputs are deleted
    /// before new runs, runs are created before they are executed, and results are refreshed,
    /// layout rebuilt and the log saved only after the run dialog closes.
    /// </summary>
    private void btnNext_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.btnNext.Text == Localizer2.GetLocalizedName("66"))
            {
                this.Close();
            }
            else
            {
                List<TreeNode> attributes = this.CollectCheckedNodes();
                IsLoadingSettings = this.chkObservedOnly.Checked;
                // The observed-only filter applies only when its checkbox is both enabled and
                // checked. LoadProjectTree disables it when no names are selected.
                this.ChartOptions.isDirty = this.chkObservedOnly.Enabled && this.chkObservedOnly.Checked;
                if (this.ChartOptions.isDirty)
                {
                    this.FilterTreeCommand.Checked = true;
                    this.ResetProjectTree();
                }
                this.DeleteOutputFiles();
                this.ChartOptions.CreateRuns(attributes, this.GetRealizationFactor());
                this.RunScenarios();
                this.ChartOptions.RefreshRuns();
                this.InitFileTypes();
                this.InitializeLayout();
                this.MainForm.RefreshAttributesAsync();
                this.ChartOptions.SaveLog();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Runs the batch in a modal FormRunScenario. MainForm's scenario list and its two run flags
    /// are swapped for the batch and put back in the finally block, so the main form's state is
    /// restored even when a run throws.
    /// </summary>
    private void RunScenarios()
    {
        List<ProjectScenario> savedScenarios = this.MainForm.gclass1_0.list_0;
        bool wasPending = this.MainForm.IsScenarioPending;
        bool savedFlag = this.MainForm.isServingRemoteRun;
        this.MainForm.IsScenarioPending = true;
        this.MainForm.isServingRemoteRun = false;
        try
        {
            List<int> list = this.BuildScenarioList();
            // The prompt runs before the dialog is built, and the dialog title depends on
            // IsScenarioRunning as it stands after the prompt.
            this.MainForm.PromptSerialRun();
            FormRunScenario scenario = new FormRunScenario(this.MainForm, list, false);
            if (this.MainForm.IsScenarioRunning)
            {
                scenario.Text = Localizer2.GetLocalizedString("6269");
            }
            else
            {
                scenario.Text = Localizer2.GetLocalizedString("6270");
            }
            scenario.ShowDialog();
            scenario.Dispose();
            DeleteTestOutputs(this.MainForm.gclass1_0, true);
        }
        finally
        {
            // BuildScenarioList replaced list_0 with a new list, so this clears that temporary
            // list, not the saved one, before the saved list is put back.
            this.MainForm.gclass1_0.list_0.Clear();
            this.MainForm.gclass1_0.list_0 = null;
            this.MainForm.gclass1_0.list_0 = savedScenarios;
            this.MainForm.IsScenarioPending = wasPending;
            this.MainForm.isServingRemoteRun = savedFlag;
        }
    }

    /// <summary>
    /// Installs a fresh empty list_0 on MainForm and returns the run ids from ChartOptions. When
    /// method_19 returns false, one extra ProjectScenario built from string_108 is appended, and
    /// its id is the list's count before the add, which is 0 on the fresh list.
    /// </summary>
    private List<int> BuildScenarioList()
    {
        this.MainForm.gclass1_0.list_0 = new List<ProjectScenario>();
        List<int> list = this.ChartOptions.GetRunIds();
        if (!this.MainForm.gclass1_0.method_19())
        {
            list.Add(this.MainForm.gclass1_0.list_0.Count);
            this.MainForm.gclass1_0.list_0.Add(new ProjectScenario(this.MainForm.gclass1_0.string_108, false));
        }
        return list;
    }

    /// <summary>
    /// Deletes every .out file directly in the string_106 directory; subdirectories are not
    /// searched. The directory must exist, or GetFiles throws to the caller's error dialog.
    /// </summary>
    private void DeleteOutputFiles()
    {
        string[] files = Directory.GetFiles(this.MainForm.gclass1_0.string_106, "*.out");
        for (int i = 0; i < files.Length; i++)
        {
            if (File.Exists(files[i]))
            {
                File.Delete(files[i]);
            }
        }
    }

    /// <summary>
    /// Returns the leaf attributes that are checked along their whole path: a checked child with no
    /// children, or a checked grandchild under a checked child, both under a checked root. Each
    /// path is recorded in attributeIndexByName as "root,child" or "root,child,grandchild" with
    /// value 0, and a repeated path is added to the list but not to the map again.
    /// </summary>
    private List<TreeNode> CollectCheckedNodes()
    {
        string str;
        int count = 0;
        List<TreeNode> list = new List<TreeNode>();
        attributeIndexByName.Clear();
        foreach (TreeNode node in this.lstAttributes.Nodes)
        {
            if (node.Checked)
            {
                foreach (TreeNode node2 in node.Nodes)
                {
                    if (node2.Checked)
                    {
                        if (node2.Nodes.Count == 0)
                        {
                            count++;
                            list.Add(node2);
                            str = string.Format("{0},{1}", node.Text, node2.Text);
                            if (!attributeIndexByName.ContainsKey(str))
                            {
                                attributeIndexByName.Add(str, 0);
                            }
                            continue;
                        }
                        foreach (TreeNode node4 in node2.Nodes)
                        {
                            if (node4.Checked)
                            {
                                count++;
                                list.Add(node4);
                                str = string.Format("{0},{1},{2}", node.Text, node2.Text, node4.Text);
                                if (!attributeIndexByName.ContainsKey(str))
                                {
                                    attributeIndexByName.Add(str, 0);
                                }
                            }
                        }
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Records the selected file and creates a fresh input FileType that holds one General function
    /// using this form's extension.
    /// </summary>
    private void InitFileTypes()
    {
        this.inputFileType = this.MainForm.GetContext().GetSelectedFile();
        this.InputFile = FileType.FromPath(null);
        this.InputFile.GetOrAddFunction("General", GetExtension(), string.Empty);
    }

    /// <summary>
    /// Loads the selected file into tvwProject and fails with a message unless that produces
    /// exactly one root. Otherwise it fills and filters the source tree and sets the command and
    /// checkbox states from whether any names are selected. It returns true in both of those cases.
    /// </summary>
    private bool LoadProjectTree()
    {
        this.MainForm.Graph.AddFileNode(this.tvwProject, this.MainForm.GetContext().GetSelectedFile(), true);
        if (this.tvwProject.Nodes.Count != 1)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6272"), MessageBoxIcon.Hand);
            return false;
        }
        this.ChartOptions.LoadSourceTree(this.tvwProject);
        this.ResetImageKeys();
        this.ChartOptions.FilterTree();
        bool hasSelection = this.ChartOptions.HasSelectedNames;
        this.ApplyCommand3.Enabled = hasSelection;
        this.FilterTreeCommand.Enabled = hasSelection;
        this.BackStepCommand.Enabled = hasSelection;
        // With no selected names the back-step and filter commands are also unchecked, not just
        // disabled, and the observed-only box is cleared so btnNext_Click cannot apply it.
        if (!this.ChartOptions.HasSelectedNames)
        {
            this.BackStepCommand.Checked = false;
            this.FilterTreeCommand.Checked = false;
        }
        if (this.ChartOptions.HasSelectedNames)
        {
            this.chkObservedOnly.Enabled = true;
            return true;
        }
        this.chkObservedOnly.Enabled = false;
        this.chkObservedOnly.Checked = false;
        return true;
    }

    /// <summary>
    /// Resets the icon of every fourth-level node marked Selected back to Unselected. Nodes at
    /// other depths are not touched.
    /// </summary>
    private void ResetImageKeys()
    {
        foreach (TreeNode node in this.tvwProject.Nodes)
        {
            foreach (TreeNode node2 in node.Nodes)
            {
                foreach (TreeNode node3 in node2.Nodes)
                {
                    foreach (TreeNode node4 in node3.Nodes)
                    {
                        if (node4.ImageKey == "Selected")
                        {
                            node4.ImageKey = "Unselected";
                            node4.SelectedImageKey = "Unselected";
                        }
                    }
                }
            }
        }
    }
}
