/*
 * Keeps the main window's map projection, file associations and layout in step with what is loaded
 * and how large the window is. The coordinate system methods compare layers with the viewer,
 * switch the viewer to EPSG 3785 while keeping the earlier system in tgis_CSCoordinateSystem_1,
 * and can put that system back. On each resize FormMain_Resize sizes the backstage, panes,
 * splitters and list rows, then picks one of four status bar arrangements from GetEngine. Those
 * arrangements measure label text and share the width among fixed panels, three status buttons,
 * the realtime clock and the progress bar, which gets what is left. isRefreshDeferred lets a
 * resize hold back the status bar repaint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using TatukGIS.NDK;

using PCSWMM.Properties;

using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using Nevron.UI;

public partial class FormMain : System.Windows.Forms.Form, IProjectProvider, IPanelHost, IProgressBar
{

    /// <summary>
    /// Returns true when layer and every non-null entry of otherLayers share one coordinate system,
    /// and makes that system the viewer's when it differs, setting projectionChanged. If both
    /// arguments are null it succeeds; a null layer with a list fails. A layer without a CS is
    /// first given an unknown one, so IsSame always has an object to call. Any mismatch shows one
    /// line per differing layer under a header naming layer, then returns false without touching
    /// the viewer.
    /// </summary>
    public bool CheckLayerCoordinateSystems(TatukGIS.NDK.TGIS_Layer layer, System.Collections.Generic.List<TatukGIS.NDK.TGIS_Layer> otherLayers, out bool projectionChanged)
    {
        string text = null;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        projectionChanged = false;
        if (layer == null && otherLayers == null)
        {
            return true;
        }
        if (layer == null)
        {
            return false;
        }
        TatukGIS.NDK.TGIS_CSCoordinateSystem layerCs;
        if ((layerCs = layer.CS) == null)
        {
            layerCs = new TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem();
            layer.CS = layerCs;
        }
        if (otherLayers != null)
        {
            for (int i = 0; i < otherLayers.Count; i++)
            {
                if (otherLayers[i] != null && !layerCs.IsSame(otherLayers[i].CS))
                {
                    // The per-layer format is looked up once, at the first mismatch, and reused.
                    // After the loop, text is replaced with the whole message.
                    if (text == null)
                    {
                        text = Localizer2.GetLocalizedString("8990");
                    }
                    stringBuilder.AppendLine(string.Format(text, otherLayers[i].Name, FormatCsStatus(otherLayers[i].CS)));
                }
            }
        }
        if (stringBuilder.Length > 0)
        {
            text = string.Format(Localizer2.GetLocalizedString("2664"), layer.Name, FormatCsStatus(layerCs)) + "\r\n\r\n" + stringBuilder.ToString();
            FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // Reached only when nothing differs. The viewer is switched only if its system is not
        // already the same, so projectionChanged stays false when the map already matches.
        if (!layerCs.IsSame(tgis_ViewerWnd_0.CS))
        {
            SetCoordinateSystem(layerCs);
            projectionChanged = true;
        }
        return true;
    }

    /// <summary>
    /// Returns true at once when the viewer's CS is projected or geographic. Otherwise there are
    /// three cases. With messages given, it only appends the note and returns false, leaving the
    /// decision to the caller. With applyDirectly, it saves the current system, switches to EPSG
    /// 3785 and returns whether that passes the check. Else it asks the user; choosing button 1
    /// opens the map panel's coordinate system dialog and checks again. Cancelling, or a system
    /// that still fails the check, returns false.
    /// </summary>
    public bool ConfirmProjectionChange(System.Text.StringBuilder messages, bool applyDirectly, System.Windows.Forms.Form owner)
    {
        if (CoordinateHelper.IsProjectedOrGeographic(tgis_ViewerWnd_0.CS))
        {
            return true;
        }
        string layerNote = TransectManager2.GetLayerNote();
        if (messages != null)
        {
            messages.AppendLine(layerNote);
            return false;
        }
        int choice;
        if (applyDirectly)
        {
            SaveCurrentCoordinateSystem();
            SetCoordinateSystem(TatukGIS.NDK.TGIS_CSFactory.ByEPSG(3785)); // Web Mercator
            if (CoordinateHelper.IsProjectedOrGeographic(tgis_ViewerWnd_0.CS))
            {
                return true;
            }
        }
        else
        {
            TaskDialog dialog = new TaskDialog(owner);
            dialog.AddButtonWithDetail(1, Resources.world48, Localizer2.GetLocalizedString("782"), Localizer2.GetLocalizedString("783"));
            dialog.AddButtonWithDetail(2, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("784"));
            // Drops the note's last character before showing it, so layerNote must be at least one
            // character long here.
            layerNote = layerNote.Substring(0, layerNote.Length - 1);
            dialog.ConfigureDialogWithDetails(string.Empty, layerNote, null, TaskDialogButtons.Yes, 2);
            choice = dialog.ShowDialog();
            if (choice == 1)
            {
                MapPanel.ShowCoordinateSystemDialog();
                if (CoordinateHelper.IsProjectedOrGeographic(tgis_ViewerWnd_0.CS))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Puts back the system kept by SaveCurrentCoordinateSystem and refreshes the CS status. If
    /// none was kept it returns false and changes nothing. The kept value is not cleared, so it can
    /// be restored again later.
    /// </summary>
    internal bool RestoreSavedCoordinateSystem()
    {
        if (tgis_CSCoordinateSystem_1 == null)
        {
            return false;
        }
        SetCoordinateSystem(tgis_CSCoordinateSystem_1);
        UpdateCsStatus();
        return true;
    }

    /// <summary>
    /// Reports the kept system instead of the viewer's only when layerCtrl finds a web tiles layer
    /// and a system has been kept; otherwise it reports the viewer's own CS.
    /// </summary>
    internal TatukGIS.NDK.TGIS_CSCoordinateSystem GetActiveCoordinateSystem()
    {
        TatukGIS.NDK.TGIS_CSCoordinateSystem coordinateSystem = tgis_ViewerWnd_0.CS;
        if (layerCtrl.FindWebTilesLayer() != null && tgis_CSCoordinateSystem_1 != null)
        {
            coordinateSystem = tgis_CSCoordinateSystem_1;
        }
        return coordinateSystem;
    }

    /// <summary>
    /// Skips saving while the viewer is already on EPSG 3785. Switching to it twice therefore does
    /// not overwrite the earlier system with 3785 itself, and RestoreSavedCoordinateSystem still
    /// returns to the system in use before the first switch. A null CS is stored as null, which
    /// RestoreSavedCoordinateSystem treats as nothing kept.
    /// </summary>
    private void SaveCurrentCoordinateSystem()
    {
        if (tgis_ViewerWnd_0.CS != null && tgis_ViewerWnd_0.CS.EPSG == 3785)
        {
            return;
        }
        tgis_CSCoordinateSystem_1 = tgis_ViewerWnd_0.CS;
    }

    /// <summary>
    /// Saves first, then switches and redraws only when the viewer is not yet on EPSG 3785. When it
    /// already is, only the status text is refreshed.
    /// </summary>
    internal void ApplyMercatorProjection()
    {
        SaveCurrentCoordinateSystem();
        if (tgis_ViewerWnd_0.CS.EPSG != 3785)
        {
            SetCoordinateSystem(TatukGIS.NDK.TGIS_CSFactory.ByEPSG(3785));
            RefreshViewer();
            return;
        }
        UpdateCsStatus();
    }

    internal bool IsPanelHidden()
    {
        return !draggableTab4.Visible;
    }

    /// <summary>
    /// Does nothing unless bool_17 is set. Under the current user's Software\Classes it grants the
    /// current user full control and deletes any .chi key. It then points each of the four
    /// extensions at progId, whose key gets an open command and an icon taken from this
    /// executable's path.
    /// </summary>
    private void RegisterFileAssociations()
    {
        string executablePath = Application.ExecutablePath;
        string progId = "PCSWMM";
        string[] extensions = new string[]
        {
            ".inp",
            ".pcz",
            ".rap",
            ".tsp"
        };
        if (!bool_17)
        {
            return;
        }
        try
        {
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser;
            registryKey = registryKey.OpenSubKey("Software\\Classes", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (registryKey == null)
            {
                return;
            }
            System.Security.AccessControl.RegistrySecurity accessControl = registryKey.GetAccessControl();
            string name = Environment.UserDomainName + "\\" + Environment.UserName;
            accessControl.AddAccessRule(new System.Security.AccessControl.RegistryAccessRule(name, System.Security.AccessControl.RegistryRights.FullControl, System.Security.AccessControl.InheritanceFlags.None, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
            registryKey.SetAccessControl(accessControl);
            string extension = ".chi";
            Microsoft.Win32.RegistryKey extensionKey = registryKey.OpenSubKey(extension, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (extensionKey != null)
            {
                registryKey.DeleteSubKey(extension);
            }
            for (int i = 0; i < extensions.Length; i++)
            {
                extension = extensions[i];
                bool flag = false;
                extensionKey = registryKey.OpenSubKey(extension, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (extensionKey == null)
                {
                    flag = true;
                    registryKey.CreateSubKey(extension).SetValue("", progId);
                }
                else
                {
                    // A missing default value reads as empty, so an extension key with no value is
                    // claimed just like a new one.
                    string text = extensionKey.GetValue("")?.ToString() ?? string.Empty;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, string.Empty))
                    {
                        flag = true;
                        extensionKey.SetValue("", progId);
                    }
                    else if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, progId))
                    {
                        // Reached only when another ProgID owns the extension. The user is asked
                        // only while the AskAgain setting is on. A No returns from the whole
                        // method, so later extensions in the list are left as they were.
                        if (AppHelpers.ReadRegistryBool(null, "General", AskAgain, true))
                        {
                            FormCheckDefault formCheckDefault = new FormCheckDefault(AppHelpers.EqualsIgnoreCaseTrimmed(extension, ""))
                            {
                                TopMost = true,
                                ShowInTaskbar = true,
                                ShowIcon = true,
                                Icon = Resources.pcswmm
                            };
                            DialogResult dialogResult = formCheckDefault.ShowDialog();
                            formCheckDefault.Dispose();
                            if (dialogResult == DialogResult.No)
                            {
                                return;
                            }
                        }
                        flag = true;
                        extensionKey.SetValue("", progId);
                    }
                    else
                    {
                        // The extension already belongs to progId, so only its stored open command
                        // is checked, and rewritten when it does not start with this executable's
                        // path. If any key on that chain is missing, the chain throws and the
                        // catch sets flag, so the whole ProgID key is rebuilt below.
                        try
                        {
                            Microsoft.Win32.RegistryKey commandKey = registryKey.OpenSubKey(progId);
                            commandKey = commandKey.OpenSubKey("shell");
                            commandKey = commandKey.OpenSubKey("Open");
                            commandKey = commandKey.OpenSubKey("command");
                            text = commandKey.GetValue("").ToString();
                            if (!text.StartsWith(executablePath))
                            {
                                commandKey.SetValue("", executablePath + " %1");
                            }
                        }
                        catch
                        {
                            flag = true;
                        }
                    }
                }
                // Rebuilds progId with its display text, an open command of the executable path
                // followed by %1, and icon index 0 of the executable. CreateSubKey also opens keys
                // that already exist, so this overwrites older values.
                if (flag)
                {
                    Microsoft.Win32.RegistryKey progIdKey = registryKey.CreateSubKey(progId);
                    progIdKey.SetValue("", progId);
                    Microsoft.Win32.RegistryKey openKey = progIdKey.CreateSubKey("shell").CreateSubKey("Open");
                    openKey.SetValue("", "&Open Project");
                    openKey.CreateSubKey("command").SetValue("", executablePath + " %1");
                    progIdKey.CreateSubKey("DefaultIcon").SetValue("", executablePath + ",0");
                }
            }
        }
        catch
        {
            // Any registry or permission failure turns the feature off for this run and stores
            // false under CheckDefault in the registry settings.
            bool_17 = false;
            AppHelpers.WriteRegistryObject(null, "General", CheckDefault, false);
        }
    }

    /// <summary>
    /// Records the size before the user starts dragging, so RefreshDockedControls can tell whether
    /// the window grew.
    /// </summary>
    private void FormMain_ResizeBegin(object sender, System.EventArgs e)
    {
        size_1 = new Size(Width, Height);
    }

    /// <summary>
    /// Does nothing until BackstageView exists. Exceptions are written to the console and
    /// swallowed, so a layout failure never stops the resize. The finally block still updates the
    /// map panel's animation state whenever that panel's top-level control is this form.
    /// </summary>
    private void FormMain_Resize(object sender, System.EventArgs e)
    {
        try
        {
            if (BackstageView == null)
            {
                return;
            }

            // IsApplying is checked so that bounds set while the main layout is being applied are
            // not written back into it.
            if (layoutManager != null && layoutManager.MainLayout != null && !layoutManager.MainLayout.IsApplying)
            {
                layoutManager.MainLayout.Bounds = Bounds;
                layoutManager.MainLayout.WindowState = WindowState;
            }

            // adjust backstage size
            int backstageWidth = ClientSize.Width + 2;
            // The backstage is two pixels wider than the client area and one pixel taller than the
            // space below its top. For a 1000 by 700 client with the backstage at y 100, that
            // gives 1002 by 601.
            int backstageHeight = ClientSize.Height - BackstageView.Location.Y;
            BackstageView.Size = new Size(backstageWidth, backstageHeight + 1);

            // adjust height of pnlLeft
            pnlLeft.Height = ClientSize.Height - pnlLeft.Location.Y;

            // Adjust sizes
            SplitterPanelHost.Width = pnlTop.Width;
            LayoutPanels();

            ReportSection section = GetEngine();

            // With gclass1_0 set and its bool_7 true, row sizes and the status bar are redone, and
            // the graph's commands are laid out again when its strip is in the alternate export
            // mode. The docked controls are not refreshed on this path.
            if (gclass1_0 != null && gclass1_0.bool_7)
            {
                UpdateItemSizes();
                ApplyStatusMode(section);
                tabStrip2.ApplyIconSize();
                if (draggableTab3.gcontrol11_0.genum4_0 == FormMain.ExportMode.Alternate)
                {
                    Graph.LayoutCommands();
                }
                size_1 = new Size(Width, Height);
            }
            else if (tgis_ViewerWnd_0 != null)
            {
                UpdateItemSizes();
                // Set before ApplyStatusMode so that it skips its repaint. RefreshDockedControls
                // then saves this flag and clears it while it works.
                isRefreshDeferred = true;
                ApplyStatusMode(section);
                // AdjustStatusBarWidth runs only for the all-panels and run arrangements, the two
                // that show the mode, version and projection panels.
                if (section == default(ReportSection) || section == ReportSection.Value1)
                {
                    AdjustStatusBarWidth();
                }
                RefreshDockedControls();
                size_1 = new Size(Width, Height);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            if (draggableTab1 != null && MapPanel != null && MapPanel.TopLevelControl == this)
            {
                MapPanel.UpdateAnimationState();
            }
        }
    }

    /// <summary>
    /// Clears isRefreshDeferred while it works and restores the old value afterwards, even after an
    /// exception. Icon sizes are applied here only when the caller did not defer. When tabStrip2 is
    /// in the alternate export mode, each of the map, scripts, graph and table tabs docked in it
    /// lays out its toolbar again.
    /// </summary>
    private void RefreshDockedControls()
    {
        bool wasDeferred = isRefreshDeferred;
        try
        {
            isRefreshDeferred = false;
            if (!wasDeferred)
            {
                tabStrip2.ApplyIconSize();
            }
            ApplyLayoutMode(GetEngine());
            if (tabStrip2.genum4_0 == FormMain.ExportMode.Alternate)
            {
                if (draggableTab1.gcontrol11_0 == tabStrip2)
                {
                    // size_1 still holds the earlier size here, because FormMain_Resize updates it
                    // only after this method returns. A drag from 1200 to 1400 wide therefore
                    // passes true.
                    MapPanel.UpdateToolbarLayout(size_1.Width < Width);
                }
                if (draggableTab6.gcontrol11_0 == tabStrip2)
                {
                    scriptsForm.method_19(size_1.Width < Width);
                }
                if (draggableTab3.gcontrol11_0 == tabStrip2)
                {
                    Graph.LayoutCommands();
                }
                if (draggableTab4.gcontrol11_0 == tabStrip2)
                {
                    GIStable.AdjustToolbarStyles(size_1.Width < Width);
                }
            }
        }
        finally
        {
            isRefreshDeferred = wasDeferred;
        }
    }

    /// <summary>
    /// Sets int_16, the list row height, to the font height plus a scaled padding that steps with
    /// the window height: 9 from 980, 8 from 900, 7 from 850, otherwise 6. With a 15 pixel font, a
    /// 920 high window, and ScaleVertical returning 8 unchanged, rows become 23. Each gallery keeps
    /// its width and takes the new height.
    /// </summary>
    private void UpdateItemSizes()
    {
        int padding = Height;
        if (padding >= 980)
        {
            padding = 9;
        }
        else if (padding >= 900)
        {
            padding = 8;
        }
        else if (padding >= 850)
        {
            padding = 7;
        }
        else
        {
            padding = 6;
        }
        int_16 = Font.Height + AppHelpers.ScaleVertical(padding);
        int width = DetailsPanel.galSections.ItemSize.Width;
        DetailsPanel.galSections.ItemSize = new NSize(width, int_16);
        width = RightStatus.galSections.ItemSize.Width;
        RightStatus.galSections.ItemSize = new NSize(width, int_16);
        width = Graph.editControl.lstItems.ItemSize.Width;
        Graph.editControl.lstItems.ItemSize = new NSize(width, int_16);
        width = layerCtrl.gclass283_0.ItemSize.Width;
        layerCtrl.gclass283_0.ItemSize = new NSize(width, int_16);
        width = Graph.method_19().lstItems.ItemSize.Width;
        Graph.method_19().lstItems.ItemSize = new NSize(width, int_16);
        GIStable.RefreshGallery();

        // The project gallery is changed only under IsSwmmEngine and only when its height actually
        // differs, which avoids an unneeded SyncHostLayout.
        if (IsSwmmEngine() && int_16 != ProjectCtrl.GalleryPanel.ItemSize.Height)
        {
            width = ProjectCtrl.GalleryPanel.ItemSize.Width;
            ProjectCtrl.GalleryPanel.ItemSize = new NSize(width, int_16);
            ProjectCtrl.SyncHostLayout();
        }
    }

    /// <summary>
    /// Recomputes the limits first, so the stored ProjectWidth is applied against the current
    /// minimums. A stored width of 0 or less counts as nothing stored, and the splitter is left
    /// where it is.
    /// </summary>
    private void ApplySplitterDistance()
    {
        ComputeSplitterLimits();
        if (layoutManager != null)
        {
            if (layoutManager.ProjectWidth != splitOuter.SplitterDistance)
            {
                if (layoutManager.ProjectWidth > 0)
                {
                    splitOuter.SplitterDistance = layoutManager.ProjectWidth;
                }
            }
        }
        AdjustInnerSplitter();
    }

    private void LayoutPanels()
    {
        ComputeSplitterLimits();
        UpdateSplitterMinSizes();
    }

    /// <summary>
    /// Works out panel1Min, the least width of the left pane, and width, the most it may take. With
    /// a radar shape file, the minimum is 325 scaled or whatever ProjectCtrl.method_50 asks,
    /// whichever is larger. Otherwise the right panel is resized to the attribute control's width,
    /// and the minimum is 52 while SplitterPanelHost is hidden, or 168 while it shows, raised to
    /// the gallery's content bottom if that is larger.
    /// </summary>
    private void ComputeSplitterLimits()
    {
        int panel1Min;
        int size = AppHelpers.ScaleHorizontal(325);
        if (radarDataManager != null && radarDataManager.HasShapeFile())
        {
            panel1Min = size;
            size = ProjectCtrl.method_50();
            if (panel1Min < size)
            {
                panel1Min = size;
            }
        }
        else
        {
            pnlRight.Width = attrCtrl.GetPanelWidth();
            if (!SplitterPanelHost.Visible)
            {
                panel1Min = 52;
                pnlLeft.MinimumSize = new Size(38, 28);
            }
            else
            {
                panel1Min = 168;
            }
            size = ProjectCtrl.GetGalleryContentBottom();
            if (panel1Min < size)
            {
                panel1Min = size;
            }
        }

        // adjust left pane
        int width = size * 2;
        // The maximum is twice the last value in size, but at least a quarter of the form width
        // less 25 and at most a quarter of the primary screen's working area. For example, size
        // 200, a 1600 wide form and a 1920 wide screen give max(400, 375) = 400, under the 480
        // cap.
        size = Width / 4 - 25;
        if (width < size)
        {
            width = size;
        }
        int maxWidth = Screen.PrimaryScreen.WorkingArea.Width / 4;
        if (width > maxWidth)
        {
            width = maxWidth;
        }
        splitOuter.Panel1MinSize = panel1Min;

        // Panel2MinSize keeps the rest of the client width for the right side, and is left
        // unchanged when that would be 88 or less. layoutManager, when present, clamps its stored
        // width to the same bounds.
        int panel2Min = ClientSize.Width - width;
        if (panel2Min > 88)
        {
            splitOuter.Panel2MinSize = panel2Min;
        }
        layoutManager?.ClampWidth(true, panel1Min, width);
    }

    internal void ApplyCurrentStatusMode()
    {
        ApplyStatusMode(GetEngine());
    }

    /// <summary>
    /// Chooses by section: the default value shows every panel, Value1 the run arrangement, Value3
    /// the minimal one, and anything else the progress one. A failure breaks into an attached
    /// debugger and is otherwise logged and swallowed. Unless isRefreshDeferred is set, the blend
    /// style is set and the bar repainted, even after a failure.
    /// </summary>
    private void ApplyStatusMode(ReportSection section)
    {
        try
        {
            if (section == default(ReportSection))
            {
                ShowAllStatusPanels();
            }
            else if (section == ReportSection.Value1)
            {
                ShowRunStatusBar();
            }
            else if (section == ReportSection.Value3)
            {
                ShowMinimalStatusBar();
            }
            else
            {
                ShowProgressStatusBar();
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
        finally
        {
            if (!isRefreshDeferred)
            {
                statusBar.Palette.BlendStyle = BlendStyle.GradientRegularHighlight;
                statusBar.Refresh();
            }
        }
    }

    /// <summary>
    /// Keeps only the projection panel and the CS button beside the progress bar. With a radar
    /// shape file, the client width less 15 and less the projection panel is split in three among
    /// the progress, radar progress and radar wait panels. The split is applied only if each third
    /// reaches staProgress.MinWidth; for example, 900 less 15 less 300 gives 195 each.
    /// </summary>
    private void ShowProgressStatusBar()
    {
        staAutoLength.Visible = false;
        staOffset.Visible = false;
        if (nstatusBarPanel_2 != null)
        {
            nstatusBarPanel_2.Visible = false;
        }
        staRunStatus.Visible = false;
        if (staRealtime != null)
        {
            staRealtime.Visible = false;
        }
        staSWMMVersion.Visible = false;
        if (projectStatusButton != null)
        {
            projectStatusButton.Visible = false;
        }
        if (StatusButton != null)
        {
            StatusButton.Visible = false;
        }
        if (statusButton_8 != null)
        {
            statusButton_8.Visible = false;
        }
        if (statusButton_7 != null)
        {
            statusButton_7.Visible = false;
        }
        if (nstatusBarPanel_1 != null)
        {
            nstatusBarPanel_1.Visible = true;
        }
        if (csStatusButton != null)
        {
            csStatusButton.Visible = true;
        }
        HideOptionalStatusPanels();
        if (radarDataManager.HasShapeFile())
        {
            staRadarProgress.Visible = true;
            staRadarWait.Visible = true;
            int panelWidth = ClientSize.Width - 15 - nstatusBarPanel_1.Width;
            panelWidth /= 3;
            if (panelWidth >= staProgress.MinWidth)
            {
                staProgress.Width = panelWidth;
                staRadarProgress.Width = panelWidth;
                staRadarWait.Width = panelWidth;
            }
        }
        else
        {
            staRadarWait.Visible = false;
            staRadarProgress.Visible = false;
            if (nstatusBarPanel_1 != null)
            {
                // Without radar data the projection panel goes back to its measured width, and the
                // progress bar takes the rest of the status bar, again only when that reaches its
                // MinWidth.
                SetPanelWidth(nstatusBarPanel_1, projectionLabelWidth);
                int panelWidth = statusBar.Width - nstatusBarPanel_1.Width - 15;
                if (panelWidth >= staProgress.MinWidth)
                {
                    staProgress.Width = panelWidth;
                }
            }
        }
    }

    /// <summary>
    /// Like the progress arrangement without radar data, except that the radar panels are always
    /// hidden and the progress width is set without checking it against MinWidth.
    /// </summary>
    private void ShowMinimalStatusBar()
    {
        staAutoLength.Visible = false;
        staOffset.Visible = false;
        nstatusBarPanel_2.Visible = false;
        staSWMMVersion.Visible = false;
        nstatusBarPanel_1.Visible = true;
        staRunStatus.Visible = false;
        if (staRealtime != null)
        {
            staRealtime.Visible = false;
        }

        if (projectStatusButton != null)
        {
            projectStatusButton.Visible = false;
        }
        if (StatusButton != null)
        {
            StatusButton.Visible = false;
        }
        if (statusButton_8 != null)
        {
            statusButton_8.Visible = false;
        }
        if (statusButton_7 != null)
        {
            statusButton_7.Visible = false;
        }

        if (csStatusButton != null)
        {
            csStatusButton.Visible = true;
        }
        HideOptionalStatusPanels();
        staRadarWait.Visible = false;
        staRadarProgress.Visible = false;
        SetPanelWidth(nstatusBarPanel_1, projectionLabelWidth);
        staProgress.Width = statusBar.Width - nstatusBarPanel_1.Width - 15;
    }

    /// <summary>
    /// Hides the three status buttons and their panels, plus the extra button and statusPanel1.
    /// ShowAllStatusPanels shows the panels again, and LayoutStatusButtons then decides each
    /// button's visibility.
    /// </summary>
    private void HideOptionalStatusPanels()
    {
        staRunoff.Visible = false;
        staRouting.Visible = false;
        staGW.Visible = false;
        StatusButtonPrimary.Visible = false;
        StatusButtonSecondary.Visible = false;
        StatusButtonTertiary.Visible = false;
        statusPanel1.Visible = false;
        extraStatusButton1.Visible = false;
    }

    /// <summary>
    /// Shows the fixed panels but gives staOffset a width of 0. Shows the run-related buttons but
    /// not StatusButton. Hides the realtime panel, the optional buttons and the radar panels, whose
    /// MinWidth and Width are also set to 0.
    /// </summary>
    private void ShowRunStatusBar()
    {
        staAutoLength.Visible = true;
        nstatusBarPanel_2.Visible = true;
        staRunStatus.Visible = true;
        staSWMMVersion.Visible = true;
        nstatusBarPanel_1.Visible = true;

        if (csStatusButton != null)
        {
            csStatusButton.Visible = true;
        }

        staOffset.Visible = false;

        if (StatusButton != null)
        {
            StatusButton.Visible = false;
        }
        if (statusButton_8 != null)
        {
            statusButton_8.Visible = true;
        }
        if (projectStatusButton != null)
        {
            projectStatusButton.Visible = true;
        }
        if (statusButton_7 != null)
        {
            statusButton_7.Visible = true;
        }

        SetPanelWidth(staAutoLength, modeLabelWidth);
        SetPanelWidth(staOffset, 0);
        SetPanelWidth(nstatusBarPanel_2, InstanceCount);
        SetPanelWidth(staSWMMVersion, versionLabelWidth);
        SetPanelWidth(nstatusBarPanel_1, projectionLabelWidth);
        ResetRealtimePanel();
        HideOptionalStatusPanels();
        staRadarWait.MinWidth = 0;
        staRadarProgress.MinWidth = 0;
        staRadarWait.Width = 0;
        staRadarProgress.Width = 0;
        staRadarWait.Visible = false;
        staRadarProgress.Visible = false;
    }

    /// <summary>
    /// Hides the realtime clock panel and sets its width to 0, so the layouts that subtract it only
    /// while it is visible leave no gap for it.
    /// </summary>
    private void ResetRealtimePanel()
    {
        if (staRealtime != null)
        {
            staRealtime.Visible = false;
        }
        SetPanelWidth(staRealtime, 0);
    }

    /// <summary>
    /// Formats the current time through the realtime run manager and lays the caption out through
    /// SetRealtimeStatus, which also resizes the progress bar.
    /// </summary>
    private void UpdateRealtimeClock()
    {
        string timeText = GetRealtimeRunManager().method_27(DateTime.Now);
        SetRealtimeStatus(timeText);
    }

    /// <summary>
    /// Shows the label followed by the lower-cased time when that fits and still leaves the
    /// progress bar at least the larger of its MinWidth and 120. Otherwise it shows the time alone,
    /// or the label when there is no time. With 700 available and a caption measuring 200, the
    /// width is 212 and 700 less 212 leaves 488, so the full caption is used.
    /// </summary>
    internal void SetRealtimeStatus(string timeText)
    {
        string label = Localizer2.GetLocalizedString("609");

        string caption;

        // if string not null
        if (timeText != null)
        {
            caption = label + AppConstants.ColonSeparator() + timeText.ToLower();
        }

        else
        {
            caption = label;
        }

        // find the length for the string using font
        int captionWidth = AppHelpers.MeasureTextWidth(caption, statusBar.Font) + 12;

        // find width of progress bar space available
        int available = GetAvailableStatusWidth();

        int minProgress = Math.Max(staProgress.MinWidth, 120);

        if (available - captionWidth > minProgress)
        {
            staRealtime.Text = caption;
            staRealtime.Width = captionWidth;
        }
        else
        {
            if (string.IsNullOrEmpty(timeText))
            {
                staRealtime.Text = label;
            }
            else
            {
                staRealtime.Text = timeText;
            }
            staRealtime.Width = AppHelpers.MeasureTextWidth(staRealtime.Text, statusBar.Font) + 12;
        }
        UpdateProgressPanelWidth();
    }

    /// <summary>
    /// Starts from the form width, not the status bar's. The six fixed panels are always
    /// subtracted, even when hidden. The three button panels and statusPanel1 are subtracted only
    /// while visible. The result can be negative; UpdateProgressPanelWidth clamps it to 0.
    /// </summary>
    private int GetAvailableStatusWidth()
    {
        int width = Width - staAutoLength.Width - staOffset.Width - nstatusBarPanel_2.Width - staSWMMVersion.Width - nstatusBarPanel_1.Width - staRunStatus.Width;
        if (staRunoff.Visible)
        {
            width -= staRunoff.Width;
        }
        if (staRouting.Visible)
        {
            width -= staRouting.Width;
        }
        if (staGW.Visible)
        {
            width -= staGW.Width;
        }
        if (statusPanel1.Visible)
        {
            width -= statusPanel1.Width;
        }
        return width;
    }

    /// <summary>
    /// Shows every fixed panel at its measured width. LayoutStatusButtons then sizes the three
    /// status buttons, statusPanel1 and the progress bar from what is left. The radar panels are
    /// emptied and hidden.
    /// </summary>
    private void ShowAllStatusPanels()
    {
        staAutoLength.Visible = true;
        staOffset.Visible = true;
        nstatusBarPanel_2.Visible = true;
        staRunStatus.Visible = true;
        staSWMMVersion.Visible = true;
        nstatusBarPanel_1.Visible = true;
        if (csStatusButton != null)
        {
            csStatusButton.Visible = true;
        }
        if (projectStatusButton != null)
        {
            projectStatusButton.Visible = true;
        }
        if (StatusButton != null)
        {
            StatusButton.Visible = true;
        }
        if (statusButton_8 != null)
        {
            statusButton_8.Visible = true;
        }
        if (statusButton_7 != null)
        {
            statusButton_7.Visible = true;
        }
        staRunoff.Visible = true;
        staRouting.Visible = true;
        staGW.Visible = true;
        statusPanel1.Visible = true;
        SetPanelWidth(staAutoLength, modeLabelWidth);
        SetPanelWidth(staOffset, unitLabelWidth);
        SetPanelWidth(nstatusBarPanel_2, InstanceCount);
        SetPanelWidth(staSWMMVersion, versionLabelWidth);
        SetPanelWidth(nstatusBarPanel_1, projectionLabelWidth);
        ResetRealtimePanel();
        LayoutStatusButtons();
        staRadarWait.MinWidth = 0;
        staRadarProgress.MinWidth = 0;
        staRadarWait.Width = 0;
        staRadarProgress.Width = 0;
        staRadarWait.Visible = false;
        staRadarProgress.Visible = false;
    }

    /// <summary>
    /// Decides whether the three status buttons can carry their label prefixes, and shares the
    /// remaining space among them. The three prefixes, each followed by localizedLabel6, plus 39
    /// pixels of padding, must fit in the space after the fixed panels less a 200 pixel reserve. If
    /// they do not, IsEditingActive is set and the buttons show bare values.
    /// </summary>
    private void LayoutStatusButtons()
    {
        int reserve = 200;
        int available = Width - staAutoLength.Width - staOffset.Width - nstatusBarPanel_2.Width - staSWMMVersion.Width - nstatusBarPanel_1.Width - staRunStatus.Width;
        if (staRealtime.Visible)
        {
            available -= staRealtime.Width;
        }

        // check the user text and readjust for new available space
        string labelsText = localizedLabel2 + localizedLabel6 + "   " + localizedLabel3 + localizedLabel6 + localizedLabel4 + localizedLabel6;
        int labelsWidth = AppHelpers.MeasureTextWidth(labelsText, statusBar.Font) + 39;

        // With 800 available, prefixes 500 wide fit under 600, so each button may take 266.
        // Prefixes 700 wide do not fit, so 600 is split into 200 each. With only 250 available, 50
        // is under 90, so half of 250 is split, giving 41 each.
        if (labelsWidth < available - reserve)
        {
            IsEditingActive = false;
        }
        else
        {
            IsEditingActive = true;
            if (available - reserve <= 90)
            {
                available /= 2;
            }
            else
            {
                available -= reserve;
            }
        }

        available /= 3;
        if (available < 0)
        {
            available = 0;
        }
        labelsText = StatusButtonPrimary.Text;
        if (string.IsNullOrEmpty(labelsText))
        {
            labelsText = localizedLabel2 + localizedLabel6;
        }

        // Uses the button's own text, or the prefix with localizedLabel6 when the text is empty,
        // plus 12 pixels, capped at the third. MinWidth is lowered first when it exceeds that
        // width.
        int buttonWidth = AppHelpers.MeasureTextWidth(labelsText, StatusButtonPrimary.Font) + 12;

        if (buttonWidth > available)
        {
            buttonWidth = available;
        }
        if (staRunoff.MinWidth > buttonWidth)
        {
            staRunoff.MinWidth = buttonWidth;
        }
        staRunoff.Width = buttonWidth;

        labelsText = localizedLabel6;
        if (StatusButtonPrimary.Tag is string t)
        {
            labelsText = t;
        }
        // A button narrower than 7 pixels, or whose Tag is not a string or still equals
        // localizedLabel6, is hidden. Its panel then collapses to width 0 and follows the button's
        // visibility.
        if (buttonWidth < 7)
        {
            StatusButtonPrimary.Visible = false;
        }
        else
        {
            StatusButtonPrimary.Visible = labelsText != localizedLabel6;
        }
        if (!StatusButtonPrimary.Visible)
        {
            staRunoff.MinWidth = 0;
            staRunoff.Width = 0;
        }
        staRunoff.Visible = StatusButtonPrimary.Visible;

        labelsText = StatusButtonSecondary.Text;
        if (string.IsNullOrEmpty(labelsText))
        {
            labelsText = localizedLabel3 + localizedLabel6;
        }

        buttonWidth = AppHelpers.MeasureTextWidth(labelsText, statusBar.Font) + 12;

        if (buttonWidth > available)
        {
            buttonWidth = available;
        }
        if (staRouting.MinWidth > buttonWidth)
        {
            staRouting.MinWidth = buttonWidth;
        }
        staRouting.Width = buttonWidth;

        labelsText = localizedLabel6;
        if (StatusButtonSecondary.Tag is string t2)
        {
            labelsText = t2;
        }
        if (buttonWidth < 7)
        {
            StatusButtonSecondary.Visible = false;
        }
        else
        {
            StatusButtonSecondary.Visible = labelsText != localizedLabel6;
        }
        if (!StatusButtonSecondary.Visible)
        {
            staRouting.MinWidth = 0;
            staRouting.Width = 0;
        }
        staRouting.Visible = StatusButtonSecondary.Visible;

        labelsText = StatusButtonTertiary.Text;
        if (string.IsNullOrEmpty(labelsText))
        {
            labelsText = localizedLabel4 + localizedLabel6;
        }

        buttonWidth = AppHelpers.MeasureTextWidth(labelsText, statusBar.Font) + 12;

        if (buttonWidth > available)
        {
            buttonWidth = available;
        }
        if (staGW.MinWidth > buttonWidth)
        {
            staGW.MinWidth = buttonWidth;
        }
        staGW.Width = buttonWidth;

        labelsText = localizedLabel6;
        if (StatusButtonTertiary.Tag is string t3)
        {
            labelsText = t3;
        }
        if (buttonWidth < 7)
        {
            StatusButtonTertiary.Visible = false;
        }
        else
        {
            StatusButtonTertiary.Visible = labelsText != localizedLabel6;
        }
        if (!StatusButtonTertiary.Visible)
        {
            staGW.MinWidth = 0;
            staGW.Width = 0;
        }
        staGW.Visible = StatusButtonTertiary.Visible;
        if (string.IsNullOrEmpty(extraStatusButton1.Text))
        {
            labelsText = localizedLabel5;
        }
        else
        {
            labelsText = extraStatusButton1.Text;
        }
        // statusPanel1 is sized to the extra button's text, or to localizedLabel5 when that text
        // is empty. It gets no cap from the third, and it follows the button's visibility.
        buttonWidth = AppHelpers.MeasureTextWidth(labelsText, extraStatusButton1.Font) + 12;
        if (statusPanel1.MinWidth > buttonWidth)
        {
            statusPanel1.MinWidth = buttonWidth;
        }
        statusPanel1.Width = buttonWidth;

        statusPanel1.Visible = extraStatusButton1.Visible;

        // Tag holds the bare value. A button that has text gets that value alone when space is
        // short, or its label prefix, a space and the value otherwise, so a Tag of 0.5 shows
        // localizedLabel2 followed by a space and 0.5.
        if (IsEditingActive)
        {
            if (!string.IsNullOrEmpty(StatusButtonPrimary.Text))
            {
                if (StatusButtonPrimary.Tag is string t4)
                {
                    StatusButtonPrimary.Text = t4;
                }
            }
            if (!string.IsNullOrEmpty(StatusButtonSecondary.Text))
            {
                if (StatusButtonSecondary.Tag is string t5)
                {
                    StatusButtonSecondary.Text = t5;
                }
            }
            if (!string.IsNullOrEmpty(StatusButtonTertiary.Text))
            {
                if (StatusButtonTertiary.Tag is string t6)
                {
                    StatusButtonTertiary.Text = t6;
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(StatusButtonPrimary.Text))
            {
                if (StatusButtonPrimary.Tag is string t7)
                {
                    StatusButtonPrimary.Text = localizedLabel2 + " " + t7;
                }
            }
            if (!string.IsNullOrEmpty(StatusButtonSecondary.Text))
            {
                if (StatusButtonSecondary.Tag is string t8)
                {
                    StatusButtonSecondary.Text = localizedLabel3 + " " + t8;
                }
            }
            if (!string.IsNullOrEmpty(StatusButtonTertiary.Text))
            {
                if (StatusButtonTertiary.Tag is string t9)
                {
                    StatusButtonTertiary.Text = localizedLabel4 + " " + t9;
                }
            }
        }
        // When the realtime panel shows, UpdateRealtimeClock resizes the progress bar through
        // SetRealtimeStatus, so the direct call below is needed only otherwise.
        if (staRealtime.Visible)
        {
            UpdateRealtimeClock();
            return;
        }
        UpdateProgressPanelWidth();
    }

    /// <summary>
    /// Gives the progress bar what GetAvailableStatusWidth leaves after any visible realtime panel,
    /// never less than 0. MinWidth is lowered first when the width falls below it. A bar of 6
    /// pixels or less is hidden.
    /// </summary>
    private void UpdateProgressPanelWidth()
    {
        int width = GetAvailableStatusWidth();
        if (staRealtime.Visible)
        {
            width -= staRealtime.Width;
        }
        if (width < 0)
        {
            width = 0;
        }
        if (width < staProgress.MinWidth)
        {
            staProgress.MinWidth = width;
        }
        staProgress.Width = width;
        staProgress.Visible = (width > 6);
    }

    /// <summary>
    /// Shared by the three status buttons. A click on one whose panel is visible opens the status
    /// tab at the continuity section. Without a project nothing happens, and errors go to the error
    /// dialog.
    /// </summary>
    private void statusButton_2_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (gclass1_0 == null)
            {
                return;
            }
            bool flag = false;
            if (staRunoff.Visible && sender == StatusButtonPrimary)
            {
                flag = true;
            }
            else if (staRouting.Visible && sender == StatusButtonSecondary)
            {
                flag = true;
            }
            else if (staGW.Visible && sender == StatusButtonTertiary)
            {
                flag = true;
            }
            if (flag)
            {
                draggableTab8.Activate();
                RightStatus.SelectContinuity();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Acts only while statusPanel1 shows. It opens the status tab and searches for entry 31 or
    /// entry 25 of reportSectionTitles, according to whether the extra button's text equals
    /// AppDataFolder or localizedLabel5. Any other text only activates the tab.
    /// </summary>
    private void statusButton_3_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (gclass1_0 == null)
            {
                return;
            }
            if (statusPanel1.Visible)
            {
                draggableTab8.Activate();
                if (extraStatusButton1.Text == AppDataFolder)
                {
                    RightStatus.SetSearchTerm(StatusDetail.reportSectionTitles[31]);
                }
                else if (extraStatusButton1.Text == localizedLabel5)
                {
                    RightStatus.SetSearchTerm(StatusDetail.reportSectionTitles[25]);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Hit-tests the click position against the panel bounds. A click on the run status panel opens
    /// the summary, a click on the realtime panel calls ResetIfBusy, and clicks anywhere else do
    /// nothing.
    /// </summary>
    private void statusBar_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (gclass1_0 == null)
            {
                return;
            }
            if (staRunStatus.Visible && staRunStatus.Bounds.Contains(e.Location))
            {
                draggableTab8.Activate();
                RightStatus.SelectSummary();
            }
            else
            {
                if (staRealtime.Visible)
                {
                    if (staRealtime.Bounds.Contains(e.Location))
                    {
                        ResetIfBusy();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
