/*
 * Builds and wires up the main window, then tears it down on close. The constructor names the UI
 * thread, creates the helper managers, runs InitializeComponent and InitializeControls to build
 * every panel and wrap it in a DraggableTab, and starts LoadSettingsAsync on a pool thread
 * alongside the rest of construction. It then reads registry settings, applies the colour scheme
 * and restores the saved layout. Splitter handlers record a new width in layoutManager only after
 * a real drag: the Moving event sets a flag and the Moved event consumes it. Tab reorder and drop
 * handlers refresh their panel, and most of them do nothing while IsBusy is set.
 * FormMain_FormClosing checks in order whether the close may go ahead, then saves state and shuts
 * the application down.
 */
using PCSWMM;
public partial class FormMain : System.Windows.Forms.Form, IPanelHost, IProgressBar, IProjectProvider {
    [System.Runtime.CompilerServices.SpecialName]
    public int ActiveTextLength() => !IsEpanetEngine() ? AppConstants.ObjectTypeNames.Length : ModelConstants.ObjectGroupNames.Length;

    /// <summary>
    /// Compares the current thread's name with the name the constructor gives the thread that
    /// builds the form. LoadSettingsAsync renames its own pool thread to "settingsLoader", so this
    /// returns false there.
    /// </summary>
    internal bool IsPcswmmThread() {
        var currentThread = System.Threading.Thread.CurrentThread;
        return currentThread.Name == "pcswmm";
    }

    internal static string EmptyString() => string.Empty;

    /// <summary>
    /// Starts at the moment the form object is created.
    /// </summary>
    private System.DateTime LastProgressUpdate = System.DateTime.Now;
    private bool showHints = true;
    private ReportSection activeSection = ReportSection.Value5;
    /// <summary>
    /// Base pixel widths are passed through AppHelpers.ScaleHorizontal, so the stored values follow
    /// its scaling.
    /// </summary>
    private int minLeftWidth = AppHelpers.ScaleHorizontal(230);
    private int minRightWidth = AppHelpers.ScaleHorizontal(330);

