/*
 * Responds to selection changes in the radar file list and draws speed and direction arrows over
 * the map viewer. When one row is selected, the handler shows that row's frame. For Grib2 it
 * applies rainfall values. For Grid it shows a grid frame. For other radar types it loads the
 * row's file as a viewer layer, plus its details text, supplement line and tracking overlays.
 * Members share several fields: the IsReady guard, lastFileName (so ClearPreviousTrack can remove
 * the previous layer), currentRowIndex, and tgis_LayerVector_0, the tracking layer that
 * EnsureTrackingLayer creates and DrawTrackingShape fills with polygon arrows. ShowTrackingInfo
 * and DrawConeFromDetails read speed and direction from sidecar text files before drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class ProjectControl : UserControl, ITabHost
{
    #region Events

    /// <summary>
    /// Runs the whole display step for the newly selected row. It returns early when the project is
    /// not ready, when another pass is already running, or when a shape edit cannot be ended.
    /// </summary>
    private void lstFiles_SelectionChanged(object sender, EventArgs e)
    {
        if (!this.IsProjectReady)
        {
            return;
        }
        // IsReady is true only while a pass is running, so selection events raised during that
        // pass (for example by the lstFiles.Refresh call below) return here instead of nesting.
        if (this.IsReady)
        {
            return;
        }
        // While a shape is being edited, the selection change proceeds only if EndShapeEdit
        // reports success; otherwise the old frame stays displayed.
        if ((this.mainForm.tgis_ViewerWnd_0.Editor.CurrentShape != null) && !this.mainForm.EndShapeEdit())
        {
            return;
        }
        try
        {
            // The flag and the viewer lock are set inside the try so that the finally block always
            // unlocks the viewer, refreshes it and clears the flag, even when loading throws.
            this.IsReady = true;
            this.mainForm.tgis_ViewerWnd_0.Lock();
            // Old tracking arrows and both speed labels are cleared first, so an empty or multiple
            // selection leaves them blank.
            this.ClearTrackingLayer();
            this.lblTracking.Text = "";
            this.lblTracking2.Text = "";
            if (this.lstFiles.HasSingleSelectedRow())
            {
                this.lstFiles.Refresh();
                if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
                {
                    TGIS_LayerVector radarLayer;
                    if (RadarRainfall.TryGetRadarLayer(out radarLayer))
                    {
                        // For Grib2 rows, cell 4 holds the value passed to ApplyRainfallValues.
                        // Nothing is applied when no radar layer is found, but attributes are
                        // refreshed either way.
                        RadarRainfall.ApplyRainfallValues(this.lstFiles.SelectedRows[0].Cells[4].Value, radarLayer);
                    }
                    this.mainForm.RefreshAttributesAsync();
                }
                else if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
                {
                    // For Grid rows, cell 4 holds the raw frame bytes and cell 0 supplies the text
                    // used to look up the frame details.
                    byte[] buffer = (byte[])this.lstFiles.SelectedRows[0].Cells[4].Value;
                    TGIS_LayerVector gridLayer;
                    if (GridHelper.TryFindGridLayer(out gridLayer))
                    {
                        GridHelper.ShowFrame(buffer, false, gridLayer);
                    }
                    string detailText = GridHelper.GetFrameDetails(this.lstFiles.SelectedRows[0].Cells[0].Value.ToString());
                    this.mainForm.DetailsPanel.SetProjectText(detailText, this.IsVelocityVisible);
                    this.mainForm.RefreshAttributesAsync();
                    this.mainForm.RefreshStableView();
                }
                else
                {
                    // The visible extent is captured before the previous layer is removed, so the
                    // view can return to it if the new layer overlaps it.
                    TGIS_Extent previousExtent = this.mainForm.tgis_ViewerWnd_0.VisibleExtent;
                    this.ClearPreviousTrack();
                    // Cell 2 holds the path of the frame file. Every sidecar file name below is
                    // this full path with a suffix appended.
                    string filePath = this.lstFiles.SelectedRows[0].Cells[2].Value.ToString();
                    // When no file exists at that path, only the details text is loaded and no
                    // layer is added.
                    if (!File.Exists(filePath))
                    {
                        // Products 7 and 8 or higher read their details from "<path>_sup.txt". All
                        // others read "<path>_details.txt".
                        if (this.cmbProduct.SelectedIndex >= 8 || this.cmbProduct.SelectedIndex == 7)
                        {
                            this.mainForm.DetailsPanel.LoadProjectFile(filePath + "_sup.txt", this.IsVelocityVisible);
                        }
                        else
                        {
                            string detailsPath = filePath + "_details.txt";
                            // If no details file exists but "<path>_velocity.txt" does, the
                            // velocity file is renamed to the details name, so this and later
                            // reads find it there.
                            if (!File.Exists(detailsPath))
                            {
                                string velocityPath = filePath + "_velocity.txt";
                                if (File.Exists(velocityPath))
                                {
                                    File.Move(velocityPath, detailsPath);
                                }
                            }
                            this.mainForm.DetailsPanel.LoadProjectFile(detailsPath, this.IsVelocityVisible);
                        }
                        this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
                    }
                    else
                    {
                        string name = Path.GetFileNameWithoutExtension(filePath);
                        // A layer is created only when none with this name is in the viewer yet.
                        // Otherwise the else branch removes the radar vector layers instead.
                        if (this.mainForm.tgis_ViewerWnd_0.Get(name) == null)
                        {
                            TGIS_Layer layer = this.CreateLayerForFile(filePath, name);
                            this.mainForm.SetCurrentLayer(layer);
                            if (!this.mainForm.IsNavigatorChecked())
                            {
                                this.mainForm.attrCtrl.ShowShapeFields(null);
                            }
                            if (this.mainForm.draggableTab4.Visible && !this.mainForm.GIStable.IsLayerNamed(layer.Name))
                            {
                                this.mainForm.GIStable.ShowLayer(this.mainForm.GetCurrentLayer());
                            }
                            // Remembered so that the next selection's ClearPreviousTrack can
                            // delete this layer by name.
                            this.lastFileName = name;
                            TGIS_Extent extent;
                            // The extent is taken in the viewer's coordinate system: the native
                            // extent when the systems match, otherwise the projected one.
                            if (layer.CS.IsSame(this.mainForm.tgis_ViewerWnd_0.CS))
                            {
                                extent = layer.Extent;
                            }
                            else
                            {
                                extent = layer.ProjectedExtent;
                            }
                            // The view moves only if the new layer does not overlap what is
                            // visible. It returns to the extent captured before loading if the
                            // layer overlaps that; otherwise it zooms to the layer.
                            if (!TGIS_Utils.GisIsCommonExtent(extent, this.mainForm.tgis_ViewerWnd_0.VisibleExtent))
                            {
                                if (TGIS_Utils.GisIsCommonExtent(extent, previousExtent))
                                {
                                    this.mainForm.tgis_ViewerWnd_0.VisibleExtent = previousExtent;
                                }
                                else
                                {
                                    this.mainForm.tgis_ViewerWnd_0.VisibleExtent = extent;
                                }
                            }
                            this.currentRowIndex = this.lstFiles.SelectedRows[0].Index;
                            if (layer is TGIS_LayerVector)
                            {
                                TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
                                if (this.cmbProduct.SelectedIndex == 7)
                                {
                                    this.StyleMarkerLayer(vectorLayer);
                                }
                            }
                            // Same details-file choice as in the branch above, now for a frame
                            // that is backed by a layer.
                            if (this.cmbProduct.SelectedIndex >= 8 || this.cmbProduct.SelectedIndex == 7)
                            {
                                this.mainForm.DetailsPanel.LoadProjectFile(filePath + "_sup.txt", this.IsVelocityVisible);
                            }
                            else
                            {
                                string detailsPath = filePath + "_details.txt";
                                if (!File.Exists(detailsPath))
                                {
                                    string velocityPath = filePath + "_velocity.txt";
                                    if (File.Exists(velocityPath))
                                    {
                                        File.Move(velocityPath, detailsPath);
                                    }
                                }
                                this.mainForm.DetailsPanel.LoadProjectFile(detailsPath, this.IsVelocityVisible);
                            }
                            // Product 7 loads the supplement line for the frame path itself.
                            // Otherwise, when export is enabled, the derived shapefile is loaded
                            // as a second styled layer, together with its own supplement line.
                            if (this.cmbProduct.SelectedIndex == 7)
                            {
                                this.LoadSupplementLine(filePath);
                            }
                            else if (this.mainForm.radarDataManager.ExportEnabled)
                            {
                                filePath = this.mainForm.radarDataManager.BuildShapefilePath(filePath);
                                name = Path.GetFileNameWithoutExtension(filePath);
                                if (File.Exists(filePath))
                                {
                                    layer = TGIS_Utils.GisCreateLayer(name, filePath);
                                    this.mainForm.AddLayerWithRefresh(layer, false);
                                    if (layer is TGIS_LayerVector)
                                    {
                                        TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
                                        this.StyleMarkerLayer(vectorLayer);
                                    }
                                    this.LoadSupplementLine(filePath);
                                }
                            }
                            // Arrows are drawn last, after all layers are added, so the tracking
                            // layer can be moved to the end of the layer list.
                            this.ShowTrackingOverlays();
                        }
                        else
                        {
                            // Names are gathered first and deleted in a second loop, so removing
                            // layers does not shift the indices of the Items list being walked.
                            List<string> layerNames = new List<string>();
                            for (int i = 0; i < this.mainForm.tgis_ViewerWnd_0.Items.Count; i++)
                            {
                                TGIS_Layer layer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i);
                                if (layer is TGIS_LayerVector)
                                {
                                    layer = (TGIS_LayerVector)layer;
                                    if (this.mainForm.radarDataManager.IsRadarFile(layer.Path))
                                    {
                                        layerNames.Add(layer.Name);
                                    }
                                }
                            }
                            for (int j = 0; j < layerNames.Count; j++)
                            {
                                this.mainForm.DeleteLayerByName(layerNames[j]);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are reported in a dialog rather than rethrown; the finally block still
            // restores the viewer.
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.RestoreViewState();
            this.IsReady = false;
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Creates a layer from a file, adds it to the viewer and returns it. For vector layers other
    /// than product 7, a product-specific render config is applied only when "&lt;folder&gt;.ini"
    /// exists; the layer is then activated and drawn at transparency 30. The shared coordinate
    /// system is assigned before and again after AddLayerWithRefresh. If that system is unknown,
    /// the viewer's own system is used.
    /// </summary>
    private TGIS_Layer CreateLayerForFile(string filePath, string layerName)
    {
        TGIS_Layer layer = TGIS_Utils.GisCreateLayer(layerName, filePath);
        TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
        if (vectorLayer != null && this.cmbProduct.SelectedIndex != 7)
        {
            string configName = this.mainForm.radarDataManager.GetRenderFolder(this.cmbProduct.SelectedIndex);
            if (File.Exists(configName + ".ini"))
            {
                vectorLayer.ConfigName = configName;
                if (!vectorLayer.Active)
                {
                    vectorLayer.Active = true;
                }
                vectorLayer.Transparency = 30;
            }
        }
        layer.CS = FormMain.tgis_CSCoordinateSystem_0;
        this.mainForm.AddLayerWithRefresh(layer, false);
        layer.CS = FormMain.tgis_CSCoordinateSystem_0;
        if (layer.CS is TGIS_CSUnknownCoordinateSystem)
        {
            layer.CS = this.mainForm.tgis_ViewerWnd_0.CS;
        }
        return layer;
    }

    /// <summary>
    /// Unlocks the viewer if it is locked, redraws it and, for WSR88D_NWS and UF data, refreshes
    /// the layer gallery. Exceptions are shown in a dialog and not rethrown, because this method
    /// runs inside a finally block.
    /// </summary>
    private void RestoreViewState()
    {
        try
        {
            if (this.mainForm.tgis_ViewerWnd_0.IsLocked)
            {
                this.mainForm.tgis_ViewerWnd_0.Unlock();
            }
            this.mainForm.RefreshViewer();
            if ((this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.WSR88D_NWS) || (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF))
            {
                this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Removes the layers added for the previous selection. Grib2 and Grid frames add no such
    /// layers, and nothing is done before the first file has been shown. For WSR88D_NWS it also
    /// removes the companion layers: the "&lt;name&gt;.line" layer for product 7, or the exported
    /// shapefile layer and its ".line" layer when export or bias is enabled. These names mirror the
    /// ones LoadSupplementLine builds.
    /// </summary>
    private void ClearPreviousTrack()
    {
        if (this.mainForm.radarDataManager.RadarType != RadarDataManager.TRadarType.Grib2 && this.mainForm.radarDataManager.RadarType != RadarDataManager.TRadarType.Grid && !string.IsNullOrEmpty(this.lastFileName))
        {
            TGIS_LayerVector previousLayer = VectorLayerExtensions.FindLayerByName(this.mainForm.tgis_ViewerWnd_0, this.lastFileName) as TGIS_LayerVector;
            if (previousLayer != null)
            {
                this.mainForm.DeleteLayerByName(this.lastFileName);
            }
            if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.WSR88D_NWS)
            {
                if (this.cmbProduct.SelectedIndex == 7)
                {
                    string lineLayerName = this.lastFileName + ".line";
                    this.mainForm.RemoveLayerIfPresent(lineLayerName);
                }
                else if (this.mainForm.radarDataManager.ExportEnabled || this.mainForm.radarDataManager.BiasEnabled)
                {
                    string shapeName = this.mainForm.radarDataManager.BuildShapefilePath(this.lastFileName);
                    shapeName = Path.GetFileNameWithoutExtension(shapeName);
                    this.mainForm.RemoveLayerIfPresent(shapeName);
                    shapeName += ".line";
                    this.mainForm.RemoveLayerIfPresent(shapeName);
                }
            }
        }
    }

    /// <summary>
    /// Draws the tracking overlays for a single selected WSR88D_NWS row. With bias enabled, it
    /// shows supplement-based info for the raw path. With the radar manager enabled and the
    /// velocity checkbox usable, it shows the velocity arrow for products below 6 or 8 and above.
    /// For forecast file names it then draws the cone, which first clears every arrow drawn above.
    /// </summary>
    private void ShowTrackingOverlays()
    {
        if (this.lstFiles.HasSingleSelectedRow() 
            && this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.WSR88D_NWS)
        {
            string filePath = this.lstFiles.SelectedRows[0].Cells[2].Value.ToString();
            // The velocity lookup uses the exported shapefile path when export is on, except for
            // product 7.
            if (this.cmbProduct.SelectedIndex != 7 && this.mainForm.radarDataManager.ExportEnabled)
            {
                filePath = this.mainForm.radarDataManager.BuildShapefilePath(filePath);
            }
            if (this.mainForm.radarDataManager.BiasEnabled)
            {
                this.ShowTrackingInfo(this.lstFiles.SelectedRows[0].Cells[2].Value.ToString(), false);
            }
            if (this.mainForm.radarDataManager.IsEnabled && this.chkVelocityVector.Enabled)
            {
                if (this.cmbProduct.SelectedIndex < 6 || this.cmbProduct.SelectedIndex >= 8)
                {
                    this.ShowTrackingInfo(filePath, true);
                }
            }
            // The raw path is reread from the row, because filePath may have been replaced by the
            // shapefile path above.
            filePath = this.lstFiles.SelectedRows[0].Cells[2].Value.ToString();
            if (RadarDataManager.IsForecastFileName(filePath))
            {
                this.DrawConeFromDetails(filePath);
            }
        }
    }

    /// <summary>
    /// Loads "&lt;path&gt;_line.shp" as a layer named after the file plus ".line" and styles it. It
    /// then reads speed and direction from "&lt;path&gt;_sup.txt" into lblTracking. For example,
    /// "D:\r\K1.dat" gives "D:\r\K1.dat_line.shp", layer "K1.line" and "D:\r\K1.dat_sup.txt". A
    /// failure while loading the line is written to the console and does not stop the supplement
    /// read.
    /// </summary>
    private void LoadSupplementLine(string filePath)
    {
        string baseName = Path.GetFileNameWithoutExtension(filePath);
        string basePath = filePath;
        filePath = basePath + "_line.shp";
        if (File.Exists(filePath))
        {
            try
            {
                TGIS_Layer layer = TGIS_Utils.GisCreateLayer(baseName + ".line", filePath);
                this.mainForm.AddLayerWithRefresh(layer, false);
                if (layer is TGIS_LayerVector)
                {
                    TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
                    this.StyleLineLayer(vectorLayer);
                    // The layer is fetched again by name so that MoveLayerToTop receives the
                    // instance held in the viewer's Items, which it matches by reference.
                    layer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Get(layer.Name);
                    this.MoveLayerToTop(layer);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }
        filePath = basePath + "_sup.txt";
        double direction = 0.0;
        double speed = 0f;
        double directionValue = direction;
        double speedValue = speed;
        // The values are copied only when the read succeeds, so the label keeps its cleared text
        // when no supplement is found.
        bool found = this.mainForm.radarDataManager.ReadStormSpeedDirection(filePath, ref directionValue, ref speedValue);
        if (found)
        {
            direction = directionValue;
            speed = speedValue;
            this.lblTracking.Text = this.mainForm.radarDataManager.FormatSpeed(direction, speed);
        }
    }

    /// <summary>
    /// Swaps the given layer with the item just before it, moving it one position toward index 0,
    /// then redraws and refreshes the gallery. Nothing changes when the layer is null, not found,
    /// or already at index 0.
    /// </summary>
    private void MoveLayerToTop(TGIS_Layer targetLayer)
    {
        if (targetLayer != null)
        {
            for (int i = 0; i < this.mainForm.tgis_ViewerWnd_0.Items.Count; i++)
            {
                TGIS_Layer layer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i);
                if (layer == targetLayer && i > 0)
                {
                    TGIS_Layer movedLayer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i);
                    this.mainForm.tgis_ViewerWnd_0.Items.set_Items(i, (TGIS_LayerAbstract)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i - 1));
                    this.mainForm.tgis_ViewerWnd_0.Items.set_Items(i - 1, (TGIS_LayerAbstract)movedLayer);
                    this.mainForm.RefreshViewer();
                    this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reads speed and direction for a frame and draws one arrow. For products below 6 or 8 and
    /// above, a velocity request reads the details file and sets lblTracking2; when there is no
    /// details file it stops with nothing drawn. Non-velocity requests, and every product from 6 to
    /// 7, fall through to the supplement file. That file is resolved through BuildShapefilePath
    /// except for product 7, shown in lblTracking, and drawn.
    /// </summary>
    private void ShowTrackingInfo(string filePath, bool isVelocity)
    {
        double direction = 0.0;
        double speed = 0f;
        double directionValue = direction;
        double speedValue = speed;
        if (this.cmbProduct.SelectedIndex < 6 || this.cmbProduct.SelectedIndex >= 8)
        {
            string detailsPath = filePath + "_details.txt";
            if (!File.Exists(detailsPath))
            {
                string velocityPath = filePath + "_velocity.txt";
                if (File.Exists(velocityPath))
                {
                    // Same rename of a velocity file to the details name as in the selection
                    // handler, so both readers see one file.
                    File.Move(velocityPath, detailsPath);
                }
            }
            if (isVelocity && File.Exists(detailsPath))
            {
                bool found = this.mainForm.radarDataManager.ReadStormSpeedDirection(detailsPath, ref directionValue, ref speedValue);
                if (found)
                {
                    direction = directionValue;
                    speed = speedValue;
                    string speedText = this.mainForm.radarDataManager.FormatSpeed(direction, speed);
                    if (isVelocity)
                    {
                        this.lblTracking2.Text = speedText;
                    }
                    else
                    {
                        this.lblTracking.Text = speedText;
                    }
                    this.DrawTrackingCone(direction, speed, isVelocity);
                }
                return;
            }
            if (isVelocity)
            {
                return;
            }
        }
        // For product 7 the supplement is read from "<path>_sup.txt" directly. Other products read
        // it next to the exported shapefile path.
        if (this.cmbProduct.SelectedIndex != 7)
        {
            filePath = this.mainForm.radarDataManager.BuildShapefilePath(filePath);
        }
        filePath += "_sup.txt";
        bool supplementFound = this.mainForm.radarDataManager.ReadStormSpeedDirection(filePath, ref directionValue, ref speedValue);
        if (supplementFound)
        {
            direction = directionValue;
            speed = speedValue;
            this.lblTracking.Text = this.mainForm.radarDataManager.FormatSpeed(direction, speed);
            this.DrawTrackingCone(direction, speed, isVelocity);
        }
    }

    /// <summary>
    /// Draws the forecast arrows from "&lt;path&gt;_details.txt" for products below 6, after
    /// clearing all tracking shapes. With a cone, three arrows are drawn at direction−spread,
    /// direction and direction+spread. Only the last one drawn is labeled and filled, so the order
    /// picks the labeled arrow. For example, direction 90 and spread 15 give 75, 90 and 105. Minus
    /// labels 75, Plus labels 105, and any other cone labels 90.
    /// </summary>
    private void DrawConeFromDetails(string filePath)
    {
        this.ClearTrackingLayer();
        if (this.cmbProduct.SelectedIndex < 6)
        {
            string detailsPath = filePath + "_details.txt";
            if (File.Exists(detailsPath))
            {
                double speed;
                double direction;
                bool found = this.mainForm.radarDataManager.ParseForecastFile(detailsPath,
                    out speed, out direction, out bool hasCone, out double spread, out RadarDataManager.TCone cone);
                if (found)
                {
                    if (hasCone)
                    {
                        // Directions are in degrees here; DrawTrackingShape converts them to
                        // radians.
                        double lowerDirection = direction - spread;
                        double upperDirection = direction + spread;
                        if (cone == RadarDataManager.TCone.Minus)
                        {
                            this.DrawTrackingShape(upperDirection, speed, false, true, false);
                            this.DrawTrackingShape(direction, speed, false, true, false);
                            this.DrawTrackingShape(lowerDirection, speed, false, true, true);
                        }
                        else if (cone == RadarDataManager.TCone.Plus)
                        {
                            this.DrawTrackingShape(lowerDirection, speed, false, true, false);
                            this.DrawTrackingShape(direction, speed, false, true, false);
                            this.DrawTrackingShape(upperDirection, speed, false, true, true);
                        }
                        else
                        {
                            this.DrawTrackingShape(lowerDirection, speed, false, true, false);
                            this.DrawTrackingShape(upperDirection, speed, false, true, false);
                            this.DrawTrackingShape(direction, speed, false, true, true);
                        }
                    }
                    else
                    {
                        this.DrawTrackingShape(direction, speed, false, true, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes every shape on the tracking layer but keeps the layer itself. If deleting throws,
    /// the error is written to the console and the field is set to null.
    /// </summary>
    internal void ClearTrackingLayer()
    {
        if (this.tgis_LayerVector_0 != null)
        {
            try
            {
                VectorLayerExtensions.DeleteAllShapes(this.tgis_LayerVector_0);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                this.tgis_LayerVector_0 = null;
            }
        }
    }

    /// <summary>
    /// Deletes the tracking shapes whose fill is neither LightGreen nor Red; with either isVelocity
    /// value, those two colours are kept. A velocity arrow is filled with 128,255,128, which
    /// differs from LightGreen (144,238,144), so it is removed. The viewer redraws only if at least
    /// one shape was deleted. On an exception the field is set to null.
    /// </summary>
    private void RemoveTrackingShapes(bool isVelocity)
    {
        bool removed = false;
        if (this.tgis_LayerVector_0 != null)
        {
            try
            {
                TGIS_Shape shape = this.tgis_LayerVector_0.FindFirst(TGIS_Utils.GisWholeWorld());
                while (shape != null)
                {
                    Color color = ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)shape.Params.Area).Color);
                    if (AppHelpers.SameArgbColor(color, Color.LightGreen))
                    {
                        shape = this.tgis_LayerVector_0.FindNext();
                    }
                    else
                    {
                        if (isVelocity)
                        {
                            if (AppHelpers.SameArgbColor(color, Color.Red))
                            {
                                shape = this.tgis_LayerVector_0.FindNext();
                                continue;
                            }
                        }
                        else if (AppHelpers.SameArgbColor(color, Color.Red))
                        {
                            shape = this.tgis_LayerVector_0.FindNext();
                            continue;
                        }
                        this.tgis_LayerVector_0.Delete(shape.Uid);
                        removed = true;
                        shape = this.tgis_LayerVector_0.FindNext();
                    }
                }
                if (removed)
                {
                    this.mainForm.RefreshViewer();
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                this.tgis_LayerVector_0 = null;
            }
        }
    }

    /// <summary>
    /// Clears the tracking shapes and the first tracking label; lblTracking2 is left unchanged.
    /// </summary>
    internal void ResetTrackingLabel()
    {
        this.ClearTrackingLayer();
        this.lblTracking.Text = string.Empty;
    }

    /// <summary>
    /// A measured, non-forecast arrow that carries a speed label.
    /// </summary>
    private void DrawTrackingCone(double direction, double speed, bool isVelocity)
    {
        this.DrawTrackingShape(direction, speed, isVelocity, false, true);
    }

    /// <summary>
    /// Builds one arrow polygon on the tracking layer. The tail sits at the center of the visible
    /// extent and the arrow points along a compass direction given in degrees. Its length grows
    /// with speed, and its head scales with the visible height. Fill colour marks the kind of
    /// arrow, and RemoveTrackingShapes relies on that colour. Errors are shown in a dialog.
    /// </summary>
    private void DrawTrackingShape(double direction, double speed, bool isVelocity, bool isForecast, bool showLabel)
    {
        string fieldName = "label";
        try
        {
            this.EnsureTrackingLayer();
            double speedKmh;
            // Measured speeds are multiplied by 1.852 (knots to km/h) for the label, and the cast
            // truncates the result. For example, 20 becomes 37.04, shown as "37 km/h". Forecast
            // speeds are labeled unchanged.
            if (isForecast)
            {
                speedKmh = speed;
            }
            else
            {
                speedKmh = speed * 1.852;
            }
            int roundedSpeed = (int)speedKmh;
            string label = $"{roundedSpeed} km/h";
            // A forecast label gets a second line with the compass direction. A measured arrow
            // first removes earlier arrows, so each new arrow replaces them rather than piling up.
            if (isForecast)
            {
                label = label + "\r\n" + this.mainForm.radarDataManager.GetCompassDirection(direction);
            }
            else
            {
                this.RemoveTrackingShapes(isVelocity);
            }
            // Degrees become radians and are reduced while above 2π. Exactly 2π is kept, and its
            // cos and sin equal those of 0.
            direction = direction * 3.141592653589793 / 180.0;
            double twoPi = 6.283185307179586;
            double halfPi = 1.5707963267948966;
            double threeHalfPi = 4.71238898038469;
            while (direction > twoPi)
            {
                direction -= twoPi;
            }
            double angle = direction;
            // Converts a compass bearing, measured clockwise from north, to a math angle measured
            // counterclockwise from east. Bearing 0 gives 2π+π/2, reduced to π/2, pointing north.
            // Bearing 90 gives exactly 2π, pointing east.
            direction = twoPi - direction + halfPi;
            while (direction > twoPi)
            {
                direction -= twoPi;
            }
            // The original speed, not the km/h value, sets the extra length in screen units; it is
            // divided by zoom below. Speed 10 gives 45.
            speed = speed * 4.0 + 5.0;
            TGIS_Point center = TGIS_Utils.GisCenterPoint(this.mainForm.tgis_ViewerWnd_0.VisibleExtent);
            double zoom = this.mainForm.tgis_ViewerWnd_0.Zoom;
            double centerX = center.X;
            double centerY = center.Y;
            // When both arrow kinds are shown and the layer already has a shape, the velocity
            // arrow's tail moves 50 screen units up and the other arrow's tail moves down, so the
            // two do not overlap.
            if (!isForecast)
            {
                if (this.chkShowVelocity.Checked && isVelocity)
                {
                    TGIS_Shape existingShape = this.tgis_LayerVector_0.FindFirst(TGIS_Utils.GisWholeWorld());
                    if (existingShape != null)
                    {
                        centerY += 50.0 / zoom;
                    }
                }
                if (this.chkVelocityVector.Checked && !isVelocity)
                {
                    TGIS_Shape existingShape2 = this.tgis_LayerVector_0.FindFirst(TGIS_Utils.GisWholeWorld());
                    if (existingShape2 != null)
                    {
                        centerY -= 50.0 / zoom;
                    }
                }
            }
            // One twentieth of the visible height is used both as the fixed extra length added to
            // the tip and as the length of each head side. A zero-height view returns before any
            // shape is created.
            double arrowSize = (this.mainForm.tgis_ViewerWnd_0.VisibleExtent.YMax - this.mainForm.tgis_ViewerWnd_0.VisibleExtent.YMin) / 20.0;
            if (arrowSize == 0.0)
            {
                return;
            }
            double offsetX = Math.Cos(direction) * speed;
            double offsetY = Math.Sin(direction) * speed;
            double tipX = centerX + offsetX / zoom + Math.Cos(direction) * arrowSize;
            double tipY = centerY + offsetY / zoom + Math.Sin(direction) * arrowSize;
            TGIS_Point tip = new TGIS_Point(tipX, tipY);
            // The angle is re-expressed within (−π, π] for the head calculation.
            angle = direction;
            if (angle > 3.141592653589793)
            {
                angle = -(twoPi - angle);
            }
            double pointY;
            double rightLength;
            double leftLength;
            // A negative length makes the head sides run back from the tip, because their angles
            // point in the direction of travel.
            if (speed > 0.0)
            {
                leftLength = -arrowSize;
                rightLength = -arrowSize;
            }
            else
            {
                leftLength = arrowSize;
                rightLength = arrowSize;
            }
            // Each head side is π/6 (30°) off the arrow axis.
            double headAngle = 0.5235987755982988;
            double leftAngle = angle + headAngle;
            double rightAngle = angle - headAngle;
            // Subtracting π from the angle and negating the length together leave the point
            // unchanged, since cos(a−π)·(−L) = cos(a)·L and the same holds for sine. The angle
            // value just stays within ±π/2.
            if (angle > 0.0)
            {
                if (leftAngle > 1.5707963267948966)
                {
                    leftAngle = -(3.141592653589793 - leftAngle);
                    leftLength = -leftLength;
                }
            }
            else if (rightAngle < -1.5707963267948966)
            {
                rightAngle = -(3.141592653589793 - rightAngle);
                rightLength = -rightLength;
            }
            double pointX = Math.Cos(leftAngle) * leftLength + tipX;
            pointY = Math.Sin(leftAngle) * leftLength + tipY;
            TGIS_Point leftPoint = new TGIS_Point(pointX, pointY);
            pointX = Math.Cos(rightAngle) * rightLength + tipX;
            pointY = Math.Sin(rightAngle) * rightLength + tipY;
            TGIS_Point rightPoint = new TGIS_Point(pointX, pointY);
            // In these angle ranges the two head corners are swapped, so the right and left points
            // below are paired consistently.
            if (Math.Abs(angle) == 3.141592653589793 
                || (angle > halfPi && angle < 3.141592653589793 
                    || (angle >= -halfPi && angle < 0.0)))
            {
                TGIS_Point swap = rightPoint;
                rightPoint = leftPoint;
                leftPoint = swap;
            }
            // The shaft half-width is a quarter of the gap between the head corners. With 30°
            // sides that gap equals arrowSize, so the half-width is arrowSize/4.
            double halfWidth = Math.Sqrt((rightPoint.X - leftPoint.X) * (rightPoint.X - leftPoint.X) 
                + (rightPoint.Y - leftPoint.Y) * (rightPoint.Y - leftPoint.Y)) / 4.0;
            // These shift components run perpendicular to the axis. Their signs are adjusted per
            // quadrant so that each base and tail point below moves inward or outward from the
            // axis.
            double shiftX = halfWidth * Math.Sin(direction);
            double shiftY = halfWidth * Math.Cos(direction);
            if (angle < 0.0)
            {
                shiftY = -shiftY;
            }
            if ((angle > halfPi && angle <= 3.141592653589793) || angle < -halfPi)
            {
                shiftX = -shiftX;
            }
            // Inner base of the shaft on the right-hand head corner's side.
            if (direction > 0.0 && direction < 3.141592653589793)
            {
                pointX = rightPoint.X + shiftX;
            }
            else
            {
                pointX = rightPoint.X - shiftX;
            }
            if (direction > halfPi && direction < threeHalfPi)
            {
                pointY = rightPoint.Y + shiftY;
            }
            else
            {
                pointY = rightPoint.Y - shiftY;
            }
            TGIS_Point rightBase = new TGIS_Point(pointX, pointY);
            // The two tail corners straddle the arrow's starting point (centerX, centerY).
            if (direction > 0.0 && direction < 3.141592653589793)
            {
                pointX = centerX - shiftX;
            }
            else
            {
                pointX = centerX + shiftX;
            }
            if (direction > halfPi && direction < threeHalfPi)
            {
                pointY = centerY - shiftY;
            }
            else
            {
                pointY = centerY + shiftY;
            }
            TGIS_Point rightTail = new TGIS_Point(pointX, pointY);
            if (direction > 0.0 && direction < 3.141592653589793)
            {
                pointX = centerX + shiftX;
            }
            else
            {
                pointX = centerX - shiftX;
            }
            if (direction > halfPi && direction < threeHalfPi)
            {
                pointY = centerY + shiftY;
            }
            else
            {
                pointY = centerY - shiftY;
            }
            TGIS_Point leftTail = new TGIS_Point(pointX, pointY);
            if (direction > 0.0 && direction < 3.141592653589793)
            {
                pointX = leftPoint.X - shiftX;
            }
            else
            {
                pointX = leftPoint.X + shiftX;
            }
            if (direction > halfPi && direction < threeHalfPi)
            {
                pointY = leftPoint.Y - shiftY;
            }
            else
            {
                pointY = leftPoint.Y + shiftY;
            }
            TGIS_Point leftBase = new TGIS_Point(pointX, pointY);
            // The closed outline runs tip, right head corner, right base, right tail, left tail,
            // left base, left head corner, and back to the tip.
            TGIS_Shape arrowShape = this.tgis_LayerVector_0.CreateShape(TGIS_ShapeType.Polygon);
            arrowShape.Lock(TGIS_Lock.Extent);
            arrowShape.Reset();
            arrowShape.AddPart();
            arrowShape.AddPoint(tip);
            arrowShape.AddPoint(rightPoint);
            arrowShape.AddPoint(rightBase);
            arrowShape.AddPoint(rightTail);
            arrowShape.AddPoint(leftTail);
            arrowShape.AddPoint(leftBase);
            arrowShape.AddPoint(leftPoint);
            arrowShape.AddPoint(tip);
            arrowShape.Unlock();
            // Colours: forecast arrows LightGreen, velocity arrows 128,255,128, other measured
            // arrows Red.
            if (!isForecast)
            {
                if (isVelocity)
                {
                    ((TGIS_ParamsFeature)arrowShape.Params.Area).Color = TGIS_Color.FromRGB(128, 255, 128);
                }
                else
                {
                    ((TGIS_ParamsFeature)arrowShape.Params.Area).Color = TGIS_Color.Red;
                }
            }
            else
            {
                ((TGIS_ParamsFeature)arrowShape.Params.Area).Color = ConversionExtensions.ToTatukColor(Color.LightGreen);
            }
            // Later attribute and style settings are applied to the shape returned by
            // MakeEditable.
            arrowShape = arrowShape.MakeEditable();
            // Labeled arrows get their text in the "label" field that the layer uses for labels.
            // Unlabeled cone sides are drawn with no fill and a light grey outline.
            if (showLabel)
            {
                this.mainForm.SetShapeAttribute(arrowShape, fieldName, label, false, null, false);
            }
            else
            {
                ((TGIS_ParamsFeature)arrowShape.Params.Area).Pattern = TGIS_BrushStyle.Clear;
                ((TGIS_ParamsFeature)arrowShape.Params.Area).OutlineColor = ConversionExtensions.ToTatukColor(Color.LightGray);
            }
            // When the layer's coordinate system is unknown it takes the viewer's. The extent is
            // then recalculated so the new shape counts toward it, and the tracking layer is moved
            // last in the viewer list.
            if (((TGIS_Layer)this.tgis_LayerVector_0).CS is TGIS_CSUnknownCoordinateSystem)
            {
                ((TGIS_Layer)this.tgis_LayerVector_0).CS = this.mainForm.tgis_ViewerWnd_0.CS;
            }
            ((TGIS_Layer)this.tgis_LayerVector_0).RecalcExtent();
            this.MoveTrackingLayerToEnd();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Moves the tracking layer to the last index of the viewer's Items by shifting every later
    /// layer one place down. For example, with 5 items and tracking at index 1, items 2 to 4 move
    /// to 1 to 3 and tracking goes to 4. It returns without redrawing when the layer is not in the
    /// list or is already last.
    /// </summary>
    private void MoveTrackingLayerToEnd()
    {
        int i = 0;
        TGIS_Layer trackingLayer = null;
        while (i < this.mainForm.tgis_ViewerWnd_0.Items.Count && this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i) != this.tgis_LayerVector_0)
        {
            i++;
        }
        if (i >= this.mainForm.tgis_ViewerWnd_0.Items.Count)
        {
            return;
        }
        trackingLayer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(i);
        if (i == this.mainForm.tgis_ViewerWnd_0.Items.Count - 1)
        {
            return;
        }
        int j = i;
        for (; j < this.mainForm.tgis_ViewerWnd_0.Items.Count - 1; j++)
        {
            this.mainForm.tgis_ViewerWnd_0.Items.set_Items(j, (TGIS_LayerAbstract)this.mainForm.tgis_ViewerWnd_0.Items.get_Items(j + 1));
        }
        this.mainForm.tgis_ViewerWnd_0.Items.set_Items(j, (TGIS_LayerAbstract)trackingLayer);
        this.mainForm.RefreshViewer();
    }

    /// <summary>
    /// Creates the tracking layer only when the viewer has no layer named "_Tracking_Layer_". The
    /// new layer has a 255-character string "label" field used as its label source, drawn
    /// middle-right, at transparency 60. When the layer already exists, the current field is left
    /// as it is.
    /// </summary>
    private void EnsureTrackingLayer()
    {
        string fieldName = "label";
        if (this.mainForm.tgis_ViewerWnd_0.Get("_Tracking_Layer_") == null)
        {
            this.tgis_LayerVector_0 = new TGIS_LayerVector
            {
                Name = "_Tracking_Layer_",
                TagInternal = 1,
                Transparency = 60,
                DefaultShapeType = TGIS_ShapeType.Polygon
            };
            this.tgis_LayerVector_0.AddField(fieldName, TGIS_FieldType.String, 255, 0);
            this.tgis_LayerVector_0.Params.Labels.Field = fieldName;
            this.tgis_LayerVector_0.Params.Labels.Position = TGIS_LabelPosition.MiddleRight;
            this.mainForm.AddLayerWithRefresh(this.tgis_LayerVector_0, false);
            this.mainForm.ReleaseLayer(this.tgis_LayerVector_0);
        }
    }

    private void pnlRadarProject_SizeChanged(object sender, EventArgs e)
    {
        this.LayoutRadarLabels();
    }

    /// <summary>
    /// Lays out the labels again and refills the file table from the radar manager.
    /// </summary>
    internal void ReloadProject()
    {
        this.LayoutRadarLabels();
        this.FillFileTable(this.mainForm.radarDataManager.LoadTable(), true);
    }

    /// <summary>
    /// A right click opens the context menu at the cursor; its export and clear commands are
    /// enabled only for NEXRAD data. Other clicks record the row index when exactly one row is
    /// selected.
    /// </summary>
    private void lstFiles_MouseUp(object sender, MouseEventArgs e)
    {
        if (!this.IsProjectReady)
        {
            return;
        }
        if (e.Button == MouseButtons.Right)
        {
            this.exportCommand.Enabled = (this.clearCommand.Enabled = ((this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.NEXRAD) ? true : false));
            this.gclass84_0.Show(Control.MousePosition);
            return;
        }
        if (this.lstFiles.HasSingleSelectedRow())
        {
            this.currentRowIndex = this.lstFiles.SelectedRows[0].Index;
        }
    }

    internal void SetFileListEnabled(bool enabled)
    {
        this.lstFiles.Enabled = enabled;
    }

    /// <summary>
    /// Exports or imports tracking data, for WSR88D_NWS or UF projects only and only when
    /// ValidateShapeKeys accepts the path; otherwise it returns without a message. WSR88D_NWS with
    /// product 6 calls ImportKbufRadar, and everything else calls ExportRainfallLayers. Messages
    /// are collected in one builder and logged under a localized title only when there is text. The
    /// control is disabled for the duration of the call.
    /// </summary>
    internal void ExportTracking(string filePath, bool overwrite, int timeStep, bool includeExtras)
    {
        StringBuilder messages = new StringBuilder();
        if (!this.IsProjectReady ||
            (this.mainForm.radarDataManager.RadarType != RadarDataManager.TRadarType.WSR88D_NWS && 
             this.mainForm.radarDataManager.RadarType != RadarDataManager.TRadarType.UF) ||
            !this.ValidateShapeKeys(filePath))
        {
            return;
        }
        this.Enabled = false;
        if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.WSR88D_NWS &&
            this.cmbProduct.SelectedIndex == 6)
        {
            this.mainForm.radarDataManager.ImportKbufRadar(filePath, overwrite, timeStep, messages);
        }
        else
        {
            this.mainForm.radarDataManager.ExportRainfallLayers(filePath, overwrite, timeStep, includeExtras, messages);
        }
        string message = messages.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            this.mainForm.WriteLogMessage(message, Localizer2.GetLocalizedString("8118"));
        }
        this.Enabled = true;
    }

    #endregion
}
