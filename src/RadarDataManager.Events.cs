/*
 * Builds rainfall event windows around radar files, exports gauge locations, stores per-file
 * subcatchment rainfall averages, and keeps an OLE DB index of radar files and their peak
 * rainfall. ImportRadarLayer checks the radar files, the rainfall series and the stations, then
 * cuts an event window from the series with BuildEventFile for each radar file and passes it to
 * GaugeVelocityCalculator. InitializeRainfallSeries must run before AppendRainfallValues, because
 * it creates ExportFileType and stores each radar record's series index in Row. The Events list is
 * saved to and loaded from Events.ini in the root folder. AppendLog appends to the per-file
 * details text, and StripVelocityVectorLines truncates it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Timeseries;
using PCSWMM.Utility;
using TatukGIS.NDK;

public partial class RadarDataManager
{
	/// <summary>
	/// Copies one window of every location in the source's first function into a new file, and
	/// returns the window's first time through eventTime. The window starts at the first point at
	/// or after eventTime minus half the interval. It ends at the first point at or after eventTime
	/// plus half the interval, and that end point is included. Example: interval 6, event 12:00,
	/// hourly data from 08:00 to 16:00 gives start index 1 (09:00), end index 7 (15:00) and 7
	/// copied points. All locations are cut with the index range found on the first location.
	/// </summary>
	private FileType BuildEventFile(FileType sourceFile, int intervalHours, ref DateTime eventTime)
	{
		FileType fileType = FileType.Create(null);
		FunctionType functionType = fileType.GetOrAddFunction(string.Empty, sourceFile.Fns[0].Type, sourceFile.Fns[0].DataUnits);
		TimeSeriesType timeSeriesType = sourceFile.Fns[0].Locations[0];
		int notFound = -1;
		int endIndex = -1;
		int startIndex = notFound;
		// The division is on integers before the result is stored, so an interval of 5 gives a
		// half-width of 2 hours, not 2.5.
		double halfInterval = intervalHours / 2;
		DateTime dateTime = eventTime.AddHours(-halfInterval);
		int index;
		// index stays at Time.Length when no point reaches the window start, and startIndex then
		// stays at -1.
		for (index = 0; index < timeSeriesType.Time.Length; index++)
		{
			if (timeSeriesType.Time[index] >= dateTime)
			{
				break;
			}
		}
		if (index < timeSeriesType.Time.Length)
		{
			startIndex = index;
		}
		dateTime = eventTime.AddHours(halfInterval);
		// count starts at 1 so that it covers the inclusive range startIndex..endIndex; each step
		// past a point below the window end adds one.
		int count = 1;
		while (index < timeSeriesType.Time.Length && timeSeriesType.Time[index] < dateTime)
		{
			index++;
			count++;
		}
		// endIndex is set only when some point reaches the window end; otherwise it stays at -1.
		if (index < timeSeriesType.Time.Length)
		{
			endIndex = index;
		}
		for (int i = 0; i < sourceFile.Fns[0].Locations.Count; i++)
		{
			timeSeriesType = sourceFile.Fns[0].Locations[i];
			TimeSeriesType targetSeries = functionType.GetOrAddLocation(timeSeriesType.ID);
			// ResizeData(count) sizes each target to the point count that the copy loop below
			// writes, one value per index from startIndex to endIndex.
			targetSeries.ResizeData(count);
			int targetIndex = 0;
			for (int j = startIndex; j <= endIndex; j++)
			{
				targetSeries.Time[targetIndex] = timeSeriesType.Time[j];
				targetSeries.Value[targetIndex] = timeSeriesType.Value[j];
				targetIndex++;
			}
			targetSeries.IsLoaded = true;
		}
		TimeSeriesType firstSeries = functionType.Locations[0];
		// The caller's eventTime is replaced by the first copied time, which may be later than the
		// requested window start.
		eventTime = firstSeries.Time[0];
		return fileType;
	}

	/// <summary>
	/// Returns the vector layer named by LayerName2 in the GIS viewer, or null when the name is
	/// empty, no layer has that name, or the layer is a pixel layer. Messages are shown only when
	/// showMessages is true.
	/// </summary>
	private TGIS_LayerVector GetSelectedVectorLayer(bool showMessages)
	{
		if (string.IsNullOrEmpty(this.LayerName2))
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3391"), MessageBoxIcon.Hand);
			}
			return null;
		}
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.MainForm.GisViewer, this.LayerName2);
		if (layer == null)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3392"), this.LayerName2), MessageBoxIcon.Hand);
			}
			return null;
		}
		if (layer is TGIS_LayerPixel)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3393"), this.LayerName2), MessageBoxIcon.Hand);
			}
			return null;
		}
		return (TGIS_LayerVector)layer;
	}

	/// <summary>
	/// Runs the gauge velocity analysis over the radar files for the selected vector layer. It
	/// requires a matching in-memory rainfall series and creates one after asking the user. It
	/// loads the station layer and checks that every gauge has a location in the series. It then
	/// analyzes the files that lie at least half an interval away from both ends of the file list,
	/// and strips the velocity sections from the details files of all other files.
	/// </summary>
	internal void ImportRadarLayer(bool interactive)
	{
		FileType fileType = null;
		TGIS_LayerVector vectorLayer = this.GetSelectedVectorLayer(true);
		if (vectorLayer == null)
		{
			return;
		}
		List<string> list = this.MainForm.ProjectCtrl.GetRadarFiles(false);
		// Both dates default to now, so a file name that fails to parse leaves that end at the
		// current time.
		DateTime startDate = DateTime.Now;
		DateTime endDate = startDate;
		if (list.Count == 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3394"), this.IntervalHours), MessageBoxIcon.Hand);
			return;
		}
		RadarDataManager.TryParseLocalFileDate(Path.GetFileNameWithoutExtension(list[0]), ref startDate);
		RadarDataManager.TryParseLocalFileDate(Path.GetFileNameWithoutExtension(list[list.Count - 1]), ref endDate);
		TimeSpan timeSpan = endDate - startDate;
		// The files must span more than IntervalHours. For example, with a 6-hour interval, a span
		// of exactly 6 hours is rejected.
		if (timeSpan.TotalHours <= (double)this.IntervalHours)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3394"), this.IntervalHours), MessageBoxIcon.Hand);
			return;
		}
		string layerName = this.BuildRainfallLayerName(vectorLayer, true);
		int i;
		// The series is matched by its trimmed name, ignoring case, and must have no file path, so
		// a saved file with the same name is not used.
		for (i = 0; i < this.MainForm.GetContext().FileEntries.Count; i++)
		{
			fileType = this.MainForm.GetContext().FileEntries[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(layerName, fileType.Name) && string.IsNullOrEmpty(fileType.FilePath))
			{
				break;
			}
		}
		if (i >= this.MainForm.GetContext().FileEntries.Count)
		{
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3395"), MessageButtons.YesNo, MessageBoxIcon.Hand) == DlgResult.No)
			{
				return;
			}
			// After CreateRainfallSeries the search is repeated, and the method stops quietly if
			// the series still is not found.
			this.MainForm.ProjectCtrl.CreateRainfallSeries(this.MainForm.RadarManager.LayerName2, interactive, this.MainForm.RadarManager.AnimationHourCount, false);
			for (i = 0; i < this.MainForm.GetContext().FileEntries.Count; i++)
			{
				fileType = this.MainForm.GetContext().FileEntries[i];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(layerName, fileType.Name) && string.IsNullOrEmpty(fileType.FilePath))
				{
					break;
				}
			}
			if (i >= this.MainForm.GetContext().FileEntries.Count)
			{
				return;
			}
		}
		string stationLayerName = Path.GetFileNameWithoutExtension(this.LayerFilePath);
		TGIS_Layer stationLayer = TGIS_Utils.GisCreateLayer(stationLayerName, this.LayerFilePath);
		if (stationLayer is TGIS_LayerPixel)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3393"), this.LayerFilePath), MessageBoxIcon.Hand);
			return;
		}
		vectorLayer = (TGIS_LayerVector)stationLayer;
		List<GaugeVelocityCalculator.GaugeRecord> records = new List<GaugeVelocityCalculator.GaugeRecord>();
		// The station shapes go into records; a false return stops the import with no analysis and
		// no stripping.
		if (!this.CollectStationShapes(vectorLayer, records, false))
		{
			return;
		}
		GaugeVelocityCalculator.GaugeRecord[] gauges = records.ToArray();
		int firstIndex = -1;
		int lastIndex = -1;
		DateTime fileDate = startDate;
		// firstIndex is the first file after list[0] dated at least half an interval after the
		// start date. For example, with an interval of 6 and files every hour from 00:00,
		// firstIndex is 3. It stays -1 if no file qualifies.
		for (i = 1; i < list.Count; i++)
		{
			RadarDataManager.TryParseLocalFileDate(Path.GetFileNameWithoutExtension(list[i]), ref fileDate);
			timeSpan = fileDate - startDate;
			if (timeSpan.TotalHours >= (double)(this.IntervalHours / 2))
			{
				firstIndex = i;
				break;
			}
		}
		// The search runs backwards from the next-to-last file to find the last file, above
		// firstIndex, that lies at least half an interval before the end date.
		for (i = list.Count - 2; i > firstIndex; i--)
		{
			RadarDataManager.TryParseLocalFileDate(Path.GetFileNameWithoutExtension(list[i]), ref fileDate);
			timeSpan = endDate - fileDate;
			if (timeSpan.TotalHours >= (double)(this.IntervalHours / 2))
			{
				lastIndex = i;
				break;
			}
		}
		GaugeVelocityCalculator calculator = new GaugeVelocityCalculator(this, gauges);
		FunctionType functionType = fileType.Fns[0];
		StringBuilder missingIds = new StringBuilder();
		// Every gauge ID must exist as a location in the series's first function. Missing IDs are
		// collected, written to the log, and end the import before any details file is changed.
		for (i = 0; i < gauges.Length; i++)
		{
			string gaugeId = gauges[i].Id;
			if (!functionType.HasLocation(gaugeId))
			{
				missingIds.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), gaugeId));
			}
		}
		string missingLog = missingIds.ToString();
		if (!string.IsNullOrEmpty(missingLog))
		{
			missingLog = Localizer2.GetLocalizedString("3397") + Localizer2.GetLocalizedString("3398") + missingLog;
			this.MainForm.WriteLogMessage(missingLog, AppConstants.ApplicationTitle);
			return;
		}
		// Files before the analysis range only have their velocity vector sections removed.
		for (i = 0; i < firstIndex; i++)
		{
			string detailsPath = list[i] + RadarDataManager.DetailsFileSuffix;
			if (File.Exists(detailsPath))
			{
				this.StripVelocityVectorLines(detailsPath);
			}
		}
		// Files from firstIndex up to lastIndex, excluding lastIndex, are analyzed. The progress
		// bar is used only when that range is non-empty.
		int stepCount = lastIndex - firstIndex;
		if (stepCount > 0)
		{
			this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3399"), stepCount);
			for (i = firstIndex; i < lastIndex; i++)
			{
				RadarDataManager.TryParseLocalFileDate(Path.GetFileNameWithoutExtension(list[i]), ref fileDate);
				// fileDate enters as the radar file's time and leaves as the first series time in
				// its window. That shifted time is what Analyze receives.
				FileType eventFile = this.BuildEventFile(fileType, this.IntervalHours, ref fileDate);
				calculator.Analyze(eventFile, list[i], fileDate);
				this.MainForm.Step(i - firstIndex);
			}
			this.MainForm.CloseBar();
		}
		// Math.Max keeps the start at zero or above when either index is -1; if both are -1, every
		// file is stripped.
		for (i = Math.Max(lastIndex, Math.Max(firstIndex, 0)); i < list.Count; i++)
		{
			string detailsPath = list[i] + RadarDataManager.DetailsFileSuffix;
			if (File.Exists(detailsPath))
			{
				this.StripVelocityVectorLines(detailsPath);
			}
		}
	}

	/// <summary>
	/// Writes the station layer's extent and each gauge's number, ID and coordinates to a
	/// comma-separated .ini file. The path is chosen in a save dialog, and its folder is stored
	/// back under settings folder 34.
	/// </summary>
	internal void ExportLocations()
	{
		if (string.IsNullOrEmpty(this.LayerFilePath))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3400"), MessageBoxIcon.Hand);
			return;
		}
		string stationLayerName = Path.GetFileNameWithoutExtension(this.LayerFilePath);
		TGIS_Layer stationLayer = TGIS_Utils.GisCreateLayer(stationLayerName, this.LayerFilePath);
		if (stationLayer is TGIS_LayerPixel)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3393"), this.LayerFilePath), MessageBoxIcon.Hand);
			return;
		}
		TGIS_LayerVector stationVectorLayer = (TGIS_LayerVector)stationLayer;
		List<GaugeVelocityCalculator.GaugeRecord> records = new List<GaugeVelocityCalculator.GaugeRecord>();
		if (!this.CollectStationShapes(stationVectorLayer, records, false))
		{
			return;
		}
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		saveFileDialog.Filter = "RainPak Locations files (*.ini)|*.ini";
		saveFileDialog.FileName = "rglocs.ini";
		saveFileDialog.InitialDirectory = this.MainForm.GetSettings().GetFolder(34);
		if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
		{
			this.MainForm.GetSettings().SetFolder(34, Path.GetDirectoryName(saveFileDialog.FileName));
			FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
			StreamWriter output = AppHelpers.CreateStreamWriter(stream);
			// Coordinates are divided by 1000 and rounded to three decimals, then padded by 10.
			// For example, an XMin of 512345.6 becomes 512.346 - 10 = 502.346.
			double minE = Math.Round(stationVectorLayer.Extent.XMin / 1000.0, 3) - 10.0;
			double maxE = Math.Round(stationVectorLayer.Extent.XMax / 1000.0, 3) + 10.0;
			double minN = Math.Round(stationVectorLayer.Extent.YMin / 1000.0, 3) - 10.0;
			double maxN = Math.Round(stationVectorLayer.Extent.YMax / 1000.0, 3) + 10.0;
			output.WriteLine("\"MinE\", \"MinN\", \"MaxE\", \"MaxN\"");
			// The embedded line breaks together with WriteLine leave two blank lines between the
			// extent row and the gauge rows.
			output.WriteLine(string.Format("{0}, {1}, {2}, {3}\r\n\r\n", new object[]
			{
				minE,
				minN,
				maxE,
				maxN
			}));
			for (int i = 0; i < records.Count; i++)
			{
				// Each gauge row gives number, ID, X and Y, separated by a comma and a tab, with
				// coordinates scaled like the extent but without its 10-unit margin.
				output.WriteLine(string.Format("{0}, \t{1}, \t{2}, \t{3}", new object[]
				{
					records[i].GaugeNumber,
					records[i].Id,
					Math.Round(records[i].X / 1000.0, 3),
					Math.Round(records[i].Y / 1000.0, 3)
				}));
			}
			output.Close();
			stream.Close();
		}
		saveFileDialog.Dispose();
	}

	/// <summary>
	/// Appends the message to the file named filePath plus DetailsFileSuffix, creating it if
	/// needed. Any failure goes only to the console, so logging never throws to the caller.
	/// </summary>
	private void AppendLog(string filePath, string message)
	{
		string path = filePath + RadarDataManager.DetailsFileSuffix;
		try
		{
			FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write);
			StreamWriter streamWriter = AppHelpers.CreateStreamWriter(stream);
			streamWriter.Write(message);
			streamWriter.Close();
			stream.Close();
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Computes an average rainfall for each named subcatchment from one dated radar file. The
	/// results go to the SQL timeseries link or the Access database, depending on DatabaseKind. A
	/// text table of the results is appended to the file's details log. If the file has no
	/// parseable date or does not exist, only an error line is logged.
	/// </summary>
	internal void SaveRainfallSeries(string filePath, TGIS_LayerVector subcatchmentLayer, List<AreaBasedShape> shapes, bool append)
	{
		StringBuilder rainfallList = new StringBuilder();
		string text = Localizer2.GetLocalizedString("3401");
		string writeErrorPrefix = Localizer2.GetLocalizedString("3402");
		string message;
		DateTime dateTime;
		// Both branches inside the try return, so the failure message at the end runs only when
		// this condition is false.
		if (RainfallDataHelper.TryGetDate(filePath, out dateTime) && File.Exists(filePath))
		{
			ViewerLock viewerLock = new ViewerLock(this.MainForm.GisViewer);
			DataTable rainfallTable = null;
			try
			{
				AppHelpers.ShowWaitCursor();
				string name = Path.GetFileNameWithoutExtension(filePath);
				try
				{
					// The radar file is loaded as a layer only if the viewer does not already hold
					// a layer with its name.
					if (this.MainForm.GisViewer.Get(name) == null)
					{
						TGIS_Layer layer = TGIS_Utils.GisCreateLayer(name, filePath);
						this.MainForm.AddLayerWithRefresh(layer, false);
					}
					rainfallList.AppendLine(string.Format("\t{0}\tRainfall ({1})", AppHelpers.PadWithSpaces(30, "Subcatchment ID"), RadarDataManager.RainfallUnit));
					rainfallTable = new DataTable();
					rainfallTable.Columns.Add("Sub_ID", typeof(string));
					rainfallTable.Columns.Add("Rainfall", typeof(double));
					object[] values = new object[rainfallTable.Columns.Count];
					TGIS_LayerVector fullLayer = (TGIS_LayerVector)this.MainForm.GisViewer.Get(name);
					// The layer is clipped to the subcatchment layer's projected extent. The full
					// layer is removed only when clipping produced a layer, and the clipped copy
					// is removed after writing.
					TGIS_LayerVector clippedLayer = LayerUtils.CopyShapesToNewLayer(fullLayer, subcatchmentLayer.ProjectedExtent);
					if (clippedLayer != null)
					{
						this.MainForm.DeleteLayerByName(fullLayer.Name);
						fullLayer = clippedLayer;
					}
					this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3404"), name), shapes.Count);
					// The bar is stepped once every stepSize + 1 shapes. For example, 250 shapes
					// give a stepSize of 2 and an update every third shape, and fewer than 100
					// shapes update on every shape.
					int stepSize = shapes.Count / 100;
					int counter = 0;
					for (int i = 0; i < shapes.Count; i++)
					{
						counter++;
						if (counter > stepSize)
						{
							counter = 0;
							this.MainForm.Step(i);
						}
						TGIS_Shape shape = subcatchmentLayer.GetShape(shapes[i].Uid);
						if (shape != null)
						{
							shape = shape.MakeEditable();
							name = shapes[i].Name;
							if (!string.IsNullOrEmpty(name))
							{
								// Shapes missing from the subcatchment layer, or with an empty
								// name, are skipped and get no row.
								double rainfall = this.ComputeRainfallAverage(fullLayer, shape, this.ClampRainfall);
								rainfallList.AppendLine(string.Format("\t{0}\t{1}", AppHelpers.PadWithSpaces(30, name), rainfall));
								// The same values array is reused for every row, because Rows.Add
								// copies its items into a new DataRow.
								values[0] = name;
								values[1] = rainfall;
								rainfallTable.Rows.Add(values);
							}
						}
					}
					// For SQL, a non-null message from WriteRadarData is logged as an error but
					// does not stop the success log below. Access either appends or overwrites,
					// depending on append.
					if (this.DatabaseKind == RadarDataManager.DatabaseType.SQL)
					{
						this.PrimaryTimeseriesLink.WriteRadarData(rainfallTable, dateTime, true, true, out message);
						if (message != null)
						{
							message = writeErrorPrefix + Localizer2.GetLocalizedString("3406") + message;
							this.AppendLog(filePath, message);
						}
					}
					else if (this.DatabaseKind == RadarDataManager.DatabaseType.Access)
					{
						if (append)
						{
							AccessDatabase.AppendRainfall(this.AccessDatabasePath, rainfallTable, dateTime);
						}
						else
						{
							AccessDatabase.WriteRainfall(this.AccessDatabasePath, rainfallTable, dateTime);
						}
					}
					this.MainForm.CloseBar();
					this.MainForm.DeleteLayerByName(fullLayer.Name);
					message = text + string.Format(Localizer2.GetLocalizedString("3405"), dateTime.ToString());
					this.AppendLog(filePath, message + rainfallList.ToString());
					return;
				}
				catch (Exception ex)
				{
					message = writeErrorPrefix + Localizer2.GetLocalizedString("3406") + ex.Message;
					this.AppendLog(filePath, message);
					Console.Write(ex.ToString());
					return;
				}
			}
			finally
			{
				// The viewer lock, the cursor and the table are released here on both the success
				// and the exception path.
				viewerLock.ReleaseLock();
				AppHelpers.ResetCursor();
				if (rainfallTable != null)
				{
					rainfallTable.Dispose();
				}
			}
		}
		message = text + writeErrorPrefix + Localizer2.GetLocalizedString("3403") + filePath;
		this.AppendLog(filePath, message);
	}

	/// <summary>
	/// Creates a new ExportFileType with one rainfall function and one location per radar record,
	/// keyed by the record's Text. Each location's index is stored in the record's Row. It returns
	/// false if any record has a negative Column or Row, or if an exception occurs.
	/// </summary>
	private bool InitializeRainfallSeries()
	{
		try
		{
			this.ExportFileType = FileType.Create(null);
			this.ExportFileType.HasChanged = true;
			FunctionType functionType = this.ExportFileType.GetOrAddFunction(string.Empty, GigaChart.DefaultFileLabel(), RadarDataManager.RainfallUnit);
			functionType.IsRainfall = true;
			for (int i = 0; i < this.RadarRecords.Count; i++)
			{
				TimeSeriesType timeSeriesType = functionType.GetOrAddLocation(this.RadarRecords[i].Text);
				timeSeriesType.IsLoaded = true;
				this.RadarRecords[i].Row = timeSeriesType.Index;
			}
			// This check runs after every Row is assigned, so a negative Column on any record
			// rejects the whole set.
			for (int j = 0; j < this.RadarRecords.Count; j++)
			{
				if (this.RadarRecords[j].Column < 0 || this.RadarRecords[j].Row < 0)
				{
					return false;
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return false;
	}

	/// <summary>
	/// Appends one point at time to every radar record's series, read from the rainfall layer at
	/// the record's location. It needs InitializeRainfallSeries first, because Row indexes into the
	/// locations that it created. It does nothing when ExportFileType or RadarRecords is missing or
	/// empty.
	/// </summary>
	private void AppendRainfallValues(TGIS_LayerVector rainfallLayer, DateTime time)
	{
		try
		{
			if (this.ExportFileType != null && this.RadarRecords != null && this.RadarRecords.Count != 0)
			{
				FunctionType functionType = this.ExportFileType.Fns[0];
				for (int i = 0; i < this.RadarRecords.Count; i++)
				{
					TimeSeriesType timeSeriesType = functionType.Locations[this.RadarRecords[i].Row];
					TGIS_Point location = this.RadarRecords[i].Location;
					// When no shape lies at the record's point, or the field does not parse, the
					// value is zero.
					TGIS_Shape cell = AppHelpers.FindShapeAtPoint(rainfallLayer, location);
					float rainfall;
					if (cell == null)
					{
						rainfall = 0f;
					}
					else
					{
						rainfall = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(cell, "Rainfall"));
					}
					// With clamping on, values below MinRainfall become 0, not MinRainfall, and
					// values above MaxRainfall are capped. For example, with Min 0.1 and Max 100,
					// 0.05 becomes 0 and 150 becomes 100.
					if (this.ClampRainfall)
					{
						if ((double)rainfall < this.MinRainfall)
						{
							rainfall = 0f;
						}
						if ((double)rainfall > this.MaxRainfall)
						{
							rainfall = (float)this.MaxRainfall;
						}
					}
					// Each call grows every series by exactly one point, so the series lengths
					// stay equal to the number of calls.
					int numPoints = timeSeriesType.NumPoints;
					timeSeriesType.ResizeData(numPoints + 1);
					timeSeriesType.Time[numPoints] = time;
					timeSeriesType.Value[numPoints] = rainfall;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns the first event whose FileName matches eventName, trimmed and ignoring case, or null
	/// if none matches.
	/// </summary>
	internal RadarDataManager.ImportedSeries FindEvent(string eventName)
	{
		int i;
		for (i = 0; i < this.Events.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(eventName, this.Events[i].FileName))
			{
				break;
			}
		}
		if (i >= this.Events.Count)
		{
			return null;
		}
		return this.Events[i];
	}

	/// <summary>
	/// Adds a new event and returns true. If an event with the same name exists, the user is asked
	/// whether to replace it, and the method returns false whatever the answer. The project refresh
	/// is requested before the search, so it happens in every case.
	/// </summary>
	internal bool AddOrReplaceEvent(RadarDataManager.ImportedSeries importedSeries)
	{
		this.RequestProjectRefresh();
		int index;
		for (index = 0; index < this.Events.Count; index++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(importedSeries.FileName, this.Events[index].FileName))
			{
				break;
			}
		}
		if (index < this.Events.Count)
		{
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("3407"), importedSeries.FileName), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				this.Events[index] = importedSeries;
			}
			return false;
		}
		this.Events.Add(importedSeries);
		return true;
	}

	/// <summary>
	/// Removes the first event matching by name after the user confirms. It returns true only when
	/// an event was removed, and only then requests a project refresh. An unknown name shows a
	/// message and returns false.
	/// </summary>
	internal bool RemoveEvent(string eventName)
	{
		for (int i = 0; i < this.Events.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(eventName, this.Events[i].FileName))
			{
				if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("3408"), eventName), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
				{
					this.Events.RemoveAt(i);
					this.RequestProjectRefresh();
					return true;
				}
				return false;
			}
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3409"), eventName), MessageBoxIcon.Hand);
		return false;
	}

	/// <summary>
	/// Rewrites Events.ini in the root folder with a timestamp line and a header line, followed by
	/// one line per event. Nothing is written when the root folder is empty, and errors are shown
	/// to the user.
	/// </summary>
	internal void SaveEvents()
	{
		try
		{
			if (!string.IsNullOrEmpty(this.GetRootFolder()))
			{
				FileStream stream = new FileStream(this.GetRootFolder() + "\\Events.ini", FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = AppHelpers.CreateStreamWriter(stream);
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("3410"), DateTime.Now.ToLocalTime()));
				streamWriter.WriteLine(Localizer2.GetLocalizedString("3411"));
				for (int i = 0; i < this.Events.Count; i++)
				{
					// Each line is the file name, start and end as OLE Automation dates, separated
					// by tabs. A name that contains a tab would not load back as three fields.
					string value = string.Format("{0}\t{1}\t{2}", this.Events[i].FileName, this.Events[i].StartTime.ToOADate(), this.Events[i].EndTime.ToOADate());
					streamWriter.WriteLine(value);
				}
				streamWriter.Close();
				stream.Close();
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Replaces Events with the contents of Events.ini. The list is cleared first, so a missing
	/// file or a read error leaves it empty.
	/// </summary>
	internal void LoadEvents()
	{
		this.Events.Clear();
		try
		{
			string eventsPath = this.GetRootFolder() + "\\Events.ini";
			if (!File.Exists(eventsPath))
			{
				return;
			}
			string[] lines = AppHelpers.ReadTextLines(eventsPath);
			char[] separator = new char[]
			{
				'\t'
			};
			// The first two lines are the headers that SaveEvents writes, so only lines from the
			// third one on are read.
			if (lines.Length < 3)
			{
				return;
			}
			for (int i = 2; i < lines.Length; i++)
			{
				string[] parts = lines[i].Split(separator);
				// Lines without exactly three tab-separated fields are skipped. Lines whose dates
				// do not convert are dropped silently by the empty catch.
				if (parts.Length == 3)
				{
					try
					{
						DateTime startTime = DateTime.FromOADate(Convert.ToDouble(parts[1]));
						DateTime endTime = DateTime.FromOADate(Convert.ToDouble(parts[2]));
						RadarDataManager.ImportedSeries item = new RadarDataManager.ImportedSeries(parts[0], startTime, endTime);
						this.Events.Add(item);
					}
					catch
					{
					}
				}
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Puts the details name next to the file. For example, C:\r\a.shp gives
	/// C:\r\a.shp_details.txt.
	/// </summary>
	internal string GetDetailsFilePath(string filePath)
	{
		return Path.GetDirectoryName(filePath) + "\\" + Path.GetFileNameWithoutExtension(filePath) + ".shp_details.txt";
	}

	/// <summary>
	/// Reads the number after the peak intensity label in the file's details text. It returns 0
	/// when the file or the line is missing, when no space follows the number, or when parsing
	/// fails.
	/// </summary>
	private double ReadMaxRainfall(string filePath)
	{
		double result = 0.0;
		string text = this.GetDetailsFilePath(filePath);
		if (File.Exists(text))
		{
			try
			{
				string[] lines = AppHelpers.ReadTextLines(text);
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i].Trim();
					if (line.StartsWith("Max radar rainfall intensity:"))
					{
						// The label plus one more character is skipped, then the text up to the
						// first space is parsed. For example, ": 12.5 mm/hr" yields 12.5.
						line = line.Substring("Max radar rainfall intensity:".Length + 1);
						line = line.Trim();
						int spaceIndex = line.IndexOf(' ');
						if (spaceIndex > 0)
						{
							line = line.Substring(0, spaceIndex);
							result = Convert.ToDouble(line);
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds one product's index table from the files under its folder in the root. It deletes
	/// all existing rows, then inserts a row for each file with its name, its date and its peak
	/// rainfall. Bad names are added to errors. Any exception ends the import and is appended to
	/// errors, and the progress display is always hidden.
	/// </summary>
	private void ImportRadarFiles(OleDbConnection connection, int productIndex, StringBuilder errors)
	{
		DateTime fileDate = DateTime.Now;
		try
		{
			OleDbCommand oleDbCommand = new OleDbCommand(string.Empty, connection);
			string folder = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[productIndex].Name;
			if (!Directory.Exists(folder))
			{
				return;
			}
			this.MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3412"), RadarDataManager.GetRadarProducts()[productIndex].Name));
			string[] files;
			// Products with an index below 6 are read from .shp files; all others are read from
			// .txt files.
			if (productIndex < 6)
			{
				files = Directory.GetFiles(folder, "*.shp", SearchOption.AllDirectories);
			}
			else
			{
				files = Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories);
			}
			this.MainForm.HideRadarWait();
			this.MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), RadarDataManager.GetRadarProducts()[productIndex].Name), files.Length);
			int stepSize = files.Length / 100;
			int counter = 0;
			// The table is emptied before the file scan, so files that are removed from disk also
			// leave the index.
			string sql = string.Format("DELETE FROM [{0}]", RadarDataManager.GetRadarProducts()[productIndex].Description);
			oleDbCommand.CommandText = sql;
			oleDbCommand.ExecuteNonQuery();
			for (int i = 0; i < files.Length; i++)
			{
				string name = Path.GetFileNameWithoutExtension(files[i]);
				// A second extension is stripped when the name still holds a dot after the first,
				// so a.b.shp becomes a.
				if (name.IndexOf('.') > 0)
				{
					name = Path.GetFileNameWithoutExtension(name);
				}
				// Only 22-character names are indexed. Shorter names are reported, but longer
				// names are skipped without a message.
				if (name.Length != 22)
				{
					if (name.Length < 22)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3413"), files[i]));
					}
				}
				else if (!RadarDataManager.TryParseLocalFileDate(name, ref fileDate))
				{
					errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3413"), files[i]));
				}
				else
				{
					double maxRainfall;
					// Product 7 always stores 0 as its peak; the others read it from the details
					// file.
					if (productIndex == 7)
					{
						maxRainfall = 0.0;
					}
					else
					{
						maxRainfall = this.ReadMaxRainfall(files[i]);
					}
					sql = string.Format("INSERT INTO [{0}] ([{1}], [{2}],[{3}]) ", new object[]
					{
						RadarDataManager.GetRadarProducts()[productIndex].Description,
						"Name",
						RadarDataManager.DateColumn,
						RadarDataManager.MaxRainfallColumn
					}) + "VALUES (?, ?, ?)";
					oleDbCommand.CommandText = sql;
					oleDbCommand.Parameters.Clear();
					oleDbCommand.Parameters.AddWithValue("@p1", name);
					oleDbCommand.Parameters.AddWithValue("@p2", fileDate);
					oleDbCommand.Parameters.AddWithValue("@p3", maxRainfall);
					oleDbCommand.ExecuteNonQuery();
					// The counter advances only for inserted files, while the bar value is the
					// file index i, so skipped files shift the two apart.
					counter++;
					if (counter > stepSize)
					{
						counter = 0;
						this.MainForm.SetRadarProgressValue(i);
					}
				}
			}
		}
		catch (Exception ex)
		{
			errors.AppendLine(ex.Message);
		}
		this.MainForm.HideRadarProgress();
	}

	internal string GetTableName(string productName)
	{
		return LookupArrayExtensions.FindLookupText(this.GetProductList(), productName);
	}

	/// <summary>
	/// Sets the peak rainfall for one radar file in the table of its product, inserting a row when
	/// no row with that name exists. The product is found by its folder name through GetTableName.
	/// Files without a parseable date, and folders with no matching table, are ignored.
	/// </summary>
	private void UpdateMaxRainfall(string filePath, double maxRainfall)
	{
		OleDbConnection oleDbConnection = null;
		string fileName = Path.GetFileNameWithoutExtension(filePath);
		DateTime dateTime;
		if (!RainfallDataHelper.TryGetDate(fileName, out dateTime))
		{
			return;
		}
		// For NEXRAD the product folder is one level higher. For example, root\P\sub\f.shp
		// resolves to P, while other types use sub.
		string tableName = Path.GetDirectoryName(filePath);
		if (this.RadarType == RadarDataManager.TRadarType.NEXRAD)
		{
			tableName = Path.GetDirectoryName(tableName);
		}
		tableName = this.GetTableName(Path.GetFileName(tableName));
		if (string.IsNullOrEmpty(tableName))
		{
			return;
		}
		try
		{
			oleDbConnection = FormImport.OpenConnection(this.ConnectionString);
			if (oleDbConnection != null)
			{
				string sql = string.Format("UPDATE [{0}] SET [{1}] = ? ", tableName, RadarDataManager.MaxRainfallColumn) + string.Format(" WHERE [{0}] = ?", "Name");
				OleDbCommand oleDbCommand = new OleDbCommand(sql, oleDbConnection);
				oleDbCommand.Parameters.AddWithValue("@p1", maxRainfall);
				oleDbCommand.Parameters.AddWithValue("@p2", fileName);
				// This is an update-then-insert upsert: zero updated rows means the name is new,
				// so a row with the parsed date is inserted.
				int updated = oleDbCommand.ExecuteNonQuery();
				if (updated == 0)
				{
					sql = string.Format("INSERT INTO [{0}] ([{1}], [{2}], [{3}]) ", new object[]
					{
						tableName,
						"Name",
						RadarDataManager.DateColumn,
						RadarDataManager.MaxRainfallColumn
					}) + "VALUES (?, ?, ?)";
					oleDbCommand.CommandText = sql;
					oleDbCommand.Parameters.Clear();
					oleDbCommand.Parameters.AddWithValue("@p1", fileName);
					oleDbCommand.Parameters.AddWithValue("@p2", dateTime);
					oleDbCommand.Parameters.AddWithValue("@p3", maxRainfall);
					oleDbCommand.ExecuteNonQuery();
				}
				oleDbConnection.Close();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
	}

	/// <summary>
	/// Copies peak rainfall values for the given file names from the Index.mdb next to the first
	/// node's path into the tables behind ConnectionString. Each node's Text is matched to a radar
	/// product, and its Description is used as the table name. Failures within a product are
	/// appended to errors and the loop continues; a failure to open the connections ends the
	/// method.
	/// </summary>
	private void SyncMaxRainfallTable(List<TreeNode> productNodes, Dictionary<string, int>[] fileSets, StringBuilder errors)
	{
		if (productNodes.Count == 0)
		{
			return;
		}
		DateTime fileDate = DateTime.Now;
		string indexPath = productNodes[0].Tag.ToString();
		// The source index is the Index.mdb in the folder that holds the first node's Tag path.
		indexPath = Path.GetDirectoryName(indexPath) + "\\Index.mdb";
		OleDbConnection sourceConnection;
		OleDbConnection targetConnection;
		OleDbCommand sourceCommand;
		OleDbCommand targetCommand;
		try
		{
			sourceConnection = FormImport.OpenConnection(indexPath);
			targetConnection = FormImport.OpenWriteConnection(this.ConnectionString);
			sourceCommand = new OleDbCommand();
			sourceCommand.Connection = sourceConnection;
			targetCommand = new OleDbCommand();
			targetCommand.Connection = targetConnection;
		}
		catch (Exception ex)
		{
			errors.AppendLine(ex.Message);
			return;
		}
		this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3414"), productNodes.Count);
		for (int i = 0; i < productNodes.Count; i++)
		{
			try
			{
				if (fileSets[i] == null)
				{
					continue;
				}
				int count = fileSets[i].Count;
				if (count == 0)
				{
					continue;
				}
				int counter = 0;
				string tableName = productNodes[i].Text;
				this.MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3415"), tableName), count);
				// From here count holds the update interval, one hundredth of the file total,
				// rather than the file total.
				count /= 100;
				int index;
				for (index = 0; index < RadarDataManager.GetRadarProducts().Length; index++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tableName, RadarDataManager.GetRadarProducts()[index].Name))
					{
						tableName = RadarDataManager.GetRadarProducts()[index].Description;
						break;
					}
				}
				if (index >= RadarDataManager.GetRadarProducts().Length)
				{
					errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3416"), tableName));
					continue;
				}
				// From here index is reused as a running count of file keys for the progress
				// value.
				index = 0;
				foreach (string fileName in fileSets[i].Keys)
				{
					index++;
					if (!RadarDataManager.TryParseLocalFileDate(fileName, ref fileDate))
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3417"), fileName));
					}
					else
					{
						double maxRainfall;
						// A file name missing from the source index is given 0 as its peak.
						string sql = string.Format("Select [{1}] From [{0}] ", tableName, RadarDataManager.MaxRainfallColumn) + string.Format(" WHERE [{0}] = ?", "Name");
						sourceCommand.CommandText = sql;
						sourceCommand.Parameters.Clear();
						sourceCommand.Parameters.AddWithValue("@p1", fileName);
						using (OleDbDataReader oleDbDataReader = sourceCommand.ExecuteReader())
						{
							if (oleDbDataReader.Read())
							{
								maxRainfall = oleDbDataReader.GetDouble(0);
							}
							else
							{
								maxRainfall = 0.0;
							}
						}
						sql = string.Format("UPDATE [{0}] SET [{1}] = ? ", tableName, RadarDataManager.MaxRainfallColumn) + string.Format(" WHERE [{0}] = ?", "Name");
						targetCommand.CommandText = sql;
						targetCommand.Parameters.Clear();
						targetCommand.Parameters.AddWithValue("@p1", maxRainfall);
						targetCommand.Parameters.AddWithValue("@p2", fileName);
						// If the update touches no row, a new row is inserted with the date parsed
						// from the file name.
						if (targetCommand.ExecuteNonQuery() == 0)
						{
							sql = string.Format("INSERT INTO [{0}] ([{1}], [{2}], [{3}]) ", new object[]
							{
								tableName,
								"Name",
								RadarDataManager.DateColumn,
								RadarDataManager.MaxRainfallColumn
							}) + "VALUES (?, ?, ?)";
							targetCommand.CommandText = sql;
							targetCommand.Parameters.Clear();
							targetCommand.Parameters.AddWithValue("@p1", fileName);
							targetCommand.Parameters.AddWithValue("@p2", fileDate);
							targetCommand.Parameters.AddWithValue("@p3", maxRainfall);
							targetCommand.ExecuteNonQuery();
						}
						counter++;
						if (counter > count)
						{
							counter = 0;
							this.MainForm.SetRadarProgressValue(index);
						}
					}
				}
				this.MainForm.HideRadarProgress();
			}
			catch (Exception ex2)
			{
				errors.AppendLine(ex2.Message);
			}
			this.MainForm.Step(i);
		}
		if (sourceConnection != null)
		{
			sourceConnection.Close();
		}
		if (targetConnection != null)
		{
			targetConnection.Close();
		}
		this.MainForm.CloseBar();
	}

	/// <summary>
	/// Truncates the file before the first line that starts with the marker, and rewrites the file
	/// even when there is no marker. For example, the lines A, B, a marker line and C leave A and
	/// B.
	/// </summary>
	internal void StripVelocityVectorLines(string filePath)
	{
		string marker = "PCSWMM velocity vector";
		if (!File.Exists(filePath))
		{
			return;
		}
		try
		{
			string[] lines = AppHelpers.ReadTextLines(filePath);
			StringBuilder kept = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].StartsWith(marker))
				{
					break;
				}
				kept.AppendLine(lines[i]);
			}
			FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			StreamWriter streamWriter = AppHelpers.CreateStreamWriter(stream);
			// WriteLine after the kept text, which already ends in a line break, leaves an extra
			// empty line at the end.
			streamWriter.WriteLine(kept.ToString());
			streamWriter.Close();
			stream.Close();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Picks the date table for the current radar type and returns ReadMaxDate for it. For any
	/// other type the table name stays null.
	/// </summary>
	private DateTime GetRadarStartDate()
	{
		string tableName = null;
		switch (this.RadarType)
		{
		case RadarDataManager.TRadarType.NEXRAD:
			tableName = RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Description;
			break;
		case RadarDataManager.TRadarType.Grib2:
			tableName = GridHelper.GetProducts()[0].Description;
			break;
		case RadarDataManager.TRadarType.Grid:
			tableName = RadarRainfall.GetRadarProducts()[0].Description;
			break;
		}
		return this.ReadMaxDate(tableName);
	}
}
