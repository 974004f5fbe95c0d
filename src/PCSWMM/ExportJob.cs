/*
 * Gathers everything one project contributes to an export package and rewrites a copy of its
 * settings file so references point at package folders. Prepare runs first: it copies the settings
 * file to OutputPackage, fills the file lists (exported files, layers, project items, POI files,
 * graph files) and sums them into Progress. CollectSharedPaths and CollectPoiSharedPaths count
 * paths across jobs so files used by more than one project can go to common folders. The TryGet
 * methods then tell the worker where each file goes, and SaveSettings rewrites the layer, POI,
 * graph, event and cover entries in OutputPackage to match those locations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TatukGIS.NDK;

namespace PCSWMM;

internal class ExportJob
{
	/// <summary>
	/// Carries the original-to-package path pairs gathered while graph paths are rewritten; it is
	/// passed by ref through MapPath so every call adds to the same map.
	/// </summary>
	private struct ExportContext
	{
		public ExportJob Owner;

		public Dictionary<string, string> PathMap;
	}

	internal const string FilesSuffix = "_files\\";

	internal const string DocsSuffix = "_docs\\";

	internal const string CommonFilesSuffix = "_common_files\\";

	internal const string CommonDocsSuffix = "_common_docs\\";

	/// <summary>
	/// Full path of this job's copy of the project settings file; every settings rewrite targets
	/// this copy, never the source file.
	/// </summary>
	internal string OutputPackage;

	private bool projectFileExists;

	internal ProjectFile projectFile;

	internal ProjectScenario scenario;

	private ProjectPackager packager;

	private FormMain mainForm;

	private TProject project;

	/// <summary>
	/// Filled only by LoadLayerSources; partial exports read it in GetSourceLayerFiles and
	/// SaveSettings, so that call must come first.
	/// </summary>
	private List<LayerSource> layerSources;

	/// <summary>
	/// Viewer layers captured only for full exports; SaveSettings filters and writes them.
	/// </summary>
	private List<TGIS_Layer> viewerLayers;

	internal string poiFile;

	internal List<string> exportedFiles;

	internal List<string> layerFiles;

	internal List<string> projectItems;

	internal List<string> poiFiles;

	internal List<string> graphFiles;

	/// <summary>
	/// Extra files found next to vector layers or graph sources; they are only mapped into the path
	/// table and never written as Graph entries.
	/// </summary>
	private List<string> supportFiles;

	private Dictionary<string, GraphFavorite> graphFavorites;

	/// <summary>
	/// Total number of progress steps this job expects, as summed in Prepare.
	/// </summary>
	internal int Progress { get; private set; }

	internal bool IsLegacy { get; private set; }

	internal bool IsFullExport { get; private set; }

	internal string FilesFolder { get; private set; }

	internal string DocsFolder { get; private set; }

	internal string EventFilePath { get; private set; }

	internal string ProjectFilePath { get; private set; }

	internal string TargetFolder { get; private set; }

	internal ExportJob(ProjectFile source, ProjectPackager owner)
	{
		mainForm = AppContext.MainForm;
		packager = owner;
		projectFile = source;
		projectFileExists = false;
		layerFiles = new List<string>();
		projectItems = new List<string>();
		poiFiles = new List<string>();
		graphFiles = new List<string>();
		supportFiles = new List<string>();
	}

	public override string ToString()
	{
		return projectFile?.ProjectName + "\r\n" + projectFile?.BaseDirectory;
	}

	/// <summary>
	/// The copy of the settings file is deleted and copied again, so a rerun starts from the source
	/// file. An empty targetFolder marks a full export. For example, targetFolder "Scenario1" and
	/// baseFolder "C:\tmp\" give TargetFolder "Scenario1\", the directory "C:\tmp\Scenario1" and
	/// the copy placed there.
	/// </summary>
	internal void Prepare(string targetFolder, string baseFolder)
	{
		TargetFolder = targetFolder;
		if (!string.IsNullOrEmpty(TargetFolder) && !TargetFolder.EndsWith("\\"))
		{
			TargetFolder = TargetFolder + "\\";
		}
		baseFolder += targetFolder;
		ProjectFile.EnsureDirectory(baseFolder, false);
		OutputPackage = Path.Combine(baseFolder, Path.GetFileName(projectFile.IniFilePath));
		if (File.Exists(OutputPackage))
		{
			File.Delete(OutputPackage);
		}
		File.Copy(projectFile.IniFilePath, OutputPackage, overwrite: true);
		IsFullExport = string.IsNullOrEmpty(targetFolder);
		FilesFolder = projectFile.ProjectName + "_files\\";
		DocsFolder = projectFile.ProjectName + "_docs\\";
		if (IsFullExport)
		{
			viewerLayers = LayerUtils.GetViewerLayers(mainForm.tgis_ViewerWnd_0, true);
		}
		// With one scenario there is nothing to strip, so the scenario data is only cleared when
		// scenarios are excluded and there are two or more.
		if (!packager.includeScenarios && projectFile.Scenarios.Count > 1)
		{
			ProjectFile.ClearScenarioFile(OutputPackage);
		}
		int num = 0;
		if (packager.includeBgLayers)
		{
			// A full export takes the packager's list of viewer layers; a partial export opens
			// each layer source file itself.
			layerFiles = ((!IsFullExport) ? GetSourceLayerFiles() : packager.GetLayerFileList());
			num += layerFiles.Count;
		}
		if (packager.includeFiles)
		{
			// An EPANET project contributes no data files.
			if (mainForm.IsEpanetEngine())
			{
				projectItems = new List<string>();
			}
			else if (IsFullExport)
			{
				project = mainForm.GetProject();
				projectItems = project.GetExistingDataFiles();
			}
			else
			{
				ProjectInputReader reader = new ProjectInputReader(mainForm);
				reader.LoadFile(projectFile.InputFilePath, null);
				project = reader.Project();
				projectItems = project.GetExistingDataFiles();
			}
			num += projectItems.Count;
		}
		poiFile = mainForm.GetNotes();
		if (packager.includePoi)
		{
			poiFiles = packager.GetReferencedFiles();
			if (poiFiles.Count > 0)
			{
				// One step for each referenced file plus one for the notes file itself.
				num += poiFiles.Count + 1;
			}
		}
		if (packager.includeTimeseries)
		{
			if (IsFullExport)
			{
				graphFiles = mainForm.Graph.CollectFilePaths(supportFiles);
				graphFavorites = mainForm.GetGraphFavorites();
			}
			else
			{
				graphFiles = mainForm.ModelBridge.GetSourceFileList();
			}
			// Support files come from layers, so they are dropped when background layers are
			// excluded.
			if (!packager.includeBgLayers)
			{
				supportFiles.Clear();
			}
			AddProjectGraphFiles();
			AddProjectFile();
			num += graphFiles.Count;
		}
		if (packager.includeEvents)
		{
			EventFilePath = mainForm.ModelBridge.string_7;
			string eventFile = EventFilePath;
			if (IsFullExport)
			{
				// When events exist but the event path is empty or missing, a new file is made
				// beside the settings file. For example "C:\p\proj.ini" becomes "C:\p\proj
				// events.evt". It is written with a placeholder line and stored back in
				// ModelBridge.string_7 and EventFilePath before SaveEvents runs.
				if (mainForm.Graph.EventsManager.EventCount() > 0)
				{
					if (string.IsNullOrEmpty(eventFile) || !File.Exists(eventFile))
					{
						eventFile = projectFile.IniFilePath;
						int dotIndex = eventFile.LastIndexOf('.');
						eventFile = eventFile.Substring(0, dotIndex);
						eventFile += " events.evt";
						File.WriteAllText(eventFile, ";test");
						mainForm.ModelBridge.string_7 = eventFile;
						EventFilePath = eventFile;
					}
					mainForm.Graph.EventsManager.SaveEvents(false);
					num++;
				}
				else if (!packager.includeScenarios)
				{
					packager.includeEvents = false;
				}
			}
		}
		exportedFiles = packager.GetPackageFileList(projectFile, packager.includeResults);
		num += exportedFiles.Count;
		Progress = num;
	}

	/// <summary>
	/// Writes the notes file to the temp directory with its references rewritten to DocsFolder and
	/// returns that temp path. This is done only when the notes reference at least one file;
	/// otherwise path is null and the result is false. With scenarios included, the packager's
	/// common counts and folder are passed so shared documents point at the common folder.
	/// </summary>
	internal bool TryGetPoiFile(out string path)
	{
		if (poiFiles != null && poiFiles.Count > 0)
		{
			string userDocumentsDir = AppHelpers.GetTempDirectory();
			if (!userDocumentsDir.EndsWith("\\"))
			{
				userDocumentsDir += "\\";
			}
			userDocumentsDir += Path.GetFileName(poiFile);
			if (packager.includeScenarios)
			{
				PoiLayerManager.SavePoiFile(userDocumentsDir, true, DocsFolder, packager.CommonDocCounts, packager.CommonFilesFolder);
			}
			else
			{
				PoiLayerManager.SavePoiFile(userDocumentsDir, true, DocsFolder, null, null);
			}
			path = userDocumentsDir;
			return true;
		}
		path = null;
		return false;
	}

	/// <summary>
	/// Writes the graph paths to the settings copy and rewrites its saved locations. First each
	/// favorite source's location style is stored under "Tmp saved locations". Next the "Graph"
	/// section is rebuilt as Path1, Path2 and so on, using the mapped paths. Support files are then
	/// mapped only to enlarge the path table. Finally, every "Saved Locations" value that contains
	/// an original path has its first matching path replaced. Any exception is logged and not
	/// rethrown.
	/// </summary>
	private void SaveGraphSettings(ProjectFile source)
	{
		ExportContext context = default(ExportContext);
		context.Owner = this;
		context.PathMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			if (graphFavorites.Count > 0)
			{
				if (!File.Exists(OutputPackage))
				{
					File.Copy(source.IniFilePath, OutputPackage, overwrite: true);
				}
				IniFile ini = new IniFile(OutputPackage);
				foreach (GraphFavorite value in graphFavorites.Values)
				{
					for (int i = 0; i < value.Sources.Count; i++)
					{
						string location = value.Sources[i].Units;
						LocationStyle style = mainForm.Graph.gclass69_0.GetLocationStyle(location);
						ini.WriteSetting("Tmp saved locations", style.Key, style.Color.ToArgb() + "," + style.LineType.ToString() + "," + style.PointType.ToString());
					}
				}
			}
			IniFile settings = new IniFile(OutputPackage);
			if (graphFiles != null && graphFiles.Count > 0)
			{
				settings.DeleteSection("Graph");
				for (int j = 0; j < graphFiles.Count; j++)
				{
					// For example, "C:\data\rain.dat" that is not shared becomes
					// "Proj_files\rain.dat" under key Path1.
					string mappedPath = MapPath(graphFiles[j], ref context);
					string key = $"Path{j + 1}";
					settings.WriteSetting("Graph", key, mappedPath);
				}
			}
			if (supportFiles.Count > 0)
			{
				for (int k = 0; k < supportFiles.Count; k++)
				{
					MapPath(supportFiles[k], ref context);
				}
			}
			// Nothing was mapped, so no saved location can need a rewrite.
			if (context.PathMap.Count <= 0)
			{
				return;
			}
			List<string> list = settings.ReadSectionLines("Saved Locations", 327670L);
			char[] separator = new char[1] { '=' };
			for (int l = 0; l < list.Count; l++)
			{
				string[] array = list[l].Split(separator);
				// Only lines that split into exactly key and value are rewritten, so values
				// holding a further '=' are skipped.
				if (array.Length != 2)
				{
					continue;
				}
				string text = array[1];
				foreach (KeyValuePair<string, string> item in context.PathMap)
				{
					if (text.Contains(item.Key))
					{
						text = text.Replace(item.Key, item.Value);
						settings.WriteSetting("Saved Locations", array[0], text);
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			packager.AppendLog(Localizer2.GetLocalizedString("2839") + AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>
	/// Opens each existing layer source file as a layer so the packager can list its files. A file
	/// that the GIS library cannot open is still kept when it is a GeoPackage, through an empty
	/// GeoPackage layer whose CustomData holds the path. Missing files are skipped.
	/// </summary>
	private List<string> GetSourceLayerFiles()
	{
		List<TGIS_Layer> list = new List<TGIS_Layer>();
		for (int i = 0; i < layerSources.Count; i++)
		{
			if (!File.Exists(layerSources[i].FilePath))
			{
				continue;
			}
			TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(layerSources[i].FilePath), layerSources[i].FilePath);
			if (layer != null)
			{
				list.Add(layer);
				if (packager.includeBgLayers && layer is TGIS_LayerVector vectorLayer && VectorLayerExtensions.TryFindSupportFile(vectorLayer, out var supportFile))
				{
					supportFiles.Add(supportFile);
				}
			}
			else if (layerSources[i].IsGeoPackage)
			{
				TGIS_LayerSqlGpkgSqlite gpkgLayer = new TGIS_LayerSqlGpkgSqlite();
				gpkgLayer.CustomData.Add(layerSources[i].FilePath);
				list.Add(gpkgLayer);
			}
		}
		return packager.GetLayerFileNames(list);
	}

	/// <summary>
	/// Rebuilds the "Layers" section as layer0, layer1 and so on. Geodatabase and web-service
	/// layers keep their own references, PCSWMM vector layers are written by name, and file layers
	/// are written as a package folder plus file name, with GeoPackage tables wrapped in a
	/// GeoPackage key.
	/// </summary>
	private void WriteLayerList(List<TGIS_Layer> layers)
	{
		IniFile ini = new IniFile(OutputPackage);
		ini.DeleteSection("Layers");
		for (int i = 0; i < layers.Count; i++)
		{
			TGIS_Layer layer = layers[i];
			string text;
			if (VectorLayerExtensions.IsGeodatabaseLayer(layer))
			{
				text = ProjectFile.BuildFgdbLayerReference(layer);
			}
			else if (VectorLayerExtensions.IsWebServiceLayer(layer))
			{
				text = ExternalLayerParser.CreateLayerKey(layer);
			}
			else
			{
				text = VectorLayerExtensions.GetLayerSourcePath(layer, true);
				if (layer is PcswmmVectorLayer)
				{
					text = layer.Name;
				}
				else if (VectorLayerExtensions.IsGpkgTableLayer(layer) && layer is TGIS_LayerSqlGpkgSqlite gpkgLayer)
				{
					text = ExternalLayerParser.CreateGeoPackageKey(GetTargetFolder(text) + Path.GetFileName(text), gpkgLayer);
				}
				else
				{
					text = GetTargetFolder(text) + Path.GetFileName(text);
				}
			}
			ini.WriteSetting("Layers", "layer" + i, text);
		}
	}

	/// <summary>
	/// Returns the folder a path should have in the settings file, which is relative and carries no
	/// TargetFolder prefix. Shared paths go to the packager's common folder and all others to
	/// FilesFolder.
	/// </summary>
	internal string GetTargetFolder(string path)
	{
		if (packager.CommonFileCounts.ContainsKey(path))
		{
			return packager.CommonDocsFolder;
		}
		return FilesFolder;
	}

	/// <summary>
	/// Chooses where a file goes in the package and whether to copy it now. A shared path is copied
	/// only on its first call: its count is set to 8, and any count above zero makes later calls
	/// return false. Other paths go under TargetFolder + FilesFolder and always return true.
	/// </summary>
	internal bool TryGetTargetPath(string path, out string target)
	{
		if (packager.CommonFileCounts.ContainsKey(path))
		{
			target = packager.CommonDocsFolder;
			if (packager.CommonFileCounts[path] > 0)
			{
				return false;
			}
			packager.CommonFileCounts[path] = 8;
		}
		else
		{
			target = TargetFolder + FilesFolder;
		}
		return true;
	}

	/// <summary>
	/// Works like TryGetTargetPath, but for POI documents: it uses the packager's document counts,
	/// and unshared files go to TargetFolder + DocsFolder.
	/// </summary>
	internal bool TryGetCommonTargetPath(string path, out string target)
	{
		if (packager.CommonDocCounts.ContainsKey(path))
		{
			target = packager.CommonFilesFolder;
			if (packager.CommonDocCounts[path] > 0)
			{
				return false;
			}
			packager.CommonDocCounts[path] = 8;
		}
		else
		{
			target = TargetFolder + DocsFolder;
		}
		return true;
	}

	/// <summary>
	/// Cell layers are always kept. Other layers are all removed, or only the inactive ones when
	/// inactiveOnly is set. The loop runs backward so RemoveAt does not skip the next item.
	/// </summary>
	private void FilterLayers(List<TGIS_Layer> layers, bool inactiveOnly = false)
	{
		for (int num = layers.Count - 1; num >= 0; num--)
		{
			if (!VectorLayerExtensions.IsCellLayerType(layers[num]))
			{
				if (inactiveOnly)
				{
					if (!layers[num].Active)
					{
						layers.RemoveAt(num);
					}
				}
				else
				{
					layers.RemoveAt(num);
				}
			}
		}
	}

	/// <summary>
	/// Keeps only sources that IsInternalLayer accepts; used when background layers are excluded
	/// from a partial export.
	/// </summary>
	private void RemoveExternalSources()
	{
		if (layerSources != null)
		{
			for (int num = layerSources.Count - 1; num >= 0; num--)
			{
				if (!IsInternalLayer(layerSources[num].FilePath))
				{
					layerSources.RemoveAt(num);
				}
			}
		}
	}

	/// <summary>
	/// A source counts as internal only when it is a bare name with no directory and is a known
	/// layer name or one of the two fixed names. For example "2D cells" is internal, while
	/// "C:\maps\roads.shp" is not.
	/// </summary>
	private bool IsInternalLayer(string path)
	{
		string directoryName = Path.GetDirectoryName(path);
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
		if (string.IsNullOrEmpty(directoryName))
		{
			if (mainForm.IsKnownLayerName(fileNameWithoutExtension))
			{
				return true;
			}
			if (fileNameWithoutExtension == "ARM Subcatchments")
			{
				return true;
			}
			if (fileNameWithoutExtension == "2D cells")
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Run for every job against the same two dictionaries, so a path that appears a second time,
	/// whether in this job or another, lands in shared. Only the categories the packager includes
	/// are counted.
	/// </summary>
	internal void CollectSharedPaths(Dictionary<string, int> seen, Dictionary<string, int> shared)
	{
		if (packager.includeFiles)
		{
			for (int i = 0; i < projectItems.Count; i++)
			{
				CountPath(seen, shared, projectItems[i]);
			}
		}
		if (packager.includeBgLayers)
		{
			for (int j = 0; j < layerFiles.Count; j++)
			{
				CountPath(seen, shared, layerFiles[j]);
			}
		}
		if (packager.includeTimeseries)
		{
			for (int k = 0; k < graphFiles.Count; k++)
			{
				CountPath(seen, shared, graphFiles[k]);
			}
		}
		if (packager.includeEvents)
		{
			CountPath(seen, shared, mainForm.ModelBridge.string_7);
		}
	}

	/// <summary>
	/// Empty or null paths are ignored. The first sighting adds the path to seen; a repeat adds it
	/// to shared once with a count of 0.
	/// </summary>
	private void CountPath(Dictionary<string, int> seen, Dictionary<string, int> shared, string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		if (seen.ContainsKey(path))
		{
			if (!shared.ContainsKey(path))
			{
				shared.Add(path, 0);
			}
		}
		else
		{
			seen.Add(path, 8);
		}
	}

	internal void CollectPoiSharedPaths(Dictionary<string, int> seen, Dictionary<string, int> shared)
	{
		if (packager.includePoi)
		{
			for (int i = 0; i < poiFiles.Count; i++)
			{
				CountPath(seen, shared, poiFiles[i]);
			}
		}
	}

	/// <summary>
	/// Loads event files, graph favorites, numbered values, erosion settings (SWMM engine only) and
	/// points of interest from the source settings file. This sets graphFavorites, which
	/// SaveGraphSettings needs.
	/// </summary>
	internal void CopyProjectData()
	{
		IniFile ini = new IniFile(projectFile.IniFilePath);
		mainForm.ModelBridge.LoadEventFiles(ini, null);
		graphFavorites = new Dictionary<string, GraphFavorite>(StringComparer.OrdinalIgnoreCase);
		GigaChart.LoadGraphSettings(ini, graphFavorites, false);
		if (mainForm.IsSwmmEngine())
		{
			mainForm.GetErosionLabels().LoadSettings(projectFile);
			projectFile.ReadNumberedValues(ini);
		}
		projectFile.LoadPointsOfInterest(ini);
		if (packager.includePoi)
		{
			PoiLayerManager.LoadPoiFile(mainForm.GetNotes());
		}
	}

	/// <summary>
	/// The order matters here. Layers are written first, then the POI entry, then graph settings
	/// before UpdateGraphFilePaths rewrites the numbered values, then the event file and finally
	/// the cover file.
	/// </summary>
	internal void SaveSettings()
	{
		IniFile ini = new IniFile(OutputPackage);
		if (IsFullExport)
		{
			if (!packager.includeBgLayers)
			{
				FilterLayers(viewerLayers);
			}
			else if (packager.visibleBgLayersOnly)
			{
				FilterLayers(viewerLayers, inactiveOnly: true);
			}
			WriteLayerList(viewerLayers);
		}
		else
		{
			if (!packager.includeBgLayers)
			{
				RemoveExternalSources();
			}
			WriteLayerSourceList();
		}
		// The POI entry is always written; it stays empty when POI files are excluded or the notes
		// file is missing, so the copy no longer refers to it.
		string value = string.Empty;
		if (packager.includePoi && File.Exists(poiFile))
		{
			value = TargetFolder + Path.GetFileName(poiFile);
		}
		ini.WriteSetting("General", "POI file", value);
		if (packager.includeTimeseries)
		{
			SaveGraphSettings(projectFile);
			UpdateGraphFilePaths();
		}
		if (packager.includeEvents)
		{
			string eventFile = EventFilePath;
			if (!string.IsNullOrEmpty(eventFile))
			{
				// An event path whose file is gone is written as empty.
				eventFile = ((!File.Exists(eventFile)) ? string.Empty : (GetTargetFolder(eventFile) + Path.GetFileName(eventFile)));
				if (IsFullExport)
				{
					packager.eventsFile = eventFile;
				}
				ini.WriteSetting("General", "Event File", eventFile);
			}
		}
		if (FormMain.IsNetworkLoaded && projectFileExists)
		{
			string arg = GetTargetFolder(ProjectFilePath) + Path.GetFileName(ProjectFilePath);
			mainForm.GetErosionLabels().WriteCoverFile(ini, arg);
		}
	}

	private void CheckProjectFile()
	{
		// Runs only when erosion labels are enabled, use a cover file, have a non-empty path and
		// that path is not the cover layer label. Otherwise projectFileExists keeps its earlier
		// value.
		if (mainForm.GetErosionLabels().enabled && mainForm.GetErosionLabels().useCoverFile && !string.IsNullOrEmpty(mainForm.GetErosionLabels().coverFilePath) && !(mainForm.GetErosionLabels().coverFilePath == ErosionLabels.GetCoverLayerLabel()))
		{
			projectFileExists = File.Exists(mainForm.GetErosionLabels().coverFilePath);
		}
	}

	/// <summary>
	/// Adds the project's existing layerPaths files to graphFiles, skipping duplicates so each file
	/// is counted and copied once.
	/// </summary>
	private void AddProjectGraphFiles()
	{
		if (projectFile.layerPaths == null || projectFile.layerPaths.Count == 0)
		{
			return;
		}
		for (int i = 0; i < projectFile.layerPaths.Count; i++)
		{
			string value = projectFile.layerPaths[i];
			if (!graphFiles.Contains(value) && File.Exists(value))
			{
				graphFiles.Add(value);
			}
		}
	}

	/// <summary>
	/// Adds the erosion cover file to graphFiles when it exists, which lets SaveSettings write its
	/// package path later.
	/// </summary>
	private void AddProjectFile()
	{
		CheckProjectFile();
		if (projectFileExists)
		{
			ProjectFilePath = mainForm.GetErosionLabels().coverFilePath;
			if (!graphFiles.Contains(ProjectFilePath))
			{
				graphFiles.Add(ProjectFilePath);
			}
		}
	}

	/// <summary>
	/// Changes projectFile.layerPaths in place to package-relative paths and then writes them into
	/// the settings copy. After this, the in-memory project holds the package paths.
	/// </summary>
	private void UpdateGraphFilePaths()
	{
		if (projectFile.layerPaths == null || projectFile.layerPaths.Count == 0)
		{
			return;
		}
		for (int i = 0; i < projectFile.layerPaths.Count; i++)
		{
			string text = projectFile.layerPaths[i];
			string fileName = Path.GetFileName(text);
			projectFile.layerPaths[i] = GetTargetFolder(text) + fileName;
		}
		IniFile dialogIniFile = new IniFile(OutputPackage);
		projectFile.WriteNumberedValues(dialogIniFile);
	}

	/// <summary>
	/// Partial-export counterpart of WriteLayerList. Known layer names and missing files keep their
	/// original text, and existing files are rebuilt for the common folder or this project's files
	/// folder.
	/// </summary>
	private void WriteLayerSourceList()
	{
		IniFile ini = new IniFile(OutputPackage);
		ini.DeleteSection("Layers");
		string text = projectFile.ProjectName + "_files\\";
		for (int i = 0; i < layerSources.Count; i++)
		{
			if (mainForm.IsKnownLayerName(layerSources[i].FilePath))
			{
				ini.WriteSetting("Layers", "layer" + i, layerSources[i].FilePath);
			}
			else if (File.Exists(layerSources[i].FilePath))
			{
				if (packager.CommonFileCounts.ContainsKey(layerSources[i].FilePath))
				{
					ini.WriteSetting("Layers", "layer" + i, layerSources[i].BuildExportPath(packager.CommonDocsFolder));
				}
				else
				{
					ini.WriteSetting("Layers", "layer" + i, layerSources[i].BuildExportPath(text));
				}
			}
			else
			{
				ini.WriteSetting("Layers", "layer" + i, layerSources[i].FilePath);
			}
		}
	}

	internal void LoadLayerSources()
	{
		layerSources = projectFile.GetLayerList(out var legacy);
		IsLegacy = legacy;
	}

	/// <summary>
	/// Returns the package-relative path for a file. The first mapping of each path is recorded in
	/// the context so saved locations can be rewritten later; a repeat returns the same text
	/// without adding anything.
	/// </summary>
	private string MapPath(string path, ref ExportContext context)
	{
		string text = GetTargetFolder(path);
		text += Path.GetFileName(path);
		if (context.PathMap.ContainsKey(path))
		{
			return text;
		}
		context.PathMap.Add(path, text);
		return text;
	}
}
