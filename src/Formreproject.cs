/*
 * Lets the user pick a map layer, or every project layer at once, and view it side by side in two
 * map viewers: one in the layer's own coordinate system and one in a chosen destination system.
 * Picking from the layer list rebuilds both viewers and sets the source and target systems. The
 * Set buttons change either system, and pointer moves in one viewer place a crosshair at the
 * matching point in the other. The form then either exports the destination copy to a new file and
 * adds it to the main map, or rewrites every project vector layer in the main map into the
 * destination system, updating the linked model objects. The two systems are shared fields, read
 * by the pointer handlers and by the export and reproject actions.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.IO;
using TatukGIS.NDK.WinForms;
using System.Drawing;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Reprojection dialog owned by the main form; every map change it makes goes through the FormMain
/// passed to the constructor.
/// </summary>
public class FormReproject : HelpAwareForm
{
    /// <summary>
    /// Built in code rather than in InitializeComponent and placed over btnSaveFile; the layer-list
    /// handler shows exactly one of the two buttons at a time.
    /// </summary>
    private NButton btnReprojectProject;

    private IContainer components;

    /// <summary>
    /// Destination preview viewer; its CS is the system that btnReprojectProject_Click applies to
    /// the project layers.
    /// </summary>
    private TGIS_ViewerWnd toGIS;

    private NGroupBox nGroupBox1;

    private ItemGridControl cmbLayer;

    private Label label8;

    private NButton btnClose;

    private NGroupBox nGroupBox2;

    private NButton btnSaveFile;

    private Label label12;

    private Label lblErr;

    private Label lblSrc;

    private Label lblDst;

    /// <summary>
    /// Source preview viewer, holding its own copies of the selected layer or layers.
    /// </summary>
    private TGIS_ViewerWnd fromGIS;

    private NButton btnSet;

    private CaptionTextBox txtLyrCS;

    /// <summary>
    /// Coordinate system of the selected layer; reset to an unknown system on every layer-list
    /// change and replaced through btnSet.
    /// </summary>
    private TGIS_CSCoordinateSystem sourceCS;

    /// <summary>
    /// Destination system; starts equal to sourceCS on each layer selection and changes only
    /// through btnSet2. The pointer handlers convert between this and sourceCS.
    /// </summary>
    private TGIS_CSCoordinateSystem targetCS;

    /// <summary>
    /// Localized text of the list entry meaning all project layers; the selection handler compares
    /// the list text with it to switch modes.
    /// </summary>
    private string projectLayersItem;

    private FormMain formMain;

    private NButton btnSet2;

    private CaptionTextBox txtLyrCS2;

    private Label label1;
    public FormReproject(FormMain mainForm)
    {
        this.HelpTopic = 37;
        this.InitializeComponent();
        this.nGroupBox1.Text = Localizer2.GetLocalizedString("1130");
        this.btnSet.Text = Localizer2.GetLocalizedString("1131");
        this.label8.Text = Localizer2.GetLocalizedString("1035");
        this.label12.Text = Localizer2.GetLocalizedString("1132");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.nGroupBox2.Text = Localizer2.GetLocalizedString("1133");
        this.btnSet2.Text = Localizer2.GetLocalizedString("1131");
        this.label1.Text = Localizer2.GetLocalizedString("1134");
        this.btnSaveFile.Text = Localizer2.GetLocalizedString("1135");
        this.Text = Localizer2.GetLocalizedString("1136");
        this.Owner = mainForm;
        this.formMain = mainForm;
        this.CreateReprojectProjectButton();
        FormMain.InitializeDialog(this);
        // Widen the Save button leftward when its localized text does not fit. For example, a text
        // width of 90 gives 100; against a width of 75 the extra is 25, so the width becomes 100
        // and X moves from 500 to 475, and the right edge stays at 575.
        int width = AppHelpers.MeasureTextWidth(this.btnSaveFile.Text, this.btnSaveFile.Font) + 10;
        if (width > this.btnSaveFile.Width)
        {
            width = width - this.btnSaveFile.Width;
            this.btnSaveFile.Width = this.btnSaveFile.Width + width;
            this.btnSaveFile.Location = new Point(this.btnSaveFile.Location.X - width, this.btnSaveFile.Location.Y);
        }
        this.lblDst.Text = "";
        this.lblSrc.Text = "";
        this.lblErr.Text = "";
        this.txtLyrCS.ReadOnly = true;
        this.txtLyrCS2.ReadOnly = true;
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        // The layer list is filled on Shown rather than here, so it reads the main viewer's layers
        // when the dialog appears.
        this.Shown += new EventHandler(this.FormReproject_Shown);
        // Both viewers share one paint hook, which draws whatever painter ShowCrosshair stored in
        // the viewer's Tag.
        this.toGIS.AfterPaintEvent += new TGIS_PaintEvent(this.Viewer_AfterPaint);
        this.fromGIS.AfterPaintEvent += new TGIS_PaintEvent(this.Viewer_AfterPaint);
    }

    /// <summary>
    /// Creates the hidden project-reprojection button in the same spot, size and tab position as
    /// btnSaveFile, so the two can swap places.
    /// </summary>
    private void CreateReprojectProjectButton()
    {
        this.btnReprojectProject = new NButton();
        this.btnReprojectProject.Location = this.btnSaveFile.Location;
        this.btnReprojectProject.Size = this.btnSaveFile.Size;
        this.btnReprojectProject.TabIndex = this.btnSaveFile.TabIndex;
        this.btnReprojectProject.Text = Localizer2.GetLocalizedString("492");
        this.Controls.Add(this.btnReprojectProject);
        this.btnReprojectProject.Visible = false;
        this.btnReprojectProject.Click += new EventHandler(this.btnReprojectProject_Click);
    }

    private void btnReprojectProject_Click(object sender, EventArgs e)
    {
        // The main viewer's visible extent is saved here and restored in finally, on both success
        // and failure.
        TGIS_Extent visibleExtent = this.formMain.mapViewer.VisibleExtent;
        try
        {
            this.Enabled = false;
            AppHelpers.ShowWaitCursorOn(this.fromGIS);
            AppHelpers.ShowWaitCursorOn(this.toGIS);
            // Every project vector layer in the main viewer is rewritten into toGIS.CS. Layers
            // finished before a failure stay reprojected, because nothing is rolled back.
            for (int i = 0; i < this.formMain.mapViewer.Items.Count; i++)
            {
                PcswmmVectorLayer layer = this.formMain.mapViewer.Items[i] as PcswmmVectorLayer;
                if (layer != null)
                {
                    this.ReprojectLayer(layer, this.toGIS.CS);
                }
            }
            this.formMain.RefreshViewer();
            this.formMain.RefreshAttributesAsync();
            this.formMain.RefreshStatusSafe(true);
            this.Enabled = true;
            // The form closes only on success. On an exception the error is shown and the dialog
            // stays open.
            base.Close();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.formMain.mapViewer.VisibleExtent = visibleExtent;
            AppHelpers.ResetCursorOn(this.fromGIS);
            AppHelpers.ResetCursorOn(this.toGIS);
            this.Enabled = true;
        }
    }

    /// <summary>
    /// Rewrites one layer's geometry into targetSystem in two passes. The first pass transforms
    /// every shape's points while layer.CS still names the old system. The second pass assigns the
    /// new CS, writes the points back and resyncs the model objects. Returns at once if the systems
    /// already match.
    /// </summary>
    private void ReprojectLayer(PcswmmVectorLayer layer, TGIS_CSCoordinateSystem targetSystem)
    {
        if (targetSystem.IsSame(layer.CS))
        {
            return;
        }

        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        Dictionary<long, List<TGIS_Point>[]> dictionary = new Dictionary<long, List<TGIS_Point>[]>();
        // Total steps are twice the shape count because each shape advances the counter once per
        // pass; for example, 50 shapes give 100 steps.
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("4235"), layer.Name), shapeIds.Count * 2, false);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
            // This must run before layer.CS is replaced below, because layer.CS is read here as
            // the source system.
            this.TransformParts(parts, layer.CS, targetSystem);
            dictionary.Add(shapeIds[i], parts);
            progress.Increment(0);
        }
        int layerIndex = this.formMain.GetLayerNameIndex(layer.Name);
        bool isModelLayer = this.formMain.IsValidLayerType(layerIndex);
        bool isArmSubcatchments = !isModelLayer && layer.Name == "ARM Subcatchments";
        // The project list index equals the layer index under IsEpanetEngine and is shifted by
        // three otherwise.
        int listIndex = this.formMain.IsEpanetEngine() ? layerIndex : layerIndex + 3;
        TBaseProject project = this.formMain.GetActiveProject();
        // Coordinate decimals are adjusted only when the target is geographic, and only for the
        // named layer, enabled layer types or layers that pass IsKindZeroIndex. This happens
        // before the new CS is assigned.
        if(targetSystem is TGIS_CSGeographicCoordinateSystem)
        {
            if (isArmSubcatchments || this.formMain.IsLayerTypeEnabled(layerIndex) || this.formMain.IsKindZeroIndex(layerIndex))
            {
                VectorLayerExtensions.SetCoordinateDecimals(layer);
            }
        }
       
        layer.CS = targetSystem;
        foreach (KeyValuePair<long, List<TGIS_Point>[]> keyValuePair in dictionary)
        {
            TGIS_Shape shape = layer.GetShape(keyValuePair.Key);
            AppHelpers.SetShapeParts(shape, keyValuePair.Value);
            if (isModelLayer)
            {
                string value = AppHelpers.GetShapeFieldString(shape, "Name");
                TObject modelObject;
                // The shape's Name field is the lookup key. When it is missing, modelObject stays
                // null, none of the type checks below match, and only the shape geometry changes.
                project.Lists[listIndex].TryGetValue(value, out modelObject);
                TLink tlink = modelObject as TLink;
                if (tlink != null)
                {
                    // Links, nodes and subcatchments each refresh their own geometry from the
                    // rewritten shape; any other object type is left alone.
                    tlink.LoadVertices(shape);
                }
                else
                {
                    TBaseNode tbaseNode = modelObject as TBaseNode;
                    if (tbaseNode != null)
                    {
                        tbaseNode.SyncPositionFromShape(shape);
                    }
                    else
                    {
                        TSubcatch tsubcatch = modelObject as TSubcatch;
                        if (tsubcatch != null)
                        {
                            tsubcatch.LoadGeometry(shape);
                        }
                    }
                }
            }
            else
            {
                if (isArmSubcatchments)
                {
                    // The first point of the first part is read with the shape locked at
                    // projection level. It is then stored in the X and Y fields, rounded to each
                    // field's own decimal count.
                    shape.Lock(TGIS_Lock.Projection);
                    TGIS_Point point = shape.GetPoint(0, 0);
                    shape.Unlock();
                    try
                    {
                        shape.SetField("X", Math.Round(point.X, VectorLayerExtensions.GetFieldDecimals(shape.Layer, "X")));
                        shape.SetField("Y", Math.Round(point.Y, VectorLayerExtensions.GetFieldDecimals(shape.Layer, "Y")));
                    }
                    catch
                    {
                    }
                }
            }
            progress.Increment(0);
        }
        progress.Finish();
        // The extent is recalculated once, after all shapes have moved, so it matches the new
        // coordinates.
        layer.RecalcExtent();
    }

    /// <summary>
    /// Converts each point in place from sourceSystem into targetSystem, part by part; the part
    /// lists passed in are changed directly.
    /// </summary>
    private void TransformParts(List<TGIS_Point>[] parts, TGIS_CSCoordinateSystem sourceSystem, TGIS_CSCoordinateSystem targetSystem)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            for (int j = 0; j < parts[i].Count; j++)
            {
                parts[i][j] = targetSystem.FromCS(sourceSystem, parts[i][j]);
            }
        }
    }

    /// <summary>
    /// Paints the crosshair, or any painter stored in the viewer's Tag, over a finished map paint.
    /// Viewers with no painter in Tag are skipped, and errors are ignored so painting never fails.
    /// </summary>
    private void Viewer_AfterPaint(object sender, TGIS_PaintEventArgs e)
    {
        try
        {
            Control control = sender as Control;
            if (control != null)
            {
                IGraphicsPainter painter = control.Tag as IGraphicsPainter;
                if (painter != null)
                {
                    Graphics graphics = e.Graphics as Graphics;
                    painter.Paint(graphics);
                }
            }
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Exportable means a vector or grid layer that has a non-empty file path; null gives false.
    /// </summary>
    internal static bool IsExportableLayer(TGIS_Layer layer)
    {
        if (layer == null)
        {
            return false;
        }
        if ((layer is TGIS_LayerVector || TransectManager2.IsGridLayer(layer)) && !string.IsNullOrEmpty(layer.Path))
        {
            return true;
        }
        return false;
    }

    private void FormReproject_Shown(object sender, EventArgs e)
    {
        this.FillLayerList();
        this.Refresh();
        if (this.formMain.GetCurrentLayer() != null)
        {
            this.cmbLayer.DisplayText(this.formMain.GetCurrentLayer().Name);
        }
    }

    private void FillLayerList()
    {
        // The all-project-layers entry goes first, and only under one of the two engines. Without
        // either, projectLayersItem stays unset.
        if (this.formMain.IsSwmmEngine())
        {
            this.projectLayersItem = Localizer2.GetLocalizedString("1326");
            this.cmbLayer.items.Add(this.projectLayersItem);
        }
        else if (this.formMain.IsEpanetEngine())
        {
            this.projectLayersItem = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1326"), false);
            this.cmbLayer.items.Add(this.projectLayersItem);
        }
        for (int i = 0; i < this.formMain.mapViewer.Items.Count; i++)
        {
            // Only exportable layers are listed, so layers without a file path never appear.
            TGIS_Layer layer = (TGIS_Layer)this.formMain.mapViewer.Items[i];
            if (FormReproject.IsExportableLayer(layer))
            {
                this.cmbLayer.items.Add(layer.Name);
            }
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    private void btnSaveFile_Click(object sender, EventArgs e)
    {
        // Restricted licenses get a message and no export.
        if (this.formMain.GetLicense().IsRestricted())
        {
            this.formMain.GetLicense().ShowRestrictionMessage();
            return;
        }
        // Does nothing until a layer has been loaded into the destination viewer; the first item
        // there is the one exported.
        if (!this.toGIS.IsEmpty && this.toGIS.Items.Count != 0)
        {
            SaveFileDialog saveFileDialog = null;
            try
            {
                this.Enabled = false;
                AppHelpers.ShowWaitCursorOn(this.fromGIS);
                AppHelpers.ShowWaitCursorOn(this.toGIS);
                TGIS_Layer layer = (TGIS_Layer)this.toGIS.Items[0];
                saveFileDialog = new SaveFileDialog();
                if (layer is TGIS_LayerVector)
                {
                    saveFileDialog.Filter = "ArcView Shape Files (*.shp)|*.shp";
                }
                else
                {
                    if (!TransectManager2.IsGridLayer(layer))
                    {
                        // Neither vector nor grid: this returns, but finally still disposes the
                        // dialog and restores the cursors and the form.
                        return;
                    }
                    saveFileDialog.Filter = "Arcinfo ASCII Grid (*.GRD)|*.GRD|Arcinfo Float Binary Grid(*.FLT)|*.FLT";
                    // FilterIndex is 1-based, so 2 preselects the binary grid filter.
                    saveFileDialog.FilterIndex = 2;
                }
                saveFileDialog.Title = Localizer2.GetLocalizedString("1137");
                saveFileDialog.AddExtension = true;
                // Folder slot 17 is read here and written back with the chosen file's folder after
                // a save.
                saveFileDialog.InitialDirectory = this.formMain.GetSettings().GetFolder(17);
                saveFileDialog.FileName = layer.Name;
                if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
                {
                    string fileName = saveFileDialog.FileName;
                    this.formMain.GetSettings().SetFolder(17, Path.GetDirectoryName(fileName));
                    if (layer is TGIS_LayerVector)
                    {
                        this.ExportVectorLayer(layer, fileName);
                    }
                    else if (TransectManager2.IsGridLayer(layer))
                    {
                        this.ExportGrid(fileName);
                    }
                    // The exported file is added to the main map as a new layer.
                    this.formMain.AddLayerFromPath(fileName, true);
                }
            }
            catch (Exception exception)
            {
                FormMessage.ShowTextWithIcon(exception.Message, MessageBoxIcon.Hand);
            }
            finally
            {
                if (saveFileDialog != null)
                {
                    saveFileDialog.Dispose();
                    saveFileDialog = null;
                }
                AppHelpers.ResetCursorOn(this.fromGIS);
                AppHelpers.ResetCursorOn(this.toGIS);
                this.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Renders the destination viewer's first layer, as a pixel layer, to an image at its projected
    /// extent, keeping its pixel width and height, at 96 dpi. It also writes a properties file
    /// named by appending .ini to the full path, for example dem.flt gives dem.flt.ini.
    /// </summary>
    private void ExportGrid(string path)
    {
        TGIS_LayerPixel pixelLayer = (TGIS_LayerPixel)this.toGIS.Items[0];
        TGIS_Extent projectedExtent = pixelLayer.ProjectedExtent;
        new ImageExporter(this.toGIS).ExportLayerToImage(path, projectedExtent, pixelLayer.BitWidth, pixelLayer.BitHeight, 96, 0, false);
        ProjectFile.WriteLayerPropertiesFile(pixelLayer, path + ".ini");
    }

    private void ExportVectorLayer(TGIS_Layer layer, string path)
    {
        if (layer != null && layer is TGIS_LayerVector)
        {
            TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
            // A layer with unsaved edits asks first. No cancels the export; Yes opens the layer
            // properties before the import continues.
            if (vectorLayer.MustSave())
            {
                if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("716"), vectorLayer.Name), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
                {
                    return;
                }
                this.formMain.OpenLayerProperties();
            }
            TGIS_LayerSHP shpLayer = new TGIS_LayerSHP();
            shpLayer.Path = path;
            shpLayer.CS = this.toGIS.CS;
            // The new shapefile takes the destination viewer's CS and imports the preview layer's
            // shapes from a whole-world extent.
            shpLayer.ImportLayer(vectorLayer, TGIS_Utils.GisWholeWorld(), TGIS_ShapeType.Unknown, "", false);
            // The same-named layer is looked up in the main viewer, not the preview, to find its
            // original file.
            vectorLayer = (TGIS_LayerVector)this.formMain.mapViewer.Get(layer.Name);
            FileType fileType;
            if (this.formMain.TryGetFileType(vectorLayer, out fileType) && fileType != null)
            {
                string filePath = fileType.FilePath;
                if (File.Exists(filePath))
                {
                    string extension = Path.GetExtension(filePath);
                    string destFileName = Path.ChangeExtension(path, extension);
                    // The original file is copied beside the export under its own extension,
                    // overwriting any existing file; for example, path out.shp and a source a.ext
                    // give out.ext.
                    File.Copy(filePath, destFileName, true);
                }
            }
            ProjectFile.WriteLayerPropertiesFile(layer, path + ".ini");
        }
    }

    private void ActivateLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        // Reads the first point of the first shape and discards it before making sure the layer is
        // active.
        TGIS_Shape shape = layer.FindFirst(TGIS_Utils.GisWholeWorld());
        if (shape != null)
        {
            shape.GetPoint(0, 0);
        }
        if (!layer.Active)
        {
            layer.Active = true;
        }
    }

    /// <summary>
    /// Maps the pointer position in the destination viewer to map coordinates, crosshairs it there,
    /// converts it from targetCS into sourceCS and crosshairs the source viewer. Errors go to the
    /// console only.
    /// </summary>
    private void toGIS_MouseMove(object sender, MouseEventArgs e)
    {
        if (this.toGIS.IsEmpty)
        {
            return;
        }
        try
        {
            TGIS_Point point = this.toGIS.ScreenToMap(new Point(e.X, e.Y));
            this.ShowCrosshair(this.toGIS, point);
            point = this.targetCS.ToCS(this.sourceCS, point);
            this.ShowCrosshair(this.fromGIS, point);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void ShowCrosshair(TGIS_ViewerWnd viewer, TGIS_Point point)
    {
        // Points outside the viewer's visible extent draw no crosshair and leave the coordinate
        // label unchanged.
        if (!TGIS_Utils.GisIsPointInsideExtent(point, viewer.VisibleExtent))
        {
            return;
        }
        // Both viewers share one painter instance. Its center and viewer are set right before this
        // viewer's Refresh, so the repaint uses this call's values.
        CrosshairPainter.Instance.Center = point;
        CrosshairPainter.Instance.Viewer = viewer;
        viewer.Tag = CrosshairPainter.Instance;
        viewer.Refresh();
        if (viewer == this.fromGIS)
        {
            this.lblSrc.Text = string.Format(Localizer2.GetLocalizedString("1138"), point.X, point.Y);
            return;
        }
        this.lblDst.Text = string.Format(Localizer2.GetLocalizedString("1138"), point.X, point.Y);
    }

    /// <summary>
    /// Mirror of toGIS_MouseMove: the source point is converted from sourceCS into targetCS for the
    /// destination viewer.
    /// </summary>
    private void fromGIS_MouseMove(object sender, MouseEventArgs e)
    {
        if (this.fromGIS.IsEmpty)
        {
            return;
        }
        try
        {
            TGIS_Point point = this.fromGIS.ScreenToMap(new Point(e.X, e.Y));
            this.ShowCrosshair(this.fromGIS, point);
            point = this.sourceCS.ToCS(this.targetCS, point);
            this.ShowCrosshair(this.toGIS, point);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds both previews for the new selection. The whole project uses the layer named
    /// ObjectTypeNames[1] to represent it, for the CS and for naming. Any other entry uses the
    /// layer with that name. Both viewers and targetCS start at the layer's own CS.
    /// </summary>
    private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        TGIS_Layer layer = null;
        bool allProjectLayers = false;
        try
        {
            this.sourceCS = new TGIS_CSUnknownCoordinateSystem();
            if (this.cmbLayer.SelectedIndex() >= 0)
            {
                this.cmbLayer.items.SetSelected(this.cmbLayer.SelectedIndex());
                if (this.cmbLayer.Text == this.projectLayersItem)
                {
                    layer = VectorLayerExtensions.FindLayerByName(this.formMain.mapViewer, AppConstants.ObjectTypeNames[1]);
                    allProjectLayers = true;
                    this.btnReprojectProject.Visible = true;
                    this.btnSaveFile.Visible = false;
                }
                else
                {
                    layer = VectorLayerExtensions.FindLayerByName(this.formMain.mapViewer, this.cmbLayer.Text);
                    this.btnReprojectProject.Visible = false;
                    this.btnSaveFile.Visible = true;
                }
                // A layer with no CS keeps the unknown system set at the start of this method.
                if (layer != null && layer.CS != null)
                {
                    this.sourceCS = layer.CS;
                }
            }
            // Both viewers are emptied first, so a failed or empty selection leaves no stale
            // preview.
            this.fromGIS.Close();
            this.toGIS.Close();
            if (layer == null)
            {
                this.txtLyrCS.Text = null;
                this.txtLyrCS2.Text = null;
                this.btnSaveFile.Enabled = false;
            }
            else
            {
                this.fromGIS.CS = this.sourceCS;
                this.txtLyrCS.Text = this.formMain.FormatCsStatus(this.sourceCS);
                this.txtLyrCS2.Text = this.formMain.FormatCsStatus(this.sourceCS);
                this.toGIS.CS = this.sourceCS;
                // Until btnSet2 is used, source and target are the same system, so the pointer
                // mapping is identity.
                this.targetCS = this.sourceCS;
                string sourcePath = VectorLayerExtensions.GetLayerSourcePath(layer, true);
                string layerName = layer.Name;
                bool gpkgLoaded = false;
                // Each viewer gets its own separately created layer instance. GeoPackage layers
                // are reopened by table name, which also becomes the name used for lookup below.
                if (VectorLayerExtensions.IsGpkgTableLayer(layer))
                {
                    TGIS_LayerSqlGpkgSqlite gpkgLayer = layer as TGIS_LayerSqlGpkgSqlite;
                    if (gpkgLayer != null)
                    {
                        layerName = gpkgLayer.Table;
                        layer = GpkgLayerImporter.CreateGpkgLayer(sourcePath, layerName, null);
                        this.fromGIS.Add(layer);
                        layer = GpkgLayerImporter.CreateGpkgLayer(sourcePath, layerName, null);
                        this.toGIS.Add(layer);
                        gpkgLoaded = true;
                    }
                }
                if (!gpkgLoaded)
                {
                    PcswmmVectorLayer projectLayer = layer as PcswmmVectorLayer;
                    if (projectLayer != null)
                    {
                        if (allProjectLayers)
                        {
                            // In project mode, every project vector layer is copied into both
                            // viewers, not just the representative one.
                            for (int i = 0; i < this.formMain.mapViewer.Items.Count; i++)
                            {
                                PcswmmVectorLayer otherLayer = this.formMain.mapViewer.Items[i] as PcswmmVectorLayer;
                                if (otherLayer != null)
                                {
                                    this.CopyProjectLayer(otherLayer, this.fromGIS);
                                    this.CopyProjectLayer(otherLayer, this.toGIS);
                                }
                            }
                        }
                        else
                        {
                            this.CopyProjectLayer(projectLayer, this.fromGIS);
                            this.CopyProjectLayer(projectLayer, this.toGIS);
                        }
                    }
                    else
                    {
                        layer = TGIS_Utils.GisCreateLayer(layerName, sourcePath);
                        this.fromGIS.Add(layer);
                        layer = TGIS_Utils.GisCreateLayer(layerName, sourcePath);
                        this.toGIS.Add(layer);
                    }
                }
                // Only the layer named layerName gets the CS and activation here; in project mode
                // the other copied layers keep whatever CS they already have.
                this.PrepareSourceLayer(layerName, this.sourceCS);
                this.PrepareTargetLayer(layerName, this.sourceCS);
                this.fromGIS.FullExtent();
                ViewerExtensions.InvalidateMapSafe(this.fromGIS);
                this.toGIS.FullExtent();
                ViewerExtensions.InvalidateMapSafe(this.toGIS);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Adds an empty vector layer with the project layer's name, then fetches it back from the
    /// viewer by that name and fills it through ExportToLayer.
    /// </summary>
    private void CopyProjectLayer(PcswmmVectorLayer projectLayer, TGIS_ViewerWnd viewer)
    {
        TGIS_LayerVector vectorLayer = new TGIS_LayerVector();
        vectorLayer.Name = projectLayer.Name;
        viewer.Add(vectorLayer);
        projectLayer.ExportToLayer((TGIS_LayerVector)viewer.Get(vectorLayer.Name));
    }

    /// <summary>
    /// Assigns the CS to the destination viewer's copy and makes sure that copy is active.
    /// </summary>
    private void PrepareTargetLayer(string layerName, TGIS_CSCoordinateSystem coordinateSystem)
    {
        TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.toGIS, layerName);
        layer.CS = coordinateSystem;
        if (!layer.Active)
        {
            layer.Active = true;
        }
    }

    /// <summary>
    /// Assigns the CS to the source viewer's copy; vector copies also go through ActivateLayer.
    /// </summary>
    private void PrepareSourceLayer(string layerName, TGIS_CSCoordinateSystem coordinateSystem)
    {
        TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.fromGIS, layerName);
        layer.CS = coordinateSystem;
        if (layer is TGIS_LayerVector)
        {
            this.ActivateLayer((TGIS_LayerVector)layer);
        }
    }

    /// <summary>
    /// Replaces the source system. selectedSystem is read before the dialog is disposed.
    /// </summary>
    private void btnSet_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.fromGIS.Items.Count == 0)
            {
                return;
            }
            FormCS formCS = new FormCS(this.formMain, this.sourceCS, false);
            DialogResult dialogResult = formCS.ShowDialog();
            TGIS_CSCoordinateSystem selectedSystem = formCS.selectedSystem;
            formCS.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                this.fromGIS.CS = selectedSystem;
                this.sourceCS = selectedSystem;
                this.txtLyrCS.Text = this.formMain.GetCsDescription(this.sourceCS);
                // Only layers without a usable CS take the new system, in both viewers, matched by
                // name. Layers with a known CS keep it, and toGIS.CS is not changed.
                for (int i = 0; i < this.fromGIS.Items.Count; i++)
                {
                    TGIS_Layer layer = (TGIS_Layer)this.fromGIS.Items[i];
                    if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
                    {
                        layer.CS = selectedSystem;
                        layer = VectorLayerExtensions.FindLayerByName(this.toGIS, layer.Name);
                        layer.CS = selectedSystem;
                    }
                }
                this.fromGIS.FullExtent();
                ViewerExtensions.InvalidateMapSafe(this.fromGIS);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Replaces the destination system for the viewer, for targetCS and for any later export or
    /// project reprojection. It is refused with a message while the source system is still unknown,
    /// because there would be nothing to convert from.
    /// </summary>
    private void btnSet2_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.toGIS.Items.Count == 0)
            {
                return;
            }
            if (this.sourceCS != null && !(this.sourceCS is TGIS_CSUnknownCoordinateSystem))
            {
                FormCS formCS = new FormCS(this.formMain, this.targetCS, false);
                DialogResult dialogResult = formCS.ShowDialog();
                TGIS_CSCoordinateSystem selectedSystem = formCS.selectedSystem;
                formCS.Dispose();
                if (dialogResult == DialogResult.OK)
                {
                    // Only the viewer's CS changes; the layer copies in toGIS keep their own CS,
                    // so the view shows them in the new system.
                    this.toGIS.CS = selectedSystem;
                    this.toGIS.FullExtent();
                    this.txtLyrCS2.Text = this.formMain.GetCsDescription(selectedSystem);
                    this.targetCS = selectedSystem;
                    ViewerExtensions.InvalidateMapSafe(this.toGIS);
                }
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1139"), MessageBoxIcon.Hand);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
    /// <summary>
    /// Releases the designer components, then the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Both viewers start with one shared unknown coordinate system and sit at the same position,
    /// each inside its own group box. Label and button texts set here are replaced by localized
    /// strings in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem unknownCS = new TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem();
        this.lblSrc = new System.Windows.Forms.Label();
        this.txtLyrCS = new CaptionTextBox();
        this.lblDst = new System.Windows.Forms.Label();
        this.txtLyrCS2 = new CaptionTextBox();
        this.lblErr = new System.Windows.Forms.Label();
        this.nGroupBox1 = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.btnSet = new Nevron.UI.WinForm.Controls.NButton();
        this.fromGIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
        this.cmbLayer = new ItemGridControl();
        this.label8 = new System.Windows.Forms.Label();
        this.label12 = new System.Windows.Forms.Label();
        this.nGroupBox2 = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.btnSet2 = new Nevron.UI.WinForm.Controls.NButton();
        this.toGIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
        this.label1 = new System.Windows.Forms.Label();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.btnSaveFile = new Nevron.UI.WinForm.Controls.NButton();
        this.nGroupBox1.SuspendLayout();
        this.nGroupBox2.SuspendLayout();
        this.SuspendLayout();
        // toGIS
        this.toGIS.BackColor = System.Drawing.SystemColors.Window;
        this.toGIS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        unknownCS.DescriptionEx = null;
        unknownCS.ReversedCoordinates = false;
        this.toGIS.CS = unknownCS;
        this.toGIS.Cursor = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForDrag = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForEdit = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForSelect = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForUserDefined = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForZoom = System.Windows.Forms.Cursors.Default;
        this.toGIS.CursorForZoomEx = System.Windows.Forms.Cursors.Default;
        this.toGIS.Location = new System.Drawing.Point(9, 107);
        this.toGIS.MultiUserMode = TatukGIS.NDK.TGIS_MultiUser.Default;
        this.toGIS.Name = "toGIS";
        this.toGIS.RotationAngle = 0D;
        this.toGIS.ScaleAsFloat = 1D;
        this.toGIS.ScaleAsText = "1:1";
        this.toGIS.SelectionColor = System.Drawing.Color.White;
        this.toGIS.Size = new System.Drawing.Size(303, 206);
        this.toGIS.TabIndex = 10;
        this.toGIS.TemporaryScaleInternal = 0D;
        this.toGIS.View3D = false;
        this.toGIS.MouseMove += new System.Windows.Forms.MouseEventHandler(this.toGIS_MouseMove);
        // nGroupBox1
        this.nGroupBox1.Controls.Add(this.btnSet);
        this.nGroupBox1.Controls.Add(this.lblSrc);
        this.nGroupBox1.Controls.Add(this.fromGIS);
        this.nGroupBox1.Controls.Add(this.txtLyrCS);
        this.nGroupBox1.Controls.Add(this.cmbLayer);
        this.nGroupBox1.Controls.Add(this.label8);
        this.nGroupBox1.Controls.Add(this.label12);
        this.nGroupBox1.ImageIndex = 0;
        this.nGroupBox1.Location = new System.Drawing.Point(12, 12);
        this.nGroupBox1.Name = "nGroupBox1";
        this.nGroupBox1.Size = new System.Drawing.Size(318, 332);
        this.nGroupBox1.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Alternate;
        this.nGroupBox1.TabIndex = 1;
        this.nGroupBox1.TabStop = false;
        this.nGroupBox1.Text = "From";
        // btnSet
        this.btnSet.Location = new System.Drawing.Point(237, 72);
        this.btnSet.Name = "btnSet";
        this.btnSet.Size = new System.Drawing.Size(75, 23);
        this.btnSet.TabIndex = 6;
        this.btnSet.Text = "Set...";
        this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
        // lblSrc
        this.lblSrc.AutoSize = true;
        this.lblSrc.Location = new System.Drawing.Point(6, 316);
        this.lblSrc.Name = "lblSrc";
        this.lblSrc.Size = new System.Drawing.Size(21, 13);
        this.lblSrc.TabIndex = 74;
        this.lblSrc.Text = "XY";
        // fromGIS
        this.fromGIS.BackColor = System.Drawing.SystemColors.Window;
        this.fromGIS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.fromGIS.CS = unknownCS;
        this.fromGIS.Cursor = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForDrag = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForEdit = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForSelect = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForUserDefined = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForZoom = System.Windows.Forms.Cursors.Default;
        this.fromGIS.CursorForZoomEx = System.Windows.Forms.Cursors.Default;
        this.fromGIS.Location = new System.Drawing.Point(9, 107);
        this.fromGIS.MultiUserMode = TatukGIS.NDK.TGIS_MultiUser.Default;
        this.fromGIS.Name = "fromGIS";
        this.fromGIS.RotationAngle = 0D;
        this.fromGIS.ScaleAsFloat = 1D;
        this.fromGIS.ScaleAsText = "1:1";
        this.fromGIS.SelectionColor = System.Drawing.Color.White;
        this.fromGIS.Size = new System.Drawing.Size(303, 206);
        this.fromGIS.TabIndex = 9;
        this.fromGIS.TemporaryScaleInternal = 0D;
        this.fromGIS.View3D = false;
        this.fromGIS.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fromGIS_MouseMove);
        // txtLyrCS
        this.txtLyrCS.Location = new System.Drawing.Point(9, 75);
        this.txtLyrCS.Name = "txtLyrCS";
        this.txtLyrCS.Size = new System.Drawing.Size(222, 18);
        this.txtLyrCS.TabIndex = 5;
        // cmbLayer
        this.cmbLayer.Caption(null);
        this.cmbLayer.PopupWidth(303);
        this.cmbLayer.IsActive(true);
        this.cmbLayer.Location = new System.Drawing.Point(9, 31);
        this.cmbLayer.Name = "cmbLayer";
        this.cmbLayer.Size = new System.Drawing.Size(303, 20);
        this.cmbLayer.TabIndex = 3;
        this.cmbLayer.SelectedIndexChanged(new System.EventHandler(this.cmbLayer_SelectedIndexChanged));
        // label8
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(6, 16);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(36, 13);
        this.label8.TabIndex = 50;
        this.label8.Text = "Layer:";
        // label12
        this.label12.AutoSize = true;
        this.label12.Location = new System.Drawing.Point(6, 56);
        this.label12.Name = "label12";
        this.label12.Size = new System.Drawing.Size(124, 13);
        this.label12.TabIndex = 55;
        this.label12.Text = "Layer coordinate system:";
        // nGroupBox2
        this.nGroupBox2.Controls.Add(this.btnSet2);
        this.nGroupBox2.Controls.Add(this.lblDst);
        this.nGroupBox2.Controls.Add(this.txtLyrCS2);
        this.nGroupBox2.Controls.Add(this.label1);
        this.nGroupBox2.Controls.Add(this.toGIS);
        this.nGroupBox2.ImageIndex = 0;
        this.nGroupBox2.Location = new System.Drawing.Point(338, 12);
        this.nGroupBox2.Name = "nGroupBox2";
        this.nGroupBox2.Size = new System.Drawing.Size(318, 332);
        this.nGroupBox2.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Alternate;
        this.nGroupBox2.TabIndex = 2;
        this.nGroupBox2.TabStop = false;
        this.nGroupBox2.Text = "To";
        // btnSet2
        this.btnSet2.Location = new System.Drawing.Point(237, 72);
        this.btnSet2.Name = "btnSet2";
        this.btnSet2.Size = new System.Drawing.Size(75, 23);
        this.btnSet2.TabIndex = 8;
        this.btnSet2.Text = "Set...";
        this.btnSet2.Click += new System.EventHandler(this.btnSet2_Click);
        // lblDst
        this.lblDst.AutoSize = true;
        this.lblDst.Location = new System.Drawing.Point(6, 316);
        this.lblDst.Name = "lblDst";
        this.lblDst.Size = new System.Drawing.Size(21, 13);
        this.lblDst.TabIndex = 75;
        this.lblDst.Text = "XY";
        // txtLyrCS2
        this.txtLyrCS2.Location = new System.Drawing.Point(9, 75);
        this.txtLyrCS2.Name = "txtLyrCS2";
        this.txtLyrCS2.Size = new System.Drawing.Size(222, 18);
        this.txtLyrCS2.TabIndex = 7;
        // label1
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(6, 56);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(176, 13);
        this.label1.TabIndex = 77;
        this.label1.Text = "Destination layer coordinate system:";
        // btnClose
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(581, 350);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 13;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        // btnSaveFile
        this.btnSaveFile.Location = new System.Drawing.Point(500, 350);
        this.btnSaveFile.Name = "btnSaveFile";
        this.btnSaveFile.Size = new System.Drawing.Size(75, 23);
        this.btnSaveFile.TabIndex = 12;
        this.btnSaveFile.Text = "&Save as...";
        this.btnSaveFile.Click += new System.EventHandler(this.btnSaveFile_Click);
        // lblErr
        this.lblErr.AutoSize = true;
        this.lblErr.ForeColor = System.Drawing.Color.Red;
        this.lblErr.Location = new System.Drawing.Point(12, 350);
        this.lblErr.Name = "lblErr";
        this.lblErr.Size = new System.Drawing.Size(20, 13);
        this.lblErr.TabIndex = 73;
        this.lblErr.Text = "Err";
        // FormReproject
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnClose;
        this.ClientSize = new System.Drawing.Size(668, 385);
        this.Controls.Add(this.lblErr);
        this.Controls.Add(this.nGroupBox2);
        this.Controls.Add(this.nGroupBox1);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnSaveFile);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormReproject";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Layer Reproject";
        this.nGroupBox1.ResumeLayout(false);
        this.nGroupBox1.PerformLayout();
        this.nGroupBox2.ResumeLayout(false);
        this.nGroupBox2.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
