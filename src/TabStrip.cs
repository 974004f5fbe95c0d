/*
 * Custom-drawn WinForms control that keeps an ordered list of DraggableTab objects, lays them out
 * left to right, paints them itself and tracks the selected tab. When the tabs do not fit,
 * UpdateVisibleTabs picks a window that starts at firstVisibleIndex. It splits the list into
 * visibleTabs and hiddenTabs: the hidden tabs before the window come first, counted by
 * hiddenBeforeCount, then those after it. An overflow arrow lists the hidden tabs in a menu. Mouse
 * handlers drive selection, close buttons and dragging through TabDragHandler, and in MultiRow
 * mode OnPaint reorders tabs live under the pointer. A selection history stack supplies the next
 * selection when a tab is removed or the incoming tab is cleared; other methods save and load tab
 * names as XML and pass icon sizes to main-form panels.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Scripts;
using PCSWMM.Properties;

[DebuggerDisplay("Name = {Name}")]
public partial class TabStrip : System.Windows.Forms.Control
{
    // Fields
    private List<DraggableTab> tabs;
    /// <summary>
    /// Previously selected tabs, most recent on top. PushSelectionHistory removes any earlier copy
    /// of a tab before pushing it, and RemoveTab and the IncomingTab setter pop from it to choose
    /// the next selection.
    /// </summary>
    private Stack<DraggableTab> selectionHistory;
    /// <summary>
    /// Raised from the SelectedTab setter after the selection changes, before the previous tab gets
    /// RaiseDropped.
    /// </summary>
    public event TabChangedHandler SelectionChanged;
    /// <summary>
    /// Raised by RemoveTab after the removed tab is gone and a replacement selection has been made.
    /// </summary>
    public event TabChangedHandler TabRemoved;
    /// <summary>
    /// Raised when the mouse goes down on a close button. The tab is removed only if a handler
    /// exists and leaves the args unhandled; with no handler attached, nothing is removed.
    /// </summary>
    public event TabPressHandler TabPressed;
    private bool showCloseButtons;
    private bool multiRow;
    /// <summary>
    /// Set during a left-button drag in MultiRow mode; with pressedTab it makes OnPaint place the
    /// pressed tab at the pointer instead of in its slot.
    /// </summary>
    private bool isReordering;
    /// <summary>
    /// Index into tabs of the first tab shown; every tab before it is hidden and listed at the
    /// front of hiddenTabs.
    /// </summary>
    private int firstVisibleIndex;
    /// <summary>
    /// Pixels taken off the available width and used to shift the overflow arrow left.
    /// </summary>
    private int scrollOffset;
    private List<DraggableTab> visibleTabs;
    private List<DraggableTab> hiddenTabs;
    /// <summary>
    /// Number of leading hiddenTabs entries that come before the visible run; entries from this
    /// index on follow the run.
    /// </summary>
    private int hiddenBeforeCount;
    /// <summary>
    /// Hit area for the overflow arrow, computed while painting as the arrow triangle grown by 3
    /// pixels on each side.
    /// </summary>
    private Rectangle arrowBounds;
    private TimedContextMenu overflowMenu;
    /// <summary>
    /// Tab under the pointer at mouse-down. It is cleared on mouse-up, on a move with no buttons
    /// held, and when that tab is removed.
    /// </summary>
    private DraggableTab pressedTab;
    /// <summary>
    /// Client coordinates of the last mouse-down, used as the origin for the drag threshold in
    /// OnMouseMove.
    /// </summary>
    private Point mouseDownLocation;
    private Rectangle stripBounds;
    /// <summary>
    /// Tab being dragged in from elsewhere. While set it is the highlighted tab, and it is painted
    /// after the last tab when the left button is down.
    /// </summary>
    private DraggableTab incomingTab;
    private DraggableTab selectedTab;
    /// <summary>
    /// Left inset before the first tab; the constructor sets it to 6.
    /// </summary>
    private int margin;
    private bool suppressHighlight;
    private NTooltip tooltip;
    private System.Windows.Forms.Timer playTimer;
    private IPanelHost tabHost;
    /// <summary>
    /// Screen position of the pointer at the previous tooltip timer tick, used to tell whether the
    /// pointer has stayed still.
    /// </summary>
    private Point lastMousePosition;
    internal TabDragHandler dragHandler;
    /// <summary>
    /// Result of the last ComputeIconSize call made by ApplyIconSize.
    /// </summary>
    public FormMain.ExportMode IconMode;

    // Methods
    public bool ShowCloseButtons
    {
        get
        {
            return this.showCloseButtons;
        }
        set
        {
            this.showCloseButtons = value;
        }
    }

    public bool MultiRow
    {
        get
        {
            return this.multiRow;
        }
        set
        {
            this.multiRow = value;
        }
    }

    /// <summary>
    /// Width tabs may occupy, excluding the margin and scroll offset, and also the arrow area when
    /// close buttons are on. Example: a 400-pixel client width, margin 6, offset 0 and a 13-pixel
    /// font with close buttons on give 400 - 6 - 0 - 21 = 373.
    /// </summary>
    internal int GetAvailableWidth()
    {
        int width = ((base.ClientRectangle.Width - this.margin) - this.ScrollOffset);
        if (this.ShowCloseButtons)
        {
            width -= this.GetArrowAreaWidth();
        }
        return width;
    }

    internal int ScrollOffset
    {
        get
        {
            return this.scrollOffset;
        }
        set
        {
            // Repaints at once, and only when the value actually changes.
            if (this.scrollOffset != value)
            {
                this.scrollOffset = value;
                this.Refresh();
            }
        }
    }

    public int TabCount
    {
        get
        {
            if (this.tabs != null)
            {
                return this.tabs.Count;
            }
            return 0;
        }
    }

    public Rectangle StripBounds
    {
        get
        {
            return this.stripBounds;
        }
        set
        {
            this.stripBounds = value;
        }
    }

    /// <summary>
    /// Setting null ends an incoming drag and reselects. Setting a tab makes it the selected and
    /// highlighted tab even though it is not in tabs.
    /// </summary>
    public DraggableTab IncomingTab
    {
        get
        {
            return this.incomingTab;
        }
        set
        {
            this.incomingTab = value;
            // Fallback order for the next selection: the top of the selection history, then the
            // first tab, then nothing.
            if (this.incomingTab == null)
            {
                DraggableTab next;
                if (this.selectionHistory.Count > 0)
                {
                    next = this.selectionHistory.Pop();
                }
                else if (this.tabs.Count > 0)
                {
                    next = this.tabs[0];
                }
                else
                {
                    next = null;
                }
                // The setter ignores an assignment that matches the current selection, so clearing
                // to null first makes the full selection path, with its events, run again for
                // next.
                if ((this.SelectedTab == next) && (next != null))
                {
                    this.SelectedTab = null;
                }
                this.SelectedTab = next;
            }
            else
            {
                // Stores this strip on the incoming tab's gcontrol11_1; ContainsTab accepts the
                // incoming tab, so the selection below succeeds.
                this.incomingTab.gcontrol11_1 = this;
                if (this.SelectedTab != this.incomingTab)
                {
                    this.SelectedTab = this.incomingTab;
                }
                // A left-button drag arriving in a MultiRow strip is treated as an in-strip
                // reorder, so OnPaint slots the tab among the visible ones at the pointer.
                if ((System.Windows.Forms.MouseButtons.Left == System.Windows.Forms.Control.MouseButtons) && this.MultiRow)
                {
                    this.pressedTab = this.incomingTab;
                    this.isReordering = true;
                }
            }
            this.Refresh();
        }
    }

    /// <summary>
    /// Goes through the SelectedTab setter, so history, events and scrolling all happen; does
    /// nothing when the strip is empty.
    /// </summary>
    internal void SelectFirstTab()
    {
        if ((this.tabs != null) && (this.tabs.Count > 0))
        {
            this.SelectedTab = this.tabs[0];
        }
    }

    public DraggableTab SelectedTab
    {
        get
        {
            return this.selectedTab;
        }
        set
        {
            // Acts only on a real change to a tab in the list, the incoming tab, or null (which
            // ContainsTab accepts so the selection can be cleared).
            if ((this.selectedTab != value) && this.ContainsTab(value))
            {
                DraggableTab previous = this.selectedTab;
                this.selectedTab = value;
                this.PushSelectionHistory();
                // While the left button is held, repainting and scrolling into view are skipped; a
                // drag in progress is laid out by OnPaint instead.
                if (Control.MouseButtons != System.Windows.Forms.MouseButtons.Left)
                {
                    this.Invalidate();
                    if (this.selectedTab != null)
                    {
                        this.EnsureSelectedVisible();
                    }
                }
                // One args object is reused and retargeted: the new tab for SelectionChanged, the
                // previous tab for its RaiseDropped call, then the new tab again.
                DragEventArgs2 e = new DragEventArgs2();
                e.tab = this.selectedTab;
                if (this.selectedTab != previous)
                {
                    if (this.SelectionChanged != null)
                    {
                        this.SelectionChanged(this, e);
                    }
                    if (previous != null)
                    {
                        e.tab = previous;
                        previous.RaiseDropped(this, e);
                    }
                }
                e.tab = this.selectedTab;
                // The incoming tab does not get RaiseReordered; only a tab selected from this
                // strip's own list does.
                if ((this.selectedTab != null) && (this.selectedTab != this.IncomingTab))
                {
                    this.selectedTab.RaiseReordered(this, e);
                }
            }
        }
    }

    /// <summary>
    /// Reference search over tabs. Null counts as contained so the selection can be cleared, and
    /// the incoming tab counts as well.
    /// </summary>
    private bool ContainsTab(DraggableTab tab)
    {
        if (tab == null)
        {
            return true;
        }
        for (int num = 0; num < this.tabs.Count; num++)
        {
            if (this.tabs[num] == tab)
            {
                return true;
            }
        }
        return (tab == this.IncomingTab);
    }

    /// <summary>
    /// Hides Control.Margin; changing it re-measures every tab and rebuilds the visible window.
    /// </summary>
    public new int Margin
    {
        get
        {
            return this.margin;
        }
        set
        {
            this.margin = value;
            this.UpdateTabBounds();
            this.Invalidate();
        }
    }

    /// <summary>
    /// Right edge of the last tab in list order, which may be a hidden tab; 0 when empty.
    /// </summary>
    public int LastTabRight
    {
        get
        {
            if (this.tabs.Count > 0)
            {
                return this.tabs[this.tabs.Count - 1].bounds.Right;
            }
            return 0;
        }
    }

    public bool SuppressHighlight
    {
        get
        {
            return this.suppressHighlight;
        }
        set
        {
            this.suppressHighlight = value;
        }
    }

    /// <summary>
    /// Keeps the drag handler's host in step with this strip's host, so dragHandler must exist
    /// before this setter runs.
    /// </summary>
    internal IPanelHost TabHost
    {
        get
        {
            return this.tabHost;
        }
        set
        {
            this.tabHost = value;
            this.dragHandler.host = this.tabHost;
        }
    }


    // Constructors
    public TabStrip()
    {
        this.margin = 6;
        this.tabs = new List<DraggableTab>();
        // The control paints everything in OnPaint with double buffering; Selectable lets it take
        // focus so the arrow keys reach OnKeyDown.
        base.SetStyle(ControlStyles.DoubleBuffer, true);
        base.SetStyle(ControlStyles.UserPaint, true);
        base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        base.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        base.SetStyle(ControlStyles.ResizeRedraw, true);
        base.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        base.SetStyle(ControlStyles.Selectable, true);
        base.UpdateStyles();
        this.BackColor = System.Drawing.Color.Transparent;
        // Created with a null host because TabHost is still unset; the TabHost assignment below
        // fills the host in through the setter.
        this.dragHandler = new TabDragHandler(this.TabHost);
        this.StripBounds = this.Bounds;
        this.selectionHistory = new Stack<DraggableTab>();
        this.tooltip = new NTooltip();
        this.tooltip.ShowDelay = 1;
        this.tooltip.HideDelay = 1;
        this.tooltip.HasRounding = false;
        // Polls the pointer every 500 ms; OnTooltipTimerTick shows a tooltip only once the pointer
        // has stayed put for a whole tick.
        this.playTimer = new System.Windows.Forms.Timer();
        this.playTimer.Interval = 500;
        this.playTimer.Tick += new System.EventHandler(this.OnTooltipTimerTick);
        this.TabHost = AppContext.MainForm;
        // The layout lists must exist before any layout or paint pass reads them.
        this.visibleTabs = new List<DraggableTab>();
        this.hiddenTabs = new List<DraggableTab>();
        this.overflowMenu = new TimedContextMenu();
    }

    /// <summary>
    /// Starts tooltip polling when the pointer enters.
    /// </summary>
    protected override void OnMouseEnter(EventArgs e)
    {
        this.playTimer.Enabled = true;
    }

    /// <summary>
    /// Left and Right are claimed as input keys so they reach OnKeyDown instead of moving focus.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
        if ((keyData == Keys.Left) || (keyData == Keys.Right))
        {
            return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Cycles the selection with wraparound. With three tabs and index 2 selected, Right gives
        // 3, which wraps to 0. With nothing selected the index is -1, so Right picks 0 and Left
        // gives -2, which wraps to the last tab.
        if ((this.tabs != null) && (this.tabs.Count >= 2))
        {
            int index;
            if (e.KeyCode == Keys.Right)
            {
                index = this.GetSelectedIndex();
                index++;
                if (index >= this.tabs.Count)
                {
                    index = 0;
                }
                if ((index >= 0) && (index < this.tabs.Count))
                {
                    this.SelectedTab = this.tabs[index];
                    this.Focus();
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                index = this.GetSelectedIndex();
                index--;
                if (index < 0)
                {
                    index = this.tabs.Count - 1;
                }
                if ((index >= 0) && (index < this.tabs.Count))
                {
                    this.SelectedTab = this.tabs[index];
                    this.Focus();
                }
            }
        }
    }

    /// <summary>
    /// Index of the selection in tabs, or -1 when nothing is selected or the selection is the
    /// incoming tab.
    /// </summary>
    private int GetSelectedIndex()
    {
        if (this.SelectedTab != null)
        {
            for (int num = 0; num < this.tabs.Count; num++)
            {
                if (this.tabs[num] == this.SelectedTab)
                {
                    return num;
                }
            }
        }
        return -1;
    }

    private void OnTooltipTimerTick(object sender, EventArgs e)
    {
        // Tooltips are handled only while no mouse button is pressed.
        if (Control.MouseButtons == System.Windows.Forms.MouseButtons.None)
        {
            Point point = Control.MousePosition;
            bool mouseStill = false;
            if ((point.X == this.lastMousePosition.X) && (point.Y == this.lastMousePosition.Y))
            {
                mouseStill = true;
            }
            this.lastMousePosition = point;
            point = this.PointToClient(point);
            DraggableTab tab = this.GetTabAt(point);
            // Hit testing covers visible tabs only. A new tooltip is shown only when the text
            // differs and the pointer has not moved since the previous tick; a moving pointer over
            // a different tab removes the current tooltip instead.
            if ((tab != null) && !string.IsNullOrEmpty(tab.Tooltips))
            {
                if (this.tooltip.Content.Text != tab.Tooltips)
                {
                    if (mouseStill)
                    {
                        this.tooltip.Content.Text = tab.Tooltips;
                        this.tooltip.SetTooltip(this);
                    }
                    else
                    {
                        this.tooltip.RemoveTooltip();
                    }
                }
            }
            else
            {
                this.tooltip.RemoveTooltip();
            }
        }
    }

    /// <summary>
    /// Writes the fields directly, so clearing incomingTab here skips the setter's reselection and
    /// repaint.
    /// </summary>
    public void ResetDrag()
    {
        this.pressedTab = null;
        this.incomingTab = null;
        this.isReordering = false;
    }

    /// <summary>
    /// Empties the list, history and selection fields directly, so no events fire and nothing
    /// repaints; visibleTabs and hiddenTabs keep their old entries until the next
    /// UpdateVisibleTabs.
    /// </summary>
    public void Clear2()
    {
        this.tabs.Clear();
        this.selectionHistory.Clear();
        this.incomingTab = null;
        this.selectedTab = null;
        this.pressedTab = null;
    }

    /// <summary>
    /// The owner is recorded on the tab before the duplicate check. A tab already in the list,
    /// compared by reference, is not added again, and the selection is left as it is.
    /// </summary>
    public void AddTab(DraggableTab tab)
    {
        tab.gcontrol11_0 = this;
        for (int i = 0; i < this.tabs.Count; i++)
        {
            if (this.tabs[i] == tab)
            {
                return;
            }
        }
        this.incomingTab = null;
        this.tabs.Add(tab);
        if (this.TabHost != null)
        {
            // The host is passed the whole current list, not just the new tab.
            this.TabHost.RemoveTabs(this.tabs);
        }
        this.UpdateTabBounds();
    }

    /// <summary>
    /// Appends with no duplicate check and marks every tab, old and new, as owned by this strip.
    /// When nothing is selected, the first tab in the list is selected.
    /// </summary>
    internal void AddTabs(DraggableTab[] newTabs)
    {
        this.incomingTab = null;
        this.tabs.AddRange(newTabs);
        for (int i = 0; i < this.tabs.Count; i++)
        {
            this.tabs[i].gcontrol11_0 = this;
        }
        if (this.TabHost != null)
        {
            this.TabHost.RemoveTabs(this.tabs);
        }
        if (this.selectedTab == null)
        {
            this.SelectedTab = this.tabs[0];
        }
        this.UpdateTabBounds();
    }

    /// <summary>
    /// MultiRow strips rebuild their window first; EnsureSelectedVisible then rebuilds it again and
    /// scrolls if the selection dropped out of view.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        if (this.MultiRow)
        {
            this.UpdateVisibleTabs();
        }
        this.EnsureSelectedVisible();
    }

    /// <summary>
    /// Removes every copy of the current selection and of the incoming tab, then pushes the
    /// selection. ToArray lists the stack top first, so walking it from the end pushes the bottom
    /// back first and keeps the order. With [C,B,A] top first, selecting B gives [B,C,A].
    /// </summary>
    private void PushSelectionHistory()
    {
        if (this.selectedTab != null)
        {
            if (this.selectionHistory.Count > 0)
            {
                DraggableTab[] history = this.selectionHistory.ToArray();
                this.selectionHistory.Clear();
                for (int j = history.Length - 1; j >= 0; j--)
                {
                    if ((history[j] != this.selectedTab) && (history[j] != this.IncomingTab))
                    {
                        this.selectionHistory.Push(history[j]);
                    }
                }
            }
            // The incoming tab is never pushed, so it is not reselected after the drag ends.
            if (this.IncomingTab != this.selectedTab)
            {
                this.selectionHistory.Push(this.selectedTab);
            }
        }
    }

    /// <summary>
    /// Rebuilds the window and returns early when the selection is already visible, is not in tabs
    /// (for example the incoming tab), or is not among the hidden tabs.
    /// </summary>
    private void EnsureSelectedVisible()
    {
        int availableWidth;
        this.UpdateVisibleTabs();
        int index = this.IndexOfSelected(this.visibleTabs);
        if (index >= 0)
        {
            return;
        }
        index = this.IndexOfSelected(this.tabs);
        if (index < 0)
        {
            return;
        }
        index = this.IndexOfSelected(this.hiddenTabs);
        if (index < 0)
        {
            return;
        }
        int previousFirst = this.firstVisibleIndex;
        try
        {
            // A selection hidden before the window simply becomes the first visible tab.
            if (index < this.hiddenBeforeCount)
            {
                this.firstVisibleIndex = index;
                return;
            }
            // Otherwise it sits after the window. The loops walk back from it and add widths until
            // they fill the available width, so the window ends with the selection.
            availableWidth = this.GetAvailableWidth();
            int x = 0;
            int gap = LayoutHelpers.ControlGap / 2;
            for (int i = index; i >= this.hiddenBeforeCount; i--)
            {
                x += this.hiddenTabs[i].bounds.Width + gap;
                if (x >= availableWidth)
                {
                    // Scrolls right so the selected hidden tab ends the visible run: the count
                    // already shown plus the hidden index walked back to, plus one, becomes the
                    // first visible index.
                    this.firstVisibleIndex = (this.visibleTabs.Count + i) + 1;
                    return;
                }
            }
            // If the hidden run alone does not fill the width, the walk continues back through the
            // visible tabs; visibleTabs[j] is tabs[hiddenBeforeCount + j], so the window starts
            // just after the tab that overflowed.
            for (int j = this.visibleTabs.Count - 1; j >= 0; j--)
            {
                x += this.visibleTabs[j].bounds.Width + gap;
                if (x >= availableWidth)
                {
                    this.firstVisibleIndex = (this.hiddenBeforeCount + j) + 1;
                    return;
                }
            }
        }
        finally
        {
            // Also runs on the early return above; the layout and repaint happen only when the
            // window actually moved.
            if (previousFirst != this.firstVisibleIndex)
            {
                this.UpdateVisibleTabs();
                this.Refresh();
            }
        }
    }

    /// <summary>
    /// Reference search; returns -1 when the selection is absent or null and the list holds no
    /// null.
    /// </summary>
    private int IndexOfSelected(List<DraggableTab> list)
    {
        int index = -1;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == this.SelectedTab)
            {
                return i;
            }
        }
        return index;
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        Graphics graphics2 = pevent.Graphics;
        // flag starts as whether the left button is down; it later decides whether the pressed tab
        // is held back and drawn on top.
        bool flag = System.Windows.Forms.MouseButtons.Left == Control.MouseButtons;
        Point point = Control.MousePosition;
        point = base.PointToClient(point);
        if ((this.tabs != null) && (this.tabs.Count != 0))
        {
            this.LayoutVisibleTabs();
            // During a MultiRow reorder, LayoutDraggedTab pulls the pressed tab out and reinserts
            // it at the pointer. Clearing flag then makes the loop skip the pressed tab so it is
            // drawn last, above its neighbours.
            if ((flag && this.isReordering) && (this.MultiRow && (this.pressedTab != null)))
            {
                if (this.visibleTabs.Count > 0)
                {
                    this.LayoutDraggedTab();
                    flag = false;
                }
            }
            DraggableTab dragged = null;
            Rectangle rectangle = Rectangle.Empty;
            for (int i = 0; i < this.visibleTabs.Count; i++)
            {
                if (!flag && (this.pressedTab == this.visibleTabs[i]))
                {
                    dragged = this.pressedTab;
                }
                else if ((i <= 0) || !this.visibleTabs[i].bounds.IntersectsWith(rectangle))
                {
                    rectangle = this.visibleTabs[i].bounds;
                    this.DrawTab(graphics2, point, this.visibleTabs[i], this.visibleTabs[i].bounds, this.ShowCloseButtons);
                }
            }
            // The pressed tab is drawn last, and CommitReorder then writes the visible order back
            // into tabs.
            if (dragged != null)
            {
                this.DrawTab(graphics2, point, dragged, dragged.bounds, this.ShowCloseButtons);
                this.CommitReorder();
            }
            // While the left button is down, the incoming tab is drawn 3 pixels right of the last
            // tab in list order, level with the first tab, and without a close button.
            if ((this.IncomingTab != null) & flag)
            {
                Rectangle incomingBounds = new Rectangle(this.tabs[this.tabs.Count - 1].bounds.Right + 3, this.tabs[0].bounds.Y, this.IncomingTab.bounds.Width, this.IncomingTab.bounds.Height);
                this.DrawTab(graphics2, point, this.incomingTab, incomingBounds, false);
            }
            this.DrawOverflowArrow(graphics2, point);
        }
        else if ((this.IncomingTab != null) & flag)
        {
            Rectangle incomingBounds = new Rectangle(this.Margin + 3, (this.Height - this.IncomingTab.bounds.Height) / 2, this.IncomingTab.bounds.Width, this.IncomingTab.bounds.Height);
            this.DrawTab(graphics2, point, this.incomingTab, incomingBounds, false);
        }
    }

    /// <summary>
    /// Repacks only the X positions of the visible tabs from the margin; sizes and Y come from
    /// UpdateTabBounds.
    /// </summary>
    private void LayoutVisibleTabs()
    {
        int x = this.margin;
        int gap = LayoutHelpers.ControlGap / 2;
        for (int i = 0; i < this.visibleTabs.Count; i++)
        {
            this.visibleTabs[i].bounds.X = x;
            x = (x + this.visibleTabs[i].bounds.Width) + gap;
        }
    }

    /// <summary>
    /// MultiRow only. Rebuilds tabs as the hidden tabs before the window, then the visible tabs in
    /// their current (possibly dragged) order, then the hidden tabs after, which makes a reorder
    /// permanent.
    /// </summary>
    private void CommitReorder()
    {
        if (this.MultiRow)
        {
            this.tabs.Clear();
            for (int i = 0; i < this.hiddenBeforeCount; i++)
            {
                this.tabs.Add(this.hiddenTabs[i]);
            }
            this.tabs.AddRange(this.visibleTabs);
            for (int j = this.hiddenBeforeCount; j < this.hiddenTabs.Count; j++)
            {
                this.tabs.Add(this.hiddenTabs[j]);
            }
        }
    }

    /// <summary>
    /// Removes the pressed tab from visibleTabs and packs the rest from the margin, decrementing i
    /// so the entry that slides down is not skipped.
    /// </summary>
    private void LayoutDraggedTab()
    {
        int x = this.margin;
        int gap = LayoutHelpers.ControlGap / 2;
        for (int i = 0; i < this.visibleTabs.Count; i++)
        {
            if (this.visibleTabs[i] == this.pressedTab)
            {
                this.visibleTabs.RemoveAt(i);
                i--;
            }
            else
            {
                this.visibleTabs[i].bounds.X = x;
                x = (x + this.visibleTabs[i].bounds.Width) + gap;
            }
        }
        if (this.visibleTabs.Count != 0)
        {
            int index = 0;
            Point point = this.PointToClient(Control.MousePosition);
            // A rectangle the pressed tab would fill at the pointer. Start point minus target X is
            // the grab offset inside the tab, both in screen coordinates from mouse-down. Grabbing
            // 10 pixels in with the pointer at client X 200 gives X 190.
            Rectangle t = new Rectangle(point.X - (this.pressedTab.DragInfo.GetStartPoint().X - this.pressedTab.DragInfo.GetTargetBounds().X), this.pressedTab.bounds.Y, this.pressedTab.bounds.Width, this.pressedTab.bounds.Height);
            DraggableTab lastTab = this.visibleTabs[this.visibleTabs.Count - 1];
            // Insertion index: 0 when the pointer is left of the first tab's Middle or the first
            // tab passes IsMostlyVisible for the rectangle. Otherwise the last slot when the last
            // tab passes it, the end when past the last tab's Middle, else the first pair whose
            // middles straddle the pointer or whose tab passes the test.
            if ((point.X >= this.visibleTabs[0].Middle) && !this.visibleTabs[0].IsMostlyVisible(t))
            {
                if (lastTab.IsMostlyVisible(t))
                {
                    index = this.visibleTabs.Count - 1;
                }
                else if (point.X > lastTab.Middle)
                {
                    index = this.visibleTabs.Count;
                }
                else
                {
                    for (int j = 1; j < this.visibleTabs.Count; j++)
                    {
                        if (((this.visibleTabs[j - 1].Middle <= point.X) && (point.X < this.visibleTabs[j].Middle)) || this.visibleTabs[j].IsMostlyVisible(t))
                        {
                            index = j;
                            break;
                        }
                        if (this.visibleTabs[j - 1].IsMostlyVisible(t))
                        {
                            index = j - 1;
                            break;
                        }
                    }
                }
            }
            else
            {
                index = 0;
            }
            // The dragged tab follows the pointer but is clamped between the margin and the right
            // limit, which also leaves room for the overflow arrow when tabs are hidden.
            x = point.X - (this.pressedTab.DragInfo.GetStartPoint().X - this.pressedTab.DragInfo.GetTargetBounds().X);
            if (x < this.margin)
            {
                x = this.margin;
            }
            int maxX = this.GetAvailableWidth() + this.margin;
            if (this.hiddenTabs.Count > 0)
            {
                maxX = (maxX - gap) - this.GetArrowAreaWidth();
            }
            if ((x + this.pressedTab.bounds.Width) > maxX)
            {
                x = maxX - this.pressedTab.bounds.Width;
            }
            this.pressedTab.bounds.X = x;
            // Tabs from the insertion point on shift right by the dragged width plus the gap,
            // opening its slot.
            for (int i = index; i < this.visibleTabs.Count; i++)
            {
                this.visibleTabs[i].bounds.X += this.pressedTab.bounds.Width + gap;
            }
            // The tab is put back only if this strip owns it or it is the incoming tab; otherwise
            // it stays out of the visible list.
            if ((this.pressedTab.gcontrol11_0 == this) || (this.pressedTab == this.IncomingTab))
            {
                this.visibleTabs.Insert(index, this.pressedTab);
            }
        }
    }

    /// <summary>
    /// Drops tabs owned by other strips, picks the window start, then fills visibleTabs from it. A
    /// tab whose right edge plus gap reaches the limit, and every tab after it, become hidden.
    /// Example: margin 6, available 373 (limit 379), 100-pixel tabs, 4-pixel gap: x runs 110, 214,
    /// 318, 422, so three tabs show.
    /// </summary>
    private void UpdateVisibleTabs()
    {
        this.RemoveForeignTabs();
        int maxX = this.GetAvailableWidth() + this.margin;
        // When every tab fits, the window always starts at 0; otherwise the current start is
        // adjusted to fill any free space.
        if (this.GetTotalTabsWidth() < this.GetAvailableWidth())
        {
            this.firstVisibleIndex = 0;
        }
        else
        {
            this.AdjustFirstVisibleIndex();
        }
        this.visibleTabs.Clear();
        this.CollectHiddenBefore();
        int x = this.margin;
        int gap = LayoutHelpers.ControlGap / 2;
        int first = this.firstVisibleIndex;
        int i = first;
        int count = this.tabs.Count;
        for (i = first; i < count; i++)
        {
            this.tabs[i].bounds.X = x;
            x = (x + this.tabs[i].bounds.Width) + gap;
            if (x >= maxX)
            {
                break;
            }
            this.visibleTabs.Add(this.tabs[i]);
        }
        this.AddHiddenTabsFrom(i);
    }

    /// <summary>
    /// Keeps the start if the tabs from it already overflow. Otherwise it steps the start back one
    /// tab at a time while the preceding tab still fits, so closing tabs or widening the strip
    /// leaves no gap at the right.
    /// </summary>
    private void AdjustFirstVisibleIndex()
    {
        int maxX = this.GetAvailableWidth() + this.margin;
        int x = this.margin;
        int gap = LayoutHelpers.ControlGap / 2;
        int first = this.firstVisibleIndex;
        int i = first;
        int count = this.tabs.Count;
        for (i = first; i < count; i++)
        {
            x = (x + this.tabs[i].bounds.Width) + gap;
            if (x >= maxX)
            {
                return;
            }
        }
        while (this.firstVisibleIndex > 0)
        {
            i = this.firstVisibleIndex - 1;
            if (i < this.tabs.Count)
            {
                x = (x + this.tabs[i].bounds.Width) + gap;
                if (x >= maxX)
                {
                    return;
                }
            }
            this.firstVisibleIndex--;
        }
    }

    /// <summary>
    /// Sum of each width plus the half gap over all tabs, excluding the margin.
    /// </summary>
    private int GetTotalTabsWidth()
    {
        int gap = LayoutHelpers.ControlGap / 2;
        int total = 0;
        for (int i = 0; i < this.tabs.Count; i++)
        {
            total += this.tabs[i].bounds.Width + gap;
        }
        return total;
    }

    /// <summary>
    /// Appends the tabs after the window; it relies on CollectHiddenBefore having reset hiddenTabs
    /// first.
    /// </summary>
    private void AddHiddenTabsFrom(int start)
    {
        for (int i = start; i < this.tabs.Count; i++)
        {
            this.hiddenTabs.Add(this.tabs[i]);
        }
    }

    /// <summary>
    /// Resets hiddenTabs to the tabs before the window and records how many there are, which every
    /// split of hiddenTabs depends on.
    /// </summary>
    private void CollectHiddenBefore()
    {
        this.hiddenTabs.Clear();
        for (int i = 0; i < this.firstVisibleIndex; i++)
        {
            this.hiddenTabs.Add(this.tabs[i]);
        }
        this.hiddenBeforeCount = this.hiddenTabs.Count;
    }

    private void RemoveForeignTabs()
    {
        bool removed = false;
        // Walks backwards so RemoveAt does not shift unvisited entries; a tab whose gcontrol11_0
        // is not this strip is dropped.
        for (int i = this.tabs.Count - 1; i >= 0; i--)
        {
            if (this.tabs[i].gcontrol11_0 != this)
            {
                this.tabs.RemoveAt(i);
                removed = true;
            }
        }
        if (removed)
        {
            // UpdateTabBounds ends in UpdateVisibleTabs, which calls back here; that second pass
            // finds nothing to remove, so it does not recurse further.
            this.UpdateTabBounds();
        }
    }

    private void DrawTab(Graphics graphics, Point mouse, DraggableTab tab, Rectangle tabBounds, bool drawClose)
    {
        if (tab != null)
        {
            // The tab's own stored bounds, not the passed rectangle, decide whether it is drawn; a
            // tab reaching past the control's width is skipped.
            if (tab.bounds.Right <= this.Width)
            {
                if (tabBounds.IsEmpty)
                {
                    this.UpdateTabBounds();
                }
                LinearGradientBrush brush;
                SolidBrush brush2 = new SolidBrush(Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight);
                bool isActive = false;
                int highlightKind;
                // The active tab is the incoming tab while one exists, else the selected tab;
                // suppressHighlight leaves every tab inactive.
                if (!this.suppressHighlight)
                {
                    if (this.incomingTab == null)
                    {
                        isActive = tab == this.selectedTab;
                    }
                    else
                    {
                        isActive = tab == this.incomingTab;
                    }
                }
                StringFormat format;
                int textInset;
                ScriptEditor editor;
                // The active tab gets a gradient when hovered or showing the current script, else
                // a flat ControlLight fill. It gets a border, and its bottom edge is repainted
                // ControlLight so it blends into the content below.
                if (isActive)
                {
                    if (this.IsTabHighlighted(tab, tabBounds, mouse, out highlightKind))
                    {
                        if (highlightKind == 0)
                        {
                            brush = new LinearGradientBrush(tabBounds, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight, LinearGradientMode.Vertical);
                        }
                        else
                        {
                            brush = new LinearGradientBrush(tabBounds, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark, LinearGradientMode.Vertical);
                        }
                        graphics.FillRectangle(brush, tabBounds);
                        brush.Dispose();
                    }
                    else
                    {
                        brush2.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlLight;
                        graphics.FillRectangle(brush2, tabBounds);
                    }
                    Pen pen = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);
                    graphics.DrawRectangle(pen, tabBounds);
                    pen.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlLight;
                    graphics.DrawLine(pen, tabBounds.X + 1, tabBounds.Bottom, tabBounds.Right - 1, tabBounds.Bottom);
                    pen.Dispose();
                }
                else if (this.IsTabHighlighted(tab, tabBounds, mouse, out highlightKind))
                {
                    if (highlightKind == 0)
                    {
                        brush = new LinearGradientBrush(tabBounds, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight, LinearGradientMode.Vertical);
                    }
                    else
                    {
                        brush = new LinearGradientBrush(tabBounds, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight, Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark, LinearGradientMode.Vertical);
                    }
                    graphics.FillRectangle(brush, tabBounds);
                    brush.Dispose();
                    Pen pen2 = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);
                    graphics.DrawRectangle(pen2, tabBounds);
                    pen2.Dispose();
                }
                if (isActive)
                {
                    brush2.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
                }
                else
                {
                    brush2.Color = FormMain.darkGrayColor;
                }
                format = this.CreateTextFormat();
                // The close button is drawn only on the hovered or selected tab, but its width is
                // taken from the text area on every tab, so text layout does not jump.
                if (drawClose)
                {
                    Rectangle closeBounds = this.GetCloseButtonBounds(tabBounds);
                    if (tabBounds.Contains(mouse) || (tab == this.selectedTab))
                    {
                        this.DrawCloseButton(graphics, brush2, format, closeBounds, closeBounds.Contains(mouse));
                    }
                    tabBounds.Width -= closeBounds.Width;
                }
                // Left text inset: half the height beyond 16 pixels, at least 3. Height 24 gives
                // 4; a lock icon adds 16 more for editors where IsPyb is set.
                textInset = Math.Max(3, (this.Height - 0x10) / 2);
                editor = tab.content as ScriptEditor;
                if ((editor != null) && editor.IsPyb)
                {
                    graphics.DrawImage(PCSWMM.Properties.Resources._16_lock, tabBounds.Left + textInset, tabBounds.Top + textInset, this.Font.Height, this.Font.Height);
                    textInset += 0x10;
                }
                tabBounds.Width -= textInset;
                tabBounds.X += textInset;
                graphics.DrawString(tab.header, this.Font, brush2, tabBounds, format);
                brush2.Dispose();
            }
        }
    }

    /// <summary>
    /// Kind 0 means hovered with no button held, drawn dark to light. Kind 1 means the tab's
    /// content is the current script editor, drawn with the gradient reversed.
    /// </summary>
    private bool IsTabHighlighted(DraggableTab tab, Rectangle tabBounds, Point mouse, out int highlightKind)
    {
        highlightKind = 0;
        if (tabBounds.Contains(mouse) && (System.Windows.Forms.MouseButtons.None == Control.MouseButtons))
        {
            return true;
        }

        highlightKind = 1;
        ScriptEditor editor = tab.content as ScriptEditor;
        if ((editor != null) && (editor == PCSWMM.Scripts.ScriptEditor.CurrentTab))
        {
            return true;
        }

        return false;
    }

    private void DrawOverflowArrow(Graphics graphics, Point mouse)
    {
        if (this.hiddenTabs.Count != 0)
        {
            // The arrow box is a square as wide as the arrow area, centred vertically, with a
            // right inset equal to the vertical one and shifted left by the scroll offset. Height
            // 25 with a 13-pixel font gives a 21-pixel box, inset 2.
            int arrowSize = this.GetArrowAreaWidth();
            int inset = (this.Height - arrowSize) / 2;
            Rectangle rectangle = new Rectangle(base.ClientRectangle.Width - inset - arrowSize, inset, arrowSize, arrowSize);
            if (this.ScrollOffset > 0)
            {
                rectangle.X -= this.ScrollOffset;
            }

            System.Drawing.Color color =
                    rectangle.Contains(mouse)
                    ? System.Drawing.Color.Black
                    : System.Drawing.Color.Gray;

            // The box shrinks to about ControlGap wide, the width is made even by growing left,
            // and the height becomes half the width, giving a downward triangle.
            inset = (arrowSize - LayoutHelpers.ControlGap) / 2;
            rectangle.Inflate(-inset, -inset);
            if ((rectangle.Width % 2) > 0)
            {
                rectangle.X--;
                rectangle.Width++;
            }
            rectangle.Height = rectangle.Width / 2;
            this.arrowBounds = rectangle;

            // arrowBounds is the triangle plus 3 pixels on each side, the area OnMouseDown tests
            // for opening the overflow menu.
            this.arrowBounds.Inflate(3, 3);
            Nevron.UI.WinForm.Controls.NUIRenderer.DrawArrow(graphics, rectangle, Nevron.UI.Direction.South, color, true);
        }
    }

    /// <summary>
    /// The brush belongs to DrawTab, which uses it for the text afterwards, so its colour is
    /// restored, along with the smoothing mode.
    /// </summary>
    private void DrawCloseButton(Graphics graphics, SolidBrush brush, StringFormat format, Rectangle buttonBounds, bool hot)
    {
        Pen pen = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);
        Color color = brush.Color;
        if (hot)
        {
            brush.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight;
            graphics.FillRectangle(brush, buttonBounds);
            graphics.DrawRectangle(pen, buttonBounds);
        }
        brush.Color = color;
        int crossSize = this.Font.Height;
        // The cross spans the font height divided by the square root of two, in integer maths: 13
        // gives 169 / 2 = 84, and sqrt 84 truncates to 9. It is centred by the button height on
        // both axes.
        crossSize = (int)Math.Sqrt((double)((crossSize * crossSize) / 2));
        int offset = (buttonBounds.Height - crossSize) / 2;
        int x = buttonBounds.X + offset;
        int y = buttonBounds.Y + offset;
        pen.Color = color;
        SmoothingMode smoothingMode = graphics.SmoothingMode;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.DrawLine(pen, x, y, x + crossSize, y + crossSize);
        graphics.DrawLine(pen, x, y + crossSize, x + crossSize, y);
        pen.Dispose();
        graphics.SmoothingMode = smoothingMode;
    }

    /// <summary>
    /// Square of the tab height minus 6, inset 3 pixels from the right and top; a 21-pixel-high tab
    /// gives 15 by 15 at Right - 18, Y + 3. Negative sizes clamp to 0.
    /// </summary>
    private Rectangle GetCloseButtonBounds(Rectangle tabBounds)
    {
        int inset = 3;
        int size = tabBounds.Height - 6;
        if (size < 0)
        {
            size = 0;
        }
        return new Rectangle((tabBounds.Right - inset) - size, tabBounds.Y + inset, size, size);
    }

    private StringFormat CreateTextFormat()
    {
        return new StringFormat { Alignment = System.Drawing.StringAlignment.Near, LineAlignment = System.Drawing.StringAlignment.Center };
    }

    /// <summary>
    /// Font height plus 8; also the minimum strip height and the basis for tab height in
    /// UpdateTabBounds.
    /// </summary>
    internal int GetArrowAreaWidth()
    {
        return (this.Font.Height + 8);
    }

    internal void UpdateTabBounds()
    {
        if (this.tabs.Count != 0)
        {
            int x = this.margin;
            int num = this.GetArrowAreaWidth();
            // Grows the control to at least the arrow area's height.
            if (this.Height < num)
            {
                this.Height = num;
            }
            int width;
            num = this.GetArrowAreaWidth();
            // Tabs start half the spare height down and run to the bottom edge. Height 30 with a
            // 13-pixel font gives top 4 and a tab height of 26.
            int top = (this.Height - num) / 2;
            int textPadding = LayoutHelpers.FormMargin;
            int gap = LayoutHelpers.ControlGap / 2;
            num = this.Height - top;
            for (int i = 0; i < this.tabs.Count; i++)
            {
                // Width is text width plus FormMargin, plus one tab height for a close button and
                // another for the lock icon, so both squares fit.
                width = AppHelpers.MeasureTextWidth(this.tabs[i].header, this.Font) + textPadding;
                if (this.ShowCloseButtons)
                {
                    width += num;
                }
                ScriptEditor editor = this.tabs[i].content as ScriptEditor;
                if ((editor != null) && editor.IsPyb)
                {
                    width += num;
                }
                this.tabs[i].bounds = new Rectangle(x, top, width, num);
                x = (x + width) + gap;
            }
            this.UpdateVisibleTabs();
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // Repaints on every move so hover highlights and the close button follow the pointer.
        this.Invalidate();
        try
        {
            if ((this.pressedTab != null) && (e.Button == System.Windows.Forms.MouseButtons.Left))
            {
                bool startDrag;
                // For a tab in a tabbed, non-MultiRow strip, dragging starts only after the
                // pointer leaves the strip vertically by more than FormMargin + ControlGap.
                // Otherwise any move beyond ControlGap from the mouse-down point starts it.
                if (!this.pressedTab.IsSingleTab && !this.MultiRow)
                {
                    int distance;
                    if (e.Y > base.ClientRectangle.Bottom)
                    {
                        distance = e.Y - base.ClientRectangle.Bottom;
                    }
                    else if (e.Y < base.ClientRectangle.Y)
                    {
                        distance = base.ClientRectangle.Y - e.Y;
                    }
                    else
                    {
                        distance = 0;
                    }
                    startDrag = distance > (LayoutHelpers.FormMargin + LayoutHelpers.ControlGap);
                }
                else
                {
                    startDrag = (Math.Abs((int)(e.X - this.mouseDownLocation.X)) > LayoutHelpers.ControlGap) || (Math.Abs((int)(e.Y - this.mouseDownLocation.Y)) > LayoutHelpers.ControlGap);
                }
                if (startDrag)
                {
                    // MultiRow strips reorder in place and repaint at once; StartDrag runs only if
                    // the tab allows dragging and is not already being dragged.
                    this.isReordering = this.MultiRow;
                    if (!this.pressedTab.IsDragging && this.pressedTab.AllowDrag)
                    {
                        this.StartDrag();
                    }

                    if (MultiRow)
                    {
                        isReordering = true;
                        Refresh();
                    }
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.None)
            {
                // Hovering only removes a stale tooltip; showing one is left to the timer, which
                // is restarted here.
                DraggableTab tab = this.GetTabAt(e.Location);
                if ((tab != null) && !string.IsNullOrEmpty(tab.Tooltips))
                {
                    if (this.tooltip.Content.Text != tab.Tooltips)
                    {
                        this.tooltip.RemoveTooltip();
                    }
                }
                else
                {
                    this.tooltip.RemoveTooltip();
                }
                if (!this.playTimer.Enabled)
                {
                    this.playTimer.Enabled = true;
                }
                // With no button held there is no drag in progress, so the pressed tab is
                // forgotten.
                this.pressedTab = null;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void StartDrag()
    {
        if ((this.pressedTab != null) && (this.pressedTab.content != null))
        {
            int titleHeight = 32;
            // A tab that is alone in its strip, whose strip has a top-level control and which does
            // not support reordering, is dragged with a placeholder 8 by 8 bitmap instead of a
            // preview.
            if (this.pressedTab.gcontrol11_0 != null && (this.pressedTab.gcontrol11_0.TabCount == 1) && ((this.pressedTab.gcontrol11_0.TopLevelControl != null) && !this.pressedTab.SupportReorder))
            {
                Bitmap placeholder = new Bitmap(8, 8);
                this.dragHandler.BeginDrag(this.pressedTab, placeholder);
                return;
            }
            // Preview size: content plus 4 pixels each side, plus a 32-pixel title band and one
            // strip height for the tab row.
            int width = this.pressedTab.content.Bounds.Width + 8;
            int height = ((this.pressedTab.content.Bounds.Height + 8) + titleHeight) + this.Height;
            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics2 = Graphics.FromImage(bitmap);
            Color color = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
            graphics2.Clear(color);
            Pen pen = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.Border);
            graphics2.DrawRectangle(pen, 0, 0, width - 1, height - 1);
            graphics2.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            Bitmap bitmap2 = FormMain.CaptureControlBitmap(this.pressedTab.content);
            // The captured content is centred horizontally, and its top is set so the bottom
            // margin equals the side margin; a gradient band one strip high sits just above it.
            int left = (width - bitmap2.Width) / 2;
            int top = (height - left) - bitmap2.Height;
            Rectangle rectangle = new Rectangle(left, top - this.Height, bitmap2.Width - 2, this.Height);
            LinearGradientBrush brush = new LinearGradientBrush(rectangle, Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlLight, Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark, LinearGradientMode.Vertical);
            graphics2.FillRectangle(brush, rectangle);
            brush.Dispose();
            SolidBrush brush2 = new SolidBrush(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
            StringFormat format = this.CreateTextFormat();
            format.Alignment = System.Drawing.StringAlignment.Center;
            rectangle = new Rectangle(0, 0, width, titleHeight);
            Font font = new Font(this.Font.FontFamily, this.Font.Size * 1.2f, FontStyle.Bold);
            graphics2.DrawString(this.pressedTab.header, font, brush2, rectangle, format);
            brush2.Dispose();
            graphics2.DrawImage(bitmap2, left, top);
            graphics2.DrawRectangle(pen, left, top, bitmap2.Width - 2, bitmap2.Height - 2);
            graphics2.DrawRectangle(pen, left, top - this.Height, bitmap2.Width - 2, this.Height);
            bitmap2.Dispose();
            // The main form's icon is scaled into a 16-pixel square at 10, 8 in the title band.
            bitmap2 = AppContext.MainForm.Icon.ToBitmap();
            rectangle = new Rectangle(0, 0, bitmap2.Width, bitmap2.Height);
            Rectangle rectangle2 = new Rectangle(10, 8, 0x10, 0x10);
            graphics2.DrawImage(bitmap2, rectangle2, rectangle, GraphicsUnit.Pixel);
            // The tab is drawn on the band at its strip position less the margin, never left of
            // the content.
            rectangle = this.pressedTab.bounds;
            rectangle.Y = top - rectangle.Height;
            if (this.margin > 0)
            {
                rectangle.X -= this.margin;
            }
            if (rectangle.X < left)
            {
                rectangle.X = left;
            }
            Point point = Control.MousePosition;
            point = base.PointToClient(point);
            this.DrawTab(graphics2, point, this.pressedTab, rectangle, this.ShowCloseButtons);
            // The preview's tab rectangle and full size are stored on the tab's DragInfo before
            // the handler takes over.
            DragInfo info = this.pressedTab.DragInfo;
            info.SetSourceBounds(rectangle);
            info.SetFloatingBounds(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            pen.Dispose();
            bitmap2.Dispose();
            this.dragHandler.BeginDrag(this.pressedTab, bitmap);
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        this.playTimer.Enabled = false;
        // Clearing the stored text makes the next hover show the tooltip again; the repaint drops
        // any hover highlight.
        this.tooltip.Content.Text = null;
        base.OnMouseLeave(e);
        this.Refresh();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        this.ResetDrag();
    }

    protected override void OnMouseDown(MouseEventArgs mouseEvent)
    {
        try
        {
            this.mouseDownLocation = mouseEvent.Location;
            this.isReordering = false;
            // In MultiRow mode a left click inside the arrow's hit area opens the overflow menu
            // instead of pressing a tab.
            if ((this.MultiRow && (System.Windows.Forms.MouseButtons.Left == mouseEvent.Button) && this.arrowBounds.Contains(this.mouseDownLocation)))
            {
                this.ShowOverflowMenu();
            }
            else
            {
                this.pressedTab = this.GetTabAt(mouseEvent.Location);
                // A press on a close button goes to TabPressed and never reaches base.OnMouseDown
                // or the selection code.
                if (this.IsOnCloseButton(this.pressedTab, mouseEvent.Location))
                {
                    if (this.TabPressed != null)
                    {
                        DockEventArgs e = new DockEventArgs(this.pressedTab);
                        this.TabPressed(this, e);
                        if (!e.GetHandled())
                        {
                            this.RemoveTab(this.pressedTab);
                        }
                    }
                }
                else
                {
                    if (this.pressedTab != null)
                    {
                        // Records the press point and the tab's rectangle in screen coordinates;
                        // LayoutDraggedTab derives the grab offset from them.
                        DragInfo info = this.pressedTab.DragInfo;
                        info.SetStartPoint(Control.MousePosition);
                        Point point = base.PointToScreen(this.pressedTab.bounds.Location);
                        info.SetTargetBounds(new Rectangle(point.X, point.Y, this.pressedTab.bounds.Width, this.pressedTab.bounds.Height));
                        this.SelectedTab = this.pressedTab;
                        if (this.selectedTab != null)
                        {
                            this.Invalidate();
                            this.EnsureSelectedVisible();
                        }
                        this.Focus();
                    }

                    base.OnMouseDown(mouseEvent);
                }
            }
        }
        catch (Exception exception)
        {
            // Errors here are written to the console rather than shown.
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Rebuilds the menu on each open, with one command per hidden tab that carries the tab in its
    /// Tag.
    /// </summary>
    private void ShowOverflowMenu()
    {
        if (this.hiddenTabs.Count != 0)
        {
            this.overflowMenu.Commands.Clear();
            for (int i = 0; i < this.hiddenTabs.Count; i++)
            {
                NCommand command = new NCommand();
                command.Properties.Text = this.hiddenTabs[i].header;
                command.Properties.Tag = this.hiddenTabs[i];
                this.overflowMenu.Commands.Add(command);
                command.Click += new CommandEventHandler(this.OnOverflowCommandClick);
            }
            this.overflowMenu.Show(Control.MousePosition);
        }
    }

    private void OnOverflowCommandClick(object sender, CommandEventArgs e)
    {
        try
        {
            NCommand command = sender as NCommand;
            if (command != null)
            {
                DraggableTab tag = command.Properties.Tag as DraggableTab;
                if (tag != null)
                {
                    // Selecting through the setter scrolls the chosen tab into view, since the
                    // left button is no longer held.
                    this.SelectedTab = tag;
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Uses the same geometry as DrawCloseButton; always false when close buttons are off or no tab
    /// was hit.
    /// </summary>
    private bool IsOnCloseButton(DraggableTab tab, Point location)
    {
        if ((tab != null) && this.ShowCloseButtons)
        {
            Rectangle rectangle = tab.bounds;
            rectangle = this.GetCloseButtonBounds(rectangle);
            return rectangle.Contains(location);
        }
        return false;
    }

    /// <summary>
    /// Only visible tabs can be hit; the first whose bounds contain the point wins.
    /// </summary>
    private DraggableTab GetTabAt(Point location)
    {
        for (int i = 0; i < this.visibleTabs.Count; i++)
        {
            if (this.visibleTabs[i].bounds.Contains(location))
            {
                return this.visibleTabs[i];
            }
        }
        return null;
    }

    internal void RemoveTab(DraggableTab tab)
    {
        // Removes the first reference match, then re-lays out before choosing a new selection.
        for (int i = 0; i < this.tabs.Count; i++)
        {
            if (this.tabs[i] == tab)
            {
                this.tabs.RemoveAt(i);
                if (this.pressedTab == tab)
                {
                    this.pressedTab = null;
                    this.isReordering = false;
                }
                this.UpdateTabBounds();
                if (this.tabs.Count > 0)
                {
                    if (this.selectionHistory.Count == 0)
                    {
                        this.SelectedTab = this.tabs[0];
                    }
                    else
                    {
                        // Pops history entries equal to the removed tab and falls back to the
                        // first tab if history runs out; other entries are taken as they come.
                        DraggableTab next = this.selectionHistory.Pop();
                        while (next == tab)
                        {
                            if (this.selectionHistory.Count == 0)
                            {
                                next = this.tabs[0];
                                break;
                            }
                            next = this.selectionHistory.Pop();
                        }
                        this.SelectedTab = next;
                    }
                }
                else
                {
                    this.SelectedTab = null;
                }
                if (this.TabRemoved != null)
                {
                    DragEventArgs2 e = new DragEventArgs2();
                    e.tab = tab;
                    this.TabRemoved(this, e);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Hands the whole list to the host and empties it; the selection and history fields are left
    /// unchanged.
    /// </summary>
    internal void DetachTabs()
    {
        if (this.TabHost != null)
        {
            this.TabHost.AddTabs(this.tabs);
        }
        this.tabs.Clear();
    }

    /// <summary>
    /// Tabs without a name are skipped, and for a repeated name the first tab already in the
    /// dictionary wins.
    /// </summary>
    internal void CollectTabsByName(Dictionary<string, DraggableTab> tabsByName)
    {
        for (int i = 0; i < this.tabs.Count; i++)
        {
            if (!string.IsNullOrEmpty(this.tabs[i].editorName) && !tabsByName.ContainsKey(this.tabs[i].editorName))
            {
                tabsByName.Add(this.tabs[i].editorName, this.tabs[i]);
            }
        }
    }

    /// <summary>
    /// True only for the same tabs, by reference, in the same order.
    /// </summary>
    private bool HasSameTabs(DraggableTab[] other)
    {
        if (this.tabs.Count != other.Length)
        {
            return false;
        }
        for (int i = 0; i < other.Length; i++)
        {
            if (this.tabs[i] != other[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Writes one empty Tab element with a Name attribute per named tab; the caller writes any
    /// enclosing element.
    /// </summary>
    internal void WriteTabNames(XmlWriter writer)
    {
        string elementName = "Tab";
        for (int i = 0; i < this.tabs.Count; i++)
        {
            if (!string.IsNullOrEmpty(this.tabs[i].editorName))
            {
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("Name", this.tabs[i].editorName);
                writer.WriteEndElement();
            }
        }
    }

    internal void GetTabNames(List<string> names)
    {
        names.Clear();
        for (int i = 0; i < this.tabs.Count; i++)
        {
            if (!string.IsNullOrEmpty(this.tabs[i].editorName))
            {
                names.Add(this.tabs[i].editorName);
            }
        }
    }

    /// <summary>
    /// Returns the live list, so changes through it affect the strip directly.
    /// </summary>
    internal ICollection<DraggableTab> GetTabs()
    {
        return this.tabs;
    }

    /// <summary>
    /// Reads Tab elements until the first end tag, which closes the enclosing element because each
    /// Tab is written empty. Names are case-insensitive, empty or repeated names are ignored, and
    /// each is stored with the value 8.
    /// </summary>
    internal static Dictionary<string, int> ReadTabNames(XmlReader reader)
    {
        string name;
        Dictionary<string, int> names = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if ((reader.Name == "Tab") && reader.HasAttributes)
                {
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name == "Name")
                        {
                            name = reader.Value;
                            if (!(string.IsNullOrEmpty(name) || names.ContainsKey(name)))
                            {
                                names.Add(name, 8);
                            }
                        }
                    }
                }
            }
            else if (reader.NodeType == XmlNodeType.EndElement)
            {
                return names;
            }
        }
        return names;
    }

    /// <summary>
    /// Does nothing when the new array matches the current tabs. Otherwise it keeps the current
    /// selection if that tab is still present, else picks the first new tab.
    /// </summary>
    internal void SetTabs(DraggableTab[] newTabs)
    {
        if (!this.HasSameTabs(newTabs))
        {
            int index;
            DraggableTab current = this.SelectedTab;
            this.Clear2();
            if (newTabs.Length != 0)
            {
                for (index = 0; index < newTabs.Length; index++)
                {
                    if (newTabs[index] == current)
                    {
                        break;
                    }
                }
                if ((current == null) || (index >= newTabs.Length))
                {
                    current = newTabs[0];
                }
                // Tabs still owned by another strip are detached from it before this strip takes
                // them.
                for (index = 0; index < newTabs.Length; index++)
                {
                    if (newTabs[index].gcontrol11_0 != this)
                    {
                        newTabs[index].DetachFromStrips();
                    }
                }
                // AddTabs selects the first tab because Clear2 cleared the selection; the next
                // line then applies the preserved choice.
                this.AddTabs(newTabs);
                this.SelectedTab = current;
            }
            this.Refresh();
        }
    }

    /// <summary>
    /// Computes one icon mode for this strip and passes it to each main-form panel whose tab lives
    /// here. tabStrip2 also updates three more controls, and errors go to the console.
    /// </summary>
    internal void ApplyIconSize()
    {
        FormMain mainForm = AppContext.MainForm;
        try
        {
            this.IconMode = this.ComputeIconSize();
            if (mainForm.draggableTab2.gcontrol11_0 == this)
            {
                mainForm.HydraulicPanel.ApplyIconSize(this.IconMode);
            }
            if (mainForm.draggableTab3.gcontrol11_0 == this)
            {
                mainForm.Graph.OnIconSizeChanged(this.IconMode);
            }
            if (mainForm.draggableTab4.gcontrol11_0 == this)
            {
                mainForm.GIStable.ApplyIconSize(this.IconMode);
            }
            if (mainForm.draggableTab1.gcontrol11_0 == this)
            {
                mainForm.MapPanel.ApplyToolbarSize(this.IconMode);
            }
            if (mainForm.draggableTab5.gcontrol11_0 == this)
            {
                mainForm.Documentation.UpdateIconSize(this.IconMode);
            }
            if (mainForm.draggableTab7.gcontrol11_0 == this)
            {
                mainForm.DetailsPanel.OnToolbarStateChanged(this.IconMode);
            }
            if (mainForm.draggableTab8.gcontrol11_0 == this)
            {
                mainForm.RightStatus.OnToolbarStateChanged(this.IconMode);
            }
            if (mainForm.draggableTab6.gcontrol11_0 == this)
            {
                mainForm.ScriptsForm().ApplyIconSize(this.IconMode);
            }
            if (this == mainForm.tabStrip2)
            {
                mainForm.ProjectCtrl.ApplyPanelMode(this.IconMode);
                mainForm.attrCtrl.SetIconMode(this.IconMode);
                mainForm.NotesPanel.ApplyToolbarSize(this.IconMode);
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Starts at 32 and lowers it to the smallest value reported by each visible panel whose tab is
    /// in this strip. Anything still 32 or more gives Alternate, anything lower Standard; a panel
    /// reporting 24 makes it Standard.
    /// </summary>
    internal FormMain.ExportMode ComputeIconSize()
    {
        int iconSize = 0x20;
        FormMain mainForm = AppContext.MainForm;
        if (mainForm.draggableTab1.Visible && (mainForm.draggableTab1.gcontrol11_0 == this))
        {
            int mapLimit = mainForm.MapPanel.method_68();
            if (iconSize > mapLimit)
            {
                iconSize = mapLimit;
            }
        }
        if (mainForm.draggableTab2.Visible && (mainForm.draggableTab2.gcontrol11_0 == this))
        {
            int hydraulicLimit = mainForm.HydraulicPanel.method_32();
            if (iconSize > hydraulicLimit)
            {
                iconSize = hydraulicLimit;
            }
        }
        if (mainForm.draggableTab3.Visible && (mainForm.draggableTab3.gcontrol11_0 == this))
        {
            int graphLimit = mainForm.Graph.method_119();
            if (iconSize > graphLimit)
            {
                iconSize = graphLimit;
            }
        }
        if (mainForm.draggableTab4.Visible && (mainForm.draggableTab4.gcontrol11_0 == this))
        {
            int tableLimit = mainForm.GIStable.GetPanelWidth();
            if (iconSize > tableLimit)
            {
                iconSize = tableLimit;
            }
        }
        if (mainForm.draggableTab6.Visible && (mainForm.draggableTab6.gcontrol11_0 == this))
        {
            int scriptsLimit = mainForm.ScriptsForm().GetIconSize();
            if (iconSize > scriptsLimit)
            {
                iconSize = scriptsLimit;
            }
        }
        if (iconSize >= 0x20)
        {
            return FormMain.ExportMode.Alternate;
        }
        return FormMain.ExportMode.Standard;
    }

    /// <summary>
    /// Standard matches a toolbar image width of 16 and Alternate a width of 32; a null toolbar or
    /// any other mode gives false.
    /// </summary>
    internal bool IsToolbarIconSize(NToolbar toolbar, FormMain.ExportMode mode)
    {
        if (toolbar != null)
        {
            if (mode == FormMain.ExportMode.Standard)
            {
                return (toolbar.ImageSize.Width == 0x10);
            }
            if (mode == FormMain.ExportMode.Alternate)
            {
                return (toolbar.ImageSize.Width == 0x20);
            }
        }
        return false;
    }

    /// <summary>
    /// Copies settings only, not tabs. Assigning the event field replaces this strip's TabPressed
    /// handlers with the other strip's list.
    /// </summary>
    internal void CopyStateFrom(TabStrip other)
    {
        this.ShowCloseButtons = other.ShowCloseButtons;
        this.TabPressed = other.TabPressed;
        this.MultiRow = other.MultiRow;
    }


    // Nested Types
    public delegate void TabChangedHandler(TabStrip strip, DragEventArgs2 e);

    public delegate void TabEventHandler(TabStrip strip, DragEventArgs2 e);

    public delegate void TabPressHandler(TabStrip strip, DockEventArgs e);
}
