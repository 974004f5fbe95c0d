/*
 * Implements the map control's geometry-editing session: entering and validating edit modes,
 * inserting a vertex at a clicked point, committing or undoing pending edits, and painting edit
 * overlays. SetEditMode is the entry point; it resets the shared editState, checks the current
 * vector layer against the chosen mode, and only then hands the mode to the main form. The
 * mode-specific preparers (PrepareStraighten, PrepareSlide, ConfirmCoordinateSystem) fill
 * editState with the target layer, selected ids, undo/redo smoothers or a target shape. The draw,
 * insert and commit methods later read that state. The outlet panel's Tag holds the active pick
 * tool, and the pointer-forwarding methods route mouse events to it.
 */
using PCSWMM;
public partial class MapControl : System.Windows.Forms.UserControl, ITabHost, IListHost, IFavoriteStore, System.Windows.Forms.IMessageFilter, IGraphicsPainter, INamedLayer
{
    /// <summary>
    /// Inserts the clicked map point into the nearest segment of each target-layer shape found
    /// under the cursor, but only when one or two such shapes are found. Each affected shape goes
    /// into a ShapeSmoother group pushed onto editState.CandidateGroups, which the apply command's
    /// undo reads.
    /// </summary>
    private void InsertVertexAtClick(System.Drawing.Point screenPoint, TatukGIS.NDK.TGIS_Point mapPoint)
    {
        int shapeIndex;
        int part;
        int vertex;
        System.Collections.Generic.List<long> shapeIds;
        // dx and dy are the map-unit sizes of a 3-pixel step in X and Y at the current zoom, found
        // by converting offset screen points. For example, if (103,50) maps 0.6 units east of the
        // click at (100,50), dx is 0.6.
        System.Drawing.Point offsetPoint = new System.Drawing.Point(screenPoint.X + 3, screenPoint.Y);
        TatukGIS.NDK.TGIS_Point point = AppContext.MainForm.MapViewer.ScreenToMap(offsetPoint);
        double dx = point.X - mapPoint.X;
        offsetPoint = new System.Drawing.Point(screenPoint.X, screenPoint.Y + 3);
        point = AppContext.MainForm.MapViewer.ScreenToMap(offsetPoint);
        double dy = point.Y - mapPoint.Y;
        // Builds a closed rectangular search polygon of half-size dx by dy around the click. The
        // first corner is added again at the end to close the ring.
        TatukGIS.NDK.TGIS_Shape shape = new TatukGIS.NDK.TGIS_ShapePolygon();
        shape.Reset();
        shape.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
        shape.AddPart();
        point = new TatukGIS.NDK.TGIS_Point(mapPoint.X - dx, mapPoint.Y - dy);
        shape.AddPoint(point);
        shape.AddPoint(new TatukGIS.NDK.TGIS_Point(mapPoint.X - dx, mapPoint.Y + dy));
        shape.AddPoint(new TatukGIS.NDK.TGIS_Point(mapPoint.X + dx, mapPoint.Y + dy));
        shape.AddPoint(new TatukGIS.NDK.TGIS_Point(mapPoint.X + dx, mapPoint.Y - dy));
        shape.AddPoint(point);
        shape.Unlock();
        System.Collections.Generic.List<ShapeSmoother> group = new System.Collections.Generic.List<ShapeSmoother>();
        new TatukGIS.NDK.TGIS_Topology();
        // Finds target-layer shapes related to the search box. The result decides whether anything
        // is edited: zero hits or more than two hits leave every shape untouched.
        shapeIds = VectorLayerExtensions.FindRelatedShapes(this.editState.TargetLayer, shape, SearchScope.Value2, null);
        // point is reset to the click location; from here on it is the vertex that gets inserted.
        // previousPoint is overwritten before its first use, because distances are measured only
        // from the second vertex of each part.
        TatukGIS.NDK.TGIS_Point previousPoint = point = mapPoint;
        if (shapeIds.Count <= 2 && shapeIds.Count > 0)
        {
            System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>[] parts;
            int partCount;
            int partSize;
            double minDistance;
            int bestPart;
            int bestVertex;
            bool updateAreas = false;
            // Area recalculation is needed only when the settings flag is on and the layer is
            // either layer index 0 under the SWMM engine or a subcatchment layer.
            if (this.mainForm.GetSettingsFlag())
            {
                if (this.mainForm.IsSwmmEngine() && this.editState.TargetLayerIndex == 0)
                {
                    updateAreas = true;
                }
                else if (this.mainForm.GetLayerCatalog().IsSubcatchmentLayer(this.editState.TargetLayer))
                {
                    updateAreas = true;
                }
            }
            shapeIndex = 0;
            while (shapeIndex < shapeIds.Count)
            {
                shape = this.editState.TargetLayer.GetShape(shapeIds[shapeIndex]);
                partCount = shape.GetNumParts();
                parts = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>[partCount];
                // The smoother is created from the shape before the shape is rebuilt below, and
                // the group is what gets stored for undo.
                group.Add(new ShapeSmoother(shape));
                bestPart = (bestVertex = -1);
                minDistance = double.MaxValue;
                part = 0;
                while (part < partCount)
                {
                    parts[part] = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>();
                    partSize = shape.GetPartSize(part);
                    // Copies every vertex into parts while finding the segment closest to the
                    // click. A segment runs from previousPoint to the current vertex; vertex 0
                    // only seeds previousPoint, so segments never join the end of one part to the
                    // start of the next.
                    for (vertex = 0; vertex < partSize; vertex++)
                    {
                        TatukGIS.NDK.TGIS_Point currentPoint = shape.GetPoint(part, vertex);
                        parts[part].Add(currentPoint);
                        if (vertex > 0)
                        {
                            double distance = TatukGIS.NDK.TGIS_Utils.GisLine2Point(previousPoint, currentPoint, point);
                            // Strict less-than keeps the first of several equally close segments.
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                bestPart = part;
                                bestVertex = vertex;
                            }
                        }
                        previousPoint = currentPoint;
                    }
                    part++;
                }
                if (bestPart >= 0 && bestVertex >= 0)
                {
                    // bestVertex is the end index of the nearest segment, so inserting at that
                    // index places the click between its two endpoints. For example, with vertices
                    // A,B,C and segment B–C nearest, bestVertex is 2 and the part becomes A,B,P,C.
                    parts[bestPart].Insert(bestVertex, point);
                    // The shape is cleared and refilled part by part from the copied lists,
                    // because the insertion is made in the lists rather than in the shape.
                    shape.Reset();
                    shape.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
                    part = 0;
                    while (part < partCount)
                    {
                        shape.AddPart();
                        partSize = parts[part].Count;
                        for (vertex = 0; vertex < partSize; vertex++)
                        {
                            shape.AddPoint(parts[part][vertex]);
                        }
                        part++;
                    }
                    shape.Unlock();
                    if (updateAreas)
                    {
                        ShapeMeasures.UpdateShapeArea(shape, null);
                    }
                }
                shapeIndex++;
            }
            // Records the click as the active hit so that RefreshPendingEdit can repaint while the
            // pointer stays on it.
            this.editState.HitPoint = point;
            this.editState.PreviousHitPoint = point;
            this.editState.IsHitActive = true;
            if (this.editState.CandidateGroups == null)
            {
                this.editState.CandidateGroups = new System.Collections.Generic.List<System.Collections.Generic.List<ShapeSmoother>>();
            }
            this.editState.CandidateGroups.Add(group);
            this.mainForm.RefreshViewer();
            if (updateAreas)
            {
                this.mainForm.RefreshAttributesAsync();
            }
            this.mainForm.RefreshStatusSafe(updateAreas);
            // The apply command is enabled only while at least one candidate group remains.
            this.applyEditCommand.Enabled = this.editState.HasCandidateGroups();
        }
    }
    /// <summary>
    /// Repaints the viewer only when a hit is active and the given screen point lies on it, so
    /// ordinary pointer movement causes no redraw.
    /// </summary>
    internal void RefreshPendingEdit(System.Drawing.Point screenPoint)
    {
        if (this.editState.IsHitActive && this.editState.IsHitAt(screenPoint))
        {
            this.GisViewer.Refresh();
        }
    }
    /// <summary>
    /// Writes pending candidates back to their shapes, but only in adjust mode and only when
    /// editState.Candidates holds at least one item.
    /// </summary>
    private void CommitPendingEdits()
    {
        if (!this.IsAdjustModeActive())
        {
            return;
        }
        int num;
        // flag marks a SWMM-engine session on a valid layer type; it controls the attribute
        // refresh and is passed to the status refresh.
        bool flag = this.mainForm.IsSwmmEngine() && this.mainForm.IsValidLayerType(this.editState.TargetLayerIndex);
        if (this.editState.Candidates != null && this.editState.Candidates.Count > 0)
        {
            for (num = 0; num < this.editState.Candidates.Count; num++)
            {
                // Referenced vertices are removed from each candidate before it is written back,
                // so the write stores the reduced geometry.
                this.editState.Candidates[num].RemoveReferencedVertices();
                this.editState.Candidates[num].WriteBack();
            }
            // Clearing the hit point and flag ends the pending highlight that RefreshPendingEdit
            // and the painter rely on.
            this.editState.HitPoint = new TatukGIS.NDK.TGIS_Point(0, 0);
            this.editState.IsHitActive = false;
            ViewerExtensions.InvalidateMapSafe(this.GisViewer);
            if (flag && this.mainForm.GetSettingsFlag())
            {
                this.mainForm.RefreshAttributesAsync();
            }
            this.mainForm.RefreshStatusSafe(flag);
            this.applyEditCommand.Enabled = this.editState.HasCandidateGroups();
        }
    }
    /// <summary>
    /// Undoes the last candidate group when adjust mode is active. In either mode the button is
    /// then re-enabled only if groups remain.
    /// </summary>
    private void applyEditCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (this.IsAdjustModeActive())
        {
            this.editState.UndoLast();
        }
        this.applyEditCommand.Enabled = this.editState.HasCandidateGroups();
    }
    private void editCommand_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.PopulateCommandGroup(this.editCommand, true);
    }
    /// <summary>
    /// Each edit-mode menu command carries its EditModes value in Properties.Tag. Commands without
    /// a tag, or with a tag of another type, are ignored.
    /// </summary>
    private void editModeCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Nevron.UI.WinForm.Controls.NCommand nCommand = (Nevron.UI.WinForm.Controls.NCommand)sender;
        if (nCommand != null && nCommand.Properties.Tag != null)
        {
            MapControl.EditModes tag;
            object commandTag = nCommand.Properties.Tag;
            if (commandTag is MapControl.EditModes)
            {
                tag = (MapControl.EditModes)commandTag;
                this.SetEditMode(tag);
            }
        }
    }
    /// <summary>
    /// Validates the current vector layer for the requested mode and sets up editState for it.
    /// Every failed check shows a message and returns before mainForm.SetEditMode, so the previous
    /// mode's UI is not switched. Any exception is shown in the error dialog.
    /// </summary>
    internal void SetEditMode(MapControl.EditModes mode)
    {
        int num;
        TatukGIS.NDK.TGIS_LayerVector pathLayer;
        TatukGIS.NDK.TGIS_Shape shape;
        string text = Localizer2.GetLocalizedString("2375");
        try
        {
            // Editing state and flags are cleared first, so a mode that is rejected later still
            // leaves no stale session behind.
            this.editState.Reset();
            this.applyEditCommand.Enabled = false;
            this.forceRedraw = false;
            this.isInitialized = false;
            TatukGIS.NDK.TGIS_LayerVector layer = this.mainForm.GetCurrentVectorLayer();
            if (layer == null)
            {
                return;
            }
            // Edit mode needs none of the checks below. It sets editMode directly and starts
            // selection.
            if (mode == MapControl.EditModes.Edit)
            {
                this.editMode = mode;
                this.mainForm.StartSelection();
                return;
            }
            // Without a loaded network, Translate is the only mode allowed to continue.
            if (FormMain.IsNetworkLoaded)
            {
                this.forceRedraw = false;
            }
            else if (mode != MapControl.EditModes.Translate)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("717"), System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            this.editState.TargetLayer = layer;
            this.editState.TargetLayerIndex = this.mainForm.GetLayerNameIndex(layer.Name);
            this.editState.SecondaryLayer = null;
            // The chained assignment gives the simplify, densify and general layer labels the same
            // localized prefix plus the layer name. The two unit labels below share one units
            // string in the same way.
            string text2 = this.lblLayerToSimplify.Text = (this.lblLayerToDensify.Text = Localizer2.GetLocalizedString("1035") + " " + layer.Name);
            this.lblLayer.Text = text2;
            text2 = (this.lblDencifyUnits.Text = this.mainForm.GetUnitsForCs(layer.CS));
            this.lblUnits.Text = text2;
            switch (mode)
            {
                case MapControl.EditModes.Translate:
                    // Translate requires at least one selected shape in the layer.
                    if (!AppHelpers.HasSelectedShapes(layer))
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2376"), System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    break;
                case MapControl.EditModes.Rotate:
                    if (!VectorLayerExtensions.HasDefaultShapeBit32(layer))
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2377"), System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    this.editState.SelectedUids = AppHelpers.GetSelectedShapeIds(layer);
                    if (this.editState.SelectedUids == null || this.editState.SelectedUids.Count == 0)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2377"), System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    {
                        int pointCount = 0;
                        // Sums point counts over the selected shapes and stops as soon as the
                        // total passes 1000. HasCandidates therefore only records whether the
                        // selection exceeds 1000 points. For example, shapes of 600 and 500 points
                        // stop the loop at 1100.
                        for (num = 0; num < this.editState.SelectedUids.Count; num++)
                        {
                            shape = layer.GetShape(this.editState.SelectedUids[num]);
                            pointCount += shape.GetNumPoints();
                            if (pointCount > 1000)
                            {
                                break;
                            }
                        }
                        this.editState.HasCandidates = (pointCount > 1000);
                        this.editState.IsEditing = true;
                    }
                    break;
                case MapControl.EditModes.Adjust:
                    {
                        // Adjust works only on polygon layers and needs the layer's coordinate
                        // system to match the viewer's, or the user to accept a switch.
                        if (layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon)
                        {
                            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2378"), System.Windows.Forms.MessageBoxIcon.Hand);
                            return;
                        }
                        if (!this.ConfirmCoordinateSystem(layer))
                        {
                            return;
                        }
                        // A secondary layer is chosen by layer kind: for a subcatchment layer it
                        // is the viewer layer named by the first ObjectTypeNames entry, and for a
                        // SWMM layer of type index 0 it is the layer named "ARM Subcatchments".
                        if (this.mainForm.GetLayerCatalog().IsSubcatchmentLayer(layer))
                        {
                            this.editState.SecondaryLayer = (TatukGIS.NDK.TGIS_LayerVector)this.GisViewer.Get(AppConstants.ObjectTypeNames[0]);
                        }
                        else if (this.mainForm.IsSwmmEngine() && this.mainForm.GetLayerTypeIndex(layer) == 0)
                        {
                            this.editState.SecondaryLayer = (TatukGIS.NDK.TGIS_LayerVector)this.GisViewer.Get("ARM Subcatchments");
                        }
                        // Places the move toolbar 6 pixels right of whichever is further right,
                        // the layer label or the mode label, and 6 pixels above the bottom of
                        // pnlMove.
                        int left = this.lblLayer.Bounds.Right;
                        if (left < this.lblMode.Bounds.Right)
                        {
                            left = this.lblMode.Bounds.Right;
                        }
                        left += 6;
                        this.moveToolbar.Location = new System.Drawing.Point(left, this.pnlMove.Height - 6 - this.moveToolbar.Height);
                        break;
                    }
                case MapControl.EditModes.Snap:
                    // Snap and Relocate run the same checks: an edit path layer must exist, at
                    // least one snap layer must be listed, and the path layer's coordinate system
                    // must be confirmed. forceRedraw keeps the result of the path search.
                    this.forceRedraw = this.TryFindEditPath(out pathLayer);
                    if (!this.forceRedraw)
                    {
                        FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    if (this.cmbSnapLayers.Items.Count == 0)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2379"), System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    if (!this.ConfirmCoordinateSystem(pathLayer))
                    {
                        return;
                    }
                    break;
                case MapControl.EditModes.Relocate:
                    this.forceRedraw = this.TryFindEditPath(out pathLayer);
                    if (!this.forceRedraw)
                    {
                        FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    if (this.cmbSnapLayers.Items.Count == 0)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2379"), System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    if (!this.ConfirmCoordinateSystem(pathLayer))
                    {
                        return;
                    }
                    break;
                case MapControl.EditModes.Insert:
                    // Insert needs a path layer and a confirmed coordinate system but, unlike Snap
                    // and Relocate, no entries in the snap layer list.
                    this.forceRedraw = this.TryFindEditPath(out pathLayer);
                    if (!this.forceRedraw)
                    {
                        FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    if (!this.ConfirmCoordinateSystem(pathLayer))
                    {
                        return;
                    }
                    break;
                case MapControl.EditModes.Simplify:
                case MapControl.EditModes.Densify:
                    // Simplify and Densify accept only polygon or arc layers. Other shape types
                    // return without a message.
                    if (layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon && layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Arc)
                    {
                        return;
                    }
                    this.editState.SelectedUids = AppHelpers.GetSelectedShapeIds(layer);
                    if (this.editState.SelectedUids == null || this.editState.SelectedUids.Count == 0)
                    {
                        if (mode == MapControl.EditModes.Densify)
                        {
                            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10642"), System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        else
                        {
                            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10643"), System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        return;
                    }
                    // Entering Simplify or Densify starts with an empty undo stack and both undo
                    // buttons disabled.
                    this.btnUndoSimplify.Enabled = false;
                    this.btnUndoDensify.Enabled = false;
                    if (this.undoStack == null)
                    {
                        this.undoStack = new System.Collections.Generic.Stack<EditOperation>();
                    }
                    else
                    {
                        this.undoStack.Clear();
                    }
                    break;
                case MapControl.EditModes.Slide:
                    if (!this.ConfirmCoordinateSystem(layer))
                    {
                        return;
                    }
                    if (!this.PrepareSlide())
                    {
                        return;
                    }
                    break;
                case MapControl.EditModes.Split:
                    if (!this.ValidateSplitLayer())
                    {
                        return;
                    }
                    break;
                case MapControl.EditModes.Union:
                    // Union is handled entirely by the dialog and never reaches
                    // mainForm.SetEditMode.
                    this.mainForm.ShowShapeUnionDialog();
                    return;
                case MapControl.EditModes.Straighten:
                    // Straighten proceeds only when PrepareStraighten finds a selected arc shape.
                    // ApplyStraightenValues then runs on the prepared undo/redo lists.
                    this.forceRedraw = this.PrepareStraighten();
                    if (!this.forceRedraw)
                    {
                        text = Localizer2.GetLocalizedString("8894");
                        FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    this.ApplyStraightenValues();
                    break;
            }
            this.mainForm.SetEditMode(mode);
            // This follow-up reads the editMode field. In this file that field is assigned only
            // for Edit mode above and by ChangeEditMode.
            if (this.editMode == MapControl.EditModes.Rotate)
            {
                if (this.editState.IsEditing && this.editState.HasCandidates)
                {
                    this.HandleLargeRotateSelection();
                }
                this.GisViewer.Refresh();
                this.pickRotateCommand.Checked = true;
            }
            else if (this.editMode == MapControl.EditModes.Translate)
            {
                this.pickOriginCommand.Checked = true;
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Returns true when either coordinate system is missing or both are equal. Otherwise it asks
    /// the user. OK switches the viewer to the layer's coordinate system and returns true; any
    /// other answer returns false and changes nothing.
    /// </summary>
    private bool ConfirmCoordinateSystem(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        TatukGIS.NDK.TGIS_CSCoordinateSystem layerCs;
        TatukGIS.NDK.TGIS_CSCoordinateSystem viewerCs = null;
        layerCs = null;
        if (layer != null)
        {
            layerCs = layer.CS;
            viewerCs = this.GisViewer.CS;
        }
        if (layerCs != null && viewerCs != null && !viewerCs.Equals(layerCs))
        {
            string text = Localizer2.GetLocalizedString("8990");
            // The message joins the formatted layer line, the viewer's coordinate system
            // description and a closing prompt, separated by blank lines.
            text = string.Format(text, layer.Name, this.mainForm.GetCsDescription(layerCs)) + "\r\n\r\n" + Localizer2.GetLocalizedString("2058") + AppConstants.ColonSeparator() + this.mainForm.GetCsDescription(viewerCs) + "\r\n\r\n" + Localizer2.GetLocalizedString("7955");
            if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.OK)
            {
                return false;
            }
            this.mainForm.SetCoordinateSystem(layerCs);
            this.mainForm.RefreshViewer();
        }
        return true;
    }
    /// <summary>
    /// Rebuilds editState.UndoItems and RedoItems with two ShapeSmoothers for each selected shape
    /// of the current layer. It returns true only for an arc layer with at least one selected
    /// shape.
    /// </summary>
    private bool PrepareStraighten()
    {
        if (this.editState.UndoItems == null)
        {
            this.editState.UndoItems = new System.Collections.Generic.List<ShapeSmoother>();
        }
        else
        {
            this.editState.UndoItems.Clear();
        }
        if (this.editState.RedoItems == null)
        {
            this.editState.RedoItems = new System.Collections.Generic.List<ShapeSmoother>();
        }
        else
        {
            this.editState.RedoItems.Clear();
        }
        if (this.mainForm.GetCurrentLayer() != null)
        {
            ShapeSmoother item;
            TatukGIS.NDK.TGIS_LayerVector layer;
            if ((layer = (this.mainForm.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector)) != null)
            {
                if (layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Arc)
                {
                    return false;
                }
                // Stores the layer's coordinate system so DrawPendingLines can reproject the redo
                // geometry when the viewer uses another one.
                this.editState.CoordinateSystem = layer.CS;
                System.Collections.Generic.List<long> list = AppHelpers.GetSelectedShapeIds(layer);
                for (int i = 0; i < list.Count; i++)
                {
                    // Both smoothers of a pair are built from the same editable shape.
                    TatukGIS.NDK.TGIS_Shape editableShape = layer.GetShape(list[i]).MakeEditable();
                    item = new ShapeSmoother(editableShape);
                    this.editState.UndoItems.Add(item);
                    item = new ShapeSmoother(editableShape);
                    this.editState.RedoItems.Add(item);
                }
                return list.Count > 0;
            }
        }
        return false;
    }
    /// <summary>
    /// Prepares Slide mode on the current layer. The layer type must be enabled, exactly one shape
    /// must be selectable through TryGetSingleSelectedShape, and a "GeoRef" string field must exist
    /// or be added with the user's consent. A reference shape must also be set or picked.
    /// </summary>
    private bool PrepareSlide()
    {
        string text = Localizer2.GetLocalizedString("2380");
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.mainForm.GetCurrentLayer();
        if (!this.mainForm.IsLayerTypeEnabled(this.mainForm.GetLayerNameIndex(layer.Name)))
        {
            FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        TatukGIS.NDK.TGIS_Shape selectedShape;
        if (!AppHelpers.TryGetSingleSelectedShape(layer, out selectedShape))
        {
            FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
            return false;
        }
        this.editState.TargetShape = selectedShape;
        ChartFieldWriter fieldWriter = new ChartFieldWriter(this.mainForm);
        if (!fieldWriter.HasField(layer, "GeoRef"))
        {
            text = string.Format(Localizer2.GetLocalizedString("2381"), "GeoRef".ToUpper());
            if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            {
                return false;
            }
            // The shape's Name is read before the field is added. After AddField the target shape
            // is looked up again by that name through the model, and its editable copy replaces it
            // when found.
            string name = AppHelpers.GetShapeFieldString(this.editState.TargetShape, "Name");
            layer.AddField("GeoRef", TatukGIS.NDK.TGIS_FieldType.String, 8, 0);
            TatukGIS.NDK.TGIS_Shape namedShape = this.mainForm.Model.FindShapeByName(name);
            if (namedShape != null)
            {
                this.editState.TargetShape = namedShape.MakeEditable();
            }
        }
        // A negative TargetUid means no reference shape has been chosen yet, so the user is asked
        // to pick one. Declining or failing to pick aborts the mode.
        if (this.editState.TargetUid < 0L && !this.PickReferenceShape())
        {
            return false;
        }
        // isInitialized is set only when every Slide precondition has passed. SetEditMode clears
        // it at the start of each mode change.
        this.isInitialized = true;
        return true;
    }
    /// <summary>
    /// Sets editMode and updates the edit UI. The mode label shows the Tag prefix plus the
    /// localized mode name, or the enum name when no entry exists in editModeNames.
    /// </summary>
    internal void ChangeEditMode(MapControl.EditModes mode)
    {
        this.editMode = mode;
        string value;
        if (this.editModeNames != null && this.editModeNames.ContainsKey(mode))
        {
            this.editModeNames.TryGetValue(mode, out value);
        }
        else
        {
            value = mode.ToString();
        }
        this.lblMode.Text = this.lblMode.Tag.ToString() + " " + value;
        this.CloseSplitPanel();
        this.gridCommand.Checked = false;
        this.drawCommand.Checked = false;
        this.horizontalPanelsCommand.Checked = false;
        this.defaultProfileCommand.Checked = false;
        this.ActivateVertexSnap();
        // Union and Split hide the move panel. Every other mode shows the edit panel.
        if (mode != MapControl.EditModes.Union && mode != MapControl.EditModes.Split)
        {
            this.ShowEditPanel();
        }
        else
        {
            this.HideMovePanel();
        }
        this.HideOutletPanel();
    }
    /// <summary>
    /// Clears the snap label, so SnapTolerance falls back to the default. In Edit mode it also
    /// makes the current vector layer the snap layer.
    /// </summary>
    private void ActivateVertexSnap()
    {
        this.timeLabel.Text = null;
        this.editCommand.Checked = true;
        if (this.editMode == MapControl.EditModes.Edit)
        {
            TatukGIS.NDK.TGIS_LayerVector layer;
            if ((layer = (this.mainForm.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector)) != null)
            {
                this.snapControl.SelectSnapLayer(layer);
            }
        }
    }
    /// <summary>
    /// Same as ActivateVertexSnap but for the draw command, and it always selects the current
    /// vector layer for snapping whatever the mode.
    /// </summary>
    private void ActivateLineSnap()
    {
        this.timeLabel.Text = null;
        this.drawCommand.Checked = true;
        TatukGIS.NDK.TGIS_LayerVector layer;
        if ((layer = (this.mainForm.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector)) != null)
        {
            this.snapControl.SelectSnapLayer(layer);
        }
    }
    /// <summary>
    /// Shows the snap distance with units next to the snap toolbar, vertically centered on it. A
    /// non-empty label is also the signal SnapTolerance uses to prefer the snap control's distance.
    /// </summary>
    internal void ShowSnapLabel()
    {
        this.timeLabel.Text = this.snapLabelPrefix + this.snapControl.GetSnapDistance().ToString() + AppConstants.WordSpacing() + this.mainForm.GetUnitsForCs(this.GisViewer.CS);
        this.timeLabel.Location = new System.Drawing.Point(this.snapToolbar.Bounds.Right + LayoutHelpers.FormMargin, this.snapToolbar.Location.Y + (this.snapToolbar.Height - this.timeLabel.Height) / 2);
    }
    internal void ClearSnapLabel()
    {
        this.timeLabel.Text = null;
    }
    /// <summary>
    /// Returns the snap control's distance while the snap label shows text, otherwise the
    /// viewer-derived default. Clearing the label through ClearSnapLabel or ActivateVertexSnap
    /// therefore switches the tolerance source.
    /// </summary>
    internal double SnapTolerance
    {
        get
        {
            double num;
            if (!string.IsNullOrEmpty(this.timeLabel.Text))
            {
                num = this.snapControl.GetSnapDistance();
            }
            else
            {
                num = this.GetDefaultSnapTolerance();
            }
            return num;
        }
    }
    private double GetDefaultSnapTolerance()
    {
        // Converts the editor's snap margin, in screen units, to map units by dividing by the
        // viewer zoom, and negates it.
        return -this.GisViewer.Editor.SnapMargin / this.GisViewer.Zoom;
    }
    /// <summary>
    /// Starts creating a shape at the point while the viewer is locked. The editor's snap layer and
    /// snap type are saved first and restored after CreateShape, and the lock is released in
    /// finally even if creation throws.
    /// </summary>
    internal void CreateShapeAtPoint(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Point mapPoint)
    {
        TatukGIS.NDK.TGIS_LayerAbstract snapLayer = this.GisViewer.Editor.SnapLayer;
        TatukGIS.NDK.TGIS_EditorSnapType snapType = this.GisViewer.Editor.SnapType;
        ViewerLock viewerLock = new ViewerLock(this.GisViewer);
        try
        {
            // Layers of kind four are drawn as polygons only when the SWMM version check passes
            // and the overlay checkbox is both visible and checked. Otherwise they are drawn as
            // points. All other layers use their default shape type.
            if (this.mainForm.IsKindFourLayer(layer.Name))
            {
                if (this.mainForm.IsSwmmVersionAtLeast() && this.overlayCheckBox.Visible && this.overlayCheckBox.Checked)
                {
                    this.GisViewer.Editor.CreateShape(layer, mapPoint, TatukGIS.NDK.TGIS_ShapeType.Polygon);
                }
                else
                {
                    this.GisViewer.Editor.CreateShape(layer, mapPoint, TatukGIS.NDK.TGIS_ShapeType.Point);
                }
            }
            else
            {
                this.GisViewer.Editor.CreateShape(layer, mapPoint, layer.DefaultShapeType);
            }
            this.GisViewer.Editor.SnapLayer = snapLayer;
            this.GisViewer.Editor.SnapType = snapType;
            this.GisViewer.InvalidateEditor(false);
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }
    /// <summary>
    /// Opens the given part of an existing shape in the editor with the same lock, snap-setting
    /// preservation and finally release as CreateShapeAtPoint.
    /// </summary>
    internal void EditExistingShape(TatukGIS.NDK.TGIS_Shape shape, int part)
    {
        TatukGIS.NDK.TGIS_LayerAbstract snapLayer = this.GisViewer.Editor.SnapLayer;
        TatukGIS.NDK.TGIS_EditorSnapType snapType = this.GisViewer.Editor.SnapType;
        ViewerLock viewerLock = new ViewerLock(this.GisViewer);
        try
        {
            this.GisViewer.Editor.EditShape(shape, part);
            this.GisViewer.Editor.SnapLayer = snapLayer;
            this.GisViewer.Editor.SnapType = snapType;
            this.GisViewer.InvalidateEditor(false);
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }
    internal void ShowEditBrowserPopup()
    {
        try
        {
            // Returns at once when MyPopup reports that it cannot activate.
            if (!MyPopup.CanActivate())
            {
                return;
            }
            this.mainForm.StopMapAndDhglTasks();
            int x = this.editCommand.VisualState.Bounds.X;
            int num = this.editCommand.Parent.PointToScreen(this.Commands.Location).Y + this.editCommand.Parent.Height;
            Nevron.UI.WinForm.Controls.NPopup popup = this.mainForm.CreatePopup(this);
            // The browser's height fills the primary screen's working area below the popup's top
            // edge, less 88 pixels. For example, a 1040-pixel area with the top at 200 gives 752.
            int targetHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - num - 88;
            EditBrowser editBrowser = new EditBrowser();
            editBrowser.FitToPopup(popup, targetHeight);
            popup.PlacementTarget = this.editCommand.Parent;
            popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(x, -2);
            popup.HostedControl = editBrowser;
            popup.Size = new Nevron.GraphicsCore.NSize(editBrowser.Size.Width, editBrowser.Size.Height);
            popup.Display();
            // The click time is recorded in MyPopup.lastClickTime after Display, and the browser
            // and popup are disposed right after.
            MyPopup.lastClickTime = System.DateTime.Now;
            editBrowser.Dispose();
            editBrowser = null;
            popup.Dispose();
            popup = null;
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    private void addPolygonLayerCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.mainForm.AddNewPolygonLayer("Layer");
    }
    private void addPointLayerCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.mainForm.AddNewPointLayer("Layer");
    }
    private void addPatchLayerCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.mainForm.AddNewPatchLayer("Layer");
    }
    private void createGridCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        FormCreateGrid formCreateGrid = new FormCreateGrid(this.mainForm);
        formCreateGrid.Show();
    }
    /// <summary>
    /// Paints each redo smoother's parts as red polylines over the map, but only while the viewer
    /// is unlocked and redo items exist.
    /// </summary>
    private void DrawPendingLines(System.Drawing.Graphics graphics)
    {
        if (this.GisViewer.IsLocked)
        {
            return;
        }
        if (this.editState.RedoItems == null || this.editState.RedoItems.Count == 0)
        {
            return;
        }
        System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Red, 1f);
        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
        if (graphics == null || this.mainForm.GetCurrentLayer() == null)
        {
            return;
        }
        TatukGIS.NDK.TGIS_Extent extent = this.GisViewer.VisibleExtent;
        TatukGIS.NDK.TGIS_CSCoordinateSystem viewerCs = this.GisViewer.CS;
        TatukGIS.NDK.TGIS_CSCoordinateSystem layerCs = this.editState.CoordinateSystem;
        bool flag = false;
        // When the layer and viewer coordinate systems differ, the visible extent is converted to
        // the layer system for the overlap test. Each point is then converted back to the viewer
        // system before mapping to the screen.
        if (layerCs != null && viewerCs != null && !viewerCs.Equals(layerCs))
        {
            extent = viewerCs.ExtentToCS(layerCs, extent);
            flag = true;
        }
        for (int i = 0; i < this.editState.RedoItems.Count; i++)
        {
            ShapeSmoother smoother = this.editState.RedoItems[i];
            if (TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(extent, smoother.Extent))
            {
                for (int partIndex = 0; partIndex < smoother.Parts.Length; partIndex++)
                {
                    // Parts with fewer than two points are skipped, because a polyline needs at
                    // least two.
                    if (smoother.Parts[partIndex].Count >= 2)
                    {
                        System.Drawing.Point[] array = new System.Drawing.Point[smoother.Parts[partIndex].Count];
                        for (int j = 0; j < smoother.Parts[partIndex].Count; j++)
                        {
                            TatukGIS.NDK.TGIS_Point point = smoother.Parts[partIndex][j];
                            if (flag)
                            {
                                point = layerCs.ToCS(viewerCs, point);
                            }
                            array[j] = this.GisViewer.MapToScreen(point);
                        }
                        graphics.DrawLines(pen, array);
                    }
                }
            }
        }
        pen.Dispose();
    }
    /// <summary>
    /// Marks every vertex of each selected target-layer shape that overlaps the visible extent with
    /// a filled circle. It uses the editor's active-point brush color, or dark green when no style
    /// is available.
    /// </summary>
    private void DrawEditingVertices(System.Drawing.Graphics graphics)
    {
        if (this.GisViewer.IsLocked)
        {
            return;
        }
        if (this.editState.SelectedUids == null || this.editState.SelectedUids.Count == 0)
        {
            return;
        }
        int num = 3;
        int num2 = 6;
        if (graphics == null || this.mainForm.GetCurrentLayer() == null)
        {
            return;
        }
        TatukGIS.NDK.TGIS_Extent visibleExtent = this.GisViewer.VisibleExtent;
        TatukGIS.NDK.TGIS_EditorStyle activePoints = this.GisViewer.Editor?.EditingPointsStyle?.ActivePoints;
        System.Drawing.SolidBrush brush;
        if (activePoints != null)
        {
            brush = new System.Drawing.SolidBrush(ConversionExtensions.ToDrawingColor(activePoints.BrushColor));
        }
        else
        {
            brush = new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);
        }
        for (int i = 0; i < this.editState.SelectedUids.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape shape = this.editState.TargetLayer.GetShape(this.editState.SelectedUids[i]);
            if (TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(visibleExtent, shape.Extent))
            {
                System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> list = AppHelpers.GetShapePointList(shape);
                for (int j = 0; j < list.Count; j++)
                {
                    System.Drawing.Point point = this.GisViewer.MapToScreen(list[j]);
                    // num is the half size and num2 the full size, so each marker is a 6-pixel
                    // circle centered on the vertex. For example, a vertex at (100,40) fills the
                    // rectangle (97,37,6,6).
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(point.X - num, point.Y - num, num2, num2);
                    graphics.FillEllipse(brush, rect);
                }
            }
        }
        brush.Dispose();
    }
    /// <summary>
    /// Creates the hidden outlet panel with its caption label and a right-docked toolbar holding
    /// the cancel command. The panel's minimum height is the toolbar height plus 2, and the label
    /// is centered vertically at x = 12.
    /// </summary>
    private void BuildOutletPanel()
    {
        this.outletPanel = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.outletPanel.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        this.outletPanel.Visible = false;
        this.Controls.Add(this.outletPanel);
        this.outletPanel.BringToFront();
        this.outletLabel = new System.Windows.Forms.Label();
        this.outletLabel.Text = "Set Outlet";
        this.outletLabel.BackColor = System.Drawing.Color.Transparent;
        this.outletLabel.AutoSize = true;
        this.outletPanel.Controls.Add(this.outletLabel);
        StyledToolbar toolbar = new StyledToolbar();
        ControlExtensions.ApplyLargeImageSize(toolbar);
        toolbar.Dock = System.Windows.Forms.DockStyle.Right;
        this.cancelOutletCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cancelOutletCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
        this.cancelOutletCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_cancel;
        this.cancelOutletCommand.Click += this.cancelOutletCommand_Click;
        toolbar.Commands.Add(this.cancelOutletCommand);
        this.outletPanel.Controls.Add(toolbar);
        this.outletPanel.MinimumSize = new System.Drawing.Size(0, toolbar.Height + 2);
        this.outletLabel.Location = new System.Drawing.Point(12, (this.outletPanel.Height - this.outletLabel.Height) / 2);
    }
    private void cancelOutletCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.HideOutletPanel();
    }
    /// <summary>
    /// Shows the outlet panel and keeps the pick tool in its Tag for HideOutletPanel and the
    /// pointer-forwarding methods. A ShapeLookupProvider tool gets the status message as caption;
    /// any other tool gets the pick caption.
    /// </summary>
    internal void ShowOutletPanel(ShapePickTool pickTool)
    {
        this.PositionPanel(this.outletPanel);
        this.outletPanel.BringToFront();
        this.outletPanel.Visible = true;
        this.outletPanel.Tag = pickTool;
        if (pickTool is ShapeLookupProvider)
        {
            this.outletLabel.Text = this.statusMessage;
            return;
        }
        this.outletLabel.Text = this.pickCaption;
    }
    internal void HideOutletPanel()
    {
        // The cursor is restored through the tool stored in Tag before the panel is hidden.
        ShapePickTool pickTool = this.outletPanel.Tag as ShapePickTool;
        if (pickTool != null)
        {
            pickTool.RestoreCursor();
        }
        this.outletPanel.Visible = false;
    }
    /// <summary>
    /// Passes pointer-down to the tool in the outlet panel's Tag as its anchor point. Nothing
    /// happens when Tag holds no ShapePickTool.
    /// </summary>
    internal void ForwardPointerDown(System.Drawing.Point screenPoint)
    {
        ShapePickTool pickTool = this.outletPanel.Tag as ShapePickTool;
        if (pickTool != null)
        {
            pickTool.SetAnchorPoint(screenPoint);
        }
    }
    /// <summary>
    /// Passes pointer-up to the stored pick tool as a click.
    /// </summary>
    internal void ForwardPointerUp(System.Drawing.Point screenPoint)
    {
        ShapePickTool pickTool = this.outletPanel.Tag as ShapePickTool;
        if (pickTool != null)
        {
            pickTool.HandleClick(screenPoint);
        }
    }
    /// <summary>
    /// Disposes the designer components container when disposing is true, then lets the base
    /// control release the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
}
