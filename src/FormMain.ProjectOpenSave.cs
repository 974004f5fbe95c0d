/*
 * Opens, imports and saves hydraulic model projects for the main window, and supplies the map
 * drawing hooks and layer upkeep they rely on. Opening goes through TryOpenChiFile when a usable
 * .chi companion exists, or through OpenOrImportProject otherwise; both pick SWMM or EPANET
 * loading, which sets the active project and engine together. Saving runs from SaveProject through
 * WriteProjectFiles and SaveToTempFile, which write to a temporary file and copy it over the input
 * file, then save the project file, notes, edited pixel-layer world files and a map thumbnail. The
 * field gclass1_0 holds the current project file and is shared by nearly every method here, so it
 * must be set before any load or save step runs.
 */
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Draws the cross-section of a conduit shape with an IRREGULAR section, using the transect
    /// named in its Transect field. It runs only when the Dashed option of MapPanel.method_12() is
    /// on and the SWMM engine is active.
    /// </summary>
    private void DrawTransectShape(TGIS_Shape shape, TGIS_RendererAbstract renderer)
    {
        try
        {
            if (MapPanel.method_12().Dashed && IsSwmmEngine())
            {
                bool isIrregular = false;
                TGIS_LayerVector layer = shape.Layer;
                // The layer must be the one named ObjectTypeNames[5] and the XSection field must
                // equal IRREGULAR; both comparisons ignore case and surrounding spaces.
                if (GetProject() != null && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[5]) && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "XSection"), "IRREGULAR"))
                {
                    isIrregular = true;
                }
                if (isIrregular)
                {
                    string transectName = AppHelpers.GetShapeFieldString(shape, "Transect");
                    if (!string.IsNullOrEmpty(transectName))
                    {
                        // Conduits that name a transect missing from Lists[24] are skipped without
                        // drawing anything.
                        if (GetProject().Lists[24].ContainsKey(transectName))
                        {
                            PCSWMM.TObject transectObject;
                            GetProject().Lists[24].TryGetValue(transectName, out transectObject);
                            PCSWMM.TTransect transect = (PCSWMM.TTransect)transectObject;
                            MapPanel.DrawTransect(renderer, shape, transect);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Turning Dashed off makes the guard at the top fail on later draws, so one bad
            // transect shows a single error dialog instead of one for every repaint.
            MapPanel.method_12().Dashed = false;
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Draws a shape's arrow unless four things all hold: the SWMM engine is active, ShowLine is
    /// off, the mesh builder's bool_4 is set, and the shape carries a 2D tag. Those shapes get no
    /// arrow.
    /// </summary>
    private void DrawShapeWithRenderer(TGIS_Shape shape, TGIS_RendererAbstract renderer)
    {
        bool draw = true;
        if (IsSwmmEngine())
        {
            if (!MapPanel.method_12().ShowLine)
            {
                if (GetMeshBuilder().bool_4)
                {
                    if (ShapeExtensions.IsAny2DTag(shape))
                    {
                        draw = false;
                    }
                }
            }
        }
        if (draw)
        {
            ShapeArrowRenderer.GetInstance().DrawArrow(renderer, shape);
        }
    }

    /// <summary>
    /// Resets the caption of every vector layer in the viewer to its localized label, then
    /// refreshes the layer gallery so it shows the new captions. Layers that match no known object
    /// type keep their current caption.
    /// </summary>
    internal void RefreshLayerCaptions()
    {
        for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
        {
            TGIS_LayerVector layer = tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
            if (layer != null)
            {
                int index;
                if (IsEpanetEngine())
                {
                    // In EPANET mode the group index is checked against ObjectGroupNames.Length
                    // before it is used to index OutletLabelList(), so a negative or out-of-range
                    // index leaves the caption unchanged.
                    index = ModelConstants.GetObjectGroupIndex(layer.Name);
                    if (index >= 0 && index < ModelConstants.ObjectGroupNames.Length)
                    {
                        layer.Caption = ModelConstants.OutletLabelList()[index];
                    }
                }
                else
                {
                    // For SWMM the subcatchment layer is tested first, so it takes
                    // ArmLayerController.savedLayerName even if its name would also match a
                    // standard type.
                    if (GetRunoffSettings().IsSubcatchmentLayer(layer))
                    {
                        layer.Caption = ArmLayerController.savedLayerName;
                    }
                    else
                    {
                        index = GetStandardTypeIndex(layer.Name);
                        if (index >= 0 && index < AppConstants.ObjectTypeNames.Length)
                        {
                            layer.Caption = AppConstants.ToolbarLabels()[index];
                        }
                    }
                }
            }
        }
        layerCtrl.gclass283_0.RefreshGallery();
    }

    /// <summary>
    /// Updates the status button text from whether the project has valid conduits, and records the
    /// matching ProjectKind in enum2_0. It does nothing when there is no button or no project.
    /// </summary>
    internal void UpdateStatusText()
    {
        if (StatusButton != null)
        {
            if (GetProject() != null)
            {
                string modeText;
                if (HasValidConduits())
                {
                    modeText = ModeTextOn;
                    enum2_0 = ProjectKind.Off;
                }
                else
                {
                    modeText = ModeTextOff;
                    enum2_0 = ProjectKind.On;
                }
                // The button text is DefaultFolder followed directly by the mode text, with no
                // separator added here.
                StatusButton.Text = DefaultFolder + modeText;
                StatusButton.Refresh();
                return;
            }
        }
    }

    /// <summary>
    /// Adds the project's backdrop image as a map layer, keyed by its file name without extension,
    /// and sets its transparency from the watermark setting. Nothing happens for an empty or
    /// missing path, and every exception is swallowed, so a bad backdrop never stops a project from
    /// opening.
    /// </summary>
    private void LoadBackdropLayer(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                TGIS_Layer layer;
                // The layer is created only if no layer with that name exists yet; an existing
                // layer is reused and only has its transparency updated below.
                if (tgis_ViewerWnd_0.Get(Path.GetFileNameWithoutExtension(path)) == null)
                {
                    layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
                    if (layer != null)
                    {
                        layer.ReadConfig();
                        AddLayerWithRefresh(layer, false);
                        // An image with no world file has no position of its own, so the layer's
                        // extent is taken from the backdrop's LowerLeft and UpperRight corners
                        // stored in the project.
                        if (!HasWorldFile(path))
                        {
                            TGIS_Extent extent = tgis_ViewerWnd_0.Extent;
                            extent.XMax = GetActiveProject().Backdrop.UpperRight.X;
                            extent.XMin = GetActiveProject().Backdrop.LowerLeft.X;
                            extent.YMax = GetActiveProject().Backdrop.UpperRight.Y;
                            extent.YMin = GetActiveProject().Backdrop.LowerLeft.Y;
                            layer.Extent = extent;
                        }
                        gclass1_0.AddRecentLayer(path);
                        RegisterLayerAdded(layer, false);
                        tgis_ViewerWnd_0.Reposition();
                        // Adding a backdrop layer changes the layer set, so ForceSave marks the
                        // project as needing a save.
                        ForceSave = true;
                    }
                }
                // The layer is looked up again by name so the transparency step works for both a
                // new layer and one that was already loaded.
                layer = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, Path.GetFileNameWithoutExtension(path));
                if (layer != null)
                {
                    if (GetActiveProject().Backdrop.Watermark)
                    {
                        layer.Transparency = 20;
                    }
                    else
                    {
                        layer.Transparency = 100;
                    }
                }
                return;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports whether a world file sits next to the image at path, using the same base name with
    /// the world-file extension that matches the image type. Extensions other than jpg, jpeg, tif,
    /// tiff, bmp, bil and png return false without checking the disk.
    /// </summary>
    private bool HasWorldFile(string path)
    {
        string extension = Path.GetExtension(path);
        List<string> list = new List<string>();
        if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg"))
        {
            // JPEG images accept two world-file extensions. For C:\maps\site.jpg the loop checks
            // C:\maps\site.jgw and then C:\maps\site.jfw.
            list.Add(".jgw");
            extension = ".jfw";
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tif") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tiff"))
        {
            extension = ".tfw";
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
        {
            extension = ".blw";
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bil"))
        {
            extension = ".blw";
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
        {
            extension = ".pgw";
        }
        else
        {
            return false;
        }
        list.Add(extension);
        // The base path is built with a backslash separator and the name without extension, so
        // only the extension is swapped.
        string basePath = Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path);
        for (int i = 0; i < list.Count; i++)
        {
            if (File.Exists(basePath + list[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the model project for the project file in gclass1_0, picking EPANET or SWMM from the
    /// file at path. It returns false only when SWMM loading is canceled; the EPANET branch always
    /// returns true.
    /// </summary>
    internal bool LoadProjectFile(string path)
    {
        if (ProjectFile.IsEpanetProjectFile(path))
        {
            CreateEpanetProject(gclass1_0);
        }
        else
        {
            CreateSwmmProject(gclass1_0);
            if (GetProject().IsCanceled)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Opens a .chi project file. It sets gclass1_0, builds the model, fills the project gallery,
    /// and then loads the rest of the project with LoadProject2. It returns LoadProject2's result;
    /// a canceled model load or any exception gives false, and an exception also shows an error
    /// dialog.
    /// </summary>
    private bool TryOpenChiFile(string path)
    {
        try
        {
            gclass1_0 = new ProjectFile(path, false);
            // gclass1_0 must be assigned before this call because LoadProjectFile and the Create
            // methods read it for the input and ini paths.
            if (!LoadProjectFile(path))
            {
                return false;
            }
            ProjectCtrl.PopulateGallery(true);
            ProjectCtrl.Refresh();
            bool loaded = gclass1_0.LoadProject2();
            if (loaded)
            {
                gclass1_0.RefreshLinkedScenarios();
                BackstageView.AddRecentFile(gclass1_0.InputFilePath, gclass1_0.Scenarios);
                // When the SWMM project reports DWFChanged, layer states and node values are
                // refreshed so the map matches the changed dry-weather flow data.
                if (IsSwmmEngine() && GetProject() != null && GetProject().DWFChanged)
                {
                    RefreshAllLayerStates();
                    gclass27_0.RefreshNodeValues();
                }
            }
            return loaded;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Makes gclass1_0's input file the active EPANET project. If the file does not exist, an empty
    /// project is written to that path and a message naming the ini path is shown. Either way the
    /// engine ends on ReportSection.Value1.
    /// </summary>
    internal void CreateEpanetProject(ProjectFile projectFile)
    {
        if (!File.Exists(projectFile.InputFilePath))
        {
            SetProject2(new TProject2());
            (new InpFileWriter(GetEpanetProject())).ShouldSkipLine(projectFile.InputFilePath);
            // The shared message text is reused by swapping the word SWMM5 for EPANET2.
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("551").Replace("SWMM5", "EPANET2") + projectFile.IniFilePath + Localizer2.GetLocalizedString("552"), MessageBoxIcon.Asterisk);
        }
        else
        {
            OpenProjectFromPath(projectFile.InputFilePath);
        }
        SetEngine(ReportSection.Value1);
    }

    /// <summary>
    /// SWMM counterpart of CreateEpanetProject. A missing input file is created empty using the
    /// SWMM 5.2.4 writer and the field definitions are rebuilt for it; otherwise LoadProject builds
    /// the project. The engine ends on ReportSection.Value0.
    /// </summary>
    internal void CreateSwmmProject(ProjectFile projectFile)
    {
        if (!File.Exists(projectFile.InputFilePath))
        {
            SetProject(new PCSWMM.TProject());
            (new SwmmInputWriter(GetProject(), SwmmVersions.SwmmVersion.SWMM5_2_4)).ShouldSkipLine(projectFile.InputFilePath);
            gclass27_0.RebuildFieldDefinitions();
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("551") + projectFile.IniFilePath + Localizer2.GetLocalizedString("552"), MessageBoxIcon.Asterisk);
        }
        else
        {
            LoadProject(projectFile);
        }
        SetEngine(ReportSection.Value0);
    }

    /// <summary>
    /// Checks whether this program can open a project saved by another build. It returns true when
    /// no saved version is recorded or when the running file version is at least the saved one.
    /// Otherwise it shows a dialog and returns false, with choice holding the button picked: 0 or 1
    /// as described below, or -1 for cancel and anything else. A null project file returns false
    /// with choice -1.
    /// </summary>
    private bool CheckProjectVersion(ProjectFile projectFile, out int choice)
    {
        choice = -1;
        if (projectFile == null)
        {
            return false;
        }
        BuildVersion savedVersion = projectFile.GetPcswmmVersionInfo();
        if (string.IsNullOrEmpty(savedVersion.Source()))
        {
            return true;
        }
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
        try
        {
            // num stays 1 unless the saved version is invalid or newer than this executable. For
            // example, running 7.4 against saved 7.5 gives equal majors and a smaller minor, so
            // num becomes 0. Running 8.0 against saved 7.9 gives a larger major, so num stays 1.
            int num = 1;
            if (!savedVersion.IsValid())
            {
                num = 0;
            }
            else
            {
                if (versionInfo.FileMajorPart < savedVersion.Major())
                {
                    num = 0;
                }
                else if (versionInfo.FileMajorPart == savedVersion.Major() && versionInfo.FileMinorPart < savedVersion.Minor())
                {
                    num = 0;
                }
                if (num == 0)
                {
                    BuildVersion otherVersion = new BuildVersion(SwmmVersions.GetName(SwmmVersions.SwmmVersion.SWMM5_2_4));
                    BuildVersion versionNumber = projectFile.GetSwmmVersionInfo();
                    string value = HttpUtility.HtmlEncode(Path.GetFileName(projectFile.InputFilePath));
                    string value2 = AppHelpers.ColorToHex(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
                    // When the project's SWMM engine version is newer than 5.2.4, only Update and
                    // Cancel are offered, so choice can end as 0 or -1.
                    if (otherVersion.IsOlderThan(versionNumber))
                    {
                        TaskDialog updateDialog = new TaskDialog(this);
                        updateDialog.AddButtonWithDetail(0, Resources.Update, Localizer2.GetLocalizedString("553"), Localizer2.GetLocalizedString("554"));
                        updateDialog.SetFooterLink("https://www.software-vendor.example/PCSWMMredirect.aspx?item=ForwardCompatible" + Help.GetHashParameter(), Localizer2.GetLocalizedString("555"));
                        value = string.Format("<font size='11' color='{2}'><b>{3}</b></font><br/><br/>{0} ({1})", value, HttpUtility.HtmlEncode(Path.GetDirectoryName(projectFile.InputFilePath)), value2, "This project was created for a later version of US EPA SWMM5") + "<br/><br/>" + string.Format(Localizer2.GetLocalizedString("556"), versionNumber.Source(), otherVersion.Source());
                        updateDialog.ConfigureDialog(ErrorCaption(), value, Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, 0);
                        choice = updateDialog.ShowDialog();
                        if (choice != 0)
                        {
                            choice = -1;
                        }
                        return false;
                    }
                    // In the other case Open (1) is offered as well as Update (0), so the caller
                    // can still open the project with this build.
                    TaskDialog openDialog = new TaskDialog(this);
                    openDialog.AddButtonWithDetail(1, Resources.OpenProject, Localizer2.GetLocalizedString("557"), string.Empty);
                    openDialog.AddButtonWithDetail(0, Resources.Update, Localizer2.GetLocalizedString("553"), Localizer2.GetLocalizedString("554") + string.Format(Localizer2.GetLocalizedString("559"), savedVersion.Source()));
                    value = string.Format("<font size='11' color='{2}'><b>{3}</b></font><br/><br/>{0} ({1})", value, HttpUtility.HtmlEncode(Path.GetDirectoryName(projectFile.InputFilePath)), value2, Localizer2.GetLocalizedString("560"));
                    openDialog.ConfigureDialog(ErrorCaption(), value, Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, 0);
                    openDialog.SetFooterLink("https://www.software-vendor.example/PCSWMMredirect.aspx?item=OpenLaterPrj" + Help.GetHashParameter(), Localizer2.GetLocalizedString("561"));
                    choice = openDialog.ShowDialog();
                    if (choice != 0 && choice != 1)
                    {
                        choice = -1;
                    }
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens a model input file at path. A .chi file with the same base name is preferred and
    /// opened through TryOpenChiFile. Otherwise the input file is imported: a project file with one
    /// scenario is created, the map and settings are built, the project is saved, and it is then
    /// reloaded through LoadProject2. It returns false on cancel, on a declined pollutant check or
    /// on any exception.
    /// </summary>
    private bool OpenOrImportProject(string path, bool skipBackstage)
    {
        try
        {
            PcswmmVectorLayer.ResetHelpers();
            string text = Path.ChangeExtension(path, ".chi");
            if (File.Exists(text))
            {
                gclass1_0 = new ProjectFile(text, false);
                BuildVersion savedVersion = gclass1_0.GetPcswmmVersionInfo();
                bool openAsProject = true;
                // The .chi file is skipped only when its valid saved version has major at least 7
                // and minor at least 5 and its database file is missing. Major and minor are
                // tested separately, so a saved 8.0 fails the minor test and is still opened as a
                // project.
                if (savedVersion != null && savedVersion.IsValid() && !File.Exists(gclass1_0.DatabasePath) && savedVersion.Major() >= 7 && savedVersion.Minor() >= 5)
                {
                    openAsProject = false;
                }
                if (openAsProject)
                {
                    return TryOpenChiFile(text);
                }
            }
            text = NormalizePath(path);
            // If normalizing the path shortens it, the file on disk is renamed to the normalized
            // name and that name is used from here on.
            if (text.Length < path.Length)
            {
                File.Move(path, text);
                path = text;
            }
            if (!skipBackstage)
            {
                BackstageView.AddRecentFile(path, null);
            }
            gclass1_0 = new ProjectFile(path, false);
            // An imported file starts with exactly one scenario, the input file itself, created
            // with true.
            gclass1_0.Scenarios.Clear();
            gclass1_0.Scenarios.Add(new ProjectScenario(path, true));
            PCSWMM.TBaseProject project;
            if (ProjectEditHelper.IsNetworkSectionFile(gclass1_0.InputFilePath))
            {
                OpenProjectFromPath(gclass1_0.InputFilePath);
                project = GetEpanetProject();
            }
            else
            {
                LoadProject(gclass1_0);
                project = GetProject();
            }
            // A load the user canceled leaves no project file behind: CleanupProject runs and
            // gclass1_0 is cleared before returning.
            if (project.IsCanceled)
            {
                gclass1_0.CleanupProject();
                gclass1_0 = null;
                return false;
            }
            if (!CheckPollutants())
            {
                return false;
            }
            ProjectCtrl.PopulateGallery(true);
            if (project.Backdrop != null)
            {
                LoadBackdropLayer(project.Backdrop.Filename);
            }
            LayerSynchronizer = new ChartFieldWriter(this);
            // Layers for model objects that have no map layer yet are added from the input file
            // before extents are reset and the full extent is shown.
            LayerSynchronizer.AddMissingModelLayers(gclass1_0.InputFilePath);
            ResetLayerExtents(tgis_ViewerWnd_0);
            tgis_ViewerWnd_0.FullExtent();
            SyncMapDimension();
            ComputeAllSlopes();
            ApplyDefaultLayerStyles();
            locationPaths.ResetPaths();
            // The KML view is set to a 45-degree tilt with a range sized from the current visible
            // map extent.
            GetKmlSettings().Tilt = 45.0;
            GetKmlSettings().Range = gclass1_0.ComputeExtentSize(tgis_ViewerWnd_0.VisibleExtent);
            gclass1_0.ValidateRunOutputs();
            // An existing report file decides which SWMM version the project is saved with, using
            // the version line read from that report.
            if (File.Exists(gclass1_0.ReportFilePath))
            {
                string versionText;
                string versionLine = SwmmReportImporter.ReadReportVersionLine(gclass1_0.ReportFilePath, out versionText);
                gclass1_0.swmmVersion = SwmmVersions.GetVersionOrNewest(versionLine);
            }
            SetCoordinateSystem(FormDefaults.GetCoordinateSystem());
            SharedFavoriteManager.Instance().Reload();
            // What belongs to the last project is cleared first, as the open from a database does:
            // the saved maps, the label styles but the built-in ones, and the derive settings.
            MapFavorite.ParseLines(new string[0], GetMapFavorites());
            HydraulicPanel.LoadStyles(StyleSelectorForm.CreateDefaultStyles());
            ModelBridge.ReportSink.LoadFromLines(gclass1_0, new string[0]);
            // The project is saved and the viewer closed before LoadProject2, so the reloaded map
            // comes from the project just written. A failure while closing the viewer is ignored.
            gclass1_0.SaveProject(true, null, true);
            try
            {
                tgis_ViewerWnd_0.Close();
            }
            catch
            {
            }
            gclass1_0.LoadProject2();
            ApplyDefaultLayerStyles();
        }
        catch (Exception ex)
        {
            if (ex is UnauthorizedAccessException)
            {
                // An access error reports the folder of path, which gives the user a folder to
                // check instead of a raw exception.
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("537"), Path.GetDirectoryName(path)), Localizer2.GetLocalizedString("538"), MessageBoxIcon.Hand);
            }
            else
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Copies the viewer's current extent into the SWMM project's map dimensions, but only when the
    /// project has none yet, so stored dimensions are never overwritten.
    /// </summary>
    private void SyncMapDimension()
    {
        if (GetProject() == null)
        {
            return;
        }
        TGIS_Extent extent = tgis_ViewerWnd_0.Extent;
        if (!GetProject().MapDimension.HasDimension)
        {
            GetProject().MapDimension.UpperRight.X = extent.XMax;
            GetProject().MapDimension.UpperRight.Y = extent.YMax;
            GetProject().MapDimension.LowerLeft.X = extent.XMin;
            GetProject().MapDimension.LowerLeft.Y = extent.YMin;
        }
    }

    /// <summary>
    /// Checks the SWMM project for name clashes in Lists[26] and Lists[27] when short field names
    /// are in use, and lets the user resolve each one in FormCheckPollutant. It returns false if
    /// either dialog is not confirmed with OK, which stops the project from opening. It returns
    /// true when there is no SWMM project.
    /// </summary>
    internal bool CheckPollutants()
    {
        if (GetProject() == null)
        {
            return true;
        }
        bool semiAutoFixingInconsistentNamesOnProjectOpening = FieldCatalog.FieldDefinition.UseShortNames;
        bool changed = false;
        if (semiAutoFixingInconsistentNamesOnProjectOpening && FormCheckPollutant.HasNameClashes(GetProject(), 26))
        {
            FormCheckPollutant f = new FormCheckPollutant(this, 26);
            if (f.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            changed = true;
        }
        if (semiAutoFixingInconsistentNamesOnProjectOpening && FormCheckPollutant.HasNameClashes(GetProject(), 27))
        {
            FormCheckPollutant f2 = new FormCheckPollutant(this, 27);
            if (f2.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            changed = true;
        }
        // If any dialog changed names, the input file is rewritten with the project's SWMM version
        // so the file on disk matches the fixed names.
        if (changed)
        {
            GetProject().CreateWriter(gclass1_0.swmmVersion).ShouldSkipLine(gclass1_0.InputFilePath);
        }
        return true;
    }

    /// <summary>
    /// Recalculates rim elevations on the layers named ObjectTypeNames 1, 3 and 4. Index 2 is
    /// skipped, and layers missing from the viewer are ignored.
    /// </summary>
    internal void RecalculateLayerElevations()
    {
        TGIS_LayerVector layer;
        for (int i = 1; i <= 4; i++)
        {
            if (i != 2)
            {
                layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
                if (layer != null)
                {
                    RecalculateRimElevations(layer);
                }
            }
        }
    }

    /// <summary>
    /// Sets RimElev to InvertElev plus Depth, rounded to three decimals, for every shape in a layer
    /// whose standard type index is 1, 3 or 4. For example, 100.1234 plus 2.5 gives 102.623. EPANET
    /// projects and other layers are left unchanged, and the view is refreshed after a layer is
    /// updated.
    /// </summary>
    public void RecalculateRimElevations(TGIS_LayerVector layer)
    {
        if (layer != null && !IsEpanetEngine())
        {
            int index = GetStandardTypeIndex(layer.Name);
            if (index >= 1 && index <= 4)
            {
                if (index != 2)
                {
                    List<long> list = AppHelpers.GetAllShapeIds(layer);
                    for (int i = 0; i < list.Count; i++)
                    {
                        // MakeEditable is needed before SetField so the change is applied to an
                        // editable copy of the shape.
                        TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
                        double invertElevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
                        double depth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth"));
                        double rimElevation = Math.Round(invertElevation + depth, 3);
                        shape.SetField("RimElev", rimElevation);
                    }
                    RefreshStableView();
                }
            }
        }
    }

    /// <summary>
    /// Gives every vector layer with no shapes an inverted extent, with XMin greater than XMax and
    /// YMin greater than YMax. Such an extent encloses no area, so empty layers do not widen the
    /// full-extent calculation.
    /// </summary>
    internal static void ResetLayerExtents(TGIS_ViewerWnd viewer)
    {
        int i;
        TGIS_Extent emptyExtent = new TGIS_Extent
        {
            XMax = -1.0,
            XMin = 1.0,
            YMax = -1.0,
            YMin = 1.0
        };
        if (viewer == null)
        {
            return;
        }
        for (i = 0; i < viewer.Items.Count; i++)
        {
            TGIS_LayerVector layer = viewer.Items[i] as TGIS_LayerVector;
            // FindFirst over the whole world returns null only when the layer holds no shape at
            // all.
            if (layer != null && layer.FindFirst(TGIS_Utils.GisWholeWorld()) == null)
            {
                layer.Extent = emptyExtent;
            }
        }
    }

    /// <summary>
    /// Loads an EPANET input file and makes it the active project. The order matters: the EPANET
    /// project is set before the engine switches, and the SWMM project is cleared afterward so only
    /// one model stays active.
    /// </summary>
    private void OpenProjectFromPath(string path)
    {
        InpFileLoader loader = new InpFileLoader(this);
        loader.Load(path, null);
        SetProject2(loader.Project());
        loader = null;
        SetEngine(ReportSection.Value1);
        SetProject(null);
    }

    /// <summary>
    /// Builds the SWMM project from the project file and makes it active, switching the engine to
    /// ReportSection.Value0 and clearing any EPANET project. Each hydrograph in Lists[25] then
    /// recomputes its data flag, and field definitions are rebuilt for the new project.
    /// </summary>
    internal void LoadProject(ProjectFile projectFile)
    {
        SetProject(projectFile.BuildProject());
        SetEngine(ReportSection.Value0);
        SetProject2(null);
        foreach (KeyValuePair<string, PCSWMM.TObject> entry in GetProject().Lists[25])
        {
            ((PCSWMM.THydrograph)entry.Value).RefreshHasData();
        }
        gclass27_0.RebuildFieldDefinitions();
    }

    /// <summary>
    /// Reports whether the attribute property grid still holds edits that can be undone.
    /// SaveProject refuses to save while this returns true.
    /// </summary>
    internal bool HasPendingEdits()
    {
        return AppHelpers.CanUndoPropertyGrid(attrCtrl.propGrid);
    }

    /// <summary>
    /// For SWMM projects whose layers share no common coordinate system, asks the user to confirm
    /// the save. Only button 1 continues; button 2, which is the default, cancels. Other engines
    /// always continue.
    /// </summary>
    private bool ConfirmOverwrite()
    {
        if (IsSwmmEngine())
        {
            bool hasCommonSystem;
            GetCommonCoordinateSystem(out hasCommonSystem);
            if (!hasCommonSystem)
            {
                TaskDialog dialog = new TaskDialog(this);
                dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("604"), Localizer2.GetLocalizedString("9068"));
                dialog.AddButtonWithDetail(2, null, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("9069"));
                dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2555"), Localizer2.GetLocalizedString("9070"), Localizer2.GetLocalizedString("9071"), Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 2);
                if (dialog.ShowDialog() != 1)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Saves the active project and returns whether the save finished. Saving stops early when the
    /// user declines, a grid or property edit is still open, auto-save is blocked, a shape edit
    /// cannot end, or a realtime run is active. Projects with KeepTempFiles set are saved through
    /// SaveExistingProject, and projects that fail the network and shapefile test go to
    /// SaveProjectAs instead.
    /// </summary>
    internal bool SaveProject()
    {
        try
        {
            if (!ConfirmOverwrite())
            {
                return false;
            }
            if (!GIStable.TryCommitGridEdit())
            {
                return false;
            }
            if (HasPendingEdits())
            {
                return false;
            }
            if (gclass1_0 != null && gclass1_0.KeepTempFiles)
            {
                return SaveExistingProject();
            }
            bool saveEnabled;
            if (!IsNetworkLoaded || !radarDataManager.HasShapeFile())
            {
                // saveEnabled starts as the current save-command state, so an early return
                // restores that state in the finally block; after a successful save it becomes
                // false.
                saveEnabled = ProjectCtrl.SaveEnabled;
                bool commandsDisabled = false;
                try
                {
                    if (IsAutoSaveBlocked())
                    {
                        return false;
                    }
                    StopAutoSaveTimer();
                    if (!EndShapeEdit())
                    {
                        return false;
                    }
                    gclass34_0.PrepareProject();
                    // When nothing has changed, the save counts as done and returns true without
                    // writing any file.
                    if (!HasUnsavedChanges())
                    {
                        return true;
                    }
                    if (GetRealtimeRunManager().method_0())
                    {
                        GetRealtimeRunManager().ShowHelp();
                        return false;
                    }
                    // Before a project with a SWMM version other than 5.2.4 is written, that
                    // version must be applied; if it cannot be, the save stops.
                    if (gclass1_0 != null && gclass1_0.swmmVersion != SwmmVersions.SwmmVersion.SWMM5_2_4 && IsSwmmEngine() && !TryApplySwmmVersion(gclass1_0.swmmVersion))
                    {
                        return false;
                    }
                    if (IsSwmmEngine())
                    {
                        IniFile iniFile = new IniFile(gclass1_0.IniFilePath2);
                        iniFile.SaveIdPrefixes(GetProject());
                    }
                    if (GetActiveProject() == null)
                    {
                        return false;
                    }
                    // Commands stay disabled while files are written; the finally block re-enables
                    // them only if this call disabled them.
                    commandsDisabled = ProjectCtrl.DisableCommandsTemporarily();
                    if (!WriteProjectFiles())
                    {
                        return false;
                    }
                    // Changes are read again after the model file is written but before the
                    // project file save, so the thumbnail below is regenerated only when something
                    // was actually pending.
                    bool hasChanges = HasUnsavedChanges();
                    if (!gclass1_0.SaveProject(true, null, true))
                    {
                        return false;
                    }
                    ClearUndoStack();
                    ForceSave = false;
                    gclass1_0.RefreshPending = false;
                    gclass1_0.DeleteTempFiles(false);
                    ClearPixelLayers();
                    if (Documentation.hasUnsavedChanges)
                    {
                        PoiLayerManager.SavePoiFile(GetNotes(), false, null, null, null);
                    }
                    Documentation.hasUnsavedChanges = false;
                    GetTransectManager().RefreshTransectSpans();
                    UpdateRunStatus(false);
                    RefreshStableView();
                    saveEnabled = false;
                    if (MapPanel.ncommand_21.Checked)
                    {
                        RunPeriodicUpdate();
                    }
                    try
                    {
                        UpdateThumbnail(hasChanges);
                        IsProjectSaved2 = true;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.ToString());
                    }
                    return true;
                }
                finally
                {
                    // The auto-save timer restarts on every exit path, including early returns and
                    // exceptions.
                    RestartAutoSaveTimer();
                    if (commandsDisabled)
                    {
                        ProjectCtrl.SetCommandsEnabled(saveEnabled);
                    }
                }
            }
            return SaveProjectAs();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Copies the current input file to the temporary input path and stamps it with the current
    /// time, then writes the model through SaveToTempFile. A failed copy is ignored and does not
    /// stop the save.
    /// </summary>
    private bool WriteProjectFiles()
    {
        try
        {
            File.Copy(gclass1_0.InputFilePath, gclass1_0.GetTempInpPath(), true);
            FileInfo fileInfo = new FileInfo(gclass1_0.GetTempInpPath());
            fileInfo.LastWriteTime = DateTime.Now;
        }
        catch
        {
        }
        return SaveToTempFile(gclass1_0, GetActiveProject());
    }

    /// <summary>
    /// Writes the project to a temporary file and then copies it over the input file, so a failed
    /// write leaves the input file untouched. On a successful copy the project's change flags are
    /// cleared and true is returned. On a failed copy, SetHasChanged(false) is called, save is
    /// re-enabled for the active project, and false is returned.
    /// </summary>
    internal static bool SaveToTempFile(ProjectFile projectFile, PCSWMM.TBaseProject project)
    {
        bool tempFileKept = false;
        ProjectTextExporter writer = project.CreateWriter(projectFile.swmmVersion);
        string tempPath = ProjectFile.GetTempFilePath(projectFile.InputFilePath);
        if (writer.ShouldSkipLine(tempPath))
        {
            try
            {
                if (ProjectFile.CopyFileWithRetry(tempPath, projectFile.InputFilePath, out tempFileKept))
                {
                    project.ClearChanged();
                    return true;
                }
                project.SetHasChanged(false);
                if (project == AppContext.MainForm.GetActiveProject())
                {
                    AppContext.MainForm.ProjectCtrl.EnableSaveSafe();
                }
                return false;
            }
            finally
            {
                // The temporary file is deleted unless the copy reported that it was kept. If the
                // writer returns false, the finally block never runs and the file is not deleted
                // here.
                if (!tempFileKept)
                {
                    File.Delete(tempPath);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Saves a project with KeepTempFiles set: it writes the project file and any pending notes,
    /// copies the ini file to a .~tsp file beside it, and refreshes the thumbnail if there were
    /// changes. Failures in the copy or thumbnail step are only written to the console, and the
    /// method still returns true.
    /// </summary>
    private bool SaveExistingProject()
    {
        bool hasChanges = HasUnsavedChanges();
        if (!gclass1_0.SaveProject(true, null, true))
        {
            return false;
        }
        if (Documentation.hasUnsavedChanges)
        {
            PoiLayerManager.SavePoiFile(GetNotes(), false, null, null, null);
        }
        Documentation.hasUnsavedChanges = false;
        try
        {
            string backupPath = Path.ChangeExtension(gclass1_0.IniFilePath, ".~tsp");
            File.Copy(gclass1_0.IniFilePath, backupPath, true);
            UpdateThumbnail(hasChanges);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        return true;
    }

    /// <summary>
    /// Saves the non-network project to radarDataManager's output path, asking for a path first if
    /// none is set. It returns false only when the file dialog is canceled.
    /// </summary>
    private bool SaveProjectAs()
    {
        if (string.IsNullOrEmpty(radarDataManager.OutputPath))
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            try
            {
                saveFileDialog.Filter = Localizer2.GetLocalizedString("562");
                if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
                {
                    return false;
                }
                radarDataManager.OutputPath = saveFileDialog.FileName;
            }
            finally
            {
                saveFileDialog.Dispose();
            }
        }
        bool hasChanges = HasUnsavedChanges();
        radarDataManager.SaveSettings();
        if (Documentation.hasUnsavedChanges)
        {
            PoiLayerManager.SavePoiFile(GetNotes(), false, null, null, null);
        }
        Documentation.hasUnsavedChanges = false;
        ProjectCtrl.SetCommandsEnabled(false);
        UpdateThumbnail(hasChanges);
        return true;
    }

    /// <summary>
    /// Crops the image to the aspect ratio of size, scales it to size, and writes it to path as a
    /// PNG. The passed image is disposed here, so callers must not use it afterward. Errors are
    /// written to the console and are not rethrown.
    /// </summary>
    private void SaveThumbnail(Image image, string path, Size size)
    {
        if (image == null)
        {
            return;
        }
        try
        {
            Image cropped = AppHelpers.CropImageToAspect(image, size);
            // Each intermediate image is disposed as soon as its replacement exists, so only one
            // full-size bitmap is held at a time.
            image.Dispose();
            image = cropped;
            Image thumbnailImage = image.GetThumbnailImage(size.Width, size.Height, null, IntPtr.Zero);
            image.Dispose();
            image = thumbnailImage;
            MemoryStream memoryStream = new MemoryStream();
            image.Save(memoryStream, ImageFormat.Png);
            byte[] array = memoryStream.ToArray();
            image.Dispose();
            image = null;
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            fileStream.Write(array, 0, array.Length);
            fileStream.Close();
            memoryStream.Close();
            memoryStream = null;
            array = null;
        }
        catch (Exception ex)
        {
            Console.Write(ex);
        }
    }

    /// <summary>
    /// Copies what the control shows on screen into a new bitmap of the control's size; the caller
    /// owns the returned bitmap. A disposed control yields a blank bitmap of the same size, since
    /// it cannot be drawn from.
    /// </summary>
    public static Bitmap CaptureControlBitmap(Control control)
    {
        if (control.IsDisposed)
        {
            return new Bitmap(control.Width, control.Height);
        }
        Bitmap result;
        using (Graphics graphics = control.CreateGraphics())
        {
            result = new Bitmap(control.Width, control.Height, graphics);
            using (Graphics graphics2 = Graphics.FromImage(result))
            {
                IntPtr hdc = graphics.GetHdc();
                IntPtr hdc2 = graphics2.GetHdc();
                // The screen pixels are copied between the two device contexts, and both handles
                // are released right after so the Graphics objects can be disposed normally.
                NativeMethods.BitBlt(hdc2, 0, 0, control.Width, control.Height, hdc, 0, 0, 13369376);
                graphics.ReleaseHdc(hdc);
                graphics2.ReleaseHdc(hdc2);
            }
        }
        return result;
    }

    /// <summary>
    /// Captures the map viewer into the project's .thm thumbnail file. This happens when
    /// forceUpdate is true or when the file does not exist yet, and only if the viewer is visible,
    /// the window is not minimized, and the visible extent has positive width and height. The tab
    /// selected on entry is selected again at the end.
    /// </summary>
    private void UpdateThumbnail(bool forceUpdate)
    {
        DraggableTab selectedTab = null;
        try
        {
            if (!tgis_ViewerWnd_0.Visible)
            {
                return;
            }
            if (WindowState == FormWindowState.Minimized)
            {
                return;
            }
            selectedTab = draggableTab1.gcontrol11_0.SelectedTab;
            string thumbnailPath;
            if (gclass1_0 != null)
            {
                // The thumbnail path comes from the ini path for projects with KeepTempFiles set,
                // from ThemeFilePath for other projects, and from the output file name when there
                // is no project file.
                if (gclass1_0.KeepTempFiles)
                {
                    thumbnailPath = Path.ChangeExtension(gclass1_0.IniFilePath, ".thm");
                }
                else
                {
                    thumbnailPath = gclass1_0.ThemeFilePath;
                }
            }
            else
            {
                if (radarDataManager == null || string.IsNullOrEmpty(radarDataManager.OutputPath))
                {
                    return;
                }
                thumbnailPath = Path.GetFileNameWithoutExtension(radarDataManager.OutputPath);
                thumbnailPath = Path.GetDirectoryName(radarDataManager.OutputPath) + "\\" + thumbnailPath + ".thm";
            }
            if (!File.Exists(thumbnailPath))
            {
                forceUpdate = true;
            }
            if (forceUpdate && (tgis_ViewerWnd_0.VisibleExtent.XMax > tgis_ViewerWnd_0.VisibleExtent.XMin) && (tgis_ViewerWnd_0.VisibleExtent.YMax > tgis_ViewerWnd_0.VisibleExtent.YMin))
            {
                // The backstage view covers the map, so the dock is shown and the form repainted
                // first; otherwise the capture would copy the backstage instead of the map.
                if (BackstageView.Visible)
                {
                    ShowRightDock();
                    Refresh();
                }
                ShowLayerPanel();
                Bitmap bitmap = CaptureControlBitmap(tgis_ViewerWnd_0);
                if (bitmap != null)
                {
                    SaveThumbnail(bitmap, thumbnailPath, ThumbnailSize);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            if (selectedTab != null && selectedTab != draggableTab1)
            {
                draggableTab1.gcontrol11_0.SelectedTab = selectedTab;
            }
        }
    }

    /// <summary>
    /// Writes the world file of each pixel layer that has edits pending, then empties the list.
    /// This is called after a successful save.
    /// </summary>
    private void ClearPixelLayers()
    {
        for (int i = 0; i < PixelLayers.Count; i++)
        {
            TGIS_LayerPixel layerPixel = PixelLayers[i];
            WriteWorldFile(layerPixel);
        }
        PixelLayers.Clear();
    }

    /// <summary>
    /// Writes the world file of one pixel layer and removes it from the pending list only if that
    /// write succeeds, so a failed layer stays listed and is written again on the next save. Only
    /// the first match is handled.
    /// </summary>
    private void RemovePixelLayer(TGIS_LayerPixel pixelLayer)
    {
        for (int i = 0; i < PixelLayers.Count; i++)
        {
            TGIS_LayerPixel layerPixel = PixelLayers[i];
            if (layerPixel == pixelLayer)
            {
                if (WriteWorldFile(layerPixel))
                {
                    PixelLayers.RemoveAt(i);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Reports whether a layer has unsaved changes. A pixel layer counts as changed while it is in
    /// PixelLayers. A vector layer counts as changed when it has fields and MustSave is true. Any
    /// other layer type returns false.
    /// </summary>
    internal bool IsLayerModified(TGIS_Layer layer)
    {
        TGIS_LayerVector vectorLayer = null;
        try
        {
            TGIS_LayerPixel pixelLayer = layer as TGIS_LayerPixel;
            if (pixelLayer != null)
            {
                for (int i = 0; i < PixelLayers.Count; i++)
                {
                    if (PixelLayers[i] == pixelLayer)
                    {
                        return true;
                    }
                }
                return false;
            }
            TGIS_LayerVector candidate = layer as TGIS_LayerVector;
            if (candidate != null)
            {
                vectorLayer = candidate;
                if (vectorLayer.Fields == null)
                {
                    return false;
                }
                return vectorLayer.MustSave();
            }
            return false;
        }
        catch (Exception ex)
        {
            Console.Write("mainForm.lyrChanged():\r\n" + ex.Message);
            // If the failing layer is the current layer, it is cleared and the gallery refreshed
            // so later calls do not keep hitting the same error.
            if (vectorLayer != null && (object)vectorLayer == GetCurrentLayer())
            {
                SetCurrentLayer(null);
                layerCtrl.gclass283_0.RefreshGallery();
            }
            return false;
        }
    }
}
