/*
 * Finds map shapes near a point and loads vector layers into the main form's viewer. ShapeFinder
 * picks its search mode once: for a layer name the main form recognises it compares each listed
 * layer's nearest shape by centroid distance, otherwise it searches only the given layer.
 * LayerLoader subclasses list layer names; SelectAndLoad picks names directly or through a dialog,
 * and LoadLayers creates and shows each layer.
 */
using System;
using TatukGIS.NDK;
using TatukGIS.RTL;
using System.Collections.Generic;
using System.Text;
using System.IO;

internal class ShapeFinder
{
	internal ShapeFinder(TGIS_LayerVector vectorLayer)
	{
		formMain = AppContext.MainForm;
		layer = vectorLayer;
		// A null layer passes a null name; this is the only place searchAllLayers is set.
		searchAllLayers = formMain.IsKnownLayerName(vectorLayer?.Name);
	}

	internal bool Find(TGIS_Point point, out TGIS_Shape shape)
	{
		bool result;
		if (searchAllLayers)
		{
			result = FindNearestCentroid(point, out shape);
		}
		else
		{
			result = FindInLayer(layer, point, out shape);
		}
		return result;
	}

	/// <summary>
	/// Each listed layer gives at most one shape; the one whose centroid lies closest to the point
	/// wins, and the strict comparison keeps an earlier layer on ties. No shape in any layer
	/// returns false.
	/// </summary>
	internal bool FindNearestCentroid(TGIS_Point point, out TGIS_Shape shape)
	{
		List<string> layerNames = formMain.MapPanel.method_137();
		TGIS_Shape[] nearest = new TGIS_Shape[layerNames.Count];
		shape = null;
		for (int i = 0; i < layerNames.Count; i++)
		{
			TGIS_LayerVector vectorLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerNames[i]);
			nearest[i] = VectorLayerExtensions.LocateShapeNearPoint(vectorLayer, point, formMain.MapPanel.method_46(), true);
		}
		int bestIndex = -1;
		double bestDistance = double.MaxValue;
		for (int j = 0; j < nearest.Length; j++)
		{
			TGIS_Shape candidate = nearest[j];
			if (candidate != null)
			{
				TGIS_Point centroid = candidate.Centroid();
				double distance = TGIS_Utils.GisPoint2Point(point, centroid);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestIndex = j;
				}
			}
		}
		if (bestIndex < 0)
		{
			return false;
		}
		shape = nearest[bestIndex];
		return true;
	}

	private bool FindInLayer(TGIS_LayerVector vectorLayer, TGIS_Point point, out TGIS_Shape shape)
	{
		shape = null;
		if (vectorLayer != null)
		{
			shape = formMain.FindShapeAt(vectorLayer, point);
			if (shape != null)
			{
				// The caller gets what MakeEditable returns, not the shape found.
				shape = shape.MakeEditable();
				return true;
			}
		}
		return false;
	}

	private FormMain formMain;

	private TGIS_LayerVector layer;

	private bool searchAllLayers;
}

internal abstract class LayerLoader
{
	internal LayerLoader(string path)
	{
		SetPath(path);
		LayerNames = new List<string>();
	}

	internal abstract List<string> GetLayerNames();

	internal abstract TGIS_Layer CreateLayer(string layerName);

	public string GetTitle()
	{
		return title;
	}

	internal void SetTitle(string value)
	{
		title = value;
	}

	public string GetPath()
	{
		return layerPath;
	}

	internal void SetPath(string value)
	{
		layerPath = value;
	}

	/// <summary>
	/// Exactly one name loads at once; otherwise, even for a null or empty list, the dialog is
	/// shown and whatever LayerNames then holds is loaded, which is nothing if it stays empty.
	/// </summary>
	internal void SelectAndLoad()
	{
		List<string> layerNames = GetLayerNames();
		if (layerNames != null && layerNames.Count == 1)
		{
			LoadLayers(layerNames);
		}
		else
		{
			FormOpenFileGDBLayer formOpenFileGDBLayer = new FormOpenFileGDBLayer(this, layerNames);
			formOpenFileGDBLayer.HelpTopic = SelectedIndex;
			formOpenFileGDBLayer.ShowDialog();
			formOpenFileGDBLayer.Dispose();
			LoadLayers(LayerNames);
		}
	}

