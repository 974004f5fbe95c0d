/*
 * Manages a chart user control with four jobs: loading storm events for a station, wheel zooming
 * on the main graph and the two scatter charts, keeping back and forward zoom history, and
 * rebuilding the scatter plot from the chosen scatter type and events. Zoom history has two
 * separate lists. envelopeList with index envelopeStart serves the main graph, and
 * envelopeListSecondary with envelopeEnd serves the scatter tab. IsScatterTabSelected picks which
 * list every history method works on. PushZoomHistory records the current window, ZoomBack and
 * ZoomForward only move the index, and ApplyZoomHistory clamps that index and writes the stored
 * bounds back to the chart. Most tab-specific refreshes do nothing unless their tab is the one
 * selected in control4_0.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

/// <summary>
/// Pro-Essentials control wrapper
/// </summary>
public partial class GigaChart : UserControl, IProjectProvider, IListHost, IFavoriteStore
{
    /// <summary>
    /// Loads the saved events for a station into EventsManager. When displayScatter is true,
    /// existing events are cleared first and the charts are redrawn afterwards. When it is false,
    /// events are merged silently with nothing redrawn.
    /// </summary>
    internal void SelectEventsByName(string stationIndex, bool displayScatter)
    {
        if (displayScatter)
        {
            EventsManager.ClearAllEvents();
        }
        List<DisaggregationEngine.StormEvent> periodItems = EventsFile.Load(stationIndex, EventsManager.EventGroups);
        // The station is recorded even when the file yields no events, so it changes before the
        // early return below.
        mainForm.ModelBridge.string_7 = stationIndex;
        // With no events loaded, the message appears only in the interactive (displayScatter)
        // case. Either way nothing is renumbered or selected.
        if (periodItems.Count == 0)
        {
            if (displayScatter)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4580"), MessageBoxIcon.Asterisk);
            }
            return;
        }
        for (int j = 0; j < periodItems.Count; j++)
        {
            EventsManager.AddOrReplaceEvent(periodItems[j]);
        }
        // Renumbering runs once after all events are added rather than per event. The last
        // argument tells it whether the events tab is the one showing.
        EventsManager.RenumberEvents(null, true, control4_0.SelectedTab == ntpEvents);
        EventsManager.SelectCurrentSeries();
        if (displayScatter)
        {
            Redraw(false);
            // The scatter plot depends on the event list, so it is rebuilt only if its tab is
            // visible.
            if (IsScatterTabSelected())
            {
                RefreshScatterPlot(true);
            }
        }
    }

    /// <summary>
    /// Refreshes command enabled states just before the popup opens. Any failure goes to an error
    /// dialog instead of escaping the event handler.
    /// </summary>
    private void CommandOpen_Popup(object sender, CommandEventArgs e)
    {
        try
        {
            UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Builds a storm event from a time range and writes the normalized times back into that same
    /// range, so the caller's range ends up matching the event.
    /// </summary>
    internal DisaggregationEngine.StormEvent CreateEventFromRange(TimeRange graphClass3)
    {
        DisaggregationEngine.StormEvent graphTabSelection = new DisaggregationEngine.StormEvent
        {
            Label = graphClass3.Label,
            StartTime = graphClass3.StartTime,
            EndTime = graphClass3.EndTime
        };
        // A reversed range is swapped before use. For example, start 14:00 and end 12:00 becomes
        // 12:00 to 14:00, with a two-hour Duration.
        if (graphTabSelection.EndTime < graphTabSelection.StartTime)
        {
            DateTime dateTime = graphTabSelection.StartTime;
            graphTabSelection.StartTime = graphTabSelection.EndTime;
            graphTabSelection.EndTime = dateTime;
        }
        // Duration is computed from the times before NormalizeEventTimes runs, and it is not
        // recomputed afterwards.
        graphTabSelection.Duration = graphTabSelection.EndTime - graphTabSelection.StartTime;
        EventsManager.NormalizeEventTimes(graphTabSelection);
        graphClass3.StartTime = graphTabSelection.StartTime;
        graphClass3.EndTime = graphTabSelection.EndTime;
        return graphTabSelection;
    }

    /// <summary>
    /// Clears every selection: each file in list_0 is visited with SelectFileAt and has its
    /// selection cleared, and then the list control, the stored index and the IDF tab are reset.
    /// </summary>
    private void CommandHelp_Click(object sender, CommandEventArgs e)
    {
        try
        {
            for (int j = 0; j < GetProjectModel().list_0.Count; j++)
            {
                SelectFileAt(j);
                // The null-conditional skips entries in list_0 that are null, but SelectFileAt is
                // still called for those positions.
                GetProjectModel().list_0[j]?.ClearSelection();
            }
            gcontrol7_0.SelectedIndex(-1);
            gcontrol7_0.Refresh();
            lastSelectedIndex = -1;
            if (idfTab != null)
            {
                idfTab.ClearSelections();
            }
            // A call with a null sender clears selections without redrawing. Only a real UI event
            // triggers RefreshView.
            if (sender != null)
            {
                RefreshView(true);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Routes a wheel event to the zoom routine of whichever chart raised it. Wheel events from any
    /// other control are ignored.
    /// </summary>
    internal void OnChartMouseWheel(object sender, MouseEventArgs e)
    {
        if (sender == Graph)
        {
            ZoomGraphOnWheel(e);
        }
        else if (sender == SecondaryChart)
        {
            ZoomScatterOnWheel(e, SecondaryChart);
        }
        else if (sender == graphScatter)
        {
            ZoomScatterOnWheel(e, graphScatter);
        }
    }

    /// <summary>
    /// Zooms or pans the X axis of a scatter chart around the mouse position. Nothing happens when
    /// no function types are loaded or the IDF tab is selected.
    /// </summary>
    private void ZoomScatterOnWheel(MouseEventArgs e, Pesgo chart)
    {
        if (functionTypes.Count == 0 || IsIdfTabSelected())
        {
            return;
        }
        int zone = 0;
        int x = e.X;
        int y = e.Y;
        double mouseX = 0.0;
        double mouseY = 0.0;
        // These are exact comparisons, so Shift alone or Ctrl alone counts, but Shift+Ctrl
        // together falls through to the plain zoom branch.
        bool shiftDown = ModifierKeys == Keys.Shift;
        bool ctrlDown = ModifierKeys == Keys.Control;
        // Converts the mouse pixel position into an X value in graph units, which is needed to
        // keep the point under the cursor in place.
        chart.PeFunction.ConvPixelToGraph(ref zone, ref x, ref y, ref mouseX, ref mouseY, false, false, false);
        int length = chart.PeData.X.GetLength(1);
        double dataMax = double.MinValue;
        double dataMin = double.MaxValue;
        for (int i = 0; i < length; i++)
        {

            double pointX = chart.PeData.X[0, i];
            // Entries equal to -99999.0 are left out of the data range.
            if (pointX != -99999.0)
            {
                if (pointX > dataMax)
                {
                    dataMax = pointX;
                }

                double num6 = chart.PeData.X[0, i];
                if (num6 < dataMin)
                {
                    dataMin = num6;
                }
            }
        }
        // The upper data bound gets 10% headroom. For example, data from 10 to 100 gives a usable
        // range of 10 to 109. A single distinct X value gets no headroom.
        if (dataMax > dataMin)
        {

            dataMax += (dataMax - dataMin) * 0.1;
        }

        double zoomMax = chart.PeGrid.Zoom.MaxX;
        // A zoom MaxX of exactly 100.0, or one beyond the data, is replaced by the data maximum.
        // Likewise a MinX of exactly 0.0 or below the data becomes the data minimum.
        if (zoomMax == 100.0 || zoomMax > dataMax)
        {
            zoomMax = dataMax;
        }

        double zoomMin = chart.PeGrid.Zoom.MinX;
        if (zoomMin == 0.0 || zoomMin < dataMin)
        {
            zoomMin = dataMin;
        }

        double step;
        if (e.Delta == 0)
        {
            step = 0.0;
        }
        else
        {

            // Only the direction of the wheel delta is used, so any notch size gives a step of +1
            // or -1 before scaling.
            step = (double)e.Delta / Math.Abs(e.Delta);
        }

        // The step is half the current window width. For example, a window of 20 to 60 gives a
        // step of 20, positive for wheel up and negative for wheel down.
        step = step * (zoomMax - zoomMin) / 2.0;
        double newMax;
        double newMin;
        // With the modifier held, the window pans by the step instead of resizing. Moving right
        // stops shifting the minimum once the maximum reaches the data end, and moving left stops
        // shifting the maximum once the minimum passes the data start.
        if (shiftDown | ctrlDown)
        {
            if (step > 0.0)
            {
                newMax = zoomMax + step;

                newMin = ((!(newMax < dataMax)) ? zoomMin : (zoomMin + step));
            }
            else
            {

                newMin = zoomMin + step;
                if (newMin > dataMin)
                {
                    newMax = zoomMax + step;
                }
                else
                {

                    newMax = zoomMax;
                }
            }
        }
        else if (mouseX < zoomMin)
        {
            newMin = zoomMin;

            newMax = zoomMax - step;
        }
        else if (mouseX > zoomMax)
        {
            newMin = zoomMin + step;

            newMax = zoomMax;
        }
        else
        {

            // The window shrinks or grows so the mouse keeps its relative position. Example:
            // window 20 to 60, mouse at 30, step 20 gives fraction 0.25, newMax 60-15=45 and
            // newMin 20+5=25. The mouse is still at 25% of the new 25 to 45 window.
            double fraction = (mouseX - zoomMin) / (zoomMax - zoomMin);

            newMax = zoomMax - step * (1.0 - fraction);

            newMin = zoomMin + step * fraction;
        }

        // The result is clamped to the data range, so zooming out can never go past the data.
        if (newMax > dataMax)
        {
            newMax = dataMax;
        }

        if (newMin < dataMin)
        {
            newMin = dataMin;
        }

        // A window equal to the full data range switches zoom mode off; any narrower window
        // switches it on.
        if (newMin == dataMin && newMax == dataMax)
        {
            chart.PeGrid.Zoom.Mode = false;
        }
        else
        {

            chart.PeGrid.Zoom.Mode = true;
        }

        chart.PeUserInterface.Scrollbar.MouseWheelFunction = MouseWheelFunction.HorizontalVerticalZoom;
        // Bounds are applied only if they form a valid, changed window. A wheel step that changes
        // nothing, such as zooming out when already at full range, disables the reset command
        // instead.
        if (newMax > newMin && (newMax != zoomMax || newMin != zoomMin))
        {
            chart.PeGrid.Zoom.MaxX = newMax;
            chart.PeGrid.Zoom.MinX = newMin;
            chart.Refresh();
            CommandZoomReset.Enabled = true;
        }
        else
        {
            CommandZoomReset.Enabled = false;
        }
    }

    /// <summary>
    /// Same zoom and pan rules as ZoomScatterOnWheel, applied to the main Graph's Xii data without
    /// the 10% headroom. A successful change here also clears annotations and arms the delay timer.
    /// </summary>
    private void ZoomGraphOnWheel(MouseEventArgs e)
    {
        if (functionTypes.Count == 0 || IsIdfTabSelected())
        {
            return;
        }
        int zone = 0;
        int x = e.X;
        int y = e.Y;
        double mouseX = 0.0;
        double mouseY = 0.0;
        bool shiftDown = ModifierKeys == Keys.Shift;
        bool ctrlDown = ModifierKeys == Keys.Control;
        Graph.PeFunction.ConvPixelToGraph(ref zone, ref x, ref y, ref mouseX, ref mouseY, false, false, false);
        // The first row's first and last columns seed the bounds. The loop then widens them using
        // every row.
        int lastIndex = Graph.PeData.Xii.GetLength(1) - 1;
        double dataMax = Graph.PeData.Xii[0, lastIndex];
        double dataMin = Graph.PeData.Xii[0, 0];
        int length = Graph.PeData.Xii.GetLength(0);
        for (int i = 0; i < length; i++)
        {
            lastIndex = Graph.PeData.Xii.GetLength(1) - 1;
            double num8 = Graph.PeData.Xii[i, lastIndex];
            // Walks back from the end of each row past trailing -99999.0 entries to find its last
            // real value. If a row holds only that value, the index drops below zero and the row
            // adds nothing to the maximum.
            while (num8 == -99999.0)
            {
                lastIndex--;
                if (lastIndex < 0)
                {
                    break;
                }
                num8 = Graph.PeData.Xii[i, lastIndex];
            }

            if (num8 > dataMax)
            {
                dataMax = num8;
            }

            // Only the first column is checked for the minimum, so this assumes each row is in
            // ascending order and begins with a real value.
            num8 = Graph.PeData.Xii[i, 0];
            if (num8 < dataMin)
            {
                dataMin = num8;
            }
        }

        double zoomMax = Graph.PeGrid.Zoom.MaxX;
        if (zoomMax == 100.0 || zoomMax > dataMax)
        {
            zoomMax = dataMax;
        }

        double zoomMin = Graph.PeGrid.Zoom.MinX;
        if (zoomMin == 0.0 || zoomMin < dataMin)
        {
            zoomMin = dataMin;
        }

        double step;
        if (e.Delta == 0)
        {
            step = 0.0;
        }
        else
        {

            step = (double)e.Delta / Math.Abs(e.Delta);
        }

        step = step * (zoomMax - zoomMin) / 2.0;
        double newMax;
        double newMin;
        if (shiftDown | ctrlDown)
        {
            if (step > 0.0)
            {
                newMax = zoomMax + step;

                newMin = ((!(newMax < dataMax)) ? zoomMin : (zoomMin + step));
            }
            else
            {

                newMin = zoomMin + step;
                if (newMin > dataMin)
                {
                    newMax = zoomMax + step;
                }
                else
                {

                    newMax = zoomMax;
                }
            }
        }
        else if (mouseX < zoomMin)
        {
            newMin = zoomMin;

            newMax = zoomMax - step;
        }
        else if (mouseX > zoomMax)
        {
            newMin = zoomMin + step;

            newMax = zoomMax;
        }
        else
        {

            double fraction = (mouseX - zoomMin) / (zoomMax - zoomMin);

            newMax = zoomMax - step * (1.0 - fraction);

            newMin = zoomMin + step * fraction;
        }

        if (newMax > dataMax)
        {
            newMax = dataMax;
        }

        if (newMin < dataMin)
        {
            newMin = dataMin;
        }

        if (newMin == dataMin && newMax == dataMax)
        {
            Graph.PeGrid.Zoom.Mode = false;
        }
        else
        {

            Graph.PeGrid.Zoom.Mode = true;
        }

        Graph.PeUserInterface.Scrollbar.MouseWheelFunction = MouseWheelFunction.HorizontalVerticalZoom;
        if (newMax > newMin && (newMax != zoomMax || newMin != zoomMin))
        {
            Graph.PeGrid.Zoom.MaxX = newMax;
            Graph.PeGrid.Zoom.MinX = newMin;
            // Annotations are cleared and the status is set to Loading before the deferred timer
            // work.
            ClearGraphAnnotations(Graph);
            Graph.Refresh();
            enum3_0 = ChartStatus.Loading;
            Graph.ImageDirty = true;
            // The timer is switched on only if it is off, so repeated wheel steps do not set it
            // again while it is running.
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            CommandZoomReset.Enabled = true;
        }
        else
        {
            CommandZoomReset.Enabled = false;
        }
    }

    /// <summary>
    /// Reports whether a back step is possible: the active history list has entries, its index is
    /// past the first entry, and draggableTab3 is visible. Exceptions are written to the console
    /// and the result is false.
    /// </summary>
    public bool HasPreviousZoom()
    {
        bool result = false;
        try
        {
            if (IsScatterTabSelected())
            {
                result = envelopeListSecondary.Count > 0 && envelopeEnd > 0 && mainForm.draggableTab3.Visible;
            }
            else
            {
                result = envelopeList.Count > 0 && envelopeStart > 0 && mainForm.draggableTab3.Visible;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }

        return result;
    }

    /// <summary>
    /// The forward counterpart of HasPreviousZoom: the active index must be before the last entry
    /// of its list.
    /// </summary>
    public bool HasNextZoom()
    {
        bool result = false;
        try
        {
            if (IsScatterTabSelected())
            {
                result = envelopeListSecondary.Count > 0 && envelopeEnd < envelopeListSecondary.Count - 1 && mainForm.draggableTab3.Visible;
            }
            else
            {
                result = envelopeList.Count > 0 && envelopeStart < envelopeList.Count - 1 && mainForm.draggableTab3.Visible;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Records the current zoom window in the active history list. Any forward entries beyond the
    /// current index are dropped first, so a new zoom after stepping back replaces the undone
    /// steps.
    /// </summary>
    private void PushZoomHistory()
    {
        EnvelopePoint items;
        EnvelopePoint item;
        int position;
        List<EnvelopePoint> list;
        if (IsScatterTabSelected())
        {
            // The baseline entry uses 100 and 0 for each axis. It is stored first when the history
            // starts, unless the current window already equals it.
            items = new EnvelopePoint(100.0, 0.0, 100.0, 0.0);
            item = new EnvelopePoint(graphScatter.PeGrid.Zoom.MaxX, graphScatter.PeGrid.Zoom.MinX, graphScatter.PeGrid.Zoom.MaxY, graphScatter.PeGrid.Zoom.MinY);
            position = envelopeEnd;
            list = envelopeListSecondary;
        }
        else
        {
            items = new EnvelopePoint(100.0, 0.0);
            item = new EnvelopePoint(Graph.PeGrid.Zoom.MaxX, Graph.PeGrid.Zoom.MinX);
            position = envelopeStart;
            list = envelopeList;
        }
        // Recording while at index 0 discards the whole list, so history restarts from the
        // baseline.
        if (position == 0)
        {
            list.Clear();
        }
        if (list.Count == 0)
        {
            if (!items.IsSameRange(item))
            {
                list.Add(items);
            }
            list.Add(item);
        }
        else
        {
            bool sameAsLast = false;
            // Truncation example: list [A,B,C] at index 1 with a new window D removes C, appends D
            // to give [A,B,D], and moves the index to 2.
            for (int index = list.Count - 1; index > position; index--)
            {
                list.RemoveAt(index);
            }
            int lastIndex = list.Count - 1;
            // A window equal to the last kept entry is not appended again, which keeps duplicate
            // consecutive entries out of the history.
            if (lastIndex >= 0 && list[lastIndex].IsSameRange(item))
            {
                sameAsLast = true;
            }
            if (!sameAsLast)
            {
                list.Add(item);
            }
        }
        position = list.Count - 1;
        if (IsScatterTabSelected())
        {
            envelopeEnd = position;
        }
        else
        {
            envelopeStart = position;
        }
        mainForm.RefreshCurrentView();
        UpdateCommandStates();
    }

    /// <summary>
    /// Only moves the index back; ApplyZoomHistory clamps it into range, so stepping past the start
    /// stays at entry 0.
    /// </summary>
    public void ZoomBack()
    {
        if (IsScatterTabSelected())
        {
            envelopeEnd--;
        }
        else
        {
            envelopeStart--;
        }
        ApplyZoomHistory();
    }

    /// <summary>
    /// Only moves the index forward; ApplyZoomHistory clamps stepping past the end to the last
    /// entry.
    /// </summary>
    public void ZoomForward()
    {
        if (IsScatterTabSelected())
        {
            envelopeEnd++;
        }
        else
        {
            envelopeStart++;
        }
        ApplyZoomHistory();
    }

    /// <summary>
    /// Decides whether the active tab has something to plot. The scatter tab needs a visible
    /// scatter chart, loaded function types, and more than one item reported by
    /// cmbScatter.items.method_2(). The IDF tab only needs Graph visible. Other tabs need at least
    /// one function type.
    /// </summary>
    public bool HasPlottableData()
    {
        if (IsScatterTabSelected())
        {
            if (graphScatter.Visible && functionTypes != null && functionTypes.Count > 0)
            {
                return cmbScatter.items.method_2() > 1;
            }
            return false;
        }

        if (IsIdfTabSelected())
        {
            return Graph.Visible;
        }
        if (functionTypes != null)
        {
            return functionTypes.Count > 0;
        }
        return false;
    }

    private bool IsScatterPlotActive()
    {
        if (IsScatterTabSelected())
        {
            return HasPlottableData();
        }
        return false;
    }

    /// <summary>
    /// Export is offered only outside the scatter and IDF tabs, and then only when
    /// AppHelpers.ClipboardHasText reports text. Any exception counts as not exportable.
    /// </summary>
    public bool CanExport()
    {
        try
        {
            if (!IsScatterTabSelected() && !IsIdfTabSelected())
            {
                return AppHelpers.ClipboardHasText();
            }
            return false;
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Applies the history entry at the active index to its chart. The index is clamped into the
    /// list first. An empty list gives index 0, which fails the range check, so nothing is applied.
    /// </summary>
    private void ApplyZoomHistory()
    {
        try
        {
            double double9 = 0.0;
            double double8 = 0.0;
            double double7 = 0.0;
            double double6 = 0.0;
            if (IsScatterTabSelected())
            {
                if (envelopeEnd >= envelopeListSecondary.Count)
                {
                    envelopeEnd = envelopeListSecondary.Count - 1;
                }
                if (envelopeEnd < 0)
                {
                    envelopeEnd = 0;
                }
                if (envelopeEnd >= 0 && envelopeEnd < envelopeListSecondary.Count)
                {
                    double7 = envelopeListSecondary[envelopeEnd].Maximum;
                    double9 = envelopeListSecondary[envelopeEnd].Minimum;
                    double6 = envelopeListSecondary[envelopeEnd].Offset;
                    double8 = envelopeListSecondary[envelopeEnd].Scale;
                    // Maximum and Offset are applied as the lower X and Y bounds, and Minimum and
                    // Scale as the upper ones. The combination 0, 100, 0, 100 undoes the zoom
                    // instead. An entry whose upper bound does not exceed its lower bound on
                    // either axis is skipped.
                    if (double7 == 0.0 && double9 == 100.0 && double6 == 0.0 && double8 == 100.0)
                    {
                        graphScatter.PeFunction.UndoZoom();
                    }
                    else if (double9 > double7 && double8 > double6)
                    {
                        graphScatter.PeGrid.Zoom.MinX = double7;
                        graphScatter.PeGrid.Zoom.MaxX = double9;
                        graphScatter.PeGrid.Zoom.MinY = double6;
                        graphScatter.PeGrid.Zoom.MaxY = double8;
                        graphScatter.PeGrid.Zoom.Mode = true;
                        graphScatter.Refresh();
                    }
                }
            }
            else
            {
                GetGraphXBounds(out var double11, out var double12);
                if (envelopeStart >= envelopeList.Count)
                {
                    envelopeStart = envelopeList.Count - 1;
                }
                if (envelopeStart < 0)
                {
                    envelopeStart = 0;
                }
                if (envelopeStart >= 0 && envelopeStart < envelopeList.Count)
                {
                    double7 = envelopeList[envelopeStart].Maximum;
                    double9 = envelopeList[envelopeStart].Minimum;
                    // Stored bounds equal to 100 or 0, or outside the current data, are replaced
                    // by the data bounds. Entries recorded on larger data therefore shrink to fit
                    // what is plotted now.
                    if (double9 == 100.0 || double9 > double11)
                    {
                        double9 = double11;
                    }
                    if (double7 == 0.0 || double7 < double12)
                    {
                        double7 = double12;
                    }
                    if (double9 > double7)
                    {
                        Graph.PeGrid.Zoom.MinX = double7;
                        Graph.PeGrid.Zoom.MaxX = double9;
                        // As with wheel zoom, a window covering the full data turns zoom mode off.
                        if (double7 == double12 && double9 == double11)
                        {
                            Graph.PeGrid.Zoom.Mode = false;
                        }
                        else
                        {
                            Graph.PeGrid.Zoom.Mode = true;
                        }
                        Graph.Refresh();
                    }
                }
                // The image is marked dirty and the active tab updated even if no entry was
                // applied.
                Graph.ImageDirty = true;
                UpdateActiveTab(false, false);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns the X range of the main Graph. The IDF tab reads PeData.X and every other tab reads
    /// Xii. Each row contributes only its first and last column, so the result is the true range
    /// only when rows are ascending. No entries are skipped here.
    /// </summary>
    private void GetGraphXBounds(out double maxX, out double minX)
    {
        if (IsIdfTabSelected())
        {
            int length = Graph.PeData.X.GetLength(0);
            int lastIndex = Graph.PeData.X.GetLength(1) - 1;
            maxX = Graph.PeData.X[0, lastIndex];
            minX = Graph.PeData.X[0, 0];
            for (int i = 0; i < length; i++)
            {
                double value = Graph.PeData.X[i, lastIndex];
                if (value > maxX)
                {
                    maxX = value;
                }

                value = Graph.PeData.X[i, 0];
                if (value < minX)
                {
                    minX = value;
                }
            }
            return;
        }

        int length2 = Graph.PeData.Xii.GetLength(0);
        int lastIndex2 = Graph.PeData.Xii.GetLength(1) - 1;
        maxX = Graph.PeData.Xii[0, lastIndex2];
        minX = Graph.PeData.Xii[0, 0];
        for (int j = 0; j < length2; j++)
        {
            double value2 = Graph.PeData.Xii[j, lastIndex2];
            if (value2 > maxX)
            {
                maxX = value2;
            }

            value2 = Graph.PeData.Xii[j, 0];
            if (value2 < minX)
            {
                minX = value2;
            }
        }
    }

    /// <summary>
    /// Recalculates storage only when GetHideFunctionPanel returns true and the storage tab is the
    /// selected one.
    /// </summary>
    internal void RefreshStorageFunction()
    {
        if (!GetHideFunctionPanel())
        {
            return;
        }
        if (control4_0.SelectedTab == ntpStorage)
        {
            storageFn.UpdateStorageCalculation(Graph);
        }
    }

    /// <summary>
    /// Objective results are refreshed only while their tab is selected, so calling this from other
    /// tabs costs nothing.
    /// </summary>
    internal void RefreshObjectiveFunction()
    {
        if (control4_0.SelectedTab == ntpObjective)
        {
            objFn.ShowResults(Graph, functionTypes, gclass65_0, false, GetProjectModel());
        }
    }

    internal void RefreshErrorFunction()
    {
        if (control4_0.SelectedTab == ntpError)
        {
            errFn.ShowErrorFunctions(Graph, functionTypes, gclass65_0, GetSelectedTreeNode(), false, GetProjectModel());
        }
    }

    /// <summary>
    /// A middle-button double click on the chart undoes the zoom through UndoZoom2.
    /// </summary>
    private void Graph_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Middle)
        {
            UndoZoom2();
        }
    }

    private void OnObjectiveTabChanged(object sender, EventArgs e)
    {
        RefreshObjectiveFunction();
    }

    /// <summary>
    /// Looks up the tree node for the file of the given format that gclass1_0 points to. It returns
    /// null when gclass1_0 is not set.
    /// </summary>
    private TreeNode FindNodeForKind(FileFormat fileKind)
    {
        if (mainForm.gclass1_0 != null)
        {
            string stringPath = mainForm.gclass1_0.GetOwnFilePath(fileKind);
            return FindNodeByPath(stringPath);
        }
        return null;
    }

    /// <summary>
    /// Searches only the top-level nodes of fileTree, comparing paths case-insensitively after
    /// trimming, and returns the first match. A null path returns null without searching.
    /// </summary>
    private TreeNode FindNodeByPath(string filePath)
    {
        if (filePath == null)
        {
            return null;
        }
        for (int i = 0; i < fileTree.Nodes.Count; i++)
        {
            TreeNode treeNode = fileTree.Nodes[i];
            if (treeNode.Tag is FileType fileType && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, filePath))
            {
                return treeNode;
            }
        }
        return null;
    }

    /// <summary>
    /// True only on the scatter tab with a per-event aggregate type, meaning any type other than
    /// Scatter and EventScatter.
    /// </summary>
    [SpecialName]
    internal bool HasAggregateScatter()
    {
        if (!IsScatterTabSelected())
        {
            return false;
        }
        PCSWMM.Enums.ScatterType scatterType = GetScatterType();
        if (scatterType != PCSWMM.Enums.ScatterType.Scatter)
        {
            return scatterType != PCSWMM.Enums.ScatterType.EventScatter;
        }
        return false;
    }

    /// <summary>
    /// Maps cmbDelta positions: 1 is Delta, 2 is DeltaPercent, and any other index, including none
    /// selected, is None.
    /// </summary>
    private PCSWMM.Enums.DeltaMode GetDeltaMode()
    {
        if (cmbDelta.SelectedIndex() == 1)
        {
            return PCSWMM.Enums.DeltaMode.Delta;
        }
        if (cmbDelta.SelectedIndex() == 2)
        {
            return PCSWMM.Enums.DeltaMode.DeltaPercent;
        }
        return PCSWMM.Enums.DeltaMode.None;
    }

    [SpecialName]
    internal bool IsScatterTabSelected()
    {
        return control4_0.SelectedTab == ntpScatter;
    }

    [SpecialName]
    internal bool IsIdfTabSelected()
    {
        return control4_0.SelectedTab == idfTab2;
    }

    [SpecialName]
    internal bool IsDurationTabSelected()
    {
        return control4_0.SelectedTab == ntpDuration;
    }

    /// <summary>
    /// Rebuilds the scatter plot from scratch for the selected scatter type. Every early return
    /// still runs the finally block, which restores IsSelectionSuppressed and updates command
    /// states.
    /// </summary>
    private void RefreshScatterPlot(bool updateGrid = true)
    {
        if (mainForm == null)
        {
            return;
        }
        if (!IsScatterTabSelected())
        {
            return;
        }
        bool suspendUpdates = IsSelectionSuppressed;
        try
        {
            annotationCount = -1;
            PCSWMM.Enums.ScatterType scatterType = GetScatterType();
            lblError.Text = string.Empty;
            lblError.Visible = false;
            // All charts and labels are hidden first, and graphScatter is shown again only after a
            // complete build. An early return leaves them hidden apart from any error message.
            graphScatter.Visible = false;
            SecondaryChart.Visible = false;
            Graph.Visible = false;
            lblCalibration.Visible = false;
            // The events grid is shown for every scatter type except plain Scatter, because the
            // other types are built per event.
            dgvEvents.Visible = scatterType != PCSWMM.Enums.ScatterType.Scatter;
            Renderer = new ScatterChartSeries(scatterType);
            List<DisaggregationEngine.StormEvent> periodItems = null;
            Dictionary<int, int> dictionarKeys = null;
            if (Renderer.IsEventAggregate() || Renderer.ScatterType() == PCSWMM.Enums.ScatterType.EventScatter)
            {
                if (EventsManager.EventCount() == 0)
                {
                    ShowErrorMessage(InchUnitLabel());
                    return;
                }
                // Selection index 1 of gclass199_0 means rows picked in the grid. Only then is a
                // dictionary created for CollectScatterEvents to fill.
                if (gclass199_0.SelectedIndex == 1)
                {
                    dictionarKeys = new Dictionary<int, int>();
                }
                periodItems = CollectScatterEvents(dictionarKeys);
                // No events means a silent return here. In the row-selection case
                // CollectScatterEvents has already shown its message.
                if (periodItems.Count == 0)
                {
                    return;
                }
            }
            if (!Renderer.BuildSeries(periodItems))
            {
                ShowErrorMessage(Renderer.ErrorMessage());
                return;
            }
            int pointCount = Renderer.MaxPointCount();
            if (pointCount == 0)
            {
                ShowErrorMessage(InchUnitLabel());
                return;
            }
            int subsetCount = Renderer.TotalPairCount();
            if (subsetCount == 0)
            {
                ShowErrorMessage(MmUnitLabel());
                return;
            }
            // Total points is per-subset points times subsets. For example, 50 points in 3 subsets
            // gives 150, and the hourglass threshold is set to 151 so this data set stays below
            // it.
            int pointsCount = pointCount * subsetCount;
            ConfigureScatterGraph();
            graphScatter.PeUserInterface.Cursor.HourGlassThreshold = pointsCount + 1;
            graphScatter.PeData.Subsets = subsetCount;
            graphScatter.PeData.Points = pointCount;
            // The hot-spot limit is only raised, never lowered, so it covers at least one subset's
            // points.
            if (graphScatter.PeSpecial.DataHotSpotLimit < pointCount)
            {
                graphScatter.PeSpecial.DataHotSpotLimit = pointCount;
            }
            Renderer.LoadValues(periodItems, dictionarKeys, dgvEvents, updateGrid);
            // Reselects grid rows after loading, using the dictionary keys as row indices. If the
            // dictionary ends up empty, the scatter chart stays hidden.
            if (gclass199_0.SelectedIndex == 1 && Renderer.ScatterType() != PCSWMM.Enums.ScatterType.Scatter)
            {
                if (dictionarKeys.Count == 0)
                {
                    graphScatter.Visible = false;
                    return;
                }
                foreach (int num2 in dictionarKeys.Keys)
                {
                    // Selection suppression is switched on while rows are selected here. The
                    // finally block puts back the value saved on entry.
                    IsSelectionSuppressed = true;
                    dgvEvents.Rows[num2].Selected = true;
                }
            }
            PCSWMM.Enums.DeltaMode deltaMode = GetDeltaMode();
            Renderer.ApplyDataToChart(CommandFavoriteHelp.Checked, deltaMode);
            Renderer.RenderChart(cmbScatterType.Text);
            // Automatic data scaling is turned off, so the plotted values are the ones the
            // renderer supplied.
            graphScatter.PeData.ScaleForXData = 0;
            graphScatter.PeData.ScaleForYData = 0;
            graphScatter.PeData.AutoScaleData = false;
            graphScatter.PePlot.PointSize = PointSize.Large;
            graphScatter.Visible = true;
            // The second argument is true only for observed data with exactly one series group.
            Renderer.DrawChart(false, Renderer.IsObserved() && Renderer.seriesGroups.Count == 1);
            RefreshScatterSelection();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            IsSelectionSuppressed = suspendUpdates;

            UpdateCommandStates();
        }
    }

    /// <summary>
    /// Chooses the events for an event-based scatter plot: either the rows selected in the grid or
    /// every event in the groups. selectedRows must be non-null whenever the combo's index is 1
    /// here.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> CollectScatterEvents(Dictionary<int, int> selectedRows)
    {
        Dictionary<string, SeriesStyle> dictionary = null;
        List<DisaggregationEngine.StormEvent> list;
        // After a tree reset, the combo is synced to the event groups. With exactly one group its
        // item is selected while the group dictionary is held in the combo's Tag, and the Tag is
        // cleared afterwards. With several groups the selection is cleared.
        if (IsTreeReset)
        {
            dictionary = EventsManager.GetGroupCounts(true);
            if (dictionary.Count == 1)
            {
                gclass199_0.Tag = dictionary;
                foreach (string key in dictionary.Keys)
                {
                    gclass199_0.SelectMatchingItem(key);
                }

                gclass199_0.Tag = null;
            }
            else
            {
                gclass199_0.SelectedIndex = -1;
            }
        }
        if (gclass199_0.SelectedIndex == 1)
        {
            list = new List<DisaggregationEngine.StormEvent>();
            for (int i = 0; i < dgvEvents.Rows.Count; i++)
            {
                if (dgvEvents.Rows[i].Selected)
                {
                    // The key is the event's position in the returned list and the value is its
                    // grid row. For example, selected rows 2 and 5 map 0 to 2 and 1 to 5.
                    selectedRows.Add(list.Count, i);
                    // Each event is looked up by the text in the row's first cell.
                    DisaggregationEngine.StormEvent periodItem = EventsManager.FindEvent(dgvEvents.Rows[i].Cells[0].Value.ToString());
                    list.Add(periodItem);
                }
            }
            // No selected rows shows a message and returns the empty list, which makes the caller
            // stop.
            if (selectedRows.Count == 0)
            {
                ShowErrorMessage(Localizer2.GetLocalizedString("5303"));
                return list;
            }
        }
        else
        {
            // The dictionary is null here unless a tree reset filled it.
            list = EventsManager.GetEventsInGroups(dictionary);
        }

        return list;
    }

    /// <summary>
    /// The first checked command wins, checked in this order: share, lock, unlock, sort, filter.
    /// With none checked there is no trendline.
    /// </summary>
    internal PCSWMM.Enums.TrendlineType GetTrendlineType()
    {
        if (CommandFavoriteShare.Checked)
        {
            return PCSWMM.Enums.TrendlineType.BestFitLine;
        }
        if (CommandFavoriteLock.Checked)
        {
            return PCSWMM.Enums.TrendlineType.BestFitLine0;
        }
        if (CommandFavoriteUnlock.Checked)
        {
            return PCSWMM.Enums.TrendlineType.BestFitCurve2;
        }
        if (CommandFavoriteSort.Checked)
        {
            return PCSWMM.Enums.TrendlineType.BestFitCurve3;
        }
        if (CommandFavoriteFilter.Checked)
        {
            return PCSWMM.Enums.TrendlineType.BestFitCurve4;
        }
        return PCSWMM.Enums.TrendlineType.None;
    }

    /// <summary>
    /// Maps the six positions of cmbScatterType to scatter types. When nothing is selected,
    /// position 0 is selected as a side effect, so plain Scatter becomes the visible choice.
    /// Indexes above 5 also return Scatter.
    /// </summary>
    private PCSWMM.Enums.ScatterType GetScatterType()
    {
        if (cmbScatterType.SelectedIndex() < 0)
        {
            cmbScatterType.SelectedIndex(0);
        }
        if (cmbScatterType.SelectedIndex() == 0)
        {
            return PCSWMM.Enums.ScatterType.Scatter;
        }
        if (cmbScatterType.SelectedIndex() == 1)
        {
            return PCSWMM.Enums.ScatterType.EventScatter;
        }
        if (cmbScatterType.SelectedIndex() == 2)
        {
            return PCSWMM.Enums.ScatterType.EventMax;
        }
        if (cmbScatterType.SelectedIndex() == 3)
        {
            return PCSWMM.Enums.ScatterType.EventMin;
        }
        if (cmbScatterType.SelectedIndex() == 4)
        {
            return PCSWMM.Enums.ScatterType.EventMean;
        }
        if (cmbScatterType.SelectedIndex() == 5)
        {
            return PCSWMM.Enums.ScatterType.EventTotal;
        }
        return PCSWMM.Enums.ScatterType.Scatter;
    }
}
