/*
 * Builds and maintains the snapping target for the map editor on behalf of one vector layer.
 * ExecuteSnap is the entry point. It drops any earlier temporary layer, then does one of four
 * things: clears the snap label, builds a grid of point markers, snaps straight to an existing
 * layer, or copies shapes from one or more layers into a temporary arc layer that becomes the
 * editor's snap layer. The temporary layer, the needsRefresh flag and the grid origin are shared
 * across calls. AddTempShape and RemoveMatchingShape let callers keep the temporary copy in step
 * with edits. The methods near the end turn the current zoom into a rounded grid spacing for
 * marker mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// The layer held in tempLayer is owned by this instance: CreateTempLayer deletes any earlier one
/// by name before making a new one, and RemoveTempLayer deletes it and clears the field.
/// </summary>
internal class SnapDrawing
{
    // Fields
    private TGIS_LayerVector tempLayer;

    private SnapControl snapControl;

    /// <summary>
    /// Set when the first grid is built; gridOrigin then keeps that grid's lower-left corner and is
    /// passed to the painter for every later grid instead of being replaced.
    /// </summary>
    private bool hasGridOrigin;

    private TGIS_Point gridOrigin;

    /// <summary>
    /// Set whenever the temporary layer is created or deleted; ExecuteSnap resets it at the start
    /// and, in its finally block, refreshes the viewer only if it is still set.
    /// </summary>
    private bool needsRefresh;

    // Properties
    internal string LayerName { get; private set; }

    internal string TargetLayerName { get; set; }

    internal TGIS_LayerVector ActiveSnapLayer { get; private set; }

    /// <summary>
    /// Zero selects plain layer snapping in ExecuteSnap; a positive value makes AddTempShape buffer
    /// each copied shape by this distance before adding its outline.
    /// </summary>
    internal double BufferDistance { get; set; }

    internal bool IsMarkerMode { get; set; }

    internal bool IsSnapActive { get; set; }

    internal bool IsSharedSnap { get; private set; }

    /// <summary>
    /// Set only by the constructor, for polygon layers, which start as their own target; if
    /// TargetLayerName later names another layer, this layer's own shapes are merged into the
    /// temporary copy.
    /// </summary>
    internal bool UsesTargetLayer { get; private set; }

    internal bool HasTempLayer
    {
        get { return this.tempLayer != null; }
    }

    // Methods
    internal SnapDrawing(TGIS_LayerVector layer, SnapControl snapControl)
    {
        // A polygon layer starts with snapping active against itself; other shape types leave
        // TargetLayerName null and snapping off until they are set from outside.
        this.LayerName = layer.Name;
        this.snapControl = snapControl;
        if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            this.TargetLayerName = layer.Name;
            this.UsesTargetLayer = true;
            this.IsSnapActive = true;
        }
        this.DetectSharedSnap(layer);
    }

    /// <summary>
    /// A layer counts as shared only when formMain.IsSwmmEngine() is true and either
    /// IsKindZeroLayer accepts its name or the runoff settings list it as a subcatchment layer;
    /// shared layers get the subcatchment layers merged into their snap copy.
    /// </summary>
    private void DetectSharedSnap(TGIS_LayerVector layer)
    {
        FormMain formMain = AppContext.MainForm;
        if (formMain.IsSwmmEngine())
        {
            if (formMain.IsKindZeroLayer(this.LayerName))
            {
                this.IsSharedSnap = true;
                return;
            }
            if (formMain.GetRunoffSettings().IsSubcatchmentLayer(layer))
            {
                this.IsSharedSnap = true;
            }
        }
    }

    internal void RemoveTempLayer()
    {
        if (this.tempLayer != null)
        {
            AppContext.MainForm.DeleteLayerByName(this.tempLayer.Name);
            this.tempLayer = null;
            this.needsRefresh = true;
        }
    }

    internal void ExecuteSnap()
    {
        FormMain formMain = AppContext.MainForm;
        // Reset before RemoveTempLayer, so that only the removal and the branch that follows
        // decide whether the viewer is refreshed at the end.
        this.needsRefresh = false;
        this.RemoveTempLayer();
        try
        {
            this.snapControl.RefreshSnapValue();
            if (!this.IsSnapActive)
            {
                formMain.MapPanel.ClearSnapLabel();
            }
            else if (this.IsMarkerMode)
            {
                this.ApplyMarkerMode();
            }
            else
            {
                TGIS_LayerVector targetLayer;
                // If the target layer can't be obtained by name, the method returns with the
                // temporary layer already removed and no new snap target set; the finally block
                // still runs.
                if (!formMain.GetTransectManager().method_45(this.TargetLayerName, out targetLayer))
                {
                    return;
                }
                // A single point layer with zero buffer is snapped to directly; otherwise a zero
                // buffer uses layer snapping over the layer or a copy, and a nonzero buffer uses
                // external snapping over outlines.
                if (!this.TrySnapToPointLayer(targetLayer))
                {
                    if (this.BufferDistance == 0.0)
                    {
                        this.ApplyLayerSnap(targetLayer);
                    }
                    else
                    {
                        this.ApplyExternalSnap(targetLayer);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (this.needsRefresh)
            {
                formMain.RefreshViewer();
            }
            // Unlock is repeated until IsLocked is false, so no lock is still held when this
            // returns, including one left when an exception skipped a ViewerLock.ReleaseLock call.
            while (formMain.tgis_ViewerWnd_0.IsLocked)
            {
                formMain.tgis_ViewerWnd_0.Unlock();
            }
        }
    }

    /// <summary>
    /// Keeps ActiveSnapLayer and the editor's SnapLayer pointing at the same layer; every branch
    /// that chooses a snap target goes through here.
    /// </summary>
    private void SetSnapLayer(TGIS_LayerVector layer)
    {
        this.ActiveSnapLayer = layer;
        AppContext.MainForm.tgis_ViewerWnd_0.Editor.SnapLayer = layer;
    }

    private void ApplyLayerSnap(TGIS_LayerVector layer)
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        ViewerLock viewerLock = new ViewerLock(viewer);
        viewer.Editor.SnapType = TGIS_EditorSnapType.LayerSnap;
        viewer.Editor.EditingPointsStyle.SnappingPoints.BrushStyle = TGIS_BrushStyle.Solid;
        // Shared layers snap to a copy of the target plus the other subcatchment layers. A layer
        // targeting some other layer snaps to a copy of that layer plus its own unselected shapes.
        // A layer targeting itself snaps to it directly.
        if (this.IsSharedSnap)
        {
            this.BuildTempArcLayer(layer);
            this.AddSubcatchmentLayers();
        }
        else if (this.UsesTargetLayer && layer.Name != this.LayerName)
        {
            this.BuildTempArcLayer(layer);
            this.AddOwnLayerShapes();
        }
        else
        {
            this.SetSnapLayer(layer);
        }
        // Cleared because InvalidateMapSafe below redraws the map, so ExecuteSnap does not refresh
        // the viewer again.
        this.needsRefresh = false;
        viewer.Mode = TGIS_ViewerMode.Digitize;
        ViewerExtensions.InvalidateMapSafe(viewer);
        viewerLock.ReleaseLock();
    }

    private void AddOwnLayerShapes()
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        if (viewer.Get(this.LayerName) is TGIS_LayerVector snappingShapesLayer)
        {
            this.CopyShapesToTempLayer(snappingShapesLayer);
        }
    }

    /// <summary>
    /// Order matters: the layer must exist before it is styled, and shapes are copied before it
    /// becomes the snap layer.
    /// </summary>
    private void BuildTempArcLayer(TGIS_LayerVector layer)
    {
        this.CreateTempLayer(TGIS_ShapeType.Arc);
        this.StyleTempLayer(layer);
        this.CopyShapesToTempLayer(layer);
        this.SetSnapLayer(this.tempLayer);
    }

    private void ApplyExternalSnap(TGIS_LayerVector layer)
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        viewer.Editor.SnapType = TGIS_EditorSnapType.ExternalSnap;
        viewer.Editor.EditingPointsStyle.SnappingPoints.BrushStyle = TGIS_BrushStyle.Clear;
        // From ExecuteSnap the buffer is nonzero here, so this direct case covers arc layers with
        // a negative buffer, which AddTempShape also leaves unbuffered.
        if (this.BufferDistance <= 0.0 && layer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            this.SetSnapLayer(layer);
        }
        else
        {
            ViewerLock viewerLock = new ViewerLock(viewer);
            this.BuildTempArcLayer(layer);
            // Overrides the layer-derived colour set by StyleTempLayer, so external-snap copies
            // draw in yellow.
            this.tempLayer.Params.Line.Color = TGIS_Color.Yellow;
            if (this.IsSharedSnap)
            {
                this.AddSubcatchmentLayers();
            }
            else if (this.UsesTargetLayer && layer.Name != this.LayerName)
            {
                this.AddOwnLayerShapes();
            }
            ViewerExtensions.InvalidateMapSafe(viewer);
            viewerLock.ReleaseLock();
        }
    }

    private void AddSubcatchmentLayers()
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        string[] layerNames = new string[] { AppConstants.ObjectTypeNames[0], "ARM Subcatchments" };
        for (int i = 0; i < layerNames.Length; i++)
        {
            // The target itself is skipped because BuildTempArcLayer has already copied it, and
            // names that aren't vector layers in the viewer are skipped too. For example, with
            // TargetLayerName "ARM Subcatchments", only the first name's layer is added.
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(layerNames[i], this.TargetLayerName) && (viewer.Get(layerNames[i]) is TGIS_LayerVector))
            {
                TGIS_LayerVector snappingShapesLayer = viewer.Get(layerNames[i]) as TGIS_LayerVector;
                this.CopyShapesToTempLayer(snappingShapesLayer);
            }
        }
    }

    private void StyleTempLayer(TGIS_LayerVector layer)
    {
        this.tempLayer.Params.Line.Color = this.GetLayerColor(layer);
        this.tempLayer.Params.Line.Style = TGIS_PenStyle.Dash;
    }

    private void CreateTempLayer(TGIS_ShapeType shapeType)
    {
        FormMain formMain = AppContext.MainForm;
        if (this.tempLayer != null)
        {
            formMain.DeleteLayerByName(this.tempLayer.Name);
        }
        this.tempLayer = formMain.CreateVectorLayer(formMain.tgis_ViewerWnd_0.CS, shapeType, null);
        this.needsRefresh = true;
    }

    /// <summary>
    /// Shapes are read by id and made editable before copying. On the layer that owns this
    /// instance, selected shapes are left out, so the copy holds only that layer's unselected
    /// shapes. The progress counter is sized to all ids but advanced only for copied shapes.
    /// </summary>
    private void CopyShapesToTempLayer(TGIS_LayerVector layer)
    {
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        string caption = string.Format(Localizer2.GetLocalizedString("4235"), layer.Name);
        bool isOwnLayer = layer.Name == this.LayerName;
        ProgressCounter progress = new ProgressCounter(caption, shapeIds.Count, false);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            if (!isOwnLayer || !shape.IsSelected)
            {
                this.AddTempShape(shape);
                progress.Increment(0);
            }
        }
        progress.Finish();
    }

    /// <summary>
    /// Looks only at copies whose ids fall in the shape's extent, and compares the point count and
    /// length of the shape's arc form by exact equality. Only the first match is deleted, then the
    /// extent is recalculated. Null input, no temporary layer or no match does nothing, and
    /// exceptions are caught and ignored.
    /// </summary>
    internal void RemoveMatchingShape(TGIS_Shape shape)
    {
        try
        {
            if (shape != null && this.tempLayer != null)
            {
                shape = shape.AsArc();
                int pointCount = shape.GetNumPoints();
                double length = shape.Length();
                List<long> candidateIds = VectorLayerExtensions.GetShapeIdsInExtent(this.tempLayer, shape.Extent);
                int index = 0;
                while (index < candidateIds.Count)
                {
                    TGIS_Shape candidate = this.tempLayer.GetShape(candidateIds[index]);
                    int candidatePointCount = candidate.GetNumPoints();
                    double candidateLength = candidate.Length();
                    if (pointCount == candidatePointCount && length == candidateLength)
                    {
                        this.tempLayer.Delete(candidateIds[index]);
                        this.tempLayer.RecalcExtent();
                        break;
                    }
                    index++;
                }
            }
        }
        catch
        {
        }
    }

    internal void AddTempShape(TGIS_Shape shape)
    {
        if (shape != null && this.tempLayer != null)
        {
            // With a positive buffer, the shape is replaced by its buffer from the shared
            // topology, and a null buffer result adds nothing. The arc form is added either way,
            // so the copy holds outlines.
            if (this.BufferDistance > 0.0)
            {
                shape = AppHelpers.SharedTopology().MakeBuffer(shape, this.BufferDistance);
                if (shape == null)
                {
                    return;
                }
            }
            this.tempLayer.AddShape(shape.AsArc());
            // When the editor has no snap layer at all, the first shape added makes the temporary
            // layer the snap layer.
            if (AppContext.MainForm.tgis_ViewerWnd_0.Editor.SnapLayer == null)
            {
                this.SetSnapLayer(this.tempLayer);
            }
        }
    }

    /// <summary>
    /// Polygons use the area colour, arcs the line colour, points the marker colour, and any other
    /// type gray.
    /// </summary>
    private TGIS_Color GetLayerColor(TGIS_LayerVector layer)
    {
        TGIS_Color defaultColor = TGIS_Color.Gray;
        switch (layer.DefaultShapeType)
        {
            case TGIS_ShapeType.Polygon:
                return layer.Params.Area.Color;

            case TGIS_ShapeType.Arc:
                return layer.Params.Line.Color;

            case TGIS_ShapeType.Point:
                return layer.Params.Marker.Color;

            default:
                return defaultColor;
        }
    }

    private bool TrySnapToPointLayer(TGIS_LayerVector layer)
    {
        if ((layer.DefaultShapeType == TGIS_ShapeType.Point) && (this.BufferDistance == 0.0))
        {
            // Point layers with more than one sublayer fall through and are handled like other
            // layers.
            if ((layer.SubLayers == null) || (layer.SubLayers.Count <= 1))
            {
                TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
                this.SetSnapLayer(layer);
                // Snap type None with the point layer as snap layer; returning true stops
                // ExecuteSnap from trying the other modes.
                viewer.Editor.SnapType = TGIS_EditorSnapType.None;
                return true;
            }
        }
        return false;
    }

    private void ApplyMarkerMode()
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        ViewerLock viewerLock = new ViewerLock(viewer);
        this.BuildMarkerGrid();
        this.SetSnapLayer(this.tempLayer);
        viewer.Editor.SnapType = TGIS_EditorSnapType.None;
        // The map is invalidated only when no shape is being digitised.
        if (viewer.Editor.CurrentShape == null)
        {
            ViewerExtensions.InvalidateMapSafe(viewer);
        }
        viewerLock.ReleaseLock();
    }

    private void BuildMarkerGrid()
    {
        // The point layer must exist before PaintGridPoints, since ComputeGridSpacing may write
        // its extent.
        this.CreateTempLayer(TGIS_ShapeType.Point);
        this.tempLayer.Params.Marker.Size = 40;
        this.PaintGridPoints();
    }

    private void PaintGridPoints()
    {
        FormMain formMain = AppContext.MainForm;
        this.CreateGridPainter(formMain.tgis_ViewerWnd_0).AddGridPoints(this.tempLayer);
    }

    private GridOverlayPainter CreateGridPainter(TGIS_ViewerWnd viewer)
    {
        GridOverlayPainter painter = new GridOverlayPainter();
        TGIS_Extent visibleExtent = viewer.VisibleExtent;
        double spacing = this.ComputeGridSpacing(viewer);
        // A zero or inverted width or height is widened to 10 map units, so the column and row
        // counts below aren't zero or negative.
        if (visibleExtent.XMax <= visibleExtent.XMin)
        {
            visibleExtent.XMax = visibleExtent.XMin + 10.0;
        }
        if (visibleExtent.YMax <= visibleExtent.YMin)
        {
            visibleExtent.YMax = visibleExtent.YMin + 10.0;
        }
        this.snapControl.SetSnapDistance(spacing);
        painter.CellHeight = spacing;
        painter.CellWidth = spacing;
        // The lower-left corner is the integer part of the visible corner plus the whole spacings
        // that don't pass it. For example, XMin 103.37 with spacing 0.1 gives integer 103, and
        // 0.37/0.1 truncates to 3 steps, so the grid starts at about 103.3; with spacing 0.5 it
        // starts at 103.
        painter.Extent.XMin = (int)visibleExtent.XMin;
        int steps = (int)((visibleExtent.XMin - painter.Extent.XMin) / spacing);
        painter.Extent.XMin += spacing * steps;
        painter.Extent.YMin = (int)visibleExtent.YMin;
        steps = (int)((visibleExtent.YMin - painter.Extent.YMin) / spacing);
        painter.Extent.YMin += spacing * steps;
        if (!this.hasGridOrigin)
        {
            this.hasGridOrigin = true;
            this.gridOrigin = new TGIS_Point(painter.Extent.XMin, painter.Extent.YMin);
        }
        else
        {
            painter.SnapToGrid(this.gridOrigin);
        }
        // Columns and rows are truncated to whole cells, and the far edges are recomputed from
        // them, so the grid covers complete cells only. For example, XMin 103 and visible XMax
        // 109.8 at spacing 0.5 give 6.8/0.5, truncated to 13 columns, and XMax becomes 109.5.
        double cellCount = (visibleExtent.XMax - painter.Extent.XMin) / spacing;
        painter.Columns = (int)cellCount;
        cellCount = (visibleExtent.YMax - painter.Extent.YMin) / spacing;
        painter.Rows = (int)cellCount;
        painter.Extent.XMax = painter.Extent.XMin + (painter.Columns * spacing);
        painter.Extent.YMax = painter.Extent.YMin + (painter.Rows * spacing);
        return painter;
    }

    /// <summary>
    /// Starts from 0.1 map units, or 0.00001 for geographic coordinates, and measures pixelSize,
    /// the map width of one screen pixel at the top-left corner. A smaller pixel size replaces the
    /// start value. The spacing then grows one pixel at a time until it spans more than 25 pixels,
    /// and is rounded. For example, pixelSize 0.02 reaches about 0.52 at 26 pixels, which rounds to
    /// 0.5.
    /// </summary>
    private double ComputeGridSpacing(TGIS_ViewerWnd viewer)
    {
        TGIS_Extent visibleExtent = viewer.VisibleExtent;
        TGIS_Point topLeft = new TGIS_Point(visibleExtent.XMin, visibleExtent.YMax);
        Point topLeftScreen = viewer.MapToScreen(topLeft);
        double spacing = !(viewer.CS is TGIS_CSGeographicCoordinateSystem) ? 0.1 : 0.00001;
        Point nextPixel = new Point(topLeftScreen.X + 1, topLeftScreen.Y);
        TGIS_Point probe = viewer.ScreenToMap(nextPixel);
        double pixelSize = probe.X - topLeft.X;
        // With no measurable pixel width, the temporary layer and the view are both set to a 10 by
        // 10 extent at the origin, and the start value is returned unrounded.
        if (pixelSize == 0.0)
        {
            this.tempLayer.Extent = new TGIS_Extent(0.0, 0.0, 10.0, 10.0);
            viewer.VisibleExtent = this.tempLayer.Extent;
            return spacing;
        }
        if (pixelSize < spacing)
        {
            spacing = pixelSize;
        }
        int minPixels = 0x19;
        probe = new TGIS_Point(topLeft.X + spacing, visibleExtent.YMax);
        Point probeScreen = viewer.MapToScreen(probe);
        while ((probeScreen.X - topLeftScreen.X) <= minPixels)
        {
            spacing += pixelSize;
            probe = new TGIS_Point(topLeft.X + spacing, visibleExtent.YMax);
            probeScreen = viewer.MapToScreen(probe);
        }
        spacing = this.RoundToNiceValue(spacing);
        return spacing;
    }

    /// <summary>
    /// Scales the value into roughly 0.1 to 1, picks the nearest of 0.1, 0.5 and 1, and scales
    /// back. For example, 3.7 becomes 0.37 with multiplier 10, rounds to 0.5 and returns 5; 0.0042
    /// becomes about 0.42 with multiplier 0.01 and returns 0.005.
    /// </summary>
    private double RoundToNiceValue(double value)
    {
        double multiplier = 1.0;
        if (value > 1.0)
        {
            value = this.NormalizeLarge(value, out multiplier);
        }
        else if (value < 0.1)
        {
            value = this.NormalizeSmall(value, out multiplier);
        }
        value = this.SnapToNiceStep(value);
        return (value * multiplier);
    }

    /// <summary>
    /// Divides by ten until the value is at most 1; for example, 10 returns 1 with multiplier 10.
    /// </summary>
    private double NormalizeLarge(double value, out double multiplier)
    {
        multiplier = 1.0;
        while (value > 1.0)
        {
            multiplier = multiplier * 10.0;
            value = value / 10.0;
        }
        return value;
    }

    private double NormalizeSmall(double value, out double multiplier)
    {
        multiplier = 1.0;
        // Zero returns 1 with multiplier 1, which keeps the loop below from running forever.
        if (value == 0.0)
        {
            return 1.0;
        }
        while (value < 0.1)
        {
            multiplier = multiplier / 10.0;
            value *= 10.0;
        }
        return value;
    }

    /// <summary>
    /// Finds the first pair of neighbouring steps that encloses the value and returns the nearer
    /// one, with ties going up. For example, 0.8 lies between 0.5 and 1 with midpoint 0.75, so it
    /// returns 1. Values above 1 return 1, and values below 0.1 return 0.1.
    /// </summary>
    private double SnapToNiceStep(double value)
    {
        double[] steps = new double[] { 0.1, 0.5, 1.0 };
        if (value < 0.1)
        {
            return 0.1;
        }
        int index = 1;
        while (index < steps.Length)
        {
            if (steps[index - 1] <= value && !(value > steps[index]))
            {
                break;
            }
            index++;
        }
        if (index >= steps.Length)
        {
            return 1.0;
        }
        double midpoint = (steps[index - 1] + steps[index]) / 2.0;
        if (value < midpoint)
        {
            return steps[index - 1];
        }
        return steps[index];
    }

    /// <summary>
    /// Rebuilds the marker grid for the current view, and does nothing unless snapping is active in
    /// marker mode.
    /// </summary>
    internal void RefreshMarkerMode()
    {
        if (this.IsSnapActive && this.IsMarkerMode)
        {
            this.ApplyMarkerMode();
        }
    }
}

public struct ColorPair
{
    public ColorPair(Color first, Color second)
    {
        FirstColor = first;
        SecondColor = second;
    }

    public Color FirstColor, SecondColor;
}
