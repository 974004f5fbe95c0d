/*
 * Reloads a project's saved layer files into the map viewer and aligns model objects with their
 * shapes, in a fixed sequence driven by Run. Layers are loaded from the layer directory and copied
 * out. Subcatchment and geographic-coordinate layers push shape geometry into the matching
 * objects, and links with no vertices get their endpoints reloaded. Finally the project's layers
 * and layer files are removed. Messages from every step collect in one StringBuilder that Run
 * hands to the main form at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using PCSWMM;
using TatukGIS.NDK;

internal class LayerSynchronizer
{
	private ProjectFile projectFile;

	private FormMain formMain;

	private StringBuilder log;

	public LayerSynchronizer(ProjectFile project)
	{
		projectFile = project;
		formMain = AppContext.MainForm;
		log = new StringBuilder();
	}

	/// <summary>
	/// An exception skips the remaining steps but is logged. The log is flushed either way, and the
	/// returned favorite stays null if loading the layers threw.
	/// </summary>
	internal MapFavorite Run()
	{
		MapFavorite favorite = null;
		try
		{
			LoadLayersFromDirectory();
			favorite = MapFavorite.CreateDefault();
			CopyLayerFiles();
			// The flag records whether any object geometry was reloaded. It lets
			// ReconnectOrphanLinks skip its own layer-state refresh while still saving the
			// project.
			bool changed = SyncSubcatchmentLayer();
			if (SyncGeographicLayers())
			{
				changed = true;
			}
			ReconnectOrphanLinks(changed);
			ResizeNameFields();
			projectFile.SyncAllLayers(null);
			RemoveLayers();
		}
		catch (Exception exception)
		{
			log.AppendLine(AppHelpers.GetExceptionDetails(exception));
		}
		formMain.FlushLogBuffer(log);
		return favorite;
	}

	private bool SyncGeographicLayers()
	{
		bool result = false;
		string[] array = formMain.GetLayerNames();
		string[] layerNames = array;
		for (int i = 0; i < layerNames.Length; i++)
		{
			if (SyncObjectsFromLayer(formMain.tgis_ViewerWnd_0.Get(layerNames[i])))
			{
				result = true;
			}
		}
		return result;
	}

	private bool SyncSubcatchmentLayer()
	{
		bool result = false;
		if (formMain.IsSwmmEngine())
		{
			if (formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]) is TGIS_LayerVector subcatchLayer)
			{
				Dictionary<string, TObject> subcatchments = formMain.GetProject().Lists[3];
				TGIS_LayerVector armLayer = null;
				List<long> ids = AppHelpers.GetAllShapeIds(subcatchLayer);
				int i = 0;
				for (int count = ids.Count; i < count; i++)
				{
					TGIS_Shape shape = subcatchLayer.GetShape(ids[i]);
					shape = shape.MakeEditable();
					string name = AppHelpers.GetShapeFieldString(shape, "Name");
					if (subcatchments.ContainsKey(name))
					{
						// Known subcatchments are reloaded only when their shape has more than one
						// part. The result turns true only when the lookup succeeds.
						if (shape.GetNumParts() <= 1)
						{
							continue;
						}
						TSubcatch tSubcatch = formMain.GetProject().LookupSubcatch(name);
						if (tSubcatch != null)
						{
							tSubcatch.LoadGeometry(shape);
							result = true;
						}
					}
					else
					{
						// A shape whose name matches no subcatchment is handed to ReplaceShape
						// with the ARM Subcatchments layer. Runoff settings are switched on and
						// refreshed first if they were off, and that layer is looked up once and
						// reused.
						if (!formMain.GetRunoffSettings().IsEnabled())
						{
							formMain.GetRunoffSettings().SetEnabled(true);
							formMain.GetRunoffSettings().RefreshLayer();
						}
						if (armLayer == null)
						{
							armLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("ARM Subcatchments");
						}
						formMain.GetRunoffSettings().ReplaceShape(shape, armLayer, null);
					}
				}
			}
		}
		return result;
	}

	private void ReconnectOrphanLinks(bool changed)
	{
		bool refreshed = changed;
		try
		{
			Dictionary<string, int> nodeIndexes = formMain.GetActiveProject().MapNodeIdsToLists(false);
			foreach (int item in formMain.GetActiveProject().GetLinkLists())
			{
				foreach (TObject value in formMain.GetActiveProject().Lists[item].Values)
				{
					// Only links without vertices are checked. An endpoint counts as missing when
					// the link has none or its ID is absent from the node map.
					if (!(value is TLink tLink) || tLink.VCount != 0)
					{
						continue;
					}
					bool missingInlet = tLink.HasNoNode1() || !nodeIndexes.ContainsKey(tLink.Node1);
					bool missingOutlet = tLink.HasNoNode2() || !nodeIndexes.ContainsKey(tLink.Node2);
					if (missingInlet || missingOutlet)
					{
						// Layer states are refreshed at most once per call, and not at all when
						// the caller already reported changes.
						if (!refreshed)
						{
							refreshed = true;
							formMain.RefreshAllLayerStates();
						}
						tLink.LoadVerticesFromShape(tLink.GetLinkShape(), missingInlet, missingOutlet);
					}
				}
			}
			if (refreshed)
			{
				FormMain.SaveToTempFile(projectFile, formMain.GetActiveProject());
				projectFile.StampLastAccess();
			}
		}
		catch (Exception exception)
		{
			log.AppendLine(AppHelpers.GetExceptionDetails(exception));
		}
	}

	private void ResizeNameFields()
	{
		foreach (string item in projectFile.GetLayerNames(false))
		{
			if (formMain.tgis_ViewerWnd_0.Get(item) is TGIS_LayerVector layer)
			{
				// Keeps the field name Name and redefines the field with the size arguments shown,
				// on every vector layer the project lists.
				layer.RenameField("Name", "Name", 150, 3);
			}
		}
	}

	private void RemoveLayers()
	{
		List<string> layerNames = projectFile.GetLayerNames(false);
		string captionFormat = Localizer2.GetLocalizedString("10469");
		ProgressCounter progress = new ProgressCounter(string.Empty, layerNames.Count, true);
		foreach (string item in layerNames)
		{
			formMain.SetCaption(string.Format(captionFormat, item));
			progress.Increment(1);
			formMain.DeleteLayerByName(item);
			DeleteLayerFiles(item);
		}
		// The directory is removed only when no files remain in it or in any subdirectory;
		// failures are ignored.
		if (Directory.Exists(projectFile.LayerDirectory) && Directory.GetFiles(projectFile.LayerDirectory, "*.*", System.IO.SearchOption.AllDirectories).Length == 0)
		{
			try
			{
				FileSystem.DeleteDirectory(projectFile.LayerDirectory, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			}
			catch
			{
			}
		}
		progress.Finish();
	}

	private void DeleteLayerFiles(string layerName)
	{
		if (!Directory.Exists(projectFile.LayerDirectory))
		{
			return;
		}
		// The pattern matches every file whose name starts with the layer name, for example
		// Roads.shp, Roads.dbf and Roads.shx for layer Roads. Files that cannot be deleted are
		// skipped silently.
		string[] files = Directory.GetFiles(projectFile.LayerDirectory, layerName + "*.*", System.IO.SearchOption.TopDirectoryOnly);
		for (int i = 0; i < files.Length; i++)
		{
			try
			{
				FileSystem.DeleteFile(files[i], UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			}
			catch
			{
			}
		}
	}

	private void LoadLayersFromDirectory()
	{
		if (!Directory.Exists(projectFile.LayerDirectory))
		{
			return;
		}
		List<string> layerNames = projectFile.GetLayerNames(false);
		string caption = Localizer2.GetLocalizedString("2228");
		string format = Localizer2.GetLocalizedString("2581");
		formMain.SetProgressBar(caption + "...", layerNames.Count);
		int count = 0;
		foreach (string item in layerNames)
		{
			count++;
			formMain.UpdateProgressTextAndValue(string.Format(format, item), count);
			// Each name is opened as name.shp directly inside the layer directory.
			string path = projectFile.LayerDirectory + "\\" + item + ".shp";
			AddLayerFromFile(path, log);
		}
		formMain.CloseBar();
		projectFile.LoadVisibleExtent();
	}

	private void CopyLayerFiles()
	{
		foreach (string item in projectFile.GetLayerNames(false))
		{
			// Extensions are tried in SupportExt order, and the first that exists and copies
			// successfully ends the loop. A failed copy falls through to the next extension, and
			// an existing destination is overwritten.
			for (int i = 0; i < FileType.SupportExt.Length; i++)
			{
				string filePath = projectFile.LayerDirectory + "\\" + item + FileType.SupportExt[i];
				if (!File.Exists(filePath))
				{
					continue;
				}
				try
				{
					string destFileName = projectFile.GetOutputPath(item) + FileType.SupportExt[i];
					File.Copy(filePath, destFileName, overwrite: true);
					break;
				}
				catch
				{
				}
			}
		}
	}

	private void AddLayerFromFile(string path, StringBuilder messages)
	{
		FormMain mainForm = AppContext.MainForm;
		if (!File.Exists(path))
		{
			messages.Append(string.Format(Localizer2.GetLocalizedString("376") + "\r\n", path));
			return;
		}
		// The .fld suffix is appended to the full path, giving for example Roads.shp.fld, and that
		// file is deleted before the layer is created.
		string fieldFile = path + ".fld";
		if (File.Exists(fieldFile))
		{
			File.Delete(fieldFile);
		}
		TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		if (layer == null)
		{
			return;
		}
		TGIS_LayerAbstract existing = mainForm.tgis_ViewerWnd_0.Get(layer.Name);
		if (existing != null)
		{
			// A same-named layer that already points at this path, compared case-insensitively
			// after trimming, is kept and nothing is added. Any other same-named layer is
			// replaced.
			if (existing is TGIS_LayerVector existingVector && AppHelpers.EqualsIgnoreCaseTrimmed(existingVector.Path, path))
			{
				return;
			}
			mainForm.DeleteLayerByName(layer.Name);
		}
		layer.ReadConfig();
		mainForm.AddLayerMarshalled(mainForm.tgis_ViewerWnd_0, layer, false);
		if (layer is TGIS_LayerVector vectorLayer)
		{
			ProjectFile.ApplyDefaultShapeType(vectorLayer);
		}
	}

	private bool SyncObjectsFromLayer(object layerObject)
	{
		if (layerObject is TGIS_LayerVector layer && layer.CS is TGIS_CSGeographicCoordinateSystem)
		{
			VectorLayerExtensions.SetCoordinateDecimals(layer);
			int layerIndex = formMain.GetLayerNameIndex(layer.Name);
			// Outside EPANET the object list index is three past the layer's name index, so layer
			// index 2 reads list 5.
			int listIndex = ((!formMain.IsEpanetEngine()) ? (layerIndex + 3) : layerIndex);
			TBaseProject tBaseProject = formMain.GetActiveProject();
			List<long> ids = AppHelpers.GetAllShapeIds(layer);
			for (int i = 0; i < ids.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(ids[i]);
				shape = shape.MakeEditable();
				string name = AppHelpers.GetShapeFieldString(shape, "Name");
				// A missing name leaves value null, so none of the type tests match and the shape
				// is skipped.
				tBaseProject.Lists[listIndex].TryGetValue(name, out var value);
				if (value is TLink tLink)
				{
					tLink.LoadVertices(shape);
					continue;
				}
				if (value is TBaseNode tBaseNode)
				{
					tBaseNode.SyncPositionFromShape(shape);
					continue;
				}
				if (value is TSubcatch tSubcatch)
				{
					tSubcatch.LoadGeometry(shape);
				}
			}
			// True for any geographic vector layer, even when no shape matched an object.
			return true;
		}
		return false;
	}
}
