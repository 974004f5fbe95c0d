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
			bool flag6 = false;
			bool flag7 = false;
			try
			{
				ImportBuffers = new BiasHistoryLog();
				IsConnected = false;
				TGIS_LayerVector gageLayer = null;
				List<AreaBasedShape> gages = null;
				bool arg = TryGetGageLayer(false, out gageLayer, out gages);
				DateTime earliestDate = DateTime.Now;
				CoefficientRadarIndex = -1;
				// The first product with id 1 or 5 in list order sets the index. If neither is
				// present it stays at -1.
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
				bool flag = false;
				bool flag2 = false;
				// Products are walked from last to first. The loop stops as soon as IsConnected is
				// set, which RequestStop and StopAndReset do, so a stop request also abandons the
				// products not yet reached.
				for (int num = FileList.Count - 1; num >= 0; num--)
				{
					if (IsConnected)
					{
						break;
					}
					string text = BaseOutputFolder + "\\" + FileList[num].Name;
					if (!EnsureDirectory(text))
					{
						continue;
					}
					DateTime dateTime = ReadMaxDate(FileList[num].Description);
					// A year of 1000 from ReadMaxDate means no date is recorded for this product,
					// so the newest local file decides instead. A null result means the folder is
					// missing and the product is skipped. An empty result, or a file name whose
					// date cannot be read, sets includeAll so every listed remote file is fetched.
					if (dateTime.Year == 1000)
					{
						string text2 = FindLatestLocalFile(text, FileList[num].Id);
						if (text2 == null)
						{
							continue;
						}
						if (text2 == "")
						{
							flag2 = true;
						}
						else if (!TryParseFileDate(text2, ref dateTime))
						{
							flag2 = true;
						}
					}
					else
					{
						// earliestDate starts at now and only moves back to the oldest recorded
						// product date. That date is the lower bound later handed to
						// ImportRecords.
						if (dateTime < earliestDate)
						{
							earliestDate = dateTime;
						}
						// Only recorded dates are converted to UTC before being compared with
						// remote file times. Dates parsed from local file names are passed on
						// unchanged.
						dateTime = dateTime.ToUniversalTime();
					}
					ExportFileName = NwsRadarPath + FileList[num].Unit + "/" + DataSource + "/";
					List<string> list2 = GetNewFiles(flag2, dateTime);
					if (list2.Count == 0)
					{
						continue;
					}
					bool flag3 = AppHelpers.EqualsIgnoreCaseTrimmed(FileList[num].Name, AnimateProduct);
					if (ExtendToGround && flag3 && FileList[num].Id == ForecastSourceIndex)
					{
						MainForm.ProjectCtrl.ClearForecast();
					}
					flag = true;
					bool flag4 = false;
					// Only products with an id below 6 take part in bias estimation. Gauge data is
					// appended once per product, before its files are processed, so the estimates
					// see the latest readings.
					bool flag5 = FileList[num].Id < 6 && MainForm.ProjectCtrl.CanEstimateBias(true);
					if (flag5)
					{
						AppendRecentGageData();
					}
					if (arg && FileList[num].Id == ForecastSourceIndex)
					{
						// This is an assignment, not a comparison. It records whether graph
						// refresh was on so that the finally block re-enables it only in that
						// case.
						if (flag7 = MainForm.Graph.IsRefreshEnabled())
						{
							MainForm.Graph.SetRefreshEnabled(false);
						}
						// flag6 makes the finally block reload the linked SQL or Access series
						// even if a later step throws.
						flag6 = true;
						SaveToDatabase();
					}
					// The progress maximum is this product's file count. SetProgress reports i +
					// 1, so the bar reaches the maximum on the last file.
					MainForm.BeginProgress(string.Format(Localizer2.GetLocalizedString("3321"), FileList[num].Name), list2.Count);
					for (int i = 0; i < list2.Count; i++)
					{
						if (IsConnected)
						{
							break;
						}
						string fileName = Path.GetFileName(list2[i]);
						MainForm.ShowStatus(string.Format(Localizer2.GetLocalizedString("3322"), fileName));
						// The file is copied into the temporary input folder and then read from
						// InputFolder2 under the same file name.
						CopyToTempFolder(exportSource, list2[i]);
						MainForm.ClearStatus();
						string text3 = InputFolder2 + "\\" + fileName;
						if (!TryValidateRadarFile(text3, out var shapeFile, out var productCode, null))
						{
							continue;
						}
						shapeFile += ".shp";
						string text4 = text + "\\";
						if (!TryGetOutputFile(text4, shapeFile, ref shapeFile))
						{
							continue;
						}
						StringBuilder stringBuilder = new StringBuilder();
						// Products with id 6 and above are exported without bias, whatever the
						// settings.
						if (FileList[num].Id < 6)
						{
							flag4 = TryEstimateBias(shapeFile, true, flag5, stringBuilder);
						}
						else
						{
							flag4 = false;
						}
						double num2 = ExportFile(text3, productCode, shapeFile, ShapeExtension, true, FileList[num], true, flag4, stringBuilder);
						if (BiasOptions.DataLoaded)
						{
							ImportRainfallShape(shapeFile);
						}
						stringBuilder.Length = 0;
						stringBuilder = null;
						// Frames are added to the animation only for the product named in
						// AnimateProduct, compared case-insensitively after trimming.
						if (flag3)
						{
							MainForm.ProjectCtrl.AddRadarFrame(shapeFile, num2, null);
						}
						if (flag3 && MainForm.RadarManager.AfterDownload == TAfterDownload.DisplayLast)
						{
							MainForm.ProjectCtrl.DisplayLastFrame();
						}
						if (flag6 && FileList[num].Id == ForecastSourceIndex)
						{
							MainForm.ProjectCtrl.UpdateGageRainfall(shapeFile, gageLayer, gages, false);
							// The forecast is rebuilt only from the newest file of the batch.
							// Earlier files only update the gauge rainfall.
							if (ExtendToGround && i == list2.Count - 1)
							{
								MainForm.ProjectCtrl.UpdateForecast(shapeFile, gageLayer, gages);
							}
						}
						// Linked layers are refreshed once per product, from its last and newest
						// file.
						if (i == list2.Count - 1)
						{
							UpdateLinkedLayers(shapeFile, FileList[num].Id);
						}
						int num3 = i + 1;
						MainForm.SetProgress(num3);
						// DoEvents keeps the window responsive and lets a stop request set
						// IsConnected between files.
						Application.DoEvents();
					}
					MainForm.EndProgress();
				}
				if (!flag)
				{
					MainForm.ProjectCtrl.StatusMessage = Localizer2.GetLocalizedString("3323");
				}
				else
				{
					MainForm.ProjectCtrl.StatusMessage = string.Empty;
				}
				ImportRecords(earliestDate, DateTime.Now);
				ExportTimeSeries();
			}
			catch (Exception ex)
			{
				// Progress and status are also cleared in the finally block, so clearing them
				// twice here is harmless.
				MainForm.EndProgress();
				MainForm.ClearStatus();
				MainForm.ShowError(ex.Message);
			}
			finally
			{
				if (flag6)
				{
					if (DatabaseKind == DatabaseType.SQL)
					{
						MainForm.Graph.ReloadSqlSeries(MainForm, MainForm.RadarManager.PrimaryTimeseriesLink, false);
					}
					else if (DatabaseKind == DatabaseType.Access)
					{
						MainForm.Graph.ReloadAccessSeries(AccessDatabasePath, false);
					}
					if (flag7)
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
	/// Ids 8, 9 and 10 map to the one-hour, three-hour and storm-total fields. Any other id changes
	/// nothing.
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
	/// Extends each loaded rainfall series of the gauge layer with stored values newer than its
	/// last time stamp.
	/// </summary>
	internal void AppendRecentGageData()
	{
		TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(MainForm.Viewer, LayerName2);
		if (!MainForm.TryGetFileType(tGIS_Layer, out var fileType))
		{
			return;
		}
		DataTable dataTable = null;
		SqlConnection sqlConnection = null;
		bool flag = false;
		try
		{
			// A database-format file with a timeseries link reads through that link. Any other
			// file reads from the Access file at fileType.FilePath.
			flag = fileType.Format == FileFormat.Database && fileType.TSL != null;
			AccessTableExporter gClass = new AccessTableExporter(MainForm, false);
			if (flag && fileType.TSL.UsesSql())
			{
				sqlConnection = fileType.TSL.OpenConnection();
			}
			int num2;
			FunctionType functionType;
			int i;
			for (i = 0; i < fileType.Fns.Count; i++)
			{
				functionType = fileType.Fns[i];
				// SQL links select the first function whose sensor is named PRECIP. All other
				// links select the first function flagged as rainfall. If no function matches,
				// nothing is appended.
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
				// A series that is not loaded is loaded on demand. A series that still fails to
				// load is skipped.
				if (!timeSeriesLocation.IsLoaded && (!timeSeriesLocation.EnsureLoaded() || !timeSeriesLocation.IsLoaded))
				{
					continue;
				}
				DateTime dateTime = timeSeriesLocation.Time[timeSeriesLocation.Time.Length - 1];
				if (flag)
				{
					if (fileType.TSL.Type == TSLType.PIServer)
					{
						dataTable = fileType.TSL.PiServer.GetValuesTable(timeSeriesLocation, dateTime);
					}
					else
					{
						dataTable = gClass.ReadValuesAfter(sqlConnection, timeSeriesLocation.ID, dateTime, fileType.TSL);
					}
				}
				else
				{
					dataTable = AccessDatabase.ReadValuesAfter(fileType.FilePath, timeSeriesLocation.ID, dateTime);
				}
				if (dataTable == null || dataTable.Rows.Count <= 0)
				{
					continue;
				}
				// The arrays grow by the row count and new points are written from the old count
				// onward. For example, 100 points plus 3 rows gives 103, with indexes 100 to 102
				// filled. Column 0 must hold a DateTime and column 1 a number.
				num2 = timeSeriesLocation.NumPoints;
				timeSeriesLocation.ResizeData(num2 + dataTable.Rows.Count);
				for (int j = 0; j < dataTable.Rows.Count; j++)
				{
					DateTime dateTime2 = (DateTime)dataTable.Rows[j].ItemArray[0];
					float num = Convert.ToSingle(dataTable.Rows[j].ItemArray[1]);
					timeSeriesLocation.Time[num2] = dateTime2;
					timeSeriesLocation.Value[num2] = num;
					num2++;
				}
			}
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
			dataTable?.Dispose();
		}
	}

	/// <summary>
	/// Returns true only when the database is reachable and the named layer is a point vector layer
	/// whose gauges loaded. gages is never null on return.
	/// </summary>
	internal bool TryGetGageLayer(bool reload, out TGIS_LayerVector gageLayer, out List<AreaBasedShape> gages)
	{
		gageLayer = null;
		gages = new List<AreaBasedShape>();
		bool flag = false;
		switch (DatabaseKind)
		{
		case DatabaseType.SQL:
			flag = true;
			break;
		case DatabaseType.Access:
		{
			// Access counts as reachable only if the file opens.
			if (AccessDatabase.TryOpen(AccessDatabasePath, MainForm, true, out var _))
			{
				flag = true;
			}
			break;
		}
		}
		if (flag)
		{
			if (string.IsNullOrEmpty(RainfallLayerName))
			{
				flag = false;
			}
			else
			{
				TGIS_Layer tGIS_Layer = MainForm.Viewer.Get(RainfallLayerName);
				if (tGIS_Layer != null && !(tGIS_Layer is TGIS_LayerPixel))
				{
					gageLayer = (TGIS_LayerVector)tGIS_Layer;
				}
				else
				{
					flag = false;
				}
				if ((object)gageLayer == null)
				{
					flag = false;
				}
				else
				{
					if (gageLayer.DefaultShapeType != TGIS_ShapeType.Point)
					{
						flag = false;
					}
					if (!LoadGages(gageLayer, gages, reload))
					{
						flag = false;
					}
				}
			}
			// CHI SQL links get their default function only after every gauge check has passed.
			if (flag && DatabaseKind == DatabaseType.SQL && PrimaryTimeseriesLink != null && PrimaryTimeseriesLink.Type == TSLType.CHI_SQL)
			{
				PrimaryTimeseriesLink.SetDefaultGalveviaFunction();
			}
		}
		return flag;
	}

	internal void StopAndReset()
	{
		// IsConnected acts as the stop flag polled by DownloadRadarData, so setting it also ends a
		// running download.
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

	internal void RequestCancel()
	{
		CancelRequested = true;
	}

	/// <summary>
	/// Returns remote file paths in time order. Entries with a duplicate time keep the first one,
	/// and entries named sn.last are always left out.
	/// </summary>
	private List<string> GetNewFiles(bool includeAll, DateTime lastTime)
	{
		ExportResult gClass = ReadExportData();
		List<string> list = new List<string>();
		SortedList<DateTime, FileEntry> sortedList = new SortedList<DateTime, FileEntry>();
		try
		{
			for (int i = 0; i < gClass.Count; i++)
			{
				if (!sortedList.ContainsKey(gClass[i].GetTime()))
				{
					try
					{
						sortedList.Add(gClass[i].GetTime(), gClass[i]);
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
						list.Add(item.Value.GetPath());
					}
				}
			}
			else
			{
				foreach (KeyValuePair<DateTime, FileEntry> item2 in sortedList)
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(item2.Value.GetName(), "sn.last"))
					{
						// A file counts as new only if it is more than 6 minutes after lastTime.
						// With lastTime at 12:00, a file at 12:05 is skipped and one at 12:07 is
						// taken.
						TimeSpan timeSpan = item2.Key - lastTime;
						if (timeSpan.TotalMinutes > 6.0)
						{
							list.Add(item2.Value.GetPath());
						}
					}
				}
			}
		}
		finally
		{
			sortedList.Clear();
		}
		return list;
	}

	/// <summary>
	/// Returns null if the folder is missing and an empty string if no file name holds a readable
	/// date. Otherwise it returns the base name of the newest dated file. Products below 6 are
	/// looked up as .shp files and the rest as .txt.
	/// </summary>
	private string FindLatestLocalFile(string folder, int productId)
	{
		string result = null;
		if (!Directory.Exists(folder))
		{
			return result;
		}
		MainForm.ShowStatus(Localizer2.GetLocalizedString("3324"));
		string[] array;
		if (productId < 6)
		{
			array = Directory.GetFiles(folder, "*.shp", SearchOption.TopDirectoryOnly);
		}
		else
		{
			array = Directory.GetFiles(folder, "*.txt", SearchOption.TopDirectoryOnly);
		}
		if (array.Length == 0)
		{
			return "";
		}
		DateTime fileDate = DateTime.Now;
		int i;
		for (i = 0; i < array.Length && !TryParseFileDate(array[i], ref fileDate); i++)
		{
		}
		if (i >= array.Length)
		{
			return "";
		}
		result = Path.GetFileNameWithoutExtension(array[i]);
		// A name that still holds a dot after one extension is removed loses one more, so both
		// x.a.shp and x.a.txt yield x.
		if (result.IndexOf('.') > 0)
		{
			result = Path.GetFileNameWithoutExtension(result);
		}
		i++;
		DateTime nextDate = fileDate;
		for (; i < array.Length; i++)
		{
			if (TryParseFileDate(array[i], ref nextDate) && nextDate > fileDate)
			{
				result = Path.GetFileNameWithoutExtension(array[i]);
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

	internal bool IsDownloadReady()
	{
		if (!ResolveStation(StationId))
		{
			return false;
		}
		string text = GridFolder;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		if (!Directory.Exists(text))
		{
			try
			{
				Directory.CreateDirectory(text);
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
		// The gauge interval must be between 5 and 60, both inclusive. The default of 30 passes.
		if (GageInterval >= 5 && GageInterval <= 60)
		{
			return true;
		}
		return false;
	}

	private bool ResolveStation(string station)
	{
		if (RadarType == TRadarType.NEXRAD)
		{
			string text = GetStateCode();
			int length = FormOptions.RadarStations.GetLength(0);
			int i;
			for (i = 0; i < length; i++)
			{
				// A NEXRAD station must match both its id and the state code resolved from
				// RadarLayerPath.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(station, FormOptions.RadarStations[i, 0]) && text == FormOptions.RadarStations[i, 2])
				{
					break;
				}
			}
			if (i >= length)
			{
				return false;
			}
			DataDestination = FormOptions.RadarStations[i, 1] + " " + FormOptions.RadarStations[i, 2] + " (" + FormOptions.RadarStations[i, 0].ToUpper() + ")";
			DataSource = "SI." + station;
			return true;
		}
		if (RadarType == TRadarType.Grid)
		{
			// A non-default grid is accepted without checks. Radar types not listed here fail.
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

	private string GetStateCode()
	{
		string result = null;
		int length = FormOptions.StateCodes.GetLength(0);
		int num = 0;
		while (num < length && !AppHelpers.EqualsIgnoreCaseTrimmed(FormOptions.StateCodes[num, 0], RadarLayerPath))
		{
			num++;
		}
		if (num < length)
		{
			result = FormOptions.StateCodes[num, 1];
		}
		return result;
	}

	internal void LoadGeneralSettings(IniFile ini, StringBuilder errors)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		TRadarType tRadarType = TRadarType.NEXRAD;
		string text;
		try
		{
			text = ini.ReadValue(GeneralCategory, RadarTypeKey, tRadarType.ToString());
			// The stored value Canada is read as Grid. Unparsable values fall back to NEXRAD.
			if (text == "Canada")
			{
				text = "Grid";
			}
			tRadarType = (TRadarType)Enum.Parse(typeof(TRadarType), text);
		}
		catch
		{
			tRadarType = TRadarType.NEXRAD;
		}
		// State is reset before RadarType is assigned, so the new type survives the reset.
		ResetState();
		RadarType = tRadarType;
		if (tRadarType == TRadarType.Grib2)
		{
			RadarRainfall.InitDefaultSettings();
		}
		OutputPath = ini.FilePath;
		CopyPath = Path.ChangeExtension(ini.FilePath, RapTempExtension);
		GridFolder = ini.ReadValue(DownloadSection, LocationKey, "");
		int num = 1;
		// Product keys are read from 1 upward until the first empty value. Names repeated with
		// different case are kept once.
		while (!string.IsNullOrEmpty(text = ini.ReadValue(DownloadSection, ProductKey + num, "")))
		{
			if (!dictionary.ContainsKey(text))
			{
				dictionary.Add(text, text);
			}
			num++;
		}
		SetProducts(dictionary);
		MainForm.LayerSettings.ReadSection(ini, string.Empty);
		AnimateProduct = ini.ReadValue(VisualizeSection, AnimateProductKey, "");
		// This parse has no fallback, so an unknown value throws.
		AfterDownload = (TAfterDownload)Enum.Parse(typeof(TAfterDownload), ini.ReadValue(GeneralCategory, AfterDownloadKey, TAfterDownload.DisplayLast.ToString()));
		double num2 = StartDate.ToOADate();
		num2 = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VisualizeSection, StartDateKey, num2.ToString()));
		StartDate = DateTime.FromOADate(num2);
		StartDate = DateTime.SpecifyKind(StartDate, DateTimeKind.Local);
		num2 = EndDate.ToOADate();
		num2 = AppHelpers.ParseDoubleOrZero(ini.ReadValue(VisualizeSection, EndDateKey, num2.ToString()));
		EndDate = DateTime.FromOADate(num2);
		EndDate = DateTime.SpecifyKind(EndDate, DateTimeKind.Local);
		text = ini.ReadValue(VisualizeSection, RefreshTypeKey, FormDatePicker.TRefresh.Hour3.ToString());
		try
		{
			RefreshType = (FormDatePicker.TRefresh)Enum.Parse(typeof(FormDatePicker.TRefresh), text);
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
		// Only the time of day matters here. The fixed date lets a bare time such as 1:00 parse,
		// and a failed parse keeps 1:00.
		text = ini.ReadValue(GeneralCategory, "Restart Time", "1:00");
		text = "01/01/2012 " + text;
		LastRadarTime = new DateTime(2012, 1, 1, 1, 0, 0);
		AppHelpers.TryParseUsDate(text, ref LastRadarTime);
		RainfallLayerName = ini.ReadValue(GeneralCategory, IxrarixSubcatchmentLayerKey, "");
		AccessDatabasePath = ini.ReadValue(GeneralCategory, RealtimeDatabaseKey, "");
		text = ini.ReadValue(GeneralCategory, SubDatabaseTypeOption, DatabaseType.None.ToString());
		try
		{
			DatabaseKind = (DatabaseType)Enum.Parse(typeof(DatabaseType), text);
		}
		catch
		{
			DatabaseKind = DatabaseType.None;
		}
		// For SQL, the link file sits beside the rainfall layer with a .tsl extension. For Access,
		// a .mdb beside the layer overrides the stored path.
		if (DatabaseKind == DatabaseType.SQL)
		{
			if (PrimaryTimeseriesLink == null)
			{
				PrimaryTimeseriesLink = new TimeseriesLink();
			}
			TGIS_LayerVector tGIS_LayerVector = FindVectorLayer(RainfallLayerName);
			if ((object)tGIS_LayerVector != null)
			{
				text = Path.ChangeExtension(tGIS_LayerVector.Path, ".tsl");
				PrimaryTimeseriesLink.FilePath = text;
				PrimaryTimeseriesLink.LoadFromFile(text);
			}
		}
		else if (DatabaseKind == DatabaseType.Access)
		{
			TGIS_LayerVector tGIS_LayerVector2 = FindVectorLayer(RainfallLayerName);
			if ((object)tGIS_LayerVector2 != null)
			{
				text = Path.ChangeExtension(tGIS_LayerVector2.Path, ".mdb");
				if (AccessDatabasePath != text)
				{
					AccessDatabasePath = text;
				}
			}
		}
		text = ini.ReadValue(GeneralCategory, UseLimitsKey, "true");
		ClampRainfall = AppHelpers.ToBoolOrFalse(text);
		text = ini.ReadValue(GeneralCategory, MinValidRainfallKey, "0");
		MinRainfall = AppHelpers.ParseDoubleOrZero(text);
		text = ini.ReadValue(GeneralCategory, MaxValidRainfallKey, "75");
		MaxRainfall = AppHelpers.ParseDoubleOrZero(text);
		LoadKmlLayers();
	}

	/// <summary>
	/// Names are matched case-insensitively against non-default products only. Unknown names are
	/// dropped.
	/// </summary>
	private void SetProducts(Dictionary<string, string> products)
	{
		FileList = new List<LookupItem>();
		LookupItem[] array = GetProductList();
		foreach (KeyValuePair<string, string> item in products)
		{
			int num = 0;
			while (num < array.Length && (array[num].IsDefault || !AppHelpers.EqualsIgnoreCaseTrimmed(item.Key, array[num].Name)))
			{
				num++;
			}
			if (num < array.Length)
			{
				FileList.Add(array[num]);
			}
		}
	}

	internal void LoadDownloadSettings(IniFile ini)
	{
		StationId = ini.ReadValue(DownloadSection, StationKey, "");
		GageInterval = AppHelpers.ToIntOrZero(ini.ReadValue(DownloadSection, "Interval", "30"));
		MaxLatitude = ValidateLatitude(ini.ReadValue(DownloadSection, MaxLatitudeKey, "NONE"));
		LayerName = ValidateLongitude(ini.ReadValue(DownloadSection, MaxLongitudeKey, "NONE"));
		InputFolder = ValidateLatitude(ini.ReadValue(DownloadSection, MinLatitudeKey, "NONE"));
		MinLongitude = ValidateLongitude(ini.ReadValue(DownloadSection, MinLongitudeKey, "NONE"));
		string text;
		try
		{
			text = ini.ReadValue(GeneralCategory, GridTypeOption, GridTypeSetting.ToString());
			GridTypeSetting = (TGridType)Enum.Parse(typeof(TGridType), text);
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
		text = ini.ReadValue(DownloadSection, DefaultBiasKey, "1");
		BiasOptions.Scale = AppHelpers.ParseFloatOrZero(text);
		BiasOptions.DataLoaded = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, CalculateBiasKey, "false"));
		LayerName2 = ini.ReadValue(GeneralCategory, IxrarixRaingaugeLayerKey, "");
		text = ini.ReadValue(DownloadSection, MinGagesKey, "3");
		BiasOptions.MinGageCount = AppHelpers.ToIntOrZero(text);
		text = ini.ReadValue(DownloadSection, MinRainfallKey, "0");
		BiasOptions.Offset = AppHelpers.ParseFloatOrZero(text);
		text = ini.ReadValue(DownloadSection, MinBiasKey, "0.5");
		BiasOptions.MinWeight = AppHelpers.ParseFloatOrZero(text);
		text = ini.ReadValue(DownloadSection, MaxBiasKey, "2.5");
		BiasOptions.MaxRatio = AppHelpers.ParseFloatOrZero(text);
		text = ini.ReadValue(DownloadSection, BiasHoursKey, "10");
		BiasOptions.LagHours = AppHelpers.ToIntOrZero(text);
		BiasOptions.IsEnabled = AppHelpers.ToBoolOrFalse(ini.ReadValue(DownloadSection, UsePreviousBiasKey, "false"));
		ForecastSourceIndex = AppHelpers.ToIntOrZero(ini.ReadValue(GeneralCategory, RealtimeProductKey, "0"));
	}

	internal void LoadSettings(string path)
	{
		string text3;
		StringBuilder stringBuilder = new StringBuilder();
		AppHelpers.ShowWaitCursor();
		try
		{
			IniFile gClass = new IniFile(path);
			LoadGeneralSettings(gClass, stringBuilder);
			if (RadarType == TRadarType.Grib2)
			{
				RadarRainfall.LoadSettings(gClass);
			}
			else if (RadarType == TRadarType.Grid)
			{
				LoadDownloadSettings(gClass);
				GridHelper.LoadSettings(gClass);
			}
			else
			{
				// The year 1500 marks the gauge, file and coefficient times as never set.
				LastGageTime = new DateTime(1500, 1, 1);
				LastFileTime = new DateTime(1500, 1, 1);
				LastCoefficientTime = new DateTime(1500, 1, 1);
				RadarLayerPath = gClass.ReadValue(DownloadSection, StateKey, "");
				LoadDownloadSettings(gClass);
				if (ResolveStation(StationId))
				{
					PrepareWorkFolders(GridFolder, DataSource, DataDestination);
				}
				text3 = gClass.ReadValue(DownloadSection, CoefficientAKey, "300");
				ScaleFactor = AppHelpers.ParseDoubleOrZero(text3);
				text3 = gClass.ReadValue(DownloadSection, CoefficientBKey, "1.4");
				BaseArea = AppHelpers.ParseDoubleOrZero(text3);
				AutoRefresh2 = AppHelpers.ToBoolOrFalse(gClass.ReadValue(DownloadSection, UseOneHourZrKey, "false"));
				ExportEnabled2 = AppHelpers.ToBoolOrFalse(gClass.ReadValue(DownloadSection, UseOneHourBiasKey, "false"));
				text3 = gClass.ReadValue(DownloadSection, ReducePolygonsKey, "false");
				ImportEnabled = AppHelpers.ToBoolOrFalse(text3);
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
				AnimationHours = AppHelpers.ToIntOrZero(gClass.ReadValue(GeneralCategory, AnimationHoursKey, "0"));
				ExportEnabled = AppHelpers.ToBoolOrFalse(gClass.ReadValue(GeneralCategory, OverlayStormTrackingKey, "false"));
				BiasEnabled = AppHelpers.ToBoolOrFalse(gClass.ReadValue(GeneralCategory, ShowVelocityKey, "false"));
				IsEnabled = AppHelpers.ToBoolOrFalse(gClass.ReadValue(GeneralCategory, ShowPcswmmVelocityKey, "true"));
				IsDirty = AppHelpers.ToBoolOrFalse(gClass.ReadValue(GeneralCategory, ShowVectorsKey, "false"));
				LayerSharedName = gClass.ReadValue(GeneralCategory, LayerSharedNameKey, "");
				RealtimeProductName = gClass.ReadValue(GeneralCategory, ReportSharedNameKey, "");
				SubDatabaseName = gClass.ReadValue(GeneralCategory, TimeSeriesLayerKey, "");
				text3 = gClass.ReadValue(ForecastCategory, ConeOptionKey, "None");
				// ConeOption has no fallback, so an unknown value throws, and the error is
				// reported below.
				ConeOption = (TCone)Enum.Parse(typeof(TCone), text3);
				MainForm.ProjectCtrl.RefreshConeSettings();
				LayerFilePath = gClass.ReadValue(VelocityCategory, UtmGageLayerKey, "");
				IntervalHours = AppHelpers.ToIntOrZero(gClass.ReadValue(VelocityCategory, TimeSpanKey, "10"));
				UseStandardDeviation = AppHelpers.ToBoolOrFalse(gClass.ReadValue(VelocityCategory, UseStandardDeviationKey, "true"));
				DeviationRange2 = AppHelpers.ToIntOrZero(gClass.ReadValue(VelocityCategory, DeviationRangeKey, "1"));
				MaxLagFraction = AppHelpers.ParseDoubleOrZero(gClass.ReadValue(VelocityCategory, MaxLagFractionKey, "0.5"));
				DeviationRange = AppHelpers.ParseDoubleOrZero(gClass.ReadValue(VelocityCategory, MinimumRcoefKey, "0.8"));
				AnimationHourCount = AppHelpers.ToIntOrZero(gClass.ReadValue(VelocityCategory, TimeStepKey, "5"));
				ForecastLength = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, ForecastLengthKey, "120"));
				ForecastInterval = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, "Interval", "5"));
				ConeAngle = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, ForecastSpeedKey, "50"));
				DefaultDirection = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, DirectionOption, "0"));
				ExtendToGround = AppHelpers.ToBoolOrFalse(gClass.ReadValue(ForecastCategory, IsForecastKey, "false"));
				text3 = gClass.ReadValue(ForecastCategory, ForecastLengthTypeKey, "Manual");
				try
				{
					ForecastLengthType = (TForecastLength)Enum.Parse(typeof(TForecastLength), text3);
				}
				catch
				{
					ForecastLengthType = TForecastLength.Manual;
				}
				UseCone = AppHelpers.ToBoolOrFalse(gClass.ReadValue(ForecastCategory, UseVectorKey, "false"));
				ForecastHours = AppHelpers.ParseDoubleOrZero(gClass.ReadValue(ForecastCategory, LimitHoursKey, "6"));
				ForecastHours2 = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, NumAverageVectorsKey, "3"));
				ShowPcswmmVelocity = AppHelpers.ToBoolOrFalse(gClass.ReadValue(ForecastCategory, UseConeKey, "false"));
				ConeAngle2 = AppHelpers.ToIntOrZero(gClass.ReadValue(ForecastCategory, ConeAngleKey, "10"));
				AlwaysShift = AppHelpers.ToBoolOrFalse(gClass.ReadValue(ForecastCategory, ManualForecastKey, "true"));
				ForecastNames.Clear();
				// Forecast layer names are read as Layer0, Layer1 and so on, up to the first blank
				// entry.
				for (int i = 0; ; i++)
				{
					string key = string.Format("Layer{0}", i);
					text3 = gClass.ReadValue(AccumulationOption, key, "");
					text3 = text3.Trim();
					if (string.IsNullOrEmpty(text3))
					{
						break;
					}
					ForecastNames.Add(text3);
				}
			}
			MainForm.GetRadarPanel().Refresh(null);
			MainForm.GetProjectPanel().SetProjectPath(OutputPath);
		}
		catch (Exception value)
		{
			// Errors are collected and shown only after the cursor is restored, so the message box
			// never appears under a wait cursor.
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(value));
		}
		finally
		{
			IsWriting = false;
		}
		AppHelpers.ResetCursor();
		if (stringBuilder.Length > 0)
		{
			text3 = stringBuilder.ToString();
			FormMessage.ShowTextWithIcon(text3, MessageBoxIcon.Hand);
		}
	}

	internal void SaveDateRange()
	{
		IniFile gClass = new IniFile(OutputPath);
		// Dates are stored as OLE Automation numbers in the current culture's format, matching how
		// they are parsed on load.
		gClass.WriteValue(VisualizeSection, StartDateKey, StartDate.ToOADate().ToString() ?? "");
		gClass.WriteValue(VisualizeSection, EndDateKey, EndDate.ToOADate().ToString() ?? "");
	}
}
