/*
 * Downloads radar rainfall products, turns each new file into a rainfall shapefile with optional
 * gage-based bias, and loads and saves the manager's settings from an INI file. DownloadRadarData
 * branches on RadarType. Grib2 and Grid hand the work to helpers. Other types walk FileList, use
 * FindLatestLocalFile and GetNewFiles to pick only files newer than what is already stored, and
 * pass each file through copy, validation, bias, export, animation and gage updates. IsConnected
 * is the shared stop flag: RequestStop and StopAndReset set it, and both download loops break on
 * it. LoadSettings calls LoadGeneralSettings first, because the RadarType read there decides which
 * further sections are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Timeseries;
using TatukGIS.NDK;

public partial class RadarDataManager
{
	/// <summary>
	/// Grid data is downloaded only for the default grid or the HRAP grid type; any other grid type
	/// does nothing here. The remaining radar types need Java and a non-empty FileList, and
	/// otherwise return with a status message.
	/// </summary>
	public void DownloadRadarData()
	{
		if (RadarType == TRadarType.Grib2)
		{
			RadarRainfall.DownloadLatestGrib();
		}
		else if (RadarType == TRadarType.Grid)
		{
			if (IsGridDefault() || GridTypeSetting == TGridType.HRAP)
			{
				GridHelper.DownloadLatest();
			}
		}
		else
		{
			if (!CheckJavaInstalled())
			{
				return;
			}
			if (FileList == null || FileList.Count == 0)
			{
				MainForm.ProjectCtrl.StatusMessage = Localizer2.GetLocalizedString("5435");
				return;
			}
			// Both flags are declared outside the try so that the finally block can see them. The
			// finally block reloads the linked series and restores graph refresh even when the
			// export throws partway through.
			bool reloadLinkedSeries = false;
			bool graphRefreshWasOn = false;
			try
			{
				ImportBuffers = new BiasHistoryLog();
				IsConnected = false;
				TGIS_LayerVector gageLayer = null;
				List<AreaBasedShape> gages = null;
				bool arg = TryGetGageLayer(false, out gageLayer, out gages);
				// earliestDate starts at now and is lowered to the earliest stored date of any
				// product. ImportRecords later reimports from that point; dates found only from
				// local files never lower it.
				DateTime earliestDate = DateTime.Now;
				// Selects the first FileList entry whose Id is 1 or 5, scanning from the front,
				// and stays -1 when neither Id is present.
				CoefficientRadarIndex = -1;
				for (int i = 0; i < FileList.Count; i++)
				{
					if (FileList[i].Id == 1)
					{
						CoefficientRadarIndex = 1;
						break;
					}
					if (FileList[i].Id == 5)
					{
						CoefficientRadarIndex = 5;
						break;
					}
				}
				bool anyNewFiles = false;
				bool includeAll = false;
				// Products are processed from the last FileList entry to the first. A stop request
				// through IsConnected ends the whole product loop before the next product starts.
				for (int productIndex = FileList.Count - 1; productIndex >= 0; productIndex--)
				{
					if (IsConnected)
					{
						break;
					}
					string productFolder = BaseOutputFolder + "\\" + FileList[productIndex].Name;
					if (!EnsureDirectory(productFolder))
					{
						continue;
					}
					DateTime dateTime = ReadMaxDate(FileList[productIndex].Description);
					// When the stored date has year 1000, the start point comes from local files
					// instead. A null result (missing folder) skips the product. An empty result,
					// or a name whose date can't be parsed, makes GetNewFiles take every remote
					// file.
					if (dateTime.Year == 1000)
					{
						string latestFile = FindLatestLocalFile(productFolder, FileList[productIndex].Id);
						if (latestFile == null)
						{
							continue;
						}
						if (latestFile == "")
						{
							includeAll = true;
						}
						else if (!TryParseFileDate(latestFile, ref dateTime))
						{
							includeAll = true;
						}
					}
					else
					{
						// The comparison with earliestDate uses the stored value; the conversion
						// to UTC happens afterwards and affects only the cutoff passed to
						// GetNewFiles.
						if (dateTime < earliestDate)
						{
							earliestDate = dateTime;
						}
						dateTime = dateTime.ToUniversalTime();
					}
					ExportFileName = NwsRadarPath + FileList[productIndex].Unit + "/" + DataSource + "/";
					// includeAll is not reset between products, so once it is set, every later
					// product in this run also takes all remote files.
					List<string> newFiles = GetNewFiles(includeAll, dateTime);
					if (newFiles.Count == 0)
					{
						continue;
					}
					bool isAnimated = AppHelpers.EqualsIgnoreCaseTrimmed(FileList[productIndex].Name, AnimateProduct);
					// The forecast is cleared only when forecasts are extended, this product is
					// the animated one and it is also the forecast source. The clearing happens
					// once per product, before any new frame is added.
					if (ExtendToGround && isAnimated && FileList[productIndex].Id == ForecastSourceIndex)
					{
						MainForm.ProjectCtrl.ClearForecast();
					}
					anyNewFiles = true;
					bool biasEstimated = false;
					// Bias is estimated only for products with Id below 6, and only if the project
					// allows it. Recent gage values are appended once per product, before its
					// files are processed.
					bool estimateBias = FileList[productIndex].Id < 6 && MainForm.ProjectCtrl.CanEstimateBias(true);
					if (estimateBias)
					{
						AppendRecentGageData();
					}
					// Only the forecast-source product, and only with a usable gage layer, turns
					// graph refresh off and sets reloadLinkedSeries. That flag also makes the
					// per-file gage rainfall update run further down.
					if (arg && FileList[productIndex].Id == ForecastSourceIndex)
					{
						// The assignment records whether refresh was on, so that the finally block
						// turns it back on only in that case.
						if (graphRefreshWasOn = MainForm.Graph.IsRefreshEnabled())
						{
							MainForm.Graph.SetRefreshEnabled(false);
						}
						// reloadLinkedSeries makes the finally block reload the linked SQL or Access series
						// even if a later step throws.
						reloadLinkedSeries = true;
						SaveToDatabase();
					}
					MainForm.BeginProgress(string.Format(Localizer2.GetLocalizedString("3321"), FileList[productIndex].Name), newFiles.Count);
					for (int i = 0; i < newFiles.Count; i++)
					{
						if (IsConnected)
						{
							break;
						}
						// Each remote file is copied into the temporary input folder under its own
						// file name. It is then validated from there; files that fail validation,
						// or that have no resolvable output shapefile, are skipped without
						// stopping the batch.
						string fileName = Path.GetFileName(newFiles[i]);
						MainForm.ShowStatus(string.Format(Localizer2.GetLocalizedString("3322"), fileName));
						CopyToTempFolder(exportSource, newFiles[i]);
						MainForm.ClearStatus();
						string inputPath = InputFolder2 + "\\" + fileName;
						if (!TryValidateRadarFile(inputPath, out var shapeFile, out var productCode, null))
						{
							continue;
						}
						// The validated base name gets the .shp extension before TryGetOutputFile
						// resolves it inside the product folder. TryGetOutputFile can replace
						// shapeFile through its ref parameter.
						shapeFile += ".shp";
						string outputFolder = productFolder + "\\";
						if (!TryGetOutputFile(outputFolder, shapeFile, ref shapeFile))
						{
							continue;
						}
						StringBuilder biasLog = new StringBuilder();
						if (FileList[productIndex].Id < 6)
						{
							// Products with Id 6 or more never get bias. The bias log collected
							// here is handed to ExportFile together with the result, and the log
							// is cleared after each file.
							biasEstimated = TryEstimateBias(shapeFile, true, estimateBias, biasLog);
						}
						else
						{
							biasEstimated = false;
						}
						double rainfall = ExportFile(inputPath, productCode, shapeFile, ShapeExtension, true, FileList[productIndex], true, biasEstimated, biasLog);
						if (BiasOptions.DataLoaded)
						{
							ImportRainfallShape(shapeFile);
						}
						biasLog.Length = 0;
						biasLog = null;
						if (isAnimated)
						{
							// Frames are added only for the animated product. With DisplayLast as
							// the after-download option, each new frame is shown as it arrives, so
							// the last file of the batch ends up displayed.
							MainForm.ProjectCtrl.AddRadarFrame(shapeFile, rainfall, null);
						}
						if (isAnimated && MainForm.RadarManager.AfterDownload == TAfterDownload.DisplayLast)
						{
							MainForm.ProjectCtrl.DisplayLastFrame();
						}
						if (reloadLinkedSeries && FileList[productIndex].Id == ForecastSourceIndex)
						{
							MainForm.ProjectCtrl.UpdateGageRainfall(shapeFile, gageLayer, gages, false);
							// The forecast is updated only from the last file of the batch, for
							// example file 4 of 4, while gage rainfall is updated from every file
							// of the forecast-source product.
							if (ExtendToGround && i == newFiles.Count - 1)
							{
								MainForm.ProjectCtrl.UpdateForecast(shapeFile, gageLayer, gages);
							}
						}
						if (i == newFiles.Count - 1)
						{
							// Linked forecast layers are refreshed once per product, from the
							// newest exported shapefile.
							UpdateLinkedLayers(shapeFile, FileList[productIndex].Id);
						}
						// Progress counts files done, so after the first of five files it reads 1
						// of 5. DoEvents lets queued UI messages run, so a stop set through
						// IsConnected is seen at the next loop check.
						int progress = i + 1;
						MainForm.SetProgress(progress);
						Application.DoEvents();
					}
					MainForm.EndProgress();
				}
				if (!anyNewFiles)
				{
					MainForm.ProjectCtrl.StatusMessage = Localizer2.GetLocalizedString("3323");
				}
				else
				{
					MainForm.ProjectCtrl.StatusMessage = string.Empty;
				}
				// Runs even when no file was new. ImportRecords covers the span from earliestDate
				// up to the current time.
				ImportRecords(earliestDate, DateTime.Now);
				ExportTimeSeries();
			}
			catch (Exception ex)
			{
				MainForm.EndProgress();
				MainForm.ClearStatus();
				MainForm.ShowError(ex.Message);
			}
			finally
			{
				// The series reload follows DatabaseKind; for kinds other than SQL and Access
				// nothing is reloaded.
				if (reloadLinkedSeries)
				{
					if (DatabaseKind == DatabaseType.SQL)
					{
						MainForm.Graph.ReloadSqlSeries(MainForm, MainForm.RadarManager.PrimaryTimeseriesLink, false);
					}
					else if (DatabaseKind == DatabaseType.Access)
					{
						MainForm.Graph.ReloadAccessSeries(AccessDatabasePath, false);
					}
					if (graphRefreshWasOn)
					{
						MainForm.Graph.SetRefreshEnabled(true);
					}
				}
				MainForm.EndProgress();
				MainForm.ClearStatus();
			}
		}
	}

	/// <summary>
	/// Only product Ids 8, 9 and 10 have a linked field name. Each of these writes the shapefile
	/// into every layer named in ForecastNames under that product's name; any other Id, or an empty
	/// ForecastNames, does nothing.
	/// </summary>
	private void UpdateLinkedLayers(string shapePath, int productId)
	{
		if (ForecastNames == null || ForecastNames.Count == 0)
		{
			return;
		}
		if (productId == 8)
		{
			for (int i = 0; i < ForecastNames.Count; i++)
			{
				UpdateShapeFieldOnUiThread(shapePath, ForecastNames[i], OneHourProductName);
			}
		}
		else if (productId == 9)
		{
			for (int i = 0; i < ForecastNames.Count; i++)
			{
				UpdateShapeFieldOnUiThread(shapePath, ForecastNames[i], ThreeHourProductName);
			}
		}
		else if (productId == 10)
		{
			for (int i = 0; i < ForecastNames.Count; i++)
			{
				UpdateShapeFieldOnUiThread(shapePath, ForecastNames[i], StormTotalProductName);
			}
		}
	}

	/// <summary>
	/// Extends the in-memory rainfall series of the gage layer with values that the database holds
	/// after each series' last time. It returns quietly when the layer's file type can't be found
	/// or when no rainfall function exists.
	/// </summary>
	internal void AppendRecentGageData()
	{
		TGIS_Layer gageLayer = VectorLayerExtensions.FindLayerByName(MainForm.Viewer, LayerName2);
		if (!MainForm.TryGetFileType(gageLayer, out var fileType))
		{
			return;
		}
		DataTable newValues = null;
		SqlConnection sqlConnection = null;
		bool useLink = false;
		try
		{
			// useLink means the data comes through a timeseries link; otherwise values are read
			// straight from the Access file at the layer's FilePath. A SQL connection is opened
			// only for links that use SQL, and is closed in finally.
			useLink = fileType.Format == FileFormat.Database && fileType.TSL != null;
			AccessTableExporter tableExporter = new AccessTableExporter(MainForm, false);
			if (useLink && fileType.TSL.UsesSql())
			{
				sqlConnection = fileType.TSL.OpenConnection();
			}
			int pointIndex;
			FunctionType functionType;
			int i;
			// With a SQL link, the rainfall function is the one whose sensor name is PRECIP,
			// compared case-insensitively and trimmed; in all other cases it is the first function
			// flagged IsRainfall. If the loop runs past the end, no function matched.
			for (i = 0; i < fileType.Fns.Count; i++)
			{
				functionType = fileType.Fns[i];
				if (fileType.TSL != null && fileType.TSL.Type == TSLType.SQL)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(functionType.SensorName, "PRECIP"))
					{
						break;
					}
				}
				else if (functionType.IsRainfall)
				{
					break;
				}
			}
			if (i >= fileType.Fns.Count)
			{
				return;
			}
			functionType = fileType.Fns[i];
			for (i = 0; i < functionType.Locations.Count; i++)
			{
				TimeSeriesType timeSeriesLocation = functionType.Locations[i];
				// A series that is not loaded gets one load attempt and is skipped if it is still
				// not loaded afterwards.
				if (!timeSeriesLocation.IsLoaded && (!timeSeriesLocation.EnsureLoaded() || !timeSeriesLocation.IsLoaded))
				{
					continue;
				}
				// The last stored time is the cutoff, so only values after it are fetched. A PI
				// server link uses its own query; other links and plain Access files read through
				// ReadValuesAfter.
				DateTime dateTime = timeSeriesLocation.Time[timeSeriesLocation.Time.Length - 1];
				if (useLink)
				{
					if (fileType.TSL.Type == TSLType.PIServer)
					{
						newValues = fileType.TSL.PiServer.GetValuesTable(timeSeriesLocation, dateTime);
					}
					else
					{
						newValues = tableExporter.ReadValuesAfter(sqlConnection, timeSeriesLocation.ID, dateTime, fileType.TSL);
					}
				}
				else
				{
					newValues = AccessDatabase.ReadValuesAfter(fileType.FilePath, timeSeriesLocation.ID, dateTime);
				}
				if (newValues == null || newValues.Rows.Count <= 0)
				{
					continue;
				}
				// New rows are written after the existing points. For example, 100 points and 3
				// new rows resize the series to 103, and the rows go into indexes 100 to 102.
				// Column 0 of each row is read as the time and column 1 as the value.
				pointIndex = timeSeriesLocation.NumPoints;
				timeSeriesLocation.ResizeData(pointIndex + newValues.Rows.Count);
				for (int j = 0; j < newValues.Rows.Count; j++)
				{
					DateTime dateTime2 = (DateTime)newValues.Rows[j].ItemArray[0];
					float value = Convert.ToSingle(newValues.Rows[j].ItemArray[1]);
					timeSeriesLocation.Time[pointIndex] = dateTime2;
					timeSeriesLocation.Value[pointIndex] = value;
					pointIndex++;
				}
			}
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
			newValues?.Dispose();
		}
	}

	/// <summary>
	/// Returns true only when the database is available and RainfallLayerName names an existing
	/// vector layer of point type whose gages load. SQL counts as available without a check; Access
	/// must open at AccessDatabasePath; any other kind is unavailable. gages is always a new list,
	/// even on failure.
	/// </summary>
	internal bool TryGetGageLayer(bool reload, out TGIS_LayerVector gageLayer, out List<AreaBasedShape> gages)
	{
		gageLayer = null;
		gages = new List<AreaBasedShape>();
		bool available = false;
		switch (DatabaseKind)
		{
		case DatabaseType.SQL:
			available = true;
			break;
		case DatabaseType.Access:
		{
			if (AccessDatabase.TryOpen(AccessDatabasePath, MainForm, true, out var _))
			{
				available = true;
			}
			break;
		}
		}
		if (available)
		{
			if (string.IsNullOrEmpty(RainfallLayerName))
			{
				available = false;
			}
			else
			{
				TGIS_Layer layer = MainForm.Viewer.Get(RainfallLayerName);
				// Pixel layers are rejected, so the cast below only ever sees a vector layer.
				if (layer != null && !(layer is TGIS_LayerPixel))
				{
					gageLayer = (TGIS_LayerVector)layer;
				}
				else
				{
					available = false;
				}
				if ((object)gageLayer == null)
				{
					available = false;
				}
				else
				{
					if (gageLayer.DefaultShapeType != TGIS_ShapeType.Point)
					{
						available = false;
					}
					// LoadGages runs even for a layer that failed the point-type check; available
					// is already false then, and stays false.
					if (!LoadGages(gageLayer, gages, reload))
					{
						available = false;
					}
				}
			}
			// This step runs only after every earlier check succeeded, and only for a CHI_SQL
			// link.
			if (available && DatabaseKind == DatabaseType.SQL && PrimaryTimeseriesLink != null && PrimaryTimeseriesLink.Type == TSLType.CHI_SQL)
			{
				PrimaryTimeseriesLink.SetDefaultGalveviaFunction();
			}
		}
		return available;
	}

	/// <summary>
	/// Sets the stop flag that both download loops check, then drops the project record, the
	/// current project, the product file name and the rainfall layer name.
	/// </summary>
	internal void StopAndReset()
	{
		IsConnected = true;
		ProjectBuilderInstance = new FileRecord();
		currentProject = null;
		ProductFileName = null;
		RainfallLayerName = null;
	}

	internal void RequestStop()
	{
		IsConnected = true;
	}

	/// <summary>
	/// Sets CancelRequested, a separate flag from the IsConnected stop flag that DownloadRadarData
	/// checks.
	/// </summary>
	internal void RequestCancel()
	{
		CancelRequested = true;
	}

	/// <summary>
	/// Builds the list of remote paths to fetch, in time order. Entries are sorted by time and,
	/// when two share a time, the first one wins. Entries named sn.last are always skipped.
	/// </summary>
	private List<string> GetNewFiles(bool includeAll, DateTime lastTime)
	{
		ExportResult remoteFiles = ReadExportData();
		List<string> newFiles = new List<string>();
		SortedList<DateTime, FileEntry> sortedList = new SortedList<DateTime, FileEntry>();
		try
		{
			for (int i = 0; i < remoteFiles.Count; i++)
			{
				if (!sortedList.ContainsKey(remoteFiles[i].GetTime()))
				{
					try
					{
						// The inner catch lets an entry whose time can't be added be dropped
						// without ending the scan.
						sortedList.Add(remoteFiles[i].GetTime(), remoteFiles[i]);
					}
					catch
					{
					}
				}
			}
			if (includeAll)
			{
				foreach (KeyValuePair<DateTime, FileEntry> item in sortedList)
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(item.Value.GetName(), "sn.last"))
					{
						newFiles.Add(item.Value.GetPath());
					}
				}
			}
			else
			{
				foreach (KeyValuePair<DateTime, FileEntry> item2 in sortedList)
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(item2.Value.GetName(), "sn.last"))
					{
						// Without includeAll, a file must be more than 6 minutes after lastTime.
						// With lastTime at 12:00, a file at 12:05 is left out and one at 12:10 is
						// taken; one at exactly 12:06 is also left out.
						TimeSpan timeSpan = item2.Key - lastTime;
						if (timeSpan.TotalMinutes > 6.0)
						{
							newFiles.Add(item2.Value.GetPath());
						}
					}
				}
			}
		}
		finally
		{
			sortedList.Clear();
		}
		return newFiles;
	}

	/// <summary>
	/// Returns null if the folder is missing. It returns an empty string if there are no files, or
	/// if no file name holds a date TryParseFileDate can read. Otherwise it returns the newest
	/// dated file's base name. DownloadRadarData skips the product on null and takes all remote
	/// files on empty.
	/// </summary>
	private string FindLatestLocalFile(string folder, int productId)
	{
		string result = null;
		if (!Directory.Exists(folder))
		{
			return result;
		}
		MainForm.ShowStatus(Localizer2.GetLocalizedString("3324"));
		string[] files;
		// Products with Id below 6 are stored as .shp files and the others as .txt files; only the
		// top folder is searched.
		if (productId < 6)
		{
			files = Directory.GetFiles(folder, "*.shp", SearchOption.TopDirectoryOnly);
		}
		else
		{
			files = Directory.GetFiles(folder, "*.txt", SearchOption.TopDirectoryOnly);
		}
		if (files.Length == 0)
		{
			return "";
		}
		DateTime fileDate = DateTime.Now;
		int i;
		// Finds the first file with a parseable date. That date is then the baseline that later
		// files must beat.
		for (i = 0; i < files.Length && !TryParseFileDate(files[i], ref fileDate); i++)
		{
		}
		if (i >= files.Length)
		{
			return "";
		}
		result = Path.GetFileNameWithoutExtension(files[i]);
		// A second extension is stripped as well, so name.ext.shp becomes name.ext and then name.
		if (result.IndexOf('.') > 0)
		{
			result = Path.GetFileNameWithoutExtension(result);
		}
		i++;
		DateTime nextDate = fileDate;
		for (; i < files.Length; i++)
		{
			// Only a strictly later date replaces the result, so of two files with equal dates the
			// one listed first is kept.
			if (TryParseFileDate(files[i], ref nextDate) && nextDate > fileDate)
			{
				result = Path.GetFileNameWithoutExtension(files[i]);
				if (result.IndexOf('.') > 0)
				{
					result = Path.GetFileNameWithoutExtension(result);
				}
				fileDate = nextDate;
			}
		}
		MainForm.ClearStatus();
		return result;
	}

	/// <summary>
	/// Ready means the station resolves, a grid folder is set and exists or can be created, at
	/// least one product is selected, and GageInterval is in 5 to 60 inclusive. For example 30
	/// passes and 4 fails.
	/// </summary>
	internal bool IsDownloadReady()
	{
		if (!ResolveStation(StationId))
		{
			return false;
		}
		string gridFolder = GridFolder;
		if (string.IsNullOrEmpty(gridFolder))
		{
			return false;
		}
		if (!Directory.Exists(gridFolder))
		{
			try
			{
				Directory.CreateDirectory(gridFolder);
			}
			catch
			{
				return false;
			}
		}
		if (FileList.Count == 0)
		{
			return false;
		}
		if (GageInterval >= 5 && GageInterval <= 60)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resolving also sets DataDestination, and for NEXRAD DataSource as well, which later steps
	/// read. Any radar type other than NEXRAD, Grid or UF fails.
	/// </summary>
	private bool ResolveStation(string station)
	{
		if (RadarType == TRadarType.NEXRAD)
		{
			string stateCode = GetStateCode();
			int length = FormOptions.RadarStations.GetLength(0);
			int i;
			for (i = 0; i < length; i++)
			{
				// A station matches only if column 0 equals it and column 2 equals the state code
				// from GetStateCode. A null state code therefore matches no row with a state
				// value.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(station, FormOptions.RadarStations[i, 0]) && stateCode == FormOptions.RadarStations[i, 2])
				{
					break;
				}
			}
			if (i >= length)
			{
				return false;
			}
			// The label is column 1, then column 2, then the upper-cased column 0 in parentheses,
			// for example Name ST (ABC).
			DataDestination = FormOptions.RadarStations[i, 1] + " " + FormOptions.RadarStations[i, 2] + " (" + FormOptions.RadarStations[i, 0].ToUpper() + ")";
			DataSource = "SI." + station;
			return true;
		}
		if (RadarType == TRadarType.Grid)
		{
			if (IsGridDefault())
			{
				return GridHelper.ValidateSettings(this);
			}
			return true;
		}
		if (RadarType == TRadarType.UF)
		{
			DataDestination = station;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looks up RadarLayerPath in column 0 of the state table, ignoring case and surrounding
	/// spaces, and returns column 1 of the first match, or null if nothing matches.
	/// </summary>
	private string GetStateCode()
	{
		string result = null;
		int length = FormOptions.StateCodes.GetLength(0);
		int index = 0;
		while (index < length && !AppHelpers.EqualsIgnoreCaseTrimmed(FormOptions.StateCodes[index, 0], RadarLayerPath))
		{
			index++;
		}
		if (index < length)
		{
			result = FormOptions.StateCodes[index, 1];
		}
		return result;
	}

	/// <summary>
	/// Reads general, product, layer, visualize and database settings. ResetState runs before
	/// RadarType is assigned, so reset defaults never overwrite the value just read.
	/// </summary>
	internal void LoadGeneralSettings(IniFile ini, StringBuilder errors)
	{
		Dictionary<string, string> products = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		TRadarType tRadarType = TRadarType.NEXRAD;
		string value;
		try
		{
			value = ini.ReadValue(GeneralCategory, RadarTypeKey, tRadarType.ToString());
			// A stored value of Canada is read as Grid. Any other unknown name makes Enum.Parse
			// throw, and the catch falls back to NEXRAD.
			if (value == "Canada")
			{
				value = "Grid";
			}
			tRadarType = (TRadarType)Enum.Parse(typeof(TRadarType), value);
		}
		catch
		{
			tRadarType = TRadarType.NEXRAD;
		}
		ResetState();
		RadarType = tRadarType;
		if (tRadarType == TRadarType.Grib2)
		{
			RadarRainfall.InitDefaultSettings();
		}
		OutputPath = ini.FilePath;
		CopyPath = Path.ChangeExtension(ini.FilePath, RapTempExtension);
		GridFolder = ini.ReadValue(DownloadSection, LocationKey, "");
		int productNumber = 1;
		// Product keys are numbered from 1, and reading stops at the first missing number. The
		// dictionary ignores case, so ABC and abc count as one product.
		while (!string.IsNullOrEmpty(value = ini.ReadValue(DownloadSection, ProductKey + productNumber, "")))
		{
			if (!products.ContainsKey(value))
			{
				products.Add(value, value);
			}
			productNumber++;
		}
		SetProducts(products);
		MainForm.LayerSettings.ReadSection(ini, string.Empty);
		AnimateProduct = ini.ReadValue(VisualizeSection, AnimateProductKey, "");
		// This parse has no catch of its own, so an unknown value throws out of this method. When
		// called from LoadSettings, that exception is added to the error text.
		AfterDownload = (TAfterDownload)Enum.Parse(typeof(TAfterDownload), ini.ReadValue(GeneralCategory, AfterDownloadKey, TAfterDownload.DisplayLast.ToString()));
		double oaDate = StartDate.ToOADate();
		// Dates are stored as OLE Automation numbers. An unparsable value gives zero, which
		// FromOADate turns into its base date. Both dates are marked as local time.
		oaDate = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VisualizeSection, StartDateKey, oaDate.ToString()));
		StartDate = DateTime.FromOADate(oaDate);
		StartDate = DateTime.SpecifyKind(StartDate, DateTimeKind.Local);
		oaDate = EndDate.ToOADate();
		oaDate = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VisualizeSection, EndDateKey, oaDate.ToString()));
		EndDate = DateTime.FromOADate(oaDate);
		EndDate = DateTime.SpecifyKind(EndDate, DateTimeKind.Local);
		value = ini.ReadValue(VisualizeSection, RefreshTypeKey, FormDatePicker.TRefresh.Hour3.ToString());
		try
		{
			RefreshType = (FormDatePicker.TRefresh)Enum.Parse(typeof(FormDatePicker.TRefresh), value);
		}
		catch
		{
			RefreshType = FormDatePicker.TRefresh.Hour3;
		}
		AutoRefresh = AppHelpers.ToBoolOrFalse(ini.ReadValue(VisualizeSection, AutoRefreshKey, "true"));
		ProjectFile.LoadProjectLayers(ini, null);
		MainForm.SetCoordinateSystem(MainForm.Viewer.CS);
		MainForm.LayerSettings.ReadLayers(ini, errors);
		MainForm.LayerSettings.Apply(null);
		ProjectFile.ReloadLayerState(OutputPath);
		ShowKmlLabels = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, StartAfterOpenKey, "false"));
		CalculateBias = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, StartAfterRebootKey, "false"));
		Restart = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, "Restart", "false"));
		LastFileName = ini.ReadValue(GeneralCategory, "Restart Day", "Day");
		value = ini.ReadValue(GeneralCategory, "Restart Time", "1:00");
		// The stored time alone is prefixed with a fixed day so that it parses as a full US-format
		// date. LastRadarTime is preset to 1:00 on that same day before parsing.
		value = "01/01/2012 " + value;
		LastRadarTime = new DateTime(2012, 1, 1, 1, 0, 0);
		AppHelpers.TryParseUsDate(value, ref LastRadarTime);
		RainfallLayerName = ini.ReadValue(GeneralCategory, IxrarixSubcatchmentLayerKey, "");
		AccessDatabasePath = ini.ReadValue(GeneralCategory, RealtimeDatabaseKey, "");
		value = ini.ReadValue(GeneralCategory, SubDatabaseTypeOption, DatabaseType.None.ToString());
		try
		{
			DatabaseKind = (DatabaseType)Enum.Parse(typeof(DatabaseType), value);
		}
		catch
		{
			DatabaseKind = DatabaseType.None;
		}
		if (DatabaseKind == DatabaseType.SQL)
		{
			if (PrimaryTimeseriesLink == null)
			{
				PrimaryTimeseriesLink = new TimeseriesLink();
			}
			// For SQL, the link is loaded from a .tsl file named after the rainfall layer's path.
			// For Access, the database path is replaced by the .mdb beside that layer whenever the
			// two differ.
			TGIS_LayerVector sqlRainfallLayer = FindVectorLayer(RainfallLayerName);
			if ((object)sqlRainfallLayer != null)
			{
				value = Path.ChangeExtension(sqlRainfallLayer.Path, ".tsl");
				PrimaryTimeseriesLink.FilePath = value;
				PrimaryTimeseriesLink.LoadFromFile(value);
			}
		}
		else if (DatabaseKind == DatabaseType.Access)
		{
			TGIS_LayerVector accessRainfallLayer = FindVectorLayer(RainfallLayerName);
			if ((object)accessRainfallLayer != null)
			{
				value = Path.ChangeExtension(accessRainfallLayer.Path, ".mdb");
				if (AccessDatabasePath != value)
				{
					AccessDatabasePath = value;
				}
			}
		}
		value = ini.ReadValue(GeneralCategory, UseLimitsKey, "true");
		ClampRainfall = AppHelpers.ToBoolOrFalse(value);
		value = ini.ReadValue(GeneralCategory, MinValidRainfallKey, "0");
		MinRainfall = AppHelpers.ParseDoubleOrZero(value);
		value = ini.ReadValue(GeneralCategory, MaxValidRainfallKey, "75");
		MaxRainfall = AppHelpers.ParseDoubleOrZero(value);
		LoadKmlLayers();
	}

	/// <summary>
	/// Rebuilds FileList from the requested names. Each name maps to the first entry in
	/// GetProductList that isn't flagged IsDefault and whose name matches, ignoring case; names
	/// with no match are dropped.
	/// </summary>
	private void SetProducts(Dictionary<string, string> products)
	{
		FileList = new List<LookupItem>();
		LookupItem[] productList = GetProductList();
		foreach (KeyValuePair<string, string> item in products)
		{
			int index = 0;
			while (index < productList.Length && (productList[index].IsDefault || !AppHelpers.EqualsIgnoreCaseTrimmed(item.Key, productList[index].Name)))
			{
				index++;
			}
			if (index < productList.Length)
			{
				FileList.Add(productList[index]);
			}
		}
	}

	/// <summary>
	/// Latitude and longitude limits pass through the validators with NONE as the default. An
	/// unreadable grid type falls back to Canadian. BiasOptions is created on first use, so each
	/// bias field below has an object to land on.
	/// </summary>
	internal void LoadDownloadSettings(IniFile ini)
	{
		StationId = ini.ReadValue(DownloadSection, StationKey, "");
		GageInterval = AppHelpers.ToIntOrZero(ini.ReadValue(DownloadSection, "Interval", "30"));
		MaxLatitude = ValidateLatitude(ini.ReadValue(DownloadSection, MaxLatitudeKey, "NONE"));
		LayerName = ValidateLongitude(ini.ReadValue(DownloadSection, MaxLongitudeKey, "NONE"));
		InputFolder = ValidateLatitude(ini.ReadValue(DownloadSection, MinLatitudeKey, "NONE"));
		MinLongitude = ValidateLongitude(ini.ReadValue(DownloadSection, MinLongitudeKey, "NONE"));
		string value;
		try
		{
			value = ini.ReadValue(GeneralCategory, GridTypeOption, GridTypeSetting.ToString());
			GridTypeSetting = (TGridType)Enum.Parse(typeof(TGridType), value);
		}
		catch
		{
			GridTypeSetting = TGridType.Canadian;
		}
		if (BiasOptions == null)
		{
			BiasOptions = new BiasSettings();
		}
		BiasOptions.BiasApplied = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, BiasOnKey, "false"));
		value = ini.ReadValue(DownloadSection, DefaultBiasKey, "1");
		BiasOptions.Scale = AppHelpers.ParseFloatOrZero(value);
		BiasOptions.DataLoaded = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, CalculateBiasKey, "false"));
		LayerName2 = ini.ReadValue(GeneralCategory, IxrarixRaingaugeLayerKey, "");
		value = ini.ReadValue(DownloadSection, MinGagesKey, "3");
		BiasOptions.MinGageCount = AppHelpers.ToIntOrZero(value);
		value = ini.ReadValue(DownloadSection, MinRainfallKey, "0");
		BiasOptions.Offset = AppHelpers.ParseFloatOrZero(value);
		value = ini.ReadValue(DownloadSection, MinBiasKey, "0.5");
		BiasOptions.MinWeight = AppHelpers.ParseFloatOrZero(value);
		value = ini.ReadValue(DownloadSection, MaxBiasKey, "2.5");
		BiasOptions.MaxRatio = AppHelpers.ParseFloatOrZero(value);
		value = ini.ReadValue(DownloadSection, BiasHoursKey, "10");
		BiasOptions.LagHours = AppHelpers.ToIntOrZero(value);
		BiasOptions.IsEnabled = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, UsePreviousBiasKey, "false"));
		// ForecastSourceIndex holds a product Id, compared with FileList Ids in DownloadRadarData;
		// the default 0 is not treated specially here.
		ForecastSourceIndex = AppHelpers.ToIntOrZero(ini.ReadValue(GeneralCategory, RealtimeProductKey, "0"));
	}

	/// <summary>
	/// Loads the INI at path in a fixed order. General settings come first, then settings specific
	/// to the radar type, then the panels are refreshed. Any exception is collected and shown in
	/// one message once the cursor is reset.
	/// </summary>
	internal void LoadSettings(string path)
	{
		string setting;
		StringBuilder errors = new StringBuilder();
		AppHelpers.ShowWaitCursor();
		try
		{
			IniFile ini = new IniFile(path);
			LoadGeneralSettings(ini, errors);
			if (RadarType == TRadarType.Grib2)
			{
				RadarRainfall.LoadSettings(ini);
			}
			else if (RadarType == TRadarType.Grid)
			{
				LoadDownloadSettings(ini);
				GridHelper.LoadSettings(ini);
			}
			else
			{
				// For these radar types, the gage, file and coefficient times are all reset to the
				// same fixed early value before the settings are read.
				LastGageTime = new DateTime(1500, 1, 1);
				LastFileTime = new DateTime(1500, 1, 1);
				LastCoefficientTime = new DateTime(1500, 1, 1);
				RadarLayerPath = ini.ReadValue(DownloadSection, StateKey, "");
				LoadDownloadSettings(ini);
				// Work folders are prepared only when the station resolves, because resolving sets
				// DataSource and DataDestination.
				if (ResolveStation(StationId))
				{
					PrepareWorkFolders(GridFolder, DataSource, DataDestination);
				}
				setting = ini.ReadValue(DownloadSection, CoefficientAKey, "300");
				ScaleFactor = AppHelpers.ParseDoubleOrZero(setting);
				setting = ini.ReadValue(DownloadSection, CoefficientBKey, "1.4");
				BaseArea = AppHelpers.ParseDoubleOrZero(setting);
				AutoRefresh2 = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, UseOneHourZrKey, "false"));
				ExportEnabled2 = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, UseOneHourBiasKey, "false"));
				setting = ini.ReadValue(DownloadSection, ReducePolygonsKey, "false");
				ImportEnabled = AppHelpers.ToBoolOrFalse(setting);
				BuildProject();
				// An existing data file is loaded, and a missing one is first created with
				// defaults; with no station resolved yet there is no data file.
				if (File.Exists(GetDataFolder()))
				{
					FormOptions.LoadOptions(GetDataFolder(), this);
				}
				else if (GetDataFolder() != null)
				{
					FormOptions.SaveDefaults(GetDataFolder(), this);
				}
				AnimationHours = AppHelpers.ToIntOrZero(ini.ReadValue(GeneralCategory, AnimationHoursKey, "0"));
				ExportEnabled = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, OverlayStormTrackingKey, "false"));
				BiasEnabled = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, ShowVelocityKey, "false"));
				IsEnabled = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, ShowPcswmmVelocityKey, "true"));
				IsDirty = AppHelpers.ToBoolOrFalse(ini.ReadValue(GeneralCategory, ShowVectorsKey, "false"));
				LayerSharedName = ini.ReadValue(GeneralCategory, LayerSharedNameKey, "");
				RealtimeProductName = ini.ReadValue(GeneralCategory, ReportSharedNameKey, "");
				SubDatabaseName = ini.ReadValue(GeneralCategory, TimeSeriesLayerKey, "");
				setting = ini.ReadValue(ForecastCategory, ConeOptionKey, "None");
				// This parse has no catch of its own. An unknown cone option jumps to the outer
				// catch, and every setting after it in this branch keeps its previous value.
				ConeOption = (TCone)Enum.Parse(typeof(TCone), setting);
				MainForm.ProjectCtrl.RefreshConeSettings();
				LayerFilePath = ini.ReadValue(VelocityCategory, UtmGageLayerKey, "");
				IntervalHours = AppHelpers.ToIntOrZero(ini.ReadValue(VelocityCategory, TimeSpanKey, "10"));
				UseStandardDeviation = AppHelpers.ToBoolOrFalse(ini.ReadValue(VelocityCategory, UseStandardDeviationKey, "true"));
				DeviationRange2 = AppHelpers.ToIntOrZero(ini.ReadValue(VelocityCategory, DeviationRangeKey, "1"));
				MaxLagFraction = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VelocityCategory, MaxLagFractionKey, "0.5"));
				DeviationRange = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VelocityCategory, MinimumRcoefKey, "0.8"));
				AnimationHourCount = AppHelpers.ToIntOrZero(ini.ReadValue(VelocityCategory, TimeStepKey, "5"));
				ForecastLength = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, ForecastLengthKey, "120"));
				ForecastInterval = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, "Interval", "5"));
				ConeAngle = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, ForecastSpeedKey, "50"));
				DefaultDirection = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, DirectionOption, "0"));
				ExtendToGround = AppHelpers.ToBoolOrFalse(ini.ReadValue(ForecastCategory, IsForecastKey, "false"));
				setting = ini.ReadValue(ForecastCategory, ForecastLengthTypeKey, "Manual");
				try
				{
					ForecastLengthType = (TForecastLength)Enum.Parse(typeof(TForecastLength), setting);
				}
				catch
				{
					ForecastLengthType = TForecastLength.Manual;
				}
				UseCone = AppHelpers.ToBoolOrFalse(ini.ReadValue(ForecastCategory, UseVectorKey, "false"));
				ForecastHours = AppHelpers.ParseDoubleOrZero(ini.ReadValue(ForecastCategory, LimitHoursKey, "6"));
				ForecastHours2 = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, NumAverageVectorsKey, "3"));
				ShowPcswmmVelocity = AppHelpers.ToBoolOrFalse(ini.ReadValue(ForecastCategory, UseConeKey, "false"));
				ConeAngle2 = AppHelpers.ToIntOrZero(ini.ReadValue(ForecastCategory, ConeAngleKey, "10"));
				AlwaysShift = AppHelpers.ToBoolOrFalse(ini.ReadValue(ForecastCategory, ManualForecastKey, "true"));
				ForecastNames.Clear();
				// Reads Layer0, Layer1 and so on until the first empty entry, so a gap ends the
				// list. If Layer0 and Layer2 are set but Layer1 is empty, only Layer0 is loaded.
				for (int i = 0; ; i++)
				{
					string key = string.Format("Layer{0}", i);
					setting = ini.ReadValue(AccumulationOption, key, "");
					setting = setting.Trim();
					if (string.IsNullOrEmpty(setting))
					{
						break;
					}
					ForecastNames.Add(setting);
				}
			}
			MainForm.GetRadarPanel().Refresh(null);
			MainForm.GetProjectPanel().SetProjectPath(OutputPath);
		}
		catch (Exception value)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(value));
		}
		finally
		{
			// IsWriting is cleared whether loading succeeded or not.
			IsWriting = false;
		}
		AppHelpers.ResetCursor();
		if (errors.Length > 0)
		{
			setting = errors.ToString();
			FormMessage.ShowTextWithIcon(setting, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Writes both dates as OLE Automation numbers, the form LoadGeneralSettings reads back with
	/// ParseDoubleOrZero and FromOADate.
	/// </summary>
	internal void SaveDateRange()
	{
		IniFile ini = new IniFile(OutputPath);
		ini.WriteValue(VisualizeSection, StartDateKey, StartDate.ToOADate().ToString() ?? "");
		ini.WriteValue(VisualizeSection, EndDateKey, EndDate.ToOADate().ToString() ?? "");
	}
}
