/*
 * Implements mouse-driven editing on the map viewer in translate, rotate and vertex-adjust modes,
 * and starts and ends the edit session around it. Clicks, moves and drags are routed by editMode,
 * editState flags and whichever pick command is checked. Each picked point passes through
 * GetSnappedPoint, which calls FindSnapPointOnLayer on the vector layers. Translation keeps a base
 * point in tgis_Point_0 and a target in tgis_Point_1, shows both and their difference in text
 * boxes, and CommitTranslation turns the difference into a drag vector. Rotation uses
 * editState.ReferencePoint and editState.Distance, which ApplyPendingRotation consumes. The mouse
 * handlers set isProcessingMouse while they run and clear it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;


public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    /// <summary>
    /// Rotates each selected non-point shape of the target layer by editState.Distance around
    /// editState.ReferencePoint and then clears the pending angle. It does nothing when the angle
    /// is 0 or no uids are selected. The viewer stays locked while shapes change, and the lock is
    /// released and the viewer refreshed in finally, even after an error.
    /// </summary>
    private void ApplyPendingRotation()
	{
		if (editState.Distance != 0.0 && editState.SelectedUids != null)
		{
			ViewerLock viewerLock = new ViewerLock(GisViewer);
			try
			{
				// When the layer needs reprojection, the pivot, which is held in viewer
				// coordinates, is converted into the layer's system before each rotation.
				bool flag = VectorLayerExtensions.IsReprojectionNeeded(editState.TargetLayer);
				for (int i = 0; i < editState.SelectedUids.Count; i++)
				{
					TatukGIS.NDK.TGIS_Shape shape = editState.TargetLayer.GetShape(editState.SelectedUids[i]);
					
					// The shape returned by MakeEditable is the one that is rotated, so it
					// replaces the shape fetched from the layer.
					shape = shape.MakeEditable();
					// Point shapes are left where they are; only other geometry is rotated.
					if (!(shape is TatukGIS.NDK.TGIS_ShapePoint))
					{
						if (flag)
						{
							ShapeExtensions.RotateAround(shape, editState.Distance, ((TatukGIS.NDK.TGIS_Layer)editState.TargetLayer).CS.FromCS(this.GisViewer.CS, editState.ReferencePoint));
						}
						else
						{
							ShapeExtensions.RotateAround(shape, editState.Distance, editState.ReferencePoint);
						}
						// Shapes on an InfiltrationLayer also have their rotated geometry written
						// back through SaveShapeToNode.
						InfiltrationLayer infiltrationLayer = shape.Layer as InfiltrationLayer;
						if (infiltrationLayer != null)
						{
							infiltrationLayer.SaveShapeToNode(shape);
						}
					}
				}
				((TatukGIS.NDK.TGIS_Layer)editState.TargetLayer).RecalcExtent();
				// The layer extent is recalculated once, after all shapes have moved. The status
				// refresh is then told whether the layer name is a known one.
				mainForm.RefreshStatusSafe(mainForm.IsKnownLayerName(
                    ((TatukGIS.NDK.TGIS_Layer)editState.TargetLayer).Name));
				// Clearing the angle and the degree box means a second call does nothing until a
				// new angle is set. For example, Distance 30 rotates the shapes by 30 and then
				// becomes 0. On an exception this reset is skipped, so the pending angle is kept.
				editState.Distance = 0.0;
				txtDeg.Text = "0";
				if (editState.HasCandidates)
				{
					// When candidates exist, the pivot moves to the centroid so the next rotation
					// turns around the new position.
					this.MovePivotToCentroid();
				}
			}
			catch (Exception ex)
			{
				// Errors are shown in a dialog instead of being rethrown.
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				viewerLock.ReleaseLock();
				mainForm.RefreshViewer();
			}
		}
	}

    /// <summary>
    /// Handles one map click in translate or rotate mode. Only the first matching branch runs, and
    /// the origin pick is tested before the target pick. Differences are always target minus base.
    /// For example, base (100,200) and target (130,180) give dX 30 and dY -20.
    /// </summary>
    internal void HandleEditClick(TatukGIS.NDK.TGIS_Point mapPoint)
	{
		try
		{
			isProcessingMouse = true;
			double num;
			if (pickOriginCommand.Checked && editMode == MapControl.EditModes.Translate)
			{
				tgis_Point_0 = GetSnappedPoint(mapPoint, 10);
				txtBaseX.Text = method_286(tgis_Point_0.X);
				txtBaseY.Text = method_286(tgis_Point_0.Y);
				num = tgis_Point_1.X - tgis_Point_0.X;
				txtDifferenceX.Text = method_286(num);
				num = tgis_Point_1.Y - tgis_Point_0.Y;
				txtDifferenceY.Text = method_286(num);
				// After the base is picked, the target pick is checked automatically, so the next
				// click sets the target.
				pickOriginCommand.Checked = false;
				lineSnapCommand.Checked = true;
			}
			else if (lineSnapCommand.Checked && editMode == MapControl.EditModes.Translate)
			{
				tgis_Point_1 = GetSnappedPoint(mapPoint, 10);
				txtTargetX.Text = method_286(tgis_Point_1.X);
				txtTargetY.Text = method_286(tgis_Point_1.Y);
				num = tgis_Point_1.X - tgis_Point_0.X;
				txtDifferenceX.Text = method_286(num);
				num = tgis_Point_1.Y - tgis_Point_0.Y;
				txtDifferenceY.Text = method_286(num);
				lineSnapCommand.Checked = false;
				// Clearing the viewer tag removes the cursor marker that UpdateCursorOverlay
				// attached.
				ViewerExtensions.ClearViewerTag(GisViewer);
			}
			else if (pickRotateCommand.Checked && editMode == MapControl.EditModes.Rotate)
			{
				editState.ReferencePoint = GetSnappedPoint(mapPoint, 10);
				txtX.Text = this.method_286(editState.ReferencePoint.X);
				txtY.Text = this.method_286(editState.ReferencePoint.Y);
				pickRotateCommand.Checked = false;
				ViewerExtensions.ClearViewerTag(GisViewer);
				GisViewer.Refresh();
			}
		}
		finally
		{
			isProcessingMouse = false;
		}
	}

    /// <summary>
    /// Returns the nearest snap point within tolerancePixels screen pixels. The current layer is tried
    /// first, then every other vector layer from the last item to the first. Holding Shift alone
    /// skips snapping and returns the raw point.
    /// </summary>
    private TatukGIS.NDK.TGIS_Point GetSnappedPoint(TatukGIS.NDK.TGIS_Point mapPoint, int tolerancePixels)
	{
        TatukGIS.NDK.TGIS_Point snapPoint = mapPoint;
		bool snapped;
		string layerName = null;
		// The test is for Shift alone. Shift combined with Ctrl or Alt still snaps.
		if (Control.ModifierKeys == Keys.Shift)
		{
			return mapPoint;
		}
		TatukGIS.NDK.TGIS_LayerVector currentLayer = mainForm.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
		if (currentLayer != null)
		{
			layerName = currentLayer.Name;
			snapPoint = FindSnapPointOnLayer(currentLayer, mapPoint, tolerancePixels, out snapped);
			if (snapped)
			{
				// In adjust mode, a snap on the current layer is accepted only when both its X and
				// its Y differ from PreviousHitPoint. Otherwise the search goes on to the other
				// layers.
				if (this.IsAdjustModeActive())
				{
					if (snapPoint.X != editState.PreviousHitPoint.X && snapPoint.Y != editState.PreviousHitPoint.Y)
					{
						return snapPoint;
					}
				}
				else
				{
					return snapPoint;
				}
			}
		}
		// The remaining vector layers are scanned from the last item to the first. The current
		// layer is skipped by name, so it is not searched twice.
		for (int i = GisViewer.Items.Count - 1; i >= 0; i--)
		{
			TatukGIS.NDK.TGIS_LayerVector layer = GisViewer.Items[i] as TatukGIS.NDK.TGIS_LayerVector;
			if (layer != null)
			{
				if (layerName == null || layer.Name != layerName)
				{
					snapPoint = FindSnapPointOnLayer(layer, mapPoint, tolerancePixels, out snapped);
					if (snapped)
					{
						return snapPoint;
					}
				}
			}
		}
		// When no lookup reported a snap, this returns whatever the last lookup produced.
		return snapPoint;
	}


    /// <summary>
    /// snapped is set only when a shape is found and its snap point differs from the input. In
    /// every other case, including an exception, the input point is returned unchanged.
    /// </summary>
    internal TatukGIS.NDK.TGIS_Point FindSnapPointOnLayer(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Point mapPoint, int tolerancePixels, out bool snapped)
	{
		snapped = false;
        TatukGIS.NDK.TGIS_Point snapPoint = mapPoint;
		try
		{
			if (layer != null)
			{
				// The pixel tolerance becomes map units by dividing by the viewer Zoom. For
				// example, 10 pixels at Zoom 2 gives a tolerance of 5.
				double tolerance = (double)tolerancePixels / this.GisViewer.Zoom;
				TatukGIS.NDK.TGIS_Shape shape = layer.Locate(mapPoint, tolerance, true);
				if (shape != null)
				{
					shape = shape.MakeEditable();
					double snapDistance = 0.0;
					snapPoint = shape.GetSnapPoint(mapPoint, tolerance, ref snapDistance);
					// Snapping is decided by comparing coordinates. A cursor that already sits
					// exactly on the snap point reports snapped as false, even though a shape was
					// found.
					if ((mapPoint.X != snapPoint.X) || (mapPoint.Y != snapPoint.Y))
					{
						snapped = true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}

		return snapPoint;
    }

    /// <summary>
    /// Passes the point to snapControl, which gets it by reference and so can change it in place.
    /// </summary>
    internal void SnapPoint(ref TatukGIS.NDK.TGIS_Point point)
	{
		this.snapControl.ApplySnapToPoint(ref point);
	}

    /// <summary>
    /// Tells snapControl that this shape was edited.
    /// </summary>
    internal void RegisterSnapShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		this.snapControl.HandleShapeEdited(shape);
	}

    /// <summary>
    /// Tells snapControl that this shape was removed.
    /// </summary>
    internal void UnregisterSnapShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		this.snapControl.HandleShapeRemoved(shape);
	}

	/// <summary>
	/// Applies the base-to-target vector by starting a ShapeDragBase drag with it. It marks
	/// editState as editing, clears the translate boxes, refreshes the viewer and starts split edit
	/// if it is not already active. A zero vector returns before any of this happens. Exceptions,
	/// including a current layer that is not a vector layer, are written to the console.
	/// </summary>
	internal void CommitTranslation()
	{
		try
		{
			TatukGIS.NDK.TGIS_Point tgis_Point;
			if (!this.TryGetTranslationVector(out tgis_Point))
			{
				return;
			}
			ShapeDragBase shapeDrag = new ShapeDragBase();
			shapeDrag.BeginDrag(tgis_Point);
			editState.IsEditing = true;
			this.isProcessingMouse = true;
			this.ResetTranslateBoxes();
			this.GisViewer.Refresh();
			if (!this.mainForm.IsSplitEditActive)
			{
				this.mainForm.StartSplitEdit();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			this.isProcessingMouse = false;
		}
	}

    /// <summary>
    /// Gives target minus base as a vector in the current layer's coordinate system, and returns
    /// false when that vector is zero. For example, base (10,10) and target (13,14) in matching
    /// systems give (3,4). The first zero test skips the conversion when the two points are the
    /// same. The second test catches a zero result after conversion.
    /// </summary>
    private bool TryGetTranslationVector(out TatukGIS.NDK.TGIS_Point vector)
	{
		double deltaX = tgis_Point_1.X - tgis_Point_0.X;
		double deltaY = tgis_Point_1.Y - tgis_Point_0.Y;
        vector = default(TatukGIS.NDK.TGIS_Point);
		if (deltaX == 0.0 && deltaY == 0.0)
		{
			return false;
		}
		// The current layer is cast directly to a vector layer, so any other layer type throws
		// here.
		TatukGIS.NDK.TGIS_LayerVector currentLayer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.GetCurrentLayer();
		if (!currentLayer.CS.Equals(this.GisViewer.CS))
		{
			// The stored base and target stay in viewer coordinates; only local copies are
			// converted to the layer's system.
			TatukGIS.NDK.TGIS_Point layerBase = currentLayer.CS.FromCS(this.GisViewer.CS, tgis_Point_0);
			TatukGIS.NDK.TGIS_Point layerTarget = currentLayer.CS.FromCS(this.GisViewer.CS, tgis_Point_1);
			deltaX = layerTarget.X - layerBase.X;
			deltaY = layerTarget.Y - layerBase.Y;
		}
		else
		{
			deltaX = tgis_Point_1.X - tgis_Point_0.X;
			deltaY = tgis_Point_1.Y - tgis_Point_0.Y;
		}
		if (deltaX == 0.0 && deltaY == 0.0)
		{
			return false;
		}
		vector.X = deltaX;
		vector.Y = deltaY;
		return true;
	}

    /// <summary>
    /// While a rotate or translate pick is active, this tracks the snapped cursor in tgis_Point_2
    /// and draws the marker there. In adjust mode it hit-tests the target layer with a 5 pixel
    /// tolerance. The viewer is repainted when the hit state flips, or when it stays active and
    /// IsHitAt matches the screen point.
    /// </summary>
    internal void HandleMouseMove(TatukGIS.NDK.TGIS_Point mapPoint, Point screenPoint)
	{
		if (this.editMode == MapControl.EditModes.Rotate)
		{
			if (this.pickRotateCommand.Checked)
			{
				this.tgis_Point_2 = this.GetSnappedPoint(mapPoint, 10);
				this.UpdateCursorOverlay();
				return;
			}
		}
		else if (this.editMode == MapControl.EditModes.Translate)
		{
			if (this.pickOriginCommand.Checked || this.lineSnapCommand.Checked)
			{
				this.tgis_Point_2 = this.GetSnappedPoint(mapPoint, 10);
                this.UpdateCursorOverlay();
                return;
			}
		}
		else if (this.editMode == MapControl.EditModes.Adjust)
		{
            TatukGIS.NDK.TGIS_LayerVector targetLayer = editState.TargetLayer;

			bool snapped;
			TatukGIS.NDK.TGIS_Point hitPoint = this.FindSnapPointOnLayer(targetLayer, mapPoint, 5, out snapped);
			bool needsRefresh;
			if (snapped)
			{
				// A refresh is needed only when the hit was not active before. Moving over the
				// same shape again reaches the IsHitAt check instead.
				needsRefresh = !editState.IsHitActive;
				editState.HitPoint = hitPoint;
				editState.PreviousHitPoint = hitPoint;
				editState.IsHitActive = true;
			}
			else
			{
				// Losing the hit needs a repaint only if a handle was drawn before, so the handle
				// disappears.
				needsRefresh = editState.IsHitActive;
				editState.IsHitActive = false;
			}
			if (needsRefresh)
			{
				this.GisViewer.Refresh();
			}
			else if (editState.IsHitActive)
			{
				if (editState.IsHitAt(screenPoint))
				{
					this.GisViewer.Refresh();
				}
			}
		}
    }

    /// <summary>
    /// Converts tgis_Point_2 to screen coordinates and stores it in the shared
    /// SelectionMarkerPainter instance. That instance is attached as the viewer tag until
    /// ClearViewerTag removes it.
    /// </summary>
    private void UpdateCursorOverlay()
	{
		SelectionMarkerPainter.Instance.Location = GisViewer.MapToScreen(this.tgis_Point_2);
		ViewerExtensions.SetViewerTag(this.GisViewer, SelectionMarkerPainter.Instance);
		this.GisViewer.Refresh();
    }

    /// <summary>
    /// Draws the adjust handle as a 10 by 10 pixel square centred on HitPoint, with a white fill at
    /// alpha 200 and a black outline. It draws nothing while no hit is active.
    /// </summary>
    private void DrawAdjustHandle(Graphics graphics)
    {
        if (editState.IsHitActive)
        {
            Pen pen = new Pen(Color.Black, 1f);
            SolidBrush solidBrush = new SolidBrush(Color.FromArgb(200, Color.White.R, Color.White.G, Color.White.B));
            Point point = GisViewer.MapToScreen(editState.HitPoint);
            Rectangle rect = new Rectangle(point.X - 5, point.Y - 5, 10, 10);
            graphics.FillRectangle(solidBrush, rect);
            graphics.DrawRectangle(pen, rect);
            solidBrush.Dispose();
            pen.Dispose();
        }
    }

    /// <summary>
    /// Draws the translate arrow from base to target in screen space. Split edit is started before
    /// the mode check, so every call starts it, even outside translate mode. When either end is
    /// outside the visible extent, the segment is clipped to a polygon built around that extent. If
    /// the clipped segment misses the polygon, nothing is drawn.
    /// </summary>
    private void DrawTranslateVector(Graphics graphics)
    {
        if (!mainForm.IsSplitEditActive)
        {
            mainForm.StartSplitEdit();
        }
        try
        {
            if (editMode != EditModes.Translate)
            {
                return;
            }
            if (GisViewer == null)
            {
                return;
            }
            Point startPoint;
            Point endPoint;
            if (TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(tgis_Point_0, GisViewer.VisibleExtent) && TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(tgis_Point_1, GisViewer.VisibleExtent))
            {
                startPoint = GisViewer.MapToScreen(tgis_Point_0);
                endPoint = GisViewer.MapToScreen(tgis_Point_1);
            }
            else
            {
                double clipTolerance;
                TatukGIS.NDK.TGIS_ShapePolygon clipPolygon = AppHelpers.CreateSurroundingPolygon(GisViewer.VisibleExtent, 36, out clipTolerance);
                TatukGIS.NDK.TGIS_Point clippedStart = tgis_Point_0;
                TatukGIS.NDK.TGIS_Point clippedEnd = tgis_Point_1;
                if (!AppHelpers.ClipSegmentToPolygon(ref clippedStart, ref clippedEnd, clipPolygon))
                {
                    return;
                }
                startPoint = GisViewer.MapToScreen(clippedStart);
                endPoint = GisViewer.MapToScreen(clippedEnd);
            }
            Pen arrowPen = new Pen(Color.Black, 1f);
            int screenDistance = 16;
            int distance = (int)AppHelpers.GetPointDistance(startPoint, endPoint);
            Point tailPoint;
            if (distance == 0)
            {
                tailPoint = startPoint;
            }
            else
            {
                // The tail lies 16 pixels beyond the start, on the side away from the end. For
                // example, start (0,0) and end (100,0) give distance 100 and tail (100 -
                // 100*116/100, 0), which is (-16,0).
                tailPoint = new Point(endPoint.X - (endPoint.X - startPoint.X) * (distance + screenDistance) / distance, endPoint.Y - (endPoint.Y - startPoint.Y) * (distance + screenDistance) / distance);
            }
            DrawPointMarker(graphics, startPoint);
            // When the arrow is longer than 25 pixels, the line stops 25 pixels short of the end
            // to leave room for the head. In the example it runs from (-16,0) to (75,0). Otherwise
            // the line runs from the tail to the start.
            if (distance > (screenDistance + 9))
            {
                Point lineEnd = new Point(endPoint.X - (endPoint.X - startPoint.X) * (screenDistance + 9) / distance, endPoint.Y - (endPoint.Y - startPoint.Y) * (screenDistance + 9) / distance);
                graphics.DrawLine(arrowPen, tailPoint, lineEnd);
            }
            else
            {
                graphics.DrawLine(arrowPen, tailPoint, startPoint);
            }
            DrawPointMarker(graphics, endPoint);
            DrawArrowTick(tailPoint, endPoint, startPoint, graphics);
            if (distance > (screenDistance + 9))
            {
                // The head tip is placed 8 pixels back from the end point, at (92,0) in the
                // example.
                float tipX = endPoint.X - (endPoint.X - startPoint.X) * 8f / distance;
                float tipY = endPoint.Y - (endPoint.Y - startPoint.Y) * 8f / distance;
                PointF[] points = new PointF[3];
                points[0] = new PointF(tipX, tipY);
                Vector3 direction = new Vector3((float)(startPoint.X - tailPoint.X), (float)(startPoint.Y - tailPoint.Y));
                Vector3 normal = new Vector3(-direction.GetComponent(1), direction.GetComponent(0));
                // Dividing by the length of the tail-to-start vector normalises it. Half width
                // 20/(2·16) times the normal (0,16) gives 10 pixels. Head length 20/(2·tan 30°·16)
                // times the 16 pixel direction gives about 17.32 pixels. The head is therefore an
                // equilateral triangle with 20 pixel sides, based at about (74.68,±10).
                float halfWidth = 20f / (2f * direction.Length());
                float headLength = 20f / (2f * (float)Math.Tan(0.5235987755982988) * direction.Length());
                PointF basePoint = new PointF(points[0].X + (-headLength * direction.GetComponent(0)), points[0].Y + (-headLength * direction.GetComponent(1)));
                points[1] = new PointF(basePoint.X + (halfWidth * normal.GetComponent(0)), basePoint.Y + (halfWidth * normal.GetComponent(1)));
                points[2] = new PointF(basePoint.X + (-halfWidth * normal.GetComponent(0)), basePoint.Y + (-halfWidth * normal.GetComponent(1)));
                GraphicsPath path = new GraphicsPath();
                path.AddPolygon(points);
                SolidBrush brush = new SolidBrush(Color.FromArgb(200, Color.White.R, Color.White.G, Color.White.B));
                graphics.FillPath(brush, path);
                graphics.DrawPath(arrowPen, path);
                brush.Dispose();
                arrowPen.Dispose();
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Draws a 16 pixel circle centred on the point, with a white fill at alpha 200. The marker is
    /// skipped when the point lies outside the viewer's bounds.
    /// </summary>
    private void DrawPointMarker(Graphics graphics, Point screenPoint)
    {
        if (screenPoint.X < 0 || screenPoint.X > GisViewer.Width || screenPoint.Y < 0 || screenPoint.Y > GisViewer.Height)
            return;
        Pen pen = new Pen(Color.Black);
        SolidBrush brush = new SolidBrush(Color.FromArgb(200, Color.White.R, Color.White.G, Color.White.B));
        Rectangle rect = new Rectangle((screenPoint.X - 8), (screenPoint.Y - 8), 16, 16);
        graphics.FillEllipse(brush, rect);
        graphics.DrawEllipse(pen, rect);
        brush.Dispose();
        pen.Dispose();
    }

    /// <summary>
    /// While dragging, IsSplit moves the target point (tgis_Point_1) and IsChanged moves the base
    /// point (tgis_Point_0). After either move the text boxes and both panels are refreshed. In the
    /// IsSplit branch, unless Shift alone is held, a point snapped to a 45 degree direction from
    /// the base is computed into secondPoint. tgis_Point_1 keeps the snapped cursor.
    /// </summary>
    internal void HandleMouseDrag(TGIS_Point mapPoint) {
        if (editState.IsSplit) {
            try {
                isProcessingMouse = true;
                tgis_Point_1 = GetSnappedPoint(mapPoint, 10);
                if (ModifierKeys != Keys.Shift) {
                    TGIS_Point basePoint = tgis_Point_0;
                    double cursorDistance = TGIS_Utils.GisPoint2Point(basePoint, mapPoint);
                    double angleValue = Math.Sqrt(((mapPoint.X - basePoint.X) * (mapPoint.X - basePoint.X)) + ((mapPoint.Y - basePoint.Y) * (mapPoint.Y - basePoint.Y)));
                    // Sine of the cursor angle. Y is subtracted base minus cursor, so after the
                    // later negation the angle is measured counterclockwise with Y up. When the
                    // cursor is on the base point, the distance is zero and the result is NaN, so
                    // the later comparison fails and nothing is snapped.
                    angleValue = (basePoint.Y - mapPoint.Y) / angleValue;
                    double angleBySine = Math.Asin(angleValue);
                    angleBySine = Math.Round(((angleBySine * 180.0) / 3.1415926535897931), 3);
                    // Cursors left of the base are mirrored into the left half-plane, so the range
                    // is (-180,180]. For example, an up-left cursor gives asin -30, then -150, and
                    // after negation 150.
                    if (mapPoint.X < basePoint.X) {
                        if (angleBySine < 0.0) {
                            angleBySine = -(180.0 + angleBySine);
                        }
                        else {
                            angleBySine = 180.0 - angleBySine;
                        }
                    }
                    angleBySine = -angleBySine;
                    // Rounds to the nearest multiple of 45, away from zero at halves. For example,
                    // 43 gives 1.456, truncated to 1, which is 45.
                    angleValue = angleBySine / 45.0;
                    if (angleValue > 0.0) {
                        angleValue += 0.5;
                    }
                    else {
                        angleValue -= 0.5;
                    }
                    angleValue = ((int)angleValue) * 0x2d;
                    // Snaps only within 3 degrees. 43 snaps to 45 and 40 does not. Negative
                    // multiples are shifted by 360 before conversion, so -135 becomes 225 degrees.
                    if (Math.Abs((angleValue - angleBySine)) < 3.0) {
                        if (angleValue < 0.0) {
                            angleValue += 360.0;
                        }
                        angleValue = (angleValue * 3.1415926535897931) / 180.0;
                        secondPoint.Y = (basePoint.Y + (cursorDistance * Math.Sin(angleValue)));
                        secondPoint.X = (basePoint.X + (cursorDistance * Math.Cos(angleValue)));
                    }
                }
                txtTargetX.Text = method_286(tgis_Point_1.X);
                txtTargetY.Text = method_286(tgis_Point_1.Y);
                double difference = tgis_Point_1.X - tgis_Point_0.X;
                txtDifferenceX.Text = method_286(difference);
                difference = tgis_Point_1.Y - tgis_Point_0.Y;
                txtDifferenceY.Text = method_286(difference);
                pnlTranslate.Refresh();
                GisViewer.Refresh();
            }
            finally {
                isProcessingMouse = false;
            }
        }
        else if (editState.IsChanged) {
            try {
                isProcessingMouse = true;
                tgis_Point_0 = GetSnappedPoint(mapPoint, 10);
                txtBaseX.Text = method_286(tgis_Point_0.X);
                txtBaseY.Text = method_286(tgis_Point_0.Y);
                double offset = tgis_Point_1.X - tgis_Point_0.X;
                txtDifferenceX.Text = method_286(offset);
                offset = tgis_Point_1.Y - tgis_Point_0.Y;
                txtDifferenceY.Text = method_286(offset);
                pnlTranslate.Refresh();
                GisViewer.Refresh();
            }
            finally {
                isProcessingMouse = false;
            }
        }
    }

    /// <summary>
    /// Leaves the edit session. It restores the map state, refreshes the transect layers and pumps
    /// pending messages. The finally block restores the view saved by StartEditSession if the
    /// projection changed, then drops that snapshot.
    /// </summary>
    internal void ExitEditMode()
    {
        try
        {
            RestoreMapState();
            mainForm.GetTransectManager().RefreshTransectLayers(false);
            Application.DoEvents();
        }
        finally
        {
            if (busyIndicator != null && busyIndicator.IsProjectionChanged())
            {
                busyIndicator.RestoreView();
                busyIndicator = null;
            }
        }
    }

    /// <summary>
    /// Undoes what StartEditSession set up. control11_0 is removed from the viewer and disposed,
    /// and the flood layer's Active flag is set back from isEnabled. Animation, layers, legend and
    /// overview are then refreshed, and the edit commands are re-enabled.
    /// </summary>
    private void RestoreMapState()
    {
        if (control11_0 != null)
        {
            GisViewer.Controls.Remove(control11_0);
            control11_0.Dispose();
            control11_0 = null;
            TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)GisViewer.Get(mainForm.GetTransectManager().FloodLayerName);
            if (tgis_LayerVector != null)
            {
                ((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).Active = isEnabled;
            }
        }
        UpdateAnimatedShapes();
        UpdateAnimationBar(true);
        if (AllowEdit)
        {
            StopAnimation();
        }
        SyncLayers();
        mainForm.layerCtrl.gclass283_0.RefreshGallery();
        if (mainForm.ModelBridge.IsLoaded)
        {
            RestoreLayerVisibility();
        }
        EnableEditCommands();
        RefreshLegend();
        if (pnlOverview.Visible)
        {
            this.PositionOverview();
        }
    }

    /// <summary>
    /// Prepares the map for the session while the viewer is locked. The lock is released in
    /// finally. isEnabled is reset to false here, and RestoreMapState later writes it to the flood
    /// layer.
    /// </summary>
    internal void StartEditSession()
    {
        ViewerLock viewerLock = new ViewerLock(GisViewer);
        try
        {
            busyIndicator = null;
            isEnabled = false;
            // A view snapshot is taken only when no map redraw is needed and one of the two model
            // flags is set. ExitEditMode restores it.
            if (!ShouldRedrawMap() && (mainForm.ModelBridge.bool_2 || mainForm.ModelBridge.DifferenceStyle.bool_0))
            {
                busyIndicator = new ViewStateSnapshot();
                busyIndicator.ActivateLayers(mainForm.GetTransectManager().TransectLayerName, new string[]
                    {
                        AppConstants.ObjectTypeNames[1]
                    });
            }
            UpdateAnimationBar(false);
            CaptureLayers();
            ApplyLayerFilters();
            if (mainForm.ModelBridge.IsLoaded)
            {
                SaveAndHideLayers();
            }
            RefreshSelectedJunction();
            // In WinForms, SendToBack moves the viewer to the last position in the parent's
            // Controls, so the call is skipped when it is already there.
            if (pnlMain.Controls[pnlMain.Controls.Count - 1] != this.GisViewer)
            {
                this.GisViewer.SendToBack();
            }
            if (IsCommandEnabled())
            {
                SelectDate(mainForm.gclass1_0.method_104());
                ApplyFrame();
                // Save and discard stay disabled until EnableEditCommands runs in RestoreMapState.
                DisableEditCommands();
            }
            RefreshLegend();
            if (pnlOverview.Visible)
            {
                this.PositionOverview();
            }
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }

    /// <summary>
    /// Applies each model style whose bool_0 flag is set. The EPANET style is also applied only
    /// when the engine is EPANET.
    /// </summary>
    private void ApplyLayerFilters()
    {
        if (mainForm.ModelBridge.FirstStyle.bool_0)
        {
            ApplyLayerGroupFilter();
        }
        if (mainForm.ModelBridge.SecondStyle.bool_0)
        {
            ApplyAttributeFilters();
        }
        if (mainForm.ModelBridge.ThirdStyle.bool_0)
        {
            ApplyStyleFilters();
        }
        if (mainForm.ModelBridge.FifthStyle.bool_0)
        {
            ApplyVectorLayerFilter();
        }
        if (mainForm.IsEpanetEngine() && mainForm.ModelBridge.EpanetStyle.bool_0)
        {
            mainForm.ModelBridge.EpanetStyle.ApplyToNetworkLayers();
        }
    }

    private void ApplyVectorLayerFilter()
    {
        TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector;
        if (mainForm.GetMeshBuilder().TryGetCellLayer(out tgis_LayerVector))
        {
            mainForm.ModelBridge.FifthStyle.ApplyToLayer(tgis_LayerVector);
        }
   }

    /// <summary>
    /// Applies FirstStyle to the layer named by the first object type name, and passes it to the
    /// runoff settings.
    /// </summary>
    private void ApplyLayerGroupFilter()
    {
        if (mainForm.ModelBridge.FirstStyle != null)
        {
            mainForm.ModelBridge.FirstStyle.ApplyToLayerNamed(AppConstants.ObjectTypeNames[0]);
        }
        mainForm.GetRunoffSettings().ApplyToLayerTarget(mainForm.ModelBridge.FirstStyle);
    }

    /// <summary>
    /// Applies SecondStyle to each layer returned by GetLayerNames.
    /// </summary>
    private void ApplyAttributeFilters()
    {
        string[] array = GetLayerNames().ToArray();
        foreach (string str in array)
        {
            if (mainForm.ModelBridge.SecondStyle != null)
            {
                mainForm.ModelBridge.SecondStyle.ApplyToLayerNamed(str);
            }
        }
    }

    /// <summary>
    /// Applies ThirdStyle to each layer returned by GetChemicalLayerNames.
    /// </summary>
    private void ApplyStyleFilters()
    {
        string[] array = GetChemicalLayerNames().ToArray();
        foreach (string str in array)
        {
            if (mainForm.ModelBridge.ThirdStyle != null)
            {
                mainForm.ModelBridge.ThirdStyle.ApplyToLayerNamed(str);
            }
        }
    }

    private void DisableEditCommands()
    {
        saveCommand.Enabled = false;
        discardCommand.Enabled = false;
    }

    /// <summary>
    /// Also enables exitEditCommand, which DisableEditCommands does not change.
    /// </summary>
    private void EnableEditCommands()
    {
        exitEditCommand.Enabled = true;
        saveCommand.Enabled = true;
        discardCommand.Enabled = true;
    }

    /// <summary>
    /// Writes the current animation step into each animated shape on the cell layer. It stops early
    /// for EPANET, a hidden overlay, a missing cell layer, no animated shapes, or an unloaded depth
    /// function. The subcatchment map is fetched once and shared by every shape.
    /// </summary>
    internal void UpdateAnimatedShapes()
    {
        if (mainForm.IsEpanetEngine())
        {
            return;
        }
        if (!animateOverlay.Visible)
        {
            return;
        }
        TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector;
        if (!mainForm.GetMeshBuilder().TryGetCellLayer(out tgis_LayerVector))
        {
            return;
        }
        if (animatedShapes != null && animatedShapes.Count != 0)
        {
            if (depthFunction != null && depthFunction.Loaded)
            {
                Dictionary<string, MeshBuilder.MeshCell> dictionary = mainForm.GetMeshBuilder().GetSubcatchmentMap();
                for (int i = 0; i < animatedShapes.Count; i++)
                {
                    CellSource cellSource = animatedShapes[i];
                    UpdateAnimatedShape(tgis_LayerVector, cellSource, dictionary);
                }
            }
        }
    }

    /// <summary>
    /// Sets attribute fields on one shape for the current animation index. A negative index means
    /// that series is skipped. Velocity and Angle are always written and default to 0 when no
    /// matching mesh cell is found.
    /// </summary>
    private void UpdateAnimatedShape(TatukGIS.NDK.TGIS_LayerVector layer, CellSource source, Dictionary<string, MeshBuilder.MeshCell> cells = null)
    {
        TatukGIS.NDK.TGIS_Shape tgis_Shape = layer.GetShape(source.Id);
        tgis_Shape = tgis_Shape.MakeEditable();
        PCSWMM.TimeSeriesType locationType;
        if (source.UpstreamIndex >= 0)
        {
            locationType = depthFunction.Locations[source.UpstreamIndex];
            float num = mainForm.GetMeshBuilder().method_236(source.Label, source.GetDepth(), locationType.Value[AnimateControl.GetCurrentValue()]);
            // Depth is rounded to 3 decimals. Volume is that depth times source.Elevation, so
            // depth 1.25 and Elevation 40 give 50.
            tgis_Shape.SetField("Depth", Convert.ToDouble(Math.Round((double)num, 3)));
            tgis_Shape.SetField("Time", locationType.Time[AnimateControl.GetCurrentValue()].ToString("yyyy/MM/dd h:mm tt"));
			tgis_Shape.SetField("Volume", Convert.ToDouble(Math.Round(num * source.Elevation, 3)));
        }
        double velocity = 0.0;
        double angle = 0.0;
        if (cells != null && cells.Count > 0)
        {
            string text = ShapeExtensions.GetName(tgis_Shape);
            if (cells.ContainsKey(text))
            {
                MeshBuilder.MeshCell cell = cells[text];
                if (cell.XCoordinates != null)
                {
                    velocity = Math.Round((double)cell.XCoordinates[AnimateControl.GetCurrentValue()], 3);
                }
                if (cell.YCoordinates != null)
                {
                    // Angle is converted from radians to degrees, so 1.5708 becomes 90.0.
                    angle = Math.Round(cell.YCoordinates[AnimateControl.GetCurrentValue()] * 180f / 3.1415926535897931, 3);
                }
            }
        }
        tgis_Shape.SetField("Velocity", velocity);
        tgis_Shape.SetField("Angle", angle);
        if (source.DownstreamIndex >= 0 && outflowFunction != null)
        {
            locationType = outflowFunction.Locations[source.DownstreamIndex];
            tgis_Shape.SetField("WSE", Math.Round((double)locationType.Value[AnimateControl.GetCurrentValue()], 3));
        }
        // The style-named field is written only when more than two functions exist and the shape
        // has an outlet index.
        if (functionCount > 2 && source.OutletIndex >= 0)
        {
            locationType = activeFunction.Locations[source.OutletIndex];
            tgis_Shape.SetField(mainForm.ModelBridge.FifthStyle.string_2, Math.Round((double)locationType.Value[AnimateControl.GetCurrentValue()], 3));
        }
    }

    /// <summary>
    /// Adds at most one property, for the first definition from index 3 onward whose field is still
    /// in fieldIndex. The field is removed from the dictionary so it is not added again.
    /// </summary>
    internal void AddCustomProperties(PCSWMM.CustomProperty customProperty, TatukGIS.NDK.TGIS_Shape shape, Dictionary<string, int> fieldIndex)
    {
        int i = 3;
        while (i < gclass38_10.Length)
        {
            FieldCatalog.FieldDefinition definition = gclass38_10[i];
            string fieldName = definition.ShortName;
            // When the style caption starts with "Mass ", only definitions whose caption also
            // starts with "Mass " qualify.
            if (fieldIndex.ContainsKey(fieldName) && (!mainForm.ModelBridge.FifthStyle.string_1.StartsWith("Mass ") || definition.CaptionText.StartsWith("Mass ")))
            {
                fieldIndex.Remove(fieldName);
                string fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
                Type dataType = typeof(float);
                string category = AppConstants.ListIndentText;
                // The description suffix is chosen by the project's unit system index.
                string unitSuffix = definition.Suffixes[(int)mainForm.GetProject().UnitSystem];
                CustomPropertyItem property = new CustomPropertyItem(definition.CaptionText, fieldName, dataType, category, definition.DescriptionText + unitSuffix, fieldValue, true);
                customProperty.Properties.Add(property);
                return;
            }
            i++;
        }
    }

    /// <summary>
    /// Ignores any click within 0.8 seconds of the last accepted one. lastClickTime moves only on
    /// accepted clicks, so clicks at 0, 0.5 and 1.0 seconds are accepted, ignored and accepted. The
    /// viewer switches to UserDefined mode only when the click hits the handle and candidates are
    /// found.
    /// </summary>
    internal void HandleThrottledClick(Point screenPoint)
    {
        DateTime now = DateTime.Now;
        if ((now - lastClickTime).TotalSeconds < 0.8)
        {
            return;
        }
        lastClickTime = now;
        if (editState.Candidates != null)
        {
            editState.Candidates.Clear();
        }
        if (editState.IsHitAt(screenPoint) && editState.FindCandidates())
        {
            GisViewer.Mode = TatukGIS.NDK.TGIS_ViewerMode.UserDefined;
        }
	}

	/// <summary>
	/// In adjust mode this moves the referenced vertices of every candidate to the snapped cursor
	/// and writes each one back. HitPoint then follows the cursor. With no candidates, nothing
	/// changes, including the status.
	/// </summary>
	internal void MoveDragHandles(TGIS_Point mapPoint)  {
		int i;
		bool isSwmmNodeLayer;
		bool refreshAttributes = false;
		if (!IsAdjustModeActive())
			return;
		isSwmmNodeLayer = mainForm.IsSwmmEngine() && mainForm.IsValidLayerType(editState.TargetLayerIndex);
		if (mainForm.GetSettingsFlag())
			refreshAttributes = isSwmmNodeLayer || mainForm.GetRunoffSettings().IsSubcatchmentLayer(editState.TargetLayer);
		mapPoint = GetSnappedPoint(mapPoint, 5);
		if (editState.Candidates != null && editState.Candidates.Count > 0) {
			for (i = 0; i < editState.Candidates.Count; i++) {
				editState.Candidates[i].MoveReferencedVertices(mapPoint);
				editState.Candidates[i].WriteBack();
			}
			editState.HitPoint = mapPoint;
			ViewerExtensions.InvalidateMapSafe(GisViewer);
			if (refreshAttributes)
				mainForm.RefreshAttributesAsync();
			mainForm.RefreshStatusSafe(isSwmmNodeLayer);
			// The apply command tracks whether editState still has candidate groups.
			applyEditCommand.Enabled = editState.HasCandidateGroups();
		}
	}

    /// <summary>
    /// A click on the active handle commits the pending edits. A click anywhere else inserts a
    /// vertex, using both the screen point and the map point.
    /// </summary>
    internal void HandleAdjustClick(Point screenPoint)
    {
        TGIS_Point point = GisViewer.ScreenToMap(screenPoint);
        if (editState.IsHitAt(screenPoint))
        {
            this.CommitPendingEdits();
            return;
        }
        this.InsertVertexAtClick(screenPoint, point);
    }
}
