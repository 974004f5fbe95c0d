/*
 * Provides a time-range slider: a track bar whose value is the current frame, with two draggable
 * thumbs that fix a start and end index the value may not leave. It works in one of two modes.
 * After AttachMapControl it drives a map animation and reads dates from the map's dateTime_0 at
 * the same index. Otherwise it drives a ProfileView and reads its Timestamps one slot further on,
 * which is why profile mode adds or subtracts one in several places. Dragging a thumb pauses
 * running playback on mouse down, shows a date label while moving, and on mouse up commits the
 * index, pulls the bar value back inside the range, passes the date span on, and then either
 * resumes playback or refreshes the view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public partial class Configure : UserControl
{
    // Scaled dimensions
    private static int controlHeight = AppHelpers.ScaleVertical(30);   // User control height
    private const int ThumbTop = 0;                                    // Start thumb Top
    private const int ThumbLeft = 4;                                   // Start thumb Left

    /// <summary>
    /// Bar index of the start thumb. The drag handlers keep it at least one below RangeEnd, and the
    /// bar value is held between the two.
    /// </summary>
    internal int RangeStart;                                    // _Start _Time
    internal int RangeEnd;                                      // _End _Time
    /// <summary>
    /// Pixel x of the thumb at index Maximum and at index 0. The drag handlers clamp against these,
    /// so they are recomputed on Load, on Resize and in SetMaximumAndClamp, since each depends on
    /// bar width and Maximum.
    /// </summary>
    private int endLimitX;                                      // _End _Limit
    private int startLimitX;                                    // _Start _Limit

    /// <summary>
    /// The dragging flags are set on mouse down and cleared on mouse up. The moved flags record
    /// that the pointer actually moved, so a plain click on a thumb commits nothing.
    /// </summary>
    private bool startDragging;
    private bool startMoved;
    private bool endDragging;
    private bool endMoved;
    private ProfileView profileView;
    /// <summary>
    /// Set by AttachMapControl; every handler uses it to choose the map path over the profile path.
    /// </summary>
    private bool isRainfall;
    private MapControl mapControl;
    /// <summary>
    /// Raised around the control's own writes to the bar value so that Bar_ValueChanged returns
    /// before clamping or refreshing again.
    /// </summary>
    private bool suppressValueChanged;
    /// <summary>
    /// Records that mouse down paused playback, so that mouse up restarts it.
    /// </summary>
    private bool resumePlayback;
    /// <summary>
    /// Bar value captured when the bar raises ValueUpdateRequested; Bar_ValueChanged restores it if
    /// the change arrives while the left button is up.
    /// </summary>
    private int pendingValue;
    private bool valueUpdatePending;
    private System.ComponentModel.IContainer components;
    private TPoint start;
    private TPoint end;
    private ClickJumpTrackBar bar;

    // get_BarTime
    // Bar time may never be outside of the start-end range.
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetCurrentValue()
    {
        // Reads and clamps the bar value, and writes any clamped value back, so the bar itself is
        // corrected as well as the result.
        int value = ((NRangeElement)bar.TrackBarElement).Value;
        if (value < RangeStart)
        {
            value = RangeStart;
            ((NRangeElement)bar.TrackBarElement).Value = value;
        }
        if (value > RangeEnd)
        {
            value = RangeEnd;
            ((NRangeElement)bar.TrackBarElement).Value = value;
        }
        // In profile mode the result is shifted up by one to match the Timestamps slot: bar value
        // 3 returns 4. Map mode returns the bar value unchanged.
        if (!isRainfall)
        {
            value++;
        }
        return value;
    }

    // set_BarTime
    // Bar time may never be outside of the start-end range.
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetCurrentValue(int value)
    {
        // Clamps into RangeStart..RangeEnd and writes the result as a bar position, without the
        // profile-mode shift that GetCurrentValue adds. With range 2..9, a value of 12 writes 9.
        int clamped = value;
        if (clamped < RangeStart)
        {
            clamped = RangeStart;
        }
        if (clamped > RangeEnd)
        {
            clamped = RangeEnd;
        }
        ((NRangeElement)bar.TrackBarElement).Value = clamped;
    }

    // Maximum (NRangeElement)
    [System.Runtime.CompilerServices.SpecialName]
    public int GetMaximum()
    {
        return ((NRangeElement)bar.TrackBarElement).Maximum;
    }

    // set_Maximum
    [System.Runtime.CompilerServices.SpecialName]
    public void SetMaximum(int value)
    {
        // In profile mode the bar gets one slot fewer than the value passed, so 10 gives a Maximum
        // of 9. A value of 0 stays 0, so Maximum never goes negative.
        int maximum = value;
        if (!isRainfall && maximum > 0)
        {
            maximum--;
        }
        ((NRangeElement)bar.TrackBarElement).Maximum = maximum;
        // RangeEnd is pulled in if it now exceeds the bar, and the end thumb is placed again
        // because its pixel position depends on Maximum. RangeStart and the start thumb are left
        // untouched here.
        if (RangeEnd > maximum)
        {
            RangeEnd = maximum;
        }
        end.Location = GetThumbLocation(RangeEnd);
    }

    public Configure()
    {
        InitializeComponent();
        isRainfall = false;
        // The end thumb first covers the bar's whole default range. The value events are hooked
        // next, and a LargeChange of 1 makes a large step move by a single index.
        RangeEnd = ((NRangeElement)bar.TrackBarElement).Maximum;
        ((NRangeElement)bar.TrackBarElement).ValueChanged += new EventHandler(Bar_ValueChanged);
        ((NRangeElement)bar.TrackBarElement).ValueUpdateRequested += new NValueUpdateEventHandler(Bar_ValueUpdateRequested);
        ((NRangeElement)bar.TrackBarElement).LargeChange = 1;
    }

    /// <summary>
    /// Switches the control to map mode; profileView is left as it is.
    /// </summary>
    public void AttachMapControl(MapControl control)
    {
        mapControl = control;
        isRainfall = true;
    }

    public void AttachChartHost(ProfileView view)
    {
        profileView = view;
    }

    private void Configure_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);

        BackColor = NUIManager.Palette.Control;
        // Both limits depend on bar width and Maximum, so they are set here and recomputed on
        // every Resize.
        startLimitX = GetThumbLocation(0).X;                                // Start thumb is at 0.X for time 0
        endLimitX = GetThumbLocation(((NRangeElement)bar.TrackBarElement).Maximum).X;           // End thumb at Maximum.X = time n
    }

    /// <summary>
    /// Reapplies the palette's control color as the background color.
    /// </summary>
    public void ResetBackColor()
    {
        BackColor = NUIManager.Palette.Control;
    }

    private void Configure_Resize(object sender, EventArgs e)
    {
        BackColor = NUIManager.Palette.Control;
        // Height is forced back to the scaled constant, so only the width follows the layout.
        Height = controlHeight;                                       // User control constant height
        // Thumb pixel positions scale with the bar width, so both thumbs are placed again from
        // their stored indices.
        start.Location = GetThumbLocation(RangeStart);                // Reposition start pointer data time index
        end.Location = GetThumbLocation(RangeEnd);                    // Reposition end pointer data time index
        startLimitX = GetThumbLocation(0).X;                          // Reset min pointer to x=0 normalized
        endLimitX = GetThumbLocation(((NRangeElement)bar.TrackBarElement).Maximum).X;           // Reset max pointer to x=n normalized
    }

    private Point GetThumbLocation(int index)
    {
        // Track width is the bar width minus 8 pixels of margin and the thumb width, taking at
        // least 12 for the thumb.
        int num = Math.Max(12, end.Width);
        int trackWidth = ((Control)bar).Width - 8 - num;
        // With Maximum 0, every index maps to x 0.
        if (((NRangeElement)bar.TrackBarElement).Maximum == 0)
        {
            // Cannot use divide by zero.
            num = 0;
        }
        else
        {
            // Linear map with integer division from index 0..Maximum to x 4..4+trackWidth. With
            // width 703, thumb 12, Maximum 10 and index 5: 4 + 683*5/10 = 345.
            num = 4 + trackWidth * index / ((NRangeElement)bar.TrackBarElement).Maximum;
        }
        return new Point(num, 0);
    }

    private int GetIndexFromLocation(Point point)
    {
        int x = point.X;
        // Uses a fixed 12 for the thumb where GetThumbLocation uses at least end.Width; the two
        // agree while the thumbs are 12 wide, as they are created.
        int trackWidth = ((Control)bar).Width - 8 - 12;
        // A bar too narrow for its margins yields index 0 instead of dividing by zero or by a
        // negative width.
        if (trackWidth <= 0)
        {
            return 0;
        }
        double exactIndex = (x - 4) * 1d * ((NRangeElement)bar.TrackBarElement).Maximum / trackWidth;
        int index = (int)exactIndex;
        // Rounds to the nearest index, with an exact .5 going down. For x 345: 341*10/683 ≈ 4.99,
        // which rounds to 5, so the round trip with GetThumbLocation holds. Negative results
        // truncate toward zero and are not rounded.
        if (exactIndex > index && exactIndex - index > 0.5)
        {
            index++;
        }
        return index;
    }

    // start_MouseDown
    private void start_MouseDown(object sender, MouseEventArgs e)
    {
        startDragging = true;
        // Cleared first so that only a pause made by this press restarts playback on mouse up.
        resumePlayback = false;
        if (isRainfall)
        {
            // When mapControl.bool_1 is set, the animation is toggled. In profile mode, a playing
            // view is toggled instead.
            if (mapControl.bool_1)
            {
                mapControl.ToggleAnimation();
                resumePlayback = true;
                return;
            }
        }
        else if (profileView.IsPlaying)
        {
            profileView.TogglePlayback();
            resumePlayback = true;
        }
    }

    // start_MouseMove
    private void start_MouseMove(object sender, MouseEventArgs e)
    {
        if (startDragging)
        {
            startMoved = true;
            string dateText;
            int halfThumb = start.Width / 2;
            // The start thumb must stay at least one thumb width (two halves) left of the end
            // thumb.
            int maxX = end.Location.X - halfThumb * 2;
            // e.X is relative to the thumb, so adding the thumb's left and subtracting half its
            // width gives the container x with the thumb centred on the cursor. A thumb at 100,
            // e.X 9 and width 12 give 103.
            Point point = new Point(e.X + start.Location.X - halfThumb, 0);
            if (point.X < startLimitX)  // Start thumb is at 0.X for time 0
            {
                point = new Point(startLimitX, 0);
            }
            if (point.X > maxX)
            {
                point = new Point(maxX, 0);
            }
            int index = GetIndexFromLocation(point);
            // Rounding can still land on RangeEnd after the pixel clamp, so the index is forced at
            // least one below it.
            if (index >= RangeEnd)  // End time
            {
                index = RangeEnd - 1;
            }
            // The thumb snaps to the pixel of the chosen index rather than following the cursor
            // freely.
            point = GetThumbLocation(index);
            start.Location = point;
            if (isRainfall)
            {
                if (mapControl.dateTime_0 != null && index < mapControl.dateTime_0.Length)
                {
                    dateText = AppHelpers.FormatDateTime(mapControl.dateTime_0[index]);
                    mapControl.ShowLocation(dateText, point.X + 10);
                }
            }
            else
            {
                // Profile mode reads Timestamps one slot further on, matching the shift in
                // GetCurrentValue and SetMaximum.
                index++;
                if (profileView.gclass93_0.Timestamps != null && index < profileView.gclass93_0.Timestamps.Length)
                {
                    dateText = AppHelpers.FormatDateTime(profileView.gclass93_0.Timestamps[index]);
                    profileView.ShowLocation(dateText, point.X + 10);
                }
            }
            Refresh();
        }
    }

    // start_MouseUp
    private void start_MouseUp(object sender, MouseEventArgs e)
    {
        // refreshNeeded and valueMoved are both set only when the bar value had to be pulled up
        // into the new range.
        bool refreshNeeded = false;
        bool valueMoved = false;

        try
        {
            // A press without movement commits nothing, but the code below still resets the flags
            // and resumes playback.
            if (startDragging && startMoved)
            {
                int num = start.Width / 2;
                int maxX = end.Location.X - num * 2;
                Point point = new Point(e.X + start.Location.X - num, 0);
                if (point.X < startLimitX)
                {
                    point = new Point(startLimitX, 0);
                }
                if (point.X > maxX)
                {
                    point = new Point(maxX, 0);
                }
                start.Location = point;
                // The same pixel clamping as during the move is applied, and then the index
                // becomes the committed RangeStart.
                RangeStart = GetIndexFromLocation(point);
                if (RangeStart >= RangeEnd)
                {
                    RangeStart = RangeEnd - 1;
                }
                point = GetThumbLocation(RangeStart);
                start.Location = point;
                // The bar value is raised to the new start with suppressValueChanged set, so
                // Bar_ValueChanged returns early and the refresh happens once, below.
                if (((NRangeElement)bar.TrackBarElement).Value < RangeStart)
                {
                    suppressValueChanged = true;
                    ((NRangeElement)bar.TrackBarElement).Value = RangeStart;
                    refreshNeeded = true;
                    suppressValueChanged = false;
                    valueMoved = true;
                }

                if (isRainfall)
                {
                    mapControl.ShowLocation("", 0);
                    // Map mode passes the dates at RangeStart and RangeEnd to SetTimelineRange on
                    // method_9().
                    if (RangeStart < mapControl.dateTime_0.Length)
                    {
                        mapControl.method_9().SetTimelineRange(mapControl.dateTime_0[RangeStart], mapControl.dateTime_0[RangeEnd]);
                    }
                }
                else
                {
                    profileView.ShowLocation("", 0);
                    // Profile mode shifts both indices by one, clamps the end to the last
                    // Timestamps slot, and applies the range only if the end is still past the
                    // start. Range 2..9 with 8 timestamps gives slots 3..7.
                    num = RangeStart + 1;
                    int num3 = RangeEnd + 1;
                    if (profileView.gclass93_0.Timestamps != null && num < profileView.gclass93_0.Timestamps.Length)
                    {
                        if (num3 >= profileView.gclass93_0.Timestamps.Length)
                        {
                            num3 = profileView.gclass93_0.Timestamps.Length - 1;
                        }
                        if (num3 > num)
                        {
                            profileView.mainForm.MapPanel.ApplyDateRange(profileView.gclass93_0.Timestamps[num], profileView.gclass93_0.Timestamps[num3]);
                        }
                    }
                }
            }

            startDragging = false;
            startMoved = false;

            // Resuming playback returns before the refresh branch.
            if (resumePlayback)
            {
                if (isRainfall)
                {
                    mapControl.ToggleAnimation();
                }
                else
                {
                    profileView.TogglePlayback();
                }
                resumePlayback = false;
                return;
            }

            // Otherwise, when the value moved, map mode reapplies its frame, and profile mode
            // clears the follow check and redraws the panel.
            if (refreshNeeded)
            {
                if (isRainfall)
                {
                    mapControl.ApplyFrame();
                    return;
                }
                if (valueMoved)
                {
                    profileView.ClearFollowCheck();
                }
                profileView.RefreshProfilePanel();
            }
        }
        catch (Exception exception)
        {
            // Errors are shown in a dialog instead of propagating out of the mouse event.
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void end_MouseDown(object sender, MouseEventArgs e)
    {
        // Unlike start_MouseDown, this handler does not clear resumePlayback first.
        endDragging = true;
        if (isRainfall)
        {
            if (mapControl.bool_1)
            {
                mapControl.ToggleAnimation();
                resumePlayback = true;
                return;
            }
        }
        else if (profileView.IsPlaying)
        {
            profileView.TogglePlayback();
            resumePlayback = true;
        }
    }

    // MouseMove with the right end handle pressed and moving
    private void end_MouseMove(object sender, MouseEventArgs e)
    {
        if (endDragging)
        {
            endMoved = true;
            string dateText;
            // Half width is taken from the start thumb; both thumbs are created 12 wide.
            int halfThumb = start.Width / 2;
            // The end thumb must stay at least one thumb width right of the start thumb.
            int minX = start.Location.X + halfThumb * 2;
            Point point = new Point(e.X + end.Location.X - halfThumb, 0);
            if (point.X > endLimitX)
            {
                point = new Point(endLimitX, 0);
            }
            if (point.X < minX)
            {
                point = new Point(minX, 0);
            }
            int index = GetIndexFromLocation(point);
            // Forced at least one index past RangeStart, so the range cannot collapse while
            // dragging.
            if (index <= RangeStart)
            {
                index = RangeStart + 1;
            }
            point = GetThumbLocation(index);
            end.Location = point;

            if (isRainfall)
            {
                if (mapControl.dateTime_0 != null && index < mapControl.dateTime_0.Length)
                {
                    dateText = AppHelpers.FormatDateTime(mapControl.dateTime_0[index]);
                    mapControl.ShowLocation(dateText, point.X + 10);
                    return;
                }
            }
            else
            {
                index++;
                if (profileView.gclass93_0.Timestamps != null && index < profileView.gclass93_0.Timestamps.Length)
                {
                    dateText = AppHelpers.FormatDateTime(profileView.gclass93_0.Timestamps[index]);
                    profileView.ShowLocation(dateText, point.X + 10);
                    return;
                }
            }
        }
    }

    // MouseUp
    private void end_MouseUp(object sender, MouseEventArgs e)
    {
        bool refreshNeeded = false;
        bool valueMoved = false;

        try
        {
            if (endDragging && endMoved)
            {
                int num = start.Width / 2;
                int minX = start.Location.X + num * 2;
                Point point = new Point(e.X + end.Location.X - num, 0);
                if (point.X > endLimitX)
                {
                    point = new Point(endLimitX, 0);
                }
                if (point.X < minX)
                {
                    point = new Point(minX, 0);
                }
                end.Location = point;
                RangeEnd = GetIndexFromLocation(point);
                // The committed RangeEnd is kept at RangeStart + 1 or more.
                if (RangeEnd <= RangeStart)
                {
                    RangeEnd = RangeStart + 1;
                }
                point = GetThumbLocation(RangeEnd);
                end.Location = point;
                // Pulls the bar value down to the new end, mirroring start_MouseUp.
                if (((NRangeElement)bar.TrackBarElement).Value > RangeEnd)
                {
                    suppressValueChanged = true;
                    ((NRangeElement)bar.TrackBarElement).Value = RangeEnd;
                    refreshNeeded = true;
                    suppressValueChanged = false;
                    valueMoved = true;
                }

                if (isRainfall)
                {
                    mapControl.ShowLocation("", 0);
                    // Only RangeEnd is checked against the length of dateTime_0; RangeStart is
                    // smaller, so it falls within that bound too.
                    if (RangeEnd < mapControl.dateTime_0.Length)
                    {
                        mapControl.method_9().SetTimelineRange(mapControl.dateTime_0[RangeStart], mapControl.dateTime_0[RangeEnd]);
                    }
                }
                else
                {
                    profileView.ShowLocation("", 0);
                    // Profile mode shifts both indices by one and applies the range only when the
                    // end slot exists. Unlike start_MouseUp, the end is not clamped to the last
                    // slot.
                    num = RangeEnd + 1;
                    int num3 = RangeStart + 1;
                    if (profileView.gclass93_0.Timestamps != null && num < profileView.gclass93_0.Timestamps.Length)
                    {
                        profileView.mainForm.MapPanel.ApplyDateRange(profileView.gclass93_0.Timestamps[num3], profileView.gclass93_0.Timestamps[num]);
                    }
                }
            }
            endDragging = false;
            endMoved = false;

            // Same finish as start_MouseUp: resume playback if it was paused, otherwise refresh
            // only when the bar value moved.
            if (resumePlayback)
            {
                if (isRainfall)
                {
                    mapControl.ToggleAnimation();
                }
                else
                {
                    profileView.TogglePlayback();
                }
                resumePlayback = false;
                return;
            }

            if (refreshNeeded)
            {
                if (isRainfall)
                {
                    mapControl.ApplyFrame();
                    return;
                }
                if (valueMoved)
                {
                    profileView.ClearFollowCheck();
                }
                profileView.RefreshProfilePanel();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    // MouseEnter
    private void start_MouseEnter(object sender, EventArgs e)
    {
        // Shared by both thumbs; the sender decides whether RangeStart or RangeEnd is labelled.
        TPoint tpoint = (TPoint)sender;
        tpoint.IsHighlighted = true;
        tpoint.Refresh();

        int index;
        if ((object)tpoint == (object)start)
        {
            index = RangeStart;
        }
        else
        {
            index = RangeEnd;
        }

        string dateText;
        if (isRainfall)
        {
            if (mapControl.dateTime_0 != null && index < mapControl.dateTime_0.Length)
            {
                dateText = AppHelpers.FormatDateTime(mapControl.dateTime_0[index]);
                // Uses a DPI-scaled 10-pixel offset, where the drag handlers use a raw 10.
                mapControl.ShowLocation(dateText, tpoint.Location.X + AppHelpers.ScaleHorizontal(10));
                return;
            }
        }
        else
        {
            index++;
            if (profileView.gclass93_0.Timestamps != null && index < profileView.gclass93_0.Timestamps.Length)
            {
                dateText = AppHelpers.FormatDateTime(profileView.gclass93_0.Timestamps[index]);
                profileView.ShowLocation(dateText, tpoint.Location.X + AppHelpers.ScaleHorizontal(10));
            }
        }
    }

    // MouseLeave
    private void start_MouseLeave(object sender, EventArgs e)
    {
        // Removes the highlight and clears the date label in whichever view is active.
        TPoint tpoint = (TPoint)sender;
        tpoint.IsHighlighted = false;
        tpoint.Refresh();
        if (isRainfall)
        {
            mapControl.ShowLocation("", 0);
            return;
        }
        profileView.ShowLocation("", 0);
    }

    // ValueChanged for the control in the middle
    private void Bar_ValueChanged(object sender, EventArgs e)
    {
        try
        {
            // A change that follows ValueUpdateRequested while the left button is up is undone by
            // restoring pendingValue, with the write suppressed so it does not re-enter.
            if (Control.MouseButtons != MouseButtons.Left && valueUpdatePending)
            {
                suppressValueChanged = true;
                ((NRangeElement)bar.TrackBarElement).Value = pendingValue;
                suppressValueChanged = false;
                valueUpdatePending = false;
                return;
            }

            // Any other change consumes the pending request.
            valueUpdatePending = false;
            // Writes made by this control itself stop here.
            if (suppressValueChanged)
            {
                return;
            }

            // Clamps the value into the range. Each write-back is suppressed so it does not run
            // this handler's clamping and refresh again.
            int value = ((NRangeElement)bar.TrackBarElement).Value;
            if (value < RangeStart)
            {
                value = RangeStart;
                suppressValueChanged = true;
                ((NRangeElement)bar.TrackBarElement).Value = value;
                suppressValueChanged = false;
            }
            if (value > RangeEnd)
            {
                value = RangeEnd;
                suppressValueChanged = true;
                ((NRangeElement)bar.TrackBarElement).Value = value;
                suppressValueChanged = false;
            }

            ((Control)bar).Refresh();
            // Map mode redraws its frame. Profile mode clears the follow check only for a
            // left-button change, then refreshes the panel.
            if (isRainfall)
            {
                mapControl.ApplyFrame();
                return;
            }
                
            if (Control.MouseButtons == MouseButtons.Left)
            {
                profileView.ClearFollowCheck();
            }
            profileView.RefreshProfilePanel();
        }
        catch (Exception exception)
        {
            // Errors are written to the console rather than shown in a dialog.
            Console.Write(exception.ToString());
        }
    }

    // ValueUpdateRequested
    private void Bar_ValueUpdateRequested(object sender, NValueUpdateEventArgs e)
    {
        // Captures the bar value at request time for Bar_ValueChanged to restore.
        pendingValue = ((NRangeElement)bar.TrackBarElement).Value;
        valueUpdatePending = true;
    }

    /// <summary>
    /// The write is not suppressed, so Bar_ValueChanged runs and refreshes the view for the new
    /// frame.
    /// </summary>
    internal void ResetToRangeStart()
    {
        ((NRangeElement)bar.TrackBarElement).Value = RangeStart;
    }

    /// <summary>
    /// True while the bar value can step back without leaving the range; CanIncrease is the same
    /// test at RangeEnd.
    /// </summary>
    internal bool CanDecrease()
    {
        return ((NRangeElement)bar.TrackBarElement).Value > RangeStart;
    }

    internal bool CanIncrease()
    {
        return ((NRangeElement)bar.TrackBarElement).Value < RangeEnd;
    }

    internal void ResetRange()
    {
        // Resets to a short default range covering the whole bar with the position at 0.
        RangeStart = 0;
        // Index 0 maps to x 4 for any nonzero Maximum, so the start thumb can be placed before the
        // maximum changes.
        start.Location = GetThumbLocation(RangeStart);
        // Maximum becomes 10 in map mode and 9 in profile mode, and RangeEnd is read back so it
        // matches either.
        SetMaximum(10);
        RangeEnd = GetMaximum();
        end.Location = GetThumbLocation(RangeEnd);
        ((NRangeElement)bar.TrackBarElement).Value = 0;
    }

    internal void SetMaximumAndClamp(int maximum)
    {
        SetMaximum(maximum);
        // A start past the new maximum falls back to 0 rather than being clamped. The limits are
        // then recomputed because Maximum changed; the start thumb is not moved here.
        if (RangeStart > GetMaximum())
        {
            RangeStart = 0;
        }
        if (RangeEnd > GetMaximum())
        {
            RangeEnd = GetMaximum();
        }
        startLimitX = GetThumbLocation(0).X;
        endLimitX = GetThumbLocation(((NRangeElement)bar.TrackBarElement).Maximum).X;
    }

    internal void SetRange(int first, int last)
    {
        // Reversed arguments are swapped.
        if (first > last)
        {
            int swap = first;
            first = last;
            last = swap;
        }
        else if (first == last)
        {
            // An empty range is widened by one toward the side with room. With Maximum 9, (5,5)
            // becomes (5,6) and (9,9) becomes (8,9).
            if (last == GetMaximum())
            {
                first--;
            }
            else
            {
                last++;
            }
        }
        // The range is then clamped to 0..Maximum.
        if (first < 0)
        {
            first = 0;
        }
        if (last > GetMaximum())
        {
            last = GetMaximum();
        }
        RangeStart = first;
        RangeEnd = last;
        start.Location = GetThumbLocation(RangeStart);
        end.Location = GetThumbLocation(RangeEnd);
        // GetCurrentValue clamps the bar value into the new range as a side effect. In profile
        // mode it returns the value plus one, so these comparisons use that shifted number.
        if (GetCurrentValue() < RangeStart)
        {
            SetCurrentValue(RangeStart);
            return;
        }
        if (GetCurrentValue() > RangeEnd)
        {
            SetCurrentValue(RangeEnd);
        }
    }

    /// <summary>
    /// Clamps the value and passes it to SetCurrentValue, which clamps it again against the same
    /// bounds.
    /// </summary>
    internal void SetValueClamped(int value)
    {
        if (value < RangeStart)
        {
            value = RangeStart;
        }
        if (value > RangeEnd)
        {
            value = RangeEnd;
        }
        SetCurrentValue(value);
    }

    /// <summary>
    /// Disposes the designer components, then lets the base control dispose itself and its child
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes control objects (2 TPoints and the bar)
    /// </summary>
    private void InitializeComponent()
    {
        bar = new ClickJumpTrackBar();
        end = new TPoint();
        start = new TPoint();

        ((System.ComponentModel.ISupportInitialize)bar).BeginInit();
        SuspendLayout();
        // 
        // bar
        // 
        ((Control)bar).Dock = DockStyle.Bottom;
        ((Control)bar).Location = new System.Drawing.Point(0, 10);
        ((Control)bar).Name = "bar";
        ((Control)bar).Size = new System.Drawing.Size(703, 18);
        ((Control)bar).TabIndex = 2;
        ((NUIElement)bar.TrackBarElement).Padding = new NPadding(0, 0, 0, 0);
        bar.TrackBarElement.ThumbSize = new Nevron.GraphicsCore.NSize(8, 15);
        bar.TrackBarElement.TickInfo = new NTickInfo(2, 1, TickStyle.None);
        // 
        // end
        // 
        end.BackColor = System.Drawing.Color.Transparent;
        end.State = TPoint.IndicatorState.Negative;
        end.Location = new System.Drawing.Point(688, 0);
        end.Name = "end";
        end.Size = new System.Drawing.Size(12, 12);
        end.TabIndex = 1;
        end.MouseDown += new MouseEventHandler(end_MouseDown);
        end.MouseMove += new MouseEventHandler(end_MouseMove);
        end.MouseEnter += new EventHandler(start_MouseEnter);
        end.MouseLeave += new EventHandler(start_MouseLeave);
        end.MouseUp += new MouseEventHandler(end_MouseUp);
        // 
        // start
        // 
        start.BackColor = System.Drawing.Color.Transparent;
        start.State = TPoint.IndicatorState.Positive;
        start.Location = new System.Drawing.Point(4, 0);
        start.Name = "start";
        start.Size = new System.Drawing.Size(12, 12);
        start.TabIndex = 0;
        start.MouseDown += new MouseEventHandler(start_MouseDown);
        start.MouseMove += new MouseEventHandler(start_MouseMove);
        start.MouseEnter += new EventHandler(start_MouseEnter);
        start.MouseLeave += new EventHandler(start_MouseLeave);
        start.MouseUp += new MouseEventHandler(start_MouseUp);

        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(end);
        Controls.Add(start);
        Controls.Add(bar);
        Name = nameof(Configure);
        Padding = new Padding(0, 0, 0, 2);
        Size = new System.Drawing.Size(703, 30);
        Load += new EventHandler(Configure_Load);
        Resize += new EventHandler(Configure_Resize);
        ((System.ComponentModel.ISupportInitialize)bar).EndInit();
        ResumeLayout(false);
    }
}
