/*
 * Handles the main form's map-editing interaction: dispatching mouse-up events on the viewer,
 * rectangle and click selection, creating and finishing shapes with snapping, undoing node moves,
 * tracking a history of visible extents, building the layer-type context menu and formatting
 * length and area labels. tgis_ViewerWnd_0_MouseUp is the central entry point, and which MapPanel
 * command is checked decides the route: left clicks go on to HandleSplitPointClick,
 * HandleEditClick, HandleSnapEditClick, PushVisibleExtentToHistory or FinishDrawing. These methods
 * share form state such as IsDirty, IsDraggingShape, IsPointerPressed, tgis_LayerVector_0 and the
 * viewer's Tag, which the mouse-up handler's finally block partly resets after every release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Builds "label: value suffix" text for a shape's length. The helper reports whether the
	/// length is already metric; if not, and a SWMM project is open, the project's map units pick
	/// the suffix, and const_1 is treated as metric. A metric length in a US-unit SWMM project is
	/// then scaled and given another suffix, and the result is rounded to two decimals and padded
	/// with two trailing spaces.
	/// </summary>
	private string FormatLengthLabel(TGIS_Shape shape)
	{
		string text = AppConstants.DescriptionLabel + AppConstants.ColonSeparator();
		string arg = string.Empty;
		bool isMetric;
		double length = AppHelpers.GetShapeLength(shape, out isMetric);
		if (isMetric)
		{
			arg = AppConstants.ApplyLabel;
		}
		else if (IsSwmmEngine() && GetProject() != null)
		{
			switch (GetProject().MapDimension.Units)
			{
			case FieldCatalog.MapUnitKind.const_0:
				arg = AppConstants.CancelLabel;
				break;
			case FieldCatalog.MapUnitKind.const_1:
				arg = AppConstants.ApplyLabel;
				isMetric = true;
				break;
			case FieldCatalog.MapUnitKind.const_2:
				arg = AppConstants.DeleteConfirmMessage;
				break;
			}
		}
		if (isMetric && IsSwmmEngine() && GetProject().UnitSystem == FieldCatalog.GEnum1.US)
		{
			arg = AppConstants.CancelLabel;
			// Worked example: a length of 10 becomes 32.8084 and is shown as 32.81.
			length *= 3.28084;
		}
		return string.Format("{0}{1}{2}{3}  ", text, Math.Round(length, 2), AppConstants.WordSpacing(), arg);
	}

	/// <summary>
	/// Follows the same suffix and metric rules as FormatLengthLabel, but for area and with its own
	/// suffix constants; no word spacing is inserted between the value and the suffix.
	/// </summary>
	private string FormatAreaLabel(TGIS_Shape shape)
	{
		string text = AppConstants.NameLabel + AppConstants.ColonSeparator();
		string arg = string.Empty;
		bool isMetric;
		double area = AppHelpers.GetShapeArea(shape, out isMetric);
		if (isMetric)
		{
			arg = AppConstants.NoLabel;
		}
		else if (IsSwmmEngine() && GetProject() != null)
		{
			switch (GetProject().MapDimension.Units)
			{
			case FieldCatalog.MapUnitKind.const_0:
				arg = AppConstants.YesLabel;
				break;
			case FieldCatalog.MapUnitKind.const_1:
				arg = AppConstants.NoLabel;
				isMetric = true;
				break;
			case FieldCatalog.MapUnitKind.const_2:
				arg = AppConstants.DeleteConfirmMessage;
				break;
			}
		}
		if (isMetric && IsSwmmEngine() && GetProject().UnitSystem == FieldCatalog.GEnum1.US)
		{
			arg = AppConstants.SaveFailedMessage;
			// Worked example: an area of 10000 becomes 2.47105 and is shown as 2.47.
			area *= 0.000247105;
		}
		return string.Format("{0}{1}{2}  ", text, Math.Round(area, 2), arg);
	}

	internal void SetProgressStatus(string text, Color color)
	{
		staProgress.Text = text;
		staProgress.BackColor = color;
		// Forces an immediate repaint so the new status shows even while the UI thread stays busy
		// and cannot pump paint messages.
		statusBar.Refresh();
	}

	/// <summary>
	/// Picks a pixel layer through three fallbacks in order: the transect manager's DEM layer when
	/// transects are enabled, then the current layer if it is a grid, then the first grid layer in
	/// viewer order. Returns null when none applies.
	/// </summary>
	internal TGIS_LayerPixel GetActivePixelLayer()
	{
		TGIS_LayerPixel pixelLayer = null;
		if (GetTransectManager().Enabled)
		{
			try
			{
				if (!string.IsNullOrEmpty(GetTransectManager().DemLayerName))
				{
					pixelLayer = (TGIS_LayerPixel)tgis_ViewerWnd_0.Get(GetTransectManager().DemLayerName);
				}
			}
			catch
			{
				// If the named lookup or the cast throws, the null result lets the later fallbacks
				// run instead of failing.
				pixelLayer = null;
			}
		}
		if (pixelLayer == null && TransectManager2.IsGridLayer(GetCurrentLayer()))
		{
			pixelLayer = (TGIS_LayerPixel)GetCurrentLayer();
		}
		if (pixelLayer == null)
		{
			int i = 0;
			while (i < tgis_ViewerWnd_0.Items.Count)
			{
				if (TransectManager2.IsGridLayer((TGIS_Layer)tgis_ViewerWnd_0.Items[i]))
				{
					pixelLayer = (TGIS_LayerPixel)tgis_ViewerWnd_0.Items[i];
					break;
				}
				i++;
			}
		}
		return pixelLayer;
	}

	/// <summary>
	/// Ctrl alone, Shift+Ctrl or Ctrl+Alt keeps the existing selection; Alt alone or Ctrl+Alt
	/// selects across every layer. Any other modifier state, such as Shift alone, does neither. The
	/// rectangle runs from LastScreenPoint (the press position) to endPoint in map coordinates.
	/// </summary>
	private void SelectByRectangle(System.Drawing.Point endPoint)
	{
		CompoundExtentArgs args = default(CompoundExtentArgs);
		args.MainForm = this;
		bool keepSelection = false;
		bool allLayers = false;
		if (Control.ModifierKeys == Keys.Control)
		{
			keepSelection = true;
		}
		else if (Control.ModifierKeys == Keys.Alt)
		{
			allLayers = true;
		}
		else if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
		{
			keepSelection = true;
		}
		else if (Control.ModifierKeys == (Keys.Control | Keys.Alt))
		{
			keepSelection = true;
			allLayers = true;
		}
		// The pending flag and the viewer tag are cleared before the early return, so rectangle
		// mode ends even when nothing can be selected.
		IsSelectionPending = false;
		ViewerExtensions.ClearViewerTag(tgis_ViewerWnd_0);
		if (!allLayers)
		{
			// This check applies only to single-layer selection; a null or pixel current layer
			// just repaints and stops.
			if (GetCurrentLayer() == null || GetCurrentLayer() is TGIS_LayerPixel)
			{
				tgis_ViewerWnd_0.Refresh();
				return;
			}
		}
		if (!keepSelection)
		{
			for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
			{
				TGIS_LayerVector vectorLayer = tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
				if (vectorLayer != null)
				{
					vectorLayer.DeselectAll();
				}
				else
				{
					TGIS_LayerCompoundVector compoundLayer = tgis_ViewerWnd_0.Items[i] as TGIS_LayerCompoundVector;
					if (compoundLayer != null)
					{
						VectorLayerExtensions.DeselectAllSubLayers(compoundLayer);
					}
				}
			}
		}
		TGIS_Point startMapPoint = tgis_ViewerWnd_0.ScreenToMap(LastScreenPoint);
		TGIS_Point endMapPoint = tgis_ViewerWnd_0.ScreenToMap(endPoint);
		args.tgis_Extent_0 = default(TGIS_Extent);
		// Normalises the corners so that Min is at most Max; for example, a drag from X=50 to X=20
		// gives XMin 20 and XMax 50.
		if (startMapPoint.X > endMapPoint.X)
		{
			args.tgis_Extent_0.XMax = startMapPoint.X;
			args.tgis_Extent_0.XMin = endMapPoint.X;
		}
		else
		{
			args.tgis_Extent_0.XMin = startMapPoint.X;
			args.tgis_Extent_0.XMax = endMapPoint.X;
		}
		if (startMapPoint.Y > endMapPoint.Y)
		{
			args.tgis_Extent_0.YMax = startMapPoint.Y;
			args.tgis_Extent_0.YMin = endMapPoint.Y;
		}
		else
		{
			args.tgis_Extent_0.YMin = startMapPoint.Y;
			args.tgis_Extent_0.YMax = endMapPoint.Y;
		}
		if (allLayers)
		{
			for (int j = 0; j < tgis_ViewerWnd_0.Items.Count; j++)
			{
				TGIS_LayerVector vectorLayer = tgis_ViewerWnd_0.Items[j] as TGIS_LayerVector;
				if (vectorLayer != null)
				{
					SelectShapesInExtent(vectorLayer, args.tgis_Extent_0);
				}
				else
				{
					TGIS_LayerCompoundVector compoundLayer = tgis_ViewerWnd_0.Items[j] as TGIS_LayerCompoundVector;
					if (compoundLayer != null)
					{
						// Compound layers go through ExtendLayerExtents rather than per-shape
						// selection.
						ExtendLayerExtents(compoundLayer, ref args);
					}
				}
			}
		}
		else
		{
			TGIS_LayerVector currentVectorLayer = GetCurrentLayer() as TGIS_LayerVector;
			if (currentVectorLayer != null)
			{
				SelectShapesInExtent(currentVectorLayer, args.tgis_Extent_0);
			}
			else
			{
				TGIS_LayerCompoundVector currentCompoundLayer = GetCurrentLayer() as TGIS_LayerCompoundVector;
				if (currentCompoundLayer != null)
				{
					ExtendLayerExtents(currentCompoundLayer, ref args);
				}
			}
		}
		// The attributes, the table and the viewer are refreshed once, after all layers are
		// processed.
		RefreshAttributesAsync();
		GIStable.RefreshIfSelected();
		tgis_ViewerWnd_0.Refresh();
	}

	/// <summary>
	/// Skips inactive layers and those for which ContainsLayerName is true. When the layer's
	/// coordinate system differs from the viewer's, the extent is converted into the layer's system
	/// first. Exceptions go only to the console, so a failure on one layer does not stop the layer
	/// loop in SelectByRectangle.
	/// </summary>
	private void SelectShapesInExtent(TGIS_LayerVector layer, TGIS_Extent extent)
	{
		try
		{
			if (layer == null)
			{
				return;
			}
			if (layer.Active && !ContainsLayerName(layer.Name))
			{
				if (!layer.CS.Equals(tgis_ViewerWnd_0.CS))
				{
					extent = layer.CS.ExtentFromCS(tgis_ViewerWnd_0.CS, extent);
				}
				List<long> list;
				// Layers with more than one params entry are queried through their params rather
				// than by plain extent.
				if (layer.ParamsList.Count > 1)
				{
					list = VectorLayerExtensions.GetShapeIdsFromParams(layer, extent);
				}
				else
				{
					list = VectorLayerExtensions.GetShapeIdsInExtent(layer, extent);
				}
				VectorLayerExtensions.SetShapesSelected(layer, list, true);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// A pending rectangle selection takes priority and completes at the release position. If the
	/// pointer is still flagged as pressed after a split started under ncommand_15, only the flags
	/// are reset; otherwise the flags are reset and the shape under the click is selected.
	/// </summary>
	private void HandleSplitPointClick(TGIS_Point mapPoint, MouseEventArgs mouseArgs)
	{
		if (IsSelectionPending)
		{
			SelectByRectangle(new System.Drawing.Point(mouseArgs.X, mouseArgs.Y));
			return;
		}
		if (IsPointerPressed && _isSplitStarted && MapPanel.ncommand_15.Checked)
		{
			_isSplitStarted = false;
			IsDraggingShape = false;
			return;
		}
		_isSplitStarted = false;
		IsDraggingShape = false;
		SelectShapeAtClick(mapPoint);
	}

	/// <summary>
	/// Checks handlers in a fixed order: a VideoRegionEditor on the viewer Tag, then
	/// MapPanel.method_14 forwarding, then the busy or double-click state, then georeferencing,
	/// which forces Select mode. Only after those does it fall through to per-button handling.
	/// </summary>
	internal void tgis_ViewerWnd_0_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			VideoRegionEditor regionEditor = tgis_ViewerWnd_0.Tag as VideoRegionEditor;
			if (regionEditor != null)
			{
				regionEditor.OnMouseUp();
			}
			else if (MapPanel.method_14())
			{
				if (e.Button == MouseButtons.Left)
				{
					MapPanel.ForwardPointerUp(e.Location);
				}
			}
			else if (IsBusy || IsDoubleClicking)
			{
				IsPointerPressed = false;
				IsDraggingShape = false;
				if (IsDoubleClicking)
				{
					IsDoubleClicking = false;
					if (MapPanel.method_20())
					{
						MapPanel.RefreshPendingEdit(new System.Drawing.Point(e.X, e.Y));
					}
				}
			}
			else if (HasGeoreferenceOwner())
			{
				if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Select)
				{
					tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
				}
			}
			else
			{
				TGIS_Point mapPoint = tgis_ViewerWnd_0.ScreenToMap(new System.Drawing.Point(e.X, e.Y));
				IsPointerPressed = false;
				if (e.Button == MouseButtons.Middle)
				{
					// A middle-button release restores left as the mode button and GetViewerMode's
					// mode. It returns before RefreshCurrentView, although the finally block still
					// runs.
					tgis_ViewerWnd_0.ModeMouseButton = MouseButtons.Left;
					tgis_ViewerWnd_0.Mode = GetViewerMode();
					return;
				}
				else if (e.Button == MouseButtons.Right)
				{
					if (MapPanel.ncommand_15.Checked)
					{
						// In Edit mode, when method_63 is true, the right-click is left to the
						// editor and no menu is shown.
						if (MapPanel.method_63() && tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Edit)
						{
							return;
						}
						TooltipHelper.ShowMenuAt(Control.MousePosition);
					}
				}
				else if (e.Button == MouseButtons.Left)
				{
					if (MapPanel.ncommand_15.Checked || MapPanel.ncommand_37.Checked)
					{
						if (tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Drag)
						{
							tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
							// A release within 3 pixels of the press on both axes counts as a
							// click. A press at (100,100) and a release at (102,98) selects; a
							// release at (103,100) is treated as a drag and selects nothing.
							if (Math.Abs(e.X - LastScreenPoint.X) < 3 && Math.Abs(e.Y - LastScreenPoint.Y) < 3)
							{
								HandleSplitPointClick(mapPoint, e);
							}
						}
						else if (!IsDoubleClicking)
						{
							HandleSplitPointClick(mapPoint, e);
						}
					}
					else if (MapPanel.ncommand_16.Checked)
					{
						// The edit click order matters: SaveDraggedPointPositions runs before the edit is
						// applied, and the viewer is then kept in Edit mode.
						if (MapPanel.method_15())
						{
							SaveDraggedPointPositions(mapPoint);
							HandleEditClick(ref mapPoint);
							if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Edit)
							{
								tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
							}
							MapPanel.UpdateCommandStates2();
						}
						else if (MapPanel.method_24() == MapControl.EditModes.Split)
						{
							HandleSplitPointClick(mapPoint, e);
						}
						else if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Drag)
						{
							tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Drag;
						}
					}
					else if (MapPanel.ncommand_17.Checked)
					{
						SaveDraggedPointPositions(mapPoint);
						HandleSnapEditClick(ref mapPoint);
						MapPanel.UpdateCommandStates2();
					}
					else if (MapPanel.ncommand_18.Checked)
					{
						// Under ncommand_18, the extent reached after the drag is recorded for
						// back and forward navigation.
						PushVisibleExtentToHistory(tgis_ViewerWnd_0.VisibleExtent);
					}
					else if (MapPanel.ncommand_21.Checked)
					{
						FinishDrawing(ref mapPoint);
						tgis_ViewerWnd_0.InvalidateTopmost();
					}
				}
				RefreshCurrentView();
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			IsDoubleClicking = false;
			IsDraggingShape = false;
			if (tgis_ViewerWnd_0.Tag == ShapeDragHandler)
			{
				tgis_ViewerWnd_0.Tag = null;
			}
		}
	}

	/// <summary>
	/// Clears the submenu first so that repeated openings do not accumulate entries. Extended layer
	/// types get the length group, enabled types get the area group, and SWMM layers of type 0 or
	/// subcatchment layers get a single default entry.
	/// </summary>
	internal void PopulateContextMenu(NCommand parentCommand)
	{
		((CollectionBase)parentCommand.Commands).Clear();
		if (GetCurrentLayer() != null && (IsSwmmEngine() || IsEpanetEngine()))
		{
			int layerType = GetLayerTypeIndex(GetCurrentLayer());
			if (IsLayerTypeExtended(layerType))
			{
				AddLengthUnitCommands(parentCommand, layerType);
				return;
			}
			if (IsLayerTypeEnabled(layerType))
			{
				AddAreaUnitCommands(parentCommand, layerType);
				return;
			}
			if (IsSwmmEngine() && ((layerType == 0) || GetRunoffSettings().IsSubcatchmentLayer(GetCurrentLayer())))
			{
				AddDefaultContextCommand(parentCommand, layerType);
			}
		}
	}

	/// <summary>
	/// RunCommandFromTag reads the Tag: -1 with savedLayerName as text for layer type 0, otherwise
	/// 0 with a localized label.
	/// </summary>
	private void AddDefaultContextCommand(NCommand parentCommand, int layerType)
	{
		NCommand command = new NCommand();
		command.Click += new CommandEventHandler(RunCommandFromTag);
		parentCommand.Commands.Add(command);
		if (layerType == 0)
		{
			command.Properties.Text = ArmLayerController.savedLayerName;
			command.Properties.Tag = -1;
			return;
		}
		command.Properties.Text = Localizer2.GetLocalizedString("9614");
		command.Properties.Tag = 0;
	}

	/// <summary>
	/// Adds one command for each type index in the engine's range (0..2 or 1..4), skipping the
	/// layer's current type. The labels array is indexed by the same number, so it must hold at
	/// least last+1 entries. For example, layerType 2 outside EPANET yields commands 1, 3 and 4.
	/// </summary>
	private void AddAreaUnitCommands(NCommand parentCommand, int layerType)
	{
		int first;
		int last;
		string[] labels;
		if (IsEpanetEngine())
		{
			first = 0;
			last = 2;
			labels = ModelConstants.InletLabelList();
		}
		else
		{
			first = 1;
			last = 4;
			labels = AppConstants.DisplayLabels();
		}
		for (int i = first; i <= last; i++)
		{
			if (layerType != i)
			{
				NCommand command = new NCommand();
				command.Properties.Tag = i;
				command.Properties.Text = labels[i];
				command.Click += new CommandEventHandler(RunCommandFromTag);
				parentCommand.Commands.Add(command);
			}
		}
	}

	/// <summary>
	/// Works like AddAreaUnitCommands, over 3..5 or 5..9; for example, layerType 7 outside EPANET
	/// yields 5, 6, 8 and 9.
	/// </summary>
	private void AddLengthUnitCommands(NCommand parentCommand, int layerType)
	{
		int first;
		int last;
		string[] labels;
		if (IsEpanetEngine())
		{
			first = 3;
			last = 5;
			labels = ModelConstants.InletLabelList();
		}
		else
		{
			first = 5;
			last = 9;
			labels = AppConstants.DisplayLabels();
		}
		for (int i = first; i <= last; i++)
		{
			if (layerType != i)
			{
				NCommand command = new NCommand();
				command.Properties.Tag = i;
				command.Properties.Text = labels[i];
				command.Click += new CommandEventHandler(RunCommandFromTag);
				parentCommand.Commands.Add(command);
			}
		}
	}

	public bool IsSplitEditActive
	{
		get
		{
			return IsAwaitingSecondClick;
		}
	}

	/// <summary>
	/// The flag is cleared first. For any mode other than Split, EndShapeEdit must succeed or the
	/// method returns with the mode unchanged; on success the viewer drags with the select cursor.
	/// Measure mode is switched off and its layer cleaned up before MapPanel changes mode.
	/// </summary>
	internal void SetEditMode(MapControl.EditModes editMode)
	{
		IsAwaitingSecondClick = false;
		if (editMode != MapControl.EditModes.Split)
		{
			if (!EndShapeEdit())
			{
				return;
			}
			IsAwaitingSecondClick = true;
			tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Drag;
			tgis_ViewerWnd_0.CursorForDrag = tgis_ViewerWnd_0.CursorForSelect;
		}
		if (MapPanel.ncommand_37.Checked)
		{
			ToggleMeasureMode(false);
		}
		CleanupMeasureLayer();
		MapPanel.ChangeEditMode(editMode);
	}

	/// <summary>
	/// Opens the dialog only for exactly one selected shape with at least two parts; the using
	/// block disposes the modal form when it closes.
	/// </summary>
	internal void ShowEditPartsDialog()
	{
		try
		{
			TGIS_LayerVector layer = GetCurrentVectorLayer();
			if (!tgis_ViewerWnd_0.IsEmpty && layer != null)
			{
				TGIS_Shape shape;
				if (!AppHelpers.TryGetSingleSelectedShape(layer, out shape))
				{
					return;
				}
				if (shape.GetNumParts() >= 2)
				{
					using (FormEditParts formEditParts = new FormEditParts(this))
					{
						formEditParts.ShowDialog();
					}
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// The guards short-circuit, so the stack is popped only when ncommand_16 is checked and the
	/// stack is non-empty. The popped entry stays in gclass57_0 and is consumed even if its layer
	/// or shape is no longer found. On success the commands ncommand_46 and ncommand_45 are enabled
	/// and disabled.
	/// </summary>
	internal void UndoLastEdit()
	{
		TGIS_LayerVector layer;
		if (!MapPanel.ncommand_16.Checked ||
			_undoStack.Count <= 0 ||
			(gclass57_0 = _undoStack.Pop()) == null ||
			(layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(gclass57_0.Name))
			== null)
		{
			return;
		}
		TGIS_Shape shape = layer.GetShape(gclass57_0.Id);
		if (shape == null)
		{
			return;
		}
		RestoreShapeFromHistory(shape, gclass57_0.tgis_Point_0);
		RefreshAttributesAsync();
		IsSelectionCleared = false;
		IsGeometryChanged = true;
		MapPanel.ncommand_46.Enabled = true;
		MapPanel.ncommand_45.Enabled = false;
	}

	/// <summary>
	/// Mirrors UndoLastEdit's first two guards.
	/// </summary>
	internal bool CanUndoEdit()
	{
		if (MapPanel.ncommand_16.Checked)
		{
			return _undoStack.Count > 0;
		}
		return false;
	}

	internal void ClearUndoStack()
	{
		_undoStack.Clear();
	}

	/// <summary>
	/// Rebuilds the shape as one part holding one point, with Lock and Unlock bracketing the
	/// changes. Connected links are updated and the viewer refreshed only when the project has a
	/// node named like the shape.
	/// </summary>
	private void RestoreShapeFromHistory(TGIS_Shape shape, TGIS_Point point)
	{
		if (shape == null)
		{
			return;
		}
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		shape.AddPoint(point);
		shape.Unlock();
		TNode node = GetProject().GetNodeById(ShapeExtensions.GetName(shape));
		if (node == null)
		{
			return;
		}
		ShapeMeasures.UpdateConnectedLinks(node, shape);
		RefreshViewer();
	}

	/// <summary>
	/// Under ncommand_17 the edited shape is deleted outright; otherwise every editor step is
	/// undone and the edit is then ended.
	/// </summary>
	internal void UndoEditStep()
	{
		if (tgis_ViewerWnd_0.Editor != null && tgis_ViewerWnd_0.Editor.CurrentShape != null)
		{
			if (MapPanel.ncommand_17.Checked)
			{
				DeleteCurrentShape();
				return;
			}
			else
			{
				while (tgis_ViewerWnd_0.Editor.CanUndo)
				{
					tgis_ViewerWnd_0.Editor.Undo();
				}
			}
			EndShapeEdit();
		}
	}

	/// <summary>
	/// Clears the target layer and marks the form dirty; the current vector layer is captured again
	/// only if it is still a vector layer.
	/// </summary>
	private void DeleteCurrentShape()
	{
		tgis_ViewerWnd_0.Editor.DeleteShape();
		tgis_ViewerWnd_0.Editor.EndEdit();
		tgis_LayerVector_0 = null;
		RefreshAttributesAsync();
		if (GetCurrentLayer() is TGIS_LayerVector)
		{
			CaptureVectorLayer();
		}
		IsDirty = true;
	}

	/// <summary>
	/// At index 0 the history restarts as [tgis_Extent_0, extent]. Otherwise, entries after the
	/// index are dropped, and the extent is appended unless it equals the last entry. For example,
	/// [A,B,C] at index 1 plus D gives [A,B,D] at index 2, while the same list plus B at index 1
	/// gives [A,B] at index 1.
	/// </summary>
	internal void PushVisibleExtentToHistory(TGIS_Extent extent)
	{
		bool isSame = false;
		if (ExtentHistoryIndex == 0)
		{
			ExtentHistory.Clear();
		}
		if (ExtentHistory.Count == 0)
		{
			ExtentHistory.Add(tgis_Extent_0);
			ExtentHistory.Add(extent);
		}
		else
		{
			for (int i = ExtentHistory.Count - 1; i > ExtentHistoryIndex; i--)
			{
				ExtentHistory.RemoveAt(i);
			}
			int lastIndex = ExtentHistory.Count - 1;
			if (lastIndex >= 0 && TGIS_Utils.GisIsSameExtent(ExtentHistory[lastIndex], extent))
			{
				isSame = true;
			}
			if (!isSame)
			{
				ExtentHistory.Add(extent);
			}
		}
		ExtentHistoryIndex = ExtentHistory.Count - 1;
		MapPanel.RefreshCommandStatesFromForm();
	}

	/// <summary>
	/// Does nothing for excluded layers or while either realtime manager check is true. On point
	/// layers under ncommand_16, a drag moves the selection from tgis_Point_0 to the click and any
	/// other click selects. On other layers, a clean state with no target layer begins a shape, and
	/// a dirty state finishes the shape at the click.
	/// </summary>
	private void HandleEditClick(ref TGIS_Point point)
	{
		TGIS_LayerVector layer = GetCurrentVectorLayer();
		if (layer == null || ContainsLayerName(GetCurrentLayer().Name))
		{
			return;
		}
		if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
		{
			if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point) && MapPanel.ncommand_16.Checked)
			{
				if (IsDraggingShape)
				{
					ShapeDragHandler.MoveSelection(tgis_Point_0, point);
					// Topmost layers repaint only their overlay; others invalidate the whole map.
					if (layer.IsTopmost)
					{
						tgis_ViewerWnd_0.ControlUpdateTopmost();
					}
					else
					{
						ViewerExtensions.InvalidateMapSafe(tgis_ViewerWnd_0);
					}
					RefreshAttributesAsync();
				}
				else
				{
					SelectShapeAtPoint(layer, point);
				}
			}
			else if (!IsDirty)
			{
				if (tgis_LayerVector_0 == null)
				{
					BeginNewShape(layer, point);
				}
			}
			else
			{
				TGIS_Shape shape = FindShapeAt(layer, point);
				FinishCurrentShape(shape);
			}
		}
	}

	/// <summary>
	/// Clicking the polygon that is currently being edited keeps its selection. Otherwise all
	/// shapes are deselected, and a null hit shows empty fields.
	/// </summary>
	private void SelectShapeAtPoint(TGIS_LayerVector layer, TGIS_Point point)
	{
		TGIS_Shape shape = FindShapeAt(layer, point);
		if (shape is TGIS_ShapePolygon && shape == tgis_ViewerWnd_0.Editor.CurrentShape)
		{
			return;
		}
		layer.DeselectAll();
		if (shape != null)
		{
			ShapeExtensions.Select(shape);
		}
		attrCtrl.ShowShapeFields(shape);
	}

	/// <summary>
	/// On arc layers a nearby vertex is removed first, and for known layer names the click may
	/// close the shape. On polygon layers with a PolygonVolumeTool on Tag, the tool tries to pick a
	/// polygon.
	/// </summary>
	private void BeginNewShape(TGIS_LayerVector layer, TGIS_Point point)
	{
		if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
		{
			RemoveNearbyVertex(point);
			if (IsKnownLayerName(layer.Name))
			{
				AddPointToShape(point);
			}
		}
		else if (layer.DefaultShapeType == TGIS_ShapeType.Polygon && tgis_ViewerWnd_0.Tag is PolygonVolumeTool volumeTool)
		{
			volumeTool.TryPickPolygon();
		}
		if (HasResults && GetMeshBuilder().bool_4 && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, GetMeshBuilder().string_61))
		{
			TGIS_Shape shape = tgis_ViewerWnd_0.Editor.CurrentShape as TGIS_Shape;
			if (shape != null)
			{
				attrCtrl.ShowShapeFields(shape);
			}
		}
	}

	/// <summary>
	/// Closing is attempted only when the editor sits on the first or last vertex; with 5 points,
	/// that means PointPos 0 or 4. A one-point shape takes the first branch.
	/// </summary>
	private void AddPointToShape(TGIS_Point point)
	{
		TGIS_Shape shape = (TGIS_Shape)tgis_ViewerWnd_0.Editor.CurrentShape;
		if (shape == null)
		{
			return;
		}
		int numPoints = shape.GetNumPoints();
		if (tgis_ViewerWnd_0.Editor.PointPos == 0)
		{
			TryCloseShapeAtEnd(shape, point, 0);
		}
		else if (tgis_ViewerWnd_0.Editor.PointPos == numPoints - 1)
		{
			TryCloseShapeAtEnd(shape, point, numPoints - 1);
		}
	}

	/// <summary>
	/// Applies only when the click lies within method_332 of the end vertex of part 0. An existing
	/// shape near the click ends the edit; otherwise the edit ends only if a new point shape is
	/// created, which needs Shift or Ctrl.
	/// </summary>
	private void TryCloseShapeAtEnd(TGIS_Shape shape, TGIS_Point point, int pointIndex)
	{
		if (TGIS_Utils.GisPoint2Point(shape.GetPoint(0, pointIndex), point) < MapPanel.method_332())
		{
			TGIS_Shape foundShape;
			if (new ShapeFinder(null).FindNearestCentroid(point, out foundShape))
			{
				EndShapeEdit();
				return;
			}
			TGIS_Shape newShape;
			CreateShapeAtPoint(point, out newShape);
			if (newShape != null)
			{
				EndShapeEdit();
			}
		}
	}

	/// <summary>
	/// A null shape returns early and leaves IsDirty set, so the next click tries again.
	/// </summary>
	private void FinishCurrentShape(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		ShapeEditor.CommitShape(shape);
		IsDirty = false;
		tgis_LayerVector_0 = null;
		ResetViewer();
		ShapeExtensions.Select(shape);
		attrCtrl.ShowShapeFields(shape);
	}

	private void HandleSnapEditClick(ref TGIS_Point point)
	{
		TGIS_Shape shape = null;
		// Captured before any change, so that a viewer that was empty before the first shape is
		// repositioned and zoomed to that shape.
		bool wasEmpty = tgis_ViewerWnd_0.IsEmpty;
		TGIS_LayerVector layer = GetCurrentVectorLayer();
		if (layer == null || ContainsLayerName(GetCurrentLayer().Name))
		{
			return;
		}
		if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
		{
			bool isKnownLayer = IsKnownLayerName(layer.Name);
			if (IsDirty && tgis_LayerVector_0 != null)
			{
				bool canFinish = true;
				VectorLayerExtensions.EnsureVisibleExtent(layer);
				// Known arc layers must end on a shape near the click, either found or newly
				// created; if neither is found, a message is shown and finishing is blocked. When
				// one is found, the endpoint moves to its reference point.
				if (isKnownLayer && layer.DefaultShapeType == TGIS_ShapeType.Arc)
				{
					new ShapeFinder(null).FindNearestCentroid(point, out shape);
					if (shape == null)
					{
						CreateShapeAtPoint(point, out shape);
					}
					if (shape == null)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("658") + "\r\n\r\n" + Localizer2.GetLocalizedString("4785"), MessageBoxIcon.Hand);
						canFinish = false;
					}
					else
					{
						point = ShapeExtensions.GetReferencePoint(shape, false);
					}
				}
				if (canFinish && tgis_LayerVector_0 == layer)
				{
					IsDirty = false;
					// On point layers, clicking an existing shape completes it as an edited shape
					// instead of creating a new one.
					if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point) && new ShapeFinder(layer).Find(point, out shape))
					{
						CompleteEditedShape(shape);
						return;
					}
					MapPanel.CreateShapeAtPoint(tgis_LayerVector_0, point);
					attrCtrl.ShowShapeFields(null);
					tgis_LayerVector_0.DeselectAll();
					tgis_LayerVector_0 = null;
					shape = (TGIS_Shape)tgis_ViewerWnd_0.Editor.CurrentShape;
					if (shape != null)
					{
						ShapeExtensions.Select(shape);
						// Point shapes end their edit at once and get a link built from them.
						if (layer.DefaultShapeType == TGIS_ShapeType.Point || (IsKindFourLayer(shape.Layer.Name) && shape.ShapeType == TGIS_ShapeType.Point))
						{
							EndShapeEdit();
							CreateLinkFromShape(shape);
							PendingSelectionKey = ShapeExtensions.GetName(shape);
							LastFileName = AppConstants.SaveMenuLabel;
						}
						TGIS_Extent extent = VectorLayerExtensions.PadExtentByLayerMargin(layer, shape.Extent);
						if (layer.CS != null && CoordinateHelper.IsProjectedOrGeographic(layer.CS) && !layer.CS.IsSame(tgis_ViewerWnd_0.CS))
						{
							extent = layer.CS.ExtentToCS(tgis_ViewerWnd_0.CS, extent);
						}
						// The view moves only when it is empty or does not overlap the padded
						// shape extent, so visible shapes do not cause jumps.
						if (CoordinateHelper.IsEmptyExtent(tgis_ViewerWnd_0.VisibleExtent) || !TGIS_Utils.GisIsCommonExtent(tgis_ViewerWnd_0.VisibleExtent, extent))
						{
							tgis_ViewerWnd_0.VisibleExtent = extent;
						}
					}
				}
				if (wasEmpty)
				{
					tgis_ViewerWnd_0.Reposition();
					if (shape != null && !CoordinateHelper.IsEmptyExtent(shape.Extent))
					{
						tgis_ViewerWnd_0.VisibleExtent = shape.Extent;
					}
				}
			}
			else
			{
				BeginNewShape(layer, point);
			}
			GIStable.RefreshIfSelected();
		}
	}

	/// <summary>
	/// Marks the form dirty, selects only this shape and stores its name as PendingSelectionKey.
	/// </summary>
	private void CompleteEditedShape(TGIS_Shape shape)
	{
		CreateLinkFromShape(shape);
		IsDirty = true;
		shape.Layer.DeselectAll();
		ShapeExtensions.Select(shape);
		PendingSelectionKey = ShapeExtensions.GetName(shape);
		LastFileName = AppConstants.SaveMenuLabel;
		RefreshAttributesAsync();
	}

	/// <summary>
	/// Returns the absolute snap margin; for example, -8 becomes 8.
	/// </summary>
	private int GetSnapMargin()
	{
		return Math.Max(tgis_ViewerWnd_0.Editor.SnapMargin, -tgis_ViewerWnd_0.Editor.SnapMargin);
	}

	/// <summary>
	/// Creates a shape only when exactly Shift or exactly Ctrl is held; in every other case shape
	/// stays null. The point is snapped, converted when the layer needs reprojection, then created
	/// and processed.
	/// </summary>
	private void CreateShapeAtPoint(TGIS_Point point, out TGIS_Shape shape)
	{
		shape = null;
		if (Control.ModifierKeys == Keys.Shift || Control.ModifierKeys == Keys.Control)
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
			if (layer == null)
			{
				return;
			}
			SnapPointToLayer(ref point);
			if (VectorLayerExtensions.IsReprojectionNeeded(layer) && layer.CS != null)
			{
				point = layer.CS.FromCS(tgis_ViewerWnd_0.CS, point);
			}
			shape = AppHelpers.CreatePointShape(layer, point);
			gclass27_0.ProcessNewShape(shape, true, null, null);
		}
	}

	/// <summary>
	/// Active only under ncommand_17 or ncommand_16 with a vector snap layer. A successful snap
	/// replaces the point; otherwise method_293 adjusts it in place.
	/// </summary>
	internal void SnapPointToLayer(ref TGIS_Point point)
	{
		if (MapPanel.ncommand_17.Checked || MapPanel.ncommand_16.Checked)
		{
			TGIS_LayerVector snapLayer = tgis_ViewerWnd_0.Editor.SnapLayer as TGIS_LayerVector;
			if (snapLayer != null)
			{
				int margin = GetSnapMargin();
				bool snapped;
				TGIS_Point snappedPoint = MapPanel.method_292(snapLayer, point, margin, out snapped);
				if (snapped)
				{
					point = snappedPoint;
				}
				else
				{
					MapPanel.method_293(ref point);
				}
			}
		}
	}
}
