using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using PCSWMM;
using PCSWMM.Scripts;
    public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
    {
#if REPEAT_HELD_OUT // repeats of the fields in FormScripts.cs (built)
        private IContainer components;

        private SplitContainer splitWatch;

        private SplitContainer splitMain;

        private CodeExplorer codeExplorer;

        private GripperSplitContainer splitOutput;

        private SplitContainer splitViews;

        private ContentHost pnlEditorA;

        private ContentHost pnlEditorB;

        private PanelOutput pnlOutputHeader;

        private ScriptWatch scriptWatch;

        private ToolbarDecorator pnlHeader;

        private StyledToolbar barControls;

        private NCommand runCommand;

        private NCommand stepOverCommand;

        private NCommand debugCommand;

        private NCommand newScriptCommand;

        private NCommand importCommand;

        private NCommand saveCommand;

        private NCommand saveAllCommand;

        private NCommand closeCommand;

        private NCommand stepOutCommand;

        private NCommand stopCommand;

        private NCommand commentCommand;

        private NCommand copyCommand;

        private NCommand helpCommand;

        private NCommand deleteCommand;

        private NCommand clearBreakpointsCommand;

        private NCommand renameCommand;

        private NCommand debugCommand2;

        private NCommand addBreakpointCommand;

        private NCommand layoutCommand;

        private NCommand commentCommand2;

        private NCommand twoPanelCommand;

        private NCommand horizontalLayoutCommand;

        private NStatusBar statusBar;

        private NStatusBarPanel staManager;

        private NStatusBarPanel staRunStatus;

        private NStatusBarPanel staPosition;

        private SeparatorLine lnOverStatus;
        private FormMain mainForm;
        private NProgressBar progressBar;
        private bool isLoading;
        private DateTime startupTime;
        private int cachedIconLimit;
#endif

        /// <summary>
        /// Both editors' states are copied into the same strip, so editorB's state is the one that
        /// remains wherever the two overlap.
        /// </summary>
        public void RemovePanelItem(TabStrip tabStrip)
        {
            tabStrip?.CopyStateFrom(editorA);

            tabStrip?.CopyStateFrom(editorB);
        }

        /// <summary>
        /// Callable from any thread. Off the UI thread the call is queued and returns at once, so
        /// the bar may not exist yet when this returns.
        /// </summary>
        public void SetProgressBar(string text, int maxValue)
        {
            if (this.InvokeRequired)
            {
                var action = new Action<string, int>(ShowProgressBar);

                this.BeginInvoke(action, new Object[] { text, maxValue });
            }
            else
            {
                ShowProgressBar(text, maxValue);
            }
        }

        public int GetProgress()
        {
            if (progressBar != null)
            {
                return progressBar.Properties.Maximum;
            }
            return 0;
        }

        public void SetProgress(int maximum)
        {
            if (progressBar != null)
            {
                progressBar.Properties.Maximum = maximum;

                progressBar.Properties.Value = 0;
            }
        }

        /// <summary>
        /// Runs on the UI thread. With the status bar shown, the bar is created on first use and
        /// again after disposal, then placed in the run-status panel at that panel's width; with it
        /// hidden, the call goes to the main window.
        /// </summary>
        private void ShowProgressBar(string text, int maxValue)
        {
            try
            {
                if (statusBar.Visible)
                {
                    if (progressBar == null || progressBar.IsDisposed)
                    {
                        progressBar = FormMain.CreateProgressBar();

                        progressBar.Palette = NUIManager.Palette;
                    }
                    staRunStatus.Control = progressBar;

                    progressBar.Width = staRunStatus.Width;

                    FormMain.ConfigureProgressBar(progressBar, text, maxValue);

                    SetProgressActive(true);
                }
                else
                {
                    mainForm.SetProgressBar(text, maxValue);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        /// <summary>
        /// True from the moment a bar is shown in this panel's status bar until it is hidden here;
        /// runs that report through the main window do not set it.
        /// </summary>
        public bool IsRunning()
        {
            return isLoading;
        }

        private void SetProgressActive(bool active)
        {
            isLoading = active;
        }

        public void SetRange(int value, int pumpEvents)
        {
            if (this.InvokeRequired)
            {
                var action = new Action<int, int>(ApplyProgressValue);

                this.BeginInvoke(action, new Object[] { value, pumpEvents });
            }
            else
            {
                ApplyProgressValue(value, pumpEvents);
            }
        }

        /// <summary>
        /// Same as SetRange with no message pumping; marshalled with BeginInvoke so worker threads
        /// never block on the UI.
        /// </summary>
        public void Step(int value)
        {
            if (this.InvokeRequired)
            {
                var action = new Action<int, int>(ApplyProgressValue);

                this.BeginInvoke(action, new Object[] { value, 0 });
            }
            else
            {
                ApplyProgressValue(value, 0);
            }
        }

        /// <summary>
        /// The value is applied only when it lies strictly between Minimum and Maximum; the end
        /// values themselves are ignored here, and HideProgressBar sets the bar to full before
        /// resetting it.
        /// </summary>
        private void ApplyProgressValue(int value, int pumpEvents)
        {
            try
            {
                if (statusBar.Visible)
                {
                    // progressBar is not null-checked here, so SetProgressBar must have run first
                    // while the status bar was visible; otherwise the exception is caught and
                    // written to the console.
                    if (value > progressBar.Properties.Minimum && value < progressBar.Properties.Maximum)
                    {
                        progressBar.Visible = true;

                        progressBar.Properties.ShowText = true;

                        progressBar.Properties.Value = value;

                        DateTime now = DateTime.Now;

                        // Repaints are throttled to one every 0.05 seconds. The value is still
                        // stored, so a skipped call only delays the redraw; for example calls at
                        // 0.00, 0.02 and 0.06 seconds repaint at 0.00 and 0.06.
                        if ((now - startupTime).TotalSeconds < 0.05)
                        {
                            return;
                        }

                        startupTime = now;

                        progressBar.Refresh();

                        // Pumping messages lets the form repaint during a long run on the UI
                        // thread, but it also lets other UI events run re-entrantly, so pass a
                        // positive value only where that is acceptable.
                        if (pumpEvents > 0)
                        {
                            Application.DoEvents();
                        }
                    }
                }
                else
                {
                    mainForm.SetRange(value, pumpEvents);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        public void CloseBar()
        {
            if (this.InvokeRequired)
            {
                var action = new Action(HideProgressBar);

                this.BeginInvoke(action, new Object[] { });
            }
            else
            {
                HideProgressBar();
            }
        }

        /// <summary>
        /// Order matters: the bar is shown full before it is hidden and zeroed, then detached from
        /// the panel so the panel's own text shows again. Exceptions are swallowed so closing never
        /// fails.
        /// </summary>
        private void HideProgressBar()
        {
            try
            {
                if (statusBar.Visible)
                {
                    // Nothing to hide if no progress was ever started in this panel; isLoading
                    // stays unchanged in that case.
                    if (progressBar == null)
                    {
                        return;
                    }
                    progressBar.Properties.Value = progressBar.Properties.Maximum;

                    progressBar.Visible = false;

                    progressBar.Properties.ShowText = false;

                    progressBar.Properties.Value = 0;

                    staRunStatus.Control = null;

                    SetProgressActive(false);

                    statusBar.Refresh();
                }
                else
                {
                    mainForm.CloseBar();
                }
            }
            catch
            {
            }
        }

        public void SetCaption(string text)
        {
            if (this.InvokeRequired)
            {
                var d = new LineOutputHandler(ApplyProgressText);

                this.BeginInvoke(d, new Object[] { text });
            }
            else
            {
                ApplyProgressText(text);
            }
        }

        /// <summary>
        /// Only sets the text when a bar already exists; a caption sent before SetProgressBar is
        /// dropped while the status bar is shown.
        /// </summary>
        private void ApplyProgressText(string text)
        {
            if (statusBar.Visible)
            {
                if (progressBar != null)
                {
                    progressBar.Properties.Text = text;
                }
            }
            else
            {
                mainForm.SetCaption(text);
            }
        }

        internal void ShowOutputText(string text)
        {
            pnlOutputHeader.ShowOutput(text);
        }

        public void StartSplit()
        {
            splitOutput.SimulateMouseDown();
        }

        /// <summary>
        /// The restore height is remembered only for a user drag or while the output pane is open,
        /// so collapsing it does not overwrite the height ToggleHide restores to.
        /// </summary>
        private void splitOutput_SplitterMoved(object sender, SplitterEventArgs e)
        {
            bool x = splitOutput.Panel2.Height <= splitOutput.Panel2MinSize;
            if (Control.MouseButtons == MouseButtons.Left || !x)
            {
                cachedIconLimit = splitOutput.Panel2.Height;
            }
            pnlOutputHeader.SetHideButtonIcon(x);
        }

        /// <summary>
        /// Collapsed, the pane shrinks to its minimum size; otherwise it goes back to the last
        /// remembered height. The distance is measured from the bottom, subtracting the splitter
        /// width. For example with height 504, remembered 120 and width 1, the distance is 383.
        /// </summary>
        public void ToggleHide()
        {
            if (pnlOutputHeader.IsHide)
            {
                splitOutput.SplitterDistance = splitOutput.Height - splitOutput.Panel2MinSize - splitOutput.SplitterWidth;
            }
            else
            {
                splitOutput.SplitterDistance = splitOutput.Height - cachedIconLimit - splitOutput.SplitterWidth;
            }
            if (!splitWatch.Panel2Collapsed)
            {
                splitWatch.Refresh();
            }
        }

        public void AppendConsoleText(string text)
        {
            consoleWriter.AppendText(text);
        }

        public void WriteOutputLine(string text)
        {
            WriteRunLine(text, true);
        }

        internal void RefreshStrings()
        {
            ApplyLocalizedText();

            scriptWatch.UpdateStrings();

            codeExplorer.UpdateStrings();

            pnlOutputHeader.UpdateStrings();

            RefreshHeaderHeight();
        }

        /// <summary>
        /// Docks the list into the left panel. When this control is hosted inside the main window,
        /// its status bar and separator line are hidden and progress goes to the main window
        /// instead.
        /// </summary>
        public void DockList(Action hidePanel, int width)
        {
            if ((object)this.TopLevelControl == mainForm && hidePanel != null)
            {
                hidePanel();
            }
            if (listControl == null)
            {
                return;
            }
            isReady = true;

            splitMain.Panel1Collapsed = false;

            codeExplorer.Header.UseDarkBackground = false;

            lnOverStatus.Visible = (statusBar.Visible = !((object)this.TopLevelControl == mainForm));

            Panel panel = splitMain.Panel1;

            // If the list is already docked here and the left mouse button is held, a drag is in
            // progress and the width is left alone.
            if (listControl.Parent != panel)
            {
                listControl.Parent?.Controls.Remove(listControl);

                listControl.Dock = DockStyle.Fill;

                panel.Controls.Add(listControl);
            }
            else if (Control.MouseButtons == MouseButtons.Left)
            {
                return;
            }
            panel.Width = width;

            panel.Visible = true;

            // The offset of one pixel and the extra pixel of width keep the list's border from
            // showing at the panel's left and top edges.
            listControl.Location = new Point(-1, -1);

            listControl.Width = width + 1;

            RefreshHeaderHeight();
        }

        /// <summary>
        /// Returns the list to its host control. Nothing happens unless both the list and the host
        /// exist, but showPanel is always invoked first.
        /// </summary>
        public void HostList(Action showPanel)
        {
            if (showPanel != null)
            {
                showPanel();
            }
            if (listControl != null && hostControl != null)
            {
                isReady = false;

                splitMain.Panel1Collapsed = true;

                codeExplorer.Header.UseDarkBackground = true;

                lnOverStatus.Visible = (statusBar.Visible = !((object)this.TopLevelControl == mainForm));

                if (listControl.Parent != hostControl)
                {
                    listControl.Parent?.Controls.Remove(listControl);

                    hostControl.Controls.Add(listControl);

                    listControl.Dock = DockStyle.Fill;

                    mainForm.ProjectCtrl.SyncHostLayout();
                }
                listControl.BringToFront();

                RefreshHeaderHeight();

                return;
            }
        }

        public void ShowMenu()
        {
            AppHelpers.ClickToolbarCommand(menuCommand);
        }

        public bool CanSplit
        {
            get
            {
                return true;
            }
        }

        public Form GetForm()
        {
            return this.TopLevelControl as Form;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            splitWatch = new System.Windows.Forms.SplitContainer();
            splitMain = new System.Windows.Forms.SplitContainer();
            codeExplorer = new PCSWMM.Scripts.CodeExplorer();
            splitOutput = new GripperSplitContainer();
            splitViews = new System.Windows.Forms.SplitContainer();
            pnlEditorA = new ContentHost();
            pnlEditorB = new ContentHost();
            pnlOutputHeader = new PCSWMM.Scripts.PanelOutput();
            scriptWatch = new PCSWMM.Scripts.ScriptWatch();
            pnlHeader = new ToolbarDecorator();
            barControls = new StyledToolbar();
            newScriptCommand = new Nevron.UI.WinForm.Controls.NCommand();
            renameCommand = new Nevron.UI.WinForm.Controls.NCommand();
            importCommand = new Nevron.UI.WinForm.Controls.NCommand();
            saveCommand = new Nevron.UI.WinForm.Controls.NCommand();
            saveAllCommand = new Nevron.UI.WinForm.Controls.NCommand();
            deleteCommand = new Nevron.UI.WinForm.Controls.NCommand();
            runCommand = new Nevron.UI.WinForm.Controls.NCommand();
            closeCommand = new Nevron.UI.WinForm.Controls.NCommand();
            layoutCommand = new Nevron.UI.WinForm.Controls.NCommand();
            commentCommand2 = new Nevron.UI.WinForm.Controls.NCommand();
            twoPanelCommand = new Nevron.UI.WinForm.Controls.NCommand();
            horizontalLayoutCommand = new Nevron.UI.WinForm.Controls.NCommand();
            commentCommand = new Nevron.UI.WinForm.Controls.NCommand();
            copyCommand = new Nevron.UI.WinForm.Controls.NCommand();
            helpCommand = new Nevron.UI.WinForm.Controls.NCommand();
            debugCommand2 = new Nevron.UI.WinForm.Controls.NCommand();
            stopCommand = new Nevron.UI.WinForm.Controls.NCommand();
            debugCommand = new Nevron.UI.WinForm.Controls.NCommand();
            stepOverCommand = new Nevron.UI.WinForm.Controls.NCommand();
            stepOutCommand = new Nevron.UI.WinForm.Controls.NCommand();
            addBreakpointCommand = new Nevron.UI.WinForm.Controls.NCommand();
            clearBreakpointsCommand = new Nevron.UI.WinForm.Controls.NCommand();
            statusBar = new Nevron.UI.WinForm.Controls.NStatusBar();
            staManager = new Nevron.UI.WinForm.Controls.NStatusBarPanel();
            staRunStatus = new Nevron.UI.WinForm.Controls.NStatusBarPanel();
            staPosition = new Nevron.UI.WinForm.Controls.NStatusBarPanel();
            lnOverStatus = new SeparatorLine();
            ((System.ComponentModel.ISupportInitialize)splitWatch).BeginInit();
            splitWatch.Panel1.SuspendLayout();
            splitWatch.Panel2.SuspendLayout();
            splitWatch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
            splitMain.Panel1.SuspendLayout();
            splitMain.Panel2.SuspendLayout();
            splitMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitOutput).BeginInit();
            splitOutput.Panel1.SuspendLayout();
            splitOutput.Panel2.SuspendLayout();
            splitOutput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitViews).BeginInit();
            splitViews.Panel1.SuspendLayout();
            splitViews.Panel2.SuspendLayout();
            splitViews.SuspendLayout();
            ((System.Windows.Forms.Control)pnlHeader).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)staManager).BeginInit();
            ((System.ComponentModel.ISupportInitialize)staRunStatus).BeginInit();
            ((System.ComponentModel.ISupportInitialize)staPosition).BeginInit();
            SuspendLayout();
            // 
            // splitWatch
            // 
            splitWatch.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            splitWatch.Dock = System.Windows.Forms.DockStyle.Fill;
            splitWatch.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            splitWatch.Location = new System.Drawing.Point(0, 34);
            splitWatch.Name = "splitWatch";
            // 
            // splitWatch.Panel1
            // 
            splitWatch.Panel1.Controls.Add(splitMain);
            splitWatch.Panel1MinSize = 500;
            // 
            // splitWatch.Panel2
            // 
            splitWatch.Panel2.Controls.Add(scriptWatch);
            splitWatch.Panel2Collapsed = true;
            splitWatch.Panel2MinSize = 193;
            splitWatch.Size = new System.Drawing.Size(941, 504);
            splitWatch.SplitterDistance = 500;
            splitWatch.SplitterWidth = 1;
            splitWatch.TabIndex = 17;
            // 
            // splitMain
            // 
            splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            splitMain.Location = new System.Drawing.Point(0, 0);
            splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            splitMain.Panel1.Controls.Add(codeExplorer);
            splitMain.Panel1MinSize = 58;
            // 
            // splitMain.Panel2
            // 
            splitMain.Panel2.Controls.Add(splitOutput);
            splitMain.Panel2MinSize = 88;
            splitMain.Size = new System.Drawing.Size(941, 504);
            splitMain.SplitterDistance = 313;
            splitMain.SplitterWidth = 1;
            splitMain.TabIndex = 2;
            splitMain.TabStop = false;
            // 
            // codeExplorer
            // 
            codeExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            codeExplorer.Location = new System.Drawing.Point(0, 0);
            codeExplorer.Name = "codeExplorer";
            codeExplorer.Size = new System.Drawing.Size(313, 504);
            codeExplorer.TabIndex = 0;
            // 
            // splitOutput
            // 
            splitOutput.AllowDrop = true;
            splitOutput.BackColor = System.Drawing.Color.FromArgb(180, 180, 180);
            splitOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            splitOutput.SetGripperStyle(Nevron.UI.GripperStyle.Gripper);
            splitOutput.Location = new System.Drawing.Point(0, 0);
            splitOutput.Name = "splitOutput";
            splitOutput.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitOutput.Panel1
            // 
            splitOutput.Panel1.AllowDrop = true;
            splitOutput.Panel1.Controls.Add(splitViews);
            splitOutput.Panel1MinSize = 100;
            // 
            // splitOutput.Panel2
            // 
            splitOutput.Panel2.Controls.Add(pnlOutputHeader);
            splitOutput.Size = new System.Drawing.Size(627, 504);
            splitOutput.SplitterDistance = 416;
            splitOutput.SplitterWidth = 1;
            splitOutput.TabIndex = 17;
            splitOutput.SplitterMoved += splitOutput_SplitterMoved;
            // 
            // splitViews
            // 
            splitViews.Dock = System.Windows.Forms.DockStyle.Fill;
            splitViews.Location = new System.Drawing.Point(0, 0);
            splitViews.Name = "splitViews";
            // 
            // splitViews.Panel1
            // 
            splitViews.Panel1.Controls.Add(pnlEditorA);
            splitViews.Panel1MinSize = 128;
            // 
            // splitViews.Panel2
            // 
            splitViews.Panel2.Controls.Add(pnlEditorB);
            splitViews.Panel2Collapsed = true;
            splitViews.Panel2MinSize = 128;
            splitViews.Size = new System.Drawing.Size(627, 416);
            splitViews.SplitterDistance = 128;
            splitViews.TabIndex = 0;
            // 
            // pnlEditorA
            // 
            pnlEditorA.Border.Style = Nevron.UI.BorderStyle3D.Sunken;
            pnlEditorA.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlEditorA.Location = new System.Drawing.Point(0, 0);
            pnlEditorA.Name = "pnlEditorA";
            pnlEditorA.Size = new System.Drawing.Size(627, 416);
            pnlEditorA.TabIndex = 17;
            pnlEditorA.UseCustomScrollBars = false;
            // 
            // pnlEditorB
            // 
            pnlEditorB.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlEditorB.Location = new System.Drawing.Point(0, 0);
            pnlEditorB.Name = "pnlEditorB";
            pnlEditorB.Size = new System.Drawing.Size(96, 100);
            pnlEditorB.TabIndex = 18;
            pnlEditorB.UseCustomScrollBars = false;
            // 
            // pnlOutputHeader
            // 
            pnlOutputHeader.BackColor = System.Drawing.SystemColors.Control;
            pnlOutputHeader.Dock = System.Windows.Forms.DockStyle.Top;
            pnlOutputHeader.Location = new System.Drawing.Point(0, 0);
            pnlOutputHeader.Name = "pnlOutputHeader";
            pnlOutputHeader.Size = new System.Drawing.Size(627, 26);
            pnlOutputHeader.TabIndex = 0;
            // 
            // scriptWatch
            // 
            scriptWatch.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            scriptWatch.Dock = System.Windows.Forms.DockStyle.Fill;
            scriptWatch.Location = new System.Drawing.Point(0, 0);
            scriptWatch.Name = "scriptWatch";
            scriptWatch.Size = new System.Drawing.Size(96, 100);
            scriptWatch.TabIndex = 0;
            // 
            // pnlHeader
            // 
            ((System.Windows.Forms.Control)pnlHeader).Controls.Add(barControls);
            ((System.Windows.Forms.Control)pnlHeader).Dock = System.Windows.Forms.DockStyle.Top;
            ((System.Windows.Forms.Control)pnlHeader).Location = new System.Drawing.Point(0, 0);
            ((System.Windows.Forms.Control)pnlHeader).Name = "pnlHeader";
            ((System.Windows.Forms.Control)pnlHeader).Size = new System.Drawing.Size(941, 34);
            ((System.Windows.Forms.Control)pnlHeader).TabIndex = 17;
            // 
            // barControls
            // 
            ((NCommandParent)barControls).BackgroundType = BackgroundType.Transparent;
            ((NCommandParent)barControls).Commands.AddRange(new NCommand[]
            {
      newScriptCommand,
      renameCommand,
      importCommand,
      saveCommand,
      saveAllCommand,
      deleteCommand,
      runCommand,
      closeCommand,
      layoutCommand,
      commentCommand,
      copyCommand,
      helpCommand,
      debugCommand2,
      stopCommand,
      debugCommand,
      stepOverCommand,
      stepOutCommand,
      addBreakpointCommand,
      clearBreakpointsCommand
            });
            ((System.Windows.Forms.Control)barControls).Dock = System.Windows.Forms.DockStyle.Left;
            barControls.HasGripper = false;
            ((NCommandParent)barControls).ImageSize = new Size(24, 24);
            ((System.Windows.Forms.Control)barControls).Location = new System.Drawing.Point(0, 0);
            ((System.Windows.Forms.Control)barControls).Name = "barControls";
            ((System.Windows.Forms.Control)barControls).Size = new System.Drawing.Size(616, 34);
            // 
            // newScriptCommand
            // 
            newScriptCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            newScriptCommand.Properties.TooltipText = "";
            // 
            // importCommand
            // 
            importCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.openProject24;
            importCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            importCommand.Properties.TooltipText = "";
            // 
            // saveCommand
            // 
            saveCommand.Enabled = false;
            saveCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.save24;
            saveCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            saveCommand.Properties.TooltipText = "";
            // 
            // saveAllCommand
            // 
            saveAllCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            saveAllCommand.Properties.TooltipText = "";
            // 
            // deleteCommand
            // 
            deleteCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.deleteShape24;
            deleteCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // runCommand
            // 
            runCommand.Properties.BeginGroup = true;
            runCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            runCommand.Properties.TooltipText = "";
            // 
            // closeCommand
            // 
            closeCommand.Properties.TooltipText = "";
            // 
            // layoutCommand
            // 
            layoutCommand.Commands.AddRange(new NCommand[]
            {
      commentCommand2,
      twoPanelCommand,
      horizontalLayoutCommand
            });
            layoutCommand.Properties.DropDownBehavior = Nevron.UI.WinForm.Controls.DropDownBehavior.Popup;
            layoutCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.Visible;
            // 
            // commentCommand2
            // 
            commentCommand2.Checked = true;
            commentCommand2.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.onePanel16;
            commentCommand2.Properties.Text = "Single Page";
            // 
            // twoPanelCommand
            // 
            twoPanelCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.twoPanel16;
            twoPanelCommand.Properties.Text = "Vertical Split";
            // 
            // horizontalLayoutCommand
            // 
            horizontalLayoutCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.horiz_16;
            horizontalLayoutCommand.Properties.Text = "Horizontal Split";
            // 
            // commentCommand
            // 
            commentCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // copyCommand
            // 
            copyCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // helpCommand
            // 
            helpCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.s_collapse;
            helpCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // debugCommand2
            // 
            debugCommand2.Properties.BeginGroup = true;
            debugCommand2.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // stopCommand
            // 
            stopCommand.Enabled = false;
            stopCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stopCommand.Properties.TooltipText = "";
            // 
            // debugCommand
            // 
            debugCommand.Enabled = false;
            debugCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            debugCommand.Properties.TooltipText = "";
            // 
            // stepOverCommand
            // 
            stepOverCommand.Enabled = false;
            stepOverCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stepOverCommand.Properties.TooltipText = "";
            // 
            // stepOutCommand
            // 
            stepOutCommand.Enabled = false;
            stepOutCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stepOutCommand.Properties.TooltipText = "";
            // 
            // addBreakpointCommand
            // 
            addBreakpointCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // clearBreakpointsCommand
            // 
            clearBreakpointsCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            // 
            // statusBar
            // 
            statusBar.Location = new System.Drawing.Point(0, 539);
            statusBar.Name = "statusBar";
            statusBar.Palette.BlendStyle = Nevron.UI.BlendStyle.Overlay;
            statusBar.Panels.AddRange(new NStatusBarPanel[]
            {
      staManager,
      staRunStatus,
      staPosition
            });
            ((System.Windows.Forms.StatusBar)statusBar).ShowPanels = true;
            statusBar.Size = new System.Drawing.Size(941, 22);
            statusBar.TabIndex = 18;
            // 
            // staManager
            // 
            ((System.Windows.Forms.StatusBarPanel)staManager).Name = "staManager";
            staManager.Text = "staManager";
            ((System.Windows.Forms.StatusBarPanel)staManager).Width = 215;
            // 
            // staRunStatus
            // 
            ((System.Windows.Forms.StatusBarPanel)staRunStatus).AutoSize = StatusBarPanelAutoSize.Spring;
            ((System.Windows.Forms.StatusBarPanel)staRunStatus).Name = "staRunStatus";
            staRunStatus.Text = "Ready";
            ((System.Windows.Forms.StatusBarPanel)staRunStatus).Width = 594;
            // 
            // staPosition
            // 
            ((System.Windows.Forms.StatusBarPanel)staPosition).Name = "staPosition";
            staPosition.Text = "staPosition";
            ((System.Windows.Forms.StatusBarPanel)staPosition).Width = 115;
            // 
            // lnOverStatus
            // 
            lnOverStatus.BackColor = System.Drawing.Color.Transparent;
            lnOverStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            lnOverStatus.ThumbLength = 40;
            lnOverStatus.Expandable = false;
            lnOverStatus.ScrollPosition = 0;
            lnOverStatus.LineColor = System.Drawing.Color.FromArgb(180, 180, 180);
            lnOverStatus.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            lnOverStatus.Thickness = 1;
            lnOverStatus.GalleryPanel = null;
            lnOverStatus.Location = new System.Drawing.Point(0, 538);
            lnOverStatus.Name = "lnOverStatus";
            lnOverStatus.Direction = ToggleState.Value0;
            lnOverStatus.Size = new System.Drawing.Size(941, 1);
            lnOverStatus.TabIndex = 1;
            lnOverStatus.TabStop = false;
            lnOverStatus.Text = "line1";
            // 
            // FormScripts
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(941, 561);
            Controls.Add(splitWatch);
            Controls.Add(pnlHeader);
            Controls.Add(lnOverStatus);
            Controls.Add(statusBar);
            DoubleBuffered = true;
            MinimumSize = new System.Drawing.Size(668, 408);
            Name = "FormScripts";
            Text = "FormScripts";
            splitWatch.Panel1.ResumeLayout(false);
            splitWatch.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitWatch).EndInit();
            splitWatch.ResumeLayout(false);
            splitMain.Panel1.ResumeLayout(false);
            splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
            splitMain.ResumeLayout(false);
            splitOutput.Panel1.ResumeLayout(false);
            splitOutput.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitOutput).EndInit();
            splitOutput.ResumeLayout(false);
            splitViews.Panel1.ResumeLayout(false);
            splitViews.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitViews).EndInit();
            splitViews.ResumeLayout(false);
            ((System.Windows.Forms.Control)pnlHeader).ResumeLayout(false);
            ((System.Windows.Forms.Control)pnlHeader).PerformLayout();
            ((System.ComponentModel.ISupportInitialize)staManager).EndInit();
            ((System.ComponentModel.ISupportInitialize)staRunStatus).EndInit();
            ((System.ComponentModel.ISupportInitialize)staPosition).EndInit();
            ResumeLayout(false);
        }

    

