/*
 * Handles mouse presses and double-clicks on the main map viewer and turns them into selection,
 * drag, editing, measuring, node or label placement and point-of-interest display. MouseDown
 * records the pressed screen point and its map point, then sends control by the checked MapPanel
 * command; HandleEditClick, BeginShapeDrag and AddPartAtPoint read those stored points, so
 * MouseDown must set them first. The viewer's Tag carries the active helper object (a region
 * editor, a drag handler or a hit painter), and MouseDown hands the press straight to a
 * VideoRegionEditor found there. Showing a shape's info builds or finds a POI group, sizes and
 * places PoiPanel next to the shape, and DrawPoiPointer then draws a triangle from that shape to
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Represents the Main Form for the application
/// </summary>
/// <remarks></remarks>
public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	internal void tgis_ViewerWnd_0_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		// Set before any check, even for clicks that are ignored; MouseDown skips all of its
		// handling while this flag is set.
		IsDoubleClicking = true;
		try
		{
			if (MapPanel.IsDoubleClickIgnored())
			{
				return;
			}
			// A middle double-click zooms to the focused view and then puts back the viewer mode
			// from GetViewerMode, skipping every tool below.
			if (e.Button == MouseButtons.Middle)
			{
				ZoomFocusedView();
				tgis_ViewerWnd_0.Mode = GetViewerMode();
				return;
			}
			// Finishing a polygon also needs the Edit command checked, while a polyline is
			// finished whenever its tool is active and is given the click position.
			if (MapPanel.IsPolygonToolActive() && MapPanel.EditCommand.Checked)
			{
				MapPanel.FinishPolygon();
				return;
			}
			if (MapPanel.IsPolylineToolActive())
			{
				MapPanel.FinishPolyline(new Point(e.X, e.Y));
				return;
			}
			// Beyond the drawing tools, a double-click only opens a shape for editing when the
			// Select command is checked and the current layer is a vector layer.
			if (!MapPanel.SelectCommand.Checked)
			{
				return;
			}
			else
			{
				TatukGIS.NDK.TGIS_LayerVector layer = GetCurrentVectorLayer();
				if (layer == null)
				{
					return;
				}
				else
				{
					TatukGIS.NDK.TGIS_Point mapPoint = tgis_ViewerWnd_0.ScreenToMap(new Point(e.X, e.Y));
					TatukGIS.NDK.TGIS_Shape shape = FindShapeAt(layer, mapPoint);
					BeginEditShape(layer, shape);
					// When no shape is hit and the viewer is in the middle of painting, the layer,
					// point and BeginEditShape are passed to a ShapeHitPainter stored in the
					// viewer's Tag, so BeginEditShape can be called later.
					if (shape == null && tgis_ViewerWnd_0.InPaint)
					{
						tgis_ViewerWnd_0.Tag = new ShapeHitPainter(tgis_ViewerWnd_0, layer, mapPoint, new Action<TatukGIS.NDK.TGIS_LayerVector, TatukGIS.NDK.TGIS_Shape>(BeginEditShape));
					}
					return;
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void BeginEditShape(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Shape shape)
	{
		// Point shapes only clear the measure layer and leave draw mode; only other shape types
		// enter shape editing.
		if (shape != null)
		{
			CleanupMeasureLayer();
			ActivateDrawMode(false);
			if (shape.ShapeType != TGIS_ShapeType.Point)
			{
				IsEditingShape = true;
				IsDirty = false;
				// Clearing the pending edit layer stops HandleEditClick from building an arc for a
				// part that was started earlier.
				tgis_LayerVector_0 = null;
				shape = shape.MakeEditable();
				ShapeEditor.CommitShape(shape);
				return;
			}

		}
		else if (tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Drag)
		{
			tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
		}

	}

	private void ShowShapeInfo(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		if (!shape.IsSelected)
		{
			shape.IsSelected = true;
		}
		string key;
		// For known layers the shape's name is the group key; on other layers TryFindIdField first
		// puts a field name in key, and key is then replaced with that field's value for this
		// shape.
		if (IsKnownLayerName(shape.Layer.Name))
		{
			key = ShapeExtensions.GetName(shape);
		}
		else
		{
			key = ((!RadarDataManager.TryFindIdField(shape.Layer, out key)) ? null : AppHelpers.GetShapeFieldString(shape, key));
		}
		// A shape with no usable key shows nothing, even though it has already been selected
		// above.
		if (string.IsNullOrEmpty(key))
		{
			return;
		}
		PoiLayerManager.PoiGroup group = gclass35_0.FindGroupByKey(key);
		// The first time a key is seen, a POI is added at the shape's centroid and the group is
		// looked up again, and the viewer is redrawn to show the new POI.
		if (group == null)
		{
			gclass35_0.AddPoiToGroup(key, null, shape.Centroid());
			group = gclass35_0.FindGroupByKey(key);
			RefreshViewer();
		}
		if (group != null)
		{
			// DrawPoiPointer anchors its pointer on this shape, and ShowPoiPanel then clamps the
			// placement that PositionPoiPanel works out.
			tgis_Shape_2 = shape;
			this.PositionPoiPanel(shape.Centroid(), group);
			ShowPoiPanel(group);
		}
	}

	internal void PositionPoiPanel(TGIS_Point mapPoint, PoiLayerManager.PoiGroup group)
	{
		// margin is the gap kept from viewer edges and offset is the gap between the clicked point
		// and the panel, both in screen pixels.
		int margin = 20;
		bool isLeftHalf = false;
		int offset = 60;
		int fitWidth;
		int fitHeight;
		// The panel is hidden while it is moved and resized; ShowPoiPanel makes it visible again.
		PoiPanel.Visible = false;
		Point screenPoint = tgis_ViewerWnd_0.MapToScreen(mapPoint);
		double toLeft = mapPoint.X - tgis_ViewerWnd_0.VisibleExtent.XMin;
		double toRight = tgis_ViewerWnd_0.VisibleExtent.XMax - mapPoint.X;
		double toBottom = mapPoint.Y - tgis_ViewerWnd_0.VisibleExtent.YMin;
		double toTop = tgis_ViewerWnd_0.VisibleExtent.YMax - mapPoint.Y;
		// The side is chosen in map coordinates: a point nearer the top of the visible extent gets
		// the panel below it, and a point in the left half gets it to the right, so the panel
		// opens toward the larger free area.
		isLeftHalf = (toLeft < toRight);
		bool isUpperHalf = toTop < toBottom;
		// Content height is three quarters of the viewer less 60, capped at 600, and width follows
		// the viewer's aspect; for a 1000x800 viewer, height = 800*3/4-60 = 540 and width =
		// 1000*540/800 = 675.
		int height = tgis_ViewerWnd_0.Height * 3 / 4 - 60;
		if (height > 600)
		{
			height = 600;
		}
		int width = tgis_ViewerWnd_0.Width * height / tgis_ViewerWnd_0.Height;
		// For a single photo POI the box is shrunk to the image's aspect and never enlarged; a
		// 400x300 image in the 675x540 box gives height 300, scaledWidth 400*300/300 = 400 < 675,
		// so the size is 400x300.
		if (group != null && group.Pois.Count == 1)
		{
			PCSWMM.PoiEntry poi = group.Pois[0];
			Image image = null;
			if (poi.Source == PCSWMM.PoiEntry.PoiSource.File)
			{
				if (File.Exists(poi.FilePath) && AppHelpers.IsProjectFile(poi.FilePath))
				{
					// Only files that exist and that IsProjectFile accepts are loaded, and the
					// image is used just for its dimensions and disposed right after.
					image = Image.FromFile(poi.FilePath);
				}
			}
			else if (poi.Source == PCSWMM.PoiEntry.PoiSource.Flickr)
			{
				image = FormFlickr.LoadMediumImage(poi.FlickrPhoto);
			}
			if (image != null)
			{
				if (height > image.Height)
				{
					height = image.Height;
				}
				int scaledWidth = image.Width * height / image.Height;
				if (scaledWidth < width)
				{
					width = scaledWidth;
				}
				else
				{
					height = image.Height * width / image.Width;
				}
				image.Dispose();
			}
		}
		Size size = new Size(width, height);
		int x;
		int y;
		Point location;
		if (isUpperHalf)
		{
			if (isLeftHalf)
			{
				// First try: centred horizontally below the point, which fits only if the left
				// edge stays inside and the bottom, with offset and margin, stays above the
				// viewer's lower edge.
				x = screenPoint.X - margin - width / 2;
				y = screenPoint.Y + height + offset + margin;
				if (x > 0 && y < tgis_ViewerWnd_0.Height)
				{
					x = screenPoint.X - width / 2;
					y = screenPoint.Y + offset;
					location = new Point(x, y);
				}
				else
				{
					// Second try: to the right of the point and centred vertically on it.
					y = screenPoint.Y - margin - height / 2;
					x = screenPoint.X + offset + width;
					if (y > 0 && x < tgis_ViewerWnd_0.Width)
					{
						x = screenPoint.X + offset;
						y = screenPoint.Y - height / 2;
						location = new Point(x, y);
					}
					else
					{
						// Last resort: below and right of the point, scaled down to fit; for
						// example a 675x540 box with only 300 pixels of width left becomes 300
						// wide and 540*300/675 = 240 high, keeping the aspect ratio.
						x = screenPoint.X + offset;
						y = screenPoint.Y + offset;
						location = new Point(x, y);
						if (x + width + margin > tgis_ViewerWnd_0.Width)
						{
							fitWidth = tgis_ViewerWnd_0.Width - x - margin;
							height = height * fitWidth / width;
							width = fitWidth;
							size = new Size(fitWidth, height);
							if (screenPoint.X - margin - fitWidth / 2 > 0)
							{
								location = new Point(screenPoint.X - fitWidth / 2, location.Y);
							}
						}
						if (y + height + margin > tgis_ViewerWnd_0.Height)
						{
							fitHeight = tgis_ViewerWnd_0.Height - y - margin;
							// The height fit reuses the width and height left by the width fit
							// above, so the aspect ratio is kept when both limits apply.
							fitWidth = fitHeight * width / height;
							size = new Size(fitWidth, fitHeight);
							if (screenPoint.X - margin - fitWidth / 2 > 0)
							{
								location = new Point(screenPoint.X - fitWidth / 2, location.Y);
							}
						}
					}
				}
			}
			else
			{
				// Right half of the upper part: mirrors the left case, first centred below, then
				// to the left of the point, then below-left with x held at least margin from the
				// viewer's edge.
				x = screenPoint.X + margin + width / 2;
				y = screenPoint.Y + offset + height + margin;
				if (x < tgis_ViewerWnd_0.Width && y < tgis_ViewerWnd_0.Height)
				{
					x = screenPoint.X - width / 2;
					y = screenPoint.Y + offset;
					location = new Point(x, y);
				}
				else
				{
					y = screenPoint.Y - margin - height / 2;
					x = screenPoint.X - width - offset - margin;
					if (y > 0 && x > 0)
					{
						x = screenPoint.X - offset - width;
						y = screenPoint.Y - height / 2;
						location = new Point(x, y);
					}
					else
					{
						x = screenPoint.X - offset - width;
						if (x < margin)
						{
							x = margin;
						}
						y = screenPoint.Y + offset;
						location = new Point(x, y);
						if (x + width + margin > tgis_ViewerWnd_0.Width)
						{
							fitWidth = tgis_ViewerWnd_0.Width - x - margin;
							height = height * fitWidth / width;
							width = fitWidth;
							size = new Size(fitWidth, height);
						}
						if (y + height + margin > tgis_ViewerWnd_0.Height)
						{
							fitHeight = tgis_ViewerWnd_0.Height - y - margin;
							fitWidth = fitHeight * width / height;
							size = new Size(fitWidth, fitHeight);
							x = screenPoint.X + fitWidth / 2 + margin;
							if (x < tgis_ViewerWnd_0.Width)
							{
								location = new Point(screenPoint.X - fitWidth / 2, location.Y);
							}
						}
					}
				}
			}
		}
		else if (isLeftHalf)
		{
			// Lower half: the panel goes above the point, first centred horizontally, then beside
			// it on the side with more room, then above it with y held at least margin from the
			// top.
			x = screenPoint.X - margin - width / 2;
			y = screenPoint.Y - height - offset - margin;
			if (x > 0 && y > 0)
			{
				x = screenPoint.X - width / 2;
				location = new Point(x, y);
			}
			else
			{
				y = screenPoint.Y + margin + height / 2;
				x = screenPoint.X + offset + width + margin;
				if (y < tgis_ViewerWnd_0.Height && x < tgis_ViewerWnd_0.Width)
				{
					x = screenPoint.X + offset;
					y = screenPoint.Y - height / 2;
					location = new Point(x, y);
				}
				else
				{
					x = screenPoint.X + offset;
					y = screenPoint.Y - height - offset;
					if (y < margin)
					{
						y = margin;
					}
					location = new Point(x, y);
					if (x + width + margin > tgis_ViewerWnd_0.Width)
					{
						fitWidth = tgis_ViewerWnd_0.Width - x - margin;
						height = height * fitWidth / width;
						width = fitWidth;
						size = new Size(fitWidth, height);
						if (screenPoint.Y + margin + height / 2 < tgis_ViewerWnd_0.Height)
						{
							location = new Point(location.X, screenPoint.Y - height / 2);
						}
					}
					if (y + height + margin > tgis_ViewerWnd_0.Height)
					{
						fitHeight = tgis_ViewerWnd_0.Height - y - margin;
						fitWidth = fitHeight * width / height;
						size = new Size(fitWidth, fitHeight);
					}
				}
			}
		}
		else
		{
			x = screenPoint.X + margin + width / 2;
			y = screenPoint.Y - height - offset - margin;
			if (x < tgis_ViewerWnd_0.Width && y > 0)
			{
				x = screenPoint.X - width / 2;
				location = new Point(x, y);
			}
			else
			{
				y = screenPoint.Y + margin + height / 2;
				x = screenPoint.X - offset - width - margin;
				if (y < tgis_ViewerWnd_0.Height && x > 0)
				{
					y = screenPoint.Y - height / 2;
					x = screenPoint.X - width - offset;
					location = new Point(x, y);
				}
				else
				{
					// Final fallback for the lower-right quadrant only clamps x and y to margin
					// and does not shrink the size.
					x = screenPoint.X - width - offset;
					y = screenPoint.Y - height - offset;
					if (x < margin)
					{
						x = margin;
					}
					if (y < margin)
					{
						y = margin;
					}
					location = new Point(x, y);
				}
			}
		}
		// The panel adds 24 pixels of width and 70 of height around the content size worked out
		// above.
		PoiPanel.Size = new Size(size.Width + 24, size.Height + 70);
		// When the panel ends left of the point, the extra width would push its right edge toward
		// the point, so it moves 24 pixels further left; it moves 50 pixels up in the same way
		// when it ends above the point. Both shifts stop at 0.
		if (location.X + PoiPanel.Width < screenPoint.X)
		{
			x = location.X - 24;
			if (x < 0)
			{
				x = 0;
			}
			location = new Point(x, location.Y);
		}
		if (location.Y + PoiPanel.Height < screenPoint.Y)
		{
			y = location.Y - 50;
			if (y < 0)
			{
				y = 0;
			}
			location = new Point(location.X, y);
		}
		PoiPanel.Location = location;
	}

	internal void DrawPoiPointer(Graphics graphics)
	{
		// The pointer's base is 10 percent of the panel's width or height on each side of the
		// panel centre.
		int percent = 10;
		try
		{
			int spread;
			// Nothing is drawn unless the panel is visible and a shape has been recorded by
			// ShowShapeInfo or PickShapeAtCursor.
			if (PoiPanel.Visible && tgis_Shape_2 != null)
			{
				Point[] polygon = new Point[4];
				var hilightDark = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark;
				var brush = new System.Drawing.SolidBrush(hilightDark);
				Point anchor = tgis_ViewerWnd_0.MapToScreen(tgis_Shape_2.Centroid());
				int width = PoiPanel.Size.Width;
				int height = PoiPanel.Size.Height;
				// The anchor is clamped to the viewer's bounds, so a shape scrolled out of view
				// still gets a pointer from the nearest edge.
				if (anchor.X < 0)
				{
					anchor.X = 0;
				}
				if (anchor.Y < 0)
				{
					anchor.Y = 0;
				}
				if (anchor.X > tgis_ViewerWnd_0.Width)
				{
					anchor.X = tgis_ViewerWnd_0.Width;
				}
				if (anchor.Y > tgis_ViewerWnd_0.Height)
				{
					anchor.Y = tgis_ViewerWnd_0.Height;
				}
				// Putting the anchor first and last closes the polygon into a triangle from the
				// anchor to a base across the panel centre.
				polygon[0] = anchor;
				polygon[3] = anchor;
				int halfWidth = width / 2;
				int halfHeight = height / 2;
				Point center = new Point(PoiPanel.Location.X + halfWidth, PoiPanel.Location.Y + halfHeight);
				// When the anchor lies within the panel's horizontal span, the base runs
				// horizontally (a 300-wide panel gives spread 30, a 60-pixel base); otherwise it
				// runs vertically; an anchor inside the panel draws nothing.
				if (anchor.X >= PoiPanel.Location.X && anchor.X <= PoiPanel.Location.X + width)
				{
					if (anchor.Y >= PoiPanel.Location.Y && anchor.Y <= PoiPanel.Location.Y + height)
					{
						return;
					}
					spread = width * percent / 100;
					polygon[1] = new Point(center.X - spread, center.Y);
					polygon[2] = new Point(center.X + spread, center.Y);
				}
				else
				{
					spread = height * percent / 100;
					polygon[1] = new Point(center.X, center.Y - spread);
					polygon[2] = new Point(center.X, center.Y + spread);
				}
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.FillPolygon(brush, polygon);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	private void HandleEditClick(MouseEventArgs mouseEventArgs)
	{
		bool shiftPressed = false;
		bool ctrlPressed = false;
		try
		{
			IsSelectionPending = false;
			if (tgis_ViewerWnd_0.IsLocked)
			{
				return;
			}
			// Modifiers are matched exactly, so Ctrl, Shift or Ctrl+Shift set the flags, while any
			// combination that includes Alt sets neither.
			if (Control.ModifierKeys == Keys.Control)
			{
				ctrlPressed = true;
			}
			else if (Control.ModifierKeys == Keys.Shift)
			{
				shiftPressed = true;
			}
			else if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
			{
				ctrlPressed = true;
				shiftPressed = true;
			}
			// Without Ctrl the earlier shape in tgis_Shape_1 is dropped, and without Shift the
			// pending selection key and last file name are cleared; this happens before the button
			// check, so right clicks clear them too.
			if (!ctrlPressed)
			{
				tgis_Shape_1 = null;
			}
			if (!shiftPressed)
			{
				PendingSelectionKey = "";
				LastFileName = "";
			}
			if (mouseEventArgs.Button != MouseButtons.Left)
			{
				return;
			}
			// With no layers in the viewer the current shape edit is ended instead.
			if (tgis_ViewerWnd_0.Items.Count == 0)
			{
				EndShapeEdit();
			}
			else if (GetCurrentLayer() != null)
			{
				if (!(GetCurrentLayer() is TGIS_LayerPixel))
				{
					TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
					if (layer != null && MapPanel.IsAddShapeMode())
					{
						// In add-shape mode with no edit layer pending, a polygon layer's current
						// editor shape is kept as an arc; the cast throws if that shape is some
						// other type, and the error dialog below reports it.
						if (tgis_LayerVector_0 == null)
						{
							if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
							{
								tgis_ShapeArc_0 = (TGIS_ShapeArc)tgis_ViewerWnd_0.Editor.CurrentShape;
							}
						}
						else
						{
							// With an edit layer pending, a polygon layer that has no current
							// shape gets a new arc started at the pressed map point from MouseDown
							// and filled red; the pending part state is then cleared in every
							// case.
							if (layer.DefaultShapeType == TGIS_ShapeType.Polygon && tgis_ViewerWnd_0.Editor.CurrentShape == null)
							{
								tgis_ViewerWnd_0.Editor.CreateShape(tgis_LayerVector_0, tgis_Point_0, TGIS_ShapeType.Arc);
								((TGIS_ParamsFeature)((TGIS_Shape)tgis_ViewerWnd_0.Editor.CurrentShape).Params.Area).Color = TGIS_Color.Red;
							}
							IsCreatingPart = false;
							tgis_LayerVector_0 = null;
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	internal void tgis_ViewerWnd_0_MouseDown(object sender, MouseEventArgs e)
	{
		// A VideoRegionEditor in the viewer's Tag takes every press, ahead of all other handling.
		if (tgis_ViewerWnd_0.Tag is VideoRegionEditor regionEditor)
		{
			regionEditor.OnMouseDown(e);
			return;
		}
		HasVisibleLayers = true;
		// Presses are ignored while the form is busy or while a double-click is being handled.
		if (!this.IsBusy && !this.IsDoubleClicking)
		{
			try
			{
				if (this.MapPanel.IsPickingLocation())
				{
					if (e.Button == MouseButtons.Left)
					{
						this.MapPanel.PickLocation(e.Location);
					}
					return;
				}
				this.IsPointerPressed = true;
				// The middle button only sets IsPointerPressed; it does not record points or run
				// any tool.
				if (e.Button != MouseButtons.Middle)
				{
					if (!this.tgis_ViewerWnd_0.Focused)
					{
						// Focusing the viewer lets keyboard input reach it after a click.
						this.tgis_ViewerWnd_0.Focus();
					}
					// LastScreenPoint and tgis_Point_0 are read later by HandleEditClick,
					// BeginShapeDrag and the line, polygon, node and label tools.
					this.LastScreenPoint = new Point(e.X, e.Y);
					this.tgis_Point_0 = this.tgis_ViewerWnd_0.ScreenToMap(this.LastScreenPoint);
					if (this.HasGeoreferenceOwner())
					{
						// While a georeference form owns the map, the click goes only to it and
						// the press is not tracked further.
						FormGeoreference.Instance.HandleMapClick(this.tgis_Point_0);
						this.IsPointerPressed = false;
					}
					else if (this.MapPanel.SelectCommand.Checked)
					{
						bool hasModifier = false;
						// Five exact modifier combinations count as a modifier; Ctrl+Shift+Alt or
						// Alt+Shift do not, and such presses behave like an unmodified click.
						if (Control.ModifierKeys == (Keys.Control | Keys.Shift))
						{
							hasModifier = true;
						}
						else if (Control.ModifierKeys == (Keys.Control | Keys.Alt))
						{
							hasModifier = true;
						}
						else if (Control.ModifierKeys == Keys.Control)
						{
							hasModifier = true;
						}
						else if (Control.ModifierKeys == Keys.Shift)
						{
							hasModifier = true;
						}
						else if (Control.ModifierKeys == Keys.Alt)
						{
							hasModifier = true;
						}
						if (!hasModifier)
						{
							// An unmodified press drags the map but keeps the select cursor; a
							// modified press selects and runs HandleEditClick.
							this.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Drag;
							this.tgis_ViewerWnd_0.CursorForDrag = this.tgis_ViewerWnd_0.CursorForSelect;
						}
						else
						{
							this.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
							this.HandleEditClick(e);
						}
					}
					else
					{
						if (this.MapPanel.EditCommand.Checked)
						{
							if (this.MapPanel.IsVertexEditMode())
							{
								// A part is added at the press point only while part creation is
								// pending and no edit state is active or pending; the part point's
								// Z keeps its default value.
								if (this.IsCreatingPart && !this.GetEditState().IsActive() && !this.GetEditState().IsPending())
								{
									TGIS_Point3D partPoint = new TGIS_Point3D
									{
										X = this.tgis_Point_0.X,
										Y = this.tgis_Point_0.Y
									};
									this.tgis_ViewerWnd_0.Editor.CreatePart(partPoint);
									this.IsCreatingPart = false;
									this.tgis_LayerVector_0 = null;
								}
								if (this.GetCurrentLayer() != null)
								{
									TGIS_LayerVector layer = this.GetCurrentLayer() as TGIS_LayerVector;
									if (layer != null)
									{
										if (VectorLayerExtensions.HasDefaultPointType(layer))
										{
											// On point layers, a press near a shape that is
											// already the layer's only selected shape starts
											// dragging it, unless only Ctrl is held.
											TGIS_Shape hitShape = VectorLayerExtensions.LocateShapeNearPoint(layer, this.tgis_Point_0, 5, false);
											if (Control.ModifierKeys != Keys.Control && hitShape != null && hitShape.IsSelected && AppHelpers.HasSingleSelectedShape(layer))
											{
												this.BeginShapeDrag(hitShape);
											}
										}
										else
										{
											this.AddPartAtPoint(e.Location);
										}
									}
								}
							}
							else if (this.MapPanel.IsAddShapeMode())
							{
								this.HandleEditClick(e);
							}
							else if (!this.IsAwaitingSecondClick)
							{
								this.IsAwaitingSecondClick = true;
							}
							else if (this.MapPanel.IsLineToolActive())
							{
								this.MapPanel.AddLinePoint(this.LastScreenPoint, this.tgis_Point_0);
							}
							else if (this.MapPanel.IsPolygonToolActive())
							{
								this.MapPanel.AddPolygonPoint(this.LastScreenPoint, this.tgis_Point_0);
							}
							else if (this.MapPanel.IsPolylineToolActive())
							{
								this.MapPanel.AddPolylinePoint(this.LastScreenPoint);
							}
							else
							{
								this.IsAwaitingSecondClick = false;
								if (!this.GetEditState().IsActive() && !this.GetEditState().IsPending())
								{
									if (this.MapPanel.IsAddNodeMode())
									{
										// When a node or label can't be added, the second-click
										// state is armed again so the next press retries.
										if (!this.MapPanel.TryAddNode(this.MapPanel.CreateNodeAt(this.tgis_Point_0)))
										{
											this.IsAwaitingSecondClick = true;
											return;
										}
										this.RefreshMapState();
										// Setting IsDoubleClicking here makes this handler skip
										// later presses while the flag stays set.
										this.IsDoubleClicking = true;
									}
									else if (this.MapPanel.IsAddLabelMode())
									{
										if (!this.MapPanel.TryAddLabel(this.tgis_Point_0))
										{
											this.IsAwaitingSecondClick = true;
											return;
										}
										this.RefreshMapState();
										this.IsDoubleClicking = true;
									}
									this.tgis_ViewerWnd_0.Refresh();
								}
								else
								{
									// A press while an edit state is active or pending cancels
									// that state instead of adding anything.
									this.GetEditState().Cancel();
								}
							}
						}
						else if (this.MapPanel.PanCommand.Checked)
						{
							// Pan remembers the extent visible at the press.
							this.tgis_Extent_0 = this.tgis_ViewerWnd_0.VisibleExtent;
						}
						else if (this.MapPanel.MeasureCommand.Checked)
						{
							// Area measuring is recognised by comparing the Measure button's image
							// with the Measure Area command's image; it starts a polygon with a
							// transparent fill and a blue outline.
							if (this.IsDrawingArea && this.MapPanel.MeasureCommand.Properties.ImageInfo.Image == this.MapPanel.MeasureAreaCommand.Properties.ImageInfo.Image)
							{
								TGIS_LayerVector measureLayer = this.GetOrCreateMeasureLayer(true);
								this.tgis_Shape_0 = measureLayer.CreateShape(TGIS_ShapeType.Polygon);
								this.tgis_Shape_0.Params.Area.Color = ConversionExtensions.ToTatukColor(Color.Transparent);
								this.tgis_Shape_0.Params.Area.OutlineColor = TGIS_Color.Blue;
							}
							if (this.IsCreatingPart)
							{
								this.IsCreatingPart = false;
								this.tgis_LayerVector_0 = null;
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				AppHelpers.ShowErrorDialog(exception, null);
			}
		}
	}

	private void BeginShapeDrag(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		// Polygons are never dragged this way.
		if (shape is TGIS_ShapePolygon)
		{
			return;
		}
		// The layer name, uid and centroid are saved for the shape before dragging starts.
		gclass57_0 = new LayerInfo2(shape.Layer.Name, shape.Uid, shape.Centroid());
		IsDraggingShape = true;
		tgis_ViewerWnd_0.Editor.ShowDraggingTrack = false;
		ShapeDragHandler.LoadSelection();
		
		// The drag handler starts from the screen point MouseDown just recorded and is placed in
		// the viewer's Tag, with the editor's own dragging track turned off.
		ShapeDragHandler.startPoint = LastScreenPoint;
		tgis_ViewerWnd_0.Tag = ShapeDragHandler;
		if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Edit)
		{
			tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
		}
	}

	private void AddPartAtPoint(Point screenPoint)
	{
		try
		{
			TGIS_Shape shape = (TGIS_Shape)tgis_ViewerWnd_0.Editor.CurrentShape;
			// Only shapes with two or more parts are handled; a single-part shape is left as it
			// is.
			if (shape != null && shape.GetNumParts() >= 2)
			{
				List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
				TGIS_Point clickPoint = tgis_ViewerWnd_0.ScreenToMap(screenPoint);
				// The click is moved into the layer's coordinate system to search its vertices,
				// and the chosen vertex is moved back before the screen-distance test.
				if (VectorLayerExtensions.IsReprojectionNeeded(shape.Layer))
				{
					clickPoint = ((TGIS_Layer)shape.Layer).CS.FromCS(tgis_ViewerWnd_0.CS, clickPoint);
				}
				TGIS_Point vertex = FindNearestVertex(parts, clickPoint, out int partIndex);
				// Nothing changes when the nearest vertex belongs to the part already stored in
				// ArcEditIndex.
				if (partIndex >= 0 && partIndex != ArcEditIndex)
				{
					if (VectorLayerExtensions.IsReprojectionNeeded(shape.Layer))
					{
						vertex = ((TGIS_Layer)shape.Layer).CS.ToCS(tgis_ViewerWnd_0.CS, vertex);
					}
					Point vertexScreen =  tgis_ViewerWnd_0.MapToScreen(vertex);
					// A part is selected only when the click falls within 3 pixels of one of its
					// vertices; editing ends and PointPos is set to -1 first, so no vertex stays
					// active.
					if (AppHelpers.GetPointDistance(screenPoint, vertexScreen) < 3.0)
					{
						tgis_ViewerWnd_0.Editor.EndEdit();
						tgis_ViewerWnd_0.Editor.PointPos = -1;
						MapPanel.SelectPart(shape, partIndex);
						ArcEditIndex = partIndex;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Errors here show no dialog; they break into an attached debugger and are written to
			// the console.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Reset <see cref="ArcEditIndex">the part of where you dragged the mouse</see> to zero
	/// </summary>
	/// <remarks></remarks>
	internal void ResetPartIndex()
	{
		ArcEditIndex = 0;
	}

	/// <summary>
	/// Sets the field <see cref="tgis_LayerVector_0">variable that indicates the editable information layer</see> to the value of <paramref name="layer" /> 
	/// </summary>
	/// <param name="layer"><see cref="Object" /> with a layer of information edit</param>
	/// <remarks></remarks>
	internal void SetEditLayer(TGIS_LayerVector layer)
	{
		tgis_LayerVector_0 = layer;
	}

	/// <summary>
	/// Finds the vertex among the <paramref name="parts" /> that lies nearest to <paramref name="target" />
	/// </summary>
	/// <param name="parts">Collection of vertices defining the lines of an element (element type link or polygons)</param>
	/// <param name="target">Coordinates the vertices are measured against</param>
	/// <param name="partIndex">Index of the part holding the nearest vertex, or -1 when there is none</param>
	/// <returns>The nearest vertex</returns>
	/// <remarks></remarks>
	private TGIS_Point FindNearestVertex(List<TGIS_Point>[] parts, TGIS_Point target, out int partIndex)
	{
		double distance = 0.0;
		double minDistance = double.MaxValue;
		TGIS_Point result = new TGIS_Point(0, 0);
		partIndex = -1;
		// Linear scan over every vertex of every part; the strict comparison keeps the first
		// vertex found on ties, and empty input returns (0,0) with partIndex -1.
		for (int i = 0; i < parts.Length; i++)
		{
			for (int j = 0; j < parts[i].Count; j++)
			{
				distance = TGIS_Utils.GisPoint2Point(target, parts[i][j]);
				if (distance < minDistance)
				{
					minDistance = distance;
					result = parts[i][j];
					partIndex = i;
				}
			}
		}
		return result;
	}

	internal void UpdateLinkNodes(TLink link, double dx, double dy, bool updateShape)
	{
		link.TranslateVertices(dx, dy);
		// The single & makes AlignToNodes run even when updateShape is false; the shape's
		// InletNode and OutletNode fields are written only when both are true.
		if ((link.AlignToNodes()) & updateShape)
		{
			TGIS_Shape shape = gclass27_0.FindShapeInLinkLayers(link.ID);
			shape.SetField("InletNode", link.Node1);
			shape.SetField("OutletNode", link.Node2);
		}
	}

	/// <summary>
	/// Validates that the coordinates of the <paramref name="first">first point</paramref> is out of range of <paramref name="tolerance">error</paramref> on the coordinates of the <paramref name="second">second point</paramref> and, if out, returns <see langword="true" /> otherwise returns <see langword="false" />
	/// </summary>
	/// <param name="first">the first point</param>
	/// <param name="second">the second point</param>
	/// <param name="tolerance">the Margin or error</param>
	/// <returns>true if out of range, otherwise false</returns>
	/// <remarks></remarks>
	private bool IsBeyondTolerance(TGIS_Point first, TGIS_Point second, double tolerance)
	{
		// Dividing by 1/Zoom is the same as multiplying by Zoom, so with Zoom 2 a difference of 3
		// becomes 6, which is beyond a tolerance of 5; either axis alone is enough.
		if (Math.Abs((first.X - second.X) / (1.0 / tgis_ViewerWnd_0.Zoom)) >= tolerance)
		{
			return true;
		}
		if (Math.Abs((first.Y - second.Y) / (1.0 / tgis_ViewerWnd_0.Zoom)) >= tolerance)
		{
			return true;
		}
		return false;
	}

	internal void PickShapeAtCursor()
	{
		// Without a project a message is shown and no shape is picked.
		if (GetProject() == null)
		{
			FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
			return;
		}
		TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
		if (layer != null && layer != null && IsKnownLayerName(layer.Name) && AppHelpers.TryGetSingleSelectedShape(layer, out var selectedShape))
		{
			tgis_Shape_2 = selectedShape;
			// A null shape gives a null name, which is not equal to "", so ShowShapeInfo is still
			// called and returns at once.
			if ((selectedShape != null ? ShapeExtensions.GetName(selectedShape) : null) != "")
			{
				ShowShapeInfo(selectedShape);
			}
		}
	}

	private void InitializePoiStore()
	{
		// ShowShapeInfo and PositionPoiPanel depend on the manager and layer created here, and the
		// panel is given this form.
		gclass35_0 = new PoiLayerManager(this);
		gclass35_0.CreateLayer();
		PoiPanel.SetMainForm(this);
	}

	private void ShowPoiPanel(PoiLayerManager.PoiGroup group)
	{
		if (group != null)
		{
			attrCtrl.ShowPoiGroup(group);
			tgis_ViewerWnd_0.Refresh();
			// A panel placed fully outside the viewer is moved to (20,20).
			if (PoiPanel.Location.X > tgis_ViewerWnd_0.Width || PoiPanel.Location.Y > tgis_ViewerWnd_0.Height)
			{
				PoiPanel.Location = new Point(20, 20);
			}
			if (PoiPanel.Location.X + PoiPanel.Width < 0 || PoiPanel.Location.Y + PoiPanel.Height < 0)
			{
				PoiPanel.Location = new Point(20, 20);
			}
			int width = PoiPanel.Size.Width;
			int height = PoiPanel.Size.Height;
			// The size is cut to stay 20 pixels inside the viewer; for example a 300-wide panel at
			// x 700 in an 800-wide viewer becomes 800-700-20 = 80 wide, and a size of zero or less
			// becomes 400 or 300.
			if (PoiPanel.Location.X + width > tgis_ViewerWnd_0.Width)
			{
				width = tgis_ViewerWnd_0.Width - PoiPanel.Location.X - 20;
			}
			if (PoiPanel.Location.Y + height > tgis_ViewerWnd_0.Height)
			{
				height = tgis_ViewerWnd_0.Height - PoiPanel.Location.Y - 20;
			}
			if (width <= 0)
			{
				width = 400;
			}
			if (height <= 0)
			{
				height = 300;
			}
			PoiPanel.Size = new Size(width, height);
			PoiPanel.Show();
			PoiPanel.Update();
			// The group's content is loaded after the panel is shown, and the viewer is redrawn
			// again so DrawPoiPointer draws against the final bounds.
			PoiPanel.ShowPoi(group);
			tgis_ViewerWnd_0.Refresh();
		}
	}

	internal TGIS_Shape FindShapeAt(TGIS_LayerVector layer, TGIS_Point mapPoint)
	{
		return MapPanel.LocateShape(layer, mapPoint);
	}
}
