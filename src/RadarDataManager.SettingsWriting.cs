/*
 * Saves the radar manager's settings to an INI-style file at OutputPath, converts and checks
 * setting values, reads a storm speed and direction file, and builds rainfall time series for each
 * shape from a run of radar files. SaveSettings recreates the file empty, writes the settings
 * common to every radar type, then branches on RadarType, and finally registers the path, copies
 * the file and saves the session. ExportRainfallLayers loads each radar file as a temporary layer
 * and samples rainfall at each shape's centroid into a DataTable with one column per shape ID. It
 * then hands the table to the file entry built by GetOrCreateRainfallFile, whose locations follow
 * the same shapeIds order. The resulting series are then re-timed by ShiftTimeSeriesForward and
 * can be accumulated by SmoothTimeSeries.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class RadarDataManager
{
	/// <summary>
	/// Writes the General and Visualize keys and the first Download keys. Beyond the file, it also
	/// creates or removes a Startup-folder shortcut.
	/// </summary>
	internal void WriteGeneralSettings(IniFile ini)
	{
		ini.WriteValue(GeneralCategory, "PCSWMM.NET Version", FormWelcome.GetFileVersion());
		ini.WriteValue(GeneralCategory, RadarTypeKey, RadarType.ToString());
		ProjectFile.WriteExternalSources(ini);
		if (!string.IsNullOrEmpty(GridFolder))
		{
			ini.WriteValue(DownloadSection, LocationKey, GridFolder);
		}
		// Product keys are numbered from 1, so three files give ProductKey+"1" to ProductKey+"3".
		if (FileList != null && FileList.Count > 0)
		{
			for (int i = 0; i < FileList.Count; i++)
			{
				ini.WriteValue(DownloadSection, ProductKey + (i + 1), FileList[i].Name);
			}
		}
		ini.WriteValue(VisualizeSection, AnimateProductKey, AnimateProduct);
		ini.WriteValue(GeneralCategory, AfterDownloadKey, AfterDownload.ToString());
		// Dates are stored as the double that ToOADate returns, formatted with the current
		// culture.
		ini.WriteValue(VisualizeSection, StartDateKey, StartDate.ToOADate().ToString());
		ini.WriteValue(VisualizeSection, EndDateKey, EndDate.ToOADate().ToString());
		ini.WriteValue(VisualizeSection, RefreshTypeKey, RefreshType.ToString());
		ini.WriteValue(VisualizeSection, AutoRefreshKey, AutoRefresh.ToString());
		ProjectFile.WriteLayerList(ini, true, true);
		ProjectFile.ApplyTableLayers(ini);
		ProjectFile.LoadChartSettings(ini);
		ini.WriteValue(GeneralCategory, StartAfterOpenKey, ShowKmlLabels.ToString());
		ini.WriteValue(GeneralCategory, StartAfterRebootKey, CalculateBias.ToString());
		ini.WriteValue(GeneralCategory, "Restart", Restart.ToString());
		ini.WriteValue(GeneralCategory, "Restart Day", LastFileName);
		// "H:mm" is a 24-hour time with no leading zero on the hour, such as 7:05 or 19:05.
		string restartTime = LastRadarTime.ToString("H:mm");
		ini.WriteValue(GeneralCategory, "Restart Time", restartTime);
		ini.WriteValue(GeneralCategory, IxrarixSubcatchmentLayerKey, RainfallLayerName);
		ini.WriteValue(GeneralCategory, RealtimeDatabaseKey, AccessDatabasePath);
		ini.WriteValue(GeneralCategory, SubDatabaseTypeOption, DatabaseKind.ToString());
		ini.WriteValue(GeneralCategory, UseLimitsKey, ClampRainfall.ToString());
		ini.WriteValue(GeneralCategory, MinValidRainfallKey, MinRainfall.ToString());
		ini.WriteValue(GeneralCategory, MaxValidRainfallKey, MaxRainfall.ToString());
		// The same CalculateBias flag saved under StartAfterRebootKey decides whether the
		// executable is relaunched at logon with this settings path and -resumeDownload.
		if (CalculateBias)
		{
			ShortcutHelper.CreateShortcut(Environment.SpecialFolder.Startup, Path.GetFileNameWithoutExtension(Application.ExecutablePath), Application.ExecutablePath, $"\"{OutputPath}\" -resumeDownload");
		}
		else
		{
			ShortcutHelper.DeleteShortcut(Environment.SpecialFolder.Startup, Path.GetFileNameWithoutExtension(Application.ExecutablePath));
		}
	}

	/// <summary>
	/// Writes the station, bound and bias keys. SaveSettings calls it for Grid and for every type
	/// other than Grib2.
	/// </summary>
	internal void WriteStationSettings(IniFile ini)
	{
		if (!string.IsNullOrEmpty(StationId))
		{
			ini.WriteValue(DownloadSection, StationKey, StationId);
		}
		// SaveSettings starts from an empty file, so an interval outside 5 to 60 leaves the key
		// absent rather than stale.
		if (GageInterval >= 5 && GageInterval <= 60)
		{
			ini.WriteValue(DownloadSection, "Interval", GageInterval.ToString());
		}
		// The four bound keys are written from the values as they stand; ValidateLatitude and
		// ValidateLongitude are not applied here.
		ini.WriteValue(DownloadSection, MaxLatitudeKey, MaxLatitude);
		ini.WriteValue(DownloadSection, MaxLongitudeKey, LayerName);
		ini.WriteValue(DownloadSection, MinLatitudeKey, InputFolder);
		ini.WriteValue(DownloadSection, MinLongitudeKey, MinLongitude);
		// A null BiasOptions writes no bias keys. With bias off, only the on/off flag is written.
		// The raingauge layer key goes to the General section, unlike the other bias keys.
		if (BiasOptions != null)
		{
			ini.WriteValue(DownloadSection, BiasOnKey, BiasOptions.BiasApplied.ToString());
			if (BiasOptions.BiasApplied)
			{
				ini.WriteValue(DownloadSection, DefaultBiasKey, BiasOptions.Scale.ToString());
				ini.WriteValue(DownloadSection, CalculateBiasKey, BiasOptions.DataLoaded.ToString());
				ini.WriteValue(GeneralCategory, IxrarixRaingaugeLayerKey, LayerName2);
				ini.WriteValue(DownloadSection, MinGagesKey, BiasOptions.MinGageCount.ToString());
				ini.WriteValue(DownloadSection, MinRainfallKey, BiasOptions.Offset.ToString());
				ini.WriteValue(DownloadSection, MinBiasKey, BiasOptions.MinWeight.ToString());
				ini.WriteValue(DownloadSection, MaxBiasKey, BiasOptions.MaxRatio.ToString());
				ini.WriteValue(DownloadSection, BiasHoursKey, BiasOptions.LagHours.ToString());
				ini.WriteValue(DownloadSection, UsePreviousBiasKey, BiasOptions.IsEnabled.ToString());
			}
		}
		ini.WriteValue(GeneralCategory, RealtimeProductKey, ForecastSourceIndex.ToString());
	}

	internal void SaveSettings()
	{
		try
		{
			// Opening with FileMode.Create and closing at once truncates the file, so keys from an
			// earlier save do not survive into this one.
			new FileStream(OutputPath, FileMode.Create, FileAccess.Write).Close();
			IniFile ini = new IniFile(OutputPath);
			WriteGeneralSettings(ini);
			// Grib2 hands off to RadarRainfall, Grid writes the station keys plus GridHelper's,
			// and any other type writes the radar-layer block below. NEXRAD adds the velocity,
			// forecast and layer-list keys on top of that.
			if (RadarType == TRadarType.Grib2)
			{
				RadarRainfall.SaveSettings(ini);
			}
			else if (RadarType == TRadarType.Grid)
			{
				WriteStationSettings(ini);
				GridHelper.SaveSettings(ini);
			}
			else
			{
				if (!string.IsNullOrEmpty(RadarLayerPath))
				{
					ini.WriteValue(DownloadSection, StateKey, RadarLayerPath);
				}
				WriteStationSettings(ini);
				ini.WriteValue(DownloadSection, CoefficientAKey, ScaleFactor.ToString());
				ini.WriteValue(DownloadSection, CoefficientBKey, BaseArea.ToString());
				ini.WriteValue(DownloadSection, ReducePolygonsKey, ImportEnabled.ToString());
				ini.WriteValue(GeneralCategory, OverlayStormTrackingKey, ExportEnabled.ToString());
				ini.WriteValue(GeneralCategory, ShowVelocityKey, BiasEnabled.ToString());
				ini.WriteValue(GeneralCategory, ShowPcswmmVelocityKey, IsEnabled.ToString());
				ini.WriteValue(GeneralCategory, ShowVectorsKey, IsDirty.ToString());
				ini.WriteValue(GeneralCategory, AnimationHoursKey, AnimationHours.ToString());
				ini.WriteValue(GeneralCategory, LayerSharedNameKey, LayerSharedName);
				ini.WriteValue(GeneralCategory, ReportSharedNameKey, RealtimeProductName);
				ini.WriteValue(GeneralCategory, TimeSeriesLayerKey, SubDatabaseName);
				if (RadarType == TRadarType.NEXRAD)
				{
					ini.WriteValue(DownloadSection, UseOneHourZrKey, AutoRefresh2.ToString());
					ini.WriteValue(DownloadSection, UseOneHourBiasKey, ExportEnabled2.ToString());
					WriteVelocitySettings(ini);
					WriteForecastSettings(ini);
					// These layer keys are numbered from 0, unlike the product keys, which start
					// at 1.
					for (int i = 0; i < ForecastNames.Count; i++)
					{
						ini.WriteValue(AccumulationOption, "Layer" + i, ForecastNames[i]);
					}
				}
			}
			SaveKmlOptions();
			MainForm.GetProjectManager().SetRadarSettingsPath(MainForm.RadarManager.OutputPath);
			MainForm.BackstageView.AddRecentFile(OutputPath, null);
			// A failed copy is only written to the console; the session file is still saved.
			try
			{
				if (CopyPath != null)
				{
					File.Copy(OutputPath, CopyPath, overwrite: true);
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
			FormTemplate.SaveSessionFile(MainForm, OutputPath);
			// IsWriting is cleared only when every step above succeeds; an exception skips it and
			// shows the error dialog instead.
			IsWriting = false;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void WriteForecastSettings(IniFile ini)
	{
		ini.WriteValue(ForecastCategory, ForecastLengthKey, ForecastLength.ToString());
		ini.WriteValue(ForecastCategory, "Interval", ForecastInterval.ToString());
		ini.WriteValue(ForecastCategory, ForecastSpeedKey, ConeAngle.ToString());
		ini.WriteValue(ForecastCategory, DirectionOption, DefaultDirection.ToString());
		ini.WriteValue(ForecastCategory, IsForecastKey, ExtendToGround.ToString());
		ini.WriteValue(ForecastCategory, ForecastLengthTypeKey, ForecastLengthType.ToString());
		ini.WriteValue(ForecastCategory, UseVectorKey, UseCone.ToString());
		ini.WriteValue(ForecastCategory, LimitHoursKey, ForecastHours.ToString());
		ini.WriteValue(ForecastCategory, NumAverageVectorsKey, ForecastHours2.ToString());
		ini.WriteValue(ForecastCategory, UseConeKey, ShowPcswmmVelocity.ToString());
		ini.WriteValue(ForecastCategory, ConeAngleKey, ConeAngle2.ToString());
		ini.WriteValue(ForecastCategory, ConeOptionKey, ConeOption.ToString());
		ini.WriteValue(ForecastCategory, ManualForecastKey, AlwaysShift.ToString());
	}

	private void WriteVelocitySettings(IniFile ini)
	{
		ini.WriteValue(VelocityCategory, UtmGageLayerKey, LayerFilePath);
		ini.WriteValue(VelocityCategory, TimeSpanKey, IntervalHours.ToString());
		ini.WriteValue(VelocityCategory, UseStandardDeviationKey, UseStandardDeviation.ToString());
		ini.WriteValue(VelocityCategory, DeviationRangeKey, DeviationRange2.ToString());
		ini.WriteValue(VelocityCategory, MaxLagFractionKey, MaxLagFraction.ToString());
		ini.WriteValue(VelocityCategory, MinimumRcoefKey, DeviationRange.ToString());
		ini.WriteValue(VelocityCategory, TimeStepKey, AnimationHourCount.ToString());
	}

	/// <summary>
	/// Returns the input text unchanged when it parses as a number from -180 to 180 inclusive.
	/// Otherwise it returns "NONE". For example, "45.5" stays "45.5", while "200", "abc", null and
	/// "" all give "NONE". Parsing uses the current culture.
	/// </summary>
	internal string ValidateLongitude(string value)
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(value, "NONE") && !string.IsNullOrEmpty(value))
		{
			try
			{
				double number = Convert.ToDouble(value);
				return (!(number < -180.0) && number <= 180.0) ? value : "NONE";
			}
			catch
			{
				return "NONE";
			}
		}
		return "NONE";
	}

	/// <summary>
	/// Same rule as ValidateLongitude with the range -90 to 90, so "90" passes and "90.5" gives
	/// "NONE".
	/// </summary>
	internal string ValidateLatitude(string value)
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(value, "NONE") && !string.IsNullOrEmpty(value))
		{
			try
			{
				double number = Convert.ToDouble(value);
				return (!(number < -90.0) && number <= 90.0) ? value : "NONE";
			}
			catch
			{
				return "NONE";
			}
		}
		return "NONE";
	}

	/// <summary>
	/// Enum.Parse accepts both a color name and numeric text. "Red" maps to a value in 1 to 174 and
	/// returns Color.Red. "-65536", as written by FormatColor, parses to an out-of-range enum value
	/// and falls through to FromArgb, giving opaque red. Null, or text that is neither a name nor
	/// an integer, makes Enum.Parse throw, so defaultColor is returned.
	/// </summary>
	internal Color ParseColor(string value, Color defaultColor)
	{
		try
		{
			KnownColor knownColor = (KnownColor)Enum.Parse(typeof(KnownColor), value);
			int colorIndex = (int)knownColor;
			if (colorIndex >= 1 && colorIndex <= 174)
			{
				return Color.FromKnownColor(knownColor);
			}
			try
			{
				return Color.FromArgb(Convert.ToInt32(value));
			}
			catch
			{
				return defaultColor;
			}
		}
		catch
		{
			return defaultColor;
		}
	}

	/// <summary>
	/// ToKnownColor returns 0 for a color not created from a known color. So Color.FromArgb(255, 0,
	/// 0) is saved as "-65536" even though it matches Red, and ParseColor reads both forms back.
	/// </summary>
	internal string FormatColor(Color color)
	{
		try
		{
			KnownColor knownColor = color.ToKnownColor();
			if ((int)knownColor == 0)
			{
				return color.ToArgb().ToString();
			}
			return knownColor.ToString();
		}
		catch
		{
			return color.ToArgb().ToString();
		}
	}

	/// <summary>
	/// Finds the first line containing "AVG SPEED" in any case and splits it on tabs and spaces.
	/// The third token becomes speed and the second-to-last becomes direction. It returns false if
	/// the file is missing, no line matches, or a token fails to parse. Speed may already be
	/// updated when the direction parse then fails. Consecutive separators produce empty tokens
	/// that shift these positions.
	/// </summary>
	public bool ReadStormSpeedDirection(string path, ref double direction, ref double speed)
	{
		bool result = false;
		FileStream stream = null;
		StreamReader reader = null;
		char[] separators = new char[2] { '\t', ' ' };
		try
		{
			if (!File.Exists(path))
			{
				return result;
			}
			stream = new FileStream(path, FileMode.Open, FileAccess.Read);
			reader = new StreamReader(stream);
			string line;
			while (true)
			{
				line = reader.ReadLine();
				if (line != null && line.IndexOf("AVG SPEED", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					break;
				}
				// End of stream is tested after the match check, so a match on the last line is
				// still found. An empty file returns false at once.
				if (reader.EndOfStream)
				{
					return result;
				}
			}
			string[] parts = line.Trim().Split(separators);
			try
			{
				speed = Convert.ToDouble(parts[2]);
				direction = Convert.ToDouble(parts[parts.Length - 2]);
				// Turns the bearing to its opposite: 270 becomes 90 and 200 becomes 20. A value of
				// 180 becomes 360 and is not wrapped, because the test is strictly greater than.
				direction += 180.0;
				if (direction > 360.0)
				{
					direction -= 360.0;
				}
				result = true;
			}
			catch
			{
				result = false;
			}
		}
		finally
		{
			// Closing the StreamReader also closes its stream, so the stream is closed on its own
			// only when the reader was never created.
			if (reader != null)
			{
				reader.Close();
			}
			else
			{
				stream?.Close();
			}
		}
		return result;
	}

	public string FormatSpeed(double direction, double speed)
	{
		// Speed is treated as knots, with 1.852 km per nautical mile, and truncated toward zero. A
		// speed of 10 gives 18 km/h, so direction 90 produces "E (90 deg) 18 km/h (10 kn)".
		int kilometresPerHour = (int)(speed * 1.852);
		return string.Format("{0} {1} km/h ({2} kn)", GetCompassDirection(direction), kilometresPerHour, speed);
	}

	internal string GetCompassDirection(double direction)
	{
		string text;
		// NE, SE, SW and NW each cover 30 degrees, and E, S and W cover 60. Everything else,
		// including negatives and values of 330 or more such as 360, falls to N.
		if (direction >= 30.0 && direction < 60.0)
		{
			text = "NE";
		}
		else if (direction >= 60.0 && direction < 120.0)
		{
			text = "E";
		}
		else if (direction >= 120.0 && direction < 150.0)
		{
			text = "SE";
		}
		else if (direction >= 150.0 && direction < 210.0)
		{
			text = "S";
		}
		else if (direction >= 210.0 && direction < 240.0)
		{
			text = "SW";
		}
		else if (direction >= 240.0 && direction < 300.0)
		{
			text = "W";
		}
		else if (direction >= 300.0 && direction < 330.0)
		{
			text = "NW";
		}
		else
		{
			text = "N";
		}
		return text + " (" + direction.ToString() + " deg)";
	}

	/// <summary>
	/// When the file name yields a date, the folder becomes root\product 7's name\yyyyMM\STATIONID.
	/// Otherwise the original path, extension included, is kept. The name from its ninth character
	/// on is then appended: "ABCDEFGH_1234" gives "_NST_1234.shp". A name shorter than eight
	/// characters makes Substring throw.
	/// </summary>
	internal string BuildShapefilePath(string path)
	{
		DateTime fileDate = DateTime.Now;
		string fileName = Path.GetFileNameWithoutExtension(path);
		if (TryParseFileDate(fileName, ref fileDate))
		{
			path = GetRootFolder() + "\\" + GetRadarProducts()[7].Name + "\\" + fileDate.ToString("yyyyMM") + "\\" + StationId.ToUpper();
		}
		return path + "_NST" + fileName.Substring(8) + ".shp";
	}

	internal void ExportRainfallLayers(string layerName, bool average, int accumulationInterval, bool writeFields, StringBuilder log)
	{
		DateTime fileDate = DateTime.Now;
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(MainForm.GisViewer, layerName);
		TGIS_LayerVector sourceLayer = (TGIS_LayerVector)layer;
		DateTime previousDate = fileDate;
		DataTable table = null;
		TGIS_CSCoordinateSystem savedCs = MainForm.GisViewer.CS;
		TGIS_Extent savedExtent = MainForm.GisViewer.VisibleExtent;
		// May switch the viewer's coordinate system; csChanged lets the finally block restore it
		// and the extent.
		MainForm.CheckLayerCoordinateSystems(sourceLayer, null, out bool csChanged);
		ViewerLock viewerLock = new ViewerLock(MainForm.GisViewer);
		try
		{
			AppHelpers.ShowWaitCursor();
			List<string> files = MainForm.ProjectCtrl.GetRadarFileList(true);
			List<long> shapeIds = AppHelpers.GetAllShapeIds(sourceLayer);
			AppHelpers.ShowWaitCursor();
			table = new DataTable();
			table.Columns.Add("date", typeof(DateTime));
			for (int i = 0; i < shapeIds.Count; i++)
			{
				table.Columns.Add(shapeIds[i].ToString(), typeof(double));
			}
			// One buffer is reused for every row; DataTable.Rows.Add copies the values into the
			// new row.
			object[] values = new object[table.Columns.Count];
			int stepSize = files.Count;
			MainForm.SetProgressBar(Localizer2.GetLocalizedString("3325"), stepSize);
			// Progress steps about every 1% of files. With 250 files stepSize is 2, so it steps on
			// every third file and on the last. Below 100 files stepSize is 0, so every file
			// steps.
			stepSize /= 100;
			int counter = 0;
			for (int i = 0; i < files.Count; i++)
			{
				counter++;
				if (counter > stepSize || i == files.Count - 1)
				{
					counter = 0;
					MainForm.Step(i);
				}
				// Missing or undated files add no row and leave previousDate unchanged.
				if (!File.Exists(files[i]) || !RainfallDataHelper.TryGetDate(files[i], out fileDate))
				{
					continue;
				}
				string radarLayerName = Path.GetFileNameWithoutExtension(files[i]);
				try
				{
					layer = TGIS_Utils.GisCreateLayer(radarLayerName, files[i]);
					MainForm.RemoveLayerIfPresent(radarLayerName);
					MainForm.AddLayerWithRefresh(layer, false);
				}
				catch (Exception ex)
				{
					log.AppendLine(ex.Message);
					values[0] = fileDate;
					for (int j = 0; j < shapeIds.Count; j++)
					{
						values[j + 1] = 0;
					}
					table.Rows.Add(values);
					continue;
				}
				try
				{
					TGIS_LayerVector radarLayer = (TGIS_LayerVector)MainForm.GisViewer.Get(radarLayerName);
					// A gap over 20 minutes inserts two zero rows. With a previous file at 10:00
					// and a current one at 10:30, zero rows go at 10:05 and 10:25 before the 10:30
					// data, so the series drops to zero across the gap.
					if (i > 0 && (fileDate - previousDate).TotalMinutes > 20.0)
					{
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("3326"), previousDate.ToString(), fileDate.ToString()));
						values[0] = previousDate.AddMinutes(5.0);
						for (int j = 0; j < shapeIds.Count; j++)
						{
							values[j + 1] = 0;
						}
						table.Rows.Add(values);
						values[0] = fileDate.AddMinutes(-5.0);
						table.Rows.Add(values);
					}
					previousDate = fileDate;
					MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), radarLayerName), shapeIds.Count);
					values[0] = fileDate;
					for (int j = 0; j < shapeIds.Count; j++)
					{
						MainForm.SetRadarProgressValue(j);
						TGIS_Shape shape = sourceLayer.GetShape(shapeIds[j]);
						if (shape == null)
						{
							continue;
						}
						shape = shape.MakeEditable();
						TGIS_Point centroid = shape.Centroid();
						TGIS_Shape radarShape = AppHelpers.FindShapeAtPoint(radarLayer, centroid);
						double rainfall = ((radarShape == null) ? 0.0 : AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(radarShape, "Rainfall")));
						// Values below MinRainfall become 0, not MinRainfall, and values above
						// MaxRainfall are capped. With limits 0.1 and 200, 0.05 becomes 0, 250
						// becomes 200 and 50 stays.
						if (ClampRainfall)
						{
							if (rainfall < MinRainfall)
							{
								rainfall = 0.0;
							}
							if (rainfall > MaxRainfall)
							{
								rainfall = MaxRainfall;
							}
						}
						values[j + 1] = rainfall;
					}
					table.Rows.Add(values);
					MainForm.HideRadarProgress();
				}
				finally
				{
					// The temporary radar layer is removed whether sampling succeeded or threw.
					MainForm.DeleteLayerByName(radarLayerName);
				}
			}
			FileType rainfallFile = GetOrCreateRainfallFile(shapeIds, sourceLayer, true);
			WriteRainfallToLocations(rainfallFile, table);
			// ShiftTimeSeriesForward drops one point from each series, so it runs only when there
			// are at least two rows.
			if (table.Rows.Count > 1)
			{
				ShiftTimeSeriesForward(rainfallFile, average);
				if (accumulationInterval > 0)
				{
					SmoothTimeSeries(rainfallFile, accumulationInterval, log);
				}
			}
			MainForm.Graph.RefreshView(true);
			if (writeFields)
			{
				WriteRainfallFields(sourceLayer, rainfallFile);
			}
			MainForm.CloseBar();
		}
		finally
		{
			if (csChanged)
			{
				MainForm.SetCoordinateSystem(savedCs);
				MainForm.GisViewer.VisibleExtent = savedExtent;
			}
			viewerLock.ReleaseLock();
			AppHelpers.ResetCursor();
			table?.Dispose();
		}
	}

	private string FormatDate(DateTime date)
	{
		int month = date.Month;
		// The array is indexed by Month, 1 to 12, without subtracting one.
		return FieldCatalog.GetMonthNames()[month] + " " + date.Day + " " + date.Year;
	}

	internal string BuildRainfallLayerName(TGIS_LayerVector layer, bool includeDates)
	{
		TimeSpan timeSpan = EndDate - StartDate;
		string text = layer.Name + " Radar Rainfall";
		if (includeDates)
		{
			// A range of at least one day names both dates; a shorter one names only the end date.
			if (timeSpan.TotalDays >= 1.0)
			{
				text = text + " (" + FormatDate(StartDate) + " - " + FormatDate(EndDate) + ")";
			}
			else
			{
				text = text + " (" + FormatDate(EndDate) + ")";
			}
		}
		return text;
	}

	/// <summary>
	/// Reuses an existing entry whose trimmed name matches without regard to case and that has no
	/// file path, marking it changed. Otherwise it creates and adds a new entry. Its functions are
	/// cleared every time, so earlier data is discarded.
	/// </summary>
	internal FileType GetOrCreateRainfallFile(List<long> shapeIds, TGIS_LayerVector layer, bool includeDates)
	{
		FileType fileType = null;
		string name = BuildRainfallLayerName(layer, includeDates);
		int i;
		for (i = 0; i < MainForm.GetContext().Files.Count; i++)
		{
			fileType = MainForm.GetContext().Files[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, fileType.Name) && string.IsNullOrEmpty(fileType.FilePath))
			{
				fileType.HasChanged = true;
				break;
			}
		}
		// The index reaches Count only when the loop found no match, and also when the file list
		// is empty.
		if (i >= MainForm.GetContext().Files.Count)
		{
			fileType = FileType.Create(null);
			fileType.Name = name;
			MainForm.GetContext().Files.Add(fileType);
		}
		fileType.Fns.Clear();
		FunctionType function = fileType.GetOrAddFunction(GeneralCategory, "Rainfall", RainfallUnit);
		// Locations are added in shapeIds order. If no ID field is found, the function has no
		// locations.
		if (shapeIds.Count > 0 && TryFindIdField(layer, out string idField))
		{
			for (i = 0; i < shapeIds.Count; i++)
			{
				string locationId = AppHelpers.GetShapeFieldString(layer.GetShape(shapeIds[i]).MakeEditable(), idField);
				function.GetOrAddLocation(locationId).IsLoaded = false;
			}
		}
		MainForm.Graph.AddFileNode(MainForm.Graph.fileTree, fileType, true);
		return fileType;
	}

	/// <summary>
	/// Moves each series to the midpoints between samples and drops its last point. Average mode
	/// gives each point the next sample's value. With times 0, 5, 10 and values a, b, c, the result
	/// is times 2.5 and 7.5 with values b and c. Otherwise the values stay a and b at the same
	/// times. A series with null Time is skipped.
	/// </summary>
	private void ShiftTimeSeriesForward(FileType fileType, bool average)
	{
		FunctionType functionType = fileType.Fns[0];
		if (average)
		{
			MainForm.SetProgressBar(Localizer2.GetLocalizedString("3327"), functionType.Locations.Count);
		}
		else
		{
			MainForm.SetProgressBar(Localizer2.GetLocalizedString("3328"), functionType.Locations.Count);
		}
		for (int i = 0; i < functionType.Locations.Count; i++)
		{
			TimeSeriesType timeSeriesType = functionType.Locations[i];
			if (timeSeriesType.Time == null)
			{
				continue;
			}
			if (average)
			{
				MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3329"), timeSeriesType.ID), timeSeriesType.Time.Length);
				for (int j = 1; j < timeSeriesType.Time.Length; j++)
				{
					DateTime previousTime = timeSeriesType.Time[j - 1];
					DateTime middleTime = previousTime.AddSeconds((timeSeriesType.Time[j] - previousTime).TotalSeconds / 2.0);
					timeSeriesType.Time[j - 1] = middleTime;
					timeSeriesType.Value[j - 1] = timeSeriesType.Value[j];
					MainForm.SetRadarProgressValue(j);
				}
				MainForm.HideRadarProgress();
			}
			else
			{
				MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3329"), timeSeriesType.ID), timeSeriesType.Time.Length);
				// Walking backwards means Time[j] is still the original when the midpoint for j+1
				// is computed. Times 0, 5, 10 become 0, 2.5, 7.5, and the left shift below then
				// gives 2.5, 7.5, 7.5 before the resize.
				for (int j = timeSeriesType.Time.Length - 2; j >= 0; j--)
				{
					DateTime currentTime = timeSeriesType.Time[j];
					DateTime middleTime = currentTime.AddSeconds((timeSeriesType.Time[j + 1] - currentTime).TotalSeconds / 2.0);
					timeSeriesType.Time[j + 1] = middleTime;
					MainForm.SetRadarProgressValue(timeSeriesType.Time.Length - j);
				}
				for (int j = 1; j < timeSeriesType.Time.Length; j++)
				{
					timeSeriesType.Time[j - 1] = timeSeriesType.Time[j];
					MainForm.SetRadarProgressValue(j);
				}
				MainForm.HideRadarProgress();
			}
			timeSeriesType.ResizeData(timeSeriesType.Time.Length - 1);
			MainForm.Step(i);
		}
		MainForm.CloseBar();
	}

	private void SmoothTimeSeries(FileType fileType, int interval, StringBuilder log)
	{
		// The interval is checked again here; zero or negative only logs a message and leaves the
		// series untouched.
		if (interval <= 0)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("3330"), interval, fileType.Name));
			return;
		}
		FunctionType functionType = fileType.Fns[0];
		MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3331"), interval), functionType.Locations.Count);
		for (int i = 0; i < functionType.Locations.Count; i++)
		{
			TimeSeriesType timeSeriesType = functionType.Locations[i];
			try
			{
				// Each location is accumulated in place into its own series. An exception is
				// written to the console and skips the progress step for that location.
				GigaChart.AccumulateRainfallSeries(timeSeriesType, interval, timeSeriesType, functionType, false);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				continue;
			}
			MainForm.Step(i);
		}
		MainForm.CloseBar();
	}
}
