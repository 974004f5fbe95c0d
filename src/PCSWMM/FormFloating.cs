/*
 * A resizable standalone window that hosts tabs dragged out of other hosts. It has a toolbar tab
 * strip on top and a content panel below that shows the selected tab's control. Selection changes
 * in the strip go through ShowTab, which swaps the content and builds the window title, and
 * removing the last tab closes the window. ShowForItem places and shows the window, adds the tab
 * and selects it on a 200 ms one-shot timer. A separate refresh timer, started by callers and
 * stopped on closing, re-shows that pending tab whenever its control has left this window.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Scripts;
using PCSWMM;
using System.Linq;

namespace PCSWMM
{
    public class FormFloating : Form, IPanelHost
    {

        public FormFloating()
        {
            // Read before InitializeComponent. It may be null, which leaves the icon at its
            // default and sets Owner to null.
            FormMain main = AppContext.MainForm;

            this.InitializeComponent();

            this.FormBorderStyle = FormBorderStyle.Sizable;


            if (main != null)
            {
                this.Icon = main.Icon;
            }

            this.Text = null;

            this.MinimumSize = new Size(768, 408);

            this.Owner = main;

            // CreateToolbarPanel returns the toolbar and passes back, through the out parameter,
            // the strip that every tab handler here binds to. Both are then sized from the
            // designer panels.
            this.toolbar = FormMain.CreateToolbarPanel(out this.tabStrip);

            this.toolbar.Location = new Point(0, 0);
            this.toolbar.Width = this.pnlTop.Width;
            // One pixel taller than pnlTop, so the toolbar overlaps the top row of pnlMain.
            this.toolbar.Height = this.pnlTop.Height + 1;
            this.Controls.Add(this.toolbar);

            this.tabStrip.Width = this.pnlMain.Width;
            this.tabStrip.Height = this.toolbar.Height;
            this.tabStrip.Margin = 2;
            this.toolbar.Controls.Add(this.tabStrip);

            // Selection switches the shown content; removal closes the window once the strip is
            // empty.
            this.tabStrip.SelectionChanged += new TabStrip.TabChangedHandler(this.OnSelectionChanged);

            this.tabStrip.TabRemoved += new TabStrip.TabChangedHandler(this.OnTabRemoved);

            // Both are raised in the z-order so they draw over pnlTop, which fills the same area.
            this.toolbar.BringToFront();
            this.tabStrip.BringToFront();

            NUIManager.ApplyPalette(this);

            this.pnlMain.ApplyTheme();

            this.FormClosing += this.FormFloating_FormClosing;
            this.Resize += this.FormFloating_Resize;
            this.ResizeBegin += this.FormFloating_ResizeBegin;
        }


        /// <summary>
        /// The strip's TabHost, which SetOwner assigns. It is null when there is no strip or no
        /// host has been set.
        /// </summary>
        internal IPanelHost GetDockTarget()
        {
            return this.tabStrip?.TabHost;
        }

        public Form GetForm()
        {
            return this;
        }

        /// <summary>
        /// This is what ends a floating window once its last tab is gone.
        /// </summary>
        private void OnTabRemoved(TabStrip strip, DragEventArgs2 e)
        {
            if (this.tabStrip.TabCount == 0)
            {
                this.Close();
            }
        }




        /// <summary>
        /// Lets FormFloating_Resize tell growing from shrinking. A resize that arrives without a
        /// ResizeBegin compares against the empty default or a stale size; against the empty
        /// default it reads as growing.
        /// </summary>
        private void FormFloating_ResizeBegin(object sender, EventArgs e)
        {
            this.sizeBeforeResize = new Size(this.Width, this.Height);
        }

        private void FormFloating_Resize(object sender, EventArgs e)
        {
            // Any exception during relayout is shown in the error dialog rather than escaping the
            // resize event.
            try
            {
                FormMain formMain = AppContext.MainForm;
                this.toolbar.Width = this.pnlTop.Width;
                this.tabStrip.Width = this.pnlTop.Width;
                this.tabStrip.ApplyIconSize();
                // Panel toolbars are relaid out only in alternate mode. Each of the four main-form
                // tabs is checked to see whether it currently lives in this strip, and the bool
                // says whether the window got wider.
                if (this.tabStrip.mode == FormMain.ExportMode.Alternate)
                {
                    if (formMain.mapTab.tabStrip == this.tabStrip)
                    {
                        formMain.MapPanel.UpdateToolbarLayout(this.sizeBeforeResize.Width < this.Width);
                    }
                    if (formMain.scriptsTab.tabStrip == this.tabStrip)
                    {
                        formMain.ScriptsForm().UpdateCommandStyles(this.sizeBeforeResize.Width < this.Width);
                    }
                    if (formMain.graphTab.tabStrip == this.tabStrip)
                    {
                        formMain.Graph.LayoutCommands();
                    }
                    if (formMain.tableTab.tabStrip == this.tabStrip)
                    {
                        formMain.GIStable.UpdateToolbarLayout(this.sizeBeforeResize.Width < this.Width);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }



        private void FormFloating_FormClosing(object sender, FormClosingEventArgs e)
        {
                      
            // Stopped before anything else, so the tick cannot reach a window that is being
            // emptied.
            this.StopRefreshTimer();
            // When the owner is closing, the method returns at once and leaves the controls and
            // tabs in place.
            if (e.CloseReason == CloseReason.FormOwnerClosing)
            {
                return;
            }
            // Otherwise the hosted controls are removed first, then the tabs are detached and
            // cleared from the strip, and finally the dock host's tabs are cleared.
            this.pnlMain.Controls.Clear();
            this.Controls.Clear();
            this.tabStrip.DetachTabs();
            this.tabStrip.Clear2();
            this.tabStrip.TabHost?.ClearTabs();
        }

        /// <summary>
        /// Offers this strip as a drop candidate, except when the dragged tab is its only tab;
        /// moving that tab would empty the strip and close this window.
        /// </summary>
        internal void CollectPanes(List<TabStrip> strips, DraggableTab tab)
        {
            if (tab.tabStrip == this.tabStrip && this.tabStrip.TabCount == 1)
            {
                return;
            }
            strips.Add(this.tabStrip);
        }

        private void OnSelectionChanged(TabStrip strip, DragEventArgs2 e)
        {
            this.ShowTab(e.tab);
        }

        /// <summary>
        /// With a tab, shows its control in pnlMain and titles the window from it. With null, the
        /// title falls back to the scripts host's name or a fixed text.
        /// </summary>
        private void ShowTab(DraggableTab tab)
        {
            if (tab != null)
            {
                // Set only for script editors; it selects the title source below.
                IFileItem fileItem = null;
                this.pnlMain.ShowControl(tab.content);
                // Chart content resets its selected tab. Script editor content becomes the current
                // script tab and supplies its file for the title.
                if (tab.content is GigaChart)
                {
                    ((GigaChart)tab.content).ResetSelectedTab();
                }
                else if (tab.content is PCSWMM.Scripts.ScriptEditor)
                {
                    PCSWMM.Scripts.ScriptEditor.SetCurrentTab((ScriptEditor)tab.content);                
                    fileItem = ((ScriptEditor)tab.content).File;
                }

                // Title precedence runs: script module name, then any file name, then the scripts
                // form's own Name with no prefix, then the tab header.
                if (fileItem is ScriptFile)
                {
                    this.SetTitle(((ScriptFile)fileItem).GetModuleName());
                }
                else if (fileItem != null)
                {
                    this.SetTitle(fileItem.Name);
                }
                else if (tab.content is FormScripts)
                {
                    this.Text = ((FormScripts)tab.content).Name;
                }
                else
                {
                    this.SetTitle(tab.header);
                }

                // The strip's selected tab, which may differ from the tab just shown, is asked to
                // dock its list at the main form's left panel width if it is a list host.
                if (this.tabStrip.SelectedTab != null)
                {
                    Control control_ = this.tabStrip.SelectedTab.content;
                    if (control_ is IListHost)
                    {
                        ((IListHost)control_).DockList(null, AppContext.MainForm.LeftPanelWidth());
                    }
                }
            }
            else
            {
                if (this.GetDockTarget() is FormScripts)
                {
                    this.Text = ((FormScripts)this.GetDockTarget()).Name;
                    return;
                }
                this.Text = "PCSWMM";
            }
        }

        /// <summary>
        /// With a scripts form as dock target the result is "name: title", for example "Scripts:
        /// Model1". Otherwise it is the fixed prefix, the word spacing text, then the title.
        /// </summary>
        internal void SetTitle(string title)
        {
            if (this.GetDockTarget() is FormScripts)
            {
                this.Text = ((FormScripts)this.GetDockTarget()).Name + ": " + title;
                return;
            }
            this.Text = "PCSWMM" + AppConstants.WordSpacing() + title;
        }

        /// <summary>
        /// Only a hidden window is sized and placed. The tab is added in every case, and selection
        /// is deferred to a one-shot timer.
        /// </summary>
        internal void ShowForItem(DraggableTab tab)
        {
            if (!this.Visible)
            {
                this.ClientSize = tab.content.Size;
                Point location = tab.DragInfo.GetFloatingBounds().Location;
                // Example: mouse at (500,300) with grab offset (40,10) gives a window location of
                // (460,290).
                if (location.IsEmpty)
                {
                    Point position_ = Control.MousePosition;
                    DragInfo dragInfo = tab.DragInfo;
                    location = new Point(position_.X - dragInfo.GetGrabOffset().X, position_.Y - dragInfo.GetGrabOffset().Y);
                }
                this.Location = location;
                // Manual start position keeps Show from overriding the location just set.
                this.StartPosition = FormStartPosition.Manual;
                base.Show();
            }
            this.Text = tab.header;
            // A tab coming from another strip is first detached from its strips.
            if (tab.tabStrip != this.tabStrip)
            {
                tab.DetachFromStrips();
            }
            this.tabStrip.AddTab(tab);
            // Used by both the activation tick and the refresh timer.
            this.pendingTab = tab;
            Timer timer = new Timer
            {
                Interval = 200
            };
            timer.Tick += this.OnActivateTimerTick;
            timer.Start();
        }

        /// <summary>
        /// One-shot: the timer stops and disposes itself. If the pending tab is already selected
        /// but its control sits outside this window, selection is cleared first, so the next
        /// assignment is a change from null and ShowTab pulls the control in.
        /// </summary>
        private void OnActivateTimerTick(object sender, EventArgs e)
        {
            Timer timer = (Timer)sender;
            timer.Stop();
            timer.Dispose();
            if (this.tabStrip.SelectedTab == this.pendingTab && this.pendingTab.content.TopLevelControl != this)
            {
                this.tabStrip.SelectedTab = null;
            }
            this.tabStrip.SelectedTab = this.pendingTab;
        }

        /// <summary>
        /// Ignored while hidden. Otherwise the tab is re-shown when its control is not under this
        /// window or is not a direct child of pnlMain.
        /// </summary>
        internal void RefreshItem(DraggableTab tab)
        {
            if (!this.Visible)
            {
                return;
            }
            bool flag = tab.content.TopLevelControl != this;
            bool flag2 = tab.content.Parent != this.pnlMain;
            if (flag || flag2)
            {
                this.ShowTab(tab);
            }
        }

        internal void LoadItems(Dictionary<string, DraggableTab> tabsByName)
        {
            this.tabStrip.CollectTabsByName(tabsByName);
        }

        internal void RefreshItems(List<DraggableTab> tabs)
        {
            this.tabStrip.SetTabs(tabs.ToArray());
        }

        internal void RefreshPane()
        {
            this.tabStrip.UpdateTabBounds();
            this.tabStrip.Refresh();
        }

        /// <summary>
        /// A second call while a timer exists does nothing. The timer ticks every 800 ms until
        /// StopRefreshTimer runs, which closing also does.
        /// </summary>
        internal void StartRefreshTimer()
        {
            if (this.refreshTimer == null)
            {
                this.refreshTimer = new Timer();
                this.refreshTimer.Interval = 800;
                this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
                this.refreshTimer.Start();
            }
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            // Idle until ShowForItem sets a pending tab. A window sitting at (0,0) gets the tab's
            // drag state reset and moves to the tab's floating location.
            if (this.pendingTab != null && this.Visible)
            {
                this.RefreshItem(this.pendingTab);
                if (this.Location.IsEmpty)
                {
                    this.pendingTab.ResetDrag();
                    this.Location = this.pendingTab.DragInfo.GetFloatingBounds().Location;
                }
                return;
            }
        }

        /// <summary>
        /// Nulling the field lets StartRefreshTimer create a fresh timer later. Calling this with
        /// no timer does nothing.
        /// </summary>
        internal void StopRefreshTimer()
        {
            if (this.refreshTimer != null)
            {
                this.refreshTimer.Stop();
                this.refreshTimer.Dispose();
                this.refreshTimer = null;
            }
        }

        /// <summary>
        /// Null or empty lists are ignored; otherwise all tabs are added in one call and the strip
        /// is repainted.
        /// </summary>
        public void AddTabs(List<DraggableTab> tabs)
        {
            if (tabs != null && tabs.Count > 0)
            {
                this.tabStrip.AddTabs(tabs.ToArray());
                this.tabStrip.Refresh();
            }
        }

        public void RemoveTabs(List<DraggableTab> tabs)
        {
        }

        public void ClearTabs()
        {
        }

        /// <summary>
        /// Delegates placement to FormMain with this window's strip and true as the final flag.
        /// </summary>
        void IPanelHost.AddPanelItems(List<TabStrip> strips, DraggableTab tab)
        {
            FormMain.PositionChainedWindows(strips, tab, this.tabStrip, true);
        }

        /// <summary>
        /// Copies this strip's state into the given strip; null is ignored.
        /// </summary>
        public void RemovePanelItem(TabStrip strip)
        {
            if (strip != null)
            {
                strip.CopyStateFrom(this.tabStrip);
            }
        }

        /// <summary>
        /// Resolves an owner object to a live form. A disposed floating window defers to its dock
        /// target, and any other disposed form defers to its own Owner, recursively. A live form
        /// becomes Owner and, if it is a panel host, the strip's TabHost. A scripts form that is
        /// not a Form gets the main form as Owner and becomes TabHost.
        /// </summary>
        internal void SetOwner(object owner)
        {
            Form form = owner as Form;
            if (form != null)
            {
                if (form.IsDisposed)
                {
                    FormFloating formFloating = owner as FormFloating;
                    if (formFloating != null)
                    {
                        // The recursion ends when it reaches a null owner, which matches neither
                        // branch and changes nothing.
                        this.SetOwner(formFloating.GetDockTarget());
                        return;
                    }
                    this.SetOwner(form.Owner);
                    return;
                }
                else
                {
                    this.Owner = form;
                    IPanelHost host = form as IPanelHost;
                    if (host != null)
                    {
                        this.tabStrip.TabHost = host;
                        return;
                    }
                }
            }
            else
            {
                FormScripts formScripts = owner as FormScripts;
                if (formScripts != null)
                {
                    this.Owner = AppContext.MainForm;
                    this.tabStrip.TabHost = formScripts;
                }
            }
        }


        private ToolbarDecorator toolbar;

        internal TabStrip tabStrip;

        private Size sizeBeforeResize;

        /// <summary>
        /// Last tab given to ShowForItem. While it is null the refresh tick does nothing.
        /// </summary>
        private DraggableTab pendingTab;

        /// <summary>
        /// Non-null only between StartRefreshTimer and StopRefreshTimer.
        /// </summary>
        private Timer refreshTimer;

        #region Designer Generated Code



        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }




        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private Panel pnlTop;



        /// <summary>
        /// Fills the area below pnlTop and shows the selected tab's control.
        /// </summary>
        private ContentHost pnlMain;
        /// <summary>
        /// pnlMain is added before pnlTop, which puts pnlTop lower in the z-order. pnlTop therefore
        /// docks first, and pnlMain fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlMain = new ContentHost();
            this.SuspendLayout();

            // 
            // pnlTop
            // 
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(926, 26);
            this.pnlTop.TabIndex = 0;

            // 
            // pnlMain
            // 
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 26);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(926, 549);
            this.pnlMain.TabIndex = 1;




            // 
            // FormFloating
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(926, 575);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlTop);
            this.Name = "FormFloating";
            this.Text = "FormFloating";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
