using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Properties;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI;
using PCSWMM.Utility;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Multiplier applied to sizes for display scaling; 1 means no scaling.
    /// </summary>
    internal float ScaleFactor = 1;

    /// <summary>
    /// -1 means nothing has been selected yet.
    /// </summary>
    private int lastSelectedIndex = -1;

#if REPEAT_HELD_OUT // repeat of GigaChart.graphScatter in GigaChart.cs (built)
    internal Gigasoft.ProEssentials.Pesgo graphScatter;
#endif

    public GigaChart()
    {
        try
        {
            // Selection handlers stay inert while the constructor fills combo boxes and the tree;
            // OnScatterSelectionChanged only updates the delta controls while this is true.
            IsSelectionSuppressed = true;
            isDeriveEnabled = false;
            accentColor = Color.FromArgb(51, 153, 255);
            functionTypes = new List<FunctionType>();
            timeSeriesTypes = new List<TimeSeriesType>();
            // The refresh timer starts at once and ticks every 2 seconds for the life of the
            // control; the delay timer stays off until something enables it, then fires after 100
            // ms.
            refreshTimer = new Timer
            {
                Enabled = true,
                Interval = 2000
            };
            refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
            delayTimer = new Timer
            {
                Interval = 100,
                Enabled = false
            };
            delayTimer.Tick += new EventHandler(delayTimer_Tick);
            this.ChartBackColor = Color.White;
            // The designer controls must exist before anything below touches Graph, dgvEvents or
            // the panels, so this call must stay ahead of them.
            InitializeComponent();
            Graph.CursorColor = dgvEvents.DefaultCellStyle.SelectionBackColor;
            // The image list must be built before InitializeProjectTree, which assigns it to the
            // tree's ImageList and StateImageList.
            tabImages = CreateTreeImageList();
            InitializeProjectTree();
            BuildToolbar();
            patternCreator = new PatternCreator();
            ntpPattern.Controls.Add(this.patternCreator);
            this.patternCreator.Dock = DockStyle.Fill;
            dataTab = new NTabPage();
            treatmentPanel = new DataTreatment();
            dataTab.Controls.Add(treatmentPanel);
            treatmentPanel.Dock = DockStyle.Fill;
            deriveTab = new NTabPage();
            derivePanel = new Derive();
            deriveTab.Controls.Add(derivePanel);
            derivePanel.Dock = DockStyle.Fill;
            // Must run before the Desk colours are set on Graph and graphScatter below.
            InitializeChart();
            functionsPanel.FillInfo.Color = Color.White;
            functionsPanel.BackColor = Color.White;
            Graph.PeColor.Desk = Color.White;
            graphScatter.PeColor.Desk = Color.White;
            functionsPanel.Border.Style = BorderStyle3D.Flat1;
            pnlMain.FillInfo.Color = Color.White;
            pnlMain.BackColor = Color.White;
            Graph.PeHorzScroll += new Gigasoft.ProEssentials.Pesgo.HorzScrollEventHandler(Graph_PeHorzScroll);
            // Manual placement at x = -1 needs Dock turned off first, or docking would override
            // the location.
            control4_0.Dock = DockStyle.None;
            control4_0.Location = new Point(-1, 0);
            control4_0.SelectingTab += new System.ComponentModel.CancelEventHandler(functionTabs_SelectingTab);
            PopulateTabPages();
            LoadGraphSettings();
            AppHelpers.ApplyGridStyle(dgvEvents, false, 23, true);
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            Graph.PePlot.ZoomWindow.BackColor = Color.Empty;
            Graph.PeColor.BitmapGradientMode = true;
            Graph.PePlot.ZoomWindow.GradientStyle = Gigasoft.ProEssentials.Enums.GradientStyle.TopToBottom;
            Graph.PePlot.ZoomWindow.CustomColors = true;
            Graph.PeGraphAnnotHotSpot += new Gigasoft.ProEssentials.Pesgo.GraphAnnotHotSpotEventHandler(Graph_PeGraphAnnotHotSpot);
            Graph.AllowDrop = true;
            // The chart surface takes the same file drops as the tree, so dropping files on either
            // opens them the same way.
            Graph.DragEnter += new DragEventHandler(fileTree_DragEnter);
            Graph.DragDrop += new DragEventHandler(fileTree_DragDrop);
            SecondaryChart = new Gigasoft.ProEssentials.Pesgo();
            pnlMain.Controls.Add(SecondaryChart);
            SecondaryChart.Dock = DockStyle.Fill;
            SecondaryChart.MouseDown += new MouseEventHandler(SecondaryChart_MouseDown);
            SecondaryChart.MouseUp += new MouseEventHandler(SecondaryChart_MouseUp);
            exceedancePlot = new ExceedancePlot(SecondaryChart);
            this.ntpDuration.Controls.Add(exceedancePlot);
            exceedancePlot.Dock = DockStyle.Fill;
            deltaUnitsLabel = new Label
            {
                AutoSize = true
            };
            cmbScatter.Parent.Controls.Add(deltaUnitsLabel);
            // Width is set to match cmbScatter later, once that combo's size is final; the height
            // follows vertical display scaling.
            gclass199_0 = new ComboBoxWithDefaultText
            {
                Size = new Size(88, AppHelpers.ScaleVertical(21))
            };
            cmbScatter.Parent.Controls.Add(gclass199_0);
            gclass199_0.SelectedIndexChanged += new EventHandler(eventGroupComboBox_SelectedIndexChanged);

            CommandDataImport = new NCommand();
            CommandDataImport.Properties.BeginGroup = true;
            CommandDataImport.Properties.ImageInfo.Image = Resources._16_openProject;
            CommandDataImport.Click += new CommandEventHandler(OpenEventsCommand_Click);
            CommandDataExport = new NCommand();
            CommandDataExport.Properties.ImageInfo.Image = Resources._16_save;
            CommandDataExport.Click += new CommandEventHandler(SaveEventsCommand_Click);
            CommandDataClear = new NCommand();
            CommandDataClear.Properties.ImageInfo.Image = Resources._16_deleteShape;
            CommandDataClear.Click += new CommandEventHandler(DeleteEventsCommand_Click);
            CommandDataRefresh = new NCommand();
            CommandDataRefresh.Properties.ImageInfo.Image = Resources.edit16;
            CommandDataRefresh.Click += new CommandEventHandler(EditEventsCommand_Click);
            barSRTC.Commands.Clear();
            // Command order matters: OnScatterTypeChanged toggles every command from index 2
            // onward, which is Clear, Refresh and Run here, and leaves Import and Export always
            // enabled.
            ListBoxExtensions.AddCommands(barSRTC.Commands, new NCommand[] { CommandDataImport, CommandDataExport, CommandDataClear, CommandDataRefresh, CommandSrtcRun });
            cmbDelta.SelectedIndexChanged(new EventHandler(RefreshEventsGrid));

            pnlMain.FillInfo.Draw = true;
            pnlMain.FillInfo.FillStyle = FillStyle.Global;
            functionsPanel.FillInfo.Draw = true;
            functionsPanel.FillInfo.FillStyle = FillStyle.Global;
            gclass49_0 = new CollapsiblePanel();
            gclass49_0.SetContent(fileTree);
            gclass49_0.GetHeader().UseAccentText = true;
            CurrentControl = gclass49_0;
            cmbScatter.SelectedIndexChanged(new EventHandler(OnScatterSelectionChanged));
            cmbScatterType.SelectedIndexChanged(new EventHandler(OnScatterTypeChanged));
            gclass199_0.Width = cmbScatter.Width;
            barSRTC.Location = new Point(ntpScatter.ClientSize.Width - barSRTC.Width, 0);
            barSRTC.Visible = true;
            titleLabel.ForeColor = FormMain.darkGrayColor;
            SeparatorLine separator = new SeparatorLine();
            separator.Direction = ToggleState.Value1;
            separator.LineStyle = DashStyle.Solid;
            separator.Location = new Point(0, 0);
            separator.Visible = false;
            this.gcontrol12_0 = separator;
            functionsPanel.Controls.Add(gcontrol12_0);
            gcontrol12_0.BringToFront();
            // Runs last so the first refresh sees every control and event above in place.
            RefreshChartUi(false);
			HelpButton.AddToToolbar(barSRTC, 25);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void InitializeProjectTree()
    {
        this.fileTree = new ProjectTreeView
        {
            BackColor = Color.FromArgb(245, 245, 245),
            BorderStyle = BorderStyle.None,
            Dock = DockStyle.None,
            HideSelection = false,
            Location = new Point(0, 0),
            Name = "tvwProject",
            ShowPlusMinus = false,
            Size = new Size(168, 168),
            TabIndex = 1,
            ImageIndex = 0,
            ImageList = tabImages,
            SelectedImageIndex = 0,
            StateImageList = tabImages,
            LabelEdit = true,
            AllowDrop = true
        };
        WireProjectTreeEvents();
    }

    private void WireProjectTreeEvents()
    {
        fileTree.KeyUp += new KeyEventHandler(fileTree_KeyUp);
        fileTree.MouseDown += new MouseEventHandler(fileTree_MouseDown);
        fileTree.NodeMouseClick += new TreeNodeMouseClickEventHandler(fileTree_NodeMouseClick);
        fileTree.BeforeLabelEdit += new NodeLabelEditEventHandler (fileTree_BeforeLabelEdit);
        fileTree.AfterLabelEdit += new NodeLabelEditEventHandler (fileTree_AfterLabelEdit);
        fileTree.AfterCollapse += new TreeViewEventHandler (fileTree_AfterCollapse);
        fileTree.AfterExpand += new TreeViewEventHandler (fileTree_AfterExpand);
        fileTree.AfterSelect += new TreeViewEventHandler (fileTree_AfterSelect);
        fileTree.DragEnter += new DragEventHandler(fileTree_DragEnter);
        fileTree.DragDrop += new DragEventHandler(fileTree_DragDrop);
        fileTree.AddFieldChangedHandler(new ProjectTreeView.FieldChangedHandler(OnFileNodeChanged));
    }

    internal static ImageList CreateTreeImageList()
    {
        // The keys are what the tree's ImageKey values refer to, for example ExpandedImageKey and
        // CollapsedKey in the expand and collapse handlers.
        return new ImageList
        {
            Images = 
            {
                { ExpandedImageKey, Resources.Collapse },
                { CollapsedKey, Resources.Expand },
                { FileImage, Resources.FILE1 },
                { ChangedFileImage, Resources.FILEChanged },
                { SelectedKey, Resources.SELECTED },
                { UnselectedKey, Resources.UNSELECTED },
                { EmptyImageName, Resources.Empty }
            },
            ImageSize = AppHelpers.ScaleDimensions(ExportDirectoryIndex, ExportDirectoryIndex)
        };
    }

    private void functionTabs_SelectingTab(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Errors here are swallowed so a failure can never block switching tabs.
        try
        {
            if (!GetHideFunctionPanel())
            {
                SetHideFunctionPanel(true);
            }
        }
        catch
        {
        }
    }

    private void OnScatterSelectionChanged(object sender, EventArgs e)
    {
        if (IsSelectionSuppressed)
        {
            UpdateDeltaEnabled();
            return;
        }
        // flag is cleared when selecting a different tree node, on the assumption that the
        // selection path redraws the scatter plot itself, which avoids drawing it twice.
        bool flag = true;
        bool flag2 = false;
        try
        {
            if (mainForm != null)
            {
                // The index is checked against the item count so a stale or -1 index never reaches
                // the item lookup.
                if (cmbScatter.SelectedIndex() >= 0 && cmbScatter.SelectedIndex() < cmbScatter.items.method_2())
                {
                    TimeSeriesType timeSeriesType = cmbScatter.items.method_10(cmbScatter.SelectedIndex()).object_0 as TimeSeriesType;
                    if (timeSeriesType != null)
                    {
                        // The delta controls are enabled only when the chosen item is a time
                        // series; this is applied in finally so they stay in step even after an
                        // error.
                        flag2 = true;
                        TimeSeriesType timeSeriesType2 = timeSeriesType;
                        TreeNode treeNode;
                        if (TrySelectTimeSeriesNode(fileTree, timeSeriesType2, true, out treeNode))
                        {
                            if (treeNode != null && treeNode != fileTree.SelectedNode)
                            {
                                flag = false;
                            }
                            SelectNode(treeNode, true);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (flag)
            {
                RefreshScatterPlot(true);
            }

            lblDelta.Enabled = cmbDelta.Enabled = flag2;          
        }
    }

    private void UpdateDeltaEnabled()
    {
        // Same rule as in OnScatterSelectionChanged, used while selection handling is suppressed.
        bool enabled = false;
        if (cmbScatter.SelectedIndex() >= 0 && 
            cmbScatter.SelectedIndex() < cmbScatter.items.method_2() &&
            cmbScatter.items.method_10(cmbScatter.SelectedIndex()).object_0 is TimeSeriesType)
        {
            enabled = true;
        }
        lblDelta.Enabled = cmbDelta.Enabled = enabled;
    }

    private void OnScatterTypeChanged(object sender, EventArgs e)
    {
        try
        {
            // Index 0 is the plain scatter type; any later type enables the delta-unit controls
            // and the data commands.
            bool enabled = cmbScatterType.SelectedIndex() > 0;
            deltaUnitsLabel.Enabled = gclass199_0.Enabled = enabled;
            for (int i = 2; i < barSRTC.Commands.Count; i++)
            {
                barSRTC.Commands[i].Enabled = enabled;
            }
            // Run stays enabled whatever the scatter type, even though the loop above may have
            // just disabled it.
            CommandSrtcRun.Enabled = true;
            RefreshScatterPlot(true);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void OnFileNodeChanged(object sender, TreeNodeEventArgs e)
    {
        try
        {
            // Every file-level node is expected to carry a FileType in its Tag, otherwise the cast
            // throws and the error dialog is shown.
            FileType sourceFile = (FileType)e.Node.Tag;
            // A null target means the file was dropped with no target node.
            if (e.TargetNode == null)
            {
                ReorderFileList(sourceFile, null);
            }
            else
            {
                FileType targetFile = (FileType)e.TargetNode.Tag;
                ReorderFileList(sourceFile, targetFile);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void fileTree_DragDrop(object sender, DragEventArgs e)
    {
        try
        {
            // Effect is Copy only when DragEnter saw a file list, so other drop data is ignored
            // here.
            if (e.Effect == DragDropEffects.Copy)
            {
                List<string> paths = new List<string>();
                foreach (string text in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    // Paths that no longer exist, and directories, are dropped quietly; nothing
                    // opens when none are left.
                    if (File.Exists(text))
                    {
                        paths.Add(text);
                    }
                }
                if (paths.Count > 0)
                {
                    OpenFilePaths(paths, false);
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void fileTree_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
            return;
        }
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Level 2 nodes name a function as type and units; their children are loaded lazily on first
    /// selection only.
    /// </summary>
    private void fileTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        try
        {
            TreeNode node = e.Node;
            if (node.Level == 2)
            {
                string tsType;
                string tsUnits;
                SplitSelectionName(node.Text, out tsType, out tsUnits);
                gclass69_0.Properties.TypeName = tsType;
                gclass69_0.Properties.Units = tsUnits;
                if (node.Nodes.Count == 0)
                {
                    LoadFunctionNodes (node, false);
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void fileTree_AfterExpand(object sender, TreeViewEventArgs e)
    {
        try
        {
            TreeNode node = e.Node;
            if (node.Level == 1 || node.Level == 2)
            {
                // Only the two middle levels show expand and collapse images; file and location
                // nodes keep their own icons.
                node.ImageKey = ExpandedImageKey;
                node.SelectedImageKey = ExpandedImageKey;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void fileTree_AfterCollapse(object sender, TreeViewEventArgs e)
    {
        try
        {
            TreeNode node = e.Node;
            if (node.Level == 1 || node.Level == 2)
            {
                node.ImageKey = CollapsedKey;
                node.SelectedImageKey = CollapsedKey;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void fileTree_AfterLabelEdit (object sender, NodeLabelEditEventArgs e)
    {
        try
        {
            // A null label means the edit was cancelled without a change, and an empty label is
            // rejected the same way, so the old text stays.
            if (!string.IsNullOrEmpty(e.Label))
            {
                if (e.Node.Level == 1)
                {
                    if (FormGraphProperties.RenameFunctionCategory(e.Node, e.Label))
                    {
                        ((FunctionType)e.Node.Tag).TSFile.HasChanged = true;
                        UpdateNodeImages();
                        RefreshView(true);
                    }
                }
                else
                {
                    if (e.Node.Level == 2)
                    {
                        FunctionType function = (FunctionType)e.Node.Tag;
                        string type;
                        string units;
                        SplitSelectionName(e.Label, out type, out units);
                        // Changing the units asks for confirmation. Declining, or choosing a type
                        // and units the file already holds, cancels the edit.
                        if (!function.UnitsAre(units))
                        {
                            FormMessage formMessage = new FormMessage(string.Format(Localizer2.GetLocalizedString("5039"), type), string.Format(Localizer2.GetLocalizedString("5040"), type), MessageButtons.const_1, MessageBoxIcon.Question);
                            formMessage.SetYesText(Localizer2.GetLocalizedString("604"));
                            formMessage.ShowDialog();
                            DlgResult result = FormMessage.LastResult;
                            formMessage.Dispose();
                            if (result != DlgResult.OK)
                            {
                                e.CancelEdit = true;
                                return;
                            }
                            else
                            {
                                if (function.TSFile.ContainsFunction(function.Category, type, units))
                                {
                                    e.CancelEdit = true;
                                    return;
                                }
                            }
                        }
                        else if (!function.TypeIs(type) && function.TSFile.ContainsFunction(function.Category, type, units))
                        {
                            e.CancelEdit = true;
                            return;
                        }
                        // Both graph entries are looked up before the function is renamed, because
                        // the old key is the node's current text; the old line style is then
                        // copied onto the new name.
                        FunctionGraph oldGraph = GetFunctionForKey(e.Node.Text);
                        FunctionGraph newGraph = GetFunctionForKey(e.Label);
                        newGraph.CopyFrom(oldGraph);
                        function.Type = type;
                        function.DataUnits = units;
                        gclass69_0.Properties.TypeName = type;
                        newGraph.SavePlottingMethod();
                        function.TSFile.HasChanged = true;
                        UpdateNodeImages();
                        RefreshView(true);
                    }
                    else if (e.Node.Level == 3)
                    {
                        string newName = e.Label;
                        TreeNode node = e.Node;
                        TimeSeriesType timeSeriesType = (TimeSeriesType)e.Node.Tag;
                        // Location names must be unique within a function; a duplicate cancels the
                        // rename.
                        if (timeSeriesType.Fn.HasLocation(newName))
                        {
                            e.CancelEdit = true;
                        }
                        else
                        {
                            // The old style is fetched before the ID changes, because after that
                            // the lookup returns the entry for the new name.
                            LocationStyle oldStyle = FindGraphItem(timeSeriesType.ID);
                            timeSeriesType.ID = newName;
                            node.Text = newName;
                            LocationStyle newStyle = FindGraphItem(timeSeriesType.ID);
                            // When the new name maps to a different entry, the colour, line type
                            // and point type carry over so the series keeps its look.
                            if (newStyle != oldStyle)
                            {
                                newStyle.Color = oldStyle.Color;
                                newStyle.LineType = oldStyle.LineType;
                                newStyle.PointType = oldStyle.PointType;
                            }
                            gclass69_0.Properties.Location = newName;
                            timeSeriesType.Fn.TSFile.HasChanged = true;
                            UpdateNodeImages();
                            RefreshView(true);
                        }
                    }
                    else
                    {
                        // Any other depth cannot be renamed.
                        e.CancelEdit = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            // A failed rename is rolled back so the tree text does not drift from the data.
            e.CancelEdit = true;
        }
    }

    private void fileTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
        try
        {
            // Root nodes can never be renamed. Levels 1 and 2 reach the shared function check
            // below; level 3 checks the function that owns the location. Deeper levels are allowed
            // without a check.
            if (e.Node == null)
            {
                e.CancelEdit = true;
            }
            else if (e.Node.Level == 0)
            {
                e.CancelEdit = true;
            }
            else
            {
                if (e.Node.Level != 1)
                {
                    if (e.Node.Level != 2)
                    {
                        if (e.Node.Level == 3)
                        {
                            FunctionType fn = ((TimeSeriesType)e.Node.Tag).Fn;
                            // A missing function or file skips the check, so the edit is allowed;
                            // only a file reported as not writable blocks it.
                            if (fn != null) { if (fn.TSFile != null) { if (!fn.TSFile.CheckWritable(false))
                                        {
                                            e.CancelEdit = true;
                                        } } }
                        }
                        return;
                    }
                }
                FunctionType function = (FunctionType)e.Node.Tag;
                if (function != null)
                {
                    if (function.TSFile != null)
                    {
                        if (!function.TSFile.CheckWritable(false))
                        {
                            e.CancelEdit = true;
                            return;
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            // An error cancels the edit so nothing changes while the state is unclear.
            e.CancelEdit = true;
        }
    }

    public void ShowMenu()
    {
        AppHelpers.ClickToolbarCommand(this.CommandOpen);
    }
}
