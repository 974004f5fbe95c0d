using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class ProjectControl : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Checks, in a fixed order, that a line (Arc) layer can act as a keyed input: a usable
    /// product, a non-empty file grid, no running refresh timers, a named existing vector layer of
    /// Arc type with an ID field, and one non-empty ID per shape, unique without regard to case. It
    /// stops at the first failure, shows a message and returns false; a shape that fails the key
    /// test is left selected so the user can find it.
    /// </summary>
    private bool ValidateShapeKeys(string layerName)
    {
        // Under NEXRAD, product index 7 is refused here and focus moves to the product combo so
        // the user can choose another.
        if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.NEXRAD && cmbProduct.SelectedIndex == 7)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7503"), System.Windows.Forms.MessageBoxIcon.Hand);
            cmbProduct.Focus();
            return false;
        }
        if (lstFiles.Rows.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7504"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // Both refresh timers must be stopped, because either one could reload the grid or layers
        // while the shapes are being read.
        if (refreshTimer2.Enabled)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8119"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (refreshTimer.Enabled)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8120"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (string.IsNullOrEmpty(layerName))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8121"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // The null check must come before the cast below; the pixel test after it then ensures
        // that the vector cast cannot meet a raster layer.
        if (mainForm.GisViewer.Get(layerName) == null)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8122"), (object)layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        TGIS_Layer tgis_Layer = (TGIS_Layer)mainForm.GisViewer.Get(layerName);
        if (tgis_Layer is TGIS_LayerPixel)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8123"), (object)layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)tgis_Layer;
        if (tgis_LayerVector.DefaultShapeType != TGIS_ShapeType.Arc)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8124"), (object)layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        string idField;
        // The case-insensitive comparer makes "A1" and "a1" count as the same key, so the second
        // such shape fails the duplicate test.
        Dictionary<string, string> dictionary = new Dictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
        if (!RadarDataManager.TryFindIdField(tgis_LayerVector, out idField))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("359"), (object)layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // The viewer is locked while every shape is visited. The finally releases it on each early
        // return from the loop as well.
        ViewerLock viewerLock = new ViewerLock(mainForm.GisViewer);
        try
        {
            // Clears any earlier selection so that after a failure the only selected shape is the
            // one with the bad key.
            tgis_LayerVector.DeselectAll();
            List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector);
            for (int i = 0; i < list.Count; i++)
            {
                TGIS_Shape shape = tgis_LayerVector.GetShape(list[i]);
                // Each shape is read through its editable copy so it can be selected below.
                shape = shape.MakeEditable();
                string key = AppHelpers.GetShapeFieldString(shape, idField);
                if (string.IsNullOrEmpty(key))
                {
                    ShapeExtensions.Select(shape);
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8125"), (object)mainForm.RadarManager.LayerName2), System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }
                if (dictionary.ContainsKey(key))
                {
                    ShapeExtensions.Select(shape);
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8126"), (object)mainForm.RadarManager.LayerName2), System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }
                // The dictionary is used only as a seen-set; its values are never read.
                dictionary.Add(key, key);
            }
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
        // A layer with no shapes never enters the loop and ends here with an empty dictionary, so
        // an empty layer fails.
        if (dictionary.Count == 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8127"), (object)mainForm.RadarManager.LayerName2), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens the import dialog after the same preparation as ApplyProduct. It re-enables the radar
    /// panel afterwards and restarts refreshTimer2 only if PrepareRadarPanel paused it.
    /// </summary>
    private void ImportRadarFiles_Click(object sender, System.EventArgs e)
    {
        bool x = false;
        
        if (!this.IsProjectReady)
        {
            return;
        }
        if (!PrepareRadarPanel(false, ref x))
        {
            return;
        }
        FormImportRadarFiles formImportRadarFiles = new FormImportRadarFiles(this.mainForm);
        // ShowDialog is modal, so the panel stays disabled and the timer stays paused until the
        // dialog closes.
        formImportRadarFiles.ShowDialog();
        formImportRadarFiles.Dispose();
        this.pnlRadarProject.Enabled = true;
        if (x)
        {
            this.refreshTimer2.Enabled = true;
        }
    }

    /// <summary>
    /// Shared guard before a long radar action. It refuses while an auto-refresh import is running,
    /// and unless skipFolderCheck is set it refuses when no output root folder is set. On success
    /// it disables pnlRadarProject and, if refreshTimer2 was running, stops it and sets
    /// wasRefreshing. The caller owns undoing both steps.
    /// </summary>
    private bool PrepareRadarPanel(bool skipFolderCheck, ref bool wasRefreshing)
    {
        // Both conditions must hold: the timer is on and the background import is busy. A busy
        // worker with the timer off passes this check.
        if (this.refreshTimer2.Enabled && this.ImportWorker.IsBusy)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8092"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (!skipFolderCheck && string.IsNullOrEmpty(mainForm.RadarManager.OutputRootFolder))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8128"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        pnlRadarProject.Enabled = false;
        
        // wasRefreshing is set only to true here, never cleared, so callers should pass it in as
        // false.
        if (refreshTimer2.Enabled)
        {
            wasRefreshing = true;
            refreshTimer2.Enabled = false;
            mainForm.staRadarWait.Text = Localizer2.GetLocalizedString("8129");
        }  
        return true;
    }
    /// <summary>
    /// Runs radar processing for the product chosen in cmbProduct. It refuses index 7 and an empty
    /// file grid, then brackets the run with PrepareRadarPanel and re-enables the panel afterwards.
    /// </summary>
    internal void ApplyProduct()
    {
        if (!IsProjectReady)
        {
            return;
        }

        bool e = false;
        if (cmbProduct.SelectedIndex == 7)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8130"), System.Windows.Forms.MessageBoxIcon.Hand);
            return;
        }
        if (lstFiles.Rows.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8131"), System.Windows.Forms.MessageBoxIcon.Hand);
            return;
        }
        if (!PrepareRadarPanel(false, ref e))
        {
            return;
        }
        // The selected combo index is passed straight to the manager as the product number, so the
        // order of combo items must match what RunRadarProcessing expects.
        mainForm.RadarManager.RunRadarProcessing(cmbProduct.SelectedIndex, true);
        pnlRadarProject.Enabled = true;
        if (e)
        {
            refreshTimer2.Enabled = true;
        }
    }
    /// <summary>
    /// Rebuilds the three cone choices from the forecast times. Items appear only when exactly
    /// three times are returned and they are evenly spaced. For times 0, 30, 60 the step is 30,
    /// both gaps match, and the items are built from 30, from 60 with step 30, and from 0 with step
    /// 30. For 0, 30, 90 the gaps differ and the combo stays empty.
    /// </summary>
    internal void RebuildConeItems()
    {
        bool wasReady = IsReady;
        try
        {
            // Setting IsReady makes cmbCone_SelectedIndexChanged skip the index changes below, so
            // rebuilding never writes ConeOption back or reloads the table.
            IsReady = true;
            cmbCone.Items.Clear();
            List<double> list = mainForm.RadarManager.GetForecastTimes();
            if (list != null && list.Count == 3)
            {
                double first = list[0];
                double middle = list[1];
                double last = list[2];
                double step = middle - first;
                // This is exact double equality, so spacing that differs only by rounding leaves
                // the combo empty.
                if (step == last - middle)
                {
                    cmbCone.Items.Add(string.Format(Localizer2.GetLocalizedString("6030"), (object)middle));
                    cmbCone.Items.Add(string.Format(Localizer2.GetLocalizedString("6031"), (object)last, (object)step));
                    cmbCone.Items.Add(string.Format(Localizer2.GetLocalizedString("6032"), (object)first, (object)step));                
                    // The index choice mirrors the mapping in cmbCone_SelectedIndexChanged: 0 is
                    // None, 1 is Plus, and any other option selects 2 (Minus).
                    if (mainForm.RadarManager.ConeOption == RadarDataManager.TCone.Plus)
                    {
                        cmbCone.SelectedIndex = 1;
                        return;
                    }
                    if (mainForm.RadarManager.ConeOption == RadarDataManager.TCone.None)
                    {
                        cmbCone.SelectedIndex = 0;
                        return;
                    }
                    cmbCone.SelectedIndex = 2;
                }
            }
        }
        finally
        {
            IsReady = wasReady;
        }
    }
    /// <summary>
    /// Acts only on a user change, when IsReady is false. It maps the index to ConeOption,
    /// refreshes the project and the radar graph, reloads the file grid, and tries to reselect the
    /// row nearest to the time that was selected before.
    /// </summary>
    private void cmbCone_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        try
        {
            if (!IsReady && cmbCone.SelectedIndex >= 0)
            {
                if (cmbCone.SelectedIndex == 0)
                {
                    mainForm.RadarManager.ConeOption = RadarDataManager.TCone.None;
                }
                else if (cmbCone.SelectedIndex == 1)
                {
                    mainForm.RadarManager.ConeOption = RadarDataManager.TCone.Plus;
                }
                else
                {
                    mainForm.RadarManager.ConeOption = RadarDataManager.TCone.Minus;
                }
                mainForm.RadarManager.RequestProjectRefresh();
                mainForm.Graph.RefreshRadarGraph();
                // DateTime.Now is only a starting value; it counts only if TryParseLocalFileDate
                // succeeds, and flag records that.
                DateTime now = DateTime.Now;
                bool flag = false;
                // The selected row's date has to be read before FillFileTable, because refilling
                // replaces the rows and the selection.
                if (lstFiles.HasSingleSelectedRow() && RadarDataManager.TryParseLocalFileDate(lstFiles.SelectedRows[0].Cells[0].Value.ToString(), ref now))
                {
                    flag = true;
                }
                FillFileTable(mainForm.RadarManager.LoadTable(), true);
                if (flag && lstFiles.Rows.Count > 0)
                {
                    SelectRowNearestTime(now);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Only under NEXRAD does this shift the points of the current map layer by the forecast. The
    /// current layer must be a vector layer, or the cast throws.
    /// </summary>
    private void ShiftForecastCommand_Click(object sender, CommandEventArgs e)
    {
        if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.NEXRAD)
        {
            TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.mainForm.GetCurrentLayer();
            this.mainForm.RadarManager.ShiftPointsByForecast(tgis_LayerVector);
        }
    }
    /// <summary>
    /// Passes the file path in column 2 of the single selected row to the manager, which applies
    /// the shift and reloads. Nothing happens without exactly one selected row or outside NEXRAD.
    /// </summary>
    private void ApplyShiftCommand_Click(object sender, CommandEventArgs e)
    {
        if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.NEXRAD && lstFiles.HasSingleSelectedRow())
        {
            string fileName = lstFiles.SelectedRows[0].Cells[2].Value.ToString();
            this.mainForm.RadarManager.ApplyShiftAndReload(fileName);
        }
    }
    private void btnSelect_Click(object sender, EventArgs e)
    {
        PickDateRange();
    }

    /// <summary>
    /// Shows the date picker and acts only if the user pressed OK and the picker reports a pending
    /// change. A Custom refresh type reloads the grid in place; any other type goes through
    /// RefreshRadarFile.
    /// </summary>
    private void PickDateRange()
    {
        try
        {
            FormDatePicker FDP = new FormDatePicker(mainForm);
            DialogResult dialogResult = FDP.ShowDialog();
            // PendingChange is read before Dispose, while the form can still be used.
            bool flag = FDP.PendingChange();
            FDP.Dispose();
            // The non-short-circuit & evaluates both bools; the result is the same as &&.
            if (dialogResult == System.Windows.Forms.DialogResult.OK & flag)
            {
                if (mainForm.RadarManager.RefreshType == FormDatePicker.TRefresh.Custom)
                {
                    AppHelpers.ShowWaitCursor();
                    DataTable dataTable = mainForm.RadarManager.LoadTable();
                    FillFileTable(dataTable, true);
                    AppHelpers.ResetCursor();
                }
                else
                {
                    RefreshRadarFile();
                }
            }            
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            // This runs on OK, cancel and error alike, so a Custom refresh type always leaves
            // AutoRefresh turned off.
            if (mainForm.RadarManager.RefreshType == FormDatePicker.TRefresh.Custom)
            {
                mainForm.RadarManager.AutoRefresh = false;
            }
        }
    }
    private void chkComponentVectors_CheckedChanged(object sender, System.EventArgs e)
    {
    }
    /// <summary>
    /// Stores the check state in RadarManager.IsEnabled, enables the component-vector box to match
    /// and requests a project refresh. Unless IsVelocityVisible is set, it then shows or clears the
    /// lblTracking2 overlay and redraws the viewer only if something was shown or removed.
    /// </summary>
    private void chkVelocityVector_CheckedChanged(object sender, System.EventArgs e)
    {
        string fileName = null;
        bool flag = false;
        mainForm.RadarManager.IsEnabled = this.chkVelocityVector.Checked;
        chkComponentVectors.Enabled = this.chkVelocityVector.Checked;
        mainForm.RadarManager.RequestProjectRefresh();
        // While IsVelocityVisible is set, only the setting is stored; the return comes before the
        // wait cursor, so no cursor reset is needed.
        if (IsVelocityVisible)
        {
            return;
        }
        AppHelpers.ShowWaitCursor();
        if (chkVelocityVector.Checked)
        {
            // Tracking info is shown only for product indexes below 6 and one selected row. flag
            // then says whether ShowTrackingInfo put any text in lblTracking2.
            if (cmbProduct.SelectedIndex < 6 && lstFiles.SelectedRows.Count == 1)
            {
                fileName = lstFiles.SelectedRows[0].Cells[2].Value.ToString();
                ShowTrackingInfo(fileName, true);
                flag = !string.IsNullOrEmpty(lblTracking2.Text);
            }
        }
        else
        {
            // flag is read before the label is cleared, so the viewer is redrawn only if there was
            // an overlay to remove.
            flag = !string.IsNullOrEmpty(lblTracking2.Text);
            lblTracking2.Text = "";
            RemoveTrackingShapes(true);
        }
        if (flag)
        {
            this.mainForm.RefreshViewer();
        }
        AppHelpers.ResetCursor();
    }

    /// <summary>
    /// Same flow as chkVelocityVector_CheckedChanged but for BiasEnabled, using lblTracking and
    /// ShowTrackingInfo/RemoveTrackingShapes with false.
    /// </summary>
    private void chkShowVelocity_CheckedChanged(object sender, System.EventArgs e)
    {
        string fileName = null;
        bool flag = false;
        mainForm.RadarManager.BiasEnabled = this.chkShowVelocity.Checked;
        mainForm.RadarManager.RequestProjectRefresh();
        if (IsVelocityVisible)
        {
            return;
        }
        AppHelpers.ShowWaitCursor();
        if (chkShowVelocity.Checked)
        {
            if (lstFiles.HasSingleSelectedRow())
            {
                fileName = lstFiles.SelectedRows[0].Cells[2].Value.ToString();
                ShowTrackingInfo(fileName, false);
                flag = !string.IsNullOrEmpty(lblTracking.Text);
            }
        }
        else
        {
            flag = !string.IsNullOrEmpty(lblTracking.Text);
            lblTracking.Text = "";
            RemoveTrackingShapes(false);
        }
        if (flag)
        {
            this.mainForm.RefreshViewer();
        }
        AppHelpers.ResetCursor();
    }
    /// <summary>
    /// Stores ExportEnabled. When it is on, the shapefile for the selected row is loaded as a
    /// styled layer with its supplement line; when it is off, the layers with that file's base name
    /// are removed. The viewer and the layer gallery refresh only if a layer was added or removed.
    /// </summary>
    private void chkOverLayST_CheckedChanged(object sender, System.EventArgs e)
    {
        string fileName = null;
        string text = null;
        TGIS_Layer tgis_Layer = null;
        TGIS_LayerVector tgis_LayerVector = null;
        bool flag = false;
        mainForm.RadarManager.ExportEnabled = this.chkOverLayST.Checked;
        mainForm.RadarManager.RequestProjectRefresh();
        if (IsVelocityVisible)
        {
            return;
        }
        // Product index 7 stores the setting but skips any layer change.
        if (cmbProduct.SelectedIndex == 7)
        {
            return;
        }
        AppHelpers.ShowWaitCursor();
        if (lstFiles.HasSingleSelectedRow())
        {
            fileName = lstFiles.SelectedRows[0].Cells[2].Value.ToString();
            try
            {
                // The grid path becomes the matching shapefile path, and its base name serves as
                // the layer name. For a file whose base name is "storm", the layers "storm" and
                // "storm.line" are the ones removed below.
                fileName = this.mainForm.RadarManager.BuildShapefilePath(fileName);
                text = System.IO.Path.GetFileNameWithoutExtension(fileName);
                if (mainForm.RadarManager.ExportEnabled)
                {
                    // A missing shapefile adds nothing and leaves flag false, so no refresh
                    // follows.
                    if (System.IO.File.Exists(fileName))
                    {
                        tgis_Layer = TGIS_Utils.GisCreateLayer(text, fileName);
                        mainForm.AddLayerWithRefresh(tgis_Layer, false);
                        if (tgis_Layer is TGIS_LayerVector)
                        {
                            tgis_LayerVector = (TGIS_LayerVector)tgis_Layer;
                            this.StyleMarkerLayer(tgis_LayerVector);
                        }
                        LoadSupplementLine(fileName);
                        flag = true;
                    }
                }
                else
                {
                    if (mainForm.GisViewer.Get(text) != null)
                    {
                        this.mainForm.DeleteLayerByName(text);
                        flag = true;
                    }
                    text += ".line";
                    if (mainForm.GisViewer.Get(text) != null)
                    {
                        this.mainForm.DeleteLayerByName(text);
                        flag = true;
                    }
                }
                if (flag)
                {
                    this.mainForm.RefreshViewer();
                    this.mainForm.layerCtrl.LayerTree.RefreshGallery();
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the cursor is still reset below.
                Console.Write(ex.ToString());
            }
        }
        AppHelpers.ResetCursor();
    }
    /// <summary>
    /// Polygon twin of ValidateShapeKeys. It runs the same checks in the same order, but requires a
    /// Polygon layer and has no separate empty-name check: an empty name fails at the layer lookup.
    /// </summary>
    private bool ValidatePolygonKeys(string layerName)
    {
        if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.NEXRAD && this.cmbProduct.SelectedIndex == 7)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7503"), System.Windows.Forms.MessageBoxIcon.Hand);
            this.cmbProduct.Focus();
            return false;
        }
        if (this.lstFiles.Rows.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7504"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (this.refreshTimer2.Enabled)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8119"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (this.refreshTimer.Enabled)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8120"), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        if (mainForm.GisViewer.Get(layerName) == null)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7478"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        TatukGIS.NDK.TGIS_Layer tGIS_Layer = (TatukGIS.NDK.TGIS_Layer)mainForm.GisViewer.Get(layerName);
        if (tGIS_Layer is TatukGIS.NDK.TGIS_LayerPixel)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8133"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)tGIS_Layer;
        if (tGIS_LayerVector.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8134"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // Keys are compared without regard to case, so "P1" and "p1" make the second shape fail as
        // a duplicate.
        Dictionary<string, string> dictionary = new Dictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
        string idField;
        if (!RadarDataManager.TryFindIdField(tGIS_LayerVector, out idField))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2647"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        // The viewer lock is released in finally, also on each early return from inside the loop.
        ViewerLock viewerLock = new ViewerLock(mainForm.GisViewer);
        try
        {
            tGIS_LayerVector.DeselectAll();
            List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
            for (int i = 0; i < list.Count; i++)
            {
                TatukGIS.NDK.TGIS_Shape shape = tGIS_LayerVector.GetShape(list[i]);
                shape = shape.MakeEditable();
                string key = AppHelpers.GetShapeFieldString(shape, idField);
                if (string.IsNullOrEmpty(key))
                {
                    ShapeExtensions.Select(shape);
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3336"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }
                if (dictionary.ContainsKey(key))
                {
                    ShapeExtensions.Select(shape);
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3337"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }
                dictionary.Add(key, key);
            }
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
        if (dictionary.Count == 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8135"), layerName), System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs the rainfall computation for a polygon layer, but only for NEXRAD or UF radar whose
    /// polygon keys pass validation. Under NEXRAD with product index 6 it takes the ImportKbufRadar
    /// path, which uses only option1 and value; otherwise BuildRainfallTable gets all options. Any
    /// text the call adds to the builder is written to the log.
    /// </summary>
    internal void RunComputation(string layerName, bool option1, int value, bool option2, bool option3)
    {
        if (this.mainForm.RadarManager.RadarType != RadarDataManager.TRadarType.NEXRAD && this.mainForm.RadarManager.RadarType != RadarDataManager.TRadarType.UF)
        {
            return;
        }
        // The builder collects messages from either processing call and is logged only if it ends
        // up non-empty.
        StringBuilder stringBuilder = new StringBuilder();
        if (!ValidatePolygonKeys(layerName))
        {
            return;
        }
        // The whole control is disabled during processing. It is re-enabled in finally, even when
        // either call throws.
        this.Enabled = false;
        try
        {
        if (this.mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.NEXRAD && cmbProduct.SelectedIndex == 6)
        {
            this.mainForm.RadarManager.ImportKbufRadar(layerName, option1, value, stringBuilder);
        }
        else
        {
            this.mainForm.RadarManager.BuildRainfallTable(layerName, option1, value, option2, option3, stringBuilder);
        }
        string text = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(text))
        {
            this.mainForm.WriteLogMessage(text, Localizer2.GetLocalizedString("8136"));
        }
        }
        finally
        {
            this.Enabled = true;
        }
    }
    /// <summary>
    /// Returns the paths in column 2 that exist on disk, in ascending date order. If the first
    /// row's date is later than the last row's, the grid is walked bottom-up, otherwise top-down. A
    /// row with -999.0 in column 3 is left out unless includeMissing is true. With an empty grid,
    /// reading row 0 throws and the outer catch shows the error, so an empty list is returned.
    /// </summary>
    internal List<string> GetPendingFiles(bool includeMissing)
    {
        int num = 0;
        List<string> list = new List<string>();
        try
        {
            string item;
            RainfallDataHelper.TryGetDate(lstFiles.Rows[0].Cells[0].Value.ToString(), out DateTime dateTime);
            RainfallDataHelper.TryGetDate(lstFiles.Rows[lstFiles.Rows.Count - 1].Cells[0].Value.ToString(), out DateTime dateTime2);
            if (dateTime > dateTime2)
            {
                for (num = lstFiles.Rows.Count - 1; num >= 0; num--)
                {
                    try
                    {
                        // The | operator always evaluates the cast, even when includeMissing is
                        // true. If column 3 does not hold a boxed double the cast throws, and the
                        // catch below adds the file anyway. Example with values 1.2, -999.0, 0.5
                        // and includeMissing false: rows 0 and 2 are kept.
                        if ((double)lstFiles.Rows[num].Cells[3].Value != -999.0 | includeMissing)
                        {                            
                            item = lstFiles.Rows[num].Cells[2].Value.ToString();
                            if (System.IO.File.Exists(item))
                            {
                                list.Add(item);
                            }                            
                        }
                    }
                    catch
                    {
                        item = lstFiles.Rows[num].Cells[2].Value.ToString();
                        if (System.IO.File.Exists(item))
                        {
                            list.Add(item);
                        }
                    }                 
                }
            }
            else
            {
                for (num = 0; num < lstFiles.Rows.Count; num++)
                {
                    try
                    {
                        if ((double)lstFiles.Rows[num].Cells[3].Value != -999.0 | includeMissing)
                        {
                            item = lstFiles.Rows[num].Cells[2].Value.ToString();
                            if (System.IO.File.Exists(item))
                            {
                                list.Add(item);
                            }
                        }
                    }
                    catch
                    {
                        item = lstFiles.Rows[num].Cells[2].Value.ToString();
                        if (System.IO.File.Exists(item))
                        {
                            list.Add(item);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return list;
    }
    /// <summary>
    /// Hands a finished rainfall series to the manager on the UI thread. From another thread,
    /// Invoke runs SaveRainfallSeries directly with the same four arguments and does not check
    /// IsPcswmmThread. On the UI thread the call runs only when IsPcswmmThread is true.
    /// </summary>
    internal void LoadRadarData(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool option)
    {
        if (InvokeRequired)
        {
            LayerAddedHandler @delegate = mainForm.RadarManager.SaveRainfallSeries;
            // The order of the arguments must match the parameters of LayerAddedHandler, or Invoke
            // fails at run time.
            Invoke(@delegate, new object[]
            {
                name,
                layer,
                shapes,
                option
            });
            return;
        }
        if (mainForm.IsPcswmmThread())
        {
            mainForm.RadarManager.SaveRainfallSeries(name, layer, shapes, option);
        }
    }
    /// <summary>
    /// Same marshalling pattern as LoadRadarData, for ShowShiftProgress with three arguments
    /// through LayerUpdatedHandler.
    /// </summary>
    internal void UpdateRadarLayer(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes)
    {
        if (InvokeRequired)
        {
            LayerUpdatedHandler @delegate = mainForm.RadarManager.ShowShiftProgress;
            Invoke(@delegate, new object[]{
                name,
                layer,
                shapes
            });
            return;
        }
        if (mainForm.IsPcswmmThread())
        {
            mainForm.RadarManager.ShowShiftProgress(name, layer, shapes);
        }
    }
    /// <summary>
    /// Marshals TryLoadGages to the UI thread and returns its result. The cast to bool depends on
    /// the delegate returning bool. On the UI thread the result is false when IsPcswmmThread is
    /// false.
    /// </summary>
    internal bool SetRadarOption(bool value)
    {
        if (InvokeRequired)
        {
            RadarOptionDelegate @delegate = mainForm.RadarManager.TryLoadGages;
            return (bool)Invoke(@delegate, new object[]
            {
                value
            });
        }
        return mainForm.IsPcswmmThread() && mainForm.RadarManager.TryLoadGages(value);
    }
    /// <summary>
    /// Sets the project end date from the single selected row and reloads the grid only when the
    /// date actually changes. Grib2 and Grid rows use the DateTime in column 1; other types parse
    /// the label in column 0, and a label that does not parse changes nothing.
    /// </summary>
    private void SetEndCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFiles.HasSingleSelectedRow())
            {
                if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grib2 ||
                    mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid)
                {
                    DateTime selectedTime = (DateTime)this.lstFiles.SelectedRows[0].Cells[1].Value;
                    if (this.mainForm.RadarManager.EndDate != selectedTime)
                    {
                        this.mainForm.RadarManager.EndDate = selectedTime;
                        this.mainForm.RadarManager.RequestProjectRefresh();
                        this.FillFileTable(mainForm.RadarManager.LoadTable(), true);
                    }
                }
                else
                {
                    string fileLabel = this.lstFiles.SelectedRows[0].Cells[0].Value.ToString();
                    DateTime date = DateTime.Now;
                    if (RadarDataManager.TryParseLocalFileDate(fileLabel, ref date) && this.mainForm.RadarManager.EndDate != date)
                    {
                        this.mainForm.RadarManager.EndDate = date;
                        this.mainForm.RadarManager.RequestProjectRefresh();
                        this.FillFileTable(mainForm.RadarManager.LoadTable(), true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Mirror of SetEndCommand_Click that sets StartDate instead of EndDate.
    /// </summary>
    private void SetStartCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFiles.HasSingleSelectedRow())
            {
                if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grib2 ||
                    mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid)
                {
                    DateTime selectedTime = (DateTime)this.lstFiles.SelectedRows[0].Cells[1].Value;
                    if (this.mainForm.RadarManager.StartDate != selectedTime)
                    {
                        this.mainForm.RadarManager.StartDate = selectedTime;
                        this.mainForm.RadarManager.RequestProjectRefresh();                        
                        this.FillFileTable(mainForm.RadarManager.LoadTable(), true);
                    }
                }
                else
                {
                    string fileLabel = lstFiles.SelectedRows[0].Cells[0].Value.ToString();
                    DateTime date = DateTime.Now;
                    if (RadarDataManager.TryParseLocalFileDate(fileLabel, ref date) && this.mainForm.RadarManager.StartDate != date)
                    {
                        this.mainForm.RadarManager.StartDate = date;
                        this.mainForm.RadarManager.RequestProjectRefresh();
                        this.FillFileTable(mainForm.RadarManager.LoadTable(), true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// A click on the header (RowIndex below 0) of column 0 or 1 sorts the grid by column 1
    /// descending. It does nothing if the glyph already shows descending, so a second click does
    /// not reverse the order. The previously selected time is found again, reselected and scrolled
    /// into view.
    /// </summary>
    private void lstFiles_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // The non-short-circuit & here gives the same result as &&, because every operand is a
        // plain comparison.
        if (e.RowIndex < 0 & (e.ColumnIndex >= 0 & e.ColumnIndex <= 1))
        {
            bool flag = IsReady;
            try
            {
                // IsReady stays set while sorting and reselecting, so selection-change handlers
                // ignore these changes; finally restores the earlier value.
                IsReady = true;
                var item = lstFiles.Columns[1];
                // Programmatic mode means the grid does not sort on its own, and the glyph must be
                // set by hand after Sort.
                item.SortMode = DataGridViewColumnSortMode.Programmatic;
                if (item.HeaderCell.SortGlyphDirection != System.Windows.Forms.SortOrder.Descending)
                {
                    bool hadSelection = false;
                    DateTime selectedTime = System.DateTime.Now;
                    if (this.lstFiles.HasSingleSelectedRow())
                    {
                        hadSelection = true;
                        selectedTime = (DateTime)lstFiles.SelectedRows[0].Cells[1].Value;
                    }
                    lstFiles.Sort(item, ListSortDirection.Descending);
                    item.HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.Descending;
                    if (hadSelection)
                    {
                        this.lstFiles.ClearSelection();
                        int rowIndex;
                        for (rowIndex = 0; rowIndex < this.lstFiles.Rows.Count; rowIndex++)
                        {
                            // Rows are matched by exact DateTime equality with the value saved
                            // before sorting; only the first match is selected.
                            if ((DateTime)this.lstFiles.Rows[rowIndex].Cells[1].Value == selectedTime)
                            {
                                this.lstFiles.Rows[rowIndex].Selected = true;
                                // Estimates how many rows fit. Example: height 300, header 25, row
                                // height 22 gives 275 / 22 = 12 visible rows.
                                int visibleRows = (this.lstFiles.Height - this.lstFiles.ColumnHeadersHeight) / Convert.ToInt32(this.lstFiles.Rows[rowIndex].Height);
                                if ((long)rowIndex > Convert.ToInt64(this.lstFiles.FirstDisplayedScrollingRowIndex))
                                {
                                    // The grid scrolls only when the row is more than visibleRows
                                    // away from the top row. With the top at 10 and the row at 40,
                                    // the gap of 30 is more than 12, so the top becomes 40 - 12 =
                                    // 28; with the top at 50 and the row at 20, the top becomes
                                    // 20.
                                    if ((long)rowIndex - Convert.ToInt64(this.lstFiles.FirstDisplayedScrollingRowIndex) > Convert.ToInt64(visibleRows))
                                    {
                                        this.lstFiles.FirstDisplayedScrollingRowIndex = Convert.ToInt32(unchecked((long)rowIndex - Convert.ToInt64(visibleRows)));
                                    }
                                }
                                else if (Convert.ToInt64(this.lstFiles.FirstDisplayedScrollingRowIndex) - (long)rowIndex > Convert.ToInt64(visibleRows))
                                {
                                    this.lstFiles.FirstDisplayedScrollingRowIndex = rowIndex;
                                }
                                break;
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return;
            }
            finally
            {
                IsReady = flag;
            }
        }
    }

    private void lstFiles_Sorted(object sender, System.EventArgs e)
    {
        // Row colouring is applied again after every sort, because sorting moves the rows.
        ColorRows();
    }

    /// <summary>
    /// Redraws the tracking overlays once after the map's visible layers have changed.
    /// HasVisibleLayers is cleared first so later calls do nothing until it is set again. The
    /// redraw only happens if the tracking layer has at least one item within the whole-world
    /// extent.
    /// </summary>
    internal void RefreshExtent()
    {
        if (mainForm.RadarManager != null && mainForm.RadarManager.HasShapeFile() && mainForm.HasVisibleLayers)
        {
            mainForm.HasVisibleLayers = false;
            if (trackingLayer != null && trackingLayer.Items != null && trackingLayer.FindFirst(TGIS_Utils.GisWholeWorld()) != null)
            {
                ClearTrackingLayer();
                ShowTrackingOverlays();
            }
        }
    }

    /// <summary>
    /// Handles a click on a layer gallery item. The arrow item toggles the gallery mode; a click at
    /// or right of a table item's icon opens that layer's table; other clicks go to HandleItemClick
    /// and refresh the view. mainForm.IsBusy guards against re-entry, and finally restores its
    /// earlier value.
    /// </summary>
    private void GalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        NGalleryItem nGalleryItem = e.Item;
        if (nGalleryItem == null)
        {
            return;
        }
        bool flag = mainForm.IsBusy;
        try
        {
            if (!mainForm.IsBusy)
            {
                if (mainForm.GetActiveProject() == null)
                {
                    // A click with no active project only shows a message.
                    FormMessage.ShowTextWithIcon(KeyStore.FirstKey, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                else
                {
                    // The arrow item toggles the gallery mode stored as a bool in its Tag. A
                    // non-bool Tag does nothing.
                    if (nGalleryItem.Label.ItemStyle == ItemStyle.TextOnImage)
                    {
                        object value = nGalleryItem.Label.Tag;
                        if (value is bool)
                        {
                            bool value2 = (bool)value;
                            this.PopulateGallery(!value2);
                        }
                        return;
                    }
                    int num = this.GetItemKeyIndex(nGalleryItem);
                    if (nGalleryItem is TableGalleryItem && ((TableGalleryItem)nGalleryItem).ShowTableIcon)
                    {
                        // The mouse position is read at handling time and turned into gallery
                        // coordinates to tell an icon click from a label click.
                        Point point = System.Windows.Forms.Control.MousePosition;
                        point = this.GalleryPanel.PointToClient(point);
                        if (point.X >= ((TableGalleryItem)nGalleryItem).IconBounds.X)
                        {
                            // IsBusy is set before the table opens, and finally puts back the
                            // value saved at entry once this method returns.
                            mainForm.IsBusy = true;
                            mainForm.tableTab.Activate();
                            mainForm.GIStable.ShowLayerTable(num);
                            return;
                        }
                    }

                    HandleItemClick(nGalleryItem);
                    mainForm.RefreshCurrentView();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            mainForm.IsBusy = flag;
        }
        return;
    }
    /// <summary>
    /// Takes colours from the current palette for the control, the grid, the gallery panel (if
    /// present) and the colour panel.
    /// </summary>
    public void ApplyTheme()
    {
        this.BackColor = NUIManager.Palette.Control;
        AppHelpers.ApplyPaletteToGrid(this.lstFiles);
        if (this.GalleryPanel != null)
        {
            this.GalleryPanel.FillInfo.Color = this.mainForm.PanelColor;
        }
        this.ColorPanel.BackColor = this.mainForm.PanelColor;
    }
    /// <summary>
    /// Starts or stops map tracking mode to follow the check state of TrackingCommand. When it
    /// starts, running playback or refreshTimer is stopped and play and stop are enabled; the grid
    /// toggle is enabled only for Grid radar at its default grid. When it stops, playback ends and
    /// tracking mode is closed.
    /// </summary>
    private void TrackingCommand_Click(object sender, CommandEventArgs e)
    {
        if (!IsProjectReady)
        {
            return;
        }

        if (!ValidatePlaybackSetup())
        {
            return;
        }
        // While an auto-refresh import is running, the user is only asked whether to stop the
        // refresh. The method returns either way and tracking mode is left as it was.
        if (refreshTimer2.Enabled && ImportWorker.IsBusy)
        {
            if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8111"), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
            {
                StopRefresh();
            }
            return;
        }
        if (TrackingCommand.Checked)
        {
            if (IsVelocityVisible)
            {
                TogglePlayback();
            }
            else if (refreshTimer != null && refreshTimer.Enabled)
            {
                refreshTimer.Enabled = false;
            }

            ProfileView.ResetRecordCommand(TrackingCommand);
            mainForm.MapPanel.BeginTrackingMode();
            playCommand.Enabled = true;
            stopCommand.Enabled = true;
            if (mainForm.RadarManager != null && mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid && mainForm.RadarManager.IsGridDefault())
            {
                GridToggleCommand.Enabled = true;
                return;
            }
            GridToggleCommand.Enabled = false;
            return;
        }

        if (IsVelocityVisible)
        {
            TogglePlayback();
        }
        mainForm.MapPanel.EndTrackingMode(true);
    }
    /// <summary>
    /// Puts the tracking commands back to their idle state, cancels tracking mode on the map, and
    /// stops playback if it is visible.
    /// </summary>
    public void ResetTracking()
    {
        ProfileView.SetRecordingCommand(TrackingCommand);
        playCommand.Enabled = false;
        stopCommand.Enabled = false;

        GridToggleCommand.Enabled = false;
        
        mainForm.MapPanel.CancelTrackingMode();
        if (IsVelocityVisible)
        {
            TogglePlayback();
        }
    }
}
