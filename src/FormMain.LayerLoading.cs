/*
 * Loads map layers into the form's GIS viewer and manages the viewer's interaction modes around
 * them. Paths from the open dialog, a single path or a list go through AddLayers into
 * AddLayerFromFile. That method hands some extensions to dedicated importers; for other files it
 * creates the layer, resolves name clashes, confirms an unknown coordinate system, configures and
 * registers the layer, then fits the view. The mode methods share the viewer's Mode, the
 * IsAwaitingSecondClick and IsDrawingArea flags and a scratch layer looked up by a fixed name, and
 * several of them require EndShapeEdit to succeed before changing anything. Layer order is changed
 * by rotating entries in the viewer's item list, and the extent helpers either union layer extents
 * or decide whether the view must move to show a new layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
			/// <summary>
			/// Writes the union extent of file-backed layers, in viewer coordinates, to the out
			/// parameter. It starts from the current visible extent, which is returned unchanged
			/// when the viewer is empty. Otherwise the first qualifying layer replaces that start
			/// and later layers are merged with GisMaxExtent. Web tile layers and layers with no
			/// Path are skipped, so when none qualify the visible extent stays the base for the
			/// merges below.
			/// </summary>
			internal void ComputeLayersExtent(out TGIS_Extent extent, bool addMargin)
			{
						bool hasExtent = false;
						extent = tgis_ViewerWnd_0.VisibleExtent;
						if (tgis_ViewerWnd_0.IsEmpty)
						{
									return;
						}
						// Set only when the viewer holds layers, because the empty case has
						// already returned.
						HasVisibleLayers = true;
						for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
						{
									TGIS_Layer layer = (TGIS_Layer)tgis_ViewerWnd_0.Items.get_Items(i);
									if (layer != null && !VectorLayerExtensions.IsWebTileLayer(layer) && !string.IsNullOrEmpty(layer.Path))
									{
												TGIS_Extent layerExtent = layer.Extent;
												// A layer in another coordinate system contributes
												// its projected extent, so every merged extent is in
												// the viewer's units.
												if (layer.CS != null && !layer.CS.IsSame(tgis_ViewerWnd_0.CS))
												{
															layerExtent = layer.ProjectedExtent;
												}
												if (hasExtent)
												{
															extent = TGIS_Utils.GisMaxExtent(extent, layerExtent);
												}
												else
												{
															extent = layerExtent;
															hasExtent = true;
												}
									}
						}
						// The named point layer is merged only while the map panel reports
						// Filled2, and it is always merged into the extent rather than replacing
						// it, even when no layer qualified above.
						if (MapPanel.method_12().Filled2)
						{
									TGIS_Layer poiLayer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get("__PCSWMM_POI_Layer__");
									if (poiLayer != null)
									{
												TGIS_Extent poiExtent = poiLayer.Extent;
												if (poiLayer.CS != null && !poiLayer.CS.IsSame(tgis_ViewerWnd_0.CS))
												{
															poiExtent = poiLayer.ProjectedExtent;
												}
												extent = TGIS_Utils.GisMaxExtent(extent, poiExtent);
									}
						}
						// A zero height or width, as from a single point, is widened by one unit
						// each way: a point at (10, 20) becomes X 9..11 and Y 19..21.
						if (extent.YMax == extent.YMin)
						{
									extent.YMax += 1.0;
									extent.YMin -= 1.0;
						}
						if (extent.XMax == extent.XMin)
						{
									extent.XMax += 1.0;
									extent.XMin -= 1.0;
						}
						// The margin is applied last, so it works on the already widened extent.
						if (addMargin)
						{
									extent = AddExtentMargin(extent);
						}
			}

			/// <summary>
			/// Returns the viewer to select mode, first ending any pending two-click action.
			/// </summary>
			internal void RefreshMapState()
			{
						if (IsAwaitingSecondClick)
						{
									IsAwaitingSecondClick = false;
									((Control) tgis_ViewerWnd_0).Refresh();
						}
						// When method_63 reports true, the editing session is ended before the
						// mode changes.
						if (MapPanel.method_63())
						{
									EndEditing();
						}
						// With command 15 checked, only the mode is switched; EndShapeEdit, the
						// measure cleanup, the tab activation and the attribute refresh are all
						// skipped.
						if (MapPanel.ncommand_15.Checked)
						{
									tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
									return;
						}
						// If the current shape edit cannot be ended, nothing further changes here.
						if (!EndShapeEdit())
						{
									return;
						}
						// Read before the cleanup and the mode change, so the final attribute
						// refresh depends on the navigator state as it was on entry.
						bool navigatorChecked = IsNavigatorChecked();
						CleanupMeasureLayer();
						// The tab is not activated while the hydraulic panel has focus, so focus
						// stays there.
						if (!HydraulicPanel.ContainsFocus)
						{
									draggableTab1.Activate();
						}
						tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
						MapPanel.CheckSelectTool();
						((Control) tgis_ViewerWnd_0).Refresh();
						if (navigatorChecked)
						{
									RefreshAttributesAsync();
						}
			}

			/// <summary>
			/// Switches the viewer to a zoom tool, but only after the current shape edit ends
			/// successfully.
			/// </summary>
			internal void ResetViewerMode()
			{
						if (!EndShapeEdit())
						{
									return;
						}
						if (IsAwaitingSecondClick)
						{
									IsAwaitingSecondClick = false;
									((Control) tgis_ViewerWnd_0).Refresh();
						}
						CleanupMeasureLayer();
						// The mode follows the image shown on command 18: when it is the same
						// image as command 20's, the viewer uses UserDefined mode, otherwise plain
						// Zoom.
						if (MapPanel.ncommand_18.Properties.ImageInfo.Image == MapPanel.ncommand_20.Properties.ImageInfo.Image)
						{
									tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.UserDefined;
						}
						else
						{
									tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Zoom;
						}
						MapPanel.CheckZoomTool();
						ShowLayerPanel();
			}

			/// <summary>
			/// Flips the checked state of command 37 and starts or leaves the matching edit
			/// session. It returns false without changes when the shape edit cannot end, no project
			/// is active or gclass1_0 is null.
			/// </summary>
			internal bool ToggleMeasureMode(bool showPanel)
			{
						if (EndShapeEdit() && GetActiveProject() != null && gclass1_0 != null)
						{
									// An area drawing in progress is closed through
									// RefreshMapState, which also puts the viewer back in select
									// mode.
									if (IsDrawingArea)
									{
												RefreshMapState();
									}
									CleanupMeasureLayer();
									if (showPanel && !draggableTab1.Visible)
									{
												draggableTab1.Activate();
									}
									bool isChecked = !MapPanel.ncommand_37.Checked;
									MapPanel.ncommand_37.Checked = isChecked;
									// Turning on starts the panel's edit session and refreshes the
									// transect layers; turning off exits edit mode and asks
									// gclass1_0 to refresh.
									if (isChecked)
									{
												MapPanel.StartEditSession();
												GetTransectManager().RefreshTransectLayers(isChecked);
									}
									else
									{
												MapPanel.ExitEditMode();
												gclass1_0.RequestRefresh();
									}
									RefreshAttributesAsync();
									RefreshCurrentView();
									return true;
						}
						return false;
			}

			/// <summary>
			/// Either begins editing the single selected shape of the current vector layer or,
			/// failing that, switches to draw mode.
			/// </summary>
			internal void StartSelection()
			{
						if (IsAwaitingSecondClick)
						{
									IsAwaitingSecondClick = false;
									((Control) tgis_ViewerWnd_0).Refresh();
						}
						TGIS_LayerVector selectedLayer = null;
						// A current layer that is not a vector layer leaves selectedLayer null,
						// and that null is passed to HasSingleSelectedShape as it is.
						TGIS_LayerVector currentLayer = GetCurrentLayer() as TGIS_LayerVector;
						if (currentLayer != null)
						{
									selectedLayer = currentLayer;
						}
						// Editing an existing shape returns early, so the measure layer is left
						// untouched on that path.
						if (AppHelpers.HasSingleSelectedShape(selectedLayer))
						{
									BeginShapeEdit();
									return;
						}
						CleanupMeasureLayer();
						ActivateDrawMode(true);
						if (!HydraulicPanel.ContainsFocus)
						{
									draggableTab1.Activate();
						}
			}

			/// <summary>
			/// Clears the scratch measure layer without creating one; IsDrawingArea is reset only
			/// when that layer exists.
			/// </summary>
			internal void CleanupMeasureLayer()
			{
						TGIS_LayerVector measureLayer = GetOrCreateMeasureLayer(false);
						if (measureLayer == null)
						{
									return;
						}
						try
						{
									// Shapes are deleted only while method_63 is false and the
									// layer holds at least one shape anywhere; the attribute
									// panels are then cleared so they do not show deleted data.
									if (!MapPanel.method_63() && measureLayer.FindFirst(TGIS_Utils.GisWholeWorld()) != null)
									{
												DeleteSelectedShapes(true);
												attrCtrl.ShowShapeFields(null);
												attrCtrl.propGrid.SelectedObject = null;
									}
						}
						catch (System.Exception ex)
						{
									Console.Write(ex.ToString());
									// After a failure the layer is disposed only if the viewer no
									// longer lists a layer by that name; a listed layer is left to
									// the viewer.
									if (tgis_ViewerWnd_0.Get(measureLayer.Name) == null)
									{
												measureLayer.Dispose();
									}
						}
						IsDrawingArea = false;
			}

			/// <summary>
			/// Looks up the scratch measure layer by its fixed name. When create is true and none
			/// exists, it adds a new one with TagInternal 1 and transparency 60.
			/// </summary>
			internal TGIS_LayerVector GetOrCreateMeasureLayer(bool create = false)
			{
						TGIS_LayerVector measureLayer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get("_Measure_Layer_");
						if (measureLayer == null && create)
						{
									measureLayer = new TGIS_LayerVector();
									measureLayer.Name = "_Measure_Layer_";
									measureLayer.TagInternal = 1;
									measureLayer.Transparency = 60;
									bool lockedHere = false;
									try
									{
												// The viewer is locked only if it was not already
												// locked, and only then unlocked in finally, so a
												// lock held by the caller survives this call.
												if (!tgis_ViewerWnd_0.IsLocked)
												{
															tgis_ViewerWnd_0.Lock();
															lockedHere = true;
												}
												AddLayerWithRefresh(measureLayer, false);
												// The layer is read back by name, so the returned
												// reference is the instance the viewer lists.
												measureLayer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get("_Measure_Layer_");
									}
									finally
									{
												if (lockedHere)
												{
															tgis_ViewerWnd_0.Unlock();
												}
									}
						}
						if (measureLayer != null)
						{
									// The drawing state is reset on every call that finds or
									// creates the layer, including plain lookups with create
									// false.
									VectorLayerExtensions.ResetDrawingState(measureLayer);
						}
						return measureLayer;
			}

			/// <summary>
			/// Puts the viewer into Edit mode on the current vector layer, turning command 37 off
			/// first. An absent or pixel current layer stops here, before IsDirty is set.
			/// </summary>
			private void ActivateDrawMode(bool resetViewer)
			{
						if (MapPanel.ncommand_37.Checked)
						{
									ToggleMeasureMode(false);
						}
						if (GetCurrentLayer() == null || GetCurrentLayer() is TGIS_LayerPixel)
						{
									return;
						}
						MapPanel.CheckEditOrDrawTool(resetViewer);
						if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Edit)
						{
									tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
						}
						CaptureVectorLayer();
						IsDirty = true;
						// The viewer is reset and the shape fields are cleared only when
						// resetViewer is true.
						if (!resetViewer)
						{
									return;
						}
						ResetViewer();
						attrCtrl.ShowShapeFields(null);
			}

			/// <summary>
			/// Lets the user pick files and loads them through AddLayers. lastLayerName gets the
			/// last file's name without extension, or stays null when nothing was chosen or the
			/// dialog was cancelled.
			/// </summary>
			internal void OpenLayerFiles(out string lastLayerName)
			{
						lastLayerName = null;
						List<string> paths = new List<string>();
						OpenFileDialog openFileDialog = new OpenFileDialog();
						try
						{
									openFileDialog.Filter = OpenFileFilter;
									openFileDialog.InitialDirectory = locationPaths.GetPath(2);
									openFileDialog.Multiselect = true;
									openFileDialog.Title = Localizer2.GetLocalizedString("2228");
									// Title-casing is applied only to the English title.
									if (Localizer2.GetLanguage() == Localizer2.Languages.English)
									{
												openFileDialog.Title = AppHelpers.TitleCaseWords(openFileDialog.Title);
									}
									if (openFileDialog.ShowDialog(AppContext.MainForm) == DialogResult.OK)
									{
												bool folderSaved = false;
												string[] fileNames = openFileDialog.FileNames;
												if (fileNames != null)
												{
															for (int i = 0; i < fileNames.Length; i++)
															{
																		paths.Add(fileNames[i]);
																		// Only the first file's folder is stored in location
																		// slot 2, the same slot read for InitialDirectory
																		// above.
																		if (!folderSaved)
																		{
																					locationPaths.SetPath(2, Path.GetDirectoryName(fileNames[i]));
																					folderSaved = true;
																		}
															}
												}
												if (paths.Count > 0)
												{
															AddLayers(paths, true);
															// The name comes from the path even if loading that
															// file failed inside AddLayers, which reports its
															// own errors.
															lastLayerName = Path.GetFileNameWithoutExtension(paths[paths.Count - 1]);
												}
									}
						}
						catch (System.Exception exception)
						{
									AppHelpers.ShowErrorDialog(exception, null);
						}
						finally
						{
									openFileDialog.Dispose();
						}
			}

			/// <summary>
			/// Opens a file geodatabase folder. The browse result must be an existing directory
			/// ending in .gdb, compared without case; a file path, an empty path or any other
			/// folder returns silently.
			/// </summary>
			internal void OpenGdbFolder()
			{
						if (!FileDialogs.BrowseForFolder(FormOpenFileGDBLayer.SharedString, null, this, null))
						{
									return;
						}
						string path = FileDialogs.GetLastPath();
						if (string.IsNullOrEmpty(path))
						{
									return;
						}
						if (File.Exists(path))
						{
									return;
						}
						if (Directory.Exists(path) && path.EndsWith(".gdb", StringComparison.InvariantCultureIgnoreCase))
						{
									// The parent of the .gdb folder is stored in the shared string
									// that is passed to the next browse.
									FormOpenFileGDBLayer.SharedString = Path.GetDirectoryName(path);
									new FileGdbLayerLoader(path).SelectAndLoad();
						}
			}

			/// <summary>
			/// Moves layerName so it sits directly after targetName in the item list. With the
			/// target at 2 and the layer at 5, the index becomes 3 and the layer lands right behind
			/// the target. With the layer at 0 and the target at 2, the index stays 2, because
			/// taking the layer out shifts the target down to 1.
			/// </summary>
			internal void MoveLayerAfter(string layerName, string targetName)
			{
						int index = ViewerExtensions.FindLayerIndex(tgis_ViewerWnd_0, targetName);
						if (ViewerExtensions.FindLayerIndex(tgis_ViewerWnd_0, layerName) >= index)
						{
									index++;
						}
						MoveLayerToIndex(layerName, index);
			}

			/// <summary>
			/// Searches the viewer items by trimmed, case-insensitive name and returns the first
			/// match, or -1 when none matches.
			/// </summary>
			internal int FindLayerIndex(string layerName)
			{
						int i = 0;
						for (; i < tgis_ViewerWnd_0.Items.Count; i++)
						{
									if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer) ((TGIS_LayerAbstractList) tgis_ViewerWnd_0.Items).get_Items(i)).Name, layerName))
									{
												return i;
									}
						}
						return -1;
			}

			/// <summary>
			/// Moves a layer by rotating the entries between its old and new positions, so the item
			/// count never changes. Moving from 1 to 3 copies items 2 and 3 to 1 and 2, then writes
			/// the layer to 3.
			/// </summary>
			internal void MoveLayerToIndex(string layerName, int index)
			{
						try
						{
									int current = ViewerExtensions.FindLayerIndex(tgis_ViewerWnd_0, layerName);
									// An unknown layer or a negative index does nothing.
									if (current < 0 || index < 0)
									{
												return;
									}
									if (index == current)
									{
												return;
									}
									TGIS_Layer layer = (TGIS_Layer)tgis_ViewerWnd_0.Items.get_Items(current);
									if (current < index)
									{
												for (int i = current; i < index; i++)
												{
															TGIS_LayerAbstractList items = tgis_ViewerWnd_0.Items;
															items.set_Items(i, ((TGIS_LayerAbstractList)items).get_Items(i + 1));
												}
									}
									else
									{
												for (int j = current; j > index; j--)
												{
															TGIS_LayerAbstractList items2 = tgis_ViewerWnd_0.Items;
															items2.set_Items(j, ((TGIS_LayerAbstractList)items2).get_Items(j - 1));
												}
									}
									tgis_ViewerWnd_0.Items.set_Items(index, layer);
									// The gallery and map are refreshed only after a move. Any
									// exception is swallowed, so a failed move shows no message.
									layerCtrl.gclass283_0.RefreshGallery();
									ViewerExtensions.InvalidateMapSafe(tgis_ViewerWnd_0);
						}
						catch
						{
						}
			}

			/// <summary>
			/// Wraps a single path in a list for AddLayers.
			/// </summary>
			internal void AddLayerFromPath(string path, bool showPanel = true)
			{
						List<string> paths = new List<string>
						{
									path
						};
						AddLayers(paths, showPanel);
			}

			/// <summary>
			/// Loads several layers under one viewer lock and one wait cursor, may then zoom to the
			/// current layer, and refreshes the viewer, gallery and current view. A null or empty
			/// list returns before anything changes.
			/// </summary>
			internal void AddLayers(List<string> paths, bool showPanel = true)
			{
						if (paths == null || paths.Count == 0)
						{
									return;
						}
						AppHelpers.ShowWaitCursor();
						try
						{
									// By default the zoom is wanted only when the viewer starts
									// empty.
									bool zoomToLayer = tgis_ViewerWnd_0.IsEmpty;
									// When IsSwmmEngine is true, the zoom is forced on instead,
									// unless any shapeNameIndexes entry has items or the viewer
									// already holds more layers than there are object type names.
									if (IsSwmmEngine())
									{
												zoomToLayer = true;
												for (int i = 0; i < shapeNameIndexes.Length; i++)
												{
															if (shapeNameIndexes[i].Count() <= 0)
															{
																		continue;
															}
															zoomToLayer = false;
															break;
												}
												if (tgis_ViewerWnd_0.Items.Count > AppConstants.ObjectTypeNames.Length)
												{
															zoomToLayer = false;
												}
									}
									if (showPanel)
									{
												ShowLayerPanel();
									}
									int count = paths.Count;
									// The progress bar appears only for two or more paths and is
									// stepped once per file path.
									bool showProgress = count > 1;
									if (showProgress)
									{
												SetProgressBar(Localizer2.GetLocalizedString("618"), count);
									}
									tgis_ViewerWnd_0.Lock();
									ExternalLayerParser parser = new ExternalLayerParser();
									for (int j = 0; j < paths.Count; j++)
									{
												string path = paths[j];
												// A path containing the <----> marker is parsed by
												// ExternalLayerParser as a layer description rather
												// than a file, and it does not step the progress
												// bar.
												if (path.Contains("<---->"))
												{
															if (parser.TryParse(path))
															{
																		FitViewToLayer(parser.CreateLayer());
															}
												}
												else
												{
															// For a .bmp that has a .wld world file but no .bpw,
															// the .wld is copied to a .bpw beside it before
															// loading.
															if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(path), ".bmp"))
															{
																		string basePath = Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path);
																		if (!File.Exists(basePath + ".bpw") && File.Exists(basePath + ".wld"))
																		{
																					File.Copy(basePath + ".wld", basePath + ".bpw");
																		}
															}
															AddLayerFromFile(path, true);
															if (showProgress)
															{
																		Step(j + 1);
															}
												}
									}
									if (showProgress)
									{
												CloseBar();
									}
									MapPanel.RefreshCommandStatesFromForm();
									ResetViewer();
									attrCtrl.ShowShapeFields(null);
									if (zoomToLayer && GetCurrentLayer() != null)
									{
												// CS is compared by reference here, and any
												// difference selects the projected extent.
												if ((object)GetCurrentLayer().CS != tgis_ViewerWnd_0.CS)
												{
															RestoreExtent(true, GetCurrentLayer().ProjectedExtent);
												}
												else
												{
															RestoreExtent(true, GetCurrentLayer().Extent);
												}
									}
									UpdateCsStatus();
						}
						catch (System.Exception exception)
						{
									AppHelpers.ShowErrorDialog(exception, null);
						}
						finally
						{
									// The lock is released in finally, so an exception inside the
									// loop does not leave the viewer locked.
									if (tgis_ViewerWnd_0.IsLocked)
									{
												tgis_ViewerWnd_0.Unlock();
									}
									AppHelpers.ResetCursor();
						}
						// These refreshes run after the finally block, so they also run after an
						// error has been shown.
						RefreshViewer();
						layerCtrl.gclass283_0.RefreshGallery();
						RefreshCurrentView();
			}

			/// <summary>
			/// Activates the layer tab only if it is hidden, then repaints the map panel's parent
			/// when there is one.
			/// </summary>
			private void ShowLayerPanel()
			{
						if (draggableTab1.Visible)
						{
									return;
						}
						draggableTab1.Activate();
						Control parent = MapPanel == null ? null : MapPanel.Parent;
						if (parent != null)
						{
									parent.Refresh();
						}
			}

			/// <summary>
			/// Decides whether a layer may be added and may replace it, through ref, with a renamed
			/// copy. True means add it and false means skip it; exceptions are logged and give
			/// false.
			/// </summary>
			internal bool ResolveLayerDuplicate(ref TGIS_Layer layer)
			{
						try
						{
									if (layer == null)
									{
												return false;
									}
									TGIS_Layer existing = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, layer.Name);
									// A new name that is neither a known name nor one of the two
									// reserved captions is accepted as it is.
									if (existing == null && !IsKnownLayerName(layer.Name) && !AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, "ARM Subcatchments") && !AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, "2D cells"))
									{
												return true;
									}
									// The same name with the same path, compared trimmed and
									// case-insensitively, means the file is already loaded, so it
									// is refused.
									if (existing != null && AppHelpers.EqualsIgnoreCaseTrimmed(existing.Path, layer.Path))
									{
												return false;
									}
									// When IsSwmmEngine is false, known or reserved names do not
									// clash, so a name not yet in the viewer is accepted.
									if (existing == null && !IsSwmmEngine())
									{
												return true;
									}
									// Otherwise the layer is recreated with its parent folder's
									// name as a prefix: Junctions from run1\Junctions.shp becomes
									// run1\Junctions. It is accepted only if that new name is also
									// free.
									string name = ((Path.GetFileName(Path.GetDirectoryName(layer.Path)) ?? "") + "\\") + layer.Name;
									layer = TGIS_Utils.GisCreateLayer(name, layer.Path);
									if (layer != null && tgis_ViewerWnd_0.Get(layer.Name) == null)
									{
												layer.Caption = layer.Name;
												return true;
									}
									return false;
						}
						catch (System.Exception ex)
						{
									Console.Write(ex.Message);
									return false;
						}
			}

			/// <summary>
			/// Adds an empty vector layer, named with a generated temporary name when layerName is
			/// null, limited to one shape type and given TagInternal 1.
			/// </summary>
			internal TGIS_LayerVector CreateVectorLayer(TGIS_CSCoordinateSystem cs, TGIS_ShapeType shapeType, string layerName = null)
			{
						string name = ((layerName == null) ? ViewerExtensions.GenerateTempLayerName(tgis_ViewerWnd_0) : layerName);
						TGIS_LayerVector layer = new PlainVectorLayer();
						layer.Name = name;
						layer.CS = cs;
						AddLayerWithRefresh(layer, false);
						// The viewer's instance is fetched by name, and its CS is set again on
						// that instance before the shape types are set.
						layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(name);
						layer.CS = cs;
						layer.DefaultShapeType = layer.SupportedShapes = shapeType;
						layer.TagInternal = 1;
						return layer;
			}

			/// <summary>
			/// Deletes any layer of that name, then adds a fresh vector layer. Unlike
			/// CreateVectorLayer, it sets only the default shape type and leaves TagInternal
			/// unchanged.
			/// </summary>
			internal TGIS_LayerVector ReplaceVectorLayer(string layerName, TGIS_CSCoordinateSystem cs, TGIS_ShapeType shapeType)
			{
						if (tgis_ViewerWnd_0.Get(layerName) != null)
						{
									tgis_ViewerWnd_0.Delete(layerName);
						}
						TGIS_LayerVector layer = new TGIS_LayerVector();
						layer.Name = layerName;
						layer.CS = cs;
						AddLayerWithRefresh(layer, false);
						layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(layerName);
						layer.CS = cs;
						layer.DefaultShapeType = shapeType;
						return layer;
			}

			/// <summary>
			/// Shows the SQL layer form modally with an optional importer; errors go to the error
			/// dialog.
			/// </summary>
			internal void OpenSqlLayer(string path, ImportToLayers importer = null)
			{
						try
						{
									FormOpenSqlLayer formOpenSqlLayer = new FormOpenSqlLayer(this, path);
									formOpenSqlLayer.layerImporter = importer;
									formOpenSqlLayer.ShowDialog();
									formOpenSqlLayer.Dispose();
						}
						catch (System.Exception exception)
						{
									AppHelpers.ShowErrorDialog(exception, null);
						}
			}

			/// <summary>
			/// Loads one file as a layer and returns the name it was added under. It returns null
			/// when the file was handed to another importer, refused, cancelled or failed, and each
			/// failure shows a message.
			/// </summary>
			internal string AddLayerFromFile(string path, bool register)
			{
						TGIS_Layer layer = null;
						bool deactivate = false;
						try
						{
									AppHelpers.ShowWaitCursor();
									if (!string.IsNullOrEmpty(path) && File.Exists(path))
									{
												string extension = Path.GetExtension(path);
												// .mdb, .gpkg and .kmz files go to their own loaders
												// and return null, skipping the duplicate handling
												// and registration below.
												if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
												{
															OpenSqlLayer(path);
															return null;
												}
												if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".gpkg"))
												{
															new GpkgLayerImporter(path).SelectAndLoad();
															return null;
												}
												if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".kmz"))
												{
															new KmlLayerSource(path).SelectAndLoad();
															return null;
												}
												layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
												// ResolveLayerDuplicate may replace layer with a
												// renamed instance, so every later step uses the ref
												// result.
												if (ResolveLayerDuplicate(ref layer))
												{
															bool confirmCs = false;
															// Whether to confirm the coordinate system is
															// decided from the viewer's CS before the layer is
															// added.
															if (CoordinateHelper.IsProjectedOrGeographic(tgis_ViewerWnd_0.CS))
															{
																		confirmCs = true;
															}
															// A load taking more than 15 seconds, or a vector
															// layer whose last uid exceeds 1,000,000 (one vector
															// subtype excepted), is still added but marked
															// inactive.
															DateTime now = DateTime.Now;
															tgis_ViewerWnd_0.Add(layer);
															layer = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, layer.Name);
															TimeSpan timeSpan = DateTime.Now - now;
															if (timeSpan.TotalSeconds > 15.0)
															{
																		deactivate = true;
															}
															else if (layer is TGIS_LayerVector vectorLayer && !(layer is PcswmmVectorLayer) && vectorLayer.GetLastUid() > 1000000)
															{
																		deactivate = true;
															}
															// When the coordinate system choice is cancelled,
															// this returns null; ConfirmLayerCoordinateSystem
															// has already deleted the layer.
															if (confirmCs && !ConfirmLayerCoordinateSystem(layer))
															{
																		return null;
															}
															if (layer is TGIS_LayerJSON)
															{
																		VectorLayerExtensions.SyncDefaultShapeType((TGIS_LayerVector)layer);
															}
															else if (layer is TGIS_LayerKML)
															{
																		VectorLayerExtensions.SyncDefaultShapeType((TGIS_LayerVector)layer);
															}
															else if (layer is TGIS_LayerLAS)
															{
																		TGIS_ParamsSectionVector @params = ((TGIS_LayerVector)layer).Params;
																		if (@params != null)
																		{
																					@params.Marker.SmartSize = -3;
																		}
															}
															ConfigureLayer(layer);
															LayerOps.RegisterIfMissing(layer);
															// Any layer not marked for deactivation is forced
															// active.
															if (deactivate)
															{
																		layer.Active = false;
															}
															else if (!layer.Active)
															{
																		layer.Active = true;
															}
															if (gclass1_0 != null)
															{
																		gclass1_0.AddRecentLayer(path);
															}
															AddRecentLayer(path);
															VectorLayerExtensions.RunLayerProcessor(layer);
															// With register true, the layer becomes current
															// through RegisterLayerAdded; otherwise only the
															// gallery is refreshed.
															if (register)
															{
																		RegisterLayerAdded(layer, false);
															}
															else
															{
																		layerCtrl.gclass283_0.RefreshGallery();
															}
															tgis_ViewerWnd_0.Reposition();
															FitViewToLayer(layer);
															ForceSave = true;
															ProjectCtrl.EnableSaveSafe();
															// For KML, the default shape type is set to Point on
															// the viewer's instance, after the earlier sync.
															if (layer is TGIS_LayerKML)
															{
																		((TGIS_LayerVector)tgis_ViewerWnd_0.Get(layer.Name)).DefaultShapeType = TGIS_ShapeType.Point;
															}
															AttachLayerData(layer);
															return layer.Name;
												}
												string message;
												if (layer == null)
												{
															message = string.Format(Localizer2.GetLocalizedString("525"), Path.GetExtension(path));
												}
												else
												{
															message = string.Format(Localizer2.GetLocalizedString("228"), layer.Name);
												}
												FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
												return null;
									}
									// Reached only for an empty or missing path.
									FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), path), MessageBoxIcon.Hand);
						}
						catch (System.Exception ex)
						{
									string text = string.Format(Localizer2.GetLocalizedString("622"), Path.GetFileName(path));
									string message = AppHelpers.GetExceptionDetails(ex);
									// The error text depends on the exception details: a DWG
									// mention appends one hint, a library mention appends the
									// exception message and another hint, and anything else
									// replaces the text with the full details.
									if (message.IndexOf(" DWG ") > 0)
									{
												text = text + "\r\n" + Localizer2.GetLocalizedString("623");
									}
									else if (message.IndexOf("TatukGIS") > 0)
									{
												text = ((text + "\r\n" + ex.Message) + "\r\n") + Localizer2.GetLocalizedString("624");
									}
									else
									{
												text = message;
									}
									FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
						}
						finally
						{
									AppHelpers.ResetCursor();
						}
						return null;
			}

			/// <summary>
			/// Asks the user for a coordinate system when the layer has none or an unknown one. On
			/// cancel it deletes the layer and returns false; otherwise it returns true, including
			/// when the layer already has a known CS.
			/// </summary>
			private bool ConfirmLayerCoordinateSystem(TGIS_Layer layer)
			{
						if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
						{
									Dictionary<int, TGIS_CSCoordinateSystem> systems = ViewerExtensions.GetCoordinateSystemsByEpsg(tgis_ViewerWnd_0, layer);
									TGIS_CSCoordinateSystem webMercator = null;
									List<TGIS_CSCoordinateSystem> choices = new List<TGIS_CSCoordinateSystem>();
									// The system with EPSG code 3785 is held back and listed last,
									// after the unknown-system entry.
									foreach (TGIS_CSCoordinateSystem value in systems.Values)
									{
												if (value.EPSG == 3785)
												{
															webMercator = value;
												}
												else
												{
															choices.Add(value);
												}
									}
									systems.Clear();
									systems = null;
									TGIS_CSUnknownCoordinateSystem unknownCs = new TGIS_CSUnknownCoordinateSystem();
									choices.Add(unknownCs);
									if (webMercator != null)
									{
												choices.Add(webMercator);
									}
									TaskDialog dialog = new TaskDialog(this);
									for (int i = 0; i < choices.Count; i++)
									{
												// Button ids are 100 plus the choice index, and the
												// custom-system button takes the next id. With three
												// choices, ids 100 to 102 are used and the custom
												// button is 103; a result of 101 maps to choices[1],
												// and 103 opens FormCS.
												dialog.AddButtonWithDetail(100 + i, null, FormatCsStatus(choices[i]), null);
									}
									string customTitle = Localizer2.GetLocalizedString("8987");
									string customDescription = Localizer2.GetLocalizedString("8988");
									dialog.AddButtonWithDetail(100 + choices.Count, null, customTitle, customDescription);
									string instruction = Localizer2.GetLocalizedString("8989");
									instruction = instruction + "<br/><br/>" + layer.Name;
									dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2064"), Localizer2.GetLocalizedString("782"), instruction, TaskDialogButtons.Cancel, 100);
									int choice = dialog.ShowDialog();
									// If the dialog still reports being open after ShowDialog, the
									// result is treated as a cancel.
									if (dialog.IsOpen)
									{
												DeleteLayerByName(layer.Name);
												return false;
									}
									choice -= 100;
									// A result outside both ranges applies nothing and still
									// returns true.
									if (choice < choices.Count && choice >= 0)
									{
												layer.CS = choices[choice];
												LayerUtils.DisposeLayer(layer);
									}
									else if (choice == choices.Count)
									{
												FormCS formCS = new FormCS(this, layer.CS, false);
												DialogResult dialogResult = formCS.ShowDialog();
												TGIS_CSCoordinateSystem selectedCs = formCS.selectedSystem;
												formCS.Dispose();
												if (dialogResult == DialogResult.OK)
												{
															layer.CS = selectedCs;
															LayerUtils.DisposeLayer(layer);
												}
												else
												{
															DeleteLayerByName(layer.Name);
															return false;
												}
									}
									choices.Clear();
									choices = null;
						}
						return true;
			}

			/// <summary>
			/// Requests project refreshes when not busy, and moves the view to the new layer when
			/// the current view would not show it well.
			/// </summary>
			private void FitViewToLayer(TGIS_Layer layer)
			{
						if (layer == null)
						{
									return;
						}
						if (!IsBusy && gclass1_0 != null)
						{
									gclass1_0.RequestRefresh();
						}
						if (!IsBusy && radarDataManager != null)
						{
									radarDataManager.RequestProjectRefresh();
						}
						TGIS_Extent layerExtent;
						// CS is compared by reference, so any non-identical instance uses the
						// projected extent.
						if (layer.CS != tgis_ViewerWnd_0.CS)
						{
									layerExtent = layer.ProjectedExtent;
						}
						else
						{
									layerExtent = layer.Extent;
						}
						// The view moves when the visible extent is empty or the layer does not
						// overlap it significantly.
						if (!ExtentsOverlapSignificantly(tgis_ViewerWnd_0.VisibleExtent, layerExtent) || CoordinateHelper.IsEmptyExtent(tgis_ViewerWnd_0.VisibleExtent))
						{
									// A single-point extent is padded by 1% of its absolute
									// coordinates, so XMin 500000 gives an X margin of 5000. A
									// geographic viewer CS uses 0.0001 for X, while Y always uses
									// 1% of the absolute YMin.
									if (layerExtent.YMin == layerExtent.YMax && layerExtent.XMin == layerExtent.XMax)
									{
												double margin = Math.Abs(layerExtent.XMin / 100.0);
												if (tgis_ViewerWnd_0.CS is TGIS_CSGeographicCoordinateSystem)
												{
															margin = 0.0001;
												}
												layerExtent.XMin -= margin;
												layerExtent.XMax += margin;
												margin = Math.Abs(layerExtent.YMin / 100.0);
												layerExtent.YMin -= margin;
												layerExtent.YMax += margin;
									}
									SetVisibleExtentSafe(layerExtent);
						}
			}

			/// <summary>
			/// Sets the visible extent, going through the viewer's Invoke when called off the UI
			/// thread.
			/// </summary>
			internal void SetVisibleExtentSafe(TGIS_Extent extent)
			{
						if (this.InvokeRequired)
						{
									((Control)tgis_ViewerWnd_0).Invoke(new Action(delegate
												{
															tgis_ViewerWnd_0.VisibleExtent = extent;
												}));
						}
						else
						{
									tgis_ViewerWnd_0.VisibleExtent = extent;
						}
			}

			/// <summary>
			/// Returns false when the extents do not intersect (touching edges count as
			/// intersecting), or when other is narrower or shorter than 1% of view. A view 1000
			/// wide and a layer 5 wide inside it give false, so FitViewToLayer zooms to that layer.
			/// </summary>
			internal bool ExtentsOverlapSignificantly(TGIS_Extent view, TGIS_Extent other)
			{
						bool result = true;
						if (!(view.XMax < other.XMin) && view.XMin <= other.XMax)
						{
									if (!(view.YMax < other.YMin) && view.YMin <= other.YMax)
									{
												double width = other.XMax - other.XMin;
												double height = other.YMax - other.YMin;
												if (width < (view.XMax - view.XMin) / 100.0)
												{
															result = false;
												}
												if (height < (view.YMax - view.YMin) / 100.0)
												{
															result = false;
												}
									}
									else
									{
												result = false;
									}
						}
						else
						{
									result = false;
						}
						return result;
			}

			/// <summary>
			/// Makes the layer current and hands it to the layer registry; exceptions show an error
			/// dialog.
			/// </summary>
			internal void RegisterLayerAdded(TGIS_Layer layer, bool option)
			{
						try
						{
									SetCurrentLayer(layer);
									// Under either engine, a vector layer triggers
									// MoveLayersUntilMatch, while a non-vector layer goes to the
									// gallery's DeleteCurrentLayer right after being made current.
									if (IsSwmmEngine() || IsEpanetEngine())
									{
												if (layer is TGIS_LayerVector)
												{
															MoveLayersUntilMatch();
												}
												else
												{
															layerCtrl.gclass283_0.DeleteCurrentLayer(false);
												}
									}
									// Vector layers are registered with option only after
									// ApplyStableState has run.
									if (layer is TGIS_LayerVector vectorLayer)
									{
												ApplyStableState();
												LayerOps.RegisterLayer(vectorLayer, option);
									}
									layerCtrl.gclass283_0.RefreshGallery();
						}
						catch (System.Exception exception)
						{
									AppHelpers.ShowErrorDialog(exception, null);
						}
			}

			/// <summary>
			/// An active shape edit must end successfully before the removal form opens; HasResults
			/// is passed to that form.
			/// </summary>
			internal void RemoveLayers()
			{
						if (tgis_ViewerWnd_0.Editor.CurrentShape != null && !EndShapeEdit())
						{
									return;
						}
						FormRemoveMultiLayers formRemoveMultiLayers = new FormRemoveMultiLayers(this, HasResults);
						formRemoveMultiLayers.ShowDialog();
						formRemoveMultiLayers.Dispose();
			}

			/// <summary>
			/// Removes the layer, calling Invoke when needed so that RemoveLayer runs on the form's
			/// thread.
			/// </summary>
			internal void ApplyLayerOnUiThread(TGIS_Layer layer)
			{
						if (this.InvokeRequired)
						{
									Action<TGIS_Layer> method = RemoveLayer;
									this.Invoke(method, layer);
						}
						else
						{
									RemoveLayer(layer);
						}
			}
}