    /// <summary>
    /// An outer try reports any failure by closing the welcome form and showing an error dialog.
    /// The inner try covers control construction; on failure it returns early, which skips the size
    /// clamp, the settings load and the layout restore.
    /// </summary>
    public FormMain(FormWelcome welcome) {
        try {
            // Naming the thread comes first, so IsPcswmmThread already returns true for everything
            // that runs during construction.
            System.Threading.Thread.CurrentThread.Name = "pcswmm";
            welcomeForm = welcome;
            isStarting = true;
            MinimumSize = new System.Drawing.Size(888, 512);
            // The global references are set before any helper is created, because each helper
            // below receives this form as it is constructed.
            FormMessage.OwnerForm = this;
            AppContext.MainForm = this;
            radarDataManager = new RadarDataManager(this);
            poiLayerManager = new PoiLayerManager(this);
            projectLayerSync = new ProjectLayerSync(this);
            LayerSynchronizer = new ChartFieldWriter(this);
            ModelBridge = new AnalysisState(this);
            profileTracer = new ProfileTracer(this);
            LayerOps = new LayerVisibilityManager(this);
            ShapeEditor = new ShapeEditHelper(this);
            ShapeDragHandler = new ShapeDragTool();
            // Stays set through startup. The tab handlers in this file that check IsBusy return
            // without refreshing while it is true.
            IsBusy = true;
            activeTool = null;
            PixelLayers = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_LayerPixel>();
            // The timer is only configured and subscribed here; it is not started.
            HoverTimer = new System.Windows.Forms.Timer {
                Interval = 1000
            };
            HoverTimer.Tick += timer_1_Tick;
            ResizeBegin += FormMain_ResizeBegin;
            ExtentHistory = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Extent>();

            try {
                // The font is replaced before InitializeComponent runs, so it is already in place
                // when the designer controls are created.
                if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese) {
                    Font = Localizer2.GetUiFont();
                }

                if (Localizer2.GetLanguage() != Localizer2.Languages.English) {
                    // Runs a resource lookup on a pool thread without awaiting it; the returned
                    // string is discarded.
                    System.Threading.Tasks.Task.Run(() => ResourceText.Get("AA03"));
                }

                // Must run before the splitter wiring below, because splitOuter and splitInner are
                // created inside it.
                InitializeComponent();
                IsMdiContainer = false;
                Icon = PCSWMM.Properties.Resources.pcswmm;
                splitOuter.SplitterMoved += splitOuter_SplitterMoved;
                splitInner.SplitterMoved += splitInner_SplitterMoved;
                splitOuter.SplitterMoving += splitOuter_SplitterMoving;
                splitInner.SplitterMoving += splitInner_SplitterMoving;
                splitInner.SizeChanged += splitInner_SizeChanged;
                // Creates MapPanel and the other panels. It must precede the next line, which
                // reads MapPanel.GisViewer.
                InitializeControls();
                viewerWnd = MapPanel.GisViewer;
                PoiPanel = MapPanel.PoiPanel;
                GIStable.SetMainForm(this);
                layerCtrl.SetMainForm(this);
                layerCtrl.SizeChanged += layerCtrl_SizeChanged;
                HydraulicPanel.Initialize(this);
                Graph.AttachMainForm(this);
                MapPanel.SetMainForm(this);
                attrCtrl.SetMainForm(this);
                // Runs concurrently with the rest of the constructor and is not awaited.
                // Exceptions inside it are only written to the console.
                System.Threading.Tasks.Task.Run(LoadSettingsAsync);
                BuildFileFilters();

                // Each status button gets the same tooltip delay, placement and alignment. The
                // first three share one click handler and are hosted in the staRunoff, staRouting
                // and staGW panels; the extra button has its own handler and its own panel.
                StatusButtonPrimary = new StatusButton();
                StatusButtonPrimary.Tooltip.InitialDelay = 200;
                StatusButtonPrimary.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.RightBottom;
                StatusButtonPrimary.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                StatusButtonPrimary.MouseClick += statusButton_2_MouseClick;
                staRunoff.Control = StatusButtonPrimary;
                StatusButtonSecondary = new StatusButton();
                StatusButtonSecondary.MouseClick += statusButton_2_MouseClick;
                StatusButtonSecondary.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                StatusButtonSecondary.Tooltip.InitialDelay = 200;
                StatusButtonSecondary.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.RightBottom;
                staRouting.Control = StatusButtonSecondary;
                StatusButtonTertiary = new StatusButton();
                StatusButtonTertiary.Tooltip.InitialDelay = 200;
                StatusButtonTertiary.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.RightBottom;
                StatusButtonTertiary.MouseClick += statusButton_2_MouseClick;
                StatusButtonTertiary.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                staGW.Control = StatusButtonTertiary;
                statusBar.MouseClick += statusBar_MouseClick;
                StatusButtonExtra = new StatusButton();
                StatusButtonExtra.Tooltip.InitialDelay = 200;
                StatusButtonExtra.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.RightBottom;
                StatusButtonExtra.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                StatusButtonExtra.MouseClick += statusButton_3_MouseClick;
                extraStatusPanel = new Nevron.UI.WinForm.Controls.NStatusBarPanel {
                    Control = StatusButtonExtra
                };

                // With scaling on, the bar height follows its font: a 15 px font gives a height of
                // 25.
                if (AppHelpers.ScalingEnabled) {
                    statusBar.Height = statusBar.Font.Height + 10;
                }

                UpdateItemSizes();
                InitializeToolbars();
            } catch (System.Exception ex) {
                CloseWelcomeForm();
                AppHelpers.ShowErrorDialog(ex, null);
                return;
            }

            // Sets a floor of 800 by 600 for the starting size; a saved layout read below can
            // still replace Bounds.
            if (Width < 800) {
                Width = 800;
            }

            if (Height < 600) {
                Height = 600;
            }

            // Depends on PoiPanel, which was assigned from MapPanel above, and on the viewer
            // events it wires up itself.
            LoadUserSettings();
            RefreshTooltips();
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            pnlMain.Visible = false;
            pnlLeft.Visible = false;
            pnlRight.Visible = false;
            // The bottom spacer panel is visible only when LoadColorScheme reports success.
            Nevron.UI.WinForm.Controls.ColorScheme colorScheme = LoadColorScheme(out bool success);
            ApplyColorScheme(colorScheme);
            pnlBottomSpacer.Visible = success;
            // Startup always loads the layout saved under the Value0 name. On close, Value5 is
            // mapped to Value0 as well, so both engines save into this same file.
            string fileName = BuildWindowTitle(ReportSection.Value0);
            layoutManager = new LayoutManager();
            layoutManager.LoadLayout(fileName);

            // A saved rectangle is applied only when one exists, so a first run keeps the default
            // size. The window state is read into a local first and applied after Bounds.
            if (!(layoutManager.MainLayout.Bounds.IsEmpty)) {
                System.Windows.Forms.FormWindowState formWindowState = layoutManager.MainLayout.WindowState;
                Bounds = layoutManager.MainLayout.Bounds;
                WindowState = formWindowState;
            }

            // Attached only after the restore, so assigning Bounds above does not write back into
            // MainLayout.
            LocationChanged += new System.EventHandler(FormMain_LocationChanged);
            Activated += new System.EventHandler(FormMain_Activated);
        } catch (System.Exception ex) {
            CloseWelcomeForm();
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void layerCtrl_SizeChanged(object sender, System.EventArgs e) => layerCtrl.LayerList.UpdateItemSize();

    /// <summary>
    /// Marks the move as a user drag. The matching Moved handler persists the width only when this
    /// flag is set and then clears it.
    /// </summary>
    private void splitOuter_SplitterMoving(object sender, System.Windows.Forms.SplitterCancelEventArgs e) => outerSplitterDragged = true;

    private void splitInner_SplitterMoving(object sender, System.Windows.Forms.SplitterCancelEventArgs e) => innerSplitterDragged = true;

    /// <summary>
    /// SplitterMoved can fire while InitializeComponent lays out the form, before layoutManager
    /// exists, hence the null check. Only a user drag stores Panel2's width as AttributeWidth;
    /// other moves just refresh the docked views.
    /// </summary>
    private void splitInner_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
        if (layoutManager == null) {
            return;
        }

        if (innerSplitterDragged) {
            layoutManager.AttributeWidth = splitInner.Panel2.Width;
            innerSplitterDragged = false;
        }

        RefreshRightDock();
        RefreshDockedControls();
    }

