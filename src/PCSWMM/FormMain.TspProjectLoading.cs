/*
 * Opens project files into the main form. A path is checked for existence, a running instance and
 * network location, then routed by extension: .tsp files reload a saved workspace, .rap files
 * activate a radar project, and .inp files are copied to a working file, opened, imported and
 * brought into map, graph, panel and result state. During and after loading, map layers are linked
 * to their support files, differing layer coordinate systems are merged, and a dialog lists layers
 * whose system cannot be converted or whose extent lies outside the viewer's. Paint handlers
 * attached while layers load draw outlet links, arrows and overlays over shapes and layers. The
 * finally block of OpenProjectFile2 restores busy flags and runs the post-open steps on every
 * path, early returns included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Utility;
using PCSWMM.Properties;
using ScintillaNET;

    public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
    {
        #region Methods

        #region 2 Project Loading

        /// <summary>
        /// Loads a .tsp workspace by first making a working copy beside it with the .~tsp
        /// extension. If that copy already exists, the user is asked whether to overwrite it, and
        /// only an answer of 1 continues. The layout, engine, point store, panels, session and
        /// graphs are then restored in that order, with IsBusy raised around the middle section.
        /// </summary>
        private void LoadTspProject(string fileName)
        {
            string workingCopyPath = Path.ChangeExtension(fileName, ".~tsp");
            // Starts at -1, so the load goes on only if the dialog call sets the answer to 1.
            int answer = -1;
            if (File.Exists(workingCopyPath))
            {
                // Both conditions must agree to continue: a false return aborts, and a true return
                // with any answer other than 1 also aborts.
                if (!ProjectFile.ConfirmOverwriteProject(ref answer, fileName, workingCopyPath))
                {
                    return;
                }
                if (answer != 1)
                {
                    return;
                }
            }
            if (this.mainProcess != null)
            {
                // Stores the project path in the registry under Processes, keyed by the main
                // window handle written as text.
                AppHelpers.WriteRegistryString(null, Processes, this.mainProcess.MainWindowHandle.ToString(), fileName);
            }
            try
            {
                // Overwrites any previous working copy. A failed copy is swallowed and loading
                // continues without reporting it.
                File.Copy(fileName, workingCopyPath, true);
            }
            catch
            {
            }
            this.IsBusy = true;
            this.UpdateTitle(fileName);
            // If the layout's file path differs from the title built for this section and the
            // layout is a known one, the project file for that title is opened through
            // OpenProjectFile. Otherwise the section's layout is applied in place and its path set
            // to the title, so a second load with the same title takes the else branch.
            if (this.workspaceLayout != null)
            {
                string title = this.BuildWindowTitle(ReportSection.Value3);
                if (title != this.workspaceLayout.FilePath && this.workspaceLayout.IsKnownLayout())
                {
                    this.OpenProjectFile(title, ReportSection.Value3, false);
                }
                else
                {
                    this.workspaceLayout.ApplyLayout(ReportSection.Value3);
                    this.workspaceLayout.FilePath = title;
                }
            }
            // The second argument is true here, while OpenProjectFile2 passes false. The field is
            // assigned before LoadProject, so later calls in this method that read projectFile see
            // the new object.
            this.projectFile = new ProjectFile(fileName, true);
            this.projectFile.LoadProject();
            this.SetEngine(ReportSection.Value3);
            // The notes file is handed to PoiLayerManager before its existence is checked. The
            // point store is only initialized and the points placed when the file exists.
            PoiLayerManager.LoadPoiFile(this.GetNotes());
            if (File.Exists(this.GetNotes()))
            {
                this.InitializePoiStore();
                this.poiManager.SearchFlickrPhotos();
                this.poiManager.PlaceAllPois();
            }
            this.Documentation.RefreshAfterOpen();
            this.ApplySplitterDistance();
            this.ApplyPanelLayout(ReportSection.Value3);
            this.ApplyStatusMode(ReportSection.Value3);
            this.BackstageView.AddRecentFile(fileName, null);
            // IsBusy is cleared before the session file, layer processing and graph steps, so
            // those run while the form reports it is not busy.
            this.IsBusy = false;
            FormTemplate.LoadSessionFile(this, fileName);
            // Layers are linked to file types through AttachLayerData, which can call
            // Graph.AddFileType, before ReloadGraphs runs. Graphs are redrawn only when their dock
            // window is visible after Activate.
            this.ProcessLayers();
            this.graphDockWindow.Activate();
            Graph.ReloadGraphs();
            if (this.graphDockWindow.Visible)
            {
                Graph.RefreshGraphs(true);
            }
            this.RefreshCurrentView();
        }

        /// <summary>
        /// Walks every item in the map viewer and passes it to AttachLayerData, except radar layers
        /// whose data comes from a database. Those are the rainfall layer when a database kind is
        /// set, and a grid product layer with a secondary database unless the grid is a time
        /// series. Graph auto-refresh is switched off for the loop, and the finally block turns it
        /// back on only if it was on before, so an exception cannot leave it disabled.
        /// </summary>
        private void ProcessLayers()
        {
            TatukGIS.NDK.TGIS_Layer layer;
            bool autoRefresh = false;
            try
            {
                // The assignment inside the condition records the prior state for the finally
                // block.
                if ((autoRefresh = Graph.IsAutoRefreshEnabled()))
                {
                    Graph.SetAutoRefresh(false);
                }
                for (int i = 0; i < this.mapViewer.Items.Count; i++)
                {
                    layer = (TatukGIS.NDK.TGIS_Layer)this.mapViewer.Items[i];
                    // Both exclusions also require the radar manager to have a shape file; without
                    // one, every layer is attached.
                    if (radarManager.HasShapeFile() && ((radarManager.RainfallLayerName == layer.Name && radarManager.DatabaseKind != RadarDataManager.DatabaseType.None) || (radarManager.RadarType == RadarDataManager.TRadarType.Grid && radarManager.ProductFileName == layer.Name && radarManager.SecondaryDatabaseType != RadarDataManager.DatabaseType.None && radarManager.GridTypeSetting != RadarDataManager.TGridType.Timeseries)))
                    {
                        continue;
                    }
                    this.AttachLayerData(layer);
                }
            }
            catch (Exception exception)
            {
                // An exception ends the loop and is only written to the console, so the remaining
                // layers stay unattached.
                Console.Write(exception.ToString());
            }
            finally
            {
                if (autoRefresh)
                {
                    Graph.SetAutoRefresh(true);
                }
            }
        }

        /// <summary>
        /// Links a vector layer to a support file registered as a FileType, setting the file type's
        /// MapLayer to the layer. Null, pixel, non-vector and path-less layers are skipped, as is
        /// any layer for which TryFindIdField finds no ID field. Under the SWMM engine with the 2D
        /// module on, the "2D cells" layer uses the .tsb file beside its path and is skipped
        /// without it. Other layers search through TryFindSupportFile. An existing FileType is
        /// relinked; a newly opened one is also added under Graph.filesNode.
        /// </summary>
        internal void AttachLayerData(TatukGIS.NDK.TGIS_Layer layer)
        {
            string text = null;
            FileType fileType = null;
            bool hasSupportFile = false;
            if (layer != null && !(layer is TGIS_LayerPixel))
            {
                TatukGIS.NDK.TGIS_LayerVector layerVector = layer as TatukGIS.NDK.TGIS_LayerVector;
                if (layerVector != null)
                {
                    if (string.IsNullOrEmpty(layerVector.Path))
                        return;
                    if (IsSwmmEngine() && GetTwoDModule().IsEnabled && layerVector.Name == "2D cells")
                    {
                        // For a layer path such as C:\m\cells.shp this gives C:\m\cells.tsb.
                        text = Path.ChangeExtension(layerVector.Path, ".tsb");
                        if (File.Exists(text))
                        {
                            hasSupportFile = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                    string idField;
                    // The ID field check runs after the .tsb check, so even a 2D cells layer with
                    // its .tsb file is dropped when no ID field is found.
                    if (!RadarDataManager.TryFindIdField(layerVector, out idField))
                    {
                        return;
                    }
                    // The 2D cells case has already set both text and the flag, so the general
                    // search runs only for other layers.
                    if (!hasSupportFile)
                    {
                        hasSupportFile = VectorLayerExtensions.TryFindSupportFile(layerVector, out text);
                    }
                    if (hasSupportFile)
                    {
                        // A file type the context already knows is only relinked and not added to
                        // the graph again.
                        fileType = this.GetContext().FindFileType(text);
                        if (fileType == null)
                        {
                            // If opening fails, nothing is linked or added, and the layer keeps no
                            // file type.
                            if (this.GetContext().TryOpenFileType(text, false, false, out fileType))
                            {
                                fileType.MapLayer = layerVector;
                                Graph.AddFileType(Graph.filesNode, fileType, true);
                            }
                        }
                        else
                        {
                            fileType.MapLayer = layerVector;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Main entry for opening a project path. It first clears the selection, sets busy state
        /// and resets ProjectFilePath and the map units. It then stops at a missing file, a true
        /// result from ActivateExistingInstance, or a declined network warning. .tsp and .rap files
        /// are handed to LoadTspProject or ActivateProject, and only when a network is loaded. .inp
        /// files go through copy, open, layer loading and state setup, and any other extension
        /// shows an error and resets.
        /// </summary>
        private void OpenProjectFile2(string fileName)
        {
            string text;
            // Captured before Graph.IsBusy is cleared, so the finally block can restore the
            // caller's value.
            bool graphWasBusy = Graph.IsBusy;
            try
            {
                SelectionStore.Clear();
                Graph.IsBusy = false;
                this.IsBusy = true;
                AppHelpers.ShowWaitCursor();
                // Cleared before any check, so even a rejected path leaves ProjectFilePath empty
                // and the map units undefined.
                this.ProjectFilePath = "";
                this.mapUnits = FieldCatalog.MapUnitKind.Undefined;
                if (!File.Exists(fileName))
                {
                    text = string.Format(Localizer2.GetLocalizedString("535"), fileName);
                    FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                    return;
                }
                if (Startup2.ActivateExistingInstance(fileName))
                {
                    return;
                }
                if (!this.CheckNetworkWarning(fileName))
                {
                    return;
                }
                // The status text shows the folder that holds the file.
                this.StatusText2 = Path.GetDirectoryName(fileName);
                text = Path.GetExtension(fileName);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".tsp"))
                {
                    // When IsNetworkLoaded is false, a .tsp path returns here without loading
                    // anything.
                    if (IsNetworkLoaded)
                    {
                        this.LoadTspProject(fileName);
                    }
                    return;
                }
                // These panels are shown before the .rap branch, so a radar project opens with the
                // layer control, right panel and tables visible, while the .tsp path above skips
                // this step.
                this.layerCtrl.Visible = true;
                this.pnlRight.Visible = true;
                this.splitOuter.Panel1Collapsed = false;
                this.splitInner.Panel2Collapsed = false;
                this.tablesPanel.Visible = true;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".rap"))
                {
                    if (IsNetworkLoaded)
                    {
                        this.ActivateProject(fileName);
                    }
                    return;
                }
                // A project that isn't a radar project shows the project gallery, not the radar panel.
                ProjectCtrl.SetGalleryMode(false);
                // A blocked auto-save stops the open before anything is cleared. Otherwise the
                // timer stays disabled here until InitializeProjectState calls
                // SetAutoSaveInterval.
                if (this.IsAutoSaveBlocked())
                {
                    return;
                }
                if (this.AutoSaveTimer != null)
                {
                    this.AutoSaveTimer.Enabled = false;
                }
                this.DetailsPanel.Clear();
                this.RightStatus.Clear();
                // Same layout choice as in LoadTspProject, but for ReportSection.Value0.
                if (this.workspaceLayout != null)
                {
                    string title = this.BuildWindowTitle(ReportSection.Value0);
                    if (title != this.workspaceLayout.FilePath && this.workspaceLayout.IsKnownLayout())
                    {
                        this.OpenProjectFile(title, ReportSection.Value0, false);
                    }
                    else
                    {
                        this.workspaceLayout.ApplyLayout(ReportSection.Value0);
                        this.workspaceLayout.FilePath = title;
                    }
                }
                this.ApplySplitterDistance();
                ProjectCtrl.EnableControls(false);
                // This local ProjectFile, created with false, is used for the open confirmation
                // and the working copy; this method does not assign it to the projectFile field.
                ProjectFile project = new ProjectFile(fileName, false);
                if (!project.ConfirmProjectOpen())
                {
                    this.ResetAfterFailedOpen();
                    return;
                }
                // A false result here returns without ResetAfterFailedOpen, unlike the checks
                // around it.
                if (!this.CopyProjectFile(project))
                {
                    return;
                }
                this.SetEngine(ReportSection.Value0);
                this.ApplyPanelLayout(ReportSection.Value0);
                if (!this.projectDockWindow.Visible)
                {
                    this.projectDockWindow.Activate();
                }
                this.pnlLeft.Visible = true;
                this.splitOuter.Panel1Collapsed = false;
                this.SplitterPanelHost.Refresh();
                this.pnlLeft.Refresh();
                this.pnlMain.Refresh();
                text = fileName;
                // Recomputed from fileName in lower case; the earlier value in text was the
                // extension as written.
                text = Path.GetExtension(text).ToLower();
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".inp"))
                {
                    // Opening or importing the .inp must succeed before any engine-specific setup;
                    // a failure resets the form.
                    if (!this.OpenOrImportProject(fileName, false))
                    {
                        this.ResetAfterFailedOpen();
                        return;
                    }
                    if (this.IsSwmmEngine())
                    {
                        // Field favorites are initialized only for the SWMM engine.
                        LayerFieldConfig.InitFavorites();
                    }
                    this.ApplyLayoutMode(ReportSection.Value0);
                    // EPANET projects hide the engine dock window and the SWMM tool panel.
                    if (this.IsEpanetEngine())
                    {
                        this.engineDockWindow.HideWindow();
                        this.swmmToolPanel.Visible = false;
                    }
                    this.ApplyStatusMode(this.GetEngine());
                    this.pnlLeft.Refresh();
                    // Layer loading can also be refused by the user in LoadProjectLayers, and that
                    // case resets here as well.
                    if (!this.LoadProjectLayers())
                    {
                        this.ResetAfterFailedOpen();
                        return;
                    }
                    this.InitializeProjectState();
                    this.NotesPanel.LoadProjectNotes();
                    // Applies only when results exist, the 2D module is enabled and the engine is
                    // SWMM. CheckSwmmVersionUpdate is called with forceUpdate true, and its return
                    // value is not used.
                    if (HasResults && this.GetTwoDModule().IsEnabled && (this.IsSwmmEngine()))
                    {
                        this.CheckSwmmVersionUpdate(true);
                        // When cross-section geometry is not valid, a dialog offers buttons 1 and
                        // 0. Choosing 0 opens a help page in the background.
                        if (!SwmmVersionSwitcher.IsXSectionGeometryValid())
                        {
                            TaskDialog taskDialog = new TaskDialog(this);
                            taskDialog.AddButtonWithDetail(1, Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), Localizer2.GetLocalizedString("557"));
                            taskDialog.AddButtonWithDetail(0, Resources.help48, Localizer2.GetLocalizedString("8745"), Localizer2.GetLocalizedString("8746"));
                            taskDialog.SetContent(projectFile.ProjectName, Localizer2.GetLocalizedString("8747"), string.Empty, (TaskDialogButtons)0, 1);
                            if (taskDialog.Execute() == 0)
                            {
                                AppHelpers.OpenFileInBackground("https://www.vendor.example/redirect.aspx?item=pcswmm2Dupdate" + Help.GetHashParameter());
                            }
                        }
                        // The 2D tables are updated whether or not the dialog was shown.
                        GIStable.UpdateTwoDTables();
                    }
                    PcswmmResultUpdater.ResetIndex();
                    return;
                }
                // Any other extension ends here, and the message names the lower-case extension.
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("525"), text), MessageBoxIcon.Hand);
                this.ResetAfterFailedOpen();
            }
            catch (Exception ex)
            {
                // Exceptions are shown in a dialog; the finally block still runs.
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                // Runs after every path, including a missing file and each early return. Busy
                // flags and the cursor are restored, coordinate systems are unified, and the
                // viewer is unlocked if locked or else refreshed. The tables gallery is refreshed
                // with its current filter, and then the coordinate prompt and exercise page
                // follow.
                Graph.IsBusy = graphWasBusy;
                this.IsBusy = false;
                AppHelpers.ResetCursor();
                this.UnifyCoordinateSystems();
                if (this.mapViewer.IsLocked)
                {
                    this.mapViewer.Unlock();
                }
                else
                {
                    this.RefreshViewer();
                }
                this.tablesPanel.RefreshGallery(this.tablesPanel.IsFiltered());
                this.PromptCoordinateFix();
                this.OpenExercisePage();
            }
        }

        /// <summary>
        /// For SWMM or EPANET engines, builds an exercise address and passes it to
        /// LaunchSwmmWorkbook. A null or empty address does nothing, and any exception is
        /// discarded, so this call from a finally block cannot raise.
        /// </summary>
        private void OpenExercisePage()
        {
            try
            {
                if (this.IsSwmmEngine() || this.IsEpanetEngine())
                {
                    string url = this.BuildExerciseUrl();
                    if (string.IsNullOrEmpty(url))
                    {
                        return;
                    }
                    this.LaunchSwmmWorkbook(url);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when there is no project or no active project name. When both license
        /// fields in Help are set, it returns an online workbook address built from the active
        /// project name and those fields. Otherwise it returns a local .htm page only if that file
        /// exists.
        /// </summary>
        private string BuildExerciseUrl()
        {
            if (this.projectFile != null && !string.IsNullOrEmpty(this.projectFile.ActiveProjectName))
            {
                if (!string.IsNullOrEmpty(Help.licenseContact) && !string.IsNullOrEmpty(Help.licenseOwner))
                {
                    return string.Format("https://secure.vendor.example/Workbook/Exercise.aspx?pcswmmcode=2&ChapterID={0}&ChapterNum=1&WorkbookID={1}&License={1}&Email={2}", this.projectFile.ActiveProjectName, Help.licenseContact, Help.licenseOwner);
                }
                // BaseDirectory is joined to ProjectName by plain concatenation, so it must end
                // with a separator. Base C:\p\, project Pond and active name Ch1 give
                // C:\p\Pond_files\exercise\Ch1.htm.
                string path = Path.Combine(this.projectFile.BaseDirectory + this.projectFile.ProjectName + "_files\\exercise", this.projectFile.ActiveProjectName + ".htm");
                if (File.Exists(path))
                {
                    return path;
                }
                return null;
            }
            return null;
        }


        /// <summary>
        /// Shows a task dialog only when BuildCoordinateMismatchMessage returns text. Button 7
        /// gives the map an unknown coordinate system, button 8 opens the coordinate system dialog,
        /// and any other result changes nothing. Exceptions are discarded.
        /// </summary>
        private void PromptCoordinateFix()
        {
            try
            {
                string message = this.BuildCoordinateMismatchMessage();
                if (message != null)
                {
                    TaskDialog taskDialog = new TaskDialog(this);
                    taskDialog.SetContent(Localizer2.GetLocalizedString("2058"), Localizer2.GetLocalizedString("782"), message, (TaskDialogButtons)2, 7);
                    string clearDetail = Localizer2.GetLocalizedString("9843");
                    string clearCaption = Localizer2.GetLocalizedString("500");
                    taskDialog.AddButtonWithDetail(7, null, clearCaption, clearDetail);
                    string chooseCaption = Localizer2.GetLocalizedString("8987");
                    string chooseDetail = Localizer2.GetLocalizedString("8988");
                    taskDialog.AddButtonWithDetail(8, null, chooseCaption, chooseDetail);
                    int choice = taskDialog.Execute();
                    if (choice == 7)
                    {
                        this.SetCoordinateSystem(new TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem());
                        return;
                    }
                    if (choice != 8)
                    {
                        return;
                    }
                    this.MapPanel.ShowCoordinateSystemDialog();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds two HTML lists of layers whose projected or geographic system differs from the
        /// viewer's. The first holds layers that cannot be converted. The second holds convertible
        /// vector layers with GetLastUid below 1 whose extent, converted to the viewer system,
        /// shares no area with the viewer's validity extent. Checks run only when the viewer
        /// reports IsEmpty, has items and has a projected or geographic system itself.
        /// </summary>
        private string BuildCoordinateMismatchMessage()
        {
            StringBuilder stringBuilder = new StringBuilder();
            StringBuilder stringBuilder2 = new StringBuilder();
            TatukGIS.NDK.TGIS_CSCoordinateSystem viewerCS = this.mapViewer.CS;
            TatukGIS.NDK.TGIS_Extent validityExtent = viewerCS.ValidityExtent;
            if (this.mapViewer.IsEmpty && this.mapViewer.Items.Count > 0 && viewerCS != null && CoordinateHelper.IsProjectedOrGeographic(viewerCS))
            {
                // Each entry starts with a break, so a layer Roads in system X adds "<br/>Roads:
                // X" followed by the newline from AppendLine.
                string lineFormat = "<br/>{0}: {1}";
                for (int i = 0; i < this.mapViewer.Items.Count; i++)
                {
                    TatukGIS.NDK.TGIS_Layer layer = (TatukGIS.NDK.TGIS_Layer)this.mapViewer.Items[i];
                    // Layers without a system, with a non-projected and non-geographic one, or
                    // with the viewer's own system are never listed.
                    if (layer.CS != null && CoordinateHelper.IsProjectedOrGeographic(layer.CS) && !layer.CS.IsSame(viewerCS))
                    {
                        if (!layer.CS.CanConvert(viewerCS))
                        {
                            stringBuilder.AppendLine(string.Format(lineFormat, layer.Name, layer.CS.Description));
                        }
                        else
                        {
                            TatukGIS.NDK.TGIS_LayerVector layerVector = layer as TatukGIS.NDK.TGIS_LayerVector;
                            // Convertible layers that have shapes or whose extent overlaps the
                            // validity extent are not listed.
                            if (layerVector != null && layerVector.GetLastUid() < 1L && !TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(layerVector.CS.ExtentToCS(viewerCS, layerVector.Extent), validityExtent))
                            {
                                stringBuilder2.AppendLine(string.Format(lineFormat, layer.Name, layer.CS.Description));
                            }
                        }
                    }
                }
            }
            // Stays null when both lists are empty, which tells PromptCoordinateFix to show
            // nothing.
            string text2 = null;
            if (stringBuilder.Length > 0)
            {
                // The first section's heading names the viewer's system, followed by a colon
                // separator and a break before the entries.
                text2 = string.Concat(new string[]
                {
                    string.Format(Localizer2.GetLocalizedString("9844"), this.mapViewer.CS.Description),
                    AppConstants.ColonSeparator(),
                    "<br/>",
                    stringBuilder.ToString()
                });
            }
            if (stringBuilder2.Length > 0)
            {
                // When both sections exist, a blank line separates them; the second section alone
                // starts without one.
                if (text2 != null)
                {
                    text2 += "<br/><br/>";
                }
                text2 = string.Concat(new string[]
                {
                    text2,
                    Localizer2.GetLocalizedString("9845"),
                    AppConstants.ColonSeparator(),
                    "<br/>",
                    stringBuilder2.ToString()
                });
            }
            return text2;
        }

        /// <summary>
        /// Clears busy state, closes the project with the given flags, refreshes the view and sets
        /// the engine to ReportSection.Value5. OpenProjectFile2 uses it after most failed open
        /// steps.
        /// </summary>
        private void ResetAfterFailedOpen()
        {
            this.IsBusy = false;
            this.CloseProjectInternal(false, false, false, true, true, null);
            this.RefreshCurrentView();
            this.SetEngine(ReportSection.Value5);
        }

        /// <summary>
        /// Returns true at once when hints are off or the file is on a fixed drive. Otherwise it
        /// asks with Yes, No and Cancel: Yes opens a help page and returns false, No returns true,
        /// and any other result returns false. The choice is read from the static
        /// FormMessage.LastResult after ShowDialog.
        /// </summary>
        internal bool CheckNetworkWarning(string fileName)
        {
            if (this.showHints && !AppHelpers.IsOnFixedDrive(fileName))
            {
                FormMessage formMessage = new FormMessage(Localizer2.GetLocalizedString("536"), Localizer2.GetLocalizedString("542"), MessageButtons.YesNoCancel, MessageBoxIcon.Question);
                formMessage.SetYesText(Localizer2.GetLocalizedString("8745") + "...");
                formMessage.SetNoText(Localizer2.GetLocalizedString("604"));
                formMessage.CheckBox().Text = Localizer2.GetLocalizedString("5551");
                formMessage.ShowDialog();
                // A ticked box turns hints off whichever button was pressed, and stores that flag
                // and the current time, as an OLE Automation date, in the registry.
                if (formMessage.CheckBox().CheckState == CheckState.Checked)
                {
                    this.showHints = false;
                    AppHelpers.WriteRegistryObject(null, "General", CheckNetwork, false);
                    DateTime now = DateTime.Now;
                    AppHelpers.WriteRegistryDouble(null, "General", LastNetworkCheck, now.ToOADate());
                }
                if (FormMessage.LastResult == DlgResult.Yes)
                {
                    AppHelpers.OpenFileInBackground("https://www.vendor.example/redirect.aspx?item=networkProject" + Help.GetHashParameter());
                    return false;
                }
                if (FormMessage.LastResult != DlgResult.No)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Acts only when the project's SWMM version number is below 51006.0; otherwise it returns
        /// true without a dialog. Button 0 moves the project to the SWMM5_2_4 version, and
        /// forceUpdate picks the button set and its wording. Button 1 keeps the current version.
        /// Choosing 0 sets the version, refreshes the version button and requests a project
        /// refresh; 1 returns true unchanged; any other result returns false.
        /// </summary>
        internal bool CheckSwmmVersionUpdate(bool forceUpdate)
        {
            if (SwmmVersions.GetVersionNumber(this.projectFile.swmmVersion) < 51006.0)
            {
                string versionName = SwmmVersions.GetVersionName(SwmmVersions.SwmmVersion.SWMM5_2_4);
                TaskDialogButtons buttons;
                string text = string.Format(Localizer2.GetLocalizedString("8736"), versionName);
                string text2 = Localizer2.GetLocalizedString("8762");
                string description;
                if (forceUpdate)
                {
                    buttons = (TaskDialogButtons)0;
                    description = string.Format(Localizer2.GetLocalizedString("8763"), versionName);
                }
                else
                {
                    buttons = (TaskDialogButtons)2;
                    description = string.Format(Localizer2.GetLocalizedString("8764"), versionName);
                }
                TaskDialog taskDialog = new TaskDialog(this);
                taskDialog.AddButtonWithDetail(0, null, text2, description);
                text2 = Localizer2.GetLocalizedString("8765");
                description = string.Format(Localizer2.GetLocalizedString("8766"), SwmmVersions.GetVersionName(this.projectFile.swmmVersion));
                taskDialog.AddButtonWithDetail(1, null, text2, description);
                // The project name is the dialog title, and the button set chosen above is passed
                // with 0 as the last argument.
                taskDialog.SetContent(this.projectFile.ProjectName, text, null, buttons, 0);
                text = Localizer2.GetLocalizedString("8740");
                taskDialog.SetFooterLink("https://www.vendor.example/redirect.aspx?item=pcswmm2Dupdate" + Help.GetHashParameter(), text);
                int choice = taskDialog.Execute();
                if (choice == 0)
                {
                    this.projectFile.swmmVersion = SwmmVersions.SwmmVersion.SWMM5_2_4;
                    this.RefreshVersionButton();
                    this.projectFile.RequestRefresh();
                }
                else if (choice != 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Brings the form in line with the newly opened projectFile after its layers load. The
        /// .ini settings apply only under SWMM when IniFilePath2 exists. A new PoiLayerManager is
        /// created before the notes file loads and point coordinates are read. Graphs reload before
        /// ProcessLayers links layers to file types, and 2D results load after that. Panels,
        /// status, units and auto-save follow, and points are placed once the view state is
        /// rebuilt.
        /// </summary>
        private void InitializeProjectState()
        {
            ProjectInfo.Load(this.projectFile);
            this.PixelLayers.Clear();
            this.ExtentHistory.Clear();
            // Index 0 matches the history that was just cleared.
            this.ExtentHistoryIndex = 0;
            this.ResetViewSelection();
            this.LayerOps.RefreshStates(true);
            if (this.IsSwmmEngine())
            {
                this.objectFinder.Rebuild();
            }
            this.UpdateTitle(this.projectFile.InputFilePath);
            // Reapplies the viewer's current system through SetCoordinateSystem, so dependent
            // state is rebuilt for the new project.
            this.SetCoordinateSystem(this.mapViewer.CS);
            this.settingsStore.Reload();
            if (this.IsSwmmEngine() && File.Exists(this.projectFile.IniFilePath2))
            {
                IniFile iniFile = new IniFile(this.projectFile.IniFilePath2);
                iniFile.ApplyTo(GetProject());
            }
            this.InitializePoiStore();
            // Each open replaces any earlier manager with a new one bound to this form.
            this.poiManager = new PoiLayerManager(this);
            if (File.Exists(this.GetNotes()))
            {
                PoiLayerManager.LoadPoiFile(this.GetNotes());
            }
            this.poiManager.SearchFlickrPhotos();
            // Reads coordinates for every point present once the notes file has loaded; GetPOIs is
            // called on each pass.
            for (int i = 0; i < this.GetPOIs().Count; i++)
            {
                this.GetPOIs()[i].ReadCoordinates();
            }
            Graph.ReloadGraphs();
            Graph.GetActiveGraph().Reload();
            if (this.graphDockWindow.Visible)
            {
                Graph.RefreshGraphs(true);
            }
            this.ProcessLayers();
            if (this.IsSwmmEngine() && this.GetTwoDModule().IsEnabled)
            {
                // 2D results load after ProcessLayers, so the 2D cells layer has already been
                // linked to its .tsb file type if one exists.
                this.GetTwoDModule().LoadResults();
            }
            this.RefreshMapState();
            this.ReloadLayerState();
            this.HydraulicPanel.RefreshPanel();
            this.UpdateStatusText();
            this.UpdateFlowUnitsButton();
            // Map units come from the viewer's system and mapUnits, which OpenProjectFile2 set to
            // Undefined before opening.
            this.SetMapUnits(FormCS.GetMapUnits(this.mapViewer.CS, this.mapUnits), false);
            if (this.IsSwmmEngine())
            {
                ShapeMeasures.ConfigureDefaultProperties();
            }
            // The details and status panels load stored content and hide themselves when their
            // dock windows are hidden.
            this.DetailsPanel.LoadContent(this.projectFile.DetailBookmarkText, this.projectFile.DetailStyleText);
            this.DetailsPanel.SetHidden(!this.detailsDockWindow.Visible);
            this.RightStatus.LoadContent(this.projectFile.StatusBookmarkText, this.projectFile.StatusStyleText);
            this.RightStatus.SetHidden(!this.statusDockWindow.Visible);
            this.UpdateRunStatus(true);
            GIStable.RefreshForProject();
            this.poiManager.PlaceAllPois();
            this.RefreshCurrentView();
            this.SetAutoSaveInterval(this.AutoSaveMinutes);
            this.RefreshVersionButton();
            this.Documentation.RefreshAfterOpen();
            this.MapPanel.SetToolEnabled(false);
            this.UpdateVersionTooltip();
            this.staRealtime.Visible = false;
        }

        /// <summary>
        /// Makes the temporary .inp working copy before the project opens. If the .ini file exists
        /// and the version check fails, answer 1 returns true without copying, 0 opens the download
        /// page, and both 0 and other answers return false. If the check passes and a working copy
        /// exists, the user is asked to overwrite it, and only answer 1 continues. Without an .ini
        /// file, an existing working copy is overwritten without any prompt.
        /// </summary>
        private bool CopyProjectFile(ProjectFile project)
        {
            if (File.Exists(project.IniFilePath))
            {
                // Set by CheckProjectVersion and then reused by reference for the overwrite
                // dialog.
                int answer;
                if (!this.CheckProjectVersion(project, out answer))
                {
                    if (answer == 1)
                    {
                        return true;
                    }
                    if (answer == 0)
                    {
                        AppHelpers.OpenFileInBackground(Help.GetDownloadUrl());
                    }
                    return false;
                }
                if (File.Exists(project.GetTempInpPath()))
                {
                    if (!ProjectFile.ConfirmOverwriteProject(ref answer, project.InputFilePath, project.GetTempInpPath()))
                    {
                        return false;
                    }
                    if (answer != 1)
                    {
                        return false;
                    }
                }
            }
            if (this.mainProcess != null)
            {
                AppHelpers.WriteRegistryString(null, Processes, this.mainProcess.MainWindowHandle.ToString(), project.InputFilePath);
            }
            try
            {
                // Read-only is cleared on both files so the overwrite can proceed and the copy
                // stays writable.
                AppHelpers.ClearReadOnly(project.GetTempInpPath());
                AppHelpers.ClearReadOnly(project.InputFilePath);
                File.Copy(project.InputFilePath, project.GetTempInpPath(), true);
                FileInfo fileInfo = new FileInfo(project.GetTempInpPath());
                // Stamps the copy with the current time and marks the project unsaved.
                fileInfo.LastWriteTime = DateTime.Now;
                this.IsProjectSaved2 = false;
            }
            catch (Exception ex)
            {
                // Access denied names the working copy's folder and file; other errors get the
                // generic dialog. In both cases busy is cleared and false returned.
                if (ex is UnauthorizedAccessException)
                {
                    FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("537"), Path.GetDirectoryName(project.GetTempInpPath())), Localizer2.GetLocalizedString("538") + " - " + Path.GetFileName(project.GetTempInpPath()), MessageBoxIcon.Hand);
                }
                else
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
                this.IsBusy = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prepares layers after an .inp file opens. EPANET binds shape paint events and fails if
        /// fire fields cannot be added. Other engines may cancel on the field migration prompt, and
        /// load result fields from the report when the layers lack them. The report is reimported
        /// when it changed and was not just imported. Shape, layer and ARM paint handlers are then
        /// attached.
        /// </summary>
        private bool LoadProjectLayers()
        {
            this.RefreshAllLayerStates();
            if (this.IsEpanetEngine())
            {
                this.BindShapePaintEvents();
                if (!FireFieldSetup.TryAddFireFields())
                {
                    return false;
                }
            }
            else
            {
                // A refused migration closes the project here; OpenProjectFile2 then resets again
                // on the false result.
                if (!this.ConfirmProjectOpen())
                {
                    this.IsBusy = false;
                    this.CloseProjectInternal(false, false, false, true, true, null);
                    this.RefreshCurrentView();
                    return false;
                }
                SwmmReportImporter importer = new SwmmReportImporter(this);
                bool imported = false;
                if (!importer.HasResultFields())
                {
                    importer.LoadLayerRecords();
                    if (File.Exists(this.projectFile.ReportFilePath))
                    {
                        importer.ImportReport(this.projectFile.ReportFilePath, true, false);
                        imported = true;
                    }
                    this.RefreshStatusSafe(true);
                }
                if (File.Exists(this.projectFile.ReportFilePath))
                {
                    FileInfo fileInfo = new FileInfo(this.projectFile.ReportFilePath);
                    DateTime dateTime = DateTime.Now;
                    DateTime lastWriteTime = fileInfo.LastWriteTime;
                    bool reportChanged = true;
                    // With a stored date of 10:00:00.4 and a file time of 10:00:01.0, the
                    // difference is 0.6 s, so the report counts as unchanged. A file older than
                    // the stored date also counts as unchanged, because the difference is
                    // negative. No stored date, or a gap of 1 s or more, counts as changed.
                    if (this.projectFile.TryReadLastReportDate(ref dateTime) && (lastWriteTime - dateTime).TotalSeconds < 1.0)
                    {
                        reportChanged = false;
                    }
                    if (reportChanged && !imported)
                    {
                        if (this.GetTwoDModule().IsEnabled)
                        {
                            // Old 2D results are cleared before the report is imported again.
                            this.GetTwoDModule().ClearResults(false);
                        }
                        importer = new SwmmReportImporter(this);
                        importer.ImportReport(this.projectFile.ReportFilePath, true, false);
                        // Only this path records the report's write time; the earlier import in
                        // this method does not store it.
                        this.projectFile.SetLastReportDate(lastWriteTime);
                    }
                }
                this.BindShapePaintEvents();
                // The first object type name picks the layer that receives the outlet-link paint
                // handler.
                TatukGIS.NDK.TGIS_LayerVector layerVector = (TatukGIS.NDK.TGIS_LayerVector)this.mapViewer.Get(AppConstants.ObjectTypeNames[0]);
                if (layerVector != null)
                {
                    layerVector.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
                }
                if (this.GetArmModule().IsEnabled() && this.GetArmModule().TryGetLayer(out layerVector))
                {
                    layerVector.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
                }
            }
            return true;
        }

        /// <summary>
        /// Removing before adding leaves one OnLayerPaint subscription from this form on the ARM
        /// layer, because delegates for the same method and target compare equal. Repeated calls
        /// therefore do not stack handlers.
        /// </summary>
        internal void RebindLayerPaintEvent()
        {
            TatukGIS.NDK.TGIS_LayerVector layerVector;
            if (this.GetArmModule().IsEnabled() && this.GetArmModule().TryGetLayer(out layerVector))
            {
                layerVector.PaintLayerEvent -= new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
                layerVector.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
            }
        }

        /// <summary>
        /// Paints a layer by drawing it and then adding overlays when its renderer is a
        /// TGIS_RendererAbstract. Outlet links for unselected shapes are added while
        /// ShowOutletLinks is on, and an overlay is drawn while MapImageRenderer is rendering.
        /// </summary>
        private void OnLayerPaint(object sender, TatukGIS.NDK.TGIS_LayerEventArgs e)
        {
            TatukGIS.NDK.TGIS_LayerVector layerVector = (TatukGIS.NDK.TGIS_LayerVector)e.Layer;
            layerVector.Draw();
            TatukGIS.NDK.TGIS_RendererAbstract renderer = layerVector.Renderer as TatukGIS.NDK.TGIS_RendererAbstract;
            if (renderer != null)
            {
                if (this.ShowOutletLinks)
                {
                    this.DrawOutletLinks(renderer, layerVector, this.GetUnselectedUids(layerVector));
                }
                if (MapImageRenderer.IsRendering)
                {
                    this.DrawRenderOverlay(renderer, layerVector);
                }
            }
        }

        /// <summary>
        /// Adds OnShapePaint to each layer named by MapPanel.GetLayerNames that is present in the
        /// viewer. Under SWMM, LinkLayer2 layers whose object type is 5 also get
        /// OnSubcatchmentLayerPaint.
        /// </summary>
        private void BindShapePaintEvents()
        {
            foreach (string item in MapPanel.GetLayerNames())
            {
                TatukGIS.NDK.TGIS_LayerVector layerVector = (TatukGIS.NDK.TGIS_LayerVector)mapViewer.Get(item);
                if (layerVector != null)
                {
                    layerVector.PaintShapeEvent += this.OnShapePaint;
                    if (this.IsSwmmEngine())
                    {
                        LinkLayer2 linkLayer = layerVector as LinkLayer2;
                        if (linkLayer != null && linkLayer.GetObjectType() == 5)
                        {
                            layerVector.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnSubcatchmentLayerPaint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When legacy fields exist, the user is asked, and only button 1 renames all fields and
        /// continues; any other choice returns false. An exception, including one from renaming,
        /// breaks into an attached debugger, is written to the console, and leaves the result true.
        /// </summary>
        private bool ConfirmProjectOpen()
        {
            try
            {
                LayerFieldMigrator migrator = new LayerFieldMigrator();
                if (migrator.HasLegacyFields())
                {
                    TaskDialog taskDialog = new TaskDialog(this);
                    string text = Localizer2.GetLocalizedString("604");
                    taskDialog.AddButtonWithDetail(1, Resources.OpenProject, text, Localizer2.GetLocalizedString("9077"));
                    text = Localizer2.GetLocalizedString("32");
                    taskDialog.AddButtonWithDetail(2, Resources.CancelOpen, text, Localizer2.GetLocalizedString("9078"));
                    text = Localizer2.GetLocalizedString("9079");
                    taskDialog.SetText(Localizer2.GetLocalizedString("542"), text, (TaskDialogButtons)0, 1);
                    if (taskDialog.Execute() != 1)
                    {
                        return false;
                    }
                    migrator.RenameAllFields();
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
            return true;
        }

        /// <summary>
        /// Collects the distinct coordinate systems of the engine's object layers, giving a default
        /// system to any layer without one. With more than one distinct system, every found layer
        /// is set to a single system and passed to LayerUtils.DisposeLayer. Errors are shown in a
        /// dialog.
        /// </summary>
        internal void UnifyCoordinateSystems()
        {
            try
            {
                List<TatukGIS.NDK.TGIS_CSCoordinateSystem> list = new List<TatukGIS.NDK.TGIS_CSCoordinateSystem>();
                string[] array = this.GetLayerNames();
                for (int index = 0; index < array.Length; index++)
                {
                    TatukGIS.NDK.TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.mapViewer, array[index]);
                    if (layer != null)
                    {
                        if (layer.CS == null)
                        {
                            layer.CS = new TGIS_CSCoordinateSystem();
                        }
                        int i;
                        for (i = 0; i < list.Count; i++)
                        {
                            // Two systems count as the same when Equals holds or both have EPSG 0.
                            // Layers with codes 0, 0 and a nonzero code therefore give two
                            // entries: the first zero-coded system and the other.
                            if (((object)list[i]).Equals(layer.CS) || (list[i].EPSG == 0 && layer.CS.EPSG == 0))
                            {
                                break;
                            }
                        }
                        if (i >= list.Count)
                        {
                            list.Add(layer.CS);
                        }
                    }
                }
                if (list.Count > 1)
                {
                    // Indexes array[1] directly, so this step relies on at least two names; when
                    // the second layer is not in the viewer, the first system found is kept.
                    TatukGIS.NDK.TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.mapViewer, array[1]);
                    if (layer != null)
                    {
                        list[0] = layer.CS;
                    }
                    for (int index = 0; index < array.Length; index++)
                    {
                        layer = VectorLayerExtensions.FindLayerByName(this.mapViewer, array[index]);
                        if (layer == null)
                        {
                            continue;
                        }
                        // Every layer present takes list[0], whether it came from the second layer
                        // or from the first system found.
                        layer.CS = list[0];
                        LayerUtils.DisposeLayer(layer);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// EPANET uses object group names; other engines use object type names.
        /// </summary>
        internal string[] GetLayerNames()
        {
            if (IsEpanetEngine())
            {
                return ModelConstants.ObjectGroupNames;
            }
            return AppConstants.ObjectTypeNames;
        }

        internal void RefreshLayerDisplay(TatukGIS.NDK.TGIS_LayerVector layerVector)
        {
            SetCurrentLayer(layerVector);
            ApplyStableState();
        }

        /// <summary>
        /// Scans all shapes with a whole-world search and returns the Uids of unselected shapes in
        /// search order. Both branches call FindNext to continue the search FindFirst started, and
        /// the loop ends when it returns null.
        /// </summary>
        private List<long> GetUnselectedUids(TatukGIS.NDK.TGIS_LayerVector layerVector)
        {
            List<long> list = new List<long>();
            TatukGIS.NDK.TGIS_Shape shape = layerVector.FindFirst(TGIS_Utils.GisWholeWorld());
            while (shape != null)
            {
                if (!shape.IsSelected)
                {
                    list.Add(shape.Uid);
                    shape = layerVector.FindNext();
                }
                else
                {
                    shape = layerVector.FindNext();
                }
            }
            return list;
        }

        /// <summary>
        /// For each uid, draws a dashed 2-pixel line in LineColor from the shape's centroid to the
        /// centroid of the node or subcatchment named in its Outlet field. Each line is clipped to
        /// a polygon around the visible extent. Ends that land on the same screen pixel draw
        /// nothing. Errors end drawing and are written to the console.
        /// </summary>
        private void DrawOutletLinks(TatukGIS.NDK.TGIS_RendererAbstract renderer, TatukGIS.NDK.TGIS_LayerVector layerVector, List<long> uids)
        {
            Point startScreen;
            TGIS_Point start;
            bool askToStop = true;
            try
            {
                // The ARM Subcatchments layer draws no links while the ARM module is off.
                if (layerVector.Name == "ARM Subcatchments" && !GetArmModule().IsEnabled())
                {
                    return;
                }
                TGIS_ShapePolygon clipPolygon = AppHelpers.CreateSurroundingPolygon(this.mapViewer.VisibleExtent, 16, out _);
                renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(this.LineColor);
                renderer.CanvasPen.Width = 2;
                renderer.CanvasPen.Style = TGIS_PenStyle.Dash;
                DateTime now = DateTime.Now;
                for (int i = 0; i < uids.Count; i++)
                {
                    TGIS_Shape shape = layerVector.GetShape(uids[i]);
                    start = shape.Centroid();
                    string outletName = AppHelpers.GetShapeFieldString(shape, "Outlet");
                    TGIS_Point end;
                    if (this.TryGetOutletPoint(outletName, out end) && AppHelpers.ClipSegmentToPolygon(ref start, ref end, clipPolygon))
                    {
                        startScreen = this.mapViewer.MapToScreen(start);
                        Point endScreen = this.mapViewer.MapToScreen(end);
                        if (startScreen.X != endScreen.X || startScreen.Y != endScreen.Y)
                        {
                            renderer.CanvasDrawLine(startScreen.X, startScreen.Y, endScreen.X, endScreen.Y);
                        }
                        // Once a second has passed since drawing began, each link that survives
                        // clipping prompts the user. Yes turns ShowOutletLinks off and stops, No
                        // silences further prompts, and any other answer asks again at the next
                        // link.
                        if (askToStop)
                        {
                            TimeSpan timeSpan = DateTime.Now - now;
                            if (timeSpan.TotalSeconds > 1.0)
                            {
                                DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("550"), MessageButtons.YesNo, MessageBoxIcon.Question);
                                if (dlgResult == DlgResult.Yes)
                                {
                                    this.ShowOutletLinks = false;
                                    break;
                                }
                                if (dlgResult == DlgResult.No)
                                {
                                    askToStop = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Nodes are searched before subcatchments, so a name used by both resolves to the node.
        /// When neither matches, point keeps its default value and false is returned.
        /// </summary>
        private bool TryGetOutletPoint(string outletName, out TGIS_Point point)
        {
            point = default(TatukGIS.NDK.TGIS_Point);
            TatukGIS.NDK.TGIS_Shape nodeShape = objectFinder.FindNode(outletName);
            if (nodeShape != null)
            {
                point = nodeShape.Centroid();
            }
            else
            {
                TatukGIS.NDK.TGIS_Shape subcatchmentShape = objectFinder.FindSubcatchment(outletName);
                if (subcatchmentShape != null)
                {
                    point = subcatchmentShape.Centroid();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears ShapeArrowRenderer's pending lines before the layer draws and draws them
        /// afterward, so only lines pending from this draw appear on top of the layer.
        /// </summary>
        private void OnSubcatchmentLayerPaint(object sender, TatukGIS.NDK.TGIS_LayerEventArgs e)
        {
            TatukGIS.NDK.TGIS_Layer layer = (TatukGIS.NDK.TGIS_Layer)((TatukGIS.NDK.TGIS_LayerVector)e.Layer);
            ShapeArrowRenderer.GetInstance().ClearPending();
            layer.Draw();
            TatukGIS.NDK.TGIS_RendererAbstract renderer = layer.Renderer as TatukGIS.NDK.TGIS_RendererAbstract;
            if (renderer != null)
            {
                ShapeArrowRenderer.GetInstance().DrawPendingLines(renderer);
            }
        }

        /// <summary>
        /// Draws the shape, then arrowheads when the head style is not None: SWMM uses
        /// DrawShapeWithRenderer and EPANET uses ArcRenderer. Inlet arrows are added for target
        /// layers while ShowInletArrows is on. Transect drawing runs after the try block.
        /// </summary>
        private void OnShapePaint(object sender, TatukGIS.NDK.TGIS_ShapeEventArgs e)
        {
            TatukGIS.NDK.TGIS_Shape shape = (TatukGIS.NDK.TGIS_Shape)e.Shape;
            shape.Draw();
            TatukGIS.NDK.TGIS_RendererAbstract renderer = ((TatukGIS.NDK.TGIS_Layer)e.Shape.Layer).Renderer as TatukGIS.NDK.TGIS_RendererAbstract;
            if (renderer != null)
            {
                try
                {
                    if (this.MapPanel.GetDisplaySettings().HeadStyle != MapControl.ArrowStyle.None)
                    {
                        if (this.IsSwmmEngine())
                        {
                            this.DrawShapeWithRenderer(shape, renderer);
                        }
                        else if (this.IsEpanetEngine())
                        {
                            ArcRenderer.GetInstance2().DrawArrow(renderer, shape);
                        }
                    }
                    if (this.ShowInletArrows && ShapeArrowRenderer.GetInstance().IsTargetObject(shape.Layer))
                    {
                        ShapeArrowRenderer.GetInstance().DrawInletArrow(shape, renderer);
                    }
                }
                catch (Exception ex)
                {
                    // A failure sets the head style to None before the error is shown, so later
                    // shapes skip arrowheads instead of failing again.
                    this.MapPanel.GetDisplaySettings().HeadStyle = MapControl.ArrowStyle.None;
                    AppHelpers.ShowErrorDialog(ex, null);
                }
                this.DrawTransectShape(shape, renderer);
            }
        }

        #endregion
        #endregion
    }
