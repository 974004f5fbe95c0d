/*
 * Renders each row of a loaded frame table to a PNG with a matching .pgw world file, after pruning
 * old PNGs from the output folder. It also fills a field on a main-viewer layer with rainfall
 * averages taken from a radar image, and gathers the timeseries sources and frame names tied to
 * the radar setup. ExportRadarFrames draws on the offscreen viewerBmp, using either one reused
 * radar layer from CreateRadarLayer or one shapefile per frame, and writes each frame through
 * SaveWorldFileAndImage. UpdateShapeFieldOnUiThread moves the field update onto the UI thread, and
 * UpdateShapeField falls back to ResetShapeFields. The nested types carry import, download and
 * bias-history state and the radar enums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using PCSWMM;
using PCSWMM.Timeseries;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class RadarDataManager
{
	/// <summary>
	/// Storage kind behind a timeseries source; GetRadarFileTypes branches on DatabaseKind and
	/// SecondaryDatabaseType against it.
	/// </summary>
	internal enum DatabaseType
	{
		None,
		Access,
		SQL
	}

	private delegate void CloseViewerHandler();

	private delegate void LayerReportHandler(TGIS_LayerVector layer, StringBuilder log);

	/// <summary>
	/// Signature used to marshal UpdateShapeField through MainForm.Invoke.
	/// </summary>
	private delegate void UpdateShapeFieldHandler(string imagePath, string layerName, string fieldName);

	/// <summary>
	/// Returns with no output when the folder is missing, the table is empty, or the name in column
	/// 0 of the first or last row does not parse as a date. Column 0 of each row names the frame
	/// and the output files, and column 3 carries the frame data for Grid and Grib2. Four export
	/// flags are forced on for the run and put back in finally, even when an exception occurs.
	/// </summary>
	internal void ExportRadarFrames(ReportItem reportItem, string outputFolder, StringBuilder log, Action<string> onFileSaved)
	{
		if (string.IsNullOrEmpty(outputFolder) || !Directory.Exists(outputFolder))
		{
			return;
		}
		// A trailing backslash lets file names be appended to the folder directly.
		if (!outputFolder.EndsWith("\\"))
		{
			outputFolder += "\\";
		}
		DataTable table = LoadTable();
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		// timeLast stays the reference time for age checks, while timeFirst is reused as a scratch
		// value for each parsed file or row name.
		DateTime timeLast;
		DateTime timeFirst = timeLast = DateTime.Now;
		string text = table.Rows[0].ItemArray[0].ToString();
		if (!TryParseFileDate(text, ref timeFirst))
		{
			return;
		}
		text = table.Rows[table.Rows.Count - 1].ItemArray[0].ToString();
		if (!TryParseFileDate(text, ref timeLast))
		{
			return;
		}
		// With rows in descending order, the later endpoint becomes the reference, so ages are
		// always measured back from the newest frame.
		if (timeFirst > timeLast)
		{
			timeLast = timeFirst;
		}
		// Pruning deletes a PNG and its .pgw when the name is more than radarHours older than
		// timeLast. For example, with radarHours 6 and timeLast 12:00, a 05:30 file (6.5 h) is
		// deleted and a 06:00 file (6.0 h, not greater) is kept. Files whose names do not parse
		// are left alone.
		string[] files = Directory.GetFiles(outputFolder, "*.png");
		for (int i = 0; i < files.Length; i++)
		{
			text = Path.GetFileNameWithoutExtension(files[i]);
			if (!TryParseFileDate(text, ref timeFirst))
			{
				continue;
			}
			TimeSpan timeSpan = timeLast - timeFirst;
			if (!(timeSpan.TotalHours > (double)reportItem.MapExportSettings.radarHours))
			{
				continue;
			}
			// If deleting the PNG throws, the .pgw delete is not attempted and the failure is only
			// logged.
			try
			{
				File.Delete(files[i]);
				text = Path.ChangeExtension(files[i], ".pgw");
				File.Delete(text);
			}
			catch
			{
				log.AppendLine(string.Format("Failed deleting radar file {0}.", files[i]));
			}
		}
		// Non-grid frames are looked up as shapefiles in productFolder. They get the render
		// configuration only when renderConfig plus ".ini" exists.
		string productFolder = MainForm.radarDataManager.GetProductFolder();
		string renderConfig = GetRenderFolder(0);
		bool hasConfig = File.Exists(renderConfig + ".ini");
		int count = table.Rows.Count;
		// Only the four flags copied into savedSettings are read back in finally; its 100 by 100
		// size is not used.
		ExportOptions.ExportSettings savedSettings = new ExportOptions.ExportSettings(100, 100);
		savedSettings.transparent = reportItem.MapExportSettings.transparent;
		savedSettings.recordSetting = reportItem.MapExportSettings.recordSetting;
		savedSettings.writeWorldFile = reportItem.MapExportSettings.writeWorldFile;
		savedSettings.userSpecifiedDpi = reportItem.MapExportSettings.userSpecifiedDpi;
		reportItem.MapExportSettings.userSpecifiedDpi = true;
		reportItem.MapExportSettings.writeWorldFile = true;
		reportItem.MapExportSettings.recordSetting = true;
		reportItem.MapExportSettings.transparent = true;
		// Closing the viewer clears its layers, so each run starts empty; finally closes it again
		// and sets the background back to white.
		viewerBmp.Close();
		int progressStep = 0;
		try
		{
			viewerBmp.Color = ConversionExtensions.ToTatukColor(Color.Transparent);
			viewerBmp.SetSize(reportItem.MapExportSettings.imageWidth, reportItem.MapExportSettings.imageHeight);
			TGIS_LayerVector radarLayer;
			CreateRadarLayer(viewerBmp, out radarLayer);
			// The bar's maximum is the row count, and progressStep becomes rows/100. With 250 rows
			// the step is 2, so counter reaches 3 and triggers an update on every third row. Below
			// 100 rows the step is 0 and every row updates.
			progressStep = table.Rows.Count;
			MainForm.SetProgressBar(Localizer2.GetLocalizedString("3436"), progressStep);
			progressStep /= 100;
			int counter = 0;
			string outputPath = null;
			TGIS_LayerVector shapeLayer = null;
			for (int j = 0; j < table.Rows.Count; j++)
			{
				counter++;
				if (counter > progressStep)
				{
					counter = 0;
					MainForm.SetRange(j + 1, 1);
				}
				text = table.Rows[j].ItemArray[0].ToString();
				// In new-only mode a row is skipped when both its PNG and .pgw already exist, when
				// its name does not parse, or when it is older than radarHours. A PNG without a
				// .pgw is exported again. Outside this mode, rows are exported regardless of age.
				if (reportItem.MapExportSettings.newRadarOnly)
				{
					outputPath = outputFolder + text + ".png";
					if (File.Exists(outputPath))
					{
						outputPath = outputFolder + text + ".pgw";
						if (File.Exists(outputPath))
						{
							continue;
						}
					}
					if (!TryParseFileDate(text, ref timeFirst))
					{
						continue;
					}
					TimeSpan timeSpan = timeLast - timeFirst;
					if (timeSpan.TotalHours > (double)reportItem.MapExportSettings.radarHours)
					{
						continue;
					}
				}
				// Grib2 and Grid overwrite the values of the single radarLayer for each frame and
				// zoom to its extent. All other types load the frame's own shapefile.
				if (MainForm.radarDataManager.RadarType == TRadarType.Grib2)
				{
					RadarRainfall.ApplyRainfallValues(table.Rows[j].ItemArray[3], radarLayer);
					viewerBmp.VisibleExtent = radarLayer.Extent;
					SaveWorldFileAndImage(viewerBmp, reportItem.MapExportSettings, outputFolder, text, onFileSaved);
				}
				else if (MainForm.radarDataManager.RadarType == TRadarType.Grid)
				{
					GridHelper.ShowFrame((byte[])table.Rows[j].ItemArray[3], false, radarLayer);
					viewerBmp.VisibleExtent = radarLayer.Extent;
					SaveWorldFileAndImage(viewerBmp, reportItem.MapExportSettings, outputFolder, text, onFileSaved);
				}
				else if (MainForm.radarDataManager.TryGetOutputFile(productFolder, text + ".shp", ref outputPath))
				{
					// A shapefile path that resolves but does not exist on disk is skipped without
					// a log entry.
					if (File.Exists(outputPath))
					{
						// Only one frame shapefile is kept on the viewer: the previous one is
						// removed and disposed, and any layer already named like the frame is
						// deleted so the new layer's name does not clash.
						if (shapeLayer != null)
						{
							viewerBmp.Delete(shapeLayer.Name);
							shapeLayer.Dispose();
							shapeLayer = null;
						}
						if (viewerBmp.Get(text) != null)
						{
							viewerBmp.Delete(text);
						}
						shapeLayer = TGIS_Utils.GisCreateLayer(text, outputPath) as TGIS_LayerVector;
						// With a render config, the layer is forced active and drawn at
						// transparency 30.
						if (hasConfig)
						{
							shapeLayer.ConfigName = renderConfig;
							if (!shapeLayer.Active)
							{
								shapeLayer.Active = true;
							}
							shapeLayer.Transparency = 30;
						}
						viewerBmp.Add(shapeLayer);
						viewerBmp.VisibleExtent = shapeLayer.Extent;
						SaveWorldFileAndImage(viewerBmp, reportItem.MapExportSettings, outputFolder, text, onFileSaved);
					}
				}
				else
				{
					// Reached when no shapefile path could be resolved for the frame; the frame
					// name is logged.
					count--;
					log.AppendLine(Localizer2.GetLocalizedString("3437") + " " + text + ".");
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception stops the remaining rows; it is logged, and finally still restores the
			// viewer, the flags and the progress bar.
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			viewerBmp.Close();
			viewerBmp.Color = TGIS_Color.White;
			reportItem.MapExportSettings.userSpecifiedDpi = savedSettings.userSpecifiedDpi;
			reportItem.MapExportSettings.writeWorldFile = savedSettings.writeWorldFile;
			reportItem.MapExportSettings.recordSetting = savedSettings.recordSetting;
			reportItem.MapExportSettings.transparent = savedSettings.transparent;
			MainForm.CloseBar();
		}
	}

	/// <summary>
	/// Used only for Grid and Grib2: it finds the source layer through RadarRainfall or GridHelper,
	/// opens a new layer from the same path on the given viewer and zooms to it. radarLayer stays
	/// null for other types, when no source is found, or when the added layer is not vector.
	/// </summary>
	private void CreateRadarLayer(TGIS_ViewerBmp viewer, out TGIS_LayerVector radarLayer)
	{
		radarLayer = null;
		if (RadarType == TRadarType.Grid || RadarType == TRadarType.Grib2)
		{
			TGIS_LayerVector sourceLayer;
			bool found = ((RadarType == TRadarType.Grib2) ? RadarRainfall.TryGetRadarLayer(out sourceLayer) : GridHelper.TryFindGridLayer(out sourceLayer));
			if (found && sourceLayer != null)
			{
				TGIS_Layer layerCopy = TGIS_Utils.GisCreateLayer(sourceLayer.Name, sourceLayer.Path);
				viewer.Add(layerCopy);
				viewer.VisibleExtent = layerCopy.Extent;
				ViewerExtensions.InvalidateMapSafe(viewer);
				// The layer is fetched back from the viewer by name and cast with "as", so a
				// non-vector layer yields null.
				radarLayer = VectorLayerExtensions.FindLayerByName(viewer, layerCopy.Name) as TGIS_LayerVector;
			}
		}
	}

	/// <summary>
	/// Writes the six-line world file for the current visible extent, then saves the viewer bitmap
	/// as PNG. onFileSaved is called with the .pgw path first and the .png path second. Both files
	/// are named by fileName inside folder.
	/// </summary>
	private void SaveWorldFileAndImage(TGIS_ViewerBmp viewer, ExportOptions.ExportSettings settings, string folder, string fileName, Action<string> onFileSaved)
	{
		string worldFilePath = folder + fileName + ".pgw";
		int width = settings.imageWidth;
		int height = settings.imageHeight;
		ViewerExtensions.InvalidateMapSafe(viewer);
		using (StreamWriter writer = new StreamWriter(new FileStream(worldFilePath, FileMode.Create, FileAccess.Write)))
		{
			// Pixel size is extent span over image size; an extent from X 0 to 1000 on a 500-pixel
			// image gives 2 units per pixel. Invariant culture keeps a dot as the decimal
			// separator in every locale.
			double pixelWidth = (viewer.VisibleExtent.XMax - viewer.VisibleExtent.XMin) / (double)width;
			writer.WriteLine(pixelWidth.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine(0);
			writer.WriteLine(0);
			double pixelHeight = (viewer.VisibleExtent.YMax - viewer.VisibleExtent.YMin) / (double)height;
			// The y step is negative because image rows run downward while map Y grows upward. The
			// last two lines place the centre of the top-left pixel, so with XMin 0 and pixel
			// width 2 the X value is 1.
			writer.WriteLine((-pixelHeight).ToString(CultureInfo.InvariantCulture));
			writer.WriteLine((viewer.VisibleExtent.XMin + pixelWidth / 2.0).ToString(CultureInfo.InvariantCulture));
			writer.WriteLine((viewer.VisibleExtent.YMax - pixelHeight / 2.0).ToString(CultureInfo.InvariantCulture));
		}
		if (onFileSaved != null)
		{
			onFileSaved(worldFilePath);
		}
		worldFilePath = folder + fileName + ".png";
		(viewer.GIS_Bitmap.NativeBitmap as Bitmap).Save(worldFilePath, ImageFormat.Png);
		if (onFileSaved != null)
		{
			onFileSaved(worldFilePath);
		}
	}

	private void UpdateShapeFieldOnUiThread(string imagePath, string layerName, string fieldName)
	{
		// Invoke blocks until UpdateShapeField has finished on the UI thread.
		if (MainForm.InvokeRequired)
		{
			UpdateShapeFieldHandler method = UpdateShapeField;
			MainForm.Invoke(method, imagePath, layerName, fieldName);
		}
		else
		{
			UpdateShapeField(imagePath, layerName, fieldName);
		}
	}

	/// <summary>
	/// Nothing changes when any argument is empty, the layer is missing, or the layer lacks the
	/// field. If the image file is missing, or its layer cannot be loaded, every shape's field is
	/// set to 0. Otherwise each shape gets the rainfall average under it from the image layer, and
	/// the layer is saved.
	/// </summary>
	private void UpdateShapeField(string imagePath, string layerName, string fieldName)
	{
		if (string.IsNullOrEmpty(imagePath) || string.IsNullOrEmpty(fieldName))
		{
			return;
		}
		if (string.IsNullOrEmpty(layerName))
		{
			return;
		}
		// flag marks a radar layer added here, which finally removes by name. It becomes false
		// when a layer of that name was already loaded, so an existing layer is left in place.
		bool flag = true;
		string path = null;
		// The viewer lock is held for the whole update and released in finally, including on the
		// early returns inside try.
		ViewerLock viewerLock = new ViewerLock(MainForm.tgis_ViewerWnd_0);
		try
		{
			TGIS_LayerVector targetLayer = MainForm.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
			if (targetLayer != null && targetLayer.FindFieldInternal(fieldName) >= 0)
			{
				if (!File.Exists(imagePath))
				{
					ResetShapeFields(targetLayer, fieldName);
					return;
				}
				path = Path.GetFileNameWithoutExtension(imagePath);
				TGIS_LayerVector radarLayer = MainForm.tgis_ViewerWnd_0.Get(path) as TGIS_LayerVector;
				if (radarLayer == null)
				{
					radarLayer = TGIS_Utils.GisCreateLayer(path, imagePath) as TGIS_LayerVector;
					MainForm.AddLayerWithRefresh(radarLayer, false);
					ViewerExtensions.InvalidateMapSafe(MainForm.tgis_ViewerWnd_0);
					radarLayer = MainForm.tgis_ViewerWnd_0.Get(path) as TGIS_LayerVector;
					if (radarLayer == null)
					{
						ResetShapeFields(targetLayer, fieldName);
						return;
					}
				}
				else
				{
					flag = false;
				}
				List<long> shapeIds = AppHelpers.GetAllShapeIds(targetLayer);
				MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), path), shapeIds.Count);
				// Same stepping as the export: the progress value is set about once per hundredth
				// of the shapes.
				int progressStep = shapeIds.Count / 100;
				int counter = 0;
				for (int i = 0; i < shapeIds.Count; i++)
				{
					counter++;
					if (counter > progressStep)
					{
						counter = 0;
						MainForm.SetRadarProgressValue(i);
					}
					TGIS_Shape shape = targetLayer.GetShape(shapeIds[i]);
					if (shape != null)
					{
						// The field is written on the shape returned by MakeEditable, not on the
						// shape first fetched.
						shape = shape.MakeEditable();
						double average = ComputeRainfallAverage(radarLayer, shape, false);
						shape.SetField(fieldName, average);
					}
				}
				// The layer is saved once, after all shapes are updated.
				ProjectFile.SaveLayerSafely(targetLayer);
				MainForm.HideRadarProgress();
			}
		}
		catch (Exception ex)
		{
			// Exceptions are only written to the console; the caller gets no signal.
			Console.Write(ex.ToString());
		}
		finally
		{
			if (flag)
			{
				MainForm.RemoveLayerIfPresent(path);
			}
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Zeroes fieldName on every shape of the layer and saves it once at the end.
	/// </summary>
	private void ResetShapeFields(TGIS_LayerVector layer, string fieldName)
	{
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			if (shape != null)
			{
				shape = shape.MakeEditable();
				shape.SetField(fieldName, 0);
			}
		}
		ProjectFile.SaveLayerSafely(layer);
	}

	/// <summary>
	/// Collects timeseries sources that are not already open. The primary source is the SQL
	/// timeseries link or the Access database beside the rainfall layer. For Grid, a secondary
	/// source tied to ProductFileName is added the same way. Each added FileType is linked to its
	/// vector layer. Sources already found by the exporter or the context are not added again.
	/// </summary>
	internal List<FileType> GetRadarFileTypes()
	{
		TGIS_LayerVector rainfallLayer;
		FileType fileType;
		List<FileType> list = new List<FileType>();
		AccessTableExporter exporter = new AccessTableExporter(MainForm, true);
		// When DatabaseKind is SQL but PrimaryTimeseriesLink is null, neither branch runs and no
		// primary source is added.
		if (PrimaryTimeseriesLink != null && DatabaseKind == DatabaseType.SQL)
		{
			fileType = exporter.FindLinkedFile(PrimaryTimeseriesLink);
			if (fileType == null)
			{
				fileType = FileType.FromPath(PrimaryTimeseriesLink.FilePath);
				if (PrimaryTimeseriesLink.LoadTimeseries(fileType))
				{
					fileType.tgis_LayerVector_0 = FindVectorLayer(RainfallLayerName);
					list.Add(fileType);
				}
			}
		}
		else if (DatabaseKind == DatabaseType.Access)
		{
			rainfallLayer = FindVectorLayer(RainfallLayerName);
			// An empty Access path defaults to the rainfall layer's path with a .mdb extension and
			// is stored back, so rain.shp gives rain.mdb.
			if (string.IsNullOrEmpty(AccessDatabasePath) && rainfallLayer != null)
			{
				AccessDatabasePath = Path.ChangeExtension(rainfallLayer.Path, ".mdb");
			}
			if (File.Exists(AccessDatabasePath))
			{
				fileType = MainForm.GetContext().FindByPath(AccessDatabasePath);
				if (fileType == null)
				{
					fileType = FileType.FromPath(AccessDatabasePath);
					if (fileType.LoadContents(false))
					{
						fileType.LastCheckDate = DateTime.Now;
						fileType.tgis_LayerVector_0 = rainfallLayer;
						list.Add(fileType);
					}
				}
			}
		}
		if (RadarType == TRadarType.Grid)
		{
			if (SecondaryDatabaseType == DatabaseType.SQL && PlotTimeSeriesLink != null)
			{
				fileType = exporter.FindLinkedFile(PlotTimeSeriesLink);
				// Skipped when the plot link's file was already added from the primary link, so
				// the same TSL file is not listed twice.
				if (fileType == null && !IsTimeseriesLinkLoaded(PlotTimeSeriesLink, list))
				{
					fileType = FileType.FromPath(PlotTimeSeriesLink.FilePath);
					if (PlotTimeSeriesLink.LoadTimeseries(fileType))
					{
						fileType.tgis_LayerVector_0 = FindVectorLayer(ProductFileName);
						list.Add(fileType);
					}
				}
			}
			else if (SecondaryDatabaseType == DatabaseType.Access)
			{
				rainfallLayer = FindVectorLayer(ProductFileName);
				if (string.IsNullOrEmpty(SecondaryAccessPath) && rainfallLayer != null)
				{
					SecondaryAccessPath = Path.ChangeExtension(rainfallLayer.Path, ".mdb");
				}
				if (File.Exists(SecondaryAccessPath))
				{
					fileType = MainForm.GetContext().FindByPath(SecondaryAccessPath);
					if (fileType == null)
					{
						fileType = FileType.FromPath(SecondaryAccessPath);
						if (fileType.LoadContents(false))
						{
							fileType.LastCheckDate = DateTime.Now;
							fileType.tgis_LayerVector_0 = rainfallLayer;
							list.Add(fileType);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns null for an empty name, an unknown layer, or a layer that is not a vector layer.
	/// </summary>
	internal TGIS_LayerVector FindVectorLayer(string layerName)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			return null;
		}
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(MainForm.tgis_ViewerWnd_0, layerName);
		if (layer != null && layer is TGIS_LayerVector)
		{
			return (TGIS_LayerVector)layer;
		}
		return null;
	}

	private bool IsTimeseriesLinkLoaded(TimeseriesLink link, List<FileType> fileTypes)
	{
		try
		{
			for (int i = 0; i < fileTypes.Count; i++)
			{
				// File paths are compared with ==, which is case-sensitive. Any exception during
				// the scan is swallowed and reads as false.
				if (fileTypes[i].Format == FileFormat.FileTSL && fileTypes[i].TSL != null && fileTypes[i].FilePath == link.FilePath)
				{
					return true;
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Returns an empty list for null or short input, or when HasShapeFile() is false. The last
	/// four characters are cut as an extension, so "rain.mdb" becomes "rain". That stem is
	/// compared, trimmed and ignoring case, with each layer's extension-less path.
	/// </summary>
	internal List<string> GetRadarFileNames(string filePath)
	{
		List<string> list = new List<string>();
		if (filePath != null && filePath.Length >= 5)
		{
			filePath = filePath.Substring(0, filePath.Length - 4);
			if (HasShapeFile())
			{
				TGIS_LayerVector rainfallLayer = FindVectorLayer(RainfallLayerName);
				if (rainfallLayer != null)
				{
					string path = rainfallLayer.Path;
					string extension = Path.GetExtension(path);
					if (extension != null && extension.Length > 0)
					{
						path = path.Substring(0, path.Length - extension.Length);
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(path, filePath))
					{
						List<AreaBasedShape> gages = new List<AreaBasedShape>();
						if (LoadGages(rainfallLayer, gages, false))
						{
							for (int i = 0; i < gages.Count; i++)
							{
								list.Add(gages[i].Name);
							}
						}
						// A match on the rainfall layer returns here even if LoadGages fails, so
						// the product layer is not checked.
						return list;
					}
				}
				// For Grid, a match on the product layer yields the grid's frame names instead of
				// gage names.
				if (RadarType == TRadarType.Grid)
				{
					rainfallLayer = FindVectorLayer(ProductFileName);
					if (rainfallLayer != null)
					{
						string path = rainfallLayer.Path;
						string extension = Path.GetExtension(path);
						if (extension != null && extension.Length > 0)
						{
							path = path.Substring(0, path.Length - extension.Length);
						}
						if (AppHelpers.EqualsIgnoreCaseTrimmed(path, filePath))
						{
							GridHelper.AddFrameNames(rainfallLayer, list);
						}
					}
				}
			}
			return list;
		}
		return list;
	}

	/// <summary>
	/// Plain holder for a file name and its start and end times.
	/// </summary>
	internal class ImportedSeries
	{
		internal string FileName;

		internal DateTime StartTime;

		internal DateTime EndTime;

		internal ImportedSeries(string fileName, DateTime startTime, DateTime endTime)
		{
			FileName = fileName;
			StartTime = startTime;
			EndTime = endTime;
		}
	}

	internal class FileNameSet
	{
		internal string Code;

		internal string Name;

		internal string Path;

		internal string Description;

		internal FileNameSet(string code, string name, string path, string description)
		{
			Code = code;
			Name = name;
			Path = path;
			Description = description;
		}
	}

	/// <summary>
	/// Declared as five groups, each a timestamp list followed by float lists. The constructor
	/// allocates all 26 lists empty, so none of them is null.
	/// </summary>
	internal class BiasHistoryLog
	{
		internal List<DateTime> TimeStamps1;

		internal List<float> Values1;

		internal List<float> Values2;

		internal List<float> Values3;

		internal List<float> Values4;

		internal List<float> Values5;

		internal List<DateTime> TimeStamps2;

		internal List<float> Values6;

		internal List<float> Values7;

		internal List<float> Values8;

		internal List<float> Values9;

		internal List<float> Values10;

		internal List<float> Values11;

		internal List<DateTime> TimeStamps3;

		internal List<float> Values12;

		internal List<float> Values13;

		internal List<DateTime> TimeStamps4;

		internal List<float> Values14;

		internal List<float> Values15;

		internal List<float> Values16;

		internal List<float> Values17;

		internal List<DateTime> TimeStamps5;

		internal List<float> Values18;

		internal List<float> Values19;

		internal List<float> Values20;

		internal List<float> Values21;

		internal BiasHistoryLog()
		{
			Values1 = new List<float>();
			Values2 = new List<float>();
			Values3 = new List<float>();
			Values4 = new List<float>();
			Values5 = new List<float>();
			TimeStamps1 = new List<DateTime>();
			Values6 = new List<float>();
			Values9 = new List<float>();
			Values7 = new List<float>();
			Values8 = new List<float>();
			Values10 = new List<float>();
			Values11 = new List<float>();
			TimeStamps2 = new List<DateTime>();
			Values12 = new List<float>();
			Values13 = new List<float>();
			TimeStamps3 = new List<DateTime>();
			Values14 = new List<float>();
			Values17 = new List<float>();
			Values15 = new List<float>();
			Values16 = new List<float>();
			TimeStamps4 = new List<DateTime>();
			Values18 = new List<float>();
			Values21 = new List<float>();
			Values19 = new List<float>();
			Values20 = new List<float>();
			TimeStamps5 = new List<DateTime>();
		}
	}

	/// <summary>
	/// Carries the target layer and pending shapes into LoadRadarData; ApplyProjectUpdate does
	/// nothing unless ShouldUpdate is set.
	/// </summary>
	private sealed class ImportContext
	{
		public bool ShouldUpdate;

		public RadarDataManager owner;

		public TGIS_LayerVector layer;

		public List<AreaBasedShape> PendingItems;

		internal void ApplyProjectUpdate(string fileName)
		{
			if (!ShouldUpdate)
			{
				return;
			}
			owner.MainForm.ProjectCtrl.LoadRadarData(fileName, layer, PendingItems, true);
		}
	}

	/// <summary>
	/// State shared across ProcessFile calls. HasErrors accumulates archive errors through a ref
	/// parameter. DeleteSource can be switched off by the user's answer to a conversion-log prompt,
	/// which affects later files.
	/// </summary>
	private sealed class FileDownloadContext
	{
		public RadarDataManager owner;

		public BatchImportRunner Reporter;

		public ExportSource source;

		public bool Overwrite;

		public Dictionary<string, int> FileIndex;

		public bool HasErrors;

		public bool DeleteSource;

		/// <summary>
		/// True when the file name, without its extension, is a known station code whose Id equals
		/// ForecastSourceIndex.
		/// </summary>
		internal bool IsMatchingRadar(string filePath)
		{
			filePath = Path.GetFileNameWithoutExtension(filePath);
			LookupItem lookup = owner.FindStationByCode(filePath);
			return lookup != null && lookup.Id == owner.ForecastSourceIndex;
		}

		/// <summary>
		/// Returns the output shapefile path after exporting one downloaded file, or null when the
		/// file is skipped or fails. The working copy is read from InputFolder2 under the file's
		/// own name.
		/// </summary>
		internal string ProcessFile(string filePath, Action<string> onFileSaved)
		{
			string item = "";
			string fileName = Path.GetFileName(filePath);
			string fileNameExt = owner.InputFolder2 + "\\" + fileName;
			if (fileName.ToLower() == "filelist.txt")
				return null;
			// A station-prefixed name with exactly four underscore parts must carry a known
			// product code. That code is the first three characters of the third part, so a third
			// part "XYZ1" is checked as "XYZ" against GetRadarProducts().
			if (fileName.StartsWith(owner.StationId, StringComparison.OrdinalIgnoreCase))
			{
				string[] strArray = fileName.Split('_');
				if (strArray != null && strArray.Length == 4 && strArray[2].Length > 3)
				{
					string productCode = strArray[2].Substring(0, 3);
					int index = 0;
					while (index < GetRadarProducts().Length && !AppHelpers.EqualsIgnoreCaseTrimmed(productCode, GetRadarProducts()[index].Code))
						++index;
					if (index >= GetRadarProducts().Length)
					{
						Reporter.AppendLog(string.Format(Localizer2.GetLocalizedString("3348"), fileName));
						return null;
					}
				}
			}
			owner.MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3322"), fileName));
			if (!owner.CopyToTempFolder(source, filePath))
			{
				Reporter.AppendLog(string.Format(Localizer2.GetLocalizedString("3353"), fileName));
				return null;
			}
			owner.MainForm.HideRadarWait();
			StringBuilder archiveLog = new StringBuilder();
			// A .gz archive is handled entirely by ImportArchive, and null is returned even when
			// it succeeds.
			if (filePath.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
			{
				owner.ImportArchive(fileNameExt, Overwrite, FileIndex, archiveLog, onFileSaved, ref HasErrors);
				if (archiveLog.Length > 0)
					Reporter.AppendLog(archiveLog.ToString());
				return null;
			}
			int fileIndex;
			// Validation yields the station code in item and the file index used for the export.
			if (!owner.TryValidateRadarFile(fileNameExt, out item, out fileIndex, archiveLog))
			{
				if (archiveLog.Length > 0)
					Reporter.AppendLog(archiveLog.ToString());
				return null;
			}
			LookupItem lookup = owner.FindStationByCode(item);
			if (lookup == null)
			{
				Reporter.AppendLog(string.Format(Localizer2.GetLocalizedString("3348"), item));
				return null;
			}
			string outputFolder = owner.GetOutputFolder(item);
			// item is reused: it becomes the code plus ".shp", and then the resolved full path in
			// the station's output folder.
			item += ".shp";
			string folderPath = outputFolder + "\\";
			if (!owner.TryGetOutputFile(folderPath, item, ref item))
			{
				Reporter.AppendLog(string.Format(Localizer2.GetLocalizedString("3348"), item));
				return null;
			}
			// An existing output is kept and logged unless Overwrite is set.
			if (File.Exists(item) && !Overwrite)
			{
				Reporter.AppendLog(string.Format(Localizer2.GetLocalizedString("2388"), item));
				return null;
			}
			// Any old conversion log is removed first, so a log found after the export belongs to
			// this file.
			if (DeleteSource && File.Exists(owner.ConversionLogPath))
			{
				try
				{
					File.Delete(owner.ConversionLogPath);
				}
				catch
				{
				}
			}
			owner.ExportFileWithLog(fileNameExt, fileIndex, item, ShapeExtension, false, lookup, false, false, null, DeleteSource);
			if (DeleteSource && File.Exists(owner.ConversionLogPath))
			{
				string logText = AppHelpers.ReadTextFile(owner.ConversionLogPath);
				// The log is shown for editing, and the answer becomes DeleteSource for the
				// following files.
				if (!string.IsNullOrEmpty(logText))
					DeleteSource = owner.MainForm.PromptEditText(logText, Localizer2.GetLocalizedString("3351") + Path.GetFileName(fileNameExt), DeleteSource);
			}
			return item;
		}
	}

	/// <summary>
	/// Reads layer paths from the ini: the "Google" section with a caller default, and the "KML
	/// Layers" section through ReadOrEmpty.
	/// </summary>
	private sealed class KmlPathResolver
	{
		public IniFile ini;

		internal string GetGoogleLayerPath(string key, string defaultValue)
		{
			return ini.ReadSetting("Google", key, defaultValue);
		}

		internal string GetKmlLayerPath(string key)
		{
			return ini.ReadOrEmpty("KML Layers", key);
		}
	}

	internal enum TAfterDownload
	{
		DoNothing,
		DisplayLast,
		AnimateLast
	}

	public enum TCone
	{
		None,
		Minus,
		Plus
	}

	public enum TForecastLength
	{
		Auto,
		Manual
	}

	internal enum TGridType
	{
		Canadian,
		McGill,
		HRAP,
		NetCDF,
		Timeseries,
		PercentSingleHour
	}

	/// <summary>
	/// Radar source kind; export and file gathering branch on Grib2 and Grid, and the remaining
	/// kinds are exported from per-frame shapefiles.
	/// </summary>
	internal enum TRadarType
	{
		NEXRAD,
		Grib2,
		Grid,
		UF,
		Both,
		DHGL,
		N0B,
		NLDN,
		Regular,
		StageIV,
		Text,
		WSR88D_NWS
	}
}
