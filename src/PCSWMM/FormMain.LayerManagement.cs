/*
 * Manages the main form's map layers: removing them after checks and a save prompt, creating and
 * importing vector layers, reordering the viewer's item list, and exporting vector or raster
 * layers. Removal and import keep four things in step: the viewer items, the current layer, the
 * file-type links held by the context, and the layer gallery. After changing
 * tgis_ViewerWnd_0.Items, each of these paths resets the current layer and refreshes the gallery
 * and viewer. Pixel export hides every other layer and renders only the chosen one to a file. It
 * then loads that file back as a layer placed after its source and restores each layer's active
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Hec.Dss;
using PCSWMM.Properties;
using PCSWMM.Utility;

using PCSWMM;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Removal stops silently or with a message if an edit can't be ended, if the layer is excluded
	/// or a subcatchment layer, if it is the 2D cell layer while results exist, or if the user
	/// cancels the save prompt. Otherwise the layer is deleted by name and a neighbouring layer
	/// becomes current.
	/// </summary>
	internal void RemoveLayer(TatukGIS.NDK.TGIS_Layer layer)
	{
		// Captured first, because later steps change the current layer.
		bool wasCurrent = layer == GetCurrentLayer();
		// An open shape edit must end before the layer goes; if EndShapeEdit fails, nothing is
		// removed.
		if (tgis_ViewerWnd_0.Editor.CurrentShape != null && !EndShapeEdit())
		{
			return;
		}
		if (layer == null)
		{
			return;
		}
		try
		{
			// The path is kept now because it is compared with the backdrop file name after the
			// layer has left the viewer.
			string path = layer.Path;
			if (IsSwmmEngine() && AppHelpers.IsExcludedLayer(layer))
			{
				FormMessage.ShowTextWithIcon(string.Concat(Localizer2.GetLocalizedString("625"), layer.Name), MessageBoxIcon.Hand);
				return;
			}
			if (HasResults && IsSwmmEngine() && GetMeshBuilder().bool_4 && VectorLayerExtensions.Is2DCellsLayer(layer))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("626"), MessageBoxIcon.Hand);
				return;
			}
			if (GetRunoffSettings().IsSubcatchmentLayer(layer))
			{
				FormMessage.ShowTextWithIcon(string.Concat(Localizer2.GetLocalizedString("625"), layer.Name), MessageBoxIcon.Hand);
				return;
			}
			// With three buttons, Cancel aborts, Yes saves the layer and its properties first, and
			// any other answer removes the layer without saving.
			if (layer.MustSave())
			{
				DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("627"), layer.Name), Localizer2.GetLocalizedString("628"), MessageButtons.const_3, MessageBoxIcon.Question);
				if (dlgResult == DlgResult.Cancel)
				{
					return;
				}
				if (dlgResult == DlgResult.Yes)
				{
					ProjectFile.SaveLayerSafely(layer);
					ProjectFile.SaveLayerProperties(layer, false);
					GetTransectManager().RefreshLayerState(layer);
				}
			}
			// Finds the viewer item whose trimmed name matches case-insensitively. If none
			// matches, i ends equal to Count.
			int i;
			for (i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
			{
				TatukGIS.NDK.TGIS_Layer item = (TatukGIS.NDK.TGIS_Layer)tgis_ViewerWnd_0.Items[i];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Name, layer.Name))
				{
					break;
				}
			}
			// When the layer is not in the viewer, nothing is deleted. Only the current layer is
			// cleared and the views refreshed.
			if (i >= tgis_ViewerWnd_0.Items.Count)
			{
				SetCurrentLayer(null);
				layerCtrl.gclass283_0.RefreshGallery();
				RefreshViewer();
				return;
			}
			// Drops the cached vector layer reference so it no longer points at the deleted layer.
			if (tgis_LayerVector_0 == layer)
			{
				tgis_LayerVector_0 = null;
			}
			tgis_ViewerWnd_0.Delete(layer.Name);
			GIStable.ResetGrid(false);
			DetachLayerFromFileType(layer);
			MapPanel.RefreshCommandStatesFromForm();
			layerCtrl.OnLayerChanged(layer);
			// If the removed layer was the project's backdrop image, the backdrop file name and
			// watermark are cleared.
			if (GetProject() != null && AppHelpers.EqualsIgnoreCaseTrimmed(path, GetProject().Backdrop.Filename))
			{
				GetProject().Backdrop.Filename = "";
				GetProject().Backdrop.Watermark = false;
			}
			if (gclass1_0 != null)
			{
				gclass1_0.RequestRefresh();
			}
			if (radarDataManager != null)
			{
				radarDataManager.RequestProjectRefresh();
			}
			// When only the measure layer is left, it is cleaned up and the viewer closed.
			if (tgis_ViewerWnd_0.Items.Count == 1 && AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)tgis_ViewerWnd_0.Items[0]).Name, "_Measure_Layer_"))
			{
				CleanupMeasureLayer();
				RefreshMapState();
				tgis_ViewerWnd_0.Close();
			}
			// Picks the item just before the removed one. Removing index 3 makes index 2 current,
			// and removing index 0 makes the new index 0 current. If no items remain, the current
			// layer becomes null.
			i = ((i > 0) ? (i - 1) : i);
			if (tgis_ViewerWnd_0.Items.Count > i)
			{
				SetCurrentLayer((TatukGIS.NDK.TGIS_Layer)tgis_ViewerWnd_0.Items[i]);
				ApplyStableState();
			}
			else
			{
				SetCurrentLayer(null);
			}
			LayerOps.RefreshStates(false);
			layerCtrl.gclass283_0.RefreshGallery();
			RefreshViewer();
			if (wasCurrent)
			{
				attrCtrl.ShowShapeFields(null);
			}
		}
		catch (Exception ex)
		{
			// Failures are only written to the console; the user sees no message.
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Null or empty names are ignored, and deletion happens only when the viewer holds a layer by
	/// that name.
	/// </summary>
	internal void RemoveLayerIfPresent(string layerName)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			return;
		}
		if (tgis_ViewerWnd_0.Get(layerName) != null)
		{
			DeleteLayerByName(layerName);
		}
	}

	/// <summary>
	/// Drawing in progress is interrupted before deletion. The current layer is cleared only if its
	/// name matches exactly, and any exception is swallowed.
	/// </summary>
	internal void DeleteLayerByName(string layerName)
	{
		try
		{
			if (tgis_ViewerWnd_0.IsBusy)
			{
				tgis_ViewerWnd_0.Interrupt();
			}
			tgis_ViewerWnd_0.Delete(layerName);
			if (GetCurrentLayer() != null && GetCurrentLayer().Name == layerName)
			{
				SetCurrentLayer(null);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Unlinks the layer from its file type, if one exists, and passes that file type to the
	/// context's method_6.
	/// </summary>
	internal void DetachLayerFromFileType(TatukGIS.NDK.TGIS_Layer layer)
	{
		PCSWMM.FileType fileType = FindFileTypeByLayer(layer);
		if (fileType != null)
		{
			fileType.tgis_LayerVector_0 = null;
			GetContext().method_6(fileType, true);
		}
	}

	/// <summary>
	/// Matches by reference and returns the first file type linked to this layer. It returns null
	/// for a null layer or when no file type matches.
	/// </summary>
	internal PCSWMM.FileType FindFileTypeByLayer(TatukGIS.NDK.TGIS_Layer layer)
	{
		PCSWMM.FileType result = null;
		if (layer != null)
		{
			for (int i = 0; i < GetContext().list_0.Count; i++)
			{
				if (GetContext().list_0[i].tgis_LayerVector_0 == layer)
				{
					result = GetContext().list_0[i];
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Lookup order is a direct file-type link, then the ARM file for layers claimed by GetRunoffSettings,
	/// then the radar grid's linked time series. A time-series file type is created and registered
	/// only when no existing one is found and the link accepts it.
	/// </summary>
	internal bool TryGetFileType(TatukGIS.NDK.TGIS_Layer layer, out PCSWMM.FileType fileType)
	{
		fileType = null;
		if (layer == null)
		{
			return false;
		}
		fileType = FindFileTypeByLayer(layer);
		if (fileType != null)
		{
			return true;
		}
		// For subcatchment layers, the answer rests only on the ARM file path; when gclass1_0 is
		// null, a null path is looked up.
		if (GetRunoffSettings().IsSubcatchmentLayer(layer))
		{
			fileType = GetContext().FindByPath(gclass1_0?.ArmFilePath);
			return fileType != null;
		}
		// The radar path needs a grid-type radar manager with a shape file, a radar grid layer and
		// a time-series link.
		if (radarDataManager != null && radarDataManager.HasShapeFile() && radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && GridHelper.IsRadarGridLayer((TatukGIS.NDK.TGIS_LayerVector)layer) && radarDataManager.PlotTimeSeriesLink != null)
		{
			PCSWMM.FileType linkedFileType = new AccessTableExporter(this, true).FindLinkedFile(radarDataManager.PlotTimeSeriesLink);
			if (linkedFileType == null)
			{
				// When no linked file exists, one is built from the link's path and registered
				// only if its time series loads. Otherwise the method returns false.
				linkedFileType = PCSWMM.FileType.FromPath(radarDataManager.PlotTimeSeriesLink.FilePath);
				if (radarDataManager.PlotTimeSeriesLink.LoadTimeseries(linkedFileType))
				{
					fileType = linkedFileType;
					GetContext().ReplaceFile(linkedFileType);
					return true;
				}
			}
			else
			{
				fileType = linkedFileType;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Writes a six-line world file for a non-vector layer: cell width, two zero rotation terms,
	/// negative cell height, then the X of the left edge and Y of the top edge. Example: X 0..1000
	/// over 500 columns gives 2, and Y 0..800 over 400 rows gives -2. It returns true without
	/// writing when the extension has no world-file form, and false on a non-vector-layer failure
	/// or an error.
	/// </summary>
	private bool WriteWorldFile(TatukGIS.NDK.TGIS_Layer layer)
	{
		if (layer != null && !(layer is TatukGIS.NDK.TGIS_LayerVector))
		{
			string text = layer.Path;
			try
			{
				text = GetWorldFileName(text);
				if (text != "")
				{
					TatukGIS.NDK.TGIS_LayerPixel pixelLayer = (TatukGIS.NDK.TGIS_LayerPixel)layer;
					double cellWidth = (pixelLayer.Extent.XMax - pixelLayer.Extent.XMin) / (double)pixelLayer.BitWidth;
					double cellHeight = (0.0 - (pixelLayer.Extent.YMax - pixelLayer.Extent.YMin)) / (double)pixelLayer.BitHeight;
					double xMin = pixelLayer.Extent.XMin;
					double yMax = pixelLayer.Extent.YMax;
					using StreamWriter streamWriter = new StreamWriter(new FileStream(text, FileMode.Create, FileAccess.Write));
					streamWriter.WriteLine(cellWidth.ToString(CultureInfo.InvariantCulture));
					streamWriter.WriteLine("0");
					streamWriter.WriteLine("0");
					streamWriter.WriteLine(cellHeight.ToString(CultureInfo.InvariantCulture));
					streamWriter.WriteLine(xMin.ToString(CultureInfo.InvariantCulture));
					streamWriter.WriteLine(yMax.ToString(CultureInfo.InvariantCulture));
				}
			}
			catch (Exception exception)
			{
				AppHelpers.ShowErrorDialog(exception, null);
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps .jpg/.jpeg to .jgw then .jfw, .tif/.tiff to .tfw, .bmp to .bpw, .bil to .blw, and .png
	/// to .pgw. Any other extension gives "". It returns the first candidate that exists on disk,
	/// else the first candidate, so a JPEG with neither file gets .jgw.
	/// </summary>
	private string GetWorldFileName(string imagePath)
	{
		string text = Path.GetExtension(imagePath);
		List<string> list = new List<string>();
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, ".jpg") && !AppHelpers.EqualsIgnoreCaseTrimmed(text, ".jpeg"))
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, ".tif") && !AppHelpers.EqualsIgnoreCaseTrimmed(text, ".tiff"))
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".bmp"))
				{
					text = ".bpw";
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".bil"))
				{
					text = ".blw";
				}
				else
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, ".png"))
					{
						return "";
					}
					text = ".pgw";
				}
			}
			else
			{
				text = ".tfw";
			}
		}
		else
		{
			list.Add(".jgw");
			text = ".jfw";
		}
		list.Add(text);
		string result = null;
		// Example: C:\maps\a.jpg gives the base C:\maps\a, so the candidates are C:\maps\a.jgw and
		// C:\maps\a.jfw.
		string basePath = Path.GetDirectoryName(imagePath) + "\\" + Path.GetFileNameWithoutExtension(imagePath);
		for (int i = 0; i < list.Count; i++)
		{
			result = basePath + list[i];
			if (File.Exists(result))
			{
				return result;
			}
		}
		return basePath + list[0];
	}

	// The new-layer menus' first item, captioned as the point-layer labels: a point layer.
	internal void AddNewPolygonLayer(string defaultName = "Layer")
	{
		TatukGIS.NDK.TGIS_LayerVector newLayer = new TatukGIS.NDK.TGIS_LayerVector();
		if (FormNewLayer.CreateLayer(newLayer, defaultName))
		{
			ImportLayerFile(newLayer, newLayer.Path, TatukGIS.NDK.TGIS_ShapeType.Point, true, true);
		}
	}

	// The new-layer menus' second item, captioned as the line-layer labels: a line layer.
	internal void AddNewPointLayer(string defaultName = "Layer")
	{
		TatukGIS.NDK.TGIS_LayerVector newLayer = new TatukGIS.NDK.TGIS_LayerVector();
		if (FormNewLayer.CreateLayer(newLayer, defaultName))
		{
			ImportLayerFile(newLayer, newLayer.Path, TatukGIS.NDK.TGIS_ShapeType.Arc, true, true);
		}
	}

	// The new-layer menus' third item, captioned as the polygon-layer labels, and the buffer's new
	// layer: a polygon layer.
	internal string AddNewPatchLayer(string defaultName = "Layer")
	{
		TatukGIS.NDK.TGIS_LayerVector newLayer = new TatukGIS.NDK.TGIS_LayerVector();
		if (FormNewLayer.CreateLayer(newLayer, defaultName))
		{
			ImportLayerFile(newLayer, newLayer.Path, TatukGIS.NDK.TGIS_ShapeType.Polygon, true, true);
			return newLayer.Name;
		}
		return null;
	}

	/// <summary>
	/// Picks the layer class from the path extension: .shp, .mif and .dxf map to fixed classes, and
	/// .ttkls goes through GisCreateLayer. Any other extension shows a message and returns false.
	/// The viewer layer named like sourceLayer is copied into the new layer, which then replaces
	/// the source in the viewer. The wait cursor is reset on every exit.
	/// </summary>
	internal bool ImportLayerFile(TatukGIS.NDK.TGIS_LayerVector sourceLayer, string path, TatukGIS.NDK.TGIS_ShapeType shapeType, bool useEditor, bool makeCurrent = true)
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			string extension = Path.GetExtension(path);
			TatukGIS.NDK.TGIS_LayerVector newLayer;
			if (string.Compare(extension.ToLower(), ".shp") == 0)
			{
				newLayer = new TatukGIS.NDK.TGIS_LayerSHP();
			}
			else if (string.Compare(extension.ToLower(), ".mif") == 0)
			{
				newLayer = new TatukGIS.NDK.TGIS_LayerMIF();
			}
			else if (string.Compare(extension.ToLower(), ".dxf") == 0)
			{
				newLayer = new TatukGIS.NDK.TGIS_LayerDXF();
			}
			else
			{
				if (string.Compare(extension.ToLower(), ".ttkls") != 0)
				{
					FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("629") + extension, Localizer2.GetLocalizedString("182"), MessageButtons.const_0, MessageBoxIcon.Hand);
					return false;
				}
				newLayer = (TatukGIS.NDK.TGIS_LayerVector)TatukGIS.NDK.TGIS_Utils.GisCreateLayer("", path);
			}
			try
			{
				newLayer.Path = path;
				newLayer.DefaultShapeType = shapeType;
				newLayer.ImportLayer((TatukGIS.NDK.TGIS_LayerVector)tgis_ViewerWnd_0.Get(sourceLayer.Name), TatukGIS.NDK.TGIS_Utils.GisWholeWorld(), shapeType, "", false);
				sourceLayer.Path = newLayer.Path;
				ProjectFile.SaveLayerSafely(sourceLayer);
				// Colour and width are read before the source leaves the viewer, so the new layer
				// keeps the same line style.
				TatukGIS.NDK.TGIS_Color color = sourceLayer.Params.Line.Color;
				int width = sourceLayer.Params.Line.Width;
				tgis_ViewerWnd_0.Delete(sourceLayer.Name);
				newLayer.CS = GetCoordinateSystem();
				LayerUtils.DisposeLayer(newLayer);
				AddLayerWithRefresh(newLayer, false);
				newLayer.UserObject = null;
				newLayer.Params.Line.Color = color;
				newLayer.Params.Line.Width = width;
				if (gclass1_0 != null)
				{
					gclass1_0.AddRecentLayer(newLayer.Path);
				}
				AddRecentLayer(newLayer.Path);
				// An empty viewer gives the new layer a 0..1000 square extent. Otherwise it takes
				// the viewer's extent, set as the projected extent when reprojection is needed.
				if (!tgis_ViewerWnd_0.IsEmpty)
				{
					if (VectorLayerExtensions.IsReprojectionNeeded(newLayer))
					{
						newLayer.ProjectedExtent = tgis_ViewerWnd_0.Extent;
					}
					else
					{
						newLayer.Extent = tgis_ViewerWnd_0.Extent;
					}
				}
				else
				{
					newLayer.Extent = new TatukGIS.NDK.TGIS_Extent
					{
						XMax = 1000.0,
						XMin = 0.0,
						YMax = 1000.0,
						YMin = 0.0
					};
				}
				if (makeCurrent)
				{
					SetCurrentLayer(newLayer);
				}
				// With useEditor, the new layer is registered. Without it, sourceLayer is
				// registered and the gallery refreshed.
				if (useEditor)
				{
					RegisterLayerAdded(newLayer, true);
				}
				else
				{
					LayerOps.RegisterLayer(sourceLayer, true);
					layerCtrl.gclass283_0.RefreshGallery();
				}
				MapPanel.RefreshCommandStatesFromForm();
				tgis_ViewerWnd_0.Reposition();
				RefreshViewer();
				RefreshCurrentView();
			}
			catch (Exception ex)
			{
				// Any failure after the class is chosen shows the layer name and the exception
				// message, then returns false.
				FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("630"), sourceLayer.Name) + ex.Message, MessageButtons.const_0, MessageBoxIcon.Hand);
				return false;
			}
			if (gclass1_0 != null)
			{
				gclass1_0.RequestRefresh();
			}
			return true;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Swaps the current layer with the item one position later in Items. It does nothing when
	/// there is no current layer or it is already last. Passing false skips the viewer and gallery
	/// refresh so repeated moves can be batched.
	/// </summary>
	internal void MoveLayerUp(bool refresh)
	{
		if (GetCurrentLayer() == null)
		{
			return;
		}
		for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
		{
			if (tgis_ViewerWnd_0.Items[i].Equals(GetCurrentLayer()) && i + 1 < tgis_ViewerWnd_0.Items.Count)
			{
				TatukGIS.NDK.TGIS_Layer layer = tgis_ViewerWnd_0.Items[i] as TatukGIS.NDK.TGIS_Layer;
				tgis_ViewerWnd_0.Items[i] = tgis_ViewerWnd_0.Items[i + 1];
				tgis_ViewerWnd_0.Items[i + 1] = layer;
				MapPanel.RefreshCommandStatesFromForm();
				if (refresh)
				{
					RefreshViewer();
					layerCtrl.gclass283_0.RefreshGallery();
				}
				break;
			}
		}
	}

	/// <summary>
	/// The current layer must sit above index 0. The swap target starts one position earlier and
	/// skips back over layers whose TagInternal is 1, stopping at index 0. Example: current at 4,
	/// with items 3 and 2 tagged and item 1 not, swaps 4 and 1.
	/// </summary>
	internal void MoveLayerDown()
	{
		if (GetCurrentLayer() == null)
		{
			return;
		}
		int i;
		for (i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
		{
			if (tgis_ViewerWnd_0.Items[i].Equals(GetCurrentLayer()) && i > 0)
			{
				break;
			}
		}
		if (i >= tgis_ViewerWnd_0.Items.Count)
		{
			return;
		}
		int target = i - 1;
		TatukGIS.NDK.TGIS_Layer layer = tgis_ViewerWnd_0.Items[target] as TatukGIS.NDK.TGIS_Layer;
		while (layer.TagInternal == 1 && target > 0)
		{
			target--;
			if (target == 0)
			{
				break;
			}
			layer = tgis_ViewerWnd_0.Items[target] as TatukGIS.NDK.TGIS_Layer;
		}
		MapPanel.RefreshCommandStatesFromForm();
		// Re-read because the loop left layer pointing at the target candidate, not at the current
		// layer.
		layer = tgis_ViewerWnd_0.Items[i] as TatukGIS.NDK.TGIS_Layer;
		tgis_ViewerWnd_0.Items[i] = tgis_ViewerWnd_0.Items[target];
		tgis_ViewerWnd_0.Items[target] = layer;
		RefreshViewer();
		layerCtrl.gclass283_0.RefreshGallery();
	}

	/// <summary>
	/// After the gallery's DeleteCurrentLayer(false), the current layer moves up once for each item
	/// from index 1 whose name is not known. It stops at the first known name, and no refresh
	/// happens between moves.
	/// </summary>
	private void MoveLayersUntilMatch()
	{
		layerCtrl.gclass283_0.DeleteCurrentLayer(false);
		for (int i = 1; i < tgis_ViewerWnd_0.Items.Count; i++)
		{
			TatukGIS.NDK.TGIS_Layer layer = tgis_ViewerWnd_0.Items[i] as TatukGIS.NDK.TGIS_Layer;
			if (IsKnownLayerName(layer.Name))
			{
				break;
			}
			MoveLayerUp(false);
		}
	}

	internal void RefreshLayerList()
	{
		layerCtrl.gclass283_0.RemoveCurrentLayer(false);
		layerCtrl.gclass283_0.RefreshGallery();
	}

	/// <summary>
	/// Vector layers are checked first and pixel layers second; any other layer type is not
	/// exported.
	/// </summary>
	internal void ExportActiveLayer()
	{
		try
		{
			if (GetCurrentLayer() == null)
			{
				return;
			}
			if (TryGetVectorLayer(out var _))
			{
				ExportVectorLayer();
			}
			else if (GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerPixel)
			{
				ExportPixelLayer();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// When shapes are selected, a dialog offers the selection (8) or the whole layer (9); any
	/// other result cancels. Choosing 8 sets the GIS_SELECTED filter, so only selected shapes are
	/// exported. Both choices use the whole-world extent.
	/// </summary>
	private void ExportVectorLayer()
	{
		try
		{
			if (!TryGetVectorLayer(out var vectorLayer))
			{
				return;
			}
			string filter = string.Empty;
			TatukGIS.NDK.TGIS_Extent wholeWorld = TatukGIS.NDK.TGIS_Utils.GisWholeWorld();
			bool editInDialog = false;
			if (AppHelpers.HasSelectedShapes(vectorLayer))
			{
				TaskDialog dialog = new TaskDialog(this);
				string text = string.Format(Localizer2.GetLocalizedString("9215"), vectorLayer.Name);
				dialog.AddButtonWithDetail(8, Resources.exportLyr48, Localizer2.GetLocalizedString("9216"), text);
				text = string.Format(Localizer2.GetLocalizedString("9217"), vectorLayer.Name);
				dialog.AddButtonWithDetail(9, Resources.exportLyr48, Localizer2.GetLocalizedString("9218"), text);
				text = Localizer2.GetLocalizedString("9179") + AppConstants.ColonSeparator() + vectorLayer.Name;
				dialog.ConfigureDialogWithDetails(text, Localizer2.GetLocalizedString("9219"), string.Empty, Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, 8);
				switch (dialog.ShowDialog())
				{
				default:
					return;
				case 8:
					filter = "GIS_SELECTED=True";
					break;
				case 9:
					break;
				}
			}
			MapPanel.method_254(vectorLayer, wholeWorld, filter, editInDialog, true, out var _);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Renders only the current pixel layer to an image file, or writes a grid directly. The result
	/// is added back as a layer after the source.
	/// </summary>
	private void ExportPixelLayer()
	{
		if (!(GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerPixel pixelLayer))
		{
			return;
		}
		tgis_ViewerWnd_0.Refresh();
		tgis_ViewerWnd_0.BigExtentMargin = 0;
		Dictionary<string, bool> activeStates = new Dictionary<string, bool>();
		SaveFileDialog saveFileDialog = null;
		FormExportImage formExportImage = null;
		bool isGrid = false;
		bool csChanged = false;
		// Kept so the viewer's coordinate system and visible extent can be restored if
		// CheckLayerCoordinateSystems changes them.
		TatukGIS.NDK.TGIS_CSCoordinateSystem originalCs = tgis_ViewerWnd_0.CS;
		TatukGIS.NDK.TGIS_Extent originalExtent = tgis_ViewerWnd_0.VisibleExtent;
		try
		{
			ExportOptions.ExportSettings exportSettings = new ExportOptions.ExportSettings(tgis_ViewerWnd_0.Width, tgis_ViewerWnd_0.Height);
			string text = Localizer2.GetLocalizedString("631") + pixelLayer.Name;
			saveFileDialog = new SaveFileDialog
			{
				Filter = Localizer2.GetLocalizedString("613")
			};
			int filterIndex = 3;
			// Grid layers get two extra filters for .GRD and .FLT, and the dialog opens on filter
			// index 6 instead of 3.
			if (TransectManager2.IsGridLayer(pixelLayer))
			{
				saveFileDialog.Filter += (saveFileDialog.Filter.Length > 0 ? "|" : "") + "Arcinfo ASCII Grid (*.GRD)|*.GRD|Arcinfo Float Binary Grid (*.FLT)|*.FLT";
				filterIndex = 6;
				isGrid = true;
			}
			saveFileDialog.FileName = GetDefaultExportFileName(pixelLayer, out var folder);
			saveFileDialog.Title = text;
			saveFileDialog.InitialDirectory = folder;
			saveFileDialog.FilterIndex = filterIndex;
			// The dialog's overwrite prompt is off because the yes/no prompt below handles
			// existing files.
			saveFileDialog.OverwritePrompt = false;
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = saveFileDialog.FileName;
			// Stores the chosen folder in slot 11, which GetDefaultExportFileName reads on the
			// next export.
			locationPaths.SetPath(11, Path.GetDirectoryName(saveFileDialog.FileName));
			if (File.Exists(fileName) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), Path.GetFileName(fileName)), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return;
			}
			if (!CheckLayerCoordinateSystems(pixelLayer, null, out csChanged))
			{
				return;
			}
			string extension = Path.GetExtension(fileName);
			// Grid outputs are written straight from cell values and skip the image options
			// dialog.
			if (isGrid && AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".grd"))
			{
				ExportAsciiGrid(pixelLayer, fileName);
				return;
			}
			if (isGrid && AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".flt"))
			{
				ExportFloatGrid(pixelLayer, fileName);
				return;
			}
			// .jpg/.jpeg use JPEG output, while .bmp, .png and .tif/.tiff use non-JPEG output. Any
			// other extension shows a message and stops.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg"))
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
				{
					exportSettings.SetJpegFormat(false);
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
				{
					exportSettings.SetJpegFormat(false);
				}
				else
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tif") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tiff"))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("615"), MessageBoxIcon.Hand);
						return;
					}
					exportSettings.SetJpegFormat(false);
				}
			}
			else
			{
				exportSettings.SetJpegFormat(true);
			}
			formExportImage = new FormExportImage(this)
			{
				Text = text
			};
			formExportImage.exportOptions.CurrentSettings = exportSettings;
			formExportImage.exportOptions.isRasterExport = true;
			if (formExportImage.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			exportSettings = formExportImage.exportOptions.CurrentSettings;
			// When GetRealtimeRunManager reports true, the export stops after calling method_40.
			if (GetRealtimeRunManager().method_0())
			{
				GetRealtimeRunManager().ShowHelp();
				return;
			}
			tgis_ViewerWnd_0.Lock();
			// Each layer's Active flag is saved by name, and only the exported layer is left
			// active, so the render shows just that layer.
			for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
			{
				TatukGIS.NDK.TGIS_Layer layer = (TatukGIS.NDK.TGIS_Layer)tgis_ViewerWnd_0.Items[i];
				activeStates.Add(layer.Name, layer.Active);
				if (layer != pixelLayer)
				{
					layer.Active = false;
				}
				else
				{
					layer.Active = true;
				}
			}
			// Renders the viewer to the file, loads the file as a layer, and moves it after the
			// source layer.
			exportSettings.ExportImage(tgis_ViewerWnd_0, fileName, false);
			AddLayerFromPath(fileName, true);
			MoveLayerAfter(Path.GetFileNameWithoutExtension(fileName), pixelLayer.Name);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog?.Dispose();
			formExportImage?.Dispose();
			formExportImage = null;
			// The coordinate system and visible extent are restored only when the check changed
			// them.
			if (csChanged)
			{
				SetCoordinateSystem(originalCs);
				tgis_ViewerWnd_0.VisibleExtent = originalExtent;
			}
		}
		// This runs after a normal finish or a caught exception. Layers are looked up by name, and
		// names no longer found are skipped.
		foreach (KeyValuePair<string, bool> item in activeStates)
		{
			TatukGIS.NDK.TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(tgis_ViewerWnd_0, item.Key);
			if (layer != null)
			{
				layer.Active = item.Value;
			}
		}
		if (tgis_ViewerWnd_0.IsLocked)
		{
			tgis_ViewerWnd_0.Unlock();
		}
		layerCtrl.gclass283_0.RefreshGallery();
		AppHelpers.ResetCursor();
	}

	/// <summary>
	/// Uses the folder saved in slot 11, falling back to the layer's own folder. It returns just
	/// the file name of a unique copy path there. On any exception it returns the layer caption, or
	/// null when there is no layer.
	/// </summary>
	private string GetDefaultExportFileName(TatukGIS.NDK.TGIS_Layer layer, out string folder)
	{
		folder = locationPaths.GetPath(11);
		try
		{
			if (string.IsNullOrEmpty(folder))
			{
				folder = Path.GetDirectoryName(layer.Path);
			}
			return Path.GetFileName(AppHelpers.GetUniqueCopyPath(Path.Combine(folder, Path.GetFileName(layer.Path))));
		}
		catch
		{
		}
		if (layer == null)
		{
			return null;
		}
		return layer.Caption;
	}

	/// <summary>
	/// Writes the float binary grid, then a WKT .prj and an .ini properties file, each named by
	/// appending to the full path: dem.flt gives dem.flt.prj and dem.flt.ini.
	/// </summary>
	internal void SaveRasterHeader(TatukGIS.NDK.TGIS_LayerPixel pixelLayer, string path)
	{
		new FloatGrid(pixelLayer).SaveAsFloatBinary(path, pixelLayer.Caption);
		LayerUtils.SaveCoordinateSystemAsWkt(pixelLayer.CS, path + ".prj");
		string propertiesPath = path + ".ini";
		ProjectFile.WriteLayerPropertiesFile(pixelLayer, propertiesPath);
	}

	/// <summary>
	/// Writes the float grid, loads it as a layer and places it after its source.
	/// </summary>
	private void ExportFloatGrid(TatukGIS.NDK.TGIS_LayerPixel pixelLayer, string path)
	{
		SaveRasterHeader(pixelLayer, path);
		AddLayerFromPath(path, true);
		MoveLayerAfter(Path.GetFileNameWithoutExtension(path), pixelLayer.Name);
	}

	/// <summary>
	/// Writes the ASCII grid with the same .prj and .ini companions as the float export.
	/// </summary>
	internal void SaveGridHeader(TatukGIS.NDK.TGIS_LayerPixel pixelLayer, string path)
	{
		new FloatGrid(pixelLayer).SaveAsAsciiGrid(path, pixelLayer.Caption);
		LayerUtils.SaveCoordinateSystemAsWkt(pixelLayer.CS, path + ".prj");
		string propertiesPath = path + ".ini";
		ProjectFile.WriteLayerPropertiesFile(pixelLayer, propertiesPath);
	}

	/// <summary>
	/// Writes the ASCII grid, loads it as a layer and places it after its source.
	/// </summary>
	private void ExportAsciiGrid(TatukGIS.NDK.TGIS_LayerPixel pixelLayer, string path)
	{
		SaveGridHeader(pixelLayer, path);
		AddLayerFromPath(path, true);
		MoveLayerAfter(Path.GetFileNameWithoutExtension(path), pixelLayer.Name);
	}

	/// <summary>
	/// A coarse longitude/latitude test. The spans are truncated to int, so 360.7 passes as 360,
	/// and the centre must lie within ±180 and ±90. Example: X 500000..510000 spans 10000 and
	/// fails.
	/// </summary>
	public bool IsExtentWithinGeographicBounds(TatukGIS.NDK.TGIS_Extent extent)
	{
		TatukGIS.NDK.TGIS_Point center = TatukGIS.NDK.TGIS_Utils.GisCenterPoint(extent);
		int width = (int)Math.Abs(extent.XMax - extent.XMin);
		int height = (int)Math.Abs(extent.YMax - extent.YMin);
		if (width <= 360 && height <= 180 && !(center.X > 180.0) && !(center.X < -180.0) && !(center.Y > 90.0) && center.Y >= -90.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both bounds are inclusive: X from -180 to 180 and Y from -90 to 90.
	/// </summary>
	public bool IsPointWithinGeographicBounds(TatukGIS.NDK.TGIS_Point point)
	{
		if (!(point.X > 180.0) && !(point.X < -180.0) && !(point.Y > 90.0) && point.Y >= -90.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// This and the next three methods forward directly to LayerOps and add no logic of their own.
	/// </summary>
	internal bool ContainsLayerName(string layerName)
	{
		return LayerOps.IsVisible(layerName);
	}

	internal void UnregisterLayer(TatukGIS.NDK.TGIS_Layer layer)
	{
		LayerOps.RemoveLayer(layer);
	}

	internal void RegisterLayer(TatukGIS.NDK.TGIS_Layer layer, bool display)
	{
		LayerOps.ToggleLayer(layer, display);
	}

	internal void ReleaseLayer(TatukGIS.NDK.TGIS_Layer layer)
	{
		LayerOps.RegisterIfMissing(layer);
	}

	internal void RefreshLayerTree(bool invalidate)
	{
		LayerOps.RefreshStates(invalidate);
	}

	/// <summary>
	/// Lists other file-geodatabase layers in the viewer with the same Path but a different name.
	/// Any other layer type gives an empty list.
	/// </summary>
	private List<string> GetGdbSiblingLayerNames(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		List<string> list = new List<string>();
		if (layer is TatukGIS.NDK.TGIS_LayerFGDB gdbLayer)
		{
			for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
			{
				if (tgis_ViewerWnd_0.Items[i] is TatukGIS.NDK.TGIS_LayerFGDB otherLayer && otherLayer.Path == gdbLayer.Path && !(otherLayer.Name == layer.Name))
				{
					list.Add(otherLayer.Name);
				}
			}
		}
		return list;
	}
}
