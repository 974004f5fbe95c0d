/*
 * Drives the map's results animation, its style presets and its video recording. Each frame reads
 * the animation position, turns each stored time series into a value for that time, and writes the
 * values into shape fields before the map is redrawn. Command-bar states are worked out from the
 * selected layer, the loaded models, whether a results file exists and whether animation is on.
 * Saved settings are read through a key-and-default delegate and matched against the preset list
 * `tracedPointSequences`. Video recording passes between `ShowVideoSetup`, `ExitVideoMode` and
 * `PrepareVideoMode`, and shares `recorder`, `overlayControl` and `savedExtent` with them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{

    /// <summary>
    /// Refreshes the view after a change of animation position. When `playTimer` is stopped, the
    /// selected junction's 2D depth cells are redrawn and the views are refreshed. If the animate
    /// bar is visible, only the step buttons are updated and the full command refresh is skipped.
    /// While the timer runs, the step buttons are updated and a lone selected project shape has its
    /// views refreshed.
    /// </summary>
    private void UpdateAnimationState2()
    {
        if (!playTimer.Enabled)
        {
            if (mainForm.displaySettings.DepthStyle.IsEnabled)
            {
                if (selectedJunction != null)
                {
                    TGIS_LayerVector cellLayer = (TGIS_LayerVector)GisViewer.Get("2D cells");
                    if (cellLayer != null)
                    {
                        Dictionary<string, MeshBuilder.MeshCell> cells = mainForm.GetMeshBuilder().GetSubcatchmentMap();
                        UpdateAnimatedShape(cellLayer, selectedJunction, cells);
                    }
                }
            }
            mainForm.RefreshViews();
            if (barAnimate.Visible)
            {
                // With looping on, the step buttons are left as they are, because a loop has no
                // first or last frame.
                if (!loopCommand.Checked)
                {
                    stepBackCommand.Enabled = AnimateControl.CanStepBack();
                    stepForwardCommand.Enabled = AnimateControl.CanStepForward();
                    // Rewind becomes available exactly when stepping back is possible, that is,
                    // when the position is past the first frame.
                    rewindCommand.Enabled = stepBackCommand.Enabled;
                }
                return;
            }
            // Runs only when the animate bar is hidden, so the normal command states come back.
            RefreshCommandStatesFromForm();
        }
        else
        {
            if (!loopCommand.Checked)
            {
                stepBackCommand.Enabled = AnimateControl.CanStepBack();
                stepForwardCommand.Enabled = AnimateControl.CanStepForward();
                rewindCommand.Enabled = stepBackCommand.Enabled;
                RefreshSelectedLayer();
            }
        }
    }

    private void RefreshSelectedLayer()
    {
        // Views are refreshed only when the selected layer is a project vector layer that has
        // exactly one selected shape, so that shape's views follow the frame.
        TGIS_LayerVector selectedLayer = mainForm.GetSelectedLayer() as TGIS_LayerVector;
        if (selectedLayer != null)
        {
            if (mainForm.IsProjectLayer(selectedLayer.Name))
            {
                if (AppHelpers.HasSingleSelectedShape(selectedLayer))
                {
                    mainForm.RefreshViews();
                }
            }
        }
    }

    /// <summary>
    /// Shows the date of the current frame and pushes it to the main form as an OLE Automation
    /// date. When `TimeSteps` is null or the position is out of range, nothing changes.
    /// </summary>
    private void UpdateTimeLabel()
    {
        int position = AnimateControl.GetPosition();
        if (TimeSteps != null && position >= 0 && position < TimeSteps.Length)
        {
            lblTime.Text = AppHelpers.FormatDateTime(TimeSteps[position]);
            lblTime.Refresh();
            // After the new text has resized the label, it is moved left so that its right edge
            // stays inside the control.
            if (lblTime.Bounds.Right > Width)
            {
                lblTime.Left = Width - lblTime.Width;
            }
            mainForm.SetCurrentTime(TimeSteps[position].ToOADate());
        }
    }

    /// <summary>
    /// Writes the current frame's values into the subcatchment layer at index 0 and, when ARM is on
    /// and elevation series exist, into the "ARM Subcatchments" layer. With a secondary model
    /// loaded, nothing is written.
    /// </summary>
    private void RefreshTimeSeriesLayers(bool useAbsolute)
    {
        if (mainForm.HasSecondaryModel())
        {
            return;
        }
        TGIS_LayerVector ls = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[0]);
        ApplyTimeSeriesToLayer(ls, mainForm.displaySettings.SubcatchmentStyle.Expression, seriesByLayer[0], useAbsolute);
        if (mainForm.GetLayerManager().IsArmEnabled() && elevationSeries != null)
        {
            ls = (TGIS_LayerVector)GisViewer.Get("ARM Subcatchments");
            if (ls != null)
            {
                ApplyTimeSeriesToLayer(ls, mainForm.displaySettings.SubcatchmentStyle.Expression, elevationSeries, useAbsolute);
            }
        }
    }

    /// <summary>
    /// Sets one value per shape for the current frame. Each dictionary key is a shape uid, looked
    /// up with `GetShape`, made editable, and given the frame value in `fieldName` through
    /// `SetShapeValue`. `useAbsolute` turns negative values such as reverse flows into their
    /// magnitude. `CachedPaint` is then switched on and the map is invalidated, so the new values
    /// are drawn once.
    /// </summary>
    private void ApplyTimeSeriesToLayer(TGIS_LayerVector layer, string fieldName, Dictionary<long, TimeSeriesType> seriesByUid, bool useAbsolute)
    {
        int position = AnimateControl.GetPosition();
        List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
        foreach (KeyValuePair<long, TimeSeriesType> keyValuePair in seriesByUid)
        {
            long key = keyValuePair.Key;
            TimeSeriesType timeSeries = keyValuePair.Value;
            float value = GetSeriesValue(timeSeries, position, TimeSteps);
            if (useAbsolute)
            {
                value = Math.Abs(value);
            }
            TGIS_Shape shape = layer.GetShape(key);
            shape = shape.MakeEditable();
            mainForm.SetShapeValue(shape, fieldName, value, false, list, false);
        }
        layer.CachedPaint = true;
        mainForm.InvalidateMap();
    }

    /// <summary>
    /// Returns the series value for one animation frame. Table-format series (or the format's zero
    /// value) are looked up by time as a step function. Each interval [Time[i-1], Time[i]) returns
    /// Value[i-1]. For example, with times 0:00, 0:05, 0:10 and values 1, 2, 3, a frame at 0:07
    /// falls in i=2 and returns 2. Frames before the first time or at or after the last one return
    /// 0. Other formats are indexed directly by frame number, and a frame past the end gives 0.
    /// </summary>
    internal float GetSeriesValue(TimeSeriesType series, int frameIndex, DateTime[] times)
    {
        float result;
        if (series.Fn.TSFile.Format == FileFormat.Table || 0 == series.Fn.TSFile.Format)
        {
            result = 0f;
            // A frame index beyond `times` leaves the result at 0 instead of indexing out of
            // range.
            if (frameIndex < times.Length)
            {
                DateTime t = times[frameIndex];
                for (int i = 1; i < series.Value.Length; i++)
                {
                    if (series.Time[i - 1] <= t && t < series.Time[i])
                    {
                        result = series.Value[i - 1];
                        break;
                    }
                }
            }
        }
        else if (series.Value != null)
        {
            if (frameIndex < series.Value.Length)
            {
                result = series.Value[frameIndex];
            }
            else
            {
                result = 0f;
            }
        }
        else
        {
            result = 0f;
        }
        return result;
    }

    /// <summary>
    /// Applies node time series to every layer index from `GetLayerIndices`, using the node style's
    /// expression as the target field. Empty series and missing layers are skipped.
    /// </summary>
    private void ApplyNodeTimeSeries(bool useAbsolute)
    {
        foreach (int index in GetLayerIndices())
        {
            if (seriesByLayer[index].Count != 0)
            {
                TGIS_LayerVector layer = mainForm.GetLayerByIndex(index);
                if (layer != null)
                {
                    ApplyTimeSeriesToLayer(layer, mainForm.displaySettings.NodeStyle.Expression, seriesByLayer[index], useAbsolute);
                }
            }
        }
    }

    /// <summary>
    /// Works the same way as the node pass, but over `GetChemicalLayerIndices` and with the link
    /// style's expression as the field.
    /// </summary>
    private void ApplyLinkTimeSeries(bool useAbsolute)
    {
        foreach (int index in GetChemicalLayerIndices())
        {
            if (seriesByLayer[index].Count != 0)
            {
                TGIS_LayerVector layer = mainForm.GetLayerByIndex(index);
                if (layer != null)
                {
                    ApplyTimeSeriesToLayer(layer, mainForm.displaySettings.LinkStyle.Expression, seriesByLayer[index], useAbsolute);
                }
            }
        }
    }

    /// <summary>
    /// Reuses `overlayControl` when that same instance is already a child of the viewer and
    /// re-docks it. Otherwise a new one is created, added, docked to fill the viewer and given a
    /// capture of the current map bitmap.
    /// </summary>
    private void AttachOverlayControl()
    {
        foreach (Control control in GisViewer.Controls)
        {
            Control11 overlay = control as Control11;
            // Matches by reference. A `Control11` that is a child of the viewer but is not the
            // stored one does not count, so a new overlay is added.
            if (overlay != null && control == overlayControl)
            {
                overlayControl = overlay;
                overlayControl.Dock = DockStyle.Fill;
                return;
            }
        }
        overlayControl = new Control11();
        GisViewer.Controls.Add(overlayControl);
        overlayControl.Dock = DockStyle.Fill;
        overlayControl.CaptureMapBitmap(GisViewer);
    }

    /// <summary>
    /// Reads the selection from the main form and recomputes command states. If `mainForm` is null,
    /// `hasSelection` stays false and every selection-based command is disabled.
    /// </summary>
    internal void RefreshCommandStatesFromForm()
    {
        bool hasSelection = false;
        TGIS_Shape selectedShape;
        bool isMultiple;
        mainForm?.GetSelectionState(out hasSelection, out isMultiple, out selectedShape);
        UpdateCommandStates(hasSelection);
    }

    /// <summary>
    /// Sets the enabled state of every map command. Editing needs an editable, unlocked layer, and
    /// selection commands need a selection as well. While `animateCommand` is checked, all layer,
    /// edit and selection flags are forced off, so nothing can be edited during animation.
    /// Animation itself is enabled only when a model is loaded and its results file exists on disk.
    /// </summary>
    internal void UpdateCommandStates(bool hasSelection)
    {
        // `moveCommand` and `GisViewer` being null means the commands or the viewer are not built
        // yet, so nothing is touched.
        if (moveCommand == null)
        {
            return;
        }
        if (GisViewer == null)
        {
            return;
        }
        bool isAnimatable = false;
        bool hasSelectedLayer;
        // The assignment inside the expression sets `hasSelectedLayer` on its own. `hasLayers` is
        // true if a layer is selected or the viewer holds any items.
        bool hasLayers = (hasSelectedLayer = (mainForm.GetSelectedLayer() != null)) || GisViewer.Items.Count > 0;
        bool isLocked = true;
        bool isEditable = false;
        TGIS_LayerVector editableLayer;
        if (mainForm.TryGetEditableLayer(out editableLayer))
        {
            isEditable = true;
            // The lock is read from the selected layer's name, so an editable layer found here is
            // expected to also be the selected one.
            isLocked = mainForm.IsLayerLocked(mainForm.GetSelectedLayer().Name);
            isAnimatable = IsAnimatable();
        }
        // Set before the animation override below, so printing checks `animateCommand` itself.
        printCommand.Enabled = (!animateCommand.Checked && mainForm.GetSelectedLayer() != null);
        if (animateCommand.Checked)
        {
            hasSelectedLayer = false;
            hasLayers = false;
            hasSelection = false;
            isEditable = false;
            isLocked = true;
        }
        gridCommand.Enabled = hasSelectedLayer;
        editCommand.Enabled = !isLocked;
        drawCommand.Enabled = editCommand.Enabled;
        horizontalPanelsCommand.Enabled = hasLayers;
        layerViewCommand.Enabled = hasLayers;
        fourPanelCommand.Enabled = hasLayers;
        defaultProfileCommand.Enabled = hasLayers;
        profileGroupCommand.Enabled = hasLayers;
        resetFlagCommand.Enabled = hasLayers;
        profileOneCommand.Enabled = hasLayers;
        profileTwoCommand.Enabled = hasLayers;
        profileFourCommand.Enabled = (!animateCommand.Checked && mainForm.CanUndo());
        recordCommand.Enabled = (!animateCommand.Checked && mainForm.CanRedo());
        playCommand.Enabled = (!animateCommand.Checked && GisViewer.Items != null && GisViewer.Items.Count > 0);
        stopCommand.Enabled = hasSelection && !isLocked;
        linkedStopCommand.Enabled = stopCommand.Enabled;
        clipboardCommand.Enabled = (HasClipboardShapes() && !isLocked);
        nextCommand.Enabled = (hasSelection && !isLocked);
        reservedCommand.Enabled = false;
        bool resultsExist = false;
        if (mainForm.HasPrimaryModel() || mainForm.HasSecondaryModel())
        {
            if (mainForm.projectFiles != null)
            {
                // `resultsExist` drives the animate command and the animate panel, so a missing
                // results file hides the panel and disables animation.
                resultsExist = File.Exists(mainForm.projectFiles.ResultsFilePath);
                resultsFileCommand.Enabled = true;
            }
            else
            {
                resultsFileCommand.Enabled = false;
            }
        }
        else
        {
            resultsFileCommand.Enabled = false;
        }
        if (!resultsExist && pnlAnimate.Visible)
        {
            pnlAnimate.Visible = false;
        }
        exportCommand.Enabled = !animateCommand.Checked;
        animateCommand.Enabled = resultsExist;
        mapImageCommand.Enabled = (!animateCommand.Checked && !GisViewer.IsEmpty);
        layoutCommand.Enabled = (!animateCommand.Checked && !GisViewer.IsEmpty);
        mapCopyCommand.Enabled = (!animateCommand.Checked && !GisViewer.IsEmpty);
        bool notAnimating = !animateCommand.Checked;
        editShapeCommand.Enabled = notAnimating;
        pageCommandThree.Enabled = notAnimating;
        UpdateCommandStates();
        // Selection-page and zoom-in commands are turned off while the selected layer counts as
        // animatable.
        bool canSelect = hasSelectedLayer && !isAnimatable;
        pageCommandOne.Enabled = canSelect;
        zoomInCommand.Enabled = canSelect;
        pageCommandTwo.Enabled = hasSelectedLayer;
        zoomOutCommand.Enabled = isEditable;
        // Applied last so that it overrides the earlier states: a WFS layer never allows stop,
        // next or clipboard commands.
        if (mainForm.GetSelectedLayer() is TGIS_LayerWFS)
        {
            stopCommand.Enabled = false;
            nextCommand.Enabled = false;
            clipboardCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Starts from whether the selected layer is a project layer. That is cleared when the viewer
    /// has too few items (under 6 with a secondary model, under 10 otherwise) or when the matching
    /// model object is null. A layer the layer manager reports as animated is always animatable,
    /// whatever these checks say.
    /// </summary>
    private bool IsAnimatable()
    {
        if (mainForm.GetSelectedLayer() == null)
        {
            return false;
        }
        bool flag = mainForm.IsProjectLayer(mainForm.GetSelectedLayer().Name);
        if (mainForm.HasSecondaryModel())
        {
            if (GisViewer.Items != null && GisViewer.Items.Count < 6)
            {
                flag = false;
            }
            if (mainForm.GetSecondaryModel() == null)
            {
                flag = false;
            }
        }
        else
        {
            if (GisViewer.Items != null && GisViewer.Items.Count < 10)
            {
                flag = false;
            }
            if (mainForm.GetPrimaryModel() == null)
            {
                flag = false;
            }
        }
        if (mainForm.GetLayerManager().IsAnimatedLayer(mainForm.GetSelectedLayer()))
        {
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Returns the map to its state with no results loaded: the animation is stopped, time steps
    /// cleared, animation and playback commands disabled, overview and side panels closed, and the
    /// overlay removed. Any exception is written to the console, so a failing step leaves the later
    /// steps undone.
    /// </summary>
    internal void ResetMap()
    {
        try
        {
            if (moveCommand == null)
            {
                return;
            }
            animateOverlay.Visible = false;
            animateOverlay.Reset();
            StopAnimation();
            EnableEditCommands();
            TimeSteps = null;
            playTimer.Enabled = false;
            moveCommand.Enabled = false;
            stepBackCommand.Enabled = false;
            stepForwardCommand.Enabled = false;
            rewindCommand.Enabled = false;
            animateCommand.Enabled = false;
            animateCommand.Checked = false;
            pnlAnimate.Visible = false;
            lblTime.Text = "";
            pnlOverview.Visible = false;
            AnimateControl.Reset();
            GisMiniViewer.Close();
            UpdateCommandStates();
            pnlOverview.Visible = false;
            CloseSplitPanel();
            HideSplitPanel();
            HideMovePanel();
            HideOutletPanel();
            shapeSplitForm.Layer = null;
            // Only the first `Control11` child is removed. The loop breaks at once because
            // changing `Controls` while enumerating it would fail.
            foreach (Control control in GisViewer.Controls)
            {
                if (control is Control11)
                {
                    GisViewer.Controls.Remove(control);
                    break;
                }
            }
            overlayControl = null;
            legendCommand.Checked = false;
            legend.Visible = false;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Closes the overview map only when its first item has the given name, compared ignoring case
    /// and surrounding whitespace.
    /// </summary>
    public void CloseOverviewForLayer(string layerName)
    {
        if (!GisMiniViewer.IsEmpty)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(GisMiniViewer.Items[0].Name, layerName))
            {
                GisMiniViewer.Close();
                UpdateCommandStates();
                pnlOverview.Visible = false;
            }
        }
    }

    /// <summary>
    /// Loads the display styles through `readSetting(key, default)`. For each style, the preset is
    /// found by its stored name and copied in, and the labels, thresholds and flags are then read.
    /// The cell depth style's expression, note, offset and classification are fixed afterwards,
    /// whatever was saved. `animatedShapes` is created on first use and emptied otherwise.
    /// </summary>
    private void LoadSettings(Func<string, string, string> readSetting)
    {
        // Defaults are reset first, so keys that are missing fall back to a known state rather
        // than to values left over from a previous project.
        ResetStyleDefaults();
        mainForm.displaySettings.HideNonSwmmLayers = AppHelpers.ToBoolOrFalse(readSetting(HideNonSwmmLayersText, "false"));
        mainForm.displaySettings.ApplyLayerVisibility();
        LayerStyle nodeStyle = mainForm.displaySettings.NodeStyle;
        LayerStyle linkStyle = mainForm.displaySettings.LinkStyle;
        LayerStyle subcatchmentStyle = mainForm.displaySettings.SubcatchmentStyle;
        LayerStyle cellDepthStyle = mainForm.displaySettings.DepthStyle;
        LayerStyle cellArrowStyle = mainForm.displaySettings.DirectionStyle;
        string styleName = readSetting(SubcatchmentStyleKey, string.Empty);
        LayerStyle style = FindStyleByName(styleName);
        subcatchmentStyle.CopyFrom(style, false);
        subcatchmentStyle.LowLabel = readSetting(SubcatchmentLabelKey, string.Empty);
        subcatchmentStyle.Threshold = readSetting(SubcatchmentThresholdKey, string.Empty);
        styleName = readSetting(profileSettingKey, string.Empty);
        style = FindStyleByName(styleName);
        linkStyle.CopyFrom(style, false);
        linkStyle.LowLabel = readSetting(flagSettingKey, string.Empty);
        linkStyle.UseSizeScaling = AppHelpers.ToBoolOrFalse(readSetting(NodesSizeCaption, string.Empty));
        linkStyle.Threshold = readSetting(flowUnits, string.Empty);
        styleName = readSetting(unitsLabel, string.Empty);
        style = FindStyleByName(styleName);
        nodeStyle.CopyFrom(style, false);
        nodeStyle.LowLabel = readSetting(depthUnits, string.Empty);
        nodeStyle.UseSizeScaling = AppHelpers.ToBoolOrFalse(readSetting(lengthUnits, string.Empty));
        nodeStyle.Threshold = readSetting(velocityUnits, string.Empty);
        nodeStyle.UseAbsoluteRange = AppHelpers.ToBoolOrFalse(readSetting(areaUnits, string.Empty));
        styleName = readSetting(CellStyleKey, "LBR_Two");
        style = FindStyleByName(styleName);
        cellDepthStyle.CopyFrom(style, false);
        cellDepthStyle.Threshold = readSetting(CellThresholdKey, "0");
        cellDepthStyle.IsEnabled = AppHelpers.ToBoolOrFalse(readSetting(selectedItemName, "false"));
        styleName = readSetting(CellArrowStyleKey, string.Empty);
        style = FindStyleByName(styleName);
        cellArrowStyle.CopyFrom(style, false);
        cellArrowStyle.Threshold = readSetting(CellArrowThresholdKey, "0");
        // The arrow scale is parsed from the threshold text just read. The default "0" gives scale
        // 0, and so does text that cannot be parsed.
        cellArrowStyle.Scale = AppHelpers.ParseDoubleOrZero(cellArrowStyle.Threshold);
        cellArrowStyle.IsEnabled = AppHelpers.ToBoolOrFalse(readSetting(hoverProfile, "false"));
        mainForm.GetMeshBuilder().ArrowScale = AppHelpers.ToIntOrZero(readSetting(ArrowScaleKey, "2"));
        // Called right after the assignment so that a stored out-of-range arrow scale is pulled
        // back into the range the mesh builder accepts.
        mainForm.GetMeshBuilder().ClampArrowScale();
        cellDepthStyle.Note = "0";
        cellDepthStyle.Offset = 0.0;
        cellDepthStyle.IsClassified = false;
        cellDepthStyle.UseSizeScaling = false;
        cellDepthStyle.Expression = "Depth";
        cellDepthStyle.LowLabel = AppConstants.ConnectionLabel;
        if (animatedShapes == null)
        {
            animatedShapes = new List<CellSource>();
            return;
        }
        animatedShapes.Clear();
    }

    /// <summary>
    /// Restores the arrow drawing settings held in `GetEditStateInfo()`. A head-style name that is
    /// not a member of `ArrowStyle` falls back to `None`.
    /// </summary>
    private void LoadArrowSettings(Func<string, string, string> readSetting)
    {
        string name = readSetting(ArrowStyleName, "Filled");
        try
        {
            GetEditStateInfo().HeadStyle = (MapControl.ArrowStyle)Enum.Parse(typeof(MapControl.ArrowStyle), name);
        }
        catch
        {
            GetEditStateInfo().HeadStyle = MapControl.ArrowStyle.None;
        }
        GetEditStateInfo().ShowLine = AppHelpers.ToBoolOrFalse(readSetting(ArrowShowLineKey, "false"));
        int size = AppHelpers.ToIntOrZero(readSetting(ArrowSizeName, "10"));
        // The head size is clamped into [FrameCount, DefaultStepDelay]. A missing key starts from
        // "10", and an unparsable value starts from 0 before clamping.
        if (size < FrameCount)
        {
            size = FrameCount;
        }
        if (size > DefaultStepDelay)
        {
            size = DefaultStepDelay;
        }
        GetEditStateInfo().HeadSize = size;
        GetEditStateInfo().Dashed = AppHelpers.ToBoolOrFalse(readSetting(ArrowDashedKey, "false"));
        // The default is Green's ARGB written as text, so a missing key parses back to green.
        int argb = AppHelpers.ToIntOrZero(readSetting(ArrowColorKey, Color.Green.ToArgb().ToString()));
        try
        {
            GetEditStateInfo().HeadColor = Color.FromArgb(argb);
        }
        catch
        {
            GetEditStateInfo().HeadColor = Color.Green;
        }
        GetEditStateInfo().Visible = true;
        GetEditStateInfo().Filled2 = AppHelpers.ToBoolOrFalse(readSetting(ArrowFilledKey, "false"));
        mainForm.GetDisplayOptions().IsEnabled = AppHelpers.ToBoolOrFalse(readSetting(DisplayOptionKey, "false"));
        mainForm.displaySettings.OverviewLayerName = readSetting(OverviewLayerName, "");
    }

    /// <summary>
    /// Looks up a preset in `tracedPointSequences` by `LayerName`, ignoring case and surrounding
    /// whitespace. An unknown or empty name returns the first preset, so the list needs at least
    /// one entry.
    /// </summary>
    private LayerStyle FindStyleByName(string styleName)
    {
        LayerStyle result = null;
        for (int i = 0; i < tracedPointSequences.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(styleName, tracedPointSequences[i].LayerName))
            {
                result = tracedPointSequences[i];
                break;
            }
        }
        if (result == null)
        {
            result = tracedPointSequences[0];
        }
        return result;
    }

    /// <summary>
    /// Works out a `LayerStyle` from a layer's existing render parameters. With more than two param
    /// sections, the field before '=' in section 1 becomes the expression, but only if every later
    /// section's query starts with that field. With exactly two sections (and not a cells layer),
    /// they are read as low and high classes. Otherwise the render colours are used, as a
    /// three-colour zoned range or a plain two-colour range. Each branch names the style after the
    /// preset with matching colours, if there is one.
    /// </summary>
    internal LayerStyle CreateLayerStyle(TGIS_LayerVector layer, TGIS_ShapeType shapeType)
    {
        LayerStyle style = new LayerStyle("", Color.White, Color.Blue);
        bool isCellsLayer = mainForm.HasPrimaryModel() && VectorLayerExtensions.Is2DCellsLayer(layer);
        Color color;
        Color color2;
        Color color3;
        TGIS_ParamsSectionVector section;
        TGIS_ParamsSectionVector otherSection;
        if (layer is InfiltrationLayer)
        {
            // Infiltration layers are styled as points whatever shape type is passed in.
            shapeType = TGIS_ShapeType.Point;
        }
        if (layer.ParamsList.Count > 2)
        {
            section = (TGIS_ParamsSectionVector)layer.ParamsList[1];
            string text = section.Query;
            // For example, section 1 with the query "Depth = 1" gives the field "Depth". Later
            // sections such as "Depth > 1" keep it, and any other prefix stops the scan.
            int num = text.IndexOf('=');
            if (num > 0)
            {
                string fieldName = text.Substring(0, num);
                fieldName = fieldName.Trim();
                num = 1;
                while (num < layer.ParamsList.Count)
                {
                    section = (TGIS_ParamsSectionVector)layer.ParamsList[num];
                    text = section.Query;
                    if (!text.StartsWith(fieldName))
                    {
                        break;
                    }
                    num++;
                }
                // The expression is set only when the scan reached the end, meaning all sections
                // after index 0 share the field.
                if (num >= layer.ParamsList.Count)
                {
                    style.Expression = fieldName;
                }
            }
        }
        else if (layer.ParamsList.Count == 2 && !isCellsLayer)
        {
            int size = 0;
            int size2 = 0;
            section = layer.Params;
            if (layer.ParamsList[0] == layer.Params)
            {
                otherSection = (TGIS_ParamsSectionVector)layer.ParamsList[1];
            }
            else
            {
                otherSection = (TGIS_ParamsSectionVector)layer.ParamsList[0];
            }
            // A section whose query has '>' after its first character is taken as the upper class,
            // so it is swapped into `otherSection`. The first colour and size then always belong
            // to the lower class.
            if (section.Query.IndexOf(">") > 0)
            {
                TGIS_ParamsSectionVector swap = section;
                section = otherSection;
                otherSection = swap;
            }
            switch (shapeType)
            {
                case TGIS_ShapeType.Point:
                case TGIS_ShapeType.MultiPoint:
                    color = ConversionExtensions.ToDrawingColor(section.Marker.Color);
                    size = section.Marker.Size;
                    color2 = ConversionExtensions.ToDrawingColor(otherSection.Marker.Color);
                    size2 = otherSection.Marker.Size;
                    break;
                case TGIS_ShapeType.Arc:
                    color = ConversionExtensions.ToDrawingColor(section.Line.Color);
                    size = section.Line.Width;
                    color2 = ConversionExtensions.ToDrawingColor(otherSection.Line.Color);
                    size2 = otherSection.Line.Width;
                    break;
                case TGIS_ShapeType.Polygon:
                    color = ConversionExtensions.ToDrawingColor(section.Area.Color);
                    color2 = ConversionExtensions.ToDrawingColor(otherSection.Area.Color);
                    break;
                default:
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2318"), MessageBoxIcon.Hand);
                    style = new LayerStyle("", Color.Green, Color.Red);
                    return style;
            }
            style = new LayerStyle("", color, color2, true);
            // Size scaling is assumed when the two classes were drawn at different marker sizes or
            // line widths. Polygons leave both sizes at 0, so they never scale.
            style.UseSizeScaling = size != size2;
            for (int i = 0; i < tracedPointSequences.Count; i++)
            {
                if (tracedPointSequences[i].IsTwoRange && AppHelpers.SameArgbColor(tracedPointSequences[i].StartColor, color) && AppHelpers.SameArgbColor(tracedPointSequences[i].EndColor, color2))
                {
                    style.LayerName = tracedPointSequences[i].LayerName;
                    break;
                }
            }
            string query = section.Query;
            string query2 = otherSection.Query;
            // The shared start of the two queries becomes the expression and the shared end
            // becomes the threshold.
            style.Expression = CommonPrefix(query, query2);
            style.Threshold = CommonSuffix(query, query2);
        }
        else
        {
            bool isRenderColor = false;
            switch (shapeType)
            {
                case TGIS_ShapeType.Point:
                case TGIS_ShapeType.MultiPoint:
                    isRenderColor = ConversionExtensions.IsMapBackgroundColor(layer.Params.Marker.Color);
                    break;
                case TGIS_ShapeType.Arc:
                    isRenderColor = ConversionExtensions.IsMapBackgroundColor(layer.Params.Line.Color);
                    break;
                case TGIS_ShapeType.Polygon:
                    isRenderColor = ConversionExtensions.IsMapBackgroundColor(layer.Params.Area.Color);
                    break;
            }
            // A positive `ZonesEx` means a zoned render with a separate start colour, so a
            // three-colour style is built and matched only against zoned presets.
            if (layer.Params.Render.ZonesEx > 0)
            {
                color = ConversionExtensions.ToDrawingColor(layer.Params.Render.StartColorEx);
                color3 = ConversionExtensions.ToDrawingColor(layer.Params.Render.StartColor);
                color2 = ConversionExtensions.ToDrawingColor(layer.Params.Render.EndColor);
                style = new LayerStyle("", color, color3, color2);
                for (int i = 0; i < tracedPointSequences.Count; i++)
                {
                    if (tracedPointSequences[i].IsZoned && AppHelpers.SameArgbColor(tracedPointSequences[i].StartColor, color) && AppHelpers.SameArgbColor(tracedPointSequences[i].MidColor, color3) && AppHelpers.SameArgbColor(tracedPointSequences[i].EndColor, color2))
                    {
                        style.LayerName = tracedPointSequences[i].LayerName;
                        break;
                    }
                }
            }
            else
            {
                color = ConversionExtensions.ToDrawingColor(layer.Params.Render.StartColor);
                color2 = ConversionExtensions.ToDrawingColor(layer.Params.Render.EndColor);
                style = new LayerStyle("", color, color2);
                for (int i = 0; i < tracedPointSequences.Count; i++)
                {
                    if (!tracedPointSequences[i].IsTwoRange && !tracedPointSequences[i].IsZoned && AppHelpers.SameArgbColor(tracedPointSequences[i].StartColor, color) && AppHelpers.SameArgbColor(tracedPointSequences[i].EndColor, color2))
                    {
                        style.LayerName = tracedPointSequences[i].LayerName;
                        break;
                    }
                }
            }
            // Render expression and size scaling are taken only when the symbol colour is the map
            // background colour, as the check above reports. Scaling is on when the width or size
            // equals the render size value.
            if (isRenderColor)
            {
                if (shapeType == TGIS_ShapeType.Arc)
                {
                    style.UseSizeScaling = (layer.Params.Line.Width == TGIS_Utils.GIS_RENDER_SIZE());
                }
                else
                {
                    if (shapeType == TGIS_ShapeType.MultiPoint || shapeType == TGIS_ShapeType.Point)
                    {
                        style.UseSizeScaling = (layer.Params.Marker.Size == TGIS_Utils.GIS_RENDER_SIZE());
                    }
                }
                style.Expression = layer.Params.Render.Expression;
            }
        }
        return style;
    }

    internal static Color GetRenderColor()
    {
        return ConversionExtensions.ToDrawingColor(TGIS_Color.RenderColor);
    }

    private void stepBackCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        StepBackward();
    }

    private void moveCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        ToggleAnimation();
    }

    private void stepForwardCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        StepForward();
    }

    private void rewindCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        // Rewind is done by stopping the animation.
        StopAnimation();
    }

    /// <summary>
    /// The recorder must be initialised before recording starts, and each new video begins from
    /// `Initialize`.
    /// </summary>
    internal void StartVideo()
    {
        recorder.Initialize();
        recorder.StartRecording();
    }

    internal void StopVideo()
    {
        recorder.CreateVideo();
    }

    /// <summary>
    /// Finishes the video and undoes the recording setup. The overlay's child controls and video
    /// reference are cleared, the viewer tag and mode are reset, and the extent saved by
    /// `ShowVideoSetup` is restored.
    /// </summary>
    internal void PrepareVideoMode()
    {
        recorder.CreateVideo();
        if (overlayControl != null)
        {
            overlayControl.Controls.Clear();
            overlayControl.SetVideo(null);
        }
        ViewerExtensions.ClearViewerTag(GisViewer);
        GisViewer.Mode = GetViewerMode();
        GisViewer.VisibleExtent = savedExtent;
    }

    /// <summary>
    /// Keeps a single video setup window: an open, undisposed one owned by the main form is focused
    /// instead of creating another. Otherwise the current extent is saved for `PrepareVideoMode`
    /// and a recording target is chosen. The target is the animate overlay when it is visible. If
    /// not, the viewer is used in user-defined mode, with the overlay control as the preview when
    /// it is attached and visible.
    /// </summary>
    internal void ShowVideoSetup(bool useProjectTitle)
    {
        bool flag = false;
        int num = 0;
        while (num < mainForm.OwnedForms.Length)
        {
            if (mainForm.OwnedForms[num] is FormVideoSetup && !mainForm.OwnedForms[num].IsDisposed)
            {
                flag = true;
                mainForm.OwnedForms[num].Focus();
                break;
            }
            num++;
        }
        if (!flag)
        {
            savedExtent = GisViewer.VisibleExtent;
            recorder.IsSetup = true;
            FormVideoSetup formVideoSetup;
            if (animateOverlay.Visible)
            {
                recorder.SetTarget(animateOverlay);
                formVideoSetup = new FormVideoSetup(this, recorder, animateOverlay);
            }
            else
            {
                GisViewer.Mode = TGIS_ViewerMode.UserDefined;
                recorder.SetTarget(GisViewer);
                if (overlayControl != null && overlayControl.Parent == GisViewer && overlayControl.Visible)
                {
                    formVideoSetup = new FormVideoSetup(this, recorder, overlayControl);
                }
                else
                {
                    formVideoSetup = new FormVideoSetup(this, recorder, GisViewer);
                }
            }
            if (useProjectTitle)
            {
                formVideoSetup.SetTitle(mainForm.ProjectCtrl.GetSelectedItemName());
            }
            formVideoSetup.TopMost = true;
            formVideoSetup.Owner = mainForm;
            formVideoSetup.Show();
        }
    }

    /// <summary>
    /// When the record command is already checked, recording is ending. Animation is toggled or the
    /// play timer stopped, the video is finished and the animation controls come back. When it is
    /// not checked, the setup window is opened instead.
    /// </summary>
    private void loopCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (loopCommand.Checked)
        {
            if (AllowEdit)
            {
                ToggleAnimation();
            }
            else
            {
                if (playTimer != null && playTimer.Enabled)
                {
                    playTimer.Enabled = false;
                }
            }
            ProfileView.ResetRecordCommand(loopCommand);
            PrepareVideoMode();
            SetAnimationControlsEnabled(true);
            if (IsAnimatePanelOpen())
            {
                UpdateAnimationState();
                return;
            }
        }
        else
        {
            if (AllowEdit)
            {
                ToggleAnimation();
            }
            ShowVideoSetup(false);
        }
    }

    /// <summary>
    /// Starts the recording set up in the video window. The animation controls are disabled, the
    /// recorder is reset, and recording starts at once when there is no overlay. With an overlay, a
    /// region selector previewing the recorder is laid over it. Animation is then toggled to begin
    /// playback.
    /// </summary>
    public void ExitVideoMode()
    {
        ProfileView.SetRecordingCommand(loopCommand);
        SetAnimationControlsEnabled(false);
        recorder.Initialize();
        if (overlayControl == null)
        {
            recorder.StartRecording();
        }
        else
        {
            RegionSelector control = new RegionSelector(null);
            control.PreviewVideo = recorder;
            overlayControl.Controls.Add(control);
            overlayControl.SetVideo(recorder);
            control.Dock = DockStyle.Fill;
            control.BringToFront();
        }
        ToggleAnimation();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsVideoActive()
    {
        // True only while animating with a recorder that has gone through setup.
        return animateCommand.Checked && recorder != null && recorder.IsSetup;
    }

    /// <summary>
    /// Sets the viewer extent so that `extent` fills the screen rectangle. Map units per pixel come
    /// from the mapped rectangle, and the extent is widened by the pixel gaps to each viewer edge.
    /// For example, with width 100 and mapped X from 0 to 200 there are 2 units per pixel. With
    /// left 50, XMin becomes -100. With a viewer 400 wide, the right gap is 250, so XMax becomes
    /// 700.
    /// </summary>
    public void ZoomToScreenRect(int left, int top, int width, int height, TGIS_Extent extent)
    {
        Rectangle screenRect = new Rectangle(left, top, width, height);
        TGIS_Extent mapExtent = mainForm.ScreenToMapExtent(extent, screenRect);
        TGIS_Extent visibleExtent;
        double unitsPerPixelX = (mapExtent.XMax - mapExtent.XMin) / (double)width;
        double unitsPerPixelY = (mapExtent.YMax - mapExtent.YMin) / (double)height;
        visibleExtent.XMin = mapExtent.XMin - (double)left * unitsPerPixelX;
        visibleExtent.XMax = mapExtent.XMax + (double)(GisViewer.Width - screenRect.Right) * unitsPerPixelX;
        // Screen Y grows downward, so the gap below the rectangle lowers YMin and the gap above
        // raises YMax.
        visibleExtent.YMin = mapExtent.YMin - (double)(GisViewer.Height - screenRect.Bottom) * unitsPerPixelY;
        visibleExtent.YMax = mapExtent.YMax + (double)top * unitsPerPixelY;
        GisViewer.VisibleExtent = visibleExtent;
        if (IsAnimatePanelOpen())
        {
            UpdateAnimationState();
        }
    }

    /// <summary>
    /// Disabling turns off every playback control. Enabling restores the step buttons from the
    /// current position, with rewind following step-back.
    /// </summary>
    private void SetAnimationControlsEnabled(bool enabled)
    {
        moveCommand.Enabled = enabled;
        if (!enabled)
        {
            stepBackCommand.Enabled = false;
            stepForwardCommand.Enabled = false;
            rewindCommand.Enabled = false;
            AnimateControl.Enabled = false;
            return;
        }
        stepBackCommand.Enabled = AnimateControl.CanStepBack();
        stepForwardCommand.Enabled = AnimateControl.CanStepForward();
        rewindCommand.Enabled = stepBackCommand.Enabled;
        AnimateControl.Enabled = true;
    }
}
