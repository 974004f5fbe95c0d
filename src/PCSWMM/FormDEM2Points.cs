/*
 * Samples every cell of a chosen DEM pixel layer that holds data into 3D points (cell position as
 * X and Y, cell value as Z) and sends them to a space-separated text file, a CSV file or an
 * existing point layer. The output list always starts with the two file choices, added in the Load
 * handler, followed by the project's point layers, so the selected index decides the path through
 * btnCreate_Click, ExportPoints and the writer or layer routine. SamplePoints fills one list per
 * raster column in parallel while pumping the UI, and each consumer empties the lists as it goes.
 * Static fields carry the last choices from FormClosing into the next dialog's RestoreSettings.
 */
namespace PCSWMM;

using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormDEM2Points : HelpAwareForm
{
    private IContainer components;

    private ItemGridControl cmbElev;

    private Label lblElev;

    private StyledToolbar barPoint;

    private NCommand optionsPopupCommand;

    private Label lblTitle;

    private Label lblNote;

    private ItemGridControl cmbDEM;

    private Label lblDEMLayer;

    private StyledToolbar barDEM;

    private NCommand pageCommandOne;

    private Label lblPoints;

    /// <summary>
    /// Position of the text-file entry in cmbPointsLyr; it holds only because the Load handler adds
    /// this entry first.
    /// </summary>
    private const int TextFileIndex = 0;

    /// <summary>
    /// Position of the CSV entry, added second; any index above this one names a point layer.
    /// </summary>
    private const int CsvFileIndex = 1;

    /// <summary>
    /// The static "last" fields are shared by every instance for the life of the process and
    /// survive between openings of the dialog.
    /// </summary>
    private static string lastDemLayer;

    private static string lastPointsLayer;

    private static int lastElevIndex;

    private NButton btnCancel;

    private NButton btnCreate;

    private static bool lastDeleteExisting = true;

    private NCheckBox chkDeleteExistingPoints;

    private ItemGridControl cmbPointsLyr;

    private Label lblSaveAs;

    private CaptionTextBox txtFilePath;

    private StyledToolbar barFilePath;

    private NCommand pageCommandTwo;

    private Label lblNumPoints;

    private static string lastFilePath;

    private FormMain formMain;

    public FormDEM2Points()
    {
        HelpTopic = 63;
        InitializeComponent();
        lblNumPoints.Text = string.Empty;
        lblTitle.Text = Localizer2.GetLocalizedString("9137");
        lblNote.Text = Localizer2.GetLocalizedString("9138");
        lblDEMLayer.Text = Localizer2.GetLocalizedString("6683") + AppConstants.ColonSeparator();
        lblElev.Text = Localizer2.GetLocalizedString("9139") + AppConstants.ColonSeparator();
        lblPoints.Text = Localizer2.GetLocalizedString("1712");
        chkDeleteExistingPoints.Text = Localizer2.GetLocalizedString("9140");
        btnCreate.Text = Localizer2.GetLocalizedString("9141");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9142");
        pageCommandOne.Properties.Text = optionsPopupCommand.Properties.Text;
        pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("6682");
        NCommand newLayerCommand = new NCommand();
        newLayerCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        newLayerCommand.Properties.Text = Localizer2.GetLocalizedString("220");
        newLayerCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9143");
        newLayerCommand.Click += newPointsLayer_Click;
        barPoint.Commands.Add(newLayerCommand);
        // Each change of DEM refreshes the cell-count label above the DEM list.
        cmbDEM.SelectedIndexChanged(UpdatePointCount);
        Text = lblTitle.Text;
        formMain = global::AppContext.MainForm;
        base.Owner = formMain;
        LayoutHelpers.AlignRightOf(barDEM, cmbDEM);
        LayoutHelpers.AlignRightOf(barPoint, cmbPointsLyr);
        // ConfigureDialog, then FitClientToButton, then the width check: the Create button is
        // measured only after its localized text has been set above.
        AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, FormMain.ApplyButtonTheme);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }

        LayoutHelpers.FitClientToButton(btnCancel, this);
        // Text width plus 18 pixels of padding; for example, 80 px of text needs 98 px, which is
        // more than the designer's 75, so with Cancel at X=485 the button moves to X=485-6-98=381.
        int requiredWidth = AppHelpers.MeasureTextWidth(btnCreate.Text, btnCreate.Font) + 18;
        if (requiredWidth > btnCreate.Width)
        {
            btnCreate.Width = requiredWidth;
            btnCreate.Location = new Point(btnCancel.Location.X - 6 - requiredWidth, btnCancel.Location.Y);
        }

        // The Save-as controls take the place of the elevation row, which is hidden whenever a
        // file output is chosen.
        LayoutSaveAsControls();
        attachEventHandlers();
    }

    /// <summary>
    /// Any failure here is swallowed, so a bad or missing layer leaves the previous count on
    /// screen.
    /// </summary>
    private void UpdatePointCount(object sender, EventArgs e)
    {
        try
        {
            if (cmbDEM.SelectedIndex() >= 0)
            {
                TGIS_LayerPixel demLayer = formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text) as TGIS_LayerPixel;
                if (demLayer != null)
                {
                    lblNumPoints.Text = FormatPointCount(demLayer);
                    // Right-aligns the label with the DEM list: the label's right edge lands 5 px
                    // past the list's right edge.
                    lblNumPoints.Location = new Point(cmbDEM.Bounds.Right - lblNumPoints.Width + 5, lblNumPoints.Location.Y);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Counts every raster cell, including NoData cells, so this shows an upper bound on the points
    /// produced; e.g. 1000×2000 gives "2,000,000".
    /// </summary>
    private string FormatPointCount(TGIS_LayerPixel demLayer)
    {
        int cellCount = demLayer.BitWidth * demLayer.BitHeight;
        string format = "#,##0";
        return string.Format(Localizer2.GetLocalizedString("10124"), cellCount.ToString(format));
    }

    private string DescribeCellCount(TGIS_LayerPixel demLayer)
    {
        int cellCount = demLayer.BitWidth * demLayer.BitHeight;
        return DescribePointCount(cellCount);
    }

    private string DescribePointCount(int count)
    {
        string format = "#,##0";
        return count.ToString(format) + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("684").ToLower();
    }

    /// <summary>
    /// Sums the sizes of the non-null lists into total and also returns the same number as display
    /// text; the progress counter in AddPointsToLayer relies on that total.
    /// </summary>
    private string DescribeTotalPoints(List<TGIS_Point3D>[] points, out int total)
    {
        total = 0;
        for (int i = 0; i < points.Length; i++)
        {
            if (points[i] != null && points[i].Count != 0)
            {
                total += points[i].Count;
            }
        }

        return DescribePointCount(total);
    }

    private void LayoutSaveAsControls()
    {
        lblSaveAs.Text = Localizer2.GetLocalizedString("5799") + AppConstants.ColonSeparator();
        lblSaveAs.Location = lblElev.Location;
        txtFilePath.Location = cmbElev.Location;
        txtFilePath.Size = cmbPointsLyr.Size;
        LayoutHelpers.AlignRightOf(barFilePath, txtFilePath);
    }

    protected override void attachEventHandlers()
    {
        Load += FormDEM2Points_Load;
        FormClosing += FormDEM2Points_FormClosing;
        optionsPopupCommand.Click += optionsPopupCommand_Click;
        pageCommandOne.Click += pageCommandOne_Click;
        btnCreate.Click += btnCreate_Click;
        cmbPointsLyr.SelectedIndexChanged(OnOutputTargetChanged);
        pageCommandTwo.Click += pageCommandTwo_Click;
    }

    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        string filter;
        // Index 0 is the text-file target; every other index, including CSV, uses the second
        // filter.
        if (cmbPointsLyr.SelectedIndex() == 0)
        {
            filter = Localizer2.GetLocalizedString("9925");
        }
        else
        {
            filter = Localizer2.GetLocalizedString("6174");
        }

        if (TryPickSaveFile(filter, out var fileName))
        {
            txtFilePath.Text = fileName;
        }
    }

    private bool TryPickSaveFile(string filter, out string fileName)
    {
        SaveFileDialog saveFileDialog = null;
        fileName = null;
        try
        {
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = filter;
            saveFileDialog.AddExtension = true;
            // A new TopMost form is used as the owner so the save dialog opens above other
            // windows.
            if (saveFileDialog.ShowDialog(new Form()
            {
                TopMost = true
            }) == DialogResult.OK)
            {
                fileName = saveFileDialog.FileName;
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            // Errors are reported to the user and treated like a cancel, so the caller keeps the
            // old path.
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            saveFileDialog?.Dispose();
        }
    }

    /// <summary>
    /// Saves the choices into the static fields so the next dialog can restore them in
    /// RestoreSettings.
    /// </summary>
    private void FormDEM2Points_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastDemLayer = cmbDEM.Text;
        lastPointsLayer = cmbPointsLyr.Text;
        lastElevIndex = cmbElev.SelectedIndex();
        lastDeleteExisting = chkDeleteExistingPoints.Checked;
        lastFilePath = txtFilePath.Text;
    }

    private void FormDEM2Points_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // These two file entries must be added before any layer so their positions match
        // TextFileIndex and CsvFileIndex.
        cmbPointsLyr.items.AddText(Localizer2.GetLocalizedString("9926"));
        cmbPointsLyr.items.AddText(Localizer2.GetLocalizedString("9927"));
        for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
            // Skips layers with no path and layers whose names IsKnownLayerName accepts; neither
            // kind is offered as source or target.
            if (string.IsNullOrEmpty(layer.Path) || formMain.IsKnownLayerName(layer.Name))
            {
                continue;
            }

            if (layer is TGIS_LayerVector)
            {
                TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
                // Only vector layers whose default shape type is Point become targets; other
                // vector types are left out.
                if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Point)
                {
                    cmbPointsLyr.items.AddText(((TGIS_Layer)vectorLayer).Name);
                }
            }
            else if (TransectManager2.IsGridLayer(layer))
            {
                cmbDEM.items.AddText(layer.Name);
            }
        }

        RestoreSettings();
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    /// <summary>
    /// The output target is chosen before the elevation index and file path are restored: if
    /// selecting it raises OnOutputTargetChanged, that handler refills cmbElev and clears
    /// txtFilePath, which would undo values set earlier.
    /// </summary>
    private void RestoreSettings()
    {
        FormDelineation.SelectLayer(cmbDEM, lastDemLayer);
        cmbPointsLyr.DisplayText(lastPointsLayer);
        cmbElev.SelectedIndex(lastElevIndex);
        chkDeleteExistingPoints.Checked = lastDeleteExisting;
        txtFilePath.Text = lastFilePath;
        // On the first opening there is no saved layer name, so the text-file entry is the default
        // target.
        if (cmbPointsLyr.SelectedIndex() < 0)
        {
            cmbPointsLyr.SelectedIndex(0);
        }
    }

    /// <summary>
    /// Switches the dialog between file mode (Save-as path shown) and layer mode (elevation
    /// attribute and delete checkbox shown).
    /// </summary>
    private void OnOutputTargetChanged(object sender, EventArgs e)
    {
        if (cmbPointsLyr.SelectedIndex() < 0)
        {
            return;
        }

        bool isFileOutput = cmbPointsLyr.SelectedIndex() == TextFileIndex || cmbPointsLyr.SelectedIndex() == CsvFileIndex;
        Label label = lblElev;
        bool shown;
        chkDeleteExistingPoints.Visible = shown = (cmbElev.Visible = !isFileOutput);
        label.Visible = shown;
        lblSaveAs.Visible = shown = (txtFilePath.Visible = (barFilePath.Visible = isFileOutput));
        // Every change of target clears the file path, so a path picked with one filter is not
        // reused for the other format.
        txtFilePath.Text = string.Empty;
        if (cmbPointsLyr.SelectedIndex() > CsvFileIndex)
        {
            // For a layer target, the elevation list is refilled with that layer's attributes.
            FormDEMelev.FillAttributeCombo(cmbPointsLyr.Text, cmbElev, true, false);
        }
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        if (!ValidateInputs())
        {
            return;
        }

        ViewStateSnapshot viewState = new ViewStateSnapshot();
        try
        {
            // The form is disabled during the run while Cancel stays enabled; the finally block
            // re-enables the form on every exit path.
            Enabled = false;
            btnCancel.Enabled = true;
            TGIS_LayerPixel demLayer = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);
            List<TGIS_Layer> layers = new List<TGIS_Layer>();
            layers.Add(demLayer);
            TGIS_LayerVector pointsLayer = null;
            if (cmbPointsLyr.SelectedIndex() > CsvFileIndex)
            {
                pointsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbPointsLyr.Text);
                // When the view cannot be set up for these layers, the method returns early; the
                // finally block still restores the view.
                if (!viewState.ActivateLayerList(pointsLayer, layers))
                {
                    return;
                }

                if (chkDeleteExistingPoints.Checked)
                {
                    // Existing shapes are deleted before any sampling, so the layer holds only the
                    // new points afterwards.
                    DeleteExistingPoints(pointsLayer);
                }
            }

            ExportPoints(demLayer, pointsLayer);
            Enabled = true;
            Close();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            Enabled = true;
            viewState.RestoreView();
        }
    }

    private void DeleteExistingPoints(TGIS_LayerVector pointsLayer)
    {
        List<long> shapeIds = AppHelpers.GetAllShapeIds(pointsLayer);
        formMain.DeleteShapesSafe(pointsLayer, shapeIds);
    }

    private void ExportPoints(TGIS_LayerPixel demLayer, TGIS_LayerVector pointsLayer)
    {
        // The elevation field is looked up on the target layer so sampled values can be rounded to
        // that field's format in SamplePoints.
        List<TGIS_Point3D>[] points = SamplePoints(demLayer, PCSWMM.LyrProp.TField.FindField(pointsLayer, cmbElev.Text));
        if (cmbPointsLyr.SelectedIndex() == CsvFileIndex)
        {
            WriteCsvFile(demLayer, points);
        }
        else if (cmbPointsLyr.SelectedIndex() == TextFileIndex)
        {
            WriteTextFile(demLayer, points);
        }
        else
        {
            AddPointsToLayer(pointsLayer, points);
        }

        // The viewer, attributes and layer label are refreshed after every kind of output, files
        // included.
        formMain.RefreshStableView();
        formMain.RefreshAttributesAsync();
        formMain.layerCtrl.gclass283_0.RefreshLayerLabel(pointsLayer);
        formMain.RefreshViewer();
    }

    private void WriteProjectionFile(TGIS_LayerPixel demLayer)
    {
        TGIS_CSCoordinateSystem coordinateSystem = ((TGIS_Layer)demLayer).CS;
        if (CoordinateHelper.IsProjectedOrGeographic(coordinateSystem))
        {
            // The .prj name is the full output path with ".prj" appended, so "pts.csv" gives
            // "pts.csv.prj".
            LayerUtils.SaveCoordinateSystemAsWkt(coordinateSystem, txtFilePath.Text + ".prj");
        }
    }

    private void WriteTextFile(TGIS_LayerPixel demLayer, List<TGIS_Point3D>[] points)
    {
        using (FileStream stream = new FileStream(txtFilePath.Text, FileMode.Create, FileAccess.Write))
        {
            using StreamWriter streamWriter = new StreamWriter(stream);
            // Progress moves one step per raster column, not per point.
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2639"), Path.GetFileNameWithoutExtension(txtFilePath.Text)), points.Length, false);
            for (int i = 0; i < points.Length; i++)
            {
                WritePoints(streamWriter, points[i], " ");
                progress.Increment(0);
            }

            progress.Finish();
        }

        WriteProjectionFile(demLayer);
        // The written file is opened as a layer once the streams are closed and the projection
        // file exists.
        formMain.AddLayerFromPath(txtFilePath.Text, true);
    }

    /// <summary>
    /// Writes one column's points as "X sep Y sep Z" lines, then clears the list to release memory
    /// as soon as it is on disk. The lists are therefore empty after writing. Numbers use the
    /// invariant culture, so the decimal separator is always a period.
    /// </summary>
    private void WritePoints(StreamWriter writer, List<TGIS_Point3D> points, string separator)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        string[] lines = new string[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            lines[i] = points[i].X.ToString(CultureInfo.InvariantCulture) + separator + points[i].Y.ToString(CultureInfo.InvariantCulture) + separator + points[i].Z.ToString(CultureInfo.InvariantCulture);
        }

        // Lines are joined with CRLF, and WriteLine ends the block, so each column's points follow
        // the previous column without blank lines.
        string value = string.Join("\r\n", lines);
        writer.WriteLine(value);
        points.Clear();
    }

    private void WriteCsvFile(TGIS_LayerPixel demLayer, List<TGIS_Point3D>[] points)
    {
        using (FileStream stream = new FileStream(txtFilePath.Text, FileMode.Create, FileAccess.Write))
        {
            using StreamWriter streamWriter = new StreamWriter(stream);
            // The CSV header is written once, before any column's rows.
            streamWriter.WriteLine("\"X\",\"Y\",\"ZValue\"");
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2639"), Path.GetFileNameWithoutExtension(txtFilePath.Text)), points.Length, false);
            for (int i = 0; i < points.Length; i++)
            {
                WritePoints(streamWriter, points[i], ",");
                progress.Increment(0);
            }

            progress.Finish();
        }

        WriteProjectionFile(demLayer);
        formMain.AddLayerFromPath(txtFilePath.Text, true);
    }

    private void AddPointsToLayer(TGIS_LayerVector pointsLayer, List<TGIS_Point3D>[] points)
    {
        string elevationFieldName = cmbElev.Text;
        bool isKnownLayer = formMain.IsKnownLayerName(((TGIS_Layer)pointsLayer).Name);
        // The type index is computed once, outside the loops, and passed to gclass27_0.method_10
        // for each shape on a known layer.
        int layerNumFromLayerByName = formMain.AdjustTypeIndex(formMain.GetLayerNameIndex(((TGIS_Layer)pointsLayer).Name));
        List<PCSWMM.LyrProp.TField> propertyCodes = LayerFieldConfig.GetFieldsByAttribute(pointsLayer, elevationFieldName);
        int total;
        string message = string.Format(Localizer2.GetLocalizedString("10125"), DescribeTotalPoints(points, out total));
        ((TGIS_Layer)pointsLayer).Lock();
        ProgressCounter progress = new ProgressCounter(message, total, false);
        for (int i = 0; i < points.Length; i++)
        {
            for (int j = 0; j < points[i].Count; j++)
            {
                TGIS_Shape shape = AppHelpers.CreatePointShape(pointsLayer, new TGIS_Point(points[i][j].X, points[i][j].Y));
                if (isKnownLayer)
                {
                    formMain.gclass27_0.method_10(shape, layerNumFromLayerByName, false, true);
                }

                // Z is stored in the attribute chosen in cmbElev; any expression fields tied to
                // that attribute are then filled for the same shape.
                shape.SetField(elevationFieldName, (object)points[i][j].Z);
                if (propertyCodes != null && propertyCodes.Count > 0)
                {
                    ShapeExtensions.ApplyExpressionFields(shape, propertyCodes);
                }

                progress.Increment(0);
            }

            // Each column is cleared once its shapes exist, which frees the points while the loop
            // continues.
            points[i].Clear();
        }

        ((TGIS_Layer)pointsLayer).Unlock();
        progress.Finish();
        formMain.RefreshStatusSafe(isKnownLayer);
    }

    /// <summary>
    /// Returns one list per raster column, indexed by column, each holding the column's cells that
    /// have data in row order; the caller owns and later empties the lists.
    /// </summary>
    private List<TGIS_Point3D>[] SamplePoints(TGIS_LayerPixel demLayer, PCSWMM.LyrProp.TField elevationField)
    {
        FloatGrid grid = new FloatGrid(demLayer);
        int columns = grid.Columns();
        int rows = grid.Rows();
        string message = string.Format(Localizer2.GetLocalizedString("10125"), DescribeCellCount(demLayer));
        ProgressCounter progress = new ProgressCounter(message, columns, false);
        // Each parallel worker writes only to its own column slot, so the array needs no locking.
        List<TGIS_Point3D>[] points = new List<TGIS_Point3D>[columns];
        ParallelOptions parallelOptions = new ParallelOptions()
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount
        };
        // The parallel loop runs on a pool task so this thread can keep pumping UI messages while
        // polling.
        Task task = Task.Run<ParallelLoopResult>(RunParallel);
        bool uiPending = false;
        // Polls every 200 ms; Application.DoEvents runs only after at least one column has
        // finished since the last poll, so the progress display stays live.
        while (task.Status != TaskStatus.RanToCompletion)
        {
            if (task.Status == TaskStatus.Faulted)
            {
                // If the parallel run faulted, every column is sampled again one by one on this
                // thread, replacing any partial lists.
                for (int i = 0; i < columns; i++)
                {
                    SampleRow(i);
                }

                break;
            }

            Thread.Sleep(200);
            if (uiPending)
            {
                Application.DoEvents();
                uiPending = false;
            }
        }

        progress.Finish();
        return points;

        ParallelLoopResult RunParallel()
        {
            return Parallel.For(0, columns, parallelOptions, SampleRow);
        }

        // Workers finish concurrently, so the shared progress counter and the flag are updated
        // under a lock on the counter.
        void MarkDone()
        {
            lock (progress)
            {
                progress.Increment(0);
                uiPending = true;
            }
        }

        void SampleRow(int index)
        {
            points[index] = new List<TGIS_Point3D>();
            for (int j = 0; j < rows; j++)
            {
                if (!grid.IsNoData(index, j))
                {
                    double elevation = grid.GetValue(index, j);
                    // Values are rounded only when a numeric target field was found; for file
                    // output they are written unrounded.
                    if (elevationField != null && elevationField.IsNumeric)
                    {
                        elevation = elevationField.RoundValue(elevation);
                    }

                    // X and Y come from the grid's mapping of the cell to map coordinates; Z is
                    // the cell's possibly rounded value.
                    TGIS_Point cellPoint = grid.CellToPoint(index, j);
                    TGIS_Point3D item = new TGIS_Point3D(cellPoint.X, cellPoint.Y, elevation);
                    points[index].Add(item);
                }
            }

            MarkDone();
        }
    }

    private bool ValidateInputs()
    {
        if (cmbDEM.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblDEMLayer.Text), MessageBoxIcon.Hand);
            cmbDEM.Focus();
            return false;
        }

        if (cmbPointsLyr.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblPoints.Text), MessageBoxIcon.Hand);
            cmbPointsLyr.Focus();
            return false;
        }

        // An elevation attribute is required only for a layer target; file outputs do not use it.
        if (cmbElev.SelectedIndex() < 0 && cmbPointsLyr.SelectedIndex() > CsvFileIndex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblElev.Text), MessageBoxIcon.Hand);
            cmbElev.Focus();
            return false;
        }

        return true;
    }

    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        if (FormFloodTransect.BrowseDemLayer(out var layerName))
        {
            cmbDEM.items.AddText(layerName);
            // Selects the newly added last entry so the browsed DEM becomes the source.
            cmbDEM.SelectedIndex(cmbDEM.items.method_2() - 1);
        }
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        string caption = Localizer2.GetLocalizedString("9144");
        string prompt = Localizer2.GetLocalizedString("9145");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Point, caption, prompt, cmbPointsLyr);
    }

    private void newPointsLayer_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Points";
        // Offers a new point layer with the suggested name "Points"; if the prompt is declined,
        // nothing changes.
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Point, layerName, AppHelpers.StripUnitSuffix(lblPoints.Text), out var newLayer, true))
        {
            ApplyPointStyle(newLayer);
            EnsureElevationField(newLayer);
            cmbPointsLyr.items.AddText(((TGIS_Layer)newLayer).Name);
            // Selecting the new layer fires OnOutputTargetChanged, which loads its attributes,
            // including Elevation, into cmbElev.
            cmbPointsLyr.SelectedIndex(cmbPointsLyr.items.method_2() - 1);
        }
    }

    /// <summary>
    /// Adds a Float "Elevation" field (width 20, 5 decimals) only when the layer lacks a field with
    /// that name.
    /// </summary>
    private void EnsureElevationField(TGIS_LayerVector pointsLayer)
    {
        string fieldName = "Elevation";
        if (pointsLayer.FindFieldInternal(fieldName) < 0)
        {
            pointsLayer.AddField(fieldName, TGIS_FieldType.Float, 20, 5);
        }

        ((TGIS_Layer)pointsLayer).UserObject = null;
    }

    private void ApplyPointStyle(TGIS_LayerVector pointsLayer)
    {
        pointsLayer.Params.Marker.Size = 80;
        pointsLayer.Params.Marker.Color = TGIS_Color.Red;
        pointsLayer.Params.Marker.Style = TGIS_MarkerStyle.Circle;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the constructor later replaces the texts with localized strings and moves
    /// several controls through LayoutHelpers and LayoutSaveAsControls.
    /// </summary>
    private void InitializeComponent()
    {
        lblElev = new System.Windows.Forms.Label();
        barPoint = new StyledToolbar();
        optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        lblTitle = new System.Windows.Forms.Label();
        lblNote = new System.Windows.Forms.Label();
        lblDEMLayer = new System.Windows.Forms.Label();
        barDEM = new StyledToolbar();
        pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        lblPoints = new System.Windows.Forms.Label();
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        btnCreate = new Nevron.UI.WinForm.Controls.NButton();
        chkDeleteExistingPoints = new Nevron.UI.WinForm.Controls.NCheckBox();
        cmbElev = new ItemGridControl();
        cmbDEM = new ItemGridControl();
        cmbPointsLyr = new ItemGridControl();
        lblSaveAs = new System.Windows.Forms.Label();
        txtFilePath = new CaptionTextBox();
        barFilePath = new StyledToolbar();
        pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
        lblNumPoints = new System.Windows.Forms.Label();
        SuspendLayout();
        // lblElev
        lblElev.AutoSize = true;
        lblElev.Location = new System.Drawing.Point(25, 140);
        lblElev.Name = "lblElev";
        lblElev.Size = new System.Drawing.Size(95, 13);
        lblElev.TabIndex = 49;
        lblElev.Text = "Elevation attribute:";
        // barPoint
        barPoint.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
        barPoint.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { optionsPopupCommand });
        barPoint.HasGripper = false;
        barPoint.Location = new System.Drawing.Point(482, 105);
        barPoint.Name = "barPoint";
        barPoint.Size = new System.Drawing.Size(26, 26);
        barPoint.Tag = "";
        // optionsPopupCommand
        optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // lblTitle
        lblTitle.AutoSize = true;
        lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
        lblTitle.Location = new System.Drawing.Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new System.Drawing.Size(88, 13);
        lblTitle.TabIndex = 46;
        lblTitle.Text = "Points to DEM";
        // lblNote
        lblNote.AutoSize = true;
        lblNote.Location = new System.Drawing.Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new System.Drawing.Size(0, 13);
        lblNote.TabIndex = 45;
        // lblDEMLayer
        lblDEMLayer.AutoSize = true;
        lblDEMLayer.Location = new System.Drawing.Point(25, 80);
        lblDEMLayer.Name = "lblDEMLayer";
        lblDEMLayer.Size = new System.Drawing.Size(59, 13);
        lblDEMLayer.TabIndex = 47;
        lblDEMLayer.Text = "DEM layer:";
        // barDEM
        barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
        barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { pageCommandOne });
        barDEM.HasGripper = false;
        barDEM.Location = new System.Drawing.Point(482, 75);
        barDEM.Name = "barDEM";
        barDEM.Size = new System.Drawing.Size(26, 26);
        barDEM.Tag = "";
        // pageCommandOne
        pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // lblPoints
        lblPoints.AutoSize = true;
        lblPoints.Location = new System.Drawing.Point(25, 110);
        lblPoints.Name = "lblPoints";
        lblPoints.Size = new System.Drawing.Size(54, 13);
        lblPoints.TabIndex = 53;
        lblPoints.Text = "Output to:";
        // btnCancel
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(485, 185);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "&Cancel";
        // btnCreate
        btnCreate.Location = new System.Drawing.Point(404, 185);
        btnCreate.Name = "btnCreate";
        btnCreate.Size = new System.Drawing.Size(75, 23);
        btnCreate.TabIndex = 8;
        btnCreate.Text = "&Analyze...";
        // chkDeleteExistingPoints
        chkDeleteExistingPoints.ButtonProperties.BorderOffset = 2;
        chkDeleteExistingPoints.Location = new System.Drawing.Point(28, 175);
        chkDeleteExistingPoints.Name = "chkDeleteExistingPoints";
        chkDeleteExistingPoints.Size = new System.Drawing.Size(274, 17);
        chkDeleteExistingPoints.TabIndex = 5;
        chkDeleteExistingPoints.Text = "Selected points only";
        // cmbElev
        cmbElev.IsHighlighted(false);
        cmbElev.HighlightColor(System.Drawing.Color.White);
        cmbElev.Caption(null);
        cmbElev.PopupWidth(145);
        cmbElev.IsActive(true);
        cmbElev.Location = new System.Drawing.Point(168, 138);
        cmbElev.Name = "cmbElev";
        cmbElev.Size = new System.Drawing.Size(145, 19);
        cmbElev.TabIndex = 3;
        // cmbDEM
        cmbDEM.IsHighlighted(false);
        cmbDEM.HighlightColor(System.Drawing.Color.White);
        cmbDEM.Caption(null);
        cmbDEM.PopupWidth(308);
        cmbDEM.IsActive(true);
        cmbDEM.Location = new System.Drawing.Point(168, 77);
        cmbDEM.Name = "cmbDEM";
        cmbDEM.Size = new System.Drawing.Size(308, 21);
        cmbDEM.TabIndex = 1;
        // cmbPointsLyr
        cmbPointsLyr.IsHighlighted(false);
        cmbPointsLyr.HighlightColor(System.Drawing.Color.White);
        cmbPointsLyr.Caption(null);
        cmbPointsLyr.PopupWidth(308);
        cmbPointsLyr.IsActive(true);
        cmbPointsLyr.Location = new System.Drawing.Point(168, 107);
        cmbPointsLyr.Name = "cmbPointsLyr";
        cmbPointsLyr.Size = new System.Drawing.Size(308, 21);
        cmbPointsLyr.TabIndex = 2;
        // lblSaveAs
        lblSaveAs.AutoSize = true;
        lblSaveAs.Location = new System.Drawing.Point(64, 198);
        lblSaveAs.Name = "lblSaveAs";
        lblSaveAs.Size = new System.Drawing.Size(49, 13);
        lblSaveAs.TabIndex = 55;
        lblSaveAs.Text = "Save as:";
        // txtFilePath
        txtFilePath.Caption = null;
        txtFilePath.SetPasteFilterEnabled(false);
        txtFilePath.Location = new System.Drawing.Point(119, 198);
        txtFilePath.Name = "txtFilePath";
        txtFilePath.Size = new System.Drawing.Size(123, 25);
        txtFilePath.TabIndex = 56;
        txtFilePath.Text = "tTextBox1";
        // barFilePath
        barFilePath.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
        barFilePath.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { pageCommandTwo });
        barFilePath.HasGripper = false;
        barFilePath.Location = new System.Drawing.Point(248, 197);
        barFilePath.Name = "barFilePath";
        barFilePath.Size = new System.Drawing.Size(26, 26);
        barFilePath.Tag = "";
        // pageCommandTwo
        pageCommandTwo.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // lblNumPoints
        lblNumPoints.AutoSize = true;
        lblNumPoints.Location = new System.Drawing.Point(431, 61);
        lblNumPoints.Name = "lblNumPoints";
        lblNumPoints.Size = new System.Drawing.Size(45, 13);
        lblNumPoints.TabIndex = 59;
        lblNumPoints.Text = "# points";
        // FormDEM2Points
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(572, 220);
        Controls.Add(lblNumPoints);
        Controls.Add(barFilePath);
        Controls.Add(txtFilePath);
        Controls.Add(lblSaveAs);
        Controls.Add(cmbPointsLyr);
        Controls.Add(chkDeleteExistingPoints);
        Controls.Add(btnCancel);
        Controls.Add(btnCreate);
        Controls.Add(barDEM);
        Controls.Add(lblPoints);
        Controls.Add(cmbElev);
        Controls.Add(lblElev);
        Controls.Add(barPoint);
        Controls.Add(lblTitle);
        Controls.Add(lblNote);
        Controls.Add(cmbDEM);
        Controls.Add(lblDEMLayer);
        Name = "FormDEM2Points";
        Text = "FormPoints2DEM";
        ResumeLayout(false);
        PerformLayout();
    }
}