	internal void LoadLayers(List<string> layerNames)
	{
		if (layerNames != null && layerNames.Count != 0)
		{
			FormMain formMain = AppContext.MainForm;
			// Read before any layer is added, so the view zooms to full extent only when the map
			// started empty.
			bool isEmpty = formMain.tgis_ViewerWnd_0.IsEmpty;
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				AppHelpers.ShowWaitCursor();
				ProgressCounter progress = new ProgressCounter(GetTitle() + "...", layerNames.Count, true);
				for (int i = 0; i < layerNames.Count; i++)
				{
					// Each layer is tried alone, so a failure logs a line and the rest still load;
					// progress advances either way.
					try
					{
						TGIS_Layer layer = CreateLayer(layerNames[i]);
						if (layer != null)
						{
							FormWS.ShowLayerOnMap(isEmpty, layer.Name);
						}
					}
					catch (Exception ex)
					{
						EGIS_Exception gisException = ex as EGIS_Exception;
						// An EGIS_Exception whose message starts with "0080 Layer" is logged as a
						// localized message built from its RefString.
						if (ex.Message.StartsWith("0080 Layer") && gisException != null)
						{
							stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("233"), gisException.RefString));
						}
						else
						{
							stringBuilder.AppendLine(ex.Message);
						}
					}
					progress.Increment(0);
				}
				progress.Finish();
				formMain.SaveAll();
				formMain.RefreshViewer();
				if (isEmpty)
				{
					formMain.tgis_ViewerWnd_0.FullExtent();
				}
				formMain.layerCtrl.gclass283_0.RefreshGallery();
				formMain.RefreshCurrentView();
			}
			catch (Exception exception)
			{
				stringBuilder.Append(AppHelpers.GetExceptionDetails(exception));
			}
			finally
			{
				AppHelpers.ResetCursor();
				if (stringBuilder.Length > 0)
				{
					formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
				}
			}
			return;
		}
	}

	/// <summary>
	/// Example: data/roads.gdb with an existing roads layer gives "roads.".
	/// </summary>
	internal static string GetLayerPrefix(string filePath, string layerName, IGIS_Viewer viewer)
	{
		if (viewer.Get(layerName) != null)
		{
			return Path.GetFileNameWithoutExtension(filePath) + ".";
		}
		return null;
	}

	private string title;

	private string layerPath;

	internal List<string> LayerNames;

	internal int SelectedIndex = -1;
}

internal class FileGdbLayerLoader : LayerLoader
{
	public FileGdbLayerLoader(string path)
		: base(path)
	{
		SetTitle(Localizer2.GetLocalizedString("9559"));
	}

	/// <summary>
	/// The database is closed before filtering. A leading backslash is stripped, and empty names
	/// and later duplicates are dropped. An exception returns the names gathered so far.
	/// </summary>
	internal override List<string> GetLayerNames()
	{
		List<string> layerNames = new List<string>();
		try
		{
			Dictionary<string, int> seen = new Dictionary<string, int>();
			TGIS_FileFGDB fileGdb = new TGIS_FileFGDB();
			TList<TGIS_LayerInfo> availableLayers = fileGdb.GetAvailableLayers(GetPath());
			fileGdb.CloseDatabase();
			string value = "\\";
			if (availableLayers != null && availableLayers.Count != 0)
			{
				for (int i = 0; i < availableLayers.Count; i++)
				{
					string name = availableLayers[i].Name;
					if (name.StartsWith(value))
					{
						name = name.Substring(value.Length);
					}
					if (name.Length > 0 && !seen.ContainsKey(name))
					{
						seen.Add(name, i);
						layerNames.Add(name);
					}
				}
			}
		}
		catch
		{
		}
		return layerNames;
	}

	internal override TGIS_Layer CreateLayer(string layerName)
	{
		return FileGdbLayerLoader.OpenLayer(GetPath(), layerName);
	}

	/// <summary>
	/// A message starting "0031" removes any layer of that name, then reopens and adds the layer
	/// with a leading backslash and renames it back. A message starting "0051" still returns the
	/// layer; other errors propagate.
	/// </summary>
	internal static TGIS_Layer OpenLayer(string path, string layerName)
	{
		FormMain formMain = AppContext.MainForm;
		TGIS_LayerVector vectorLayer = FileGdbLayerLoader.CreateFgdbLayer(path, layerName);
		try
		{
			formMain.AddLayerWithRefresh(vectorLayer, false);
		}
		catch (Exception ex)
		{
			if (ex.Message != null && ex.Message.StartsWith("0031"))
			{
				formMain.DeleteLayerByName(layerName);
				vectorLayer = FileGdbLayerLoader.CreateFgdbLayer(path, "\\" + layerName);
				formMain.AddLayerWithRefresh(vectorLayer, false);
				vectorLayer.Name = layerName;
			}
			else
			{
				if (ex.Message == null || !ex.Message.StartsWith("0051"))
				{
					throw;
				}
			}
		}
		return vectorLayer;
	}

	private static TGIS_LayerVector CreateFgdbLayer(string path, string layerName)
	{
		TGIS_LayerFGDB fgdbLayer = new TGIS_LayerFGDB();
		fgdbLayer.Name = layerName;
		fgdbLayer.Path = path;
		fgdbLayer.ConfigName = VectorLayerExtensions.GetIniFileName(fgdbLayer);
		return fgdbLayer;
	}
}