    /// <summary>
    /// The project controls are placed at the right edge of the splitter: a distance of 230 with a
    /// 4 px splitter gives 234. A user drag also saves SplitterDistance as ProjectWidth. The work
    /// runs between SuspendLayout and ResumeLayout.
    /// </summary>
    private void splitOuter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
        try {
            SuspendLayout();
            PositionProjectControls(splitOuter.SplitterDistance + splitOuter.SplitterWidth);

            if (outerSplitterDragged) {
                layoutManager.ProjectWidth = splitOuter.SplitterDistance;
                outerSplitterDragged = false;
            }

            RefreshRightDock();
            ProjectCtrl.ResizeGalleryItems();
            RefreshDockedControls();
            ResumeLayout();
        } catch (System.Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void FormMain_Activated(object sender, System.EventArgs e) => RefreshActiveState();

    private void FormMain_LocationChanged(object sender, System.EventArgs e) {
        // Records position and state only when both layoutManager and MainLayout exist and no
        // layout is currently being applied. This keeps moves caused by applying a layout from
        // being stored as user choices.
        if (!(!(layoutManager != null) || !(layoutManager.MainLayout != null)) && !layoutManager.MainLayout.IsApplying) {
            layoutManager.MainLayout.Bounds = Bounds;
            layoutManager.MainLayout.WindowState = WindowState;
        }
    }

    /// <summary>
    /// A null strip is ignored.
    /// </summary>
    public void RemovePanelItem(TabStrip strip) => strip?.CopyStateFrom(mainTabStrip);

    public void AddPanelItems(System.Collections.Generic.List<TabStrip> strips, DraggableTab tab) => PositionChainedWindows(strips, tab, mainTabStrip, true);

    /// <summary>
    /// Collects the strips a dragged tab can drop onto. If the tab sits on the target strip and
    /// that strip holds fewer than two tabs, it returns with the list empty when clear is true.
    /// Otherwise it adds the strip, lets every floating form docked to the same TabHost add its
    /// panes, and gives each collected strip its StripBounds in screen coordinates.
    /// </summary>
    public static void PositionChainedWindows(System.Collections.Generic.List<TabStrip> strips, DraggableTab tab, TabStrip strip, bool clear = true) {
        if (clear) {
            strips.Clear();
        }

        if (tab.TabStrip == strip && strip.TabCount < 2) {
            return;
        }

        strips.Add(strip);
        int index;
        System.Collections.Generic.List<FormFloating> floatingForms = GetFloatingForms();

        for (index = 0; index < floatingForms.Count; ++index) {
            if (floatingForms[index].GetDockTarget() != strip.TabHost) {
                continue;
            }

            floatingForms[index].CollectPanes(strips, tab);
        }

        // Converts each strip's client origin to screen coordinates and keeps its size: a 200x30
        // strip whose origin maps to (500,300) gets StripBounds (500,300,200,30).
        var point = new System.Drawing.Point(0, 0);

        for (index = 0; index < strips.Count; ++index) {
            var bounds = strips[index].Bounds;
            System.Drawing.Point screenPoint = strips[index].PointToScreen(point);
            bounds.X = screenPoint.X;
            bounds.Y = screenPoint.Y;
            strips[index].StripBounds = bounds;
        }
    }

    /// <summary>
    /// Takes a snapshot of the open, undisposed FormFloating instances in Application.OpenForms
    /// order.
    /// </summary>
    private static System.Collections.Generic.List<FormFloating> GetFloatingForms() {
        var formFloatingList = new System.Collections.Generic.List<FormFloating>();

        for (int index = 0; index < System.Windows.Forms.Application.OpenForms.Count; ++index) {
            if (System.Windows.Forms.Application.OpenForms[index] is FormFloating formFloating && !formFloating.IsDisposed) {
                formFloatingList.Add(formFloating);
            }
        }

        return formFloatingList;
    }

    /// <summary>
    /// Returns the first undisposed open form of type T in OpenForms order, or null if there is
    /// none. The result is typed as Form, so callers must cast it.
    /// </summary>
    internal System.Windows.Forms.Form FindOpenForm<T>() where T : System.Windows.Forms.Form {
        for (int index = 0; index < System.Windows.Forms.Application.OpenForms.Count; ++index) {
            if (System.Windows.Forms.Application.OpenForms[index] is T t && !t.IsDisposed) {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates each content panel and wraps it in a DraggableTab. The map, profile, graph, table,
    /// doc, scripts, details and status tabs get an editorName; the attributes, notes and project
    /// tabs cannot be dragged. Every panel shares ProjectCtrl.ColorPanel as its Host, and each tab
    /// is connected to the handlers below.
    /// </summary>
    private void InitializeControls() {
        MapPanel = new MapControl();
        attrCtrl = new AttributesControl();
        NotesPanel = new NotesTab {
            Name = nameof(NotesTab)
        };
        GIStable = new GISTable();
        TooltipHelper = new MapMenuController(this);
        timedMenu = new TimedContextMenu();
        Graph = new GigaChart();
        HydraulicPanel = new ProfileView();
        ProjectCtrl = new ProjectControl();
        layerCtrl = new LayerControl();
        Documentation = new Documentation();
        MapPanel.Location = new System.Drawing.Point(0, 0);
        MapPanel.Size = new System.Drawing.Size(518, 518);
        attrCtrl.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        attrCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
        attrCtrl.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        attrCtrl.Location = new System.Drawing.Point(0, 23);
        attrCtrl.Name = "attrCtrl";
        attrCtrl.Size = new System.Drawing.Size(288, 288);
        GIStable.Dock = System.Windows.Forms.DockStyle.Fill;
        GIStable.Location = new System.Drawing.Point(0, 0);
        GIStable.Name = nameof(GIStable);
        GIStable.Size = new System.Drawing.Size(818, 518);
        Graph.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        Graph.Dock = System.Windows.Forms.DockStyle.Fill;
        Graph.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        Graph.Location = new System.Drawing.Point(0, 0);
        Graph.Name = nameof(Graph);
        Graph.Size = new System.Drawing.Size(888, 518);
        HydraulicPanel.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        HydraulicPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        HydraulicPanel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        HydraulicPanel.Location = new System.Drawing.Point(0, 0);
        HydraulicPanel.MinimumSize = new System.Drawing.Size(300, 200);
        HydraulicPanel.Size = new System.Drawing.Size(888, 518);
        ProjectCtrl.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
        ProjectCtrl.Location = new System.Drawing.Point(-3, 3);
        ProjectCtrl.Name = "ProjectCtrl";
        ProjectCtrl.Size = new System.Drawing.Size(261, 302);
        layerCtrl.Location = new System.Drawing.Point(-3, 311);
        layerCtrl.Name = "layerCtrl";
        layerCtrl.Size = new System.Drawing.Size(259, 231);
        layerCtrl.TabIndex = 1;
        Documentation.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        Documentation.Dock = System.Windows.Forms.DockStyle.Fill;
        Documentation.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        Documentation.SetListToggleChecked(false);
        Documentation.Location = new System.Drawing.Point(0, 0);
        Documentation.MinimumSize = new System.Drawing.Size(500, 300);
        Documentation.Name = nameof(Documentation);
        Documentation.Size = new System.Drawing.Size(888, 518);
        scriptsForm = new FormScripts();
        DetailsPanel = new StatusDetail(this, true, false) {
            Dock = System.Windows.Forms.DockStyle.Fill
        };
        RightStatus = new StatusDetail(this, false, false) {
            Dock = System.Windows.Forms.DockStyle.Fill
        };
        mapTab = new DraggableTab(MapPanel) {
            editorName = "Map"
        };
        profileTab = new DraggableTab(HydraulicPanel) {
            editorName = "Profile"
        };
        graphTab = new DraggableTab(Graph) {
            editorName = "Graph"
        };
        tableTab = new DraggableTab(GIStable) {
            editorName = "Table"
        };
        docTab = new DraggableTab(Documentation) {
            editorName = "Doc"
        };
        scriptsTab = new DraggableTab(scriptsForm) {
            editorName = "Scripts"
        };
        detailsTab = new DraggableTab(DetailsPanel) {
            editorName = "Details"
        };
        statusTab = new DraggableTab(RightStatus) {
            editorName = "Status"
        };
        attributesTab = new DraggableTab(attrCtrl) {
            AllowDrag = false
        };
        notesPanelTab = new DraggableTab(NotesPanel) {
            AllowDrag = false
        };
        projectTab = new DraggableTab(ProjectCtrl) {
            AllowDrag = false
        };
        tableTab.AddHeaderChangedHandler(OnPanelStateChanged);
        // The preview popup is a direct child of the form, brought to the front. It is linked both
        // ways to the document list: it reads that list's preview source, and the list holds it as
        // linkedView.
        previewPopup = new Control7();
        Controls.Add(previewPopup);
        previewPopup.BringToFront();
        previewPopup.Source = Documentation.GetDocumentList().GetPreviewSource();
        Documentation.GetDocumentList().linkedView = previewPopup;
        MapPanel.List = layerCtrl;
        layerCtrl.layerHeader.UseAccentText = true;
        MapPanel.Host = ProjectCtrl.ColorPanel;
        GIStable.Host = ProjectCtrl.ColorPanel;
        HydraulicPanel.Host = ProjectCtrl.ColorPanel;
        DetailsPanel.Host = ProjectCtrl.ColorPanel;
        RightStatus.Host = ProjectCtrl.ColorPanel;
        Graph.Host = ProjectCtrl.ColorPanel;
        Documentation.Host = ProjectCtrl.ColorPanel;
        scriptsForm.Host = ProjectCtrl.ColorPanel;
        tableTab.AddReorderedHandler(OnTableActivated);
        statusTab.AddReorderedHandler(OnStatusActivated);
        detailsTab.AddReorderedHandler(OnDetailsActivated);
        mapTab.AddReorderedHandler(OnMapActivated);
        mapTab.AddDroppedHandler(OnMapRefresh);
        profileTab.AddDroppedHandler(OnProfileRefresh);
        profileTab.AddReorderedHandler(OnProfileActivated);
        graphTab.AddReorderedHandler(OnGraphChanged);
        scriptsTab.AddReorderedHandler(OnScriptsActivated);
    }

    /// <summary>
    /// Redraws the graph after its tab is reordered, unless the form is busy. Errors go to the
    /// error dialog.
    /// </summary>
    private void OnGraphChanged(TabStrip strip, DragEventArgs2 e) {
        try {
            if (IsBusy) {
                return;
            }

            Graph.RefreshView(true);
            graphTab.RefreshHomeStrip();
        } catch (System.Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void OnProfileActivated(TabStrip strip, DragEventArgs2 e) {
        HydraulicPanel.RefreshProfileView();
        profileTab.RefreshHomeStrip();
    }

    /// <summary>
    /// Dropping the profile tab stops any running playback, using the toggle.
    /// </summary>
    private void OnProfileRefresh(TabStrip strip, DragEventArgs2 e) {
        if (HydraulicPanel.IsPlaying) {
            HydraulicPanel.TogglePlayback();
        }
    }

    /// <summary>
    /// Restyles the map commands with true and then false, and redraws the map only if the map tab
    /// is visible.
    /// </summary>
    private void OnMapActivated(TabStrip strip, DragEventArgs2 e) {
        mapTab.RefreshHomeStrip();
        MapPanel.UpdateCommandStyles(true);
        MapPanel.UpdateCommandStyles(false);

        if (!(mapTab != null) || !(MapPanel != null) || !mapTab.Visible) {
            return;
        }

        MapPanel.RefreshMap();
    }

    /// <summary>
    /// A drop triggers a redraw only when the map has marked itself as needing one.
    /// </summary>
    private void OnMapRefresh(TabStrip strip, DragEventArgs2 e) {
        if (!MapPanel.NeedsRedraw) {
            return;
        }

        MapPanel.RedrawMap();
    }

    private void OnScriptsActivated(TabStrip strip, DragEventArgs2 e) {
        scriptsTab.RefreshHomeStrip();
        scriptsForm.UpdateCommandStyles(true);
        scriptsForm.UpdateCommandStyles(false);
    }

    /// <summary>
    /// Refreshes the details panel only when it has a pending refresh and the form is not busy.
    /// </summary>
    private void OnDetailsActivated(TabStrip strip, DragEventArgs2 e) {
        if (!DetailsPanel.IsPendingRefresh()) {
            return;
        }

        if (IsBusy) {
            return;
        }

        DetailsPanel.RefreshAsync(false, false);
    }

    private void OnStatusActivated(TabStrip strip, DragEventArgs2 e) {
        if (IsBusy) {
            return;
        }

        // The status panel reloads the report file only when a project is open, the engine is SWMM
        // or EPANET, and a refresh is pending.
        if (!(projectFile != null) || !(IsSwmmEngine() || IsEpanetEngine()) || !RightStatus.IsPendingRefresh()) {
            return;
        }

        RightStatus.LoadScenarioAsync(projectFile.ReportFilePath);
    }

    /// <summary>
    /// An active cell edit blocks any reload. A table showing no data reloads from the current
    /// layer. For engines other than SWMM or EPANET, a vector layer reloads when its name differs
    /// from baseViewName (ignoring case and surrounding spaces) or the table is synchronized; a
    /// non-vector layer reloads with null. For SWMM or EPANET, it reloads only when the table is
    /// bound to a GIS layer and synchronized.
    /// </summary>
    private void OnTableActivated(TabStrip strip, DragEventArgs2 e) {
        try {
            tableTab.RefreshHomeStrip();
            GIStable.AdjustToolbarStyles(true);

            if (GIStable.grid.IsCurrentCellInEditMode) {
                return;
            }

            if (IsBusy) {
                return;
            }

            if (GIStable.IsNoDataShown()) {
                GIStable.RefreshLayerAsync(GetCurrentLayer());
            } else if (!IsSwmmEngine() && !IsEpanetEngine()) {
                if (TryGetVectorLayer(out TatukGIS.NDK.TGIS_LayerVector _)) {
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(GetCurrentLayer().Name, GIStable.baseViewName) || GIStable.isSynchronized) {
                        GIStable.RefreshLayerAsync(GetCurrentLayer());
                    }
                } else {
                    GIStable.RefreshLayerAsync(null);
                }
            } else if (GIStable.IsGisLayerBound() && GIStable.isSynchronized) {
                GIStable.RefreshLayerAsync(GetCurrentLayer());
            }
        } catch (System.Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Renames the tab header, then recomputes the tab bounds before repainting so the new text
    /// width is laid out. Errors are only logged to the console.
    /// </summary>
    private void OnPanelStateChanged(TabStrip strip, NamedItemEventArgs e) {
        try {
            e.tab.header = e.name;
            strip.UpdateTabBounds();
            strip.Refresh();
        } catch (System.Exception ex) {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Reads each option from the registry "General" section with a fallback: snap tolerance 20,
    /// outline-only selection off, grid off, and the processor core count as the core default.
    /// mapViewer must exist before this runs.
    /// </summary>
    private void LoadUserSettings() {
        WireViewerEvents();
        int snapTolerance = AppHelpers.ReadRegistryInt(null, "General", "Snap Tolerance", 20);
        SetSnapMargin(snapTolerance);
        AppHelpers.Viewer = mapViewer;
        selectionColor = System.Drawing.Color.White;
        bool outlineOnly = AppHelpers.ReadRegistryBool(null, "General", "Perimeter Highlight", false);
        mapViewer.SelectionOutlineOnly = outlineOnly;
        IsScenarioPending = AppHelpers.ReadRegistryBool(null, "General", "Volunteer", false);
        coreCount = AppHelpers.ReadRegistryInt(null, "General", "Core Number", ProcessorCoreCount());
        IsScenarioRunning = AppHelpers.ReadRegistryBool(null, "General", "Serial Run", true);
        useGrid = AppHelpers.ReadRegistryBool(null, "General", "Use Grid", false);
        tempFolder = AppHelpers.GetTempDirectory();

        // A trailing backslash is added so later code can append file names directly.
        if (!tempFolder.EndsWith(@"\")) {
            tempFolder += @"\";
        }

        LoadGridComputers();
        ButtonPanel = new RemoteListener(this);
        PoiPanel.Location = new System.Drawing.Point(20, 20);
        PoiPanel.Size = new System.Drawing.Size(360, 260);
        PoiPanel.Hide();
        SetContext(new FileRegistry(this));
        mapViewer.Editor.ShowPointsNumbers = false;
        UpdateTitle(AppConstants.ConfirmDialogCaption);
        // Sized to the number of object type names, the same count ActiveTextLength returns for
        // engines other than EPANET.
        shapeIndexes = new ShapeNameIndex[AppConstants.ObjectTypeNames.Length];
    }

    /// <summary>
    /// Each status label width is the widest of its candidate texts plus a scaled padding. For
    /// example, if the padding comes out as 22 and the two unit texts measure 80 and 95 px,
    /// unitLabelWidth is 117. The projection label gets 2 extra pixels.
    /// </summary>
    private void MeasureStatusLabels() {
        int width;
        System.Drawing.Font font = statusBar.Font;
        int padding = AppHelpers.ScaleHorizontal(22);
        width = AppHelpers.MeasureTextWidth(ProjectPrefix + ImperialLengthLabel, font);
        int altWidth = AppHelpers.MeasureTextWidth(ProjectPrefix + ImperialAreaLabel, font);

        if (altWidth > width) {
            width = altWidth;
        }

        unitLabelWidth = width + padding;
        width = AppHelpers.MeasureTextWidth(DefaultFolder + ModeTextOn, font);
        altWidth = AppHelpers.MeasureTextWidth(DefaultFolder + ModeTextOff, font);

        if (altWidth > width) {
            width = altWidth;
        }

        modeLabelWidth = width + padding;
        width = AppHelpers.MeasureTextWidth("CMS", font);
        InstanceCount = width + padding;
        width = AppHelpers.MeasureTextWidth("Popular Visualization CRS Mercator", font);
        projectionLabelWidth = width + padding + 2;
        // Measures a fixed sample text after versionPrefix to size the version label.
        width = AppHelpers.MeasureTextWidth(versionPrefix + "5.1.908.v1", font);
        versionLabelWidth = width + padding;
    }

    /// <summary>
    /// Splits dialog filter strings of the form "desc|patterns|desc|patterns". For each marker
    /// entry it takes the text between the first and second '|' after the marker. For example, "All
    /// Vector Files|*.shp;*.dxf|..." gives "*.shp;*.dxf", which becomes "*.shp;*.dxf;*.mdb;*.gpkg".
    /// If a marker or a '|' is missing, IndexOf returns -1 and Substring throws, which the
    /// constructor's inner catch reports.
    /// </summary>
    private void BuildFileFilters() {
        string fileDlgFilter = AppHelpers.GetLayerFilter();
        var vectorStart = fileDlgFilter.IndexOf("All Vector Files");
        string vectorPart = fileDlgFilter.Substring(vectorStart);
        var vectorSeparator = vectorPart.IndexOf('|');
        string vectorPatterns = vectorPart.Substring(vectorSeparator + 1);
        var vectorEnd = vectorPatterns.IndexOf('|');
        string vectorExtensions = vectorPatterns.Substring(0, vectorEnd) + ";*.mdb;*.gpkg";
        vectorFileFilter = Localizer2.GetLocalizedString("482") + "|" + vectorExtensions;
        var pixelStart = fileDlgFilter.IndexOf("All Pixel Files");
        string pixelPart = fileDlgFilter.Substring(pixelStart);
        var pixelSeparator = pixelPart.IndexOf('|');
        string pixelPatterns = pixelPart.Substring(pixelSeparator + 1);
        var pixelEnd = pixelPatterns.IndexOf('|');
        string pixelExtensions = pixelPatterns.Substring(0, pixelEnd) + ";*.ADF;*.BT;*.DEM;*.DT0;*.DT1;*.DT2;*.GRD;*.ASC;*.FLT";
        pixelFileFilter = Localizer2.GetLocalizedString("483") + "|" + pixelExtensions;
        // The combined entry joins the vector and pixel pattern lists, so one dialog choice
        // matches both kinds of file.
        string allExtensions = vectorExtensions + ";" + pixelExtensions;
        string allFilter = Localizer2.GetLocalizedString("484") + allExtensions + "|" + vectorFileFilter + "|" + pixelFileFilter;
        // Searches for the pixel entry again and keeps everything after its patterns; those
        // remaining filters are appended after the combined, vector, pixel and localized entries.
        var restStart = fileDlgFilter.IndexOf("All Pixel Files");
        string restPart = fileDlgFilter.Substring(restStart);
        var restSeparator = restPart.IndexOf('|');
        string restPatterns = restPart.Substring(restSeparator + 1);
        var restEnd = restPatterns.IndexOf('|');
        string otherFilters = restPatterns.Substring(restEnd + 1);
        OpenFileFilter = allFilter + "|" + Localizer2.GetLocalizedString("485") + "|" + otherFilters;
        string shapeFilter = AppHelpers.GetShapefileFilter(false);
        var shapeStart = shapeFilter.IndexOf("All Vector Files");
        string shapePart = shapeFilter.Substring(shapeStart);
        var shapeSeparator = shapePart.IndexOf('|');
        string shapePatterns = shapePart.Substring(shapeSeparator + 1);
        var shapeEnd = shapePatterns.IndexOf('|');
        string shapeOtherFilters = shapePatterns.Substring(shapeEnd + 1);

        // The localized entry is added in front only when the remaining shapefile filters do not
        // already begin with the all-files entry.
        if (!shapeOtherFilters.StartsWith("All Files (*.*)|*.*")) {
            shapeOtherFilters = Localizer2.GetLocalizedString("485") + "|" + shapeOtherFilters;
        }

        vectorFileFilter = vectorFileFilter + "|" + shapeOtherFilters;
    }

    /// <summary>
    /// Runs on a pool thread started by the constructor. It creates the shared collections and
    /// defaults, loads the stored settings, measures the status labels and registers file
    /// associations. Any exception is written to the console and skips the remaining steps.
    /// </summary>
    private void LoadSettingsAsync() {
        try {
            System.Threading.Thread.CurrentThread.Name = "settingsLoader";

            fileVersion = FormWelcome.GetFileVersion();

            dateFormat = new System.Globalization.DateTimeFormatInfo();
            // Date and time patterns are taken from AppConstants.DateFormats under the 'd' format
            // character.
            dateFormat.SetAllDateTimePatterns(AppConstants.DateFormats, 'd');
            LastActivity = System.DateTime.Now;
            columnInfos = new System.Collections.Generic.Dictionary<string, ColumnInfo3>(System.StringComparer.InvariantCultureIgnoreCase);
            _undoStack = new System.Collections.Generic.Stack<LayerInfo2>();
            Categories = new System.Collections.Generic.List<ConduitLink>();
            NodeChain = new System.Collections.Generic.List<NodeElevationData>();
            selectedIndexes = new System.Collections.Generic.List<int>();
            hoverShape = null;
            // -1 means no shape is under the pointer.
            hoverIndex = -1;
            // Ten print setting slots are each filled with a new instance, so no slot is null.
            printSettings = new PrintSettings[10];

            for (int index = 0; index < printSettings.Length; ++index) {
                printSettings[index] = new PrintSettings();
            }

            LayerLookup = new System.Collections.Generic.Dictionary<string, PrintSettings>(System.StringComparer.InvariantCultureIgnoreCase);
            Tooltip = new Nevron.UI.WinForm.Controls.NTooltip {
                ShowDelay = 1,
                HideDelay = 1,
                HasRounding = true
            };
            SetProject(null);
            IsDrawingArea = false;
            IsCreatingPart = false;
            IsPointerPressed = false;
            _isSplitStarted = false;
            IsDraggingShape = false;
            errorColor = System.Drawing.Color.FromArgb(byte.MaxValue, 75, 75);
            warningColor = System.Drawing.Color.FromArgb(byte.MaxValue, 187, 11);
            okColor = System.Drawing.Color.FromArgb(144, 238, 144);
            autoRefreshEnabled = true;
            rowHeight = 21;
            LoadSettings();
            FormPrefers.LoadDefaults();
            StartupMessage = System.IO.Path.GetTempPath();

            if (!StartupMessage.EndsWith(@"\")) {
                StartupMessage += @"\";
            }

            MeasureStatusLabels();
            RegisterFileAssociations();
        }
        catch (System.Exception ex) {
            System.Console.Write(ex);
        }
    }

    /// <summary>
    /// Maps the main window handle of every process with this process's name to its stored registry
    /// value (empty by default); a handle seen twice, such as a shared zero handle, is kept once.
    /// The key is then deleted and rewritten with only those handles, so entries of processes that
    /// no longer exist are dropped. For example, stored handles A and B with only A still running
    /// leave just A.
    /// </summary>
    private void SaveWindowHandles() {
        try {
            currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            var dictionary = new System.Collections.Generic.Dictionary<
                System.IntPtr,
                string
            >();

            foreach (System.Diagnostics.Process process in processesByName) {
                if (!dictionary.ContainsKey(process.MainWindowHandle)) {
                    string storedValue = AppHelpers.ReadRegistryString(null, Processes, process.MainWindowHandle.ToString(), "");
                    dictionary.Add(process.MainWindowHandle, storedValue);
                }
            }

            AppHelpers.DeleteRegistryKey(null, Processes);

            foreach (var keyValuePair in dictionary) {
                string key = keyValuePair.Key.ToString();
                string value = keyValuePair.Value;
                AppHelpers.WriteRegistryString(null, Processes, key, value);
            }
        }
        catch (System.Exception ex) {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Each step can cancel the close. An active shape edit that will not end, or a busy form,
    /// stops the close. Next comes the save prompt, then the scripts prompt, then saving the
    /// layout, closing the project and cleaning up.
    /// </summary>
    private void FormMain_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        try {
            if (MapPanel.AnimateCommand.Checked) {
                ToggleMeasureMode(false);
            }

            MapPanel.EndActiveTool();

            if (!(EndShapeEdit())) {
                e.Cancel = true;
            }
            else if (IsBusy) {
                e.Cancel = true;
            }
            else {
                string str;

                // Picks what needs saving, in priority order: an unsaved SWMM or EPANET project,
                // then radar data still processing, then a project that keeps temp files and has a
                // pending refresh. The name only decides whether the prompt appears.
                if (projectFile != null && (IsSwmmEngine() || IsEpanetEngine()) && HasUnsavedChanges()) {
                    str = projectFile.ProjectName;
                }
                else if (radarData != null && radarData.HasShapeFile() && radarData.GetProcessing()) {
                    str = radarData.GetShapeFileName();
                }
                else if (projectFile != null && projectFile.KeepTempFiles && projectFile.RefreshPending) {
                    str = projectFile.ProjectName;
                }
                else {
                    str = "";
                }

                if (!string.IsNullOrEmpty(str)) {
                    ProjectFile.ShowSaveProjectDialog(out int answer);

                    // Answer 2 cancels the close, and answer 0 saves and cancels if saving fails.
                    // Any other answer goes on without saving.
                    if (answer == 2) {
                        e.Cancel = true;
                        return;
                    }

                    if (answer == 0 && !SaveProject()) {
                        e.Cancel = true;
                        return;
                    }
                }

                scriptsForm.PromptSaveAndClose(e);

                if (e.Cancel) {
                    return;
                }

                RestoreRunWindow();

                // The layout is not saved while minimized. Value5 is mapped to Value0 so the file
                // name matches the one the constructor loads.
                if (WindowState != System.Windows.Forms.FormWindowState.Minimized) {
                    ReportSection section = GetEngine();

                    if (section == ReportSection.Value5) {
                        section = ReportSection.Value0;
                    }

                    string layoutFile = BuildWindowTitle(section);
                    SaveLayoutState(layoutFile);
                }

                // Without the profile panel or viewer, the handler returns here and the close goes
                // ahead without closing the project or running the cleanup below.
                if (!(HydraulicPanel != null) || !(mapViewer != null)) {
                    return;
                }

                if (!CloseProjectInternal(false, false, true, false, true, null)) {
                    e.Cancel = true;
                    return;
                }

                MessageLoopMonitor.RequestStop();
                projectFile?.CleanupProject();
                ButtonPanel?.StopAsync();
                Graph.SaveSettings();
                Graph.ClearAll(false);
                Documentation.ResetPoiView();
                // The last run time is stored one minute before now, as an OLE Automation date.
                var now = System.DateTime.Now;
                now = now.AddMinutes(-1.0);
                AppHelpers.WriteRegistryDouble(null, "General", LastRunTime, now.ToOADate());
                LabelFavoritesControl.SaveFavorites();
                ChartFavoritesController.SaveFavorites();
                Visible = false;
                // The other forms are closed before the message loop exits. If the flag comes back
                // true, the process is ended with Environment.Exit(0) after Python shutdown.
                bool flag = CloseOtherForms();
                System.Windows.Forms.Application.ExitThread();
                PCSWMM.Scripts.PythonNETRunner.Shutdown();

                if (flag) {
                    System.Environment.Exit(0);
                }
            }
        } catch (System.Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Closes every other open form on its own thread through Invoke, and disposes it if Close left
    /// the form count unchanged. When the count drops, the index steps back so the form that moved
    /// into this slot is not skipped: in [main, A, B], closing A at index 1 brings B to index 1,
    /// and it is visited next. The returned flag is the InvokeRequired value of the last parentless
    /// form checked.
    /// </summary>
    private bool CloseOtherForms() {
        System.Windows.Forms.Form form = null;
        var flag = false;

        for (int index = 0; index < System.Windows.Forms.Application.OpenForms.Count; ++index) {
            try {
                form = System.Windows.Forms.Application.OpenForms[index];

                if (form == this) {
                    continue;
                }

                if (form.Parent == null) {
                    flag = form.InvokeRequired;
                }

                int count = System.Windows.Forms.Application.OpenForms.Count;
                form.Invoke((System.Action)(() => form.Close()));

                if (count == System.Windows.Forms.Application.OpenForms.Count) {
                    form.Invoke((System.Action)(() => form.Dispose()));
                }

                if (count > System.Windows.Forms.Application.OpenForms.Count) {
                    --index;
                }
            } catch (System.Exception ex) {
                if (System.Diagnostics.Debugger.IsAttached) {
                    System.Diagnostics.Debugger.Break();
                }

                System.Console.Write(ex.ToString());
            }
        }

        return flag;
    }
}
