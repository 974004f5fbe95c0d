/*
 * Gathers the main window's engine queries, default map-layer styling, hover tooltips, timeline
 * syncing, slope dialogs and KML export entry points. The engine kind held in genum49_0 picks the
 * layer-name table. EPANET uses ModelConstants.ObjectGroupNames and every other engine uses
 * AppConstants.ObjectTypeNames, and the SWMM case alone gates the slope dialogs and the runoff
 * shape reload. Styling goes from ApplyDefaultLayerStyles to a name-based index per layer, then to
 * static helpers that write TatukGIS vector parameters and are shared by both style switches. A
 * timer tick turns the cursor position into map coordinates and passes it to UpdateTooltip, which
 * hit-tests point layers first, then line layers, then a polygon layer.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Maps a unit kind to a label string. Any value other than const_0, const_1 or const_2,
    /// including the const_3 that ParseUnit returns for unknown names, falls to the OkLabel
    /// default.
    /// </summary>
    private string GetUnitName(FieldCatalog.MapUnitKind unit)
    {
        string result;
        switch (unit)
        {
            case FieldCatalog.MapUnitKind.const_0:
                result = AppConstants.CancelLabel;
                break;
            case FieldCatalog.MapUnitKind.const_1:
                result = AppConstants.ApplyLabel;
                break;
            case FieldCatalog.MapUnitKind.const_2:
                result = Localizer2.GetLocalizedString("3253");
                break;
            default:
                result = AppConstants.OkLabel;
                break;
        }
        return result;
    }

    /// <summary>
    /// Compares through AppHelpers.EqualsIgnoreCaseTrimmed, so " meter " gives const_1 just as
    /// "Meter" does. Any name matching none of the three gives const_3.
    /// </summary>
    internal FieldCatalog.MapUnitKind ParseUnit(string unitName)
    {
        FieldCatalog.MapUnitKind result;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(unitName, "DegreeDecimal"))
        {
            result = FieldCatalog.MapUnitKind.const_2;
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitName, "Foot"))
        {
            result = FieldCatalog.MapUnitKind.const_0;
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitName, "Meter"))
        {
            result = FieldCatalog.MapUnitKind.const_1;
        }
        else
        {
            result = FieldCatalog.MapUnitKind.const_3;
        }
        return result;
    }

    /// <summary>
    /// The caption is normally the file name without folder or extension, so a path ending in
    /// "Model.inp" gives "Model". The ConfirmDialogCaption value is passed through unchanged.
    /// </summary>
    internal void UpdateTitle(string path)
    {
        string caption = "";
        // If Path.GetFileNameWithoutExtension throws, the caption falls back to the raw path
        // string.
        try
        {
            if (path == AppConstants.ConfirmDialogCaption)
            {
                caption = AppConstants.ConfirmDialogCaption;
            }
            else
            {
                caption = Path.GetFileNameWithoutExtension(path);
            }
        }
        catch
        {
            caption = path;
        }
        // The caption is appended to a fixed prefix, so an empty caption leaves just the prefix as
        // the window text.
        Text = "PCSWMM 2024 Professional 2D -- " + caption;
    }

    /// <summary>
    /// Sets the scenario's display name and, when an old name is given, rewrites the tail of every
    /// time-series location ID in the file entry for that scenario's output path. Without an open
    /// project nothing changes.
    /// </summary>
    internal void RenameScenarioItem(string scenarioPath, string oldName, string newName)
    {
        if (gclass1_0 == null)
        {
            return;
        }
        checked
        {
            if (gclass1_0.TryGetScenarioByPath(scenarioPath, out var scenario))
            {
                scenario.DisplayName = newName;
                // With no old name there is no tail length to strip, so only the display name
                // changes.
                if (string.IsNullOrEmpty(oldName))
                {
                    return;
                }
                // Nothing more is rewritten unless the entry for the output path exists, is a
                // scenario and has a function list. Functions with no location list are skipped.
                PCSWMM.FileType fileType = GetContext().FindByPath(scenario.gclass1_0.OutputFilePath);
                if (fileType != null && fileType.IsScenario && fileType.Fns != null)
                {
                    int length = oldName.Length;
                    int lastFunction = fileType.Fns.Count - 1;
                    int i = 0;
                    while (i <= lastFunction)
                    {
                        if (fileType.Fns[i].Locations != null)
                        {
                            int lastLocation = fileType.Fns[i].Locations.Count - 1;
                            int j = 0;
                            while (j <= lastLocation)
                            {
                                PCSWMM.TimeSeriesType timeSeriesType = fileType.Fns[i].Locations[j];
                                // The last oldName.Length characters are dropped without being
                                // compared to oldName, then newName is appended. For example, ID
                                // "J1_Base" with oldName "Base" (length 4) and newName "Wet" gives
                                // keepLength 3 and "J1_Wet". IDs no longer than oldName are left
                                // as they are.
                                int keepLength = timeSeriesType.ID.Length - length;
                                if (keepLength > 0)
                                {
                                    timeSeriesType.ID = timeSeriesType.ID.Substring(0, keepLength) + newName;
                                }
                                j++;
                            }
                        }
                        i++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The four Is*Engine checks each compare the stored engine kind with one ReportSection value,
    /// so at most one of them is true at a time.
    /// </summary>
    internal bool IsSwmmEngine()
    {
        return GetEngine() == ReportSection.Value0;
    }

    internal bool IsEpanetEngine()
    {
        return GetEngine() == ReportSection.Value1;
    }

    internal bool IsTimeSeriesEngine()
    {
        return GetEngine() == ReportSection.Value3;
    }

    internal bool IsRapEngine()
    {
        return GetEngine() == ReportSection.Value2;
    }

    /// <summary>
    /// GetEngine and SetEngine are the accessors for genum49_0 in this file, and all the engine
    /// checks read it through GetEngine.
    /// </summary>
    internal ReportSection GetEngine()
    {
        return genum49_0;
    }

    private void SetEngine(ReportSection engine)
    {
        genum49_0 = engine;
    }

    /// <summary>
    /// Any ReportSection value outside Value0..Value3 gives an empty string.
    /// </summary>
    internal string GetEngineName()
    {
        switch (GetEngine())
        {
            case ReportSection.Value0:
                return "SWMM";
            case ReportSection.Value1:
                return "EPANET";
            case ReportSection.Value2:
                return "RAP";
            case ReportSection.Value3:
                return "TimeSeries";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Styles each layer named in ModelConstants.ObjectGroupNames. A name with no layer yields
    /// null, which ApplyLayerStyle skips.
    /// </summary>
    private void ApplyEpanetLayerStyles()
    {
        checked
        {
            int lastIndex = ModelConstants.ObjectGroupNames.Length - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[i]);
                ApplyLayerStyle(tGIS_LayerVector);
            }
        }
    }

    private void ApplyLayerStyle(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        // The style index comes from the layer's own name, not from the caller's loop position, so
        // a single layer passed in alone gets the same style.
        int groupIndex = ModelConstants.GetObjectGroupIndex(layer.Name);
        ApplyVectorStyle(layer.Params, groupIndex);
    }

    /// <summary>
    /// Clears the query and legend first, so earlier settings do not carry over. It then applies
    /// one of six group styles, and any other index, such as -1 from an unknown name, leaves only
    /// the clearing done.
    /// </summary>
    internal static void ApplyVectorStyle(TGIS_ParamsSectionVector parameters, int index)
    {
        parameters.Query = string.Empty;
        parameters.Legend = string.Empty;
        switch (index)
        {
            case 0:
                ApplyBlueMarkerStyle(parameters);
                break;
            case 1:
                ApplyGreenMarkerAreaStyle(parameters);
                break;
            // Group 2 reuses the green box style and overrides only the marker colour with orange,
            // so its area fill stays semi-transparent green.
            case 2:
                ApplyGreenMarkerAreaStyle(parameters);
                parameters.Marker.Color = ConversionExtensions.ToTatukColor(Color.Orange);
                break;
            case 3:
                ApplyYellowLineStyle(parameters);
                break;
            case 4:
                ApplyOrangeLineStyle(parameters);
                break;
            case 5:
                ApplyPinkLineStyle(parameters);
                break;
        }
    }

    /// <summary>
    /// EPANET projects use the group-name table and its six styles. Every other engine, RAP and
    /// TimeSeries included, uses the object-type table and the ten default styles.
    /// </summary>
    internal void ApplyDefaultLayerStyles()
    {
        if (IsEpanetEngine())
        {
            ApplyEpanetLayerStyles();
            return;
        }
        checked
        {
            int lastIndex = AppConstants.ObjectTypeNames.Length - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                // The cast assumes any layer found under these names is vector, and null entries
                // are skipped in ApplyDefaultLayerStyle.
                TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
                ApplyDefaultLayerStyle(tGIS_LayerVector);
            }
        }
    }

    internal void ApplyDefaultLayerStyle(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        int layerIndex = GetLayerNameIndex(layer.Name);
        ApplyDefaultStyleByIndex(layer.Params, layerIndex);
        // Index 0 is the layer styled with a dark sea green area fill, and only that layer gets
        // its transparency set to 50.
        if (layerIndex == 0)
        {
            layer.Transparency = 50;
        }
    }

    /// <summary>
    /// Maps an object-type index to a style. Indexes 1, 4, 5, 6 and 7 reuse the shared helpers,
    /// while 0, 2, 3, 8 and 9 are set inline, and values outside 0..9 only clear the query and
    /// legend.
    /// </summary>
    internal static void ApplyDefaultStyleByIndex(TGIS_ParamsSectionVector parameters, int index)
    {
        checked
        {
            // 0x28 is 40 and 0x8C is 140, matching the line width and circle size used in the
            // shared helpers.
            int lineWidth = 0x28;
            int markerSize = 0x8C;
            parameters.Query = string.Empty;
            parameters.Legend = string.Empty;
            switch (index)
            {
                case 0:
                    parameters.Area.OutlineStyle = TGIS_PenStyle.Solid;
                    parameters.Area.OutlineColor = ConversionExtensions.ToTatukColor(Color.DarkGreen);
                    // 0x20 is an outline width of 32, far wider than the width 2 used by every
                    // other style here.
                    parameters.Area.OutlineWidth = 0x20;
                    {
                        Color color = Color.DarkSeaGreen;
                        parameters.Area.Color = ConversionExtensions.ToTatukColor(color);
                        parameters.Area.Pattern = TGIS_BrushStyle.Solid;
                        {
                            parameters.Area.ShowLegend = true;
                            break;
                        }
                    }
                case 1:
                    ApplyBlueMarkerStyle(parameters);
                    break;
                case 2:
                    // Index 2 draws red upward triangles at size 180, the same size as the green
                    // boxes and larger than the 140 circles and crosses.
                    parameters.Marker.Style = TGIS_MarkerStyle.TriangleUp;
                    parameters.Marker.Size = 180;
                    parameters.Marker.Color = TGIS_Color.Red;
                    parameters.Marker.OutlineWidth = 2;
                    parameters.Marker.OutlineColor = TGIS_Color.Black;
                    parameters.Marker.ShowLegend = true;
                    break;
                case 3:
                    parameters.Marker.Style = TGIS_MarkerStyle.Cross;
                    parameters.Marker.Size = markerSize;
                    parameters.Marker.Color = TGIS_Color.Blue;
                    parameters.Marker.OutlineWidth = 2;
                    parameters.Marker.OutlineColor = TGIS_Color.Black;
                    parameters.Marker.ShowLegend = true;
                    break;
                case 4:
                    ApplyGreenMarkerAreaStyle(parameters);
                    break;
                case 5:
                    ApplyYellowLineStyle(parameters);
                    break;
                case 6:
                    ApplyOrangeLineStyle(parameters);
                    break;
                case 7:
                    ApplyPinkLineStyle(parameters);
                    break;
                case 8:
                    // Cases 8 and 9 repeat the shared line pattern with their own colours, using
                    // the local lineWidth, so changing the helpers' width of 40 does not change
                    // them.
                    parameters.Line.Color = TGIS_Color.FromRGB(0, 255, 255);
                    parameters.Line.Width = lineWidth;
                    parameters.Line.OutlineWidth = 2;
                    parameters.Line.OutlineColor = TGIS_Color.Black;
                    parameters.Line.ShowLegend = true;
                    break;
                case 9:
                    parameters.Line.Color = ConversionExtensions.ToTatukColor(Color.Plum);
                    parameters.Line.Width = lineWidth;
                    parameters.Line.OutlineWidth = 2;
                    parameters.Line.OutlineColor = TGIS_Color.Black;
                    parameters.Line.ShowLegend = true;
                    break;
            }
        }
    }

    /// <summary>
    /// The three line helpers each set width 40 with a black outline of width 2 and differ only in
    /// colour.
    /// </summary>
    private static void ApplyPinkLineStyle(TGIS_ParamsSectionVector parameters)
    {
        parameters.Line.Color = ConversionExtensions.ToTatukColor(Color.Pink);
        parameters.Line.Width = 40;
        parameters.Line.OutlineWidth = 2;
        parameters.Line.OutlineColor = TGIS_Color.Black;
        parameters.Line.ShowLegend = true;
    }

    private static void ApplyOrangeLineStyle(TGIS_ParamsSectionVector parameters)
    {
        parameters.Line.Color = TGIS_Color.FromRGB(byte.MaxValue, 128, 64);
        parameters.Line.Width = 40;
        parameters.Line.OutlineWidth = 2;
        parameters.Line.OutlineColor = TGIS_Color.Black;
        parameters.Line.ShowLegend = true;
    }

    private static void ApplyYellowLineStyle(TGIS_ParamsSectionVector parameters)
    {
        parameters.Line.Color = TGIS_Color.FromRGB(byte.MaxValue, byte.MaxValue, 0);
        parameters.Line.Width = 40;
        parameters.Line.OutlineWidth = 2;
        parameters.Line.OutlineColor = TGIS_Color.Black;
        parameters.Line.ShowLegend = true;
    }

    /// <summary>
    /// Sets both the marker and area sections, so the same style draws point layers as boxes and
    /// polygon layers with a fill. The fill's alpha is 128 of 255, about half opaque.
    /// </summary>
    internal static void ApplyGreenMarkerAreaStyle(TGIS_ParamsSectionVector parameters)
    {
        parameters.Marker.Style = TGIS_MarkerStyle.Box;
        parameters.Marker.Size = 180;
        parameters.Marker.Color = TGIS_Color.FromRGB(0, byte.MaxValue, 0);
        parameters.Marker.OutlineWidth = 2;
        parameters.Marker.OutlineColor = TGIS_Color.Black;
        parameters.Marker.ShowLegend = true;
        parameters.Area.Color = TGIS_Color.FromARGB(128, 0, byte.MaxValue, 0);
        parameters.Area.OutlineWidth = 2;
        parameters.Area.OutlineColor = TGIS_Color.Black;
        parameters.Area.ShowLegend = true;
    }

    /// <summary>
    /// Used for the first group layer and for object-type index 1.
    /// </summary>
    private static void ApplyBlueMarkerStyle(TGIS_ParamsSectionVector parameters)
    {
        parameters.Marker.Style = TGIS_MarkerStyle.Circle;
        parameters.Marker.Size = 140;
        parameters.Marker.Color = TGIS_Color.FromRGB(0, 128, 192);
        parameters.Marker.OutlineWidth = 2;
        parameters.Marker.OutlineColor = TGIS_Color.Black;
        parameters.Marker.ShowLegend = true;
    }

    /// <summary>
    /// Despite its parameters' names, this traces a profile between two named items through
    /// gclass34_0, using ModelBridge's current mode and profile name. It returns false without
    /// tracing when no project is open or its input file is missing, and the missing-file case also
    /// shows a message.
    /// </summary>
    internal bool LoadInputFile(string fromName, string toName)
    {
        bool result = false;
        if (gclass1_0 == null)
        {
            return false;
        }
        string path = gclass1_0.InputFilePath;
        if (!File.Exists(path))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("760"), path), MessageBoxIcon.Hand);
            return false;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            // The assignment keeps the trace result, and only a successful trace selects the
            // matching profile and starts the attribute refresh.
            if (result = gclass34_0.TraceProfile(fromName, toName, ModelBridge.CurrentMode, ModelBridge.ProfileName))
            {
                HydraulicPanel.SelectMatchingProfile();
                RefreshAttributesAsync();
            }
        }
        finally
        {
            // The reset runs in finally, so an exception from the trace still restores the normal
            // cursor.
            AppHelpers.ResetCursor();
        }
        return result;
    }

    internal void ResetViewer()
    {
        // Clears the viewer's vector selection through ViewerExtensions, then refreshes the
        // attribute table if it is selected.
        ViewerExtensions.DeselectOtherVectorLayers(tgis_ViewerWnd_0, null);
        GIStable.RefreshIfSelected();
    }

    /// <summary>
    /// Finds the shape under a map point in a fixed order: point layers in viewer order, then other
    /// non-polygon layers, then the last polygon layer seen. The tooltip is shown or moved only for
    /// a hit, otherwise it is removed and its content cleared.
    /// </summary>
    private void UpdateTooltip(TGIS_Point mapPoint)
    {
        TGIS_Shape tGIS_Shape = null;
        TGIS_LayerVector item = null;
        // Without map focus the hover timer is stopped, so ticks cease until something enables it
        // again.
        if (!MapPanel.ContainsFocus)
        {
            HoverTimer.Enabled = false;
            return;
        }
        List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();
        checked
        {
            int lastIndex = tgis_ViewerWnd_0.Items.Count - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                // Pixel layers, non-vector items and vector layers whose names IsKnownLayerName
                // rejects take no part in hit-testing.
                if (tgis_ViewerWnd_0.Items[i] is TGIS_LayerPixel)
                {
                    continue;
                }
                TGIS_LayerVector tGIS_LayerVector = tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
                if (tGIS_LayerVector == null || !IsKnownLayerName(tGIS_LayerVector.Name))
                {
                    continue;
                }
                // Non-point layers are kept for the second pass. A hit on a point layer ends the
                // search and sets the list to null, so the later passes are skipped.
                if (!VectorLayerExtensions.HasShapeTypeFlags(tGIS_LayerVector.DefaultShapeType, TGIS_ShapeType.Point))
                {
                    layers.Add(tGIS_LayerVector);
                    continue;
                }
                tGIS_Shape = FindShapeAt(tGIS_LayerVector, mapPoint);
                if (tGIS_Shape != null)
                {
                    layers = null;
                    break;
                }
            }
        }
        if (tGIS_Shape == null && layers != null)
        {
            checked
            {
                int lastLayer = layers.Count - 1;
                for (int i = 0; i <= lastLayer; i++)
                {
                    TGIS_LayerVector tGIS_LayerVector2 = layers[i];
                    // Only the last polygon layer in the list is remembered, and it is tested
                    // last, so a line under the cursor wins over a polygon it lies on.
                    if (tGIS_LayerVector2.DefaultShapeType == TGIS_ShapeType.Polygon)
                    {
                        item = tGIS_LayerVector2;
                        continue;
                    }
                    tGIS_Shape = FindShapeAt(tGIS_LayerVector2, mapPoint);
                    if (tGIS_Shape != null)
                    {
                        break;
                    }
                }
            }
        }
        if (tGIS_Shape == null && item != null)
        {
            tGIS_Shape = FindShapeAt(item, mapPoint);
        }
        if (tGIS_Shape != null)
        {
            string text = GetLayerDisplayName(tGIS_Shape.Layer);
            string shapeName = ShapeExtensions.GetName(tGIS_Shape);
            checked
            {
                // Names containing &, < or > are left without the bold wrapper, so "J1" becomes
                // "<b>J1</b>" while "A<B" stays as is.
                if (shapeName.IndexOf('&') < 0)
                {
                    if (shapeName.IndexOf('<') < 0)
                    {
                        if (shapeName.IndexOf('>') < 0)
                        {
                            shapeName = string.Format("<b>{0}</b>", shapeName);
                        }
                    }
                }
                // For the same shape and layer text, the tooltip is re-placed only once the cursor
                // is more than 5 screen pixels from tgis_Point_1, the last placement point. A move
                // of 3 px across and 4 px down is exactly 5, so nothing happens.
                if (Tooltip.Content.Text == text && Tooltip.Heading.Text == shapeName)
                {
                    Point point = tgis_ViewerWnd_0.MapToScreen(tgis_Point_1);
                    Point point2 = tgis_ViewerWnd_0.MapToScreen(mapPoint);
                    double distance = Math.Sqrt((point.X - point2.X) * (point.X - point2.X) + (point.Y - point2.Y) * (point.Y - point2.Y));
                    double threshold = 5.0;
                    if (distance > threshold)
                    {
                        Tooltip.SetTooltip(tgis_ViewerWnd_0);
                        tgis_Point_1 = mapPoint;
                    }
                }
                else
                {
                    Tooltip.Heading.Text = shapeName;
                    Tooltip.Content.Text = text;
                    Tooltip.SetTooltip(tgis_ViewerWnd_0);
                    tgis_Point_1 = mapPoint;
                }
                // After any hit the hover timer is turned off, and it stays off until something
                // enables it again, for example SetHoverTimerEnabled(true).
                HoverTimer.Enabled = false;
            }
        }
        else
        {
            Tooltip.RemoveTooltip();
            Tooltip.Content.Text = null;
        }
    }

    /// <summary>
    /// Does nothing while busy, with no active project, or with map tooltips turned off in
    /// preferences. Otherwise the cursor's screen position is converted to viewer client
    /// coordinates and then to map coordinates.
    /// </summary>
    private void timer_1_Tick(object sender, EventArgs e)
    {
        checked
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                if (GetActiveProject() != null)
                {
                    if (FormPrefers.showMapTooltips)
                    {
                        int x = Cursor.Position.X;
                        int y = Cursor.Position.Y;
                        Point point = new Point(x, y);
                        point = tgis_ViewerWnd_0.PointToClient(point);
                        TGIS_Point point2 = tgis_ViewerWnd_0.ScreenToMap(point);
                        UpdateTooltip(point2);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception goes to an error dialog instead of escaping the timer handler.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    internal void SetHoverTimerEnabled(bool enabled)
    {
        // Disabling also removes any tooltip already shown, while enabling leaves the current one
        // alone.
        HoverTimer.Enabled = enabled;
        if (!enabled)
        {
            Tooltip.RemoveTooltip();
        }
    }

    internal void AddLayerAndRefresh(TGIS_Layer layer)
    {
        SetCurrentLayer(layer);
        ApplyStableState();
    }

    /// <summary>
    /// Walks every layer name while a progress bar advances one step per layer, letting the
    /// shape-name index for each layer report its unnamed shapes. With SWMM, runoff shapes are
    /// reloaded after the bar closes.
    /// </summary>
    internal void RefreshAllLayerStates()
    {
        checked
        {
            try
            {
                string[] array = GetLayerNames();
                ShowProgress(Localizer2.GetLocalizedString("761"), array.Length);
                int lastIndex = array.Length - 1;
                for (int i = 0; i <= lastIndex; i++)
                {
                    TGIS_LayerVector layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(array[i]);
                    RefreshLayerState(layer);
                    Step(i + 1);
                }
                CloseBar();
                if (IsSwmmEngine())
                {
                    GetRunoffSettings().LoadShapes();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    private void RefreshLayerState(TGIS_LayerVector layer)
    {
        checked
        {
            if (layer != null)
            {
                int layerIndex = GetLayerNameIndex(layer.Name);
                // A name with no index, such as -1, or one beyond shapeNameIndexes is skipped.
                if (layerIndex >= 0 && layerIndex < shapeNameIndexes.Length)
                {
                    shapeNameIndexes[layerIndex].ReportUnnamedShapes(layer);
                }
            }
        }
    }

    internal TGIS_LayerVector GetFirstLayer()
    {
        // Always reads the object-type table whatever the engine, unlike GetLayerByIndex.
        return (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
    }

    internal int GetSelectedLayerIndex()
    {
        int result;
        if (GetCurrentLayer() != null)
        {
            // Returns -1 when no layer is current, otherwise the type index that GetLayerTypeIndex
            // assigns to the current layer.
            result = GetLayerTypeIndex(GetCurrentLayer());
        }
        else
        {
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// The index is not range-checked, so a value outside the chosen table throws from the array
    /// access.
    /// </summary>
    internal TGIS_LayerVector GetLayerByIndex(int index)
    {
        TGIS_LayerVector result;
        if (IsEpanetEngine())
        {
            result = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[index]);
        }
        else
        {
            result = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[index]);
        }
        return result;
    }

    internal void ShowSummary()
    {
        // Closes any summary windows this form owns before opening a new modal one. It does
        // nothing if CanEditNetwork is false.
        checked
        {
            try
            {
                if (!CanEditNetwork())
                {
                    return;
                }
                // OwnedForms.Length is read again on each pass, and the index is stepped back
                // after each close.
                for (int i = 0; i < OwnedForms.Length; i++)
                {
                    if (OwnedForms[i] is FormSummary)
                    {
                        OwnedForms[i].Close();
                        i += -1;
                        if (i < 0)
                        {
                            i = 0;
                        }
                    }
                }
                FormSummary formSummary = new FormSummary(this);
                formSummary.ShowDialog();
                // ShowDialog returns only once the summary is closed, so the form is disposed
                // right after use.
                formSummary.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    internal void MarkLayerDirty(int index)
    {
        // Out-of-range indexes are ignored and leave ForceSave unchanged. Otherwise the layer's
        // index is flagged modified and a save is forced.
        if (index >= 0 && index < shapeNameIndexes.Length)
        {
            shapeNameIndexes[index].Modified = true;
            ForceSave = true;
        }
    }

    internal TGIS_Shape FindShape(int index, string name)
    {
        checked
        {
            // Returns null for an index outside shapeNameIndexes, and leaves the lookup by name to
            // that layer's shape-name index.
            if (index >= 0 && index < shapeNameIndexes.Length)
            {
                return shapeNameIndexes[index].GetEditableShape(name);
            }
        }
        return null;
    }

    internal TGIS_Shape FindShapeForItem(int index, ListViewItem listViewItem)
    {
        // The name is the text of the item's first subitem. A null item passes a null name on to
        // FindShape.
        string name = listViewItem?.SubItems[0].Text;
        return FindShape(index, name);
    }

    internal void OpenDisplayDialog()
    {
        // Both methods open a DisplayDialog and select the connected network. They differ only in
        // the first flag, false here and true below.
        new DisplayDialog().SelectConnectedNetwork(false, false);
    }

    internal void OpenDisplayDialogAll()
    {
        DisplayDialog dialog = new DisplayDialog();
        dialog.SelectConnectedNetwork(true, false);
    }

    internal void SetGraphTime(double time)
    {
        // Moves the graph's time marker only while its hide/show view is visible. Updates are
        // suppressed before the annotations are rebuilt, and the out value is discarded.
        if (Graph.IsHideShowVisible())
        {
            Graph.MarkerX = time;
            Graph.SetSuppressUpdates(true);
            Graph.AddHideShowAnnotations(out var _);
        }
    }

    internal void SetTimeFromOleDate(double oleDate)
    {
        // Converts an OLE Automation date, then passes it to the hydraulic timeline, the profile
        // panel and the map, in that order.
        DateTime selectedDate = DateTime.FromOADate(oleDate);
        HydraulicPanel.SetTimelinePosition(selectedDate);
        HydraulicPanel.RefreshProfilePanel();
        MapPanel.SelectDate(selectedDate);
    }

    internal void SetTimeRange(double start, double end)
    {
        // The exact pair 0 and 100 resets the timeline instead of being read as OLE dates. Start 0
        // with end 50, for example, is converted and applied as a range.
        if (!(start == 0.0 && end == 100.0))
        {
            DateTime dateTime = DateTime.FromOADate(start);
            DateTime dateTime2 = DateTime.FromOADate(end);
            HydraulicPanel.SetTimelineRange(dateTime, dateTime2);
            MapPanel.ApplyDateRange(dateTime, dateTime2);
            HydraulicPanel.RefreshProfilePanel();
        }
        else
        {
            ResetTimeRange();
        }
    }

    internal void ResetTimeRange()
    {
        // Resets both the hydraulic panel's timeline and the map's timeline together, so the two
        // stay in step.
        HydraulicPanel.ResetTimeline();
        MapPanel.ResetTimeline();
    }

    private void ShowSetSlopeDialog()
    {
        // Needs SWMM, a project and an open scenario. If conduits fail HasValidConduits an
        // informational message is shown instead of the modal dialog, and without those
        // preconditions the KeyStore.FirstKey text is shown as an error.
        if (IsSwmmEngine() && GetProject() != null && gclass1_0 != null)
        {
            try
            {
                if (HasValidConduits())
                {
                    FormSetSlope formSetSlope = new FormSetSlope(this);
                    formSetSlope.ShowDialog();
                    formSetSlope.Dispose();
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("771"), MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        string message = KeyStore.FirstKey;
        MessageBoxIcon icon = MessageBoxIcon.Hand;
        FormMessage.ShowTextWithIcon(message, icon);
    }

    private void ShowSelectNegativeSlopeDialog()
    {
        checked
        {
            // The negative-slope window opens modeless with Show, so any earlier instances it owns
            // are closed first. Without a SWMM project and scenario, the same KeyStore.FirstKey
            // error is shown.
            if (IsSwmmEngine() && GetProject() != null && gclass1_0 != null)
            {
                for (int i = 0; i < OwnedForms.Length; i++)
                {
                    if (OwnedForms[i] is FormSelectNegativeSlope)
                    {
                        OwnedForms[i].Close();
                        i += -1;
                        if (i < 0)
                        {
                            i = 0;
                        }
                    }
                }
                FormSelectNegativeSlope owner = new FormSelectNegativeSlope(this);
                owner.Show();
            }
            else
            {
                string message = KeyStore.FirstKey;
                MessageBoxIcon icon = MessageBoxIcon.Hand;
                FormMessage.ShowTextWithIcon(message, icon);
            }
        }
    }

    /// <summary>
    /// Applies the current view to the report item's timeseries settings when it has them,
    /// otherwise to the global KML settings. It then exports radar layers if a radar shapefile
    /// exists, or visible layers once ConfirmProjectionChange allows it.
    /// </summary>
    internal void ExecuteRun(ReportItem reportItem = null, StringBuilder log = null)
    {
        if (reportItem != null && reportItem.TimeseriesConfig != null)
        {
            reportItem.TimeseriesConfig.ApplyCurrentView();
        }
        else
        {
            GetKmlSettings().ApplyCurrentView();
        }
        if (radarDataManager.HasShapeFile())
        {
            WriteOutputs(reportItem, log);
        }
        else if (ConfirmProjectionChange(log, false, this))
        {
            // Runs without a report item get a KMZ path, export and then open the file. Report
            // runs only write KML link entries to the log.
            if (reportItem == null)
            {
                if (GetSavePath(out var path))
                {
                    KmlExporter exporter = new KmlExporter(this);
                    // The error appears only when the export succeeded and the file exists but
                    // opening it failed.
                    if (exporter.ExportVisibleLayers(null, path, tgis_ViewerWnd_0, null) && File.Exists(path) && !AppHelpers.OpenPath(path))
                    {
                        string message = Localizer2.GetLocalizedString("774");
                        MessageBoxIcon icon = MessageBoxIcon.Hand;
                        FormMessage.ShowTextWithIcon(message, icon);
                    }
                }
            }
            else
            {
                reportItem.WriteKmlLinks(log);
            }
        }
    }

    private bool GetSavePath(out string path)
    {
        path = null;
        // SWMM and EPANET projects with an open scenario reuse its KMZ path without asking.
        // Otherwise a save dialog starts in StatusText2, and cancelling returns false with path
        // still null.
        if ((!IsSwmmEngine() && !IsEpanetEngine()) || gclass1_0 == null)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            try
            {
                saveFileDialog.InitialDirectory = StatusText2;
                saveFileDialog.Title = Localizer2.GetLocalizedString("772");
                saveFileDialog.Filter = Localizer2.GetLocalizedString("773");
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                path = saveFileDialog.FileName;
            }
            finally
            {
                // Dispose runs in finally, so the dialog is released even when cancelled or if it
                // throws.
                saveFileDialog.Dispose();
            }
        }
        else
        {
            path = gclass1_0.KmzFilePath;
        }
        return true;
    }

    private void WriteOutputs(ReportItem reportItem, StringBuilder log)
    {
        // Uses the report item's timeseries settings when present, otherwise the global KML
        // settings.
        KmlSettings settings = reportItem?.TimeseriesConfig ?? GetKmlSettings();
        KmlExporter exporter = new KmlExporter(this);
        if (reportItem == null)
        {
            // Without a report item, a single non-custom export runs with no report or log.
            settings.IsCustom = false;
            exporter.ExportRadarLayers(null, null);
            return;
        }
        // KmlType chooses a non-custom export, a custom export, or both in that order. IsCustom is
        // left as the last value set, and any other KmlType exports nothing.
        switch (settings.KmlType)
        {
            case TOutput.One:
                settings.IsCustom = false;
                exporter.ExportRadarLayers(reportItem, log);
                break;
            case TOutput.Multiple:
                settings.IsCustom = true;
                exporter.ExportRadarLayers(reportItem, log);
                break;
            case TOutput.Both:
                settings.IsCustom = false;
                exporter.ExportRadarLayers(reportItem, log);
                settings.IsCustom = true;
                exporter.ExportRadarLayers(reportItem, log);
                break;
        }
    }

    public TGIS_CSCoordinateSystem GetCoordinateSystem()
    {
        TGIS_CSCoordinateSystem result;
        TGIS_Layer layer;
        if (IsEpanetEngine())
        {
            // Takes the coordinate system of the first layer in the active engine's table. If that
            // layer is absent, the system from TryGetCommonCoordinateSystem is preferred, and
            // failing that the viewer's own.
            layer = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, ModelConstants.ObjectGroupNames[0]);
        }
        else
        {
            layer = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[0]);
        }
        if (layer == null)
        {
            if (TryGetCommonCoordinateSystem(out var commonSystem))
            {
                return commonSystem;
            }
            result = tgis_ViewerWnd_0.CS;
        }
        else
        {
            result = layer.CS;
        }
        return result;
    }
}
