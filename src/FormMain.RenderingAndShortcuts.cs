/*
 * Gates and opens the layer restructure dialog, draws map overlays during viewer render and paint
 * events, applies the button theme across a control tree, and routes keyboard shortcuts to the
 * panel that has focus. Keys enter through ProcessShortcutKey, which sends them either to the
 * docked script editor or to one of the Delete, Ctrl, Alt, Escape or Enter handlers. Each handler
 * picks its action by checking which panel has focus or whose tab is selected. Overlay drawing can
 * also be extended by an object stored in the viewer's Tag, which receives the renderer or the
 * paint Graphics.
 */
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Runs a chain of guards, and any one of them can cancel silently or after a prompt: an
	/// unfinished edit, a File GeoDatabase sibling, a registered layer the user declines to unlock,
	/// unsaved changes the user declines to save, or blocked auto-save. Only after all of them does
	/// it show the modal restructure form, preset to add a new field or to edit the given one.
	/// </summary>
	internal void ShowRestructureDialog(bool addNewField, TField field = null)
	{
		try
		{
			// Because of short-circuit evaluation, EndShapeEdit runs only for a non-null,
			// non-pixel layer, and a false result aborts.
			if (GetCurrentLayer() == null || GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerPixel || !EndShapeEdit())
			{
				return;
			}
			RefreshMapState();
			TatukGIS.NDK.TGIS_LayerVector layer = null;
			if (GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector result)
			{
				layer = result;
			}
			if (layer == null)
			{
				return;
			}
			// A non-empty list means other open layers share the same database, so the operation
			// refuses to run.
			List<string> list = GetGdbSiblingLayerNames(layer);
			if (list != null && list.Count > 0)
			{
				FormMessage.ShowTextWithIcon("Restructure layer does not work on a File GeoDatabase layer \r\nif there are other layers open from the same database.\r\nPlease close the following layers and try again:\r\n\r\n" + string.Join("\r\n\t", list.ToArray()), MessageBoxIcon.Hand);
				return;
			}
			FormRestructure restrucutre = new FormRestructure(this);
			// A layer whose name is already registered must be unlocked first: only button id 1
			// continues, and it re-registers the layer with false before going on.
			if (ContainsLayerName(((TatukGIS.NDK.TGIS_Layer)layer).Name))
			{
				TaskDialog dialog = new TaskDialog(this);
				dialog.AddButtonWithDetail(1, Resources.unlock48, Localizer2.GetLocalizedString("633"), Localizer2.GetLocalizedString("634"));
				dialog.AddButtonWithDetail(2, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("635"));
				dialog.ConfigureDialogWithDetails(restrucutre.Text, string.Format(Localizer2.GetLocalizedString("636"), ((TatukGIS.NDK.TGIS_Layer)layer).Caption), null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 2);
				if (dialog.ShowDialog() != 1)
				{
					return;
				}
				RegisterLayer(layer, false);
			}
			// Pending changes must be saved before restructuring. The prompt is skipped only when
			// the SWMM or EPANET engine is active and the layer is a PcswmmVectorLayer.
			if (((TatukGIS.NDK.TGIS_Layer)layer).MustSave() && ((!IsSwmmEngine() && !IsEpanetEngine()) || !(layer is PcswmmVectorLayer)))
			{
				string text = ((TatukGIS.NDK.TGIS_Layer)layer).Caption;
				// An empty caption falls back to the layer name, so the prompt always names the
				// layer.
				if (string.IsNullOrEmpty(text))
				{
					text = ((TatukGIS.NDK.TGIS_Layer)layer).Name;
				}
				if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("638"), text), Localizer2.GetLocalizedString("639"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
				{
					return;
				}
				ProjectFile.SaveVectorLayer(layer);
				RefreshViewer();
				RefreshAttributesAsync();
			}
			if (IsAutoSaveBlocked())
			{
				return;
			}
			// The auto-save timer is stopped before the modal form opens and is not restarted in
			// this method.
			StopAutoSaveTimer();
			restrucutre.IsAddingNewField = addNewField;
			restrucutre.SelectedField = field;
			restrucutre.ShowDialog();
			// If ShowDialog throws, Dispose is skipped and the exception reaches the error dialog
			// below.
			restrucutre.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Hands each render pass's renderer to whatever object sits in the viewer's Tag, if it
	/// implements IRendererHost.
	/// </summary>
	internal void OnViewerRender(object sender, TatukGIS.NDK.TGIS_RendererEventArgs e)
	{
		try
		{
			if (((Control)tgis_ViewerWnd_0).Tag is IRendererHost rendererHost)
			{
				rendererHost.SetRenderer(e.Renderer);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Draws only for the SWMM engine and not while the left mouse button is held. The order is:
	/// outlet links of the first object-type layer, then those of the runoff layer when runoff
	/// settings are enabled and imethod_10 yields one, then inlet arrows when the sixth object-type
	/// layer is the arrow renderer's target, then mesh selections.
	/// </summary>
	private void OnRenderOverlays(object sender, TatukGIS.NDK.TGIS_RendererEventArgs e)
	{
		if (IsSwmmEngine() && Control.MouseButtons != MouseButtons.Left)
		{
			// The same variable is reused for each layer drawn; a null or inactive layer simply
			// draws nothing in DrawOutletLinks.
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)(object)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
			DrawOutletLinks(e.Renderer, layer);
			if (GetRunoffSettings().IsEnabled() && GetRunoffSettings().imethod_10(out layer))
			{
				DrawOutletLinks(e.Renderer, layer);
			}
			layer = (TatukGIS.NDK.TGIS_LayerVector)(object)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
			if (ShapeArrowRenderer.GetInstance().IsTargetObject(layer))
			{
				ShapeArrowRenderer.GetInstance().DrawInletArrows(e.Renderer);
			}
			GetMeshBuilder().PaintSelectedShapes(e.Renderer);
		}
	}

	internal void OnViewerPaint(object sender, TatukGIS.NDK.TGIS_PaintEventArgs e)
	{
		try
		{
			if (StringFormat.GenericTypographic.LineAlignment != StringAlignment.Near)
			{
				StringFormat.GenericTypographic.LineAlignment = StringAlignment.Near;
			}
			// Nothing is painted while the viewer is busy; the line alignment reset above still
			// happens first.
			if (tgis_ViewerWnd_0.IsBusy)
			{
				return;
			}
			// Overlays are drawn in a fixed order, with the Tag painter last so its drawing sits
			// on top.
			Graphics graphics = e.Graphics as Graphics;
			if (PoiPanel != null && PoiPanel.Visible)
			{
				DrawPoiPointer(graphics);
			}
			MapPanel.UpdateOverviewRectangle();
			MapPanel.DrawEditOverlay(graphics);
			if (HasGeoreferenceOwner())
			{
				FormGeoreference.Instance.DrawOverlay(graphics);
			}
			if (((Control)tgis_ViewerWnd_0).Tag is IGraphicsPainter painter)
			{
				painter.Paint(graphics);
			}
		}
		catch (Exception ex)
		{
			// Paint errors are written to the console instead of opening an error dialog.
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// For each selected shape, reads its "Outlet" field, resolves it to a map point, and links the
	/// shape centroid to that point. The threshold from CreateSurroundingPolygon decides the case:
	/// when the outlet is nearer than the threshold, a circle is drawn at the outlet; otherwise a
	/// clipped arrow marker runs from the centroid to the outlet.
	/// </summary>
	private void DrawOutletLinks(TatukGIS.NDK.TGIS_RendererAbstract renderer, TatukGIS.NDK.TGIS_LayerVector layer)
	{
		DateTime now = DateTime.Now;
		if (layer == null || !((TatukGIS.NDK.TGIS_Layer)layer).Active)
		{
			return;
		}
		List<long> list = AppHelpers.GetSelectedShapeIds(layer);
		if (list.Count == 0)
		{
			return;
		}
		// With a symbol size of 6, each circle's bounding box starts 6 pixels left of and above
		// the outlet and is 12 pixels across.
		int size = ShapeArrowRenderer.GetSymbolSize(renderer);
		int diameter = size * 2;
		TatukGIS.NDK.TGIS_Extent visibleExtent = tgis_ViewerWnd_0.VisibleExtent;
		double threshold;
		TatukGIS.NDK.TGIS_ShapePolygon clipPolygon = AppHelpers.CreateSurroundingPolygon(visibleExtent, size, out threshold);
		// Dashed two-pixel pen in LineColor; the clear brush leaves the circles unfilled.
		renderer.CanvasPen.Color = TatukGIS.NDK.TGIS_Color.FromRGB(LineColor.R, LineColor.G, LineColor.B);
		renderer.CanvasPen.Width = 2;
		renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Dash;
		renderer.CanvasBrush.Style = TatukGIS.NDK.TGIS_BrushStyle.Clear;
		for (int i = 0; i < list.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(list[i]);
			TatukGIS.NDK.TGIS_Point centroid = shape.Centroid();
			string text = AppHelpers.GetShapeFieldString(shape, "Outlet");
			// Shapes whose outlet text does not resolve to a point are skipped.
			if (!TryGetOutletPoint(text, out TatukGIS.NDK.TGIS_Point point))
			{
				continue;
			}
			if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(centroid, point) < threshold)
			{
				// Near outlets are circled only when they fall inside the visible extent.
				if (TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(point, visibleExtent))
				{
					Point screenPoint = tgis_ViewerWnd_0.MapToScreen(point);
					renderer.CanvasDrawEllipse(screenPoint.X - size, screenPoint.Y - size, diameter, diameter);
				}
			}
			else
			{
				// A segment that does not survive clipping to the polygon around the view is not
				// drawn.
				if (!AppHelpers.ClipSegmentToPolygon(ref centroid, ref point, clipPolygon))
				{
					continue;
				}
				Point startPoint = tgis_ViewerWnd_0.MapToScreen(centroid);
				Point endPoint = tgis_ViewerWnd_0.MapToScreen(point);
				ShapeArrowRenderer.DrawPointMarker(renderer, startPoint, endPoint, size);
				// A time budget counted from method entry: once more than one second has passed,
				// remaining shapes are skipped. It is checked only after an arrow is drawn, not
				// after circles or skipped shapes.
				TimeSpan timeSpan = DateTime.Now - now;
				if (timeSpan.TotalSeconds > 1.0)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Walks the control tree depth-first and collects every ButtonBase, including ones nested in
	/// containers. It also recurses into each button's own children.
	/// </summary>
	private static void CollectButtons(Control parent, List<ButtonBase> buttons)
	{
		if (parent == null)
		{
			return;
		}
		foreach (Control control in parent.Controls)
		{
			if (control is ButtonBase item)
			{
				buttons.Add(item);
			}
			FormMain.CollectButtons(control, buttons);
		}
	}

	/// <summary>
	/// Gives every non-null button a fresh ButtonThemeRenderer and replaces any existing renderer,
	/// whatever its type.
	/// </summary>
	internal static void ApplyButtonRenderers(List<Nevron.UI.WinForm.Controls.NButton> buttons)
	{
		if (buttons == null || buttons.Count == 0)
		{
			return;
		}
		for (int i = 0; i < buttons.Count; i++)
		{
			if (buttons[i] != null)
			{
				buttons[i].Renderer = new ButtonThemeRenderer(buttons[i]);
			}
		}
	}

	/// <summary>
	/// Copies the main form's font to the parent, then themes every button found beneath it.
	/// HighlightableButton is left alone. An NButton gets a new renderer only if it lacks a
	/// ButtonThemeRenderer, while check boxes and radio buttons always get a new one.
	/// </summary>
	internal static void ApplyButtonTheme(Control parent)
	{
		try
		{
			if (parent == null)
			{
				return;
			}
			if (AppContext.MainForm != null)
			{
				parent.Font = AppContext.MainForm.Font;
			}
			List<ButtonBase> list = new List<ButtonBase>();
			FormMain.CollectButtons(parent, list);
			// CollectButtons fills the list in place, so only the count check can end early here.
			if (list == null || list.Count <= 0)
			{
				return;
			}
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] is HighlightableButton)
				{
					continue;
				}
				if (list[i] is Nevron.UI.WinForm.Controls.NButton nbutton)
				{
					if (!(((Nevron.UI.WinForm.Controls.NControl)nbutton).Renderer is ButtonThemeRenderer))
					{
						((Nevron.UI.WinForm.Controls.NControl)nbutton).Renderer = new ButtonThemeRenderer(nbutton);
					}
				}
				else if (list[i] is Nevron.UI.WinForm.Controls.NCheckBox nCheckBox)
				{
					((Nevron.UI.WinForm.Controls.NControl)nCheckBox).Renderer = new ButtonThemeRenderer(nCheckBox);
					// A check box drawn as a push button centres its text; an ordinary check box
					// aligns it to the start.
					if (((CheckBox)nCheckBox).Appearance == Appearance.Button)
					{
						((Nevron.UI.WinForm.Controls.NControl)nCheckBox).Renderer.StringFormat.Alignment = StringAlignment.Center;
					}
					else
					{
						((Nevron.UI.WinForm.Controls.NControl)nCheckBox).Renderer.StringFormat.Alignment = StringAlignment.Near;
					}
				}
				else if (list[i] is Nevron.UI.WinForm.Controls.NRadioButton nRadioButton)
				{
					((Nevron.UI.WinForm.Controls.NControl)nRadioButton).Renderer = new ButtonThemeRenderer(nRadioButton);
					((Nevron.UI.WinForm.Controls.NControl)nRadioButton).Renderer.StringFormat.Alignment = StringAlignment.Near;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Routes keys to the script handler when the active floating window's focused control is a
	/// ScriptEditor, with that window as the source. It also routes them when the scripts form
	/// itself floats and holds focus.
	/// </summary>
	internal void HandleFloatingScriptKeys(KeyEventArgs e)
	{
		if (Form.ActiveForm is FormFloating formFloating && formFloating.ActiveControl is PCSWMM.Scripts.ScriptEditor)
		{
			scriptsForm.HandleKeyDown(formFloating, e);
		}
		else if (scriptsForm.TopLevelControl is FormFloating && scriptsForm.ContainsFocus)
		{
			scriptsForm.HandleKeyDown(scriptsForm, e);
		}
	}

	/// <summary>
	/// Dispatch order matters. A docked, focused scripts form or its selected tab takes every key,
	/// and Ctrl+T is ignored. While MapPanel.method_63 is true, only Escape acts, through
	/// EndEditing. Otherwise Enter is handled first, then Delete or Backspace, then Ctrl, then Alt,
	/// then plain Escape, so Ctrl+Delete counts as a delete.
	/// </summary>
	internal void ProcessShortcutKey(KeyEventArgs e)
	{
		try
		{
			if (IsBusy)
			{
				return;
			}
			if (scriptsForm.TopLevelControl == this && (scriptsForm.ContainsFocus || draggableTab2.IsSelected))
			{
				scriptsForm.HandleKeyDown(scriptsForm, e);
			}
			else
			{
				if (e.Control && e.KeyCode == Keys.T)
				{
					return;
				}
				if (MapPanel.method_63())
				{
					if (e.KeyCode == Keys.Escape || e.KeyValue == 27)
					{
						EndEditing();
					}
				}
				else if (e.KeyCode != Keys.Return && e.KeyValue != 13)
				{
					if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
					{
						HandleDeleteKey();
					}
					else if (e.Control)
					{
						HandleCtrlShortcut(e.KeyCode);
					}
					else if (e.Alt)
					{
						HandleAltShortcut(e.KeyCode);
					}
					else if (e.KeyCode == Keys.Escape || e.KeyValue == 27)
					{
						HandleEscapeKey();
					}
				}
				else
				{
					HandleEnterKey();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Alt shortcuts: B backstage, F zoom the focused view, J redraw profiles only for the
	/// hydraulic panel, L zoom to the current layer, M open the list menu, S show the layer panel
	/// and zoom to all layers. Other keys do nothing.
	/// </summary>
	private void HandleAltShortcut(Keys key)
	{
		if (key == Keys.B)
		{
			OpenBackstage(false);
		}
		else if (key == Keys.F)
		{
			ZoomFocusedView();
		}
		else if (key == Keys.J)
		{
			if (HydraulicPanel.ContainsFocus || draggableTab2.IsSelected)
			{
				HydraulicPanel.RedrawProfiles();
			}
		}
		else if (key == Keys.L)
		{
			ZoomToLayer(GetCurrentLayer());
		}
		else if (key == Keys.M)
		{
			if (tabStrip2.SelectedTab.content is IListHost listHost)
			{
				listHost.ShowMenu();
			}
		}
		else if (key == Keys.S)
		{
			ShowLayerPanel();
			ZoomToLayers(false);
		}
	}

	/// <summary>
	/// Each Ctrl letter maps to one command and returns. Ctrl+L acts only when the map or the layer
	/// control has focus, and Ctrl+End selects the newest shape.
	/// </summary>
	private void HandleCtrlShortcut(Keys key)
	{
		if (key == Keys.A)
		{
			HandleCommandByFocus();
			return;
		}
		if (key == Keys.B)
		{
			OpenBackstage(false);
			return;
		}
		if (key == Keys.C)
		{
			DeleteSelection2();
			return;
		}
		if (key == Keys.F)
		{
			ShowSelectDialog();
			return;
		}
		if (key == Keys.H)
		{
			ShowReplaceDialog(GIStable.ContainsFocus || draggableTab4.IsSelected);
			return;
		}
		if (key == Keys.I)
		{
			tgis_ViewerWnd_0.Interrupt();
			return;
		}
		if (key == Keys.L)
		{
			if (MapPanel.ContainsFocus || draggableTab1.IsSelected || layerCtrl.ContainsFocus)
			{
				RegisterLayer(GetCurrentLayer(), false);
				RefreshCurrentView();
			}
			return;
		}
		if (key == Keys.M)
		{
			SelectMultipartShapes();
			return;
		}
		if (key == Keys.N)
		{
			NewProject(ReportSection.Value0);
			return;
		}
		if (key == Keys.O)
		{
			OpenProjectDialog();
			return;
		}
		if (key == Keys.P)
		{
			RefreshFocusedView();
			return;
		}
		if (key == Keys.S)
		{
			SaveProject();
			return;
		}
		if (key == Keys.V)
		{
			RunFocusedClipboardAction();
			return;
		}
		if (key == Keys.X)
		{
			HandleEditAction();
			return;
		}
		if (key == Keys.Z)
		{
			// Undo applies only while one of three map edit commands is checked, a shape is being
			// edited, undo is available and the map has focus or its tab is selected.
			if ((MapPanel.ncommand_16.Checked || MapPanel.ncommand_17.Checked || MapPanel.ncommand_21.Checked) && tgis_ViewerWnd_0.Editor.CurrentShape != null && tgis_ViewerWnd_0.Editor.CanUndo && (MapPanel.ContainsFocus || draggableTab1.IsSelected))
			{
				tgis_ViewerWnd_0.Editor.Undo();
				// With the third command checked, the attribute panel is refreshed with the shape
				// as it stands after undo.
				if (MapPanel.ncommand_21.Checked)
				{
					TatukGIS.NDK.TGIS_Shape currentShape = (TatukGIS.NDK.TGIS_Shape)(object)tgis_ViewerWnd_0.Editor.CurrentShape;
					attrCtrl.ShowShapeFields(currentShape);
				}
			}
		}
		else if (key == Keys.End)
		{
			SelectLastShape();
		}
	}

	private void SelectLastShape()
	{
		try
		{
			if (GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector layer)
			{
				// Takes the shape with the last uid. A missing shape selects nothing, and any
				// exception is swallowed.
				long lastUid = layer.GetLastUid();
				TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(lastUid);
				if (shape != null)
				{
					ShapeExtensions.Select(shape);
					RefreshAttributesAsync();
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Clears the selection, then selects only shapes with more than one part: a three-part shape
	/// is selected, a single-part one is not. The viewer lock is released in finally even on error,
	/// and attributes refresh only afterwards.
	/// </summary>
	private void SelectMultipartShapes()
	{
		if (!(GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector layer))
		{
			return;
		}
		ViewerLock viewerLock = new ViewerLock(tgis_ViewerWnd_0);
		try
		{
			layer.DeselectAll();
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			for (int i = 0; i < list.Count; i++)
			{
				TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(list[i]);
				shape = shape.MakeEditable();
				if (shape.GetNumParts() > 1)
				{
					ShapeExtensions.Select(shape);
				}
			}
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
		RefreshAttributesAsync();
	}

	/// <summary>
	/// Acts only while the map tab is visible.
	/// </summary>
	internal void ZoomToLayer(TatukGIS.NDK.TGIS_Layer layer)
	{
		if (layer != null && draggableTab1.Visible)
		{
			// An extent with XMin and YMin both zero is treated as uncomputed and recalculated,
			// including one that really starts at the origin.
			if (layer.Extent.XMin == 0.0 && layer.Extent.YMin == 0.0)
			{
				layer.RecalcExtent();
			}
			// When the layer's coordinate system differs from the viewer's, the projected extent
			// is used.
			if (layer.CS != tgis_ViewerWnd_0.CS)
			{
				RestoreExtent(true, layer.ProjectedExtent);
			}
			else
			{
				RestoreExtent(true, layer.Extent);
			}
		}
	}

	private void HandleEnterKey()
	{
		// Enter ends the shape edit only in map edit mode with no dirty flag, area drawing or
		// pending delete prompt.
		if (MapPanel.ContainsFocus && tgis_ViewerWnd_0.Mode == TatukGIS.NDK.TGIS_ViewerMode.Edit && !IsDirty && !IsDrawingArea && !IsDeletePrompting)
		{
			EndShapeEdit();
		}
	}

	private void HandleDeleteKey()
	{
		// A text box inside the map panel keeps Delete and Backspace, so typing never deletes
		// shapes.
		if ((MapPanel.ContainsFocus || draggableTab1.IsSelected) && MapPanel.ActiveControl is Nevron.UI.WinForm.Controls.NTextBox)
		{
			return;
		}
		// Map or layer focus deletes the selection. Otherwise the events grid, then the hydraulic
		// panel, then the notes panel is tried in that order.
		if (!MapPanel.ContainsFocus && !draggableTab1.IsSelected && !layerCtrl.ContainsFocus)
		{
			if (Graph.ContainsFocus && Graph.EventsManager.dgvEvents.Focused)
			{
				Graph.EventsManager.DeleteSelectedEvents();
			}
			else if (!HydraulicPanel.ContainsFocus && !draggableTab2.IsSelected)
			{
				if (NotesPanel.ContainsFocus || draggableTab10.IsSelected)
				{
					NotesPanel.RemoveSelectedNotes(false);
				}
			}
			else
			{
				HydraulicPanel.DeleteCurrentProfile();
			}
		}
		else
		{
			DeleteSelection();
		}
	}

	/// <summary>
	/// Escape goes to the first match in a fixed priority order: backstage, the outlet panel, then
	/// the hydraulic, details, right status, notes, graph and map panels by focus or selected tab,
	/// then the layer control. Failing all of these, an owned modal form is brought forward.
	/// </summary>
	private void HandleEscapeKey()
	{
		if (BackstageView.Visible)
		{
			// When backstage does not consume Escape itself, the right dock is shown.
			if (!BackstageView.HandleKeyAction())
			{
				ShowRightDock();
			}
		}
		else if (MapPanel.method_14())
		{
			MapPanel.HideOutletPanel();
		}
		else if (!HydraulicPanel.ContainsFocus && !draggableTab2.IsSelected)
		{
			if (!DetailsPanel.ContainsFocus && !draggableTab7.IsSelected)
			{
				if (!RightStatus.ContainsFocus && !draggableTab8.IsSelected)
				{
					if (!NotesPanel.ContainsFocus && !draggableTab10.IsSelected)
					{
						if (!Graph.ContainsFocus && !draggableTab3.IsSelected)
						{
							if (!MapPanel.ContainsFocus && !draggableTab1.IsSelected)
							{
								if (layerCtrl.ContainsFocus)
								{
									CancelMapAction();
								}
								else
								{
									ActivateModalOwnedForm();
								}
							}
							else
							{
								CancelMapAction();
							}
						}
						else
						{
							Graph.HandleEventsTabAction();
						}
					}
					else
					{
						NotesPanel.ClearSelection();
					}
				}
				else
				{
					RightStatus.ClearSelection();
				}
			}
			else
			{
				DetailsPanel.ClearSelection();
			}
		}
		else
		{
			HydraulicPanel.SetPanMode(true);
		}
	}

	private void ActivateModalOwnedForm()
	{
		try
		{
			// Runs only when owned forms exist and the main form cannot take focus. Only
			// non-floating modal forms lying fully inside the main window are raised; errors are
			// ignored.
			if (OwnedForms.Length != 0 && !((Control)this).CanFocus)
			{
				Rectangle bounds = ((Form)this).Bounds;
				for (int i = 0; i < OwnedForms.Length; i++)
				{
					Form form = OwnedForms[i];
					if (!(form is FormFloating) && bounds.Contains(form.Bounds) && form.Modal)
					{
						NativeMethods.SetForegroundWindow(OwnedForms[i].Handle);
					}
				}
			}
		}
		catch
		{
		}
	}

	private void CancelMapAction()
	{
		// In edit mode with no dirty flag: area drawing either refreshes state or cancels editing
		// when measure shapes exist; otherwise ending the shape edit sets the dirty flag. Outside
		// that case, a visible POI panel is hidden, a pending second click is cleared, or the
		// viewer and attribute panel are reset.
		if (tgis_ViewerWnd_0.Mode == TatukGIS.NDK.TGIS_ViewerMode.Edit && !IsDirty)
		{
			if (IsDrawingArea)
			{
				if (!HasMeasureShapes())
				{
					RefreshMapState();
				}
				else
				{
					CancelEditing();
				}
			}
			else if (EndShapeEdit())
			{
				IsDirty = true;
			}
		}
		else if (PoiPanel.Visible)
		{
			PoiPanel.Visible = false;
			((Control)tgis_ViewerWnd_0).Refresh();
		}
		else if (IsAwaitingSecondClick)
		{
			IsAwaitingSecondClick = false;
			RefreshMapState();
		}
		else
		{
			ResetViewer();
			attrCtrl.ShowShapeFields(null);
			RefreshMapState();
		}
	}

	/// <summary>
	/// Looks up the measure layer without creating it and reports whether it holds any shape. A
	/// failed search counts as empty.
	/// </summary>
	private bool HasMeasureShapes()
	{
		TatukGIS.NDK.TGIS_Shape shape;
		TatukGIS.NDK.TGIS_LayerVector measureLayer = GetOrCreateMeasureLayer(false);
		if (measureLayer == null)
		{
			return false;
		}
		try
		{
			shape = measureLayer.FindFirst(TatukGIS.NDK.TGIS_Utils.GisWholeWorld());
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return false;
		}
		if (shape == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Shifts the view by one full extent height or width, or by a tenth when Ctrl is the only
	/// modifier held. For example, an extent 200 units tall moves 20 units up with Ctrl+Up. Nothing
	/// happens while the layer control's gclass283_0 has focus.
	/// </summary>
	private void PanViewer(Keys key)
	{
		TatukGIS.NDK.TGIS_Extent visibleExtent = tgis_ViewerWnd_0.VisibleExtent;
		double factor = ((Control.ModifierKeys != Keys.Control) ? 1.0 : 0.1);
		if (((Control)layerCtrl.gclass283_0).Focused)
		{
			return;
		}
		if (key == Keys.Up)
		{
			double height = visibleExtent.YMax - visibleExtent.YMin;
			height *= factor;
			visibleExtent.YMin += height;
			visibleExtent.YMax += height;
			tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
			return;
		}
		if (key == Keys.Down)
		{
			double height = visibleExtent.YMax - visibleExtent.YMin;
			height *= factor;
			visibleExtent.YMax -= height;
			visibleExtent.YMin -= height;
			tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
			return;
		}
		if (key == Keys.Left)
		{
			double width = visibleExtent.XMax - visibleExtent.XMin;
			width *= factor;
			visibleExtent.XMax -= width;
			visibleExtent.XMin -= width;
			tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
			return;
		}
		if (key == Keys.Right)
		{
			double width = visibleExtent.XMax - visibleExtent.XMin;
			width *= factor;
			visibleExtent.XMin += width;
			visibleExtent.XMax += width;
			tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
		}
	}
}
