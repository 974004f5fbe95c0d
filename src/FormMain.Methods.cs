/*
 * Partial FormMain members that drive drawing, editing and deletion on the map viewer
 * tgis_ViewerWnd_0 and keep the model project in step with the map. A measure layer from
 * GetOrCreateMeasureLayer is emptied by DeleteSelectedShapes and reused by StartEditing and
 * StartSplitMode, while EndEditing ends the editor session and restores the viewer mode. Shape
 * removal flows from DeleteSelection or DeleteShapesFromLayer through DeleteShapesSafe into
 * DeleteShapes, which sends network layers to DeleteNodesAndLinks so project objects, name indexes
 * and attached links go with the shapes. Many entry points first call EndShapeEdit and stop when
 * it returns false, and the Safe methods marshal work onto the UI thread. Type-index helpers map
 * layer names to indexes that differ between the EPANET and SWMM engines, and GetLayersExtent
 * builds a zoom extent from the selected shapes.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain
{
	/// <summary>
	/// Removes every shape in the measure layer, selected or not. The layer is requested with
	/// false, and a null result or an empty viewer skips all work.
	/// </summary>
	internal void DeleteSelectedShapes(bool invalidate)
	{
		List<long> list;
		TGIS_LayerVector tgis_LayerVector = this.GetOrCreateMeasureLayer(false);
		if (!this.tgis_ViewerWnd_0.IsEmpty && tgis_LayerVector != null)
		{
			list = AppHelpers.GetAllShapeIds(tgis_LayerVector);
			for (int i = 0; i < list.Count; i++)
			{
				tgis_LayerVector.Delete(list[i]);
			}
			// Redraws only when something was removed and the caller asked for it; EndEditing
			// passes false and refreshes the viewer itself afterwards.
			if (list.Count > 0 & invalidate)
			{
				this.tgis_ViewerWnd_0.InvalidateTopmost();
			}
			// A PolygonVolumeTool kept in the viewer's Tag is asked to TryPickPolygon once the
			// measure layer has been emptied.
			PolygonVolumeTool volumeTool = this.tgis_ViewerWnd_0.Tag as PolygonVolumeTool;
			if (volumeTool != null)
			{
				volumeTool.TryPickPolygon();
			}
		}
	}

	/// <summary>
	/// Restarts drawing on the measure layer. It stops early when MapPanel.method_63 returns true
	/// or the current shape edit cannot be ended, cancels a pending second click, resets the viewer
	/// and edit modes, then calls StartEditing.
	/// </summary>
	internal void RunPeriodicUpdate()
	{
		if (this.MapPanel.method_63())
		{
			return;
		}
		if (!this.EndShapeEdit())
		{
			return;
		}
		if (this.IsAwaitingSecondClick)
		{
			this.IsAwaitingSecondClick = false;
			this.tgis_ViewerWnd_0.Refresh();
		}
		this.ResetViewer();
		this.RefreshCurrentView();
		this.MapPanel.ResetEditModes();
		this.StartEditing();
		// Only the first owned FormVertexAlignment that is not disposed is told to select the
		// measure line; the loop breaks after it.
		for (int i = 0; i < this.OwnedForms.Length; i++)
		{
			FormVertexAlignment formVertexAlignment;
			if (this.OwnedForms[i] is FormVertexAlignment && (formVertexAlignment = this.OwnedForms[i] as FormVertexAlignment) != null && !formVertexAlignment.IsDisposed)
			{
				formVertexAlignment.SelectMeasureLine();
				break;
			}
		}
	}

	/// <summary>
	/// Empties the measure layer, switches the viewer to edit mode and makes the measure layer,
	/// created if needed, both the current edit target and the editor's snap layer. IsDirty is
	/// reset so the new sketch starts unmodified.
	/// </summary>
	private void StartEditing()
	{
		this.DeleteSelectedShapes(true);
		this.IsDrawingArea = true;
		this.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
		TGIS_LayerVector tgis_LayerVector = this.GetOrCreateMeasureLayer(true);
		this.tgis_LayerVector_0 = tgis_LayerVector;
		this.tgis_ViewerWnd_0.Editor.SnapLayer = tgis_LayerVector;
		this.IsDirty = false;
		if (tgis_LayerVector != null)
		{
			// The MapPanel.ncommand_22 toggle decides whether new sketches are polygons or open
			// arcs.
			if (this.MapPanel.ncommand_22.Checked)
			{
				tgis_LayerVector.DefaultShapeType = TGIS_ShapeType.Polygon;
			}
			else
			{
				tgis_LayerVector.DefaultShapeType = TGIS_ShapeType.Arc;
			}
		}
		this.ShowLayerPanel();
		this.attrCtrl.ShowShapeFields(null);
	}

	/// <summary>
	/// Like StartEditing, but it sets IsCreatingPart instead of IsDrawingArea and sets neither the
	/// snap layer nor the default shape type. It stops when the current edit cannot be ended or the
	/// viewer is empty.
	/// </summary>
	internal void StartSplitMode()
	{
		if (!this.EndShapeEdit())
		{
			return;
		}
		if (this.tgis_ViewerWnd_0.IsEmpty)
		{
			return;
		}
		this.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
		this.DeleteSelectedShapes(true);
		TGIS_LayerVector tgis_LayerVector = this.GetOrCreateMeasureLayer(true);
		this.tgis_LayerVector_0 = tgis_LayerVector;
		this.IsCreatingPart = true;
		this.ShowLayerPanel();
	}

	/// <summary>
	/// Ends the editor session before emptying the measure layer without an immediate redraw, then
	/// restores the viewer mode returned by GetViewerMode.
	/// </summary>
	internal void EndEditing()
	{
		this.IsCreatingPart = false;
		this.tgis_ViewerWnd_0.Editor.EndEdit();
		this.DeleteSelectedShapes(false);
		this.tgis_ViewerWnd_0.Mode = this.GetViewerMode();
		// The split panel is closed only when neither ncommand_16 nor ncommand_17 is checked; it
		// is hidden in every case.
		if (!this.MapPanel.ncommand_16.Checked && !this.MapPanel.ncommand_17.Checked)
		{
			this.MapPanel.CloseSplitPanel();
		}
		this.tgis_ShapeArc_0 = null;
		this.MapPanel.HideSplitPanel();
		this.RefreshViewer();
		this.RefreshMapState();
	}

	/// <summary>
	/// The right dock is shown even when EndShapeEdit returns false. Otherwise the measure layer is
	/// cleaned up before windows are rearranged for the engine section, and any exception is shown
	/// in an error dialog instead of being thrown.
	/// </summary>
	internal void LayoutWindows(bool useSecondScreen)
	{
		try
		{
			this.ShowRightDock();
			if (!this.EndShapeEdit())
			{
				return;
			}
			this.CleanupMeasureLayer();
			ReportSection section = this.GetEngine();
			this.ArrangeWindowsAcrossScreens(useSecondScreen, section);
			this.RefreshMapState();
			this.RefreshCurrentView();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Closes all floating windows, reapplies the docked panel layout for the section and, when
	/// asked and possible, moves panels into a maximized floating window on another screen.
	/// </summary>
	private void ArrangeWindowsAcrossScreens(bool useSecondScreen, ReportSection section)
	{
		// With one monitor the request for a second screen is ignored.
		if (System.Windows.Forms.Screen.AllScreens.Length == 1)
		{
			useSecondScreen = false;
		}
		foreach (FormFloating formFloating in FormMain.GetFloatingForms())
		{
			formFloating.Close();
		}
		this.ApplyPanelLayout(section);
		if (useSecondScreen && System.Windows.Forms.Screen.AllScreens.Length > 1)
		{
			try
			{
				// Picks the first non-primary screen; with screens ordered [primary, secondary]
				// the loop stops at index 1.
				int screenIndex = 0;
				while (screenIndex < System.Windows.Forms.Screen.AllScreens.Length && System.Windows.Forms.Screen.AllScreens[screenIndex].Primary)
				{
					screenIndex++;
				}
				int left = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Left;
				int top = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Top;
				int width = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Width;
				int height = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Height;
				FormFloating floatingForm = new FormFloating();
				// For ReportSection.Value0 the draggableTab7 panel joins draggableTab3 in the
				// floating window.
				if (section == ReportSection.Value0)
				{
					floatingForm.ShowForItem(this.draggableTab7);
				}
				floatingForm.ShowForItem(this.draggableTab3);
				floatingForm.Location = new System.Drawing.Point(left, top);
				floatingForm.Size = new System.Drawing.Size(width, height);
				floatingForm.WindowState = FormWindowState.Maximized;
				floatingForm.Refresh();
				// Compares how much of the main window lies on the primary screen with how much
				// lies on the chosen screen. A 1920x1080 window entirely on the secondary screen
				// gives 0 against 2073600, so it is moved to the primary screen's top-left corner.
				global::System.Drawing.Rectangle primaryOverlap = this.Bounds;
				primaryOverlap.Intersect(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);
				global::System.Drawing.Rectangle secondaryOverlap = this.Bounds;
				secondaryOverlap.Intersect(System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea);
				if (primaryOverlap.Width * primaryOverlap.Height < secondaryOverlap.Width * secondaryOverlap.Height)
				{
					this.WindowState = FormWindowState.Normal;
					left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
					top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
					this.Location = new System.Drawing.Point(left, top);
				}
			}
			catch (Exception ex)
			{
				// Failures on the second screen are only written to the console, so the main
				// window is still maximized and redrawn below.
				global::System.Console.Write(ex);
			}
		}
		this.WindowState = FormWindowState.Maximized;
		this.Invalidate();
		this.Refresh();
	}

	/// <summary>
	/// For a pixel layer this calls RemovePixelLayer and stops; for any other layer it refreshes
	/// map state and calls SaveVectorLayer on the current vector layer.
	/// </summary>
	internal void OpenLayerProperties()
	{
		if (!this.EndShapeEdit())
		{
			return;
		}
		if (!this.tgis_ViewerWnd_0.IsEmpty && this.GetCurrentLayer() != null)
		{
			TGIS_LayerPixel tgis_LayerPixel = this.GetCurrentLayer() as TGIS_LayerPixel;
			if (tgis_LayerPixel != null)
			{
				this.RemovePixelLayer(tgis_LayerPixel);
				return;
			}
			this.RefreshMapState();
			this.SaveVectorLayer(this.GetCurrentVectorLayer());
		}
	}

	/// <summary>
	/// Shows FormDeleteLayer only after every guard passes: a current layer exists, it is not an
	/// SQL layer, its name is not a known model layer, its file exists, it is not a protected
	/// result layer and it is not the subcatchment layer of GetRunoffSettings.
	/// </summary>
	internal void DeleteLayer()
	{
		if (this.GetCurrentLayer() == null)
		{
			return;
		}
		if (this.GetCurrentLayer() is TGIS_LayerSqlAbstract)
		{
			return;
		}
		if (this.GetCurrentLayer() is TGIS_LayerVectorSqlAbstract)
		{
			return;
		}
		if (this.IsKnownLayerName(this.GetCurrentLayer().Name))
		{
			return;
		}
		if (!File.Exists(this.GetCurrentLayer().Path))
		{
			return;
		}
		// While results are loaded, 2D cell layers and the two result layers named in GetMeshBuilder
		// cannot be deleted.
		if (FormMain.HasResults && this.GetMeshBuilder().bool_4)
		{
			if (VectorLayerExtensions.Is2DCellsLayer(this.GetCurrentLayer()))
			{
				// Only the 2D cells case tells the user why deletion is refused; the other guards
				// return silently.
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("666"), MessageBoxIcon.Hand);
				return;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentLayer().Name, this.GetMeshBuilder().string_53))
			{
				return;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentLayer().Name, this.GetMeshBuilder().string_54))
			{
				return;
			}
		}
		if (this.GetRunoffSettings().IsSubcatchmentLayer(this.GetCurrentLayer()))
		{
			return;
		}
		// The dialog is modal and is disposed as soon as it closes.
		FormDeleteLayer formDeleteLayer = new FormDeleteLayer(this);
		formDeleteLayer.ShowDialog();
		formDeleteLayer.Dispose();
	}

	/// <summary>
	/// Asks gclass1_0 to refresh when it keeps temp files or when a SWMM or EPANET engine is
	/// active. In every other case the radar manager is asked, but only when no project is loaded,
	/// so nothing happens when a project exists and gclass1_0 is null.
	/// </summary>
	internal void SaveAll()
	{
		if (this.gclass1_0 != null && this.gclass1_0.KeepTempFiles)
		{
			this.gclass1_0.RequestRefresh();
			return;
		}
		if (this.IsSwmmEngine() || this.IsEpanetEngine())
		{
			if (this.gclass1_0 != null)
			{
				this.gclass1_0.RequestRefresh();
				return;
			}
		}
		if (this.radarDataManager != null && this.GetProject() == null)
		{
			this.radarDataManager.RequestProjectRefresh();
		}
	}

	/// <summary>
	/// Callable from any thread: off the UI thread it queues UpdateProjectTitle with BeginInvoke
	/// and returns without waiting; on the UI thread it runs it directly.
	/// </summary>
	internal void UpdateProjectTitleSafe(TBaseProject project, string title)
	{
		if (this.InvokeRequired)
		{
			Action<TBaseProject, string> method = new Action<TBaseProject, string>(this.UpdateProjectTitle);
			base.BeginInvoke(method, new object[]
			{
				project,
				title
			});
			return;
		}
		this.UpdateProjectTitle(project, title);
	}

	/// <summary>
	/// Sets the title and clears the changed flag. For the active project it also refreshes status
	/// and the details panel, and copies the title into the first description line of the scenario
	/// whose input path matches the current input file.
	/// </summary>
	private void UpdateProjectTitle(TBaseProject project, string title)
	{
		project.SetTitle(title);
		project.SetHasChanged(false);
		if (project == this.GetActiveProject())
		{
			this.RefreshStatusSafe(false);
			this.DetailsPanel.SetPendingRefresh(true);
			if (this.draggableTab7.Visible)
			{
				this.DetailsPanel.RefreshAsync(true, false);
			}
			// Stops at the first matching scenario; paths are compared with
			// EqualsIgnoreCaseTrimmed.
			for (int i = 0; i < this.gclass1_0.Scenarios.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(this.gclass1_0.InputFilePath, this.gclass1_0.Scenarios[i].InputPath))
				{
					this.gclass1_0.Scenarios[i].SetDescriptionFirstLine(project.Title);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Same marshalling as UpdateProjectTitleSafe: queued with BeginInvoke off the UI thread, run
	/// directly on it.
	/// </summary>
	internal void RefreshStatusSafe(bool checkResults)
	{
		if (this.InvokeRequired)
		{
			Action<bool> method = new Action<bool>(this.RefreshStatus);
			base.BeginInvoke(method, new object[]
			{
				checkResults
			});
			return;
		}
		this.RefreshStatus(checkResults);
	}

	/// <summary>
	/// With no active project only the radar manager may be refreshed, and only when it has a shape
	/// file. Otherwise ForceSave is set and Save enabled on every call.
	/// </summary>
	private void RefreshStatus(bool checkResults)
	{
		TBaseProject tbaseProject = this.GetActiveProject();
		if (tbaseProject == null)
		{
			if (this.radarDataManager.HasShapeFile())
			{
				this.radarDataManager.RequestProjectRefresh();
			}
			return;
		}
		this.ForceSave = true;
		this.ProjectCtrl.EnableSaveSafe();
		// The details panel is flagged for refresh when the project changed or when results are
		// being checked under SWMM or EPANET.
		if (tbaseProject.HasChanged || (checkResults && (this.IsSwmmEngine() || this.IsEpanetEngine())))
		{
			this.DetailsPanel.SetPendingRefresh(true);
			if (this.IsEpanetEngine())
			{
				this.CommitLastFunction();
			}
		}
		if (checkResults && (this.IsSwmmEngine() || this.IsEpanetEngine()))
		{
			// Results count only when both the report and output files exist. The first time valid
			// output is seen with IncludeStatus false, IncludeStatus is set and the run status is
			// updated once.
			if (this.gclass1_0 != null && File.Exists(this.gclass1_0.ReportFilePath) && File.Exists(this.gclass1_0.OutputFilePath))
			{
				if (this.gclass1_0.HasValidOutput && !this.gclass1_0.IncludeStatus)
				{
					this.gclass1_0.IncludeStatus = true;
					this.UpdateRunStatus(false);
				}
				// When ncommand_37 is checked, ToggleMeasureMode(false) is called.
				if (this.MapPanel.ncommand_37.Checked)
				{
					this.ToggleMeasureMode(false);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Scans Fns from the end and unloads only the last NetFlowSplitter; the loop condition i &gt;
	/// 0 leaves index 0 uninspected.
	/// </summary>
	private void CommitLastFunction()
	{
		FileType fileType = this.GetContext().GetSelectedFile();
		if (fileType != null && fileType.Fns != null)
		{
			for (int i = fileType.Fns.Count - 1; i > 0; i--)
			{
				NetFlowSplitter splitter;
				if ((splitter = (fileType.Fns[i] as NetFlowSplitter)) != null)
				{
					splitter.Unload();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Appends the current layer to PixelLayers only when it is a pixel layer; no duplicate check
	/// is made here.
	/// </summary>
	internal void AddRasterLayer()
	{
		TGIS_LayerPixel tgis_LayerPixel = this.GetCurrentLayer() as TGIS_LayerPixel;
		if (tgis_LayerPixel != null)
		{
			this.PixelLayers.Add(tgis_LayerPixel);
		}
	}

	/// <summary>
	/// When CanDeleteSelection passes and ncommand_21 is not checked, this deletes from the shape
	/// open in the editor if ncommand_16 or ncommand_17 is on, and otherwise opens the
	/// delete-shapes dialog. Exceptions are shown in an error dialog.
	/// </summary>
	internal void DeleteSelection()
	{
		try
		{
			if (!this.CanDeleteSelection())
			{
				return;
			}
			if (this.MapPanel.ncommand_21.Checked)
			{
				return;
			}
			if (this.MapPanel.ncommand_16.Checked || this.MapPanel.ncommand_17.Checked)
			{
				if (this.tgis_ViewerWnd_0.Editor.CurrentShape != null)
				{
					this.DeleteCurrentShape2();
					return;
				}
			}
			FormDeleteShapes.ShowDeleteShapesDialog();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Requires the grid edit to commit, no pending edits and both realtime checks method_0 and
	/// method_1 to be false; if either check is true, help is shown instead. The current layer must
	/// then be a non-pixel layer and draggableTab1 must be visible, or a message is shown.
	/// </summary>
	private bool CanDeleteSelection()
	{
		if (!this.GIStable.TryCommitGridEdit())
		{
			return false;
		}
		if (this.HasPendingEdits())
		{
			return false;
		}
		if (!this.GetRealtimeRunManager().method_0() && !this.GetRealtimeRunManager().method_1())
		{
			if (this.GetCurrentLayer() != null && !(this.GetCurrentLayer() is TGIS_LayerPixel))
			{
				if (!this.draggableTab1.Visible)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("667"), MessageBoxIcon.Hand);
					return false;
				}
				return true;
			}
			return false;
		}
		this.GetRealtimeRunManager().ShowHelp();
		return false;
	}

	/// <summary>
	/// Deletes one vertex of the shape open in the editor, or the whole shape when too few points
	/// would remain.
	/// </summary>
	private void DeleteCurrentShape2()
	{
		bool isNetworkLayer = false;
		TGIS_Shape tgis_Shape;
		try
		{
			tgis_Shape = (TGIS_Shape)this.tgis_ViewerWnd_0.Editor.CurrentShape;
			TGIS_LayerVector layer = tgis_Shape.Layer;
			isNetworkLayer = this.IsKnownLayerName(layer.Name);
			int numPoints = tgis_Shape.GetNumPoints();
			bool deleteWholeShape = false;
			// Arcs with two or fewer points are removed entirely; removing a vertex from a 2-point
			// line would leave a single point.
			if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
			{
				deleteWholeShape = (numPoints <= 2);
			}
			else if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
			{
				// Polygons are removed entirely when they have fewer than 2 points, or exactly 2
				// points where points 0 and 1 of part 0 are the same.
				if (numPoints < 2)
				{
					deleteWholeShape = true;
				}
				else if (numPoints == 2)
				{
					TGIS_Point point = tgis_Shape.GetPoint(0, 1);
					TGIS_Point point2 = tgis_Shape.GetPoint(0, 0);
					deleteWholeShape = TGIS_Utils.GisIsSamePoint(point, point2);
				}
			}
			if (deleteWholeShape)
			{
				// Named shapes on SWMM model layers are confirmed with a Yes/No prompt and deleted
				// through gclass27_0 instead of the editor; IsDeletePrompting stays true while the
				// prompt is open.
				if (this.IsSwmmEngine() & isNetworkLayer)
				{
					string name = ShapeExtensions.GetName(tgis_Shape);
					if (!string.IsNullOrEmpty(name))
					{
						string message = string.Format(Localizer2.GetLocalizedString("668"), name, layer.Name);
						this.IsDeletePrompting = true;
						if (FormMessage.ShowTextWithKindCaption(message, Localizer2.GetLocalizedString("669"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
						{
							this.IsDeletePrompting = false;
							return;
						}
						this.gclass27_0.DeleteShape(tgis_Shape);
						this.RefreshStatusSafe(true);
						this.EndShapeEdit();
						this.IsDeletePrompting = false;
						return;
					}
				}
				else if (this.GetTransectManager().method_16(tgis_Shape.Layer) || this.GetTransectManager().method_17(tgis_Shape.Layer))
				{
					this.GetTransectManager().OnTransectShapeChanged(tgis_Shape, true);
				}
				this.tgis_ViewerWnd_0.Editor.DeleteShape();
				this.RefreshStatusSafe(isNetworkLayer);
				this.EndShapeEdit();
				return;
			}
			// Otherwise only the vertex at the editor's PointPos is removed.
			this.tgis_ViewerWnd_0.Editor.DeletePointEx(this.tgis_ViewerWnd_0.Editor.PointPos);
		}
		catch
		{
			// Any exception, such as a failed cast of CurrentShape, falls back to deleting the
			// whole current shape.
			this.tgis_ViewerWnd_0.Editor.DeleteShape();
			this.RefreshStatusSafe(isNetworkLayer);
			this.EndShapeEdit();
		}
	}

	/// <summary>
	/// Wraps one layer and its selected-shape count for ConfirmDeleteLayers; a null layer returns
	/// false, so nothing is deleted.
	/// </summary>
	private bool ConfirmSingleLayerDelete(TGIS_LayerVector layer)
	{
		List<TGIS_LayerVector> list = new List<TGIS_LayerVector>();
		List<int> counts = new List<int>();
		if (layer == null)
		{
			return false;
		}
		list.Add(layer);
		int count = AppHelpers.CountSelectedShapes(layer);
		counts.Add(count);
		return this.ConfirmDeleteLayers(list, counts, count);
	}

	/// <summary>
	/// Returns true without asking when FormPrefers.confirmDelete is off. Otherwise it builds a
	/// message in which known model types are named by their engine label and other layers by
	/// caption, and only a Yes answer returns true.
	/// </summary>
	internal bool ConfirmDeleteLayers(List<TGIS_LayerVector> layers, List<int> counts, int totalCount)
	{
		if (FormPrefers.confirmDelete)
		{
			string message;
			string caption;
			if (layers.Count == 1)
			{
				int typeIndex = this.GetLayerTypeIndex(layers[0]);
				if (this.IsLayerTypeEnabled(typeIndex))
				{
					// typeIndex indexes ModelConstants.OutletLabelList under EPANET and
					// AppConstants.ToolbarLabels otherwise.
					message = string.Format(Localizer2.GetLocalizedString("674"), counts[0], this.IsEpanetEngine() ? ModelConstants.OutletLabelList()[typeIndex] : AppConstants.ToolbarLabels()[typeIndex]);
				}
				else
				{
					message = string.Format(Localizer2.GetLocalizedString("675"), counts[0], layers[0].Caption);
				}
			}
			else
			{
				// For several layers, a header with the total count and the layer count is
				// followed by one line per layer.
				message = string.Format(Localizer2.GetLocalizedString("676"), totalCount, layers.Count) + "\r\n";
				for (int i = 0; i < layers.Count; i++)
				{
					int typeIndex = this.GetLayerTypeIndex(layers[i]);
					if (this.IsLayerTypeEnabled(typeIndex))
					{
						message = message + "\r\n" + string.Format(Localizer2.GetLocalizedString("677"), counts[i], this.IsEpanetEngine() ? ModelConstants.OutletLabelList()[typeIndex] : AppConstants.ToolbarLabels()[typeIndex]);
					}
					else
					{
						message = message + "\r\n" + string.Format(Localizer2.GetLocalizedString("678"), counts[i], layers[i].Caption);
					}
				}
			}
			caption = Localizer2.GetLocalizedString("670");
			if (FormMessage.ShowTextWithKindCaption(message, caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the position of name in the engine's label list, InletLabelList under EPANET and
	/// DisplayLabels otherwise, or 10 for an empty or unmatched name; a name matching the third
	/// label returns 2.
	/// </summary>
	public int FindTypeIndexByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return 10;
		}
		int result;
		if (this.IsEpanetEngine())
		{
			int i = 0;
			while (i < ModelConstants.InletLabelList().Length)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(name, ModelConstants.InletLabelList()[i]))
				{
					result = i;
					return result;
				}
				i++;
			}
		}
		else
		{
			int j = 0;
			while (j < AppConstants.DisplayLabels().Length)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(name, AppConstants.DisplayLabels()[j]))
				{
					result = j;
					return result;
				}
				j++;
			}
		}
		return 10;
	}

	/// <summary>
	/// A null layer maps to -1; otherwise the layer name decides the index.
	/// </summary>
	internal int GetLayerTypeIndex(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return -1;
		}
		return this.GetLayerNameIndex(layer.Name);
	}

	internal int GetLayerNameIndex(string layerName)
	{
		int result;
		if (this.IsEpanetEngine())
		{
			result = ModelConstants.GetObjectGroupIndex(layerName);
		}
		else
		{
			result = FormMain.GetStandardTypeIndex(layerName);
		}
		return result;
	}

	/// <summary>
	/// Under SWMM the index is shifted by 3, so typeIndex 2 becomes 5. DeleteNodesAndLinks applies
	/// the same offset inline and subtracts it again for links.
	/// </summary>
	internal int AdjustTypeIndex(int typeIndex)
	{
		if (this.IsEpanetEngine())
		{
			return typeIndex;
		}
		return typeIndex + 3;
	}

	/// <summary>
	/// Searches AppConstants.ObjectTypeNames with EqualsIgnoreCaseTrimmed; an empty or unmatched
	/// name gives 10, the same fallback FindTypeIndexByName uses.
	/// </summary>
	public static int GetStandardTypeIndex(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return 10;
		}
		int i = 0;
		while (i < AppConstants.ObjectTypeNames.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, AppConstants.ObjectTypeNames[i]))
			{
				return i;
			}
			i++;
		}
		return 10;
	}

	/// <summary>
	/// EPANET defers to IsNodeGroupIndex, SWMM to TProject.IsReservedRange; any other engine gives
	/// false.
	/// </summary>
	internal bool IsLayerTypeEnabled(int typeIndex)
	{
		if (this.IsEpanetEngine())
		{
			return ModelConstants.IsNodeGroupIndex(typeIndex);
		}
		return this.IsSwmmEngine() && PCSWMM.TProject.IsReservedRange(typeIndex);
	}

	/// <summary>
	/// EPANET defers to IsLinkGroupIndex, SWMM to IsHydraulicType; any other engine gives false.
	/// </summary>
	internal bool IsLayerTypeExtended(int typeIndex)
	{
		if (this.IsEpanetEngine())
		{
			return ModelConstants.IsLinkGroupIndex(typeIndex);
		}
		return this.IsSwmmEngine() && FormMain.IsHydraulicType(typeIndex);
	}

	/// <summary>
	/// The range is inclusive: 5 through 9 give true, 4 and 10 give false.
	/// </summary>
	public static bool IsHydraulicType(int typeIndex)
	{
		return 5 <= typeIndex && typeIndex <= 9;
	}

	/// <summary>
	/// Sums selected-shape counts over the viewer's vector layers; pixel layers are skipped.
	/// </summary>
	internal int CountVectorFeatures()
	{
		int count = 0;
		for (int i = 0; i < this.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerVector tgis_LayerVector;
			if ((tgis_LayerVector = (this.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)) != null)
			{
				count += AppHelpers.CountSelectedShapes(tgis_LayerVector);
			}
		}
		return count;
	}

	/// <summary>
	/// Deletes each layer's selection with neither a confirmation nor a redraw per layer, then
	/// refreshes the viewer and attributes once.
	/// </summary>
	internal void DeleteLayerShapes(List<TGIS_LayerVector> layers)
	{
		try
		{
			for (int i = 0; i < layers.Count; i++)
			{
				this.DeleteShapesFromLayer(layers[i], false, false);
			}
			this.RefreshViewer();
			this.RefreshAttributesAsync();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// With confirm true the user can cancel. An empty selection returns before any deletion or
	/// refresh.
	/// </summary>
	internal void DeleteShapesFromLayer(TGIS_LayerVector layer, bool refresh, bool confirm)
	{
		if (confirm && !this.ConfirmSingleLayerDelete(layer))
		{
			return;
		}
		List<long> list = AppHelpers.GetSelectedShapeIds(layer);
		if (list.Count == 0)
		{
			return;
		}
		this.DeleteShapesSafe(layer, list);
		if (refresh)
		{
			this.RefreshViewer();
			this.attrCtrl.ShowShapeFields(null);
		}
	}

	/// <summary>
	/// Unlike the BeginInvoke helpers, Invoke blocks the calling thread until
	/// gclass1_0.AddScenarioFiles has run on the UI thread.
	/// </summary>
	internal void UpdateLayerFiles(string[] files, bool option)
	{
		if (this.InvokeRequired)
		{
			Action<string[], bool> method = new Action<string[], bool>(this.gclass1_0.AddScenarioFiles);
			base.Invoke(method, new object[]
			{
				files,
				option
			});
			return;
		}
		this.gclass1_0.AddScenarioFiles(files, option);
	}

	/// <summary>
	/// Invoke makes the caller wait, so the deletion has finished when this returns.
	/// </summary>
	internal void DeleteShapesSafe(TGIS_LayerVector layer, List<long> uids)
	{
		if (this.InvokeRequired)
		{
			Action<TGIS_LayerVector, List<long>> method = new Action<TGIS_LayerVector, List<long>>(this.DeleteShapes);
			base.Invoke(method, new object[]
			{
				layer,
				uids
			});
			return;
		}
		this.DeleteShapes(layer, uids);
	}

	/// <summary>
	/// Routes deletion by layer kind: known model layers go through DeleteNodesAndLinks, transect
	/// layers through the transect manager, and all others shape by shape with a progress counter.
	/// Afterwards the layer extent, mesh, gallery, status and GIS table are updated.
	/// </summary>
	internal void DeleteShapes(TGIS_LayerVector layer, List<long> uids)
	{
		if (layer == null || uids == null || uids.Count == 0)
		{
			return;
		}
		bool isNetworkLayer = this.IsKnownLayerName(layer.Name);
		// When no project is loaded for the active engine, the layer is treated as plain and only
		// its shapes are deleted.
		if ((this.GetProject() == null && this.IsSwmmEngine()) || (this.GetEpanetProject() == null && this.IsEpanetEngine()))
		{
			isNetworkLayer = false;
		}
		if (isNetworkLayer)
		{
			this.DeleteNodesAndLinks(layer, uids, null);
		}
		else if (!this.GetTransectManager().method_16(layer) && !this.GetTransectManager().method_17(layer))
		{
			ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("679"), layer.Name), uids.Count, false);
			bool isTracked = this.GetRunoffSettings().IsSubcatchmentLayer(layer);
			for (int i = 0; i < uids.Count; i++)
			{
				// Tracked layers hand each shape to GetRunoffSettings rather than deleting it directly
				// from the layer.
				if (isTracked)
				{
					TGIS_Shape tgis_Shape = layer.GetShape(uids[i]);
					tgis_Shape = tgis_Shape.MakeEditable();
					this.GetRunoffSettings().DeleteShape(tgis_Shape);
				}
				else
				{
					layer.Delete(uids[i]);
				}
				progress.Increment(0);
			}
			progress.Finish();
		}
		else
		{
			this.GetTransectManager().DeleteTransects(layer, uids);
		}
		layer.RecalcExtent();
		if (this.IsSwmmEngine() && this.GetMeshBuilder().bool_4)
		{
			this.GetMeshBuilder().OnLayerOpened(layer);
		}
		this.layerCtrl.gclass283_0.RefreshGallery();
		// Passing isNetworkLayer means RefreshStatus checks results only after deletions from
		// model layers.
		this.RefreshStatusSafe(isNetworkLayer);
		if (this.GIStable.IsLayerNamed(layer.Name))
		{
			this.ApplyStableState();
		}
	}

	/// <summary>
	/// Deletes shapes and their matching project objects. With removedLinks null, links attached to
	/// deleted nodes are gathered and deleted too. With a dictionary, those links are kept, their
	/// deleted end is set to "*", and they are recorded there by ID and object type.
	/// </summary>
	internal void DeleteNodesAndLinks(TGIS_LayerVector layer, List<long> uids, Dictionary<string, int> removedLinks)
	{
		if (layer == null || uids == null || uids.Count == 0)
		{
			return;
		}
		List<string> names = new List<string>();
		// Keyed without regard to case, so a link shared by two deleted nodes is gathered once.
		Dictionary<string, TLink> links = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
		bool collectLinks = removedLinks == null;
		TBaseProject tbaseProject = this.GetActiveProject();
		int typeIndex = this.GetLayerTypeIndex(layer);
		int objectType;
		if (this.IsEpanetEngine())
		{
			objectType = typeIndex;
		}
		else
		{
			objectType = typeIndex + 3;
		}
		// Names are read while the shapes still exist; the shapes are deleted from the layer
		// further down.
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape tgis_Shape = layer.GetShape(uids[i]);
			tgis_Shape = tgis_Shape.MakeEditable();
			string name = ShapeExtensions.GetName(tgis_Shape);
			names.Add(name);
		}
		// Attached links and subcatchment outlets are examined only when IsLayerTypeEnabled
		// accepts the layer's index.
		if (this.IsLayerTypeEnabled(typeIndex))
		{
			this.gclass34_0.PrepareProject();
			for (int j = 0; j < names.Count; j++)
			{
				TBaseNode tbaseNode = tbaseProject.LookupNode(objectType, names[j]);
				if (tbaseNode != null)
				{
					for (int k = 0; k < tbaseNode.Links.Count; k++)
					{
						if (collectLinks)
						{
							if (!links.ContainsKey(tbaseNode.Links[k].ID))
							{
								links.Add(tbaseNode.Links[k].ID, tbaseNode.Links[k]);
							}
						}
						else
						{
							if (!removedLinks.ContainsKey(tbaseNode.Links[k].ID))
							{
								removedLinks.Add(tbaseNode.Links[k].ID, tbaseNode.Links[k].ObjType);
							}
							TGIS_Shape linkShape = tbaseNode.Links[k].GetLinkShape();
							this.gclass27_0.OrientLinkShape(linkShape);
							// The end that pointed at the deleted node is cleared: a link whose
							// Node1 matches is detached at its inlet, any other at its outlet.
							if (AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode.Links[k].Node1))
							{
								tbaseNode.Links[k].Node1 = "*";
								this.SetShapeAttribute(linkShape, "InletNode", tbaseNode.Links[k].Node1, true, null, false);
							}
							else
							{
								tbaseNode.Links[k].Node2 = "*";
								this.SetShapeAttribute(linkShape, "OutletNode", tbaseNode.Links[k].Node2, true, null, false);
							}
						}
					}
					// Under SWMM, subcatchments draining to the node get "*" in Data[6] and in the
					// Outlet attribute of their map shape.
					if (this.IsSwmmEngine())
					{
						TNode tnode = (TNode)tbaseNode;
						for (int l = 0; l < tnode.OutletSubcatchments.Count; l++)
						{
							tnode.OutletSubcatchments[l].Data[6] = "*";
							TGIS_Shape subcatchShape = this.gclass27_0.FindSubcatchShape(tnode.OutletSubcatchments[l].ID);
							if (subcatchShape != null)
							{
								this.SetShapeAttribute(subcatchShape, "Outlet", "*", false, null, false);
							}
						}
					}
				}
			}
		}
		// The progress total counts deleted shapes plus gathered links.
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("679"), layer.Name), uids.Count + links.Count, false);
		for (int m = 0; m < uids.Count; m++)
		{
			layer.Delete(uids[m]);
			this.shapeNameIndexes[typeIndex].Unregister(names[m]);
			progress.Increment(0);
		}
		// All project objects of the layer's type are removed in one batch call.
		tbaseProject.DeleteObjects(objectType, names);
		if (this.IsSwmmEngine())
		{
			// Under SWMM, names are merged by category: index 0 as subcatchments, indexes accepted
			// by IsLayerTypeEnabled as nodes, and extended indexes as links.
			if (typeIndex == 0)
			{
				this.GetProject().MergeSubNames(names);
			}
			else if (this.IsLayerTypeEnabled(typeIndex))
			{
				this.GetProject().MergeNodeNames(names);
			}
			else if (this.IsLayerTypeExtended(typeIndex))
			{
				this.GetProject().MergeLinkNames(names);
			}
		}
		if (links.Count > 0)
		{
			List<string> linkIds = new List<string>();
			Dictionary<int, List<string>> idsByType = new Dictionary<int, List<string>>();
			foreach (KeyValuePair<string, TLink> keyValuePair in links)
			{
				TLink value = keyValuePair.Value;
				// Each gathered link can have its own object type, so its index is recomputed from
				// ObjType, minus 3 under SWMM. Links are grouped by object type so each type is
				// deleted in one batch.
				objectType = value.ObjType;
				if (this.IsEpanetEngine())
				{
					typeIndex = objectType;
					layer = (TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[typeIndex]);
				}
				else
				{
					typeIndex = objectType - 3;
					layer = (TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[typeIndex]);
				}
				string id = value.ID;
				this.shapeNameIndexes[typeIndex].DeleteByName(id);
				List<string> typeIds;
				if (!idsByType.ContainsKey(objectType))
				{
					typeIds = new List<string>();
					idsByType.Add(objectType, typeIds);
				}
				else
				{
					typeIds = idsByType[objectType];
				}
				typeIds.Add(id);
				progress.Increment(0);
				linkIds.Add(value.ID);
			}
			foreach (KeyValuePair<int, List<string>> keyValuePair2 in idsByType)
			{
				tbaseProject.DeleteObjects(keyValuePair2.Key, keyValuePair2.Value);
			}
			if (this.IsSwmmEngine())
			{
				this.GetProject().MergeLinkNames(linkIds);
			}
		}
		progress.Finish();
		// When links were gathered, typeIndex now holds the last link's index. Under SWMM a value
		// of 0 skips the final project preparation and profile refresh.
		if (this.IsSwmmEngine() && typeIndex == 0)
		{
			return;
		}
		this.gclass34_0.PrepareProject();
		this.HydraulicPanel.RefreshProfileView();
	}

	/// <summary>
	/// Opens the single selected shape of the current vector layer for editing; points and
	/// selections other than one shape are left alone. Measure-layer cleanup and
	/// ActivateDrawMode(false) run before the selection is checked.
	/// </summary>
	internal void BeginShapeEdit()
	{
		if (!this.tgis_ViewerWnd_0.IsEmpty && this.GetCurrentLayer() != null && !(this.GetCurrentLayer() is TGIS_LayerPixel))
		{
			this.CleanupMeasureLayer();
			this.ActivateDrawMode(false);
			this.IsDirty = false;
			this.tgis_LayerVector_0 = null;
			TGIS_Shape tgis_Shape;
			if (AppHelpers.TryGetSingleSelectedShape((TGIS_LayerVector)this.GetCurrentLayer(), out tgis_Shape) && tgis_Shape != null)
			{
				if (tgis_Shape.ShapeType == TGIS_ShapeType.Point)
				{
					return;
				}
				tgis_Shape = tgis_Shape.MakeEditable();
				this.ShapeEditor.CommitShape(tgis_Shape);
			}
		}
	}

	/// <summary>
	/// Zooms only when at least one selected shape was found.
	/// </summary>
	internal void ZoomToLayers(bool animate)
	{
		if (this.GetLayersExtent(out var extent))
		{
			this.RestoreExtent(animate, extent);
		}
	}

	/// <summary>
	/// Unions the extents of selected shapes on file-backed vector layers, using projected extents
	/// when a layer's coordinate system differs from the viewer's. The result then passes through
	/// ExpandExtentToNodes, the last shape's layer margin, ClampExtent and AddQuarterExtentPadding.
	/// With nothing selected, false is returned along with the adjusted visible extent.
	/// </summary>
	internal bool GetLayersExtent(out TGIS_Extent extent)
	{
		extent = this.tgis_ViewerWnd_0.VisibleExtent;
		if (this.tgis_ViewerWnd_0.IsEmpty)
		{
			return false;
		}
		bool found = false;
		TGIS_Shape tgis_Shape = null;
		for (int i = 0; i < this.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerVector tgis_LayerVector;
			if ((tgis_LayerVector = (this.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)) != null && !string.IsNullOrEmpty(tgis_LayerVector.Path))
			{
				List<long> list = AppHelpers.GetSelectedShapeIds(tgis_LayerVector);
				if (list.Count != 0)
				{
					bool reproject = !tgis_LayerVector.CS.IsSame(this.tgis_ViewerWnd_0.CS);
					for (int j = 0; j < list.Count; j++)
					{
						tgis_Shape = tgis_LayerVector.GetShape(list[j]);
						if (tgis_Shape != null)
						{
							tgis_Shape = tgis_Shape.MakeEditable();
							TGIS_Extent shapeExtent;
							if (reproject)
							{
								shapeExtent = tgis_Shape.ProjectedExtent;
							}
							else
							{
								shapeExtent = tgis_Shape.Extent;
							}
							// The first extent seeds the union; (0,0)-(10,10) followed by
							// (5,5)-(20,8) gives (0,0)-(20,10).
							if (!found)
							{
								extent = shapeExtent;
							}
							else
							{
								extent = TGIS_Utils.GisMaxExtent(extent, shapeExtent);
							}
							found = true;
						}
					}
				}
			}
		}
		// tgis_Shape is the last selected shape visited, or null when none was found.
		this.ExpandExtentToNodes(tgis_Shape, ref extent);
		if (tgis_Shape != null && tgis_Shape.Layer != null)
		{
			extent = VectorLayerExtensions.PadExtentByLayerMargin(tgis_Shape.Layer, extent);
		}
		extent = this.ClampExtent(extent);
		extent = this.AddQuarterExtentPadding(extent);
		return found;
	}

	/// <summary>
	/// Builds a square of half-width GetMinimumScale around the extent's centre and returns it when
	/// it contains the extent, so the result is never smaller than that square. Centre (100,50),
	/// half-size 25 and extent (95,45)-(105,55) give (75,25)-(125,75).
	/// </summary>
	private TGIS_Extent ClampExtent(TGIS_Extent extent)
	{
		TGIS_Point center = TGIS_Utils.GisCenterPoint(extent);
		TGIS_Extent minimumExtent;
		minimumExtent = default(TGIS_Extent);
		double halfSize = this.GetMinimumScale(extent);
		minimumExtent.XMax = center.X + halfSize;
		minimumExtent.XMin = center.X - halfSize;
		minimumExtent.YMax = center.Y + halfSize;
		minimumExtent.YMin = center.Y - halfSize;
		if (TGIS_Utils.GisContainExtent(minimumExtent, extent))
		{
			extent = minimumExtent;
		}
		return extent;
	}

	/// <summary>
	/// Off the UI thread, SetVisibleExtent is queued with BeginInvoke and this returns without
	/// waiting; animate defaults to false.
	/// </summary>
	internal void ZoomToExtent(TGIS_Extent extent, bool animate = false)
	{
		if (this.InvokeRequired)
		{
			Action<TGIS_Extent, bool> method = new Action<TGIS_Extent, bool>(this.SetVisibleExtent);
			base.BeginInvoke(method, new object[]
			{
				extent,
				animate
			});
			return;
		}
		this.SetVisibleExtent(extent, animate);
	}
}