#if REPEAT_HELD_OUT // repeat of FormScripts.LineOutputHandler in FormScripts.Jupyter.cs (built)
        private delegate void LineOutputHandler(string rtfText);
#endif

        /// <summary>
        /// Restores a minimised main window before bringing it forward; does nothing until the
        /// handle exists.
        /// </summary>
        private void ActivateWindow()
        {
            if (IsHandleCreated)
            {
                if (mainForm != null && mainForm.WindowState == FormWindowState.Minimized)
                {
                    mainForm.WindowState = FormWindowState.Normal;
                }
                NativeMethods.SetForegroundWindow(this.Handle);
            }
        }

        private void OnHideOutputCommand(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            SetCurrentFileDirty(false);
        }

        private void OnShowOutputCommand(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            SetCurrentFileDirty(true);
        }

        /// <summary>
        /// Switches both commands to image and text only when the wider of their two labels fits in
        /// the space left of the header. A hidden toolbar counts as fitting so that callers stop
        /// trying.
        /// </summary>
        private bool FitCommandStyles(Nevron.UI.WinForm.Controls.NToolbar toolbar, Nevron.UI.WinForm.Controls.NCommand firstCommand, Nevron.UI.WinForm.Controls.NCommand secondCommand)
        {
            if (!toolbar.Visible)
            {
                return true;
            }
            float maxWidth = AppHelpers.MeasureTextWidth(firstCommand.Properties.Text, toolbar.Font);
            float secondWidth = AppHelpers.MeasureTextWidth(secondCommand.Properties.Text, toolbar.Font);
            if (secondWidth > maxWidth)
            {
                maxWidth = secondWidth;
            }
            if ((float)(pnlHeader.Width - LayoutHelpers.FormMargin - gclass113_1.Right) > maxWidth)
            {
                firstCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
                secondCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts every command that FitCommandStyles may widen back to image-only before the fit is
        /// measured again.
        /// </summary>
        private void ResetCommandStyles()
        {
            saveAllCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            renameCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            layoutCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            commentCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            debugCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stepOutCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stepOverCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            addBreakpointCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
            stopCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
        }
    }
