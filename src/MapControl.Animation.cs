/*
 * Drives playback of model results on the map, plus the tool-browser and clipboard popups and a
 * save/restore of layer visibility. ValidateAndStart rebuilds the shared state: TimeSteps,
 * per-layer dictionaries mapping shape uid to series, and the cell list from LoadJunctions. It
 * then sizes the slider and draws the first frame through ApplyFrame. ToggleAnimation and
 * StopAnimation switch play and pause, with AllowEdit acting as the playing flag. playTimer_Tick
 * moves the slider one step. TimeSteps is filled by whichever loader first finds a series with
 * times, because the loaders only fill it while it is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.Properties;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	internal void ShowTimeSeriesPopup(NCommand command)
	{
		try
		{
			// Background tasks are stopped first, and the popup is abandoned if it cannot activate
			// or a pending grid edit cannot be committed.
			mainForm.StopMapAndDhglTasks();
			if (!MyPopup.CanActivate())
			{
				return;
			}
			if (!mainForm.GIStable.TryCommitGridEdit())
			{
				return;
			}
			int x = command.VisualState.Bounds.X;
			// Screen Y of the bottom edge of the command bar: the bar's screen Y plus the parent's
			// height.
			int num = ((Control)command.Parent).PointToScreen(((Control)Commands).Location).Y + ((Control)command.Parent).Height;
			NPopup nPopup = mainForm.CreatePopup(this);
			// Room left below the bar, which becomes the browser's height; for example, a working
			// area of 1040 and a bar bottom at 160 give 880.
			int height = Screen.PrimaryScreen.WorkingArea.Height - num;
			toolsBrowser toolsBrowser = new toolsBrowser(mainForm, height)
			{
				popup = nPopup
			};
			nPopup.PlacementTarget = (Control)command.Parent;
			// Horizontally aligned with the clicked command; the -2 pulls the popup up by two
			// pixels.
			nPopup.PlacementInfo.Offset = new NPoint(x, -2);
			nPopup.HostedControl = toolsBrowser;
			nPopup.Size = new NSize(toolsBrowser.Size.Width, toolsBrowser.Size.Height);
			// The tool panel can only be sized once the popup is on screen, so sizing is deferred
			// to the Displayed handler.
			nPopup.Displayed += OnPopupDisplayed;
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			// Disposal follows Display directly, so this code expects Display to return once the
			// popup has closed.
			toolsBrowser.Dispose();
			toolsBrowser = null;
			((Component)nPopup).Dispose();
			nPopup = null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void OnPopupDisplayed(object sender, EventArgs e)
	{
		toolsBrowser toolsBrowser = ((NPopup)sender).HostedControl as toolsBrowser;
		if (toolsBrowser != null)
		{
			toolsBrowser.ResizeToolPanel();
		}
	}

	/// <summary>
	/// The single clipboard control is reused for every popup. PasteRequested is cleared before
	/// display, so only a paste chosen during this display runs the clipboard action afterwards.
	/// </summary>
	private void ShowClipboardPopup(int offsetX)
	{
		if (!MyPopup.CanActivate())
		{
			return;
		}
		NPopup nPopup = mainForm.CreatePopup(this);
		nPopup.PlacementTarget = (Control)clipboardCommand.Parent;
		nPopup.PlacementInfo.Offset = new NPoint(offsetX, -2);
		nPopup.HostedControl = clipboard;
		clipboard.popup = nPopup;
		clipboard.PasteRequested = false;
		nPopup.Size = popupSize;
		nPopup.Display();
		MyPopup.lastClickTime = DateTime.Now;
		((Component)nPopup).Dispose();
		if (clipboard.PasteRequested)
		{
			mainForm.RunFocusedClipboardAction();
		}
	}

	/// <summary>
	/// Reapplies the Active flags recorded by SaveAndHideLayers, matching layers by name. Names no
	/// longer found in the viewer are skipped. With nothing saved it returns without refreshing.
	/// </summary>
	internal void RestoreLayerVisibility()
	{
		if (layerVisibility.Count <= 0)
		{
			return;
		}
		foreach (KeyValuePair<string, bool> item in layerVisibility)
		{
			TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(GisViewer, item.Key);
			if (tGIS_Layer != null)
			{
				tGIS_Layer.Active = item.Value;
			}
		}
		// The gallery and viewer are refreshed once after all flags are set, rather than once per
		// layer.
		mainForm.layerCtrl.gclass283_0.RefreshGallery();
		mainForm.RefreshViewer();
	}

	internal void SaveAndHideLayers()
	{
		// Only the latest call's states are kept.
		layerVisibility.Clear();
		for (int i = 0; i < GisViewer.Items.Count; i++)
		{
			TGIS_Layer tGIS_Layer = (TGIS_Layer)(object)GisViewer.Items[i];
			// Cell layers stay visible. When two layers share a name, only the first is recorded
			// and hidden; later ones keep their state.
			if (!VectorLayerExtensions.IsCellLayerType(tGIS_Layer) && !layerVisibility.ContainsKey(tGIS_Layer.Name))
			{
				layerVisibility.Add(tGIS_Layer.Name, tGIS_Layer.Active);
				tGIS_Layer.Active = false;
			}
		}
		mainForm.layerCtrl.gclass283_0.RefreshGallery();
		mainForm.RefreshViewer();
	}

	/// <summary>
	/// Play/pause switch. AllowEdit true means playing. The call does nothing until TimeSteps and
	/// the commands exist.
	/// </summary>
	internal void ToggleAnimation()
	{
		if (TimeSteps == null || moveCommand == null || barAnimate == null)
		{
			return;
		}
		try
		{
			if (AllowEdit)
			{
				// Pausing: the timer stops before the flag clears, and the button goes back to the
				// play icon and labels.
				playTimer.Enabled = false;
				AllowEdit = false;
				moveCommand.Properties.ImageInfo.Image = Resources.Play24;
				moveCommand.Properties.Text = FlowLabel();
				moveCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", moveCommand.Properties.Text) + ColumnLabels()[1]);
				if (mainForm.ModelBridge.bool_2)
				{
					UpdateTimeSeriesValues();
				}
				mainForm.RefreshAttributesAsync();
			}
			else
			{
				// Resuming: the flag and button are updated before the timer starts ticking.
				AllowEdit = true;
				moveCommand.Properties.ImageInfo.Image = Resources.Pause24;
				moveCommand.Properties.Text = RainfallLabel();
				moveCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", moveCommand.Properties.Text) + ElevationLabel());
				playTimer.Enabled = true;
			}
			if (((Control)AnimateControl).Visible)
			{
				((Control)AnimateControl).Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Rebuilds all animation data for the enabled styles and prepares the slider. Problems for the
	/// user are appended to messages. It returns true only when TimeSteps ends up non-null.
	/// </summary>
	private bool ValidateAndStart(StringBuilder messages)
	{
		int num = 0;
		FileType fileType = null;
		TGIS_LayerVector tGIS_DataModel = null;
		// Captured before the commands are disabled below. Only when the play button was disabled
		// on entry is the range reset to the full series.
		bool flag = !moveCommand.Enabled;
		hasPendingChanges = false;
		LayerStyle linkStyle = mainForm.ModelBridge.ThirdStyle;
		LayerStyle nodeStyle = mainForm.ModelBridge.SecondStyle;
		LayerStyle subcatchmentStyle = mainForm.ModelBridge.FirstStyle;
		LayerStyle cellStyle = mainForm.ModelBridge.FifthStyle;
		LayerStyle systemStyle = mainForm.ModelBridge.DifferenceStyle;
		// The two checks run before any state changes; if either adds a message, the method stops.
		if (!linkStyle.IsEnabled && TryAssignField(linkStyle.LowLabel, gclass38_9, linkStyle))
		{
			messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), linkStyle.LowLabel));
		}
		if (!subcatchmentStyle.IsEnabled && TryAssignField(subcatchmentStyle.LowLabel, gclass38_7, subcatchmentStyle))
		{
			messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), subcatchmentStyle.LowLabel));
		}
		if (messages.Length > 0)
		{
			return false;
		}
		if (!mainForm.ModelBridge.IsModified())
		{
			messages.AppendLine(Localizer2.GetLocalizedString("2317"));
			return false;
		}
		try
		{
			// From here on, every false return or exception leaves the commands and slider
			// disabled.
			TimeSteps = null;
			moveCommand.Enabled = false;
			rewindCommand.Enabled = false;
			stepForwardCommand.Enabled = false;
			stepBackCommand.Enabled = false;
			((Control)AnimateControl).Enabled = false;
			// One uid-to-series map per object-type slot, indexed by the layer index used in
			// ApplyFlowLayers and ApplyLinkLayers.
			seriesByLayer = new Dictionary<long, TimeSeriesType>[10];
			for (num = 0; num < AppConstants.ObjectTypeNames.Length; num++)
			{
				seriesByLayer[num] = new Dictionary<long, TimeSeriesType>();
			}
			elevationSeries = new Dictionary<long, TimeSeriesType>();
			fileType = mainForm.GetContext().GetSelectedFile();
			if (subcatchmentStyle.IsEnabled)
			{
				tGIS_DataModel = mainForm.GetLayerByIndex(0);
				// A locked style reuses its already chosen function and expression instead of
				// searching the file by label.
				if (subcatchmentStyle.IsLocked)
				{
					AssignSeriesToShapes(tGIS_DataModel, subcatchmentStyle.SelectedFunction, subcatchmentStyle.Expression, seriesByLayer[0]);
				}
				else
				{
					// A failed lookup aborts only when project list 3 has entries; otherwise
					// subcatchments are just left unanimated.
					if (!TryLinkSeriesToLayer(fileType, AppConstants.OpenMenuLabel, subcatchmentStyle, tGIS_DataModel, seriesByLayer[0]) && mainForm.GetProject() != null && mainForm.GetProject().Lists[3].Count > 0)
					{
						return false;
					}
					// Inflow series for the runoff layer go into elevationSeries, not
					// seriesByLayer[0].
					if (mainForm.GetRunoffSettings().IsEnabled() && mainForm.GetContext().FindByPath(mainForm.gclass1_0.string_114) is FileType inflowfileType && mainForm.GetRunoffSettings().imethod_10(out tGIS_DataModel))
					{
						TryLinkSeriesToLayer(inflowfileType, AppConstants.OpenMenuLabel, subcatchmentStyle, tGIS_DataModel, elevationSeries);
					}
				}
			}
			if (nodeStyle.IsEnabled && !ApplyFlowLayers(fileType))
			{
				return false;
			}
			if (linkStyle.IsEnabled && !ApplyLinkLayers(fileType))
			{
				return false;
			}
			if (mainForm.ModelBridge.bool_2 || systemStyle.IsEnabled)
			{
				LoadTimeStepsFromFunction(fileType, AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
			}
			if (cellStyle.IsEnabled && !LoadJunctions(fileType))
			{
				// Turning the style off keeps later frames from trying to draw cells that failed
				// to load.
				cellStyle.IsEnabled = false;
				return false;
			}
			if (mainForm.ModelBridge.SixthStyle.IsEnabled)
			{
				LoadTimeStepsFromFunction(fileType, AppConstants.PrintMenuTitle, AppConstants.RemoveLabel);
			}
			// EPANET fallback: when nothing else supplied times, the file's own time array is
			// copied.
			if (mainForm.IsEpanetEngine() && mainForm.ModelBridge.EpanetStyle.bool_0 && TimeSteps == null && fileType != null)
			{
				TimeSteps = new DateTime[fileType.TimeArray.Length];
				Array.Copy(fileType.TimeArray, TimeSteps, fileType.TimeArray.Length);
			}
			if (TimeSteps == null)
			{
				return false;
			}
			// The maximum is clamped to the last index. For example, 48 time steps give a maximum
			// of 47.
			AnimateControl.SetMaximumAndClamp(TimeSteps.Length - 1);
			if (flag)
			{
				AnimateControl.SetRange(0, TimeSteps.Length - 1);
				AnimateControl.SetCurrentValue(0);
			}
			RefreshSelectedJunction();
			ApplyFrame();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		moveCommand.Enabled = true;
		((Control)AnimateControl).Enabled = true;
		// Step buttons follow the slider position, and rewind is allowed exactly when stepping
		// back is.
		stepBackCommand.Enabled = AnimateControl.CanDecrease();
		stepForwardCommand.Enabled = AnimateControl.CanIncrease();
		rewindCommand.Enabled = stepBackCommand.Enabled;
		return true;
	}

	/// <summary>
	/// Fills TimeSteps from the first location of the first function matching category and type. It
	/// stops at that first match even if it supplies nothing. A series with only one time is
	/// ignored, so at least two steps are needed.
	/// </summary>
	private void LoadTimeStepsFromFunction(FileType fileType, string category, string type)
	{
		if (TimeSteps != null)
		{
			return;
		}
		foreach (FunctionType fn in fileType.Fns)
		{
			if (fn.CategoryIs(category) && fn.TypeIs(type))
			{
				if (fn.Locations != null && fn.Locations.Count != 0)
				{
					TimeSeriesType timeSeriesType = fn.Locations[0];
					if (timeSeriesType.Time != null && 1 < timeSeriesType.Time.Length)
					{
						TimeSteps = new DateTime[timeSeriesType.Time.Length];
						Array.Copy(timeSeriesType.Time, TimeSteps, timeSeriesType.Time.Length);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Links node series into seriesByLayer at the same index as the layer: 1 to 4 for SWMM, 0 to 2
	/// for EPANET. The first layer whose series cannot be linked makes the whole call return false.
	/// </summary>
	private bool ApplyFlowLayers(FileType fileType)
	{
		int firstLayer;
		int lastLayer;
		if (mainForm.IsEpanetEngine())
		{
			firstLayer = 0;
			lastLayer = 2;
		}
		else
		{
			firstLayer = 1;
			lastLayer = 4;
		}
		LayerStyle nodeStyle = mainForm.ModelBridge.SecondStyle;
		for (int i = firstLayer; i <= lastLayer; i++)
		{
			TGIS_LayerVector tGIS_DataModel = mainForm.GetLayerByIndex(i);
			if (nodeStyle.IsLocked)
			{
				AssignSeriesToShapes(tGIS_DataModel, nodeStyle.SelectedFunction, nodeStyle.Expression, seriesByLayer[i]);
			}
			else if (!TryLinkSeriesToLayer(fileType, AppConstants.SaveMenuLabel, nodeStyle, tGIS_DataModel, seriesByLayer[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same as ApplyFlowLayers for links, over layers 5 to 9 for SWMM or 3 to 5 for EPANET, using
	/// the PrintMenuTitle category.
	/// </summary>
	private bool ApplyLinkLayers(FileType fileType)
	{
		int firstLayer;
		int lastLayer;
		if (mainForm.IsEpanetEngine())
		{
			firstLayer = 3;
			lastLayer = 5;
		}
		else
		{
			firstLayer = 5;
			lastLayer = 9;
		}
		LayerStyle linkStyle = mainForm.ModelBridge.ThirdStyle;
		for (int i = firstLayer; i <= lastLayer; i++)
		{
			TGIS_LayerVector tGIS_DataModel = mainForm.GetLayerByIndex(i);
			if (linkStyle.IsLocked)
			{
				AssignSeriesToShapes(tGIS_DataModel, linkStyle.SelectedFunction, linkStyle.Expression, seriesByLayer[i]);
			}
			else if (!TryLinkSeriesToLayer(fileType, AppConstants.PrintMenuTitle, linkStyle, tGIS_DataModel, seriesByLayer[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// On SWMM, rebuilds the overlay when only cell-type styles (fifth or sixth) are active. It
	/// also finds the CellSource behind the shape selected on the "2D cells" layer.
	/// </summary>
	private void RefreshSelectedJunction()
	{
		if (mainForm.IsEpanetEngine())
		{
			return;
		}
		LayerStyle cellStyle = mainForm.ModelBridge.FifthStyle;
		if (animateCommand.Checked && !mainForm.ModelBridge.FirstStyle.IsEnabled && !mainForm.ModelBridge.SecondStyle.IsEnabled && !mainForm.ModelBridge.ThirdStyle.IsEnabled && !mainForm.ModelBridge.bool_2 && !mainForm.ModelBridge.DifferenceStyle.IsEnabled)
		{
			if (cellStyle.IsEnabled)
			{
				animateOverlay.UpdateStyle(cellStyle);
			}
			if (cellStyle.IsEnabled || mainForm.ModelBridge.SixthStyle.IsEnabled)
			{
				// The last argument tells the overlay whether functionCount selects the outflow
				// series (value 1).
				animateOverlay.RebuildCells(GisViewer, animatedShapes, cellStyle.IsEnabled, functionCount == 1);
				((Control)animateOverlay).Visible = true;
			}
			if (mainForm.ModelBridge.SixthStyle.IsEnabled || cellStyle.IsEnabled)
			{
				mainForm.GetMeshBuilder().RebuildCells(true);
			}
		}
		// Cleared every time, so a stale cell is never kept when the selection or layer changed.
		selectedJunction = null;
		if (cellStyle.IsEnabled)
		{
			mainForm.GetMeshBuilder().LoadPendingShapes(null);
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(object)GisViewer.Get("2D cells");
			if ((object)mainForm.GetCurrentLayer() == tGIS_LayerVector && (object)tGIS_LayerVector != null)
			{
				mainForm.GetSelectedShapeState(out var flag, out var flag2, out var shape);
				// Cells are matched by comparing the selected shape's Uid with each CellSource.Id;
				// the first match wins.
				if (flag2 && shape != null)
				{
					long uid = shape.Uid;
					for (int i = 0; i < animatedShapes.Count; i++)
					{
						CellSource cell = animatedShapes[i];
						if (cell.Id == uid)
						{
							selectedJunction = cell;
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Pauses playback, then redraws the overlay only when it is the sole active display and its
	/// size has changed. All other cases return after the pause.
	/// </summary>
	internal void UpdateAnimationState()
	{
		if (mainForm.ModelBridge.FifthStyle == null || mainForm.ModelBridge.FirstStyle == null)
		{
			return;
		}
		if (AllowEdit)
		{
			ToggleAnimation();
		}
		if (!((Control)this).Visible || mainForm.BackstageVisible() || mainForm.ModelBridge.FirstStyle.IsEnabled || mainForm.ModelBridge.SecondStyle.IsEnabled || mainForm.ModelBridge.ThirdStyle.IsEnabled || mainForm.ModelBridge.bool_2 || mainForm.ModelBridge.DifferenceStyle.IsEnabled || (!mainForm.ModelBridge.FifthStyle.IsEnabled && !mainForm.ModelBridge.SixthStyle.IsEnabled) || !animateCommand.Checked || !((Control)pnlAnimate).Visible || !animateOverlay.HasSizeChanged())
		{
			return;
		}
		((Control)animateOverlay).Visible = false;
		RefreshSelectedJunction();
		ApplyFrame();
	}

	/// <summary>
	/// Builds animatedShapes from mesh shapes that carry a JunName found among the depthFunction
	/// locations. It also picks activeFunction by functionCount: 0 and 2 use depthFunction, 1 uses
	/// outflowFunction, anything else uses the fifth style's function. It returns true only if at
	/// least one cell was built.
	/// </summary>
	private bool LoadJunctions(FileType fileType)
	{
		try
		{
			if (animatedShapes == null)
			{
				animatedShapes = new List<CellSource>();
			}
			else
			{
				animatedShapes.Clear();
			}
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, int> dictionary2 = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, int> activeIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			activeFunction = null;
			depthFunction = (outflowFunction = null);
			CollectFunctionIndex(fileType, AppConstants.ConnectionLabel, dictionary, out var function);
			depthFunction = function;
			// Without any depthFunction locations no cell can qualify, so the method gives up
			// before touching the mesh layer.
			if (dictionary.Count == 0)
			{
				return false;
			}
			if (!mainForm.GetMeshBuilder().method_43(out var tGIS_DataModel))
			{
				return false;
			}
			CollectFunctionIndex(fileType, AppConstants.MessageTitleText, dictionary2, out function);
			outflowFunction = function;
			if (functionCount == 0)
			{
				activeFunction = depthFunction;
				activeIndex = dictionary;
			}
			else if (functionCount == 1)
			{
				activeFunction = outflowFunction;
				activeIndex = dictionary2;
			}
			else if (functionCount == 2)
			{
				activeFunction = depthFunction;
				activeIndex = dictionary;
			}
			else
			{
				// A dirty style supplies its selected function directly. Its location IDs are
				// indexed here, keeping the first index for duplicates, and TimeSteps is seeded
				// from any location with times.
				if (mainForm.ModelBridge.FifthStyle.IsDirty)
				{
					function = mainForm.ModelBridge.FifthStyle.SelectedFunction;
					int num = 0;
					while (num < function.Locations.Count)
					{
						TimeSeriesType timeSeriesType = function.Locations[num];
						if (TimeSteps == null && timeSeriesType.Time != null)
						{
							TimeSteps = new DateTime[timeSeriesType.Time.Length];
							Array.Copy(timeSeriesType.Time, TimeSteps, timeSeriesType.Time.Length);
						}
						if (!activeIndex.ContainsKey(timeSeriesType.ID))
						{
							activeIndex.Add(timeSeriesType.ID, num);
						}
						num++;
					}
				}
				else
				{
					CollectFunctionIndex(fileType, mainForm.ModelBridge.FifthStyle.LowLabel, activeIndex, out function);
				}
				activeFunction = function;
			}
			if (activeFunction == null || activeIndex.Count == 0)
			{
				return false;
			}
			List<long> list = AppHelpers.GetAllShapeIds(tGIS_DataModel);
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape sourceShape = tGIS_DataModel.GetShape(list[i]);
				sourceShape = sourceShape.MakeEditable();
				string text = AppHelpers.GetShapeFieldString(sourceShape, "JunName");
				if (string.IsNullOrEmpty(text))
				{
					continue;
				}
				// The Elevation field seeds the cell, but the value is replaced from the "Area"
				// field once the cell qualifies.
				CellSource cell = new CellSource(list[i], text, AppHelpers.ToDoubleOrZero(sourceShape.GetField("Elevation")));
				if (!dictionary.ContainsKey(text))
				{
					continue;
				}
				dictionary.TryGetValue(text, out var value);
				cell.UpstreamIndex = value;
				cell.Elevation = AppHelpers.ToDoubleOrZero(sourceShape.GetField("Area"));
				if (dictionary2.ContainsKey(text))
				{
					dictionary2.TryGetValue(text, out value);
					cell.DownstreamIndex = value;
				}
				// OutletIndex is the location index used for drawing, taken from the index that
				// matches functionCount.
				if (functionCount == 0)
				{
					cell.OutletIndex = cell.UpstreamIndex;
				}
				else if (functionCount == 1)
				{
					cell.OutletIndex = cell.DownstreamIndex;
				}
				else if (functionCount == 2)
				{
					cell.OutletIndex = cell.UpstreamIndex;
				}
				else if (mainForm.ModelBridge.FifthStyle.IsDirty)
				{
					// For a dirty custom function, cells are keyed by shape name, not JunName.
					// Shapes missing from that index are dropped entirely, while a non-dirty
					// custom lookup keeps them without an OutletIndex.
					text = ShapeExtensions.GetName(sourceShape);
					if (!activeIndex.ContainsKey(text))
					{
						continue;
					}
					activeIndex.TryGetValue(text, out value);
					cell.OutletIndex = value;
				}
				else if (activeIndex.ContainsKey(text))
				{
					activeIndex.TryGetValue(text, out value);
					cell.OutletIndex = value;
				}
				animatedShapes.Add(cell);
			}
			// In mode 2 the style range spans 0 to the largest Elevation times series maximum. For
			// example, a cell value of 50 and a series maximum of 2.4 give an upper bound of 120.
			if (functionCount == 2 && depthFunction != null)
			{
				double maxRange = 0.0;
				for (int j = 0; j < animatedShapes.Count; j++)
				{
					if (0 <= animatedShapes[j].UpstreamIndex)
					{
						TimeSeriesType timeSeriesType2 = depthFunction.Locations[animatedShapes[j].UpstreamIndex];
						double cellRange = animatedShapes[j].Elevation * timeSeriesType2.MaxValue;
						if (cellRange > maxRange)
						{
							maxRange = cellRange;
						}
					}
				}
				if (maxRange > 0.0)
				{
					mainForm.ModelBridge.FifthStyle.SetRange(maxRange, 0.0);
				}
			}
			// Kept for ApplyFrame, which activates and updates this layer each frame.
			tgis_LayerVector_0 = tGIS_DataModel;
			return 0 < animatedShapes.Count;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Returns the function for the current functionCount from the selected file, using the same
	/// mapping as LoadJunctions. GetOrAddFunctionByCategory can create it. The function is loaded
	/// on demand, and the activeFunction field is overwritten.
	/// </summary>
	internal FunctionType GetActiveFunction()
	{
		FileType fileType = mainForm.GetContext().GetSelectedFile();
		if (functionCount == 0)
		{
			activeFunction = fileType.GetOrAddFunctionByCategory(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel);
		}
		else if (functionCount == 1)
		{
			activeFunction = fileType.GetOrAddFunctionByCategory(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
		}
		else if (functionCount == 2)
		{
			activeFunction = fileType.GetOrAddFunctionByCategory(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel);
		}
		else
		{
			activeFunction = fileType.GetOrAddFunctionByCategory(AppConstants.SaveMenuLabel, mainForm.ModelBridge.FifthStyle.LowLabel);
		}
		if (activeFunction != null && !activeFunction.Loaded)
		{
			activeFunction.Load(activeFunction.Index);
		}
		return activeFunction;
	}

	/// <summary>
	/// Indexes the locations of the first SaveMenuLabel function of the given type that has
	/// locations; duplicate IDs keep their first index. If the only matches have no locations,
	/// function still ends up as the last one, with nothing indexed. TimeSteps is seeded from the
	/// first location with times if still null.
	/// </summary>
	private void CollectFunctionIndex(FileType fileType, string type, Dictionary<string, int> indexById, out FunctionType function)
	{
		function = null;
		string category = AppConstants.SaveMenuLabel;
		foreach (FunctionType fn in fileType.Fns)
		{
			if (fn.CategoryIs(category) && fn.TypeIs(type))
			{
				function = fn;
				if (fn.Locations != null && fn.Locations.Count != 0)
				{
					for (int i = 0; i < fn.Locations.Count; i++)
					{
						TimeSeriesType timeSeriesType = fn.Locations[i];
						if (TimeSteps == null && timeSeriesType.Time != null)
						{
							TimeSteps = new DateTime[timeSeriesType.Time.Length];
							Array.Copy(timeSeriesType.Time, TimeSteps, timeSeriesType.Time.Length);
						}
						if (!indexById.ContainsKey(timeSeriesType.ID))
						{
							indexById.Add(timeSeriesType.ID, i);
						}
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Finds the first function of the category whose type equals the style's label. If it has
	/// locations, it becomes style.SelectedFunction and its series are linked to the layer's
	/// shapes. Null file, no match, an empty match or an exception all return false.
	/// </summary>
	private bool TryLinkSeriesToLayer(FileType fileType, string category, LayerStyle style, TGIS_LayerVector layer, Dictionary<long, TimeSeriesType> seriesByUid)
	{
		string text = ((style != null) ? style.LowLabel : null);
		try
		{
			if (fileType == null)
			{
				return false;
			}
			// On the subcatchment layer, a style labelled ViewLabel is looked up under ToolsLabel
			// instead.
			if (mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer) && AppHelpers.EqualsIgnoreCaseTrimmed(AppConstants.ViewLabel, text))
			{
				text = AppConstants.ToolsLabel;
			}
			foreach (FunctionType fn in fileType.Fns)
			{
				if (fn.CategoryIs(category) && fn.TypeIs(text))
				{
					if (fn.Locations != null && fn.Locations.Count != 0)
					{
						style.SelectedFunction = fn;
						AssignSeriesToShapes(layer, fn, style.Expression, seriesByUid);
						return true;
					}
					return false;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Pairs each shape with the location whose ID equals the shape's name, ignoring case, and adds
	/// it to seriesByUid. Shapes already in the map keep their earlier series. That matters when
	/// one map is shared across layers, such as ApplyFlowLayers' slot per layer.
	/// </summary>
	private void AssignSeriesToShapes(TGIS_LayerVector layer, FunctionType function, string fieldName, Dictionary<long, TimeSeriesType> seriesByUid)
	{
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		if (list == null || list.Count == 0 || function == null)
		{
			return;
		}
		int num = layer.FindFieldInternal(fieldName);
		Dictionary<string, int> dictionary = BuildLocationIndex(function);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(list[i]);
			shape = shape.MakeEditable();
			string text = ShapeExtensions.GetName(shape);
			if (!dictionary.ContainsKey(text))
			{
				// Unmatched shapes have the field set to 0, but only when the field index is above
				// 0.
				if (0 < num)
				{
					shape.SetField(fieldName, 0);
				}
			}
			else if (!seriesByUid.ContainsKey(shape.Uid))
			{
				dictionary.TryGetValue(text, out var value);
				TimeSeriesType value2 = function.Locations[value];
				seriesByUid.Add(shape.Uid, value2);
			}
		}
	}

	/// <summary>
	/// Maps location ID to list index, ignoring case, loading each series first. A repeated ID
	/// makes Dictionary.Add throw, which surfaces in the callers' try blocks. TimeSteps is seeded
	/// here only for files that support scenarios.
	/// </summary>
	private Dictionary<string, int> BuildLocationIndex(FunctionType function)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < function.Locations.Count; i++)
		{
			TimeSeriesType timeSeriesType = function.Locations[i];
			if (!timeSeriesType.IsLoaded)
			{
				timeSeriesType.EnsureLoaded();
			}
			if (TimeSteps == null && function.TSFile.SupportScenario)
			{
				TimeSteps = new DateTime[timeSeriesType.Time.Length];
				Array.Copy(timeSeriesType.Time, TimeSteps, timeSeriesType.Time.Length);
			}
			dictionary.Add(timeSeriesType.ID, i);
		}
		return dictionary;
	}

	private void playTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			// hasPendingChanges blocks a nested tick while Application.DoEvents below is still
			// handling this one. Ticks are also skipped while IsReady2 is true.
			if (!hasPendingChanges && !mainForm.IsReady2())
			{
				hasPendingChanges = true;
				int num = AnimateControl.GetCurrentValue();
				num++;
				// Past the range end the position wraps to RangeStart. For example, with a range
				// of 0 to 47, a value of 47 becomes 48, which exceeds 47, so it becomes 0.
				if (num > AnimateControl.RangeEnd)
				{
					// While loopCommand is checked, reaching the end stops the timer and hands
					// over to loopCommand_Click.
					if (loopCommand.Checked)
					{
						playTimer.Enabled = false;
						loopCommand_Click(null, null);
					}
					num = AnimateControl.RangeStart;
				}
				AnimateControl.SetCurrentValue(num);
				Application.DoEvents();
				if (loopCommand.Checked)
				{
					// Each step is captured only while loopCommand is checked.
					recorder.CaptureFrame();
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			AppHelpers.ShowErrorDialog(ex, null);
			// On error, a checked loop is unchecked and the timer stopped, so the same failure
			// does not repeat every tick.
			if (loopCommand.Checked)
			{
				loopCommand.Checked = false;
				playTimer.Enabled = false;
			}
		}
		finally
		{
			// Always cleared, so an exception cannot leave ticks blocked.
			hasPendingChanges = false;
		}
	}

	internal bool SeekToFrame(int frame)
	{
		// The frame must be below RangeEnd, so RangeEnd itself is refused. For example, with an
		// end of 47, 46 is applied and 47 returns false. Negative values are not checked here.
		if (AnimateControl != null && frame < AnimateControl.RangeEnd)
		{
			AnimateControl.SetCurrentValue(frame);
			ApplyFrame();
			return true;
		}
		return false;
	}

	internal void StopAnimation()
	{
		if (moveCommand == null)
		{
			return;
		}
		if (playTimer != null && playTimer.Enabled)
		{
			playTimer.Enabled = false;
		}
		// Rewinds to the range start and restores the play button. AllowEdit is cleared last,
		// after the refresh.
		AnimateControl.ResetToRangeStart();
		moveCommand.Properties.ImageInfo.Image = Resources.Play24;
		moveCommand.Properties.Text = FlowLabel();
		moveCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", moveCommand.Properties.Text) + ColumnLabels()[1]);
		if (mainForm.ModelBridge.bool_2)
		{
			UpdateTimeSeriesValues();
		}
		((Control)barAnimate).Refresh();
		AllowEdit = false;
	}

	internal void StepForward()
	{
		// No range check is done here.
		int num = AnimateControl.GetCurrentValue();
		num++;
		AnimateControl.SetCurrentValue(num);
	}

	internal void StepBackward()
	{
		int num = AnimateControl.GetCurrentValue();
		num--;
		AnimateControl.SetCurrentValue(num);
	}

	/// <summary>
	/// Outputs the DateTimes at the slider's range ends. On failure both hold the current time. It
	/// is true only when both indices fall inside TimeSteps, the end index is above 0, and start is
	/// strictly earlier than end.
	/// </summary>
	internal bool GetCurrentTimeRange(out DateTime start, out DateTime end)
	{
		start = (end = DateTime.Now);
		int startIndex = AnimateControl.RangeStart;
		if (TimeSteps == null)
		{
			return false;
		}
		if (0 <= startIndex && startIndex < TimeSteps.Length)
		{
			start = TimeSteps[startIndex];
			int endIndex = AnimateControl.RangeEnd;
			if (0 < endIndex && endIndex < TimeSteps.Length)
			{
				end = TimeSteps[endIndex];
				return start < end;
			}
			return false;
		}
		return false;
	}

	private bool ShouldRedrawMap()
	{
		// Starts from bool_2. It is forced false when any of the first, second, third, fifth,
		// sixth or difference styles, or the EPANET style flag, is on.
		bool result = mainForm.ModelBridge.bool_2;
		if (mainForm.ModelBridge.FifthStyle.IsEnabled && !string.IsNullOrEmpty(mainForm.ModelBridge.FifthStyle.Expression) && depthFunction != null && !((Control)animateOverlay).Visible)
		{
			result = false;
		}
		if (mainForm.ModelBridge.FirstStyle.IsEnabled)
		{
			result = false;
		}
		if (mainForm.ModelBridge.SecondStyle.IsEnabled)
		{
			result = false;
		}
		if (mainForm.ModelBridge.ThirdStyle.IsEnabled)
		{
			result = false;
		}
		if (mainForm.IsEpanetEngine() && mainForm.ModelBridge.EpanetStyle.bool_0)
		{
			result = false;
		}
		if (mainForm.ModelBridge.DifferenceStyle.IsEnabled)
		{
			result = false;
		}
		if (mainForm.ModelBridge.FifthStyle.IsEnabled)
		{
			result = false;
		}
		if (mainForm.ModelBridge.SixthStyle.IsEnabled)
		{
			result = false;
		}
		return result;
	}

	internal void ApplyFrame()
	{
		// Hidden-and-playing skips the frame; hidden-but-paused still draws. The index check
		// ensures TimeSteps[current] below is in range.
		if (mainForm.ModelBridge.FirstStyle == null || !((Control)this).Visible && AllowEdit || !animateCommand.Checked || TimeSteps == null || AnimateControl.GetCurrentValue() >= TimeSteps.Length)
		{
			return;
		}
		UpdateTimeLabel();
		if (mainForm.ModelBridge.FifthStyle.IsEnabled)
		{
			if (!string.IsNullOrEmpty(mainForm.ModelBridge.FifthStyle.Expression) && depthFunction != null)
			{
				if (((Control)animateOverlay).Visible)
				{
					animateOverlay.UpdateCellValues(mainForm);
				}
				else
				{
					if (!((TGIS_Layer)tgis_LayerVector_0).Active)
					{
						((TGIS_Layer)tgis_LayerVector_0).Active = true;
						mainForm.layerCtrl.gclass283_0.RefreshLayerItem(tgis_LayerVector_0);
					}
					foreach (CellSource item in animatedShapes)
					{
						UpdateAnimatedShape(tgis_LayerVector_0, item, null);
					}
				}
			}
			else
			{
				// A fifth style without an expression or without depthFunction is switched off
				// instead of drawn.
				mainForm.ModelBridge.FifthStyle.IsEnabled = false;
			}
		}
		if (mainForm.ModelBridge.SixthStyle.IsEnabled)
		{
			if ((object)tgis_LayerVector_0 == null)
			{
				// With no cell layer loaded, the mesh builder's layer is fetched into workLayer,
				// so tgis_LayerVector_0 can still be null on the next check.
				mainForm.GetMeshBuilder().method_43(out workLayer);
			}
			if ((object)tgis_LayerVector_0 != null && !((TGIS_Layer)tgis_LayerVector_0).Active && !((Control)animateOverlay).Visible)
			{
				((TGIS_Layer)tgis_LayerVector_0).Active = true;
				mainForm.layerCtrl.gclass283_0.RefreshLayerItem(tgis_LayerVector_0);
			}
		}
		if (((Control)animateOverlay).Visible)
		{
			((Control)animateOverlay).Refresh();
		}
		if (mainForm.IsEpanetEngine())
		{
			// EPANET receives the step index, while SWMM receives the timestamp at that index
			// further below.
			LayerFieldWriter.WriteTimeStep(AnimateControl.GetCurrentValue());
		}
		if (mainForm.ModelBridge.FirstStyle.IsEnabled)
		{
			RefreshTimeSeriesLayers(mainForm.ModelBridge.FirstStyle.UseAbsoluteRange);
		}
		if (mainForm.ModelBridge.SecondStyle.IsEnabled)
		{
			ApplyNodeTimeSeries(mainForm.ModelBridge.SecondStyle.UseAbsoluteRange);
		}
		if (mainForm.ModelBridge.ThirdStyle.IsEnabled)
		{
			ApplyLinkTimeSeries(mainForm.ModelBridge.ThirdStyle.UseAbsoluteRange);
		}
		if (mainForm.IsEpanetEngine())
		{
			if (mainForm.ModelBridge.EpanetStyle.bool_0)
			{
				mainForm.ModelBridge.EpanetStyle.ApplyAnimationStep(AnimateControl.GetCurrentValue());
			}
		}
		else
		{
			mainForm.gclass1_0.SetTimestamp(TimeSteps[AnimateControl.GetCurrentValue()]);
		}
		// The map redraw depends on what is active: the animated-layer refresh, a plain map
		// invalidation when neither bool_2 nor the difference style is on, or otherwise a value
		// update without redrawing. While loopCommand is checked, the map is also refreshed
		// immediately, presumably so the captured frame shows the new step.
		if (ShouldRedrawMap())
		{
			RefreshAnimatedLayer();
		}
		else if (!mainForm.ModelBridge.bool_2 && !mainForm.ModelBridge.DifferenceStyle.IsEnabled)
		{
			if (!((Control)animateOverlay).Visible)
			{
				ViewerExtensions.InvalidateMapSafe(GisViewer);
				if (loopCommand.Checked)
				{
					((Control)GisViewer).Refresh();
				}
			}
		}
		else
		{
			UpdateTimeSeriesValues();
		}
		UpdateAnimationState2();
	}
}
