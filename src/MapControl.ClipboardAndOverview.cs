/*
 * Provides the map control's bearing and offset geometry, time-step refresh of flood and transect
 * layers, and a clipboard layer that shapes are copied or moved into. It also runs an overview
 * mini-map whose frame follows the main viewer's visible extent and whose clicks recenter that
 * viewer, plus popups, export and layer command handlers that forward to mainForm. The clipboard
 * methods create the clipboard layer on demand and empty it, shapes and fields, before each use.
 * The two time-step methods share the transect manager's elevationByName table, which each clears
 * and refills from the first result function whose category and type match.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using Utility = PCSWMM.Utility;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// Returns a counterclockwise angle from the +Y axis, wrapped into 0 to 2π. Asin alone only
	/// covers half the circle, so when the target lies to the left (deltaX &gt; 0) deltaY is
	/// negated and π added. For example, (0,0)→(0,1) gives 0, →(-1,0) gives π/2, →(0,-1) gives π
	/// and →(1,0) gives -π/2 + 2π = 3π/2. Passing forward = false adds π to give the opposite
	/// direction, and coincident points return 0.
	/// </summary>
	public static double GetBearing(TGIS_Point fromPoint, TGIS_Point toPoint, bool forward)
	{
		double distance;
		double deltaX;
		double deltaY;
		bool flipped = false;
		deltaX = fromPoint.X - toPoint.X;
		deltaY = toPoint.Y - fromPoint.Y;
		if (deltaX > 0.0)
		{
			deltaY = 0.0 - deltaY;
			flipped = true;
		}
		distance = Math.Sqrt(deltaY * deltaY + deltaX * deltaX);
		if (distance == 0.0)
		{
			return 0.0;
		}
		double angle = Math.Asin(deltaY / distance);
		angle -= 1.5707963267948966;
		if (flipped)
		{
			angle += 3.141592653589793;
		}
		if (!forward)
		{
			angle += 3.141592653589793;
		}
		double fullCircle = 6.283185307179586;
		if (angle < 0.0)
		{
			angle += fullCircle;
		}
		while (angle > fullCircle)
		{
			angle -= fullCircle;
		}
		return angle;
	}

	/// <summary>
	/// Uses the current project for unit conversion; see OffsetPoint.
	/// </summary>
	internal TGIS_Point ComputeDestinationPoint(TGIS_Point startPoint, double angle, double distance, bool reverse, bool inMapUnits)
	{
		return OffsetPoint(startPoint, angle, distance, reverse, inMapUnits, mainForm.GetProject());
	}

	/// <summary>
	/// Moves startPoint by distance along angle, with cos applied to X and sin to Y, so angle 0
	/// with distance 10 gives (X+10, Y). When inMapUnits is false and a project exists, the
	/// distance is first converted by the project. reverse subtracts the offset instead of adding
	/// it. If the arithmetic throws, startPoint is returned unchanged.
	/// </summary>
	public static TGIS_Point OffsetPoint(TGIS_Point startPoint, double angle, double distance, bool reverse, bool inMapUnits, TProject project)
	{
		TGIS_Point result = startPoint;
		if (!inMapUnits && project != null)
		{
			distance = project.ConvertLengthToMapUnits(angle, distance);
		}
		try
		{
			double offsetX = distance * Math.Cos(angle);
			double offsetY = distance * Math.Sin(angle);
			double x;
			double y;
			if (reverse)
			{
				x = startPoint.X - offsetX;
				y = startPoint.Y - offsetY;
			}
			else
			{
				x = startPoint.X + offsetX;
				y = startPoint.Y + offsetY;
			}
			result = new TGIS_Point(x, y);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return result;
	}

	/// <summary>
	/// Loads the values of the current animation step into elevationByName and then redraws the
	/// transect layers. The table is cleared only when a matching function exists, so otherwise its
	/// old values remain, but the layers are refreshed either way. Errors go to the console only.
	/// </summary>
	private void UpdateTimeSeriesValues()
	{
		try
		{
			FileType fileType = mainForm.GetResultsManager().GetActiveFile();
			if (fileType == null)
			{
				return;
			}
			FunctionType function = null;
			for (int i = 0; i < fileType.Fns.Count; i++)
			{
				FunctionType candidate = fileType.Fns[i];
				if (candidate.CategoryIs(AppConstants.SaveMenuLabel) && candidate.TypeIs(AppConstants.MessageTitleText))
				{
					function = candidate;
					break;
				}
			}
			if (function != null)
			{
				int step = AnimateControl.GetCurrentStep();
				mainForm.GetTransectManager().elevationByName.Clear();
				for (int j = 0; j < function.Locations.Count; j++)
				{
					TimeSeriesType series = function.Locations[j];
					// Break, not continue: the first location with no values or too few steps ends
					// the fill, so later locations are left out for this step.
					if (series.Value == null || step >= series.Value.Length)
					{
						break;
					}
					double value = series.Value[step];
					mainForm.GetTransectManager().elevationByName.Add(series.ID, value);
				}
			}
			mainForm.GetTransectManager().RefreshTransectLayers(true);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Clears every shape from the flood layer and reloads elevationByName for the step after the
	/// current one. RefreshAnimatedLayer uses +1, while UpdateTimeSeriesValues reads the current
	/// step. An active flood layer is switched off and isEnabled set, and the overlay control,
	/// created on first use, then draws with the layer's area fill colour.
	/// </summary>
	internal void RefreshAnimatedLayer()
	{
		try
		{
			FileType fileType = mainForm.GetResultsManager().GetActiveFile();
			bool wasActive = false;
			TGIS_LayerVector themeLayer = (TGIS_LayerVector)GisViewer.Get(mainForm.GetTransectManager().FloodLayerName);
			if (fileType != null && themeLayer != null)
			{
				if (themeLayer.Active)
				{
					isEnabled = true;
					themeLayer.Active = false;
					wasActive = true;
				}
				if (overlayControl == null)
				{
					AttachOverlayControl();
				}
				overlayControl.FillColor = ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)themeLayer.Params.Area).Color);
				List<long> shapeIds = AppHelpers.GetAllShapeIds(themeLayer);
				for (int i = 0; i < shapeIds.Count; i++)
				{
					themeLayer.Delete(shapeIds[i]);
				}
				FunctionType function = null;
				for (int j = 0; j < fileType.Fns.Count; j++)
				{
					FunctionType candidate = fileType.Fns[j];
					if (candidate.CategoryIs(AppConstants.SaveMenuLabel) && candidate.TypeIs(AppConstants.MessageTitleText))
					{
						function = candidate;
						break;
					}
				}
				if (function != null)
				{
					int step = AnimateControl.GetCurrentStep() + 1;
					mainForm.GetTransectManager().elevationByName.Clear();
					for (int k = 0; k < function.Locations.Count; k++)
					{
						TimeSeriesType series = function.Locations[k];
						if (series.Value == null || step >= series.Value.Length)
						{
							break;
						}
						double value = series.Value[step];
						mainForm.GetTransectManager().elevationByName.Add(series.ID, value);
					}
				}
				// The non-short-circuit | evaluates both flags. The map is invalidated only if
				// shapes were removed or the layer was switched off, but the overlay is refreshed
				// every time.
				if (shapeIds.Count > 0 | wasActive)
				{
					ViewerExtensions.InvalidateMapSafe(GisViewer);
				}
				overlayControl.Refresh();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Opens the KML options popup only when pending table edits are confirmed, the project is
	/// ready and the popup may activate. ExportOnClose is read after Display returns, so the export
	/// runs only if the options control set it by then. The options control and popup are disposed
	/// in finally, even when an error dialog was shown.
	/// </summary>
	private void ShowKmlOptionsPopup()
	{
		if (!mainForm.GIStable.ConfirmPendingEdits())
		{
			return;
		}
		if (!mainForm.CheckProjectReady(null, false, mainForm))
		{
			return;
		}
		if (!MyPopup.CanActivate())
		{
			return;
		}
		NPopup popup = mainForm.CreatePopup(this);
		KMLOptions kmlOptions = new KMLOptions();
		try
		{
			kmlOptions.SetPopup(popup);
			if (AllowEdit)
			{
				ToggleAnimation();
			}
			int left = layoutCommand.VisualState.Bounds.Left;
			popup.PlacementTarget = layoutCommand.Parent;
			popup.PlacementInfo.Offset = new NPoint(left, -2);
			popup.HostedControl = kmlOptions;
			popup.Size = new NSize(kmlOptions.Size.Width, kmlOptions.Size.Height);
			popup.Displayed += OnKmlPopupDisplayed;
			popup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			if (kmlOptions.ExportOnClose)
			{
				mainForm.ExportKml(null, null);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			kmlOptions.Dispose();
			kmlOptions = null;
			popup.Dispose();
			popup = null;
		}
	}

	/// <summary>
	/// The hosted control only exists once the popup is displayed, so settings are loaded here
	/// rather than before Display.
	/// </summary>
	private void OnKmlPopupDisplayed(object sender, EventArgs e)
	{
		if (((NPopup)sender).HostedControl is KMLOptions kmlOptions)
		{
			kmlOptions.LoadSettings(mainForm.GetKmlSettings());
		}
	}

	/// <summary>
	/// Gives a screen point that centres form inside this control's client area. For an 800×600
	/// client and a 400×300 form the offset is (200,150). A form larger than the client is clamped
	/// to offset 0 so its top-left stays on the control, and a null form yields the control's
	/// top-left.
	/// </summary>
	internal Point GetCenteredScreenLocation(Form form)
	{
		Point point = new Point(0, 0);
		point = PointToScreen(point);
		if (form != null)
		{
			int offsetX = (ClientSize.Width - form.Width) / 2;
			if (offsetX < 0)
			{
				offsetX = 0;
			}
			int offsetY = (ClientSize.Height - form.Height) / 2;
			if (offsetY < 0)
			{
				offsetY = 0;
			}
			point = new Point(point.X + offsetX, point.Y + offsetY);
		}
		return point;
	}

	/// <summary>
	/// Copies the editable layer's selected shapes into the clipboard layer, which takes the
	/// source's field structure and coordinate system. The source stays unchanged. Afterwards the
	/// clipboard view zooms to the copied extent and the clipboard command is enabled. Any failure
	/// shows an error dialog.
	/// </summary>
	internal void CopySelectionToClipboard()
	{
		try
		{
			if (!mainForm.TryGetEditableLayer(out TGIS_LayerVector sourceLayer))
			{
				return;
			}
			if (clipboard.GetClipboardLayer() == null)
			{
				clipboard.AddClipboardLayer();
			}
			TGIS_LayerVector clipboardLayer = clipboard.GetClipboardLayer();
			if (clipboardLayer == null)
			{
				return;
			}
			// The clipboard is emptied first, shapes and fields, so it only ever holds the latest copy.
			List<long> shapeIds = AppHelpers.GetAllShapeIds(clipboardLayer);
			for (int i = 0; i < shapeIds.Count; i++)
			{
				clipboardLayer.Delete(shapeIds[i]);
			}
			foreach (TGIS_FieldInfo field in clipboardLayer.Fields)
			{
				clipboardLayer.DeleteField(field.Name);
			}
			clipboardLayer.ImportStructure(sourceLayer);
			shapeIds = AppHelpers.GetSelectedShapeIds(sourceLayer);
			clipboardLayer.CS = sourceLayer.CS;
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2356"), shapeIds.Count, false);
			for (int j = 0; j < shapeIds.Count; j++)
			{
				TGIS_Shape shape = sourceLayer.GetShape(shapeIds[j]);
				shape.Lock(TGIS_Lock.Projection);
				int partCount = shape.GetNumParts();
				// Arcs are split so each part becomes its own clipboard shape with the same
				// fields: a 3-part arc yields 3 shapes. Every other shape type keeps all its parts
				// in one copy.
				if (shape.ShapeType == TGIS_ShapeType.Arc)
				{
					for (int part = 0; part < partCount; part++)
					{
						TGIS_Shape copy = clipboardLayer.CreateShape(shape.ShapeType, shape.Dimension);
						copy.Lock(TGIS_Lock.Projection);
						copy.AddPart();
						int partSize = shape.GetPartSize(part);
						for (int index = 0; index < partSize; index++)
						{
							TGIS_Point point = shape.GetPoint(part, index);
							copy.AddPoint(point);
						}
						copy.Unlock();
						copy = copy.MakeEditable();
						// A field-copy failure is ignored, so the geometry is kept without
						// attributes.
						try
						{
							copy.CopyFields(shape);
							continue;
						}
						catch
						{
							continue;
						}
					}
				}
				else
				{
					TGIS_Shape copy = clipboardLayer.CreateShape(shape.ShapeType, shape.Dimension);
					copy.Lock(TGIS_Lock.Projection);
					for (int part = 0; part < partCount; part++)
					{
						copy.AddPart();
						int partSize = shape.GetPartSize(part);
						for (int index = 0; index < partSize; index++)
						{
							TGIS_Point point = shape.GetPoint(part, index);
							copy.AddPoint(point);
						}
					}
					copy.Unlock();
					copy = copy.MakeEditable();
					try
					{
						copy.CopyFields(shape);
					}
					catch
					{
					}
				}
				shape.Unlock();
				progress.Increment(0);
			}
			clipboardLayer.RecalcExtent();
			clipboard.ZoomToExtent(clipboardLayer.Extent);
			clipboard.RefreshTheme();
			progress.Finish();
			clipboardCommand.Enabled = true;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Moves rather than copies: each selected shape is added to the clipboard and then removed
	/// from the source layer. Model-layer shapes are deleted through the model editor, and
	/// afterwards the network is updated. Subcatchment shapes go through the custom layer manager,
	/// and any other shape is deleted directly. WFS layers are refused.
	/// </summary>
	internal void PasteClipboardShapes()
	{
		try
		{
			if (mainForm.GetCurrentLayer() is TGIS_LayerWFS)
			{
				return;
			}
			if (!mainForm.TryGetEditableLayer(out TGIS_LayerVector sourceLayer))
			{
				return;
			}
			if (clipboard.GetClipboardLayer() == null)
			{
				clipboard.AddClipboardLayer();
			}
			TGIS_LayerVector clipboardLayer = clipboard.GetClipboardLayer();
			if (clipboardLayer == null)
			{
				return;
			}
			List<long> shapeIds = AppHelpers.GetAllShapeIds(clipboardLayer);
			for (int i = 0; i < shapeIds.Count; i++)
			{
				clipboardLayer.Delete(shapeIds[i]);
			}
			foreach (TGIS_FieldInfo field in clipboardLayer.Fields)
			{
				clipboardLayer.DeleteField(field.Name);
			}
			int layerType = mainForm.GetLayerTypeIndex(sourceLayer);
			bool isModelLayer = mainForm.IsModelLayerType(layerType);
			clipboardLayer.ImportStructure(sourceLayer);
			List<long> selectedIds = AppHelpers.GetSelectedShapeIds(sourceLayer);
			int count = selectedIds.Count;
			// By this point the clipboard has already been emptied and restructured, so an empty
			// selection still leaves it cleared.
			if (count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2357"), MessageBoxIcon.Hand);
				return;
			}
			// Only the first selected shape is used, to word the confirmation message for model
			// layers.
			TGIS_Shape shape = sourceLayer.GetShape(selectedIds[0]);
			shape = shape.MakeEditable();
			// Confirmation is asked only when FormPrefers.confirmDelete is set. Answering No leaves the
			// source layer untouched.
			if (FormPrefers.confirmDelete)
			{
				string message;
				if (isModelLayer)
				{
					message = BuildPasteMessage(layerType, shape, count);
				}
				else
				{
					message = string.Format(Localizer2.GetLocalizedString("2363"), count);
				}
				if (FormMessage.ShowTextWithKindCaption(message, Localizer2.GetLocalizedString("2364"), MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.No)
				{
					return;
				}
			}
			for (int j = 0; j < selectedIds.Count; j++)
			{
				shape = sourceLayer.GetShape(selectedIds[j]);
				TGIS_Shape copy = clipboardLayer.AddShape(shape);
				copy.CopyFields(shape);
				copy.MakeEditable();
				if (isModelLayer)
				{
					mainForm.modelEditor.DeleteShapeObject(shape);
				}
				else if (mainForm.GetCustomLayerManager().IsSubcatchmentLayer(sourceLayer))
				{
					mainForm.GetCustomLayerManager().DeleteShape(shape);
				}
				else
				{
					sourceLayer.Delete(shape.Uid);
				}
			}
			if (isModelLayer)
			{
				mainForm.networkUpdater.Update();
			}
			mainForm.attrCtrl.RefreshRows(null);
			clipboardLayer.RecalcExtent();
			clipboard.ZoomToExtent(clipboardLayer.Extent);
			// If the move emptied the source layer, the layer list is rebuilt.
			if (VectorLayerExtensions.IsEmptyLayer(sourceLayer))
			{
				mainForm.layerCtrl.layerList.Rebuild();
			}
			RefreshCommandStatesFromForm();
			clipboard.RefreshTheme();
			mainForm.UpdateToolbarStates();
			mainForm.MarkModified(isModelLayer);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Picks the layer label by layerType, indexing the water-model label list or the general
	/// display list. A single shape on a layer that supports links gets a detailed message naming
	/// its connected links. Several shapes, or layers without link support, get a count message,
	/// e.g. count 3 formats the count text with 3 and the label.
	/// </summary>
	private string BuildPasteMessage(int layerType, TGIS_Shape shape, int count)
	{
		string layerLabel;
		if (mainForm.IsWaterModel())
		{
			layerLabel = ModelConstants.InletLabelList()[layerType];
		}
		else
		{
			layerLabel = AppConstants.DisplayLabels()[layerType];
		}
		string result;
		if (mainForm.GetModel() != null && mainForm.SupportsLinks(layerType))
		{
			if (count > 1)
			{
				result = string.Format(Localizer2.GetLocalizedString("2358"), count, layerLabel);
			}
			else
			{
				result = BuildShapeDetailMessage(shape, layerLabel);
			}
		}
		else
		{
			result = string.Format(Localizer2.GetLocalizedString("2362"), count, layerLabel);
		}
		return result;
	}

	/// <summary>
	/// When the named node exists and has links, their IDs are appended, one per indented line, to
	/// a heading string and placed in the message. For links C1 and C2 the list reads heading, C1,
	/// C2 on separate lines. A node with no links, or no node found, gets the plain message with
	/// label and name.
	/// </summary>
	private string BuildShapeDetailMessage(TGIS_Shape shape, string layerLabel)
	{
		string result;
		string name = shape == null ? null : ShapeExtensions.GetName(shape);
		TBaseNode node = mainForm.GetModel()?.FindNode(name);
		if (node != null)
		{
			result = Localizer2.GetLocalizedString("2359");
			if (node.Links.Count > 0)
			{
				for (int i = 0; i < node.Links.Count; i++)
				{
					result = result + "\r\n         " + node.Links[i].ID;
				}
				result = string.Format(Localizer2.GetLocalizedString("2360"), layerLabel, name, result);
			}
			else
			{
				result = string.Format(Localizer2.GetLocalizedString("2361"), layerLabel, name);
			}
		}
		else
		{
			result = string.Format(Localizer2.GetLocalizedString("2361"), layerLabel, name);
		}
		return result;
	}

	/// <summary>
	/// The clipboard counts as non-empty when a search over the whole-world extent finds any shape.
	/// </summary>
	internal bool HasClipboardShapes()
	{
		if (clipboard.GetClipboardLayer() == null)
		{
			return false;
		}
		return clipboard.GetClipboardLayer().FindFirst(TGIS_Utils.GisWholeWorld()) != null;
	}

	internal TGIS_LayerVector GetClipboardLayer()
	{
		return clipboard.GetClipboardLayer();
	}

	/// <summary>
	/// Passes the current layer's path to LoadFileAsync, the same loader the overview Open command
	/// uses, and does nothing when no layer is current.
	/// </summary>
	internal void ReloadCurrentLayer()
	{
		if (mainForm.GetCurrentLayer() == null)
		{
			return;
		}
		string path = mainForm.GetCurrentLayer().Path;
		LoadFileAsync(path);
		mainForm.RefreshUi();
	}

	/// <summary>
	/// Names the layer after the file without its extension, reads its stored configuration, adds
	/// it to the mini viewer and activates it. A null result from layer creation is returned as is.
	/// </summary>
	private TGIS_Layer CreateLayerFromFile(string path)
	{
		TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		if (layer != null)
		{
			layer.ReadConfig();
			GisMiniViewer.Add(layer);
			if (!layer.Active)
			{
				layer.Active = true;
			}
		}
		return layer;
	}

	/// <summary>
	/// Rebuilds the overview frame as the four corners of the main viewer's visible extent,
	/// counterclockwise from lower-left. This happens only while both viewers hold layers, and the
	/// frame is edited between Lock and Unlock.
	/// </summary>
	internal void UpdateOverviewRectangle()
	{
		try
		{
			if (!(GisMiniViewer.IsEmpty | GisViewer.IsEmpty))
			{
				TGIS_Point lowerLeft = new TGIS_Point();
				TGIS_Point lowerRight = new TGIS_Point();
				TGIS_Point upperRight = new TGIS_Point();
				TGIS_Point upperLeft = new TGIS_Point();
				TGIS_Extent visibleExtent = GisViewer.VisibleExtent;
				lowerLeft = new TGIS_Point(visibleExtent.XMin, visibleExtent.YMin);
				lowerRight = new TGIS_Point(visibleExtent.XMax, visibleExtent.YMin);
				upperRight = new TGIS_Point(visibleExtent.XMax, visibleExtent.YMax);
				upperLeft = new TGIS_Point(visibleExtent.XMin, visibleExtent.YMax);
				overviewFrame.Reset();
				overviewFrame.Lock(TGIS_Lock.Extent);
				overviewFrame.AddPart();
				overviewFrame.AddPoint(lowerLeft);
				overviewFrame.AddPoint(lowerRight);
				overviewFrame.AddPoint(upperRight);
				overviewFrame.AddPoint(upperLeft);
				overviewFrame.Unlock();
				ViewerExtensions.InvalidateMapSafe(GisMiniViewer);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Dragging with the left button moves the overview frame to follow the pointer. The pointer is
	/// clamped to the panel size so the frame cannot be dragged past the edges. The main view is
	/// not changed here; the button release in pnlOverview_MouseUp recenters it.
	/// </summary>
	private void GISm_MouseMove(object sender, MouseEventArgs e)
	{
		try
		{
			if (!(GisViewer.IsEmpty | GisMiniViewer.IsEmpty) && e.Button == MouseButtons.Left && overviewFrame != null)
			{
				TGIS_Point position = default(TGIS_Point);
				int x = e.X;
				int y = e.Y;
				if (x < 0)
				{
					x = 0;
				}
				if (y < 0)
				{
					y = 0;
				}
				if (x > pnlOverview.Width)
				{
					x = pnlOverview.Width;
				}
				if (y > pnlOverview.Height)
				{
					y = pnlOverview.Height;
				}
				position = GisMiniViewer.ScreenToMap(new Point(x, y));
				overviewFrame.SetPosition(position, overviewFrame.Layer, 0.0);
				ViewerExtensions.InvalidateMapSafe(GisMiniViewer);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Right-click shows the overview menu. Left-click, with both viewers loaded, centres the main
	/// viewer on the clicked map point, clamped to the panel like the drag.
	/// </summary>
	private void pnlOverview_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Right)
			{
				overviewMenu.Show(Control.MousePosition);
			}
			else
			{
				if (e.Button != MouseButtons.Left)
				{
					return;
				}
				if (!(GisViewer.IsEmpty | GisMiniViewer.IsEmpty))
				{
					int x = e.X;
					int y = e.Y;
					if (x < 0)
					{
						x = 0;
					}
					if (y < 0)
					{
						y = 0;
					}
					if (x > pnlOverview.Width)
					{
						x = pnlOverview.Width;
					}
					if (y > pnlOverview.Height)
					{
						y = pnlOverview.Height;
					}
					TGIS_Point center = GisMiniViewer.ScreenToMap(new Point(x, y));
					GisViewer.Center = center;
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void OnOpenOverviewLayerClick(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = null;
		try
		{
			// When fired from a top-level command, the open proceeds only if the overview menu was
			// just shown. The flag is reset so one showing allows one open.
			if (((NCommand)sender).ParentCommand == null)
			{
				if (!overviewMenu.isRecentlyShown)
				{
					return;
				}
				overviewMenu.isRecentlyShown = false;
			}
			openFileDialog = new OpenFileDialog
			{
				Filter = mainForm.LayerFileFilter,
				InitialDirectory = mainForm.GetSettings().GetFolder(2)
			};
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = openFileDialog.FileName;
			// Folder slot 2 remembers the last overview directory for the next dialog.
			mainForm.GetSettings().SetFolder(2, Path.GetDirectoryName(fileName));
			LoadFileAsync(fileName);
			UpdateCommandStates();
			if (mainForm.ribbon != null)
			{
				mainForm.ribbon.RefreshOverviewCommands();
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (openFileDialog != null)
			{
				openFileDialog.Dispose();
			}
		}
	}

	private void OnReloadLayerClick(object sender, CommandEventArgs e)
	{
		ReloadCurrentLayer();
	}

	/// <summary>
	/// Closing clears the session's overview path and hides the panel after the command states are
	/// refreshed.
	/// </summary>
	private void OnCloseOverviewClick(object sender, CommandEventArgs e)
	{
		try
		{
			GisMiniViewer.Close();
			mainForm.session.OverviewPath = "";
			UpdateCommandStates();
			if (mainForm.ribbon != null)
			{
				mainForm.ribbon.RefreshOverviewCommands();
			}
			pnlOverview.Visible = false;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Acts only when exactly three subcommands exist. The second needs a current layer and the
	/// third needs a loaded mini viewer.
	/// </summary>
	private void UpdateCommandStates()
	{
		if (overviewCommand.Commands.Count == 3)
		{
			overviewCommand.Commands[1].Enabled = mainForm.GetCurrentLayer() != null;
			overviewCommand.Commands[2].Enabled = !GisMiniViewer.IsEmpty;
		}
	}

	/// <summary>
	/// Sizes the overview panel to the extent's aspect ratio. The longer side is one sixth of the
	/// viewer's matching dimension, at least 150, and 12 px is added to the shorter side. The panel
	/// is hidden if the long side exceeds the viewer less 20 or the short side exceeds half the
	/// viewer. For a 1200×800 viewer and a 2000×1000 extent: width 200, height 200·1000/2000 + 12 =
	/// 112, and the mini viewer becomes 190×102 inset at (5,5).
	/// </summary>
	private void UpdateOverviewLayout(TGIS_Extent extent)
	{
		overviewExtent = extent;
		double extentWidth = extent.XMax - extent.XMin;
		double extentHeight = extent.YMax - extent.YMin;
		int width;
		int height;
		if (extentWidth > extentHeight)
		{
			width = GisViewer.Width / 6;
			if (width < 150)
			{
				width = 150;
			}
			if (width > GisViewer.Width - 20)
			{
				pnlOverview.Visible = false;
				return;
			}
			height = (int)((double)width * extentHeight / extentWidth) + 12;
			if (height > GisViewer.Height / 2)
			{
				pnlOverview.Visible = false;
				return;
			}
		}
		else
		{
			height = GisViewer.Height / 6;
			if (height < 150)
			{
				height = 150;
			}
			if (height > GisViewer.Height - 20)
			{
				pnlOverview.Visible = false;
				return;
			}
			width = (int)((double)height * extentWidth / extentHeight) + 12;
			if (width > GisViewer.Width / 2)
			{
				pnlOverview.Visible = false;
				return;
			}
		}
		pnlOverview.Visible = true;
		pnlOverview.Size = new Size(width, height);
		PositionOverview();
		GisMiniViewer.Location = new Point(5, 5);
		GisMiniViewer.Size = new Size(width - 10, height - 10);
	}

	/// <summary>
	/// Anchors the panel 10 px from the bottom-right corner and raises it above the animation panel
	/// when that panel is visible.
	/// </summary>
	private void PositionOverview()
	{
		int x = Width - pnlOverview.Width - 10;
		int y = Height - pnlOverview.Height - 10;
		if (pnlAnimate.Visible)
		{
			y -= pnlAnimate.Height;
		}
		pnlOverview.Location = new Point(x, y);
	}

	/// <summary>
	/// With the panels command checked the mode is Zoom if its image matches the four-panel
	/// command's image, otherwise UserDefined. Otherwise the mode is Edit if any of edit, profile
	/// or draw is checked, else Select.
	/// </summary>
	internal TGIS_ViewerMode GetViewerMode()
	{
		if (horizontalPanelsCommand.Checked)
		{
			if (horizontalPanelsCommand.Properties.ImageInfo.Image == fourPanelCommand.Properties.ImageInfo.Image)
			{
				return TGIS_ViewerMode.Zoom;
			}
			return TGIS_ViewerMode.UserDefined;
		}
		if (!editCommand.Checked && !defaultProfileCommand.Checked && !drawCommand.Checked)
		{
			return TGIS_ViewerMode.Select;
		}
		return TGIS_ViewerMode.Edit;
	}

	/// <summary>
	/// After Display returns, the form's popup reference is released before the popup is disposed.
	/// AcceptKey is None, so no key is mapped to accepting the popup.
	/// </summary>
	private void ShowOpenLayerPopup()
	{
		try
		{
			if (!MyPopup.CanActivate())
			{
				return;
			}
			if (!mainForm.GIStable.ConfirmPendingEdits())
			{
				return;
			}
			NPopup popup = mainForm.CreatePopup(this);
			FormOpenLayer formOpenLayer = new FormOpenLayer(mainForm)
			{
				popup = popup
			};
			formOpenLayer.Height = FormOpenLayer.CalculateGalleryHeight(Commands, formOpenLayer);
			popup.PlacementTarget = Commands;
			popup.PlacementInfo.Offset = new NPoint(saveCommand.VisualState.Bounds.Left, -2);
			popup.HostedControl = formOpenLayer;
			popup.Size = new NSize(formOpenLayer.Size.Width, formOpenLayer.Size.Height);
			popup.AcceptKey = Keys.None;
			popup.Displayed += OnOpenLayerPopupDisplayed;
			popup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			formOpenLayer.ReleasePopup();
			formOpenLayer = null;
			popup.Dispose();
			popup = null;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Asks for a target path, lets the exporter resolve the target layer (null ends with false)
	/// and exports. Success is judged only by the file existing afterwards. With addToMap, the
	/// exported file and any secondary file are opened and given the source layer's style. An
	/// exception shows a message with the file name and returns false.
	/// </summary>
	internal bool TryExportLayer(TGIS_LayerVector sourceLayer, TGIS_Extent extent, string filter, bool selectedOnly, bool addToMap, out string exportPath)
	{
		exportPath = null;
		try
		{
			exportPath = ShowSaveLayerDialog(sourceLayer);
			TGIS_LayerVector targetLayer = mainForm.ModelBridge.Exporter.ResolveTargetLayer(sourceLayer, exportPath, AppHelpers.ConfirmFileOverwrite, out TGIS_ShapeType shapeType);
			if (targetLayer == null)
			{
				return false;
			}
			mainForm.ModelBridge.Exporter.ExportLayer(exportPath, targetLayer, sourceLayer, extent, shapeType, filter, selectedOnly, sourceLayer.CS, out string secondaryPath);
			if (File.Exists(exportPath))
			{
				if (addToMap)
				{
					mainForm.OpenLayer(exportPath, true);
					mainForm.CopyLayerStyle(Path.GetFileNameWithoutExtension(exportPath), sourceLayer.Name);
					if (!string.IsNullOrEmpty(secondaryPath))
					{
						mainForm.OpenLayer(secondaryPath, true);
						mainForm.CopyLayerStyle(Path.GetFileNameWithoutExtension(secondaryPath), sourceLayer.Name);
					}
				}
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("171"), Path.GetFileName(exportPath)) + ex.ToString(), MessageButtons.OK, MessageBoxIcon.Hand);
			return false;
		}
	}

	/// <summary>
	/// Overwrite prompting is off here; TryExportLayer passes AppHelpers.ConfirmFileOverwrite to
	/// the exporter instead. A PCSWMM layer suggests a .shp beside its own path, and other layers
	/// use their source path. The default name comes from GetUniqueCopyPath. Cancel or an error
	/// returns null.
	/// </summary>
	private string ShowSaveLayerDialog(TGIS_LayerVector sourceLayer)
	{
		string fileName = null;
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.OverwritePrompt = false;
			saveFileDialog.Title = Localizer2.GetLocalizedString("170");
			saveFileDialog.Filter = AppHelpers.GetShapefileFilter(true);
			string sourcePath;
			if (sourceLayer is PcswmmVectorLayer)
			{
				sourcePath = Path.ChangeExtension(((TGIS_Layer)sourceLayer).Path, ".shp");
			}
			else
			{
				sourcePath = VectorLayerExtensions.GetLayerSourcePath(sourceLayer, true);
			}
			if (!string.IsNullOrEmpty(sourcePath))
			{
				saveFileDialog.InitialDirectory = Path.GetDirectoryName(sourcePath);
			}
			saveFileDialog.FileName = Path.GetFileName(AppHelpers.GetUniqueCopyPath(sourcePath));
			if (saveFileDialog.ShowDialog(AppContext.MainForm) == DialogResult.OK)
			{
				fileName = saveFileDialog.FileName;
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			saveFileDialog.Dispose();
		}
		return fileName;
	}

	private void OnOpenLayerClick(object sender, CommandEventArgs e)
	{
		ShowOpenLayerPopup();
	}

	private void OnOpenLayerPopupDisplayed(object sender, EventArgs e)
	{
		if (((NPopup)sender).HostedControl is FormOpenLayer formOpenLayer)
		{
			formOpenLayer.RefreshLayers();
		}
	}

	/// <summary>
	/// Like most handlers below, this forwards to mainForm and then calls RefreshUi. The layer
	/// tools and attribute table handlers skip the refresh.
	/// </summary>
	private void OnLayerInfoClick(object sender, CommandEventArgs e)
	{
		mainForm.ShowLayerInfo(mainForm.GetCurrentLayer());
		mainForm.RefreshUi();
	}

	private void OnSaveLayerAsClick(object sender, CommandEventArgs e)
	{
		mainForm.SaveLayerAs(mainForm.GetCurrentLayer(), mainForm.exportSelectedOnly);
		mainForm.RefreshUi();
	}

	private void OnAddLayerClick(object sender, CommandEventArgs e)
	{
		mainForm.AddNewLayer();
		mainForm.RefreshUi();
	}

	private void OnDeleteLayerClick(object sender, CommandEventArgs e)
	{
		mainForm.DeleteLayer();
		mainForm.RefreshUi();
	}

	private void OnLayerToolsClick(object sender, CommandEventArgs e)
	{
		mainForm.ShowLayerTools();
	}

	private void OnGeoreferenceClick(object sender, CommandEventArgs e)
	{
		mainForm.ShowDialogForm<FormGeoreference>();
		mainForm.RefreshUi();
	}

	private void OnAttributeTableClick(object sender, CommandEventArgs e)
	{
		mainForm.OpenAttributeTable(false, null);
	}
}
