/*
 * Backs the map control's editing strip with event handlers and layout code. Text boxes and toggle
 * commands feed the base point, the shared editState and the viewer's marker painter, and each
 * change ends with a viewer repaint so the overlay reflects it. UpdateCommandStates2 re-derives
 * button states from the current layer and the editor after each editing action. The split panel
 * is filled by ShowSplitPanel, laid out by LayoutSplitPanel, drawn by DrawSplitPoints and closed
 * through mainForm.EndEditing. Resizes and toolbar size changes go through LayoutMainPanels, which
 * positions the left, main, edit, split and move panels below the Commands toolbar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    /// <summary>
    /// Stores the typed base Y in firstPoint.Y and shows tgis_Point_1.Y minus it in txtDifferenceY.
    /// For example, a point Y of 130 and a base of 100 gives 30. isProcessingMouse is raised around
    /// that write so that any handler checking the same flag ignores the programmatic change, and
    /// while the flag is already set this handler does nothing. Empty or non-numeric text makes
    /// Convert.ToDecimal throw; the exception is only written to the console, and firstPoint keeps
    /// its old value.
    /// </summary>
    private void txtBaseY_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (isProcessingMouse) { return; }
            decimal y = Convert.ToDecimal(this.txtBaseY.Text);
            this.firstPoint.Y = (double)y;
            y = (decimal)this.tgis_Point_1.Y - y;
            this.isProcessingMouse = true;
            this.txtDifferenceY.Text = y.ToString();
            this.isProcessingMouse = false;
            this.GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Mirrors txtBaseY_TextChanged for X: it stores the base X and writes tgis_Point_1.X minus
    /// base into txtDifferenceX under the same re-entry flag.
    /// </summary>
    private void txtBaseX_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (isProcessingMouse) { return; }
            decimal x = Convert.ToDecimal(this.txtBaseX.Text);
            this.firstPoint.X = (double)x;
            x = (decimal)this.tgis_Point_1.X - x;
            this.isProcessingMouse = true;
            this.txtDifferenceX.Text = x.ToString();
            this.isProcessingMouse = false;
            this.GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    private void btnTranslate_Click(object sender, EventArgs e)
    {
        this.CommitTranslation();
    }

    /// <summary>
    /// Only toggles this command. Unlike the snap and origin picks it leaves the other toggles as
    /// they are, and it starts a split-edit session on mainForm if none is active.
    /// </summary>
    private void pickRotateCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.pickRotateCommand.Checked = !this.pickRotateCommand.Checked;
        if (!this.mainForm.IsSplitEditActive)
            this.mainForm.StartSplitEdit();
    }

    /// <summary>
    /// Line snap and origin pick are mutually exclusive: each one clears the other's check. Either
    /// one being checked installs SelectionMarkerPainter as the viewer tag, and unchecking removes
    /// the tag even though the other pick may have set it.
    /// </summary>
    private void lineSnapCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.lineSnapCommand.Checked = !this.lineSnapCommand.Checked;
        this.pickOriginCommand.Checked = false;
        if (!this.mainForm.IsSplitEditActive)
            this.mainForm.StartSplitEdit();
        if (this.lineSnapCommand.Checked)
        {
            ViewerExtensions.SetViewerTag(this.GisViewer, SelectionMarkerPainter.Instance);
        }
        else
            ViewerExtensions.ClearViewerTag(this.GisViewer);
        this.GisViewer.Refresh();
    }

    private void pickOriginCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.pickOriginCommand.Checked = !this.pickOriginCommand.Checked;
        this.lineSnapCommand.Checked = false;
        if (!this.mainForm.IsSplitEditActive)
            this.mainForm.StartSplitEdit();
        if (this.pickOriginCommand.Checked)
        {
            ViewerExtensions.SetViewerTag(this.GisViewer, SelectionMarkerPainter.Instance);
        }
        else
            ViewerExtensions.ClearViewerTag(this.GisViewer);
        this.GisViewer.Refresh();
    }

    private void btnRotate_Click(object sender, EventArgs e)
    {
        this.ApplyPendingRotation();
    }

    /// <summary>
    /// One handler is shared by txtX, txtY and txtDeg, and it dispatches on sender. Text is read
    /// through AppHelpers.ParseDoubleOrZero. txtDeg feeds editState.Distance, not an angle field.
    /// Any other sender returns without a repaint, and nothing runs while isProcessingMouse is set.
    /// </summary>
    private void txtDeg_TextChanged(object sender, EventArgs e)
    {
        if (this.isProcessingMouse) { return; }
        if (sender == txtX)
        {
            this.editState.ReferencePoint.X = AppHelpers.ParseDoubleOrZero(this.txtX.Text);
        }
        else if (sender == txtY)
        {
            this.editState.ReferencePoint.Y = AppHelpers.ParseDoubleOrZero(this.txtY.Text);
        }
        else if (sender == txtDeg)
        {
            this.editState.Distance = AppHelpers.ParseDoubleOrZero(this.txtDeg.Text);
        }
        else
            return;
        this.GisViewer.Refresh();
    }

    /// <summary>
    /// Resets TargetUid to -1, the same reset that a snap-layer change does, so no previously
    /// chosen target shape stays in use.
    /// </summary>
    private void chkReverse_CheckedChanged(object sender, EventArgs e)
    {
        this.editState.TargetUid = -1;
    }

    /// <summary>
    /// Uses the single selected shape from TryGetLayerCentroid when there is one. Otherwise it
    /// takes the midpoint of the extent of all layers, or of the visible extent if mainForm reports
    /// none. For example, X 10..30 and Y 0..20 gives (20, 10).
    /// </summary>
    private TGIS_Point GetCenterPoint()
    {
        TGIS_Point result;
        if (this.TryGetLayerCentroid(out result))
        {
            return result;
        }
        TGIS_Extent visibleExtent;
        if (!this.mainForm.GetLayersExtent(out visibleExtent))
        {
            visibleExtent = this.GisViewer.VisibleExtent;
        }
        return new TGIS_Point((visibleExtent.XMax + visibleExtent.XMin) / 2.0, (visibleExtent.YMax + visibleExtent.YMin) / 2.0);
    }

    /// <summary>
    /// Succeeds only for a vector current layer whose default type is MultiPoint or carries the
    /// Point flag, and only when AppHelpers finds a single selected shape. A polygon yields its
    /// centroid; any other shape yields point 0 of part 0. On failure the out value is (0, 0).
    /// </summary>
    private bool TryGetLayerCentroid(out TGIS_Point point)
    {
        point = new TGIS_Point(0, 0);
        TGIS_LayerVector layer = this.mainForm.GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null && (layer.DefaultShapeType == TGIS_ShapeType.MultiPoint || VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point)))
        {
            TGIS_Shape shape;
            if (AppHelpers.TryGetSingleSelectedShape(layer, out shape))
            {
                if (shape.ShapeType == TGIS_ShapeType.Polygon)
                {
                    point = shape.Centroid();
                }
                else
                {
                    point = shape.GetPoint(0, 0);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Any edit of the snap distance text clears the edit shape selection by passing null.
    /// </summary>
    private void txtSnapDist_TextChanged(object sender, EventArgs e)
    {
        SelectEditShape(null);
    }

    /// <summary>
    /// Does nothing while the combo is hidden. Otherwise it drops the current target, repaints, and
    /// moves focus back to the viewer so keyboard input goes to the map.
    /// </summary>
    private void cmbSnapLayers_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!cmbSnapLayers.Visible)
        { return; }
        editState.TargetUid = -1;
        GisViewer.Refresh();
        ActiveControl = GisViewer;
    }

    /// <summary>
    /// Returns null for a null layer, an inactive layer, or one whose name
    /// mainForm.ContainsLayerName reports. Otherwise it searches near the point, using the snap
    /// slider's current value as the tolerance.
    /// </summary>
    internal TGIS_Shape FindSnapShape(TGIS_LayerVector layer, TGIS_Point point)
    {
        if (layer == null || mainForm.ContainsLayerName(layer.Name) || !layer.Active)
        {
            return null;
        }
        return VectorLayerExtensions.LocateShapeNearPoint(layer, point, snapControl.GetSliderValue(), false);
    }

    /// <summary>
    /// Reads the same slider value that FindSnapShape uses as its tolerance.
    /// </summary>
    internal int SnapDistance()
    {
        return this.snapControl.GetSliderValue();
    }

    internal void SetSnapDistance(int distance)
    {
        this.snapControl.SetSliderValue(distance);
    }

    /// <summary>
    /// Routes any failure from ShowSnapPopup to an error dialog.
    /// </summary>
    private void OnPopupCommandClick(object sender, CommandEventArgs e)
    {
        try
        {
            this.ShowSnapPopup();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The popup is created by mainForm, anchored to the gclass113_8 toolbar, shifted right by the
    /// popup button's left edge and up by 2 px, and sized to snapControl after ReloadLayers so the
    /// size matches the refreshed list. lastClickTime is stamped after Display. The popup is then
    /// disposed, and the snap tolerance is saved once Display returns.
    /// </summary>
    private void ShowSnapPopup()
    {
        try
        {
            if (!MyPopup.CanActivate()) return;

            NPopup popup = mainForm.CreatePopup(this);
            snapControl.Tag = popup;
            popup.PlacementTarget = gclass113_8;
            popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(popupButtonCommand.VisualState.Bounds.Left, -2);
            popup.HostedControl = snapControl;
            snapControl.ReloadLayers();
            popup.Size = new Nevron.GraphicsCore.NSize(snapControl.Size.Width, snapControl.Size.Height);
            popup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            popup.Dispose();
            popup = null;
            snapControl.SaveSnapTolerance();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Switches the editor to Grab and keeps the two command pairs checked in step: navigate on,
    /// digitize off.
    /// </summary>
    private void navigateToolCommand_Click(object sender, CommandEventArgs e)
    {
        this.navigateCommand.Checked = true;
        this.digitizeCommand.Checked = false;
        this.navigateToolCommand.Checked = true;
        this.digitizeToolCommand.Checked = false;
        this.GisViewer.Editor.Mode = TGIS_EditorMode.Grab;
    }

    /// <summary>
    /// Switches the editor to Edit and checks the digitize pair while unchecking the navigate pair.
    /// </summary>
    private void digitizeToolCommand_Click(object sender, CommandEventArgs e)
    {
        this.digitizeCommand.Checked = true;
        this.navigateCommand.Checked = false;
        this.digitizeToolCommand.Checked = true;
        this.navigateToolCommand.Checked = false;
        this.GisViewer.Editor.Mode = TGIS_EditorMode.Edit;
    }

    /// <summary>
    /// Hands completion to mainForm.OnMapIdle, then refreshes the buttons, since the finish and
    /// cancel states depend on whether a shape is still in progress.
    /// </summary>
    private void finishShapeCommand_Click(object sender, CommandEventArgs e)
    {
        this.mainForm.OnMapIdle();
        this.UpdateCommandStates2();
    }

    private void cancelShapeCommand_Click(object sender, CommandEventArgs e)
    {
        this.mainForm.UndoEditStep();
        this.UpdateCommandStates2();
    }

    /// <summary>
    /// Acts only while the edit or draw command is checked. The viewer editor's own undo comes
    /// first, and Zoom is reassigned to itself when AutoCenter is on. Only when the editor cannot
    /// undo and the edit command is checked does it fall back to mainForm's edit undo. Button
    /// states are refreshed in every case.
    /// </summary>
    private void undoCommand_Click(object sender, CommandEventArgs e)
    {
        if (this.editCommand.Checked || this.drawCommand.Checked)
        {
            if (this.GisViewer.Editor != null && this.GisViewer.Editor.CanUndo)
            {
                this.GisViewer.Editor.Undo();
                if (this.GisViewer.AutoCenter)
                {
                    this.GisViewer.Zoom = this.GisViewer.Zoom;
                }
            }
            else if (this.editCommand.Checked && this.mainForm.CanUndoEdit())
            {
                this.mainForm.UndoLastEdit();
            }
        }
        this.UpdateCommandStates2();
    }

    /// <summary>
    /// The panel is shown only for a current layer that is not a pixel layer. Editing forces
    /// digitize mode, and not editing forces navigate mode; both handlers are called with null
    /// arguments, which they ignore. The overlay checkbox appears only under the SWMM engine, for
    /// the layer at name index 4, and when the version check passes.
    /// </summary>
    private void UpdateEditPanel(bool editing)
    {
        try
        {
            LayoutEditPanel();
            if (mainForm.GetCurrentLayer() != null && !(mainForm.GetCurrentLayer() is TGIS_LayerPixel))
            {
                commandPanel.Visible = true;
                if (editing)
                {
                    this.digitizeToolCommand_Click(null, null);
                    bool showOverlay = false;
                    if (this.mainForm.IsSwmmEngine())
                    {
                        TGIS_LayerVector layer = this.mainForm.GetCurrentLayer() as TGIS_LayerVector;
                        if (layer != null && this.mainForm.GetLayerNameIndex(layer.Name) == 4)
                        {
                            showOverlay = this.mainForm.IsSwmmVersionAtLeast();
                        }
                    }
                    this.overlayCheckBox.Visible = showOverlay;
                }
                else
                {
                    this.navigateToolCommand_Click(null, null);
                    this.overlayCheckBox.Visible = false;
                }
                this.UpdateCommandStates2();
                return;
            }
            commandPanel.Visible = false;
        }
        catch (Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Places commandPanel directly under the Commands toolbar at pnlMain's X, as tall as its
    /// toolbar and 2 px wider than pnlMain.
    /// </summary>
    private void LayoutEditPanel()
    {
        this.gclass113_8.ImageSize = this.Commands.ImageSize;
        this.commandPanel.Location = new System.Drawing.Point(this.pnlMain.Location.X, this.Commands.Height);
        this.commandPanel.Height = this.gclass113_8.Height;
        this.commandPanel.Width = this.pnlMain.Width + 2;
    }

    /// <summary>
    /// Clears mainForm's undo stack, hides the command panel and resets snapControl's snap
    /// settings.
    /// </summary>
    internal void CloseSplitPanel()
    {
        mainForm.ClearUndoStack();
        if (commandPanel.Visible)
            commandPanel.Visible = false;
        snapControl.ClearSnapSettings();
    }

    /// <summary>
    /// A missing or non-vector current layer leaves all four flags false. Node undo requires a
    /// point layer under SWMM with that layer type enabled, and it then also counts mainForm's edit
    /// undo.
    /// </summary>
    internal void UpdateCommandStates2()
    {
        bool isPointLayer = false;
        bool canUndoNodes = false;
        bool isArcLayer = false;
        bool isExtended = false;
        TGIS_LayerVector layer = this.mainForm.GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null)
        {
            isArcLayer = (layer.DefaultShapeType == TGIS_ShapeType.Arc);
            isPointLayer = (layer.DefaultShapeType == TGIS_ShapeType.Point);
            int index = this.mainForm.GetLayerNameIndex(layer.Name);
            canUndoNodes = (isPointLayer && this.mainForm.IsSwmmEngine() && this.mainForm.IsLayerTypeEnabled(index));
            isExtended = (this.mainForm.IsSwmmEngine() && this.mainForm.IsLayerTypeExtended(index));
        }
        // Finish and cancel are both enabled only while the editor holds a shape in progress.
        this.finishShapeCommand.Enabled = (this.GisViewer.Editor != null && this.GisViewer.Editor.CurrentShape != null);
        this.cancelShapeCommand.Enabled = this.finishShapeCommand.Enabled;
        this.undoCommand.Enabled = ((this.GisViewer.Editor != null && this.GisViewer.Editor.CanUndo) || (canUndoNodes && this.mainForm.CanUndoEdit()));
        // On point layers the navigate and digitize commands are unchecked and disabled. Otherwise
        // their checks follow Editor.Mode, with Edit mapping to digitize.
        if (isPointLayer)
        {
            this.digitizeCommand.Checked = false;
            this.navigateCommand.Checked = false;
            this.navigateCommand.Enabled = false;
            this.digitizeCommand.Enabled = false;
        }
        else
        {
            if (this.GisViewer.Editor.Mode == TGIS_EditorMode.Edit)
            {
                this.digitizeCommand.Checked = true;
                this.navigateCommand.Checked = false;
            }
            else
            {
                this.digitizeCommand.Checked = false;
                this.navigateCommand.Checked = true;
            }
            this.navigateCommand.Enabled = true;
            this.digitizeCommand.Enabled = true;
        }
        this.GisViewer.Editor.ShowPointsNumbers = this.showPointNumbersCommand.Checked;
        // Dissolve needs a shape in progress on an arc layer that is not an extended SWMM type.
        this.dissolveCommand.Enabled = (this.GisViewer.Editor.CurrentShape != null && isArcLayer && !isExtended);
        // Vertically centers the checkbox beside the toolbar; a 40 px toolbar and a 20 px box give
        // y = 10.
        this.overlayCheckBox.Location = new System.Drawing.Point(this.gclass113_8.Right + LayoutHelpers.ControlGap, (this.gclass113_8.Height - this.overlayCheckBox.Height) / 2);
    }

    /// <summary>
    /// Runs only while the split panel is visible. If shapeSplitForm.ArrangeControls returns false
    /// for the panel height and the width left after the toolbar, editing is ended. The panel grows
    /// to fit a taller form. Arc layers put the toolbar to the right of the form; others put the
    /// form to the right of the toolbar, matching ShowSplitPanel.
    /// </summary>
    private void LayoutSplitPanel()
    {
        if (!splitPanel.Visible)
            return;
        gclass113_9.ImageSize = this.Commands.ImageSize;
        PositionPanel(splitPanel);
        if (!shapeSplitForm.ArrangeControls(splitPanel.Height, this.Width - gclass113_9.Width))
        {
            mainForm.EndEditing();
        }
        if (shapeSplitForm.Height > splitPanel.Height)
        {
            splitPanel.Height = shapeSplitForm.Height;
        }
        if (shapeSplitForm.GetIsArcLayer())
        {
            gclass113_9.Location = new System.Drawing.Point(shapeSplitForm.Width, -1);
        }
        else
            shapeSplitForm.Location = new System.Drawing.Point(gclass113_9.Width, 0);
    }

    /// <summary>
    /// Uses the same geometry as LayoutEditPanel, but takes its height from the split toolbar
    /// gclass113_9.
    /// </summary>
    private void PositionPanel(NUIPanel panel)
    {
        panel.Location = new System.Drawing.Point(this.pnlMain.Location.X, this.Commands.Height);
        panel.Height = this.gclass113_9.Height;
        panel.Width = this.pnlMain.Width + 2;
    }

    internal bool IsSplitPanelVisible()
    {
        return splitPanel.Visible && shapeSplitForm.GetIsArcLayer();
    }

    internal bool IsSplitPanelFloating()
    {
        return splitPanel.Visible && shapeSplitForm.IsSingleMode();
    }

    /// <summary>
    /// Split points are drawn independently of the edit command. Otherwise only the first active
    /// mode draws, in this order: translate, straighten, rotate, adjust. That order gives earlier
    /// modes precedence if several report active. Simplify and densify draw vertices only when none
    /// of those is active.
    /// </summary>
    internal void DrawEditOverlay(Graphics graphics)
    {
        if (IsSplitModeActive() && IsSplitPanelVisible() && !IsSplitPanelFloating())
        {
            DrawSplitPoints(graphics);
        }
        if (!editCommand.Checked)
            return;
        if (IsTranslateModeActive())
        {
            DrawTranslateVector(graphics);
            return;
        }
        if (IsStraightenModeActive())
        {
            DrawPendingLines(graphics);
            return;
        }
        if (IsRotateModeActive())
        {
            DrawRotateHandle(graphics);
            return;
        }
        if (IsAdjustModeActive())
        {
            DrawAdjustHandle(graphics);
            return;
        }
        if (this.editMode == EditModes.Simplify || this.editMode == EditModes.Densify)
        {
            DrawEditingVertices(graphics);
        }
    }

    /// <summary>
    /// Draws each split point inside the visible extent as an 8×8 white circle with a black
    /// outline, centered on its screen position. A point whose X and Y both differ by less than 2
    /// px from the last drawn one is skipped. For example, after (100,100) the point (101,103) is
    /// drawn but (101,101) is not. lastPoint carries across splitters and starts at (0,0).
    /// </summary>
    private void DrawSplitPoints(Graphics graphics)
    {
        ShapeSplitter2 splitter;
        Point point;
        Point lastPoint;
        SolidBrush brush = new SolidBrush(Color.White);
        Pen pen = new Pen(Color.Black, 1f);
        Rectangle rect = new Rectangle(0, 0, 8, 8);
        lastPoint = new Point(0, 0);
        for (int i = 0; i < shapeSplitForm.splitItems.Count; i++)
        {
            splitter = shapeSplitForm.splitItems[i];
            if (splitter != null && splitter.SplitPoints != null)
            {
                for (int j = 0; j < splitter.SplitPoints.Count; j++)
                {
                    if (TGIS_Utils.GisIsPointInsideExtent(splitter.SplitPoints[j], GisViewer.VisibleExtent))
                    {
                        point = GisViewer.MapToScreen(splitter.SplitPoints[j]);
                        if (Math.Abs(lastPoint.X - point.X) >= 2 || Math.Abs(lastPoint.Y - point.Y) >= 2)
                        {
                            lastPoint.X = point.X;
                            lastPoint.Y = point.Y;
                            rect.X = point.X - 4;
                            rect.Y = point.Y - 4;
                            graphics.FillEllipse(brush, rect);
                            graphics.DrawEllipse(pen, rect);
                        }
                    }
                }
            }
        }
        brush.Dispose();
        pen.Dispose();
    }

    /// <summary>
    /// A null layer leaves the panel untouched. The toolbar's command list is cleared first, so
    /// repeated calls don't duplicate buttons.
    /// </summary>
    internal void ShowSplitPanel(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        splitPanel.Visible = true;
        shapeSplitForm.Layer = layer;
        bool isPolygonLayer = layer.DefaultShapeType == TGIS_ShapeType.Polygon;
        gclass113_9.Commands.Clear();
        // Polygon layers keep an existing Grab mode and otherwise force Edit. They get digitize,
        // navigate, confirm and cancel, with the toolbar at the left. Confirm starts disabled
        // until SetConfirmSplitEnabled turns it on.
        if (isPolygonLayer)
        {
            if (GisViewer.Editor.Mode == TGIS_EditorMode.Grab)
            {
                this.digitizeToolCommand.Checked = false;
                this.navigateToolCommand.Checked = true;
            }
            else
            {
                GisViewer.Editor.Mode = TGIS_EditorMode.Edit;
                this.digitizeToolCommand.Checked = true;
                this.navigateToolCommand.Checked = false;
            }
            this.gclass113_9.Location = new Point(0, -1);
            ListBoxExtensions.AddCommands(gclass113_9.Commands, new Nevron.UI.WinForm.Controls.NCommand[]
            {
                this.digitizeToolCommand,
                this.navigateToolCommand,
                this.confirmSplitCommand,
                this.cancelSplitCommand
            });
            this.shapeSplitForm.Location = new Point(this.gclass113_9.Width, 0);
            this.confirmSplitCommand.Enabled = false;
            this.LayoutSplitPanel();
        }
        else
        {
            // Other layer types get only confirm and cancel. The toolbar is positioned after
            // LayoutSplitPanel, because it sits at the form's final width.
            this.shapeSplitForm.Location = new Point(0, 0);
            this.gclass113_9.Commands.Add(this.confirmSplitCommand);
            this.gclass113_9.Commands.Add(this.cancelSplitCommand);
            this.LayoutSplitPanel();
            this.gclass113_9.Location = new Point(shapeSplitForm.Width, -1);
        }
        // The checkbox is shown for kind-zero layers or layers whose name the model uses as an
        // inlet name. Kind-zero layers place it after the toolbar; all others place it after the
        // form's text attribute.
        bool isKindZero = mainForm.IsKindZeroLayer(layer.Name);
        splitLayerCheckBox.Visible = (isKindZero || mainForm.GetModel().IsInletNameUsed(layer.Name));
        if (isKindZero)
        {
            splitLayerCheckBox.Location = new System.Drawing.Point(gclass113_9.Bounds.Right + LayoutHelpers.FormMargin, (splitPanel.Height - splitLayerCheckBox.Height) / 2);
            return;
        }
        splitLayerCheckBox.Location = new System.Drawing.Point(this.shapeSplitForm.Location.X + this.shapeSplitForm.GetTextAttrRight() + LayoutHelpers.FormMargin, (splitPanel.Height - splitLayerCheckBox.Height) / 2);
    }

    internal void SetSplitTooltip(string tooltip)
    {
        this.confirmSplitCommand.Properties.TooltipText = tooltip;
    }

    /// <summary>
    /// While the split panel is open, a change to any layer that AppHelpers.EqualsIgnoreCaseTrimmed
    /// does not match to the split layer's name ends editing, as does a split layer of null.
    /// </summary>
    internal void CheckSplitLayer(string layerName)
    {
        if (splitPanel.Visible)
        {
            if (shapeSplitForm.Layer == null || !AppHelpers.EqualsIgnoreCaseTrimmed(shapeSplitForm.Layer.Name, layerName))
            {
                mainForm.EndEditing();
            }
        }
    }

    /// <summary>
    /// All four conditions must hold; the null check lets this be called before splitPanel exists.
    /// </summary>
    internal bool IsSplitModeActive()
    {
        return splitPanel != null
               && splitPanel.Visible
               && this.editCommand.Checked 
               && editMode == EditModes.Split;
    }

    internal void HideSplitPanel()
    {
        this.closeSplitCommand.Checked = false;
        this.splitPanel.Visible = false;
    }

    internal void SetConfirmSplitEnabled(bool enabled)
    {
        if (this.confirmSplitCommand != null)
        {
            this.confirmSplitCommand.Enabled = enabled;
        }
    }

    private void confirmSplitCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        ConfirmSplit();
    }

    /// <summary>
    /// A pending or waiting split tool is completed instead of starting a new split. Otherwise the
    /// selected shape ids of a vector current layer are passed to RunSplit; a non-vector layer
    /// passes null for both the layer and the list. Any exception is swallowed, and the finally
    /// block always ends editing, so the panel closes on success or failure.
    /// </summary>
    internal void ConfirmSplit()
    {
        List<long> list = null;
        TGIS_LayerVector layer = null;
        try
        {
            if (this.mainForm.GetSplitTool().IsPending() || this.mainForm.GetSplitTool().IsWaiting())
            {
                this.mainForm.GetSplitTool().Complete();
            }
            else
            {
                TGIS_LayerVector currentLayer = this.mainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null)
                {
                    layer = currentLayer;
                    list = AppHelpers.GetSelectedShapeIds(layer);
                }
                this.shapeSplitForm.RunSplit(layer, list);
            }
        }
        catch
        {
        }
        finally
        {
           this.mainForm.EndEditing();
        }
        return;
    }

    /// <summary>
    /// Applies only when exactly one split item exists. It replaces that item's points with the
    /// single given point; any other count leaves everything unchanged.
    /// </summary>
    internal void SetSplitPoint(TGIS_Point point)
    {
        if (this.shapeSplitForm.splitItems.Count != 1)
        {
            return;
        }
        this.shapeSplitForm.splitItems[0].SplitPoints.Clear();
        this.shapeSplitForm.splitItems[0].SplitPoints.Add(point);
    }

    private void cancelSplitCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.mainForm.EndEditing();
    }

    /// <summary>
    /// Skips layout until mainForm and Tab are set and the control is at least 200 px wide.
    /// </summary>
    private void MapControl_Resize(object sender, EventArgs e)
    {
        try
        {
            if (this.mainForm != null && this.Width >= 200 && this.Tab != null)
            {
                Tab.RefreshHomeStrip();
                LayoutMainPanels();
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Returns 32 unless there is a parent of nonzero width, the control is visible and the parent
    /// is narrower than 836 px, which gives 16. For example, a width of 800 gives 16 and a width of
    /// 900 gives 32.
    /// </summary>
    internal int GetToolbarImageSize()
    {
        if (this.Parent == null)
        {
            return 32;
        }
        if (this.Parent.Width == 0)
        {
            return 32;
        }
        int width = this.Parent.Width;
        int minWidth = 836;
        if (!this.Visible)
        {
            return 32;
        }
        if (width >= minWidth)
        {
            return 32;
        }
        return 16;
    }

    /// <summary>
    /// Returns early when the size is unchanged and the tab strip reports the toolbar already sized
    /// for the mode. The new size is recorded before switching. Alternate mode wants 32 px icons
    /// and the other modes want 16 px; an empty command list always forces a rebuild. Layout
    /// follows in every non-early case.
    /// </summary>
    internal void ApplyToolbarSize(FormMain.ExportMode mode)
    {
        if (this.Width == lastWidth
            && this.Height == lastHeight
            && gclass280_0.TabStrip.IsToolbarIconSize(Commands, mode))
        {
            return;
        }

        lastHeight = Height;
        lastWidth = Width;

        if (mode == FormMain.ExportMode.Alternate)
        {
            if (Commands.ImageSize.Width != 32 || Commands.Commands.Count == 0)
            {
                ApplyLargeToolbar();
            }
        }
        else if (Commands.ImageSize.Width != 16 || Commands.Commands.Count == 0)
        {
            ApplySmallToolbar();
        }
        LayoutMainPanels();
    }

    /// <summary>
    /// top sits under the Commands toolbar, or at -1 when the decorator is hidden so the panels
    /// overlap the edge by 1 px. The toolbars are re-laid out when the decorator height differs
    /// from the Commands height.
    /// </summary>
    private void LayoutMainPanels()
    {
        int left;
        int top = Commands.Height;
        if (!toolbarDecorator.Visible)
        {
            top = -1;
        }
        else if (toolbarDecorator.Height != top)
        {
            toolbarDecorator.LayoutToolbars();
        }

        pnlLeft.Location = new Point(-1, top);
        pnlLeft.Height = ClientSize.Height - top + 1; 
        // When hasPendingChange is set, pnlLeft is widened to at least 158 px, pnlMain starts
        // after it plus the outer splitter width, and sideControl fills the left panel. Otherwise
        // pnlMain starts at -1.
        if (this.hasPendingChange)
        {
            if (this.pnlLeft.Width < 158)
            {
                this.pnlLeft.Width = 158;
            }
            left = this.pnlLeft.Bounds.Right + this.mainForm.OuterSplitterWidth();
            if (this.sideControl != null)
            {
                this.sideControl.Size = new System.Drawing.Size(this.pnlLeft.Width + 1, this.pnlLeft.ClientSize.Height + 1 - this.sideControl.Location.Y);
            }
        }
        else
        {
            left = -1;
        }
        pnlMain.Location = new Point(left, top);

        // For example, a 1000×700 client area with left 200 and top 60 gives 801×641. The overview
        // and animation are refreshed only when this size actually changes, and the overview only
        // when the mini viewer has content or its panel is visible.
        int cw = ClientSize.Width + 1 - left;
        int ch = ClientSize.Height - top + 1;
        if (pnlMain.Width != cw || pnlMain.Height != ch)
        {
            pnlMain.Size = new System.Drawing.Size(cw, ch);
            if (!GisMiniViewer.IsEmpty && !pnlOverview.Visible)
            {
                UpdateOverviewLayout(this.tgis_Extent_0);
            }
            if (pnlOverview.Visible)
            {
                UpdateOverviewLayout(this.tgis_Extent_0);
            }
            if (this.mainForm.AnimationTab != null && this.mainForm.AnimationTab.Visible)
            {
                this.UpdateAnimationState();
            }
        }

        // The edit and split panels are laid out after pnlMain because they read its location and
        // width.
        this.LayoutEditPanel();
        this.LayoutSplitPanel();
        this.pnlMove.Location = new System.Drawing.Point(-1, this.Commands.Height);
        this.pnlMove.Width = this.pnlMain.Width+2;

        this.toolbarDecorator.Invalidate();
        this.PositionSearchBox();
    }
    /// <summary>
    /// Converts a control-relative point by subtracting pnlMain's location; with pnlMain at
    /// (200,60), the point (250,100) becomes (50,40). It returns true when the result is within the
    /// viewer's size, edges included. gisPoint is set even when false is returned.
    /// </summary>
    public bool TryGetPointInGis(Point point, out Point gisPoint)
    {
        int x = point.X - this.pnlMain.Location.X;
        int y = point.Y - this.pnlMain.Location.Y;
        gisPoint = new Point(x, y);
        return x >= 0 && x <= this.GisViewer.Width && y >= 0 && y <= this.GisViewer.Height;
    }

    /// <summary>
    /// Creates the toolbar hidden, docked left and already added to parent. A 16 px size switches
    /// to multi-row layout with text beside the image; any other size keeps the image above the
    /// text.
    /// </summary>
    internal static StyledToolbar CreateCommandToolbar(int imageSize, Control parent)
    {
        StyledToolbar toolbar = new StyledToolbar();
        toolbar.ImageSize = new System.Drawing.Size(imageSize, imageSize);
        toolbar.ImageTextRelation = ImageTextRelation.ImageAboveText;
        toolbar.Dock = DockStyle.Left;
        toolbar.Visible = false;
        parent.Controls.Add(toolbar);
        if (imageSize == 16)
        {
            toolbar.CommandLayout = CommandLayout.PreferMultiRows;
            toolbar.ImageTextRelation = ImageTextRelation.ImageBeforeText;
        }

        toolbar.DefaultCommandStyle = CommandStyle.MainMenu;
        return toolbar;
    }

    internal static Panel CreatePanel(Control parent)
    {
        Panel panel = new Panel();
        panel.BackColor = System.Drawing.Color.Transparent;
        panel.Dock = DockStyle.Left;
        parent.Controls.Add(panel);
        return panel;
    }

    /// <summary>
    /// The splitter is added, brought to the front and hidden. When a panel is given, it is sized
    /// to the splitter's width and the parent's height.
    /// </summary>
    internal static SplitterBar CreateSplitter(Panel panel, Control parent)
    {
        SplitterBar splitter = new SplitterBar
        {
            Orientation = Orientation.Vertical
        };
        parent.Controls.Add(splitter);
        splitter.BringToFront();
        splitter.Visible = false;
        if (panel != null)
        {
            panel.Size = new System.Drawing.Size(splitter.Width, parent.Height);
        }
        return splitter;
    }
}
