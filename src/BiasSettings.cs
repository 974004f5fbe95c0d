/*
 * Turns the time series matched to the cells of one layer into output series on the polygons or
 * points of a source layer. Polygon output can also be bias-corrected against rain gages. Execute
 * is the entry point: a LayerSeriesMatcher pairs cells with source locations, then
 * ResolveSourceLayer finds the layer and its series file. The method then branches by shape type
 * into DistributeToPolygons or DistributeToPoints. The polygon path relies on LoadGageSeries,
 * which loads the series, optionally clips them with ClipSeriesToPeriod and builds a common time
 * axis. All of these read and write the main form's radarDataManager and this object's fields, so
 * BiasMode, the date range and the gage options must be set before Execute runs.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;


public class BiasSettings
{
	/// <summary>
	/// ModeOff, ModeRadar and ModeGage are the values BiasMode can hold. Some code compares against
	/// these constants and some against the literals 0, 1 and 2, so the numbers must not change.
	/// </summary>
	internal const int ModeOff = 0;

	internal const int ModeRadar = 1;

	internal const int ModeGage = 2;

	/// <summary>
	/// Name of the target layer that ResolveTargetLayer looks up in the map viewer.
	/// </summary>
	internal string LayerName;

	/// <summary>
	/// Its Type and DataUnits define the function that Execute gets or adds in the source layer's
	/// series file.
	/// </summary>
	internal FunctionType TargetFunction;

	/// <summary>
	/// Layer whose polygons or points receive the output series; the distribute methods look it up
	/// again by this name.
	/// </summary>
	internal string SourceLayerName;

	/// <summary>
	/// Passed to GetOrAddFunction as the path of the output function.
	/// </summary>
	internal string FilePath;

	internal int BiasMode;

	internal float Scale;

	internal string GageLayerName;

	internal int MinGageCount;

	/// <summary>
	/// When false, LoadGageSeries skips ClipSeriesToPeriod entirely, so StartTime and EndTime only
	/// matter for the radar range search in Execute.
	/// </summary>
	internal bool HasDateRange;

	internal DateTime StartTime;

	internal DateTime EndTime;

	internal float MinWeight;

	internal float MaxRatio;

	internal float Offset;

	/// <summary>
	/// In radar mode ClipSeriesToPeriod moves the window start back by this many hours and also
	/// requires each clipped series to span more than this many hours.
	/// </summary>
	internal int LagHours;

	internal bool IsEnabled;

	/// <summary>
	/// MaxGageCount and MinGageCount are passed to GetAverageRainfall in gage mode.
	/// </summary>
	internal int MaxGageCount;

	/// <summary>
	/// Set by Execute only for polygon output with a non-off mode and a rainfall match;
	/// DistributeToPolygons applies bias only when this is true.
	/// </summary>
	internal bool BiasApplied;

	/// <summary>
	/// Set true only after radar-mode gage validation succeeds; Execute clears it at the start of
	/// each run.
	/// </summary>
	internal bool DataLoaded;

	/// <summary>
	/// When true, each area's part shares are recomputed in proportion to their lengths so that
	/// they sum to one.
	/// </summary>
	internal bool NormalizeWeights;

	public BiasSettings()
	{
		this.BiasMode = 0;
		this.Scale = 1f;
		this.MinGageCount = 3;
		this.MinWeight = 0.5f;
		this.MaxRatio = 2.5f;
		this.Offset = 0f;
		this.LagHours = 3;
		this.IsEnabled = false;
		this.MaxGageCount = 5;
		this.NormalizeWeights = true;
		// The default window comes from the radar data manager when it has a shape file. Otherwise
		// it is the two days ending at the current whole hour, e.g. 14:37 gives 14:00 two days
		// back through 14:00 today, with HasDateRange false.
		FormMain formMain = AppContext.MainForm;
		if (formMain.radarDataManager.HasShapeFile())
		{
			this.StartTime = formMain.radarDataManager.StartDate;
			this.EndTime = formMain.radarDataManager.EndDate;
			this.HasDateRange = true;
		}
		else
		{
			DateTime now = DateTime.Now;
			this.EndTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			this.StartTime = this.EndTime.AddDays(-2.0);
			this.HasDateRange = false;
		}
		this.DataLoaded = false;
		this.BiasApplied = false;
	}

	public void Execute()
	{
		FormMain formMain = AppContext.MainForm;
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			// Each early return inside this try still passes through finally, which restores the
			// cursor and flushes the collected log.
			AppHelpers.ShowWaitCursor();
			LayerSeriesMatcher matcher = new LayerSeriesMatcher();
			// A failed match ends the run before any file or function is touched.
			if (!matcher.TryMatch(this))
			{
				return;
			}
			TGIS_LayerVector layerVector;
			FileType fileType;
			string text;
			if (!ResolveSourceLayer(SourceLayerName, out layerVector, out fileType, out text))
			{
				return;
			}
			// Both flags are cleared before branching, so values from an earlier run never carry
			// over.
			DataLoaded = false;
			BiasApplied = false;
			FunctionType functionType = fileType.GetOrAddFunction(FilePath, TargetFunction.Type, TargetFunction.DataUnits);
			// The file is marked changed before distribution, even when a later step returns
			// early.
			fileType.HasChanged = true;
			if (layerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
			{
				// Bias is applied only to polygon output, and only when the matcher reports
				// rainfall data.
				if (BiasMode != 0 && matcher.RainfallMode)
				{
					// BiasApplied is set before the gage layer lookup, so it stays true if that
					// lookup fails and the method returns.
					BiasApplied = true;
					TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, GageLayerName);
					if (tGIS_Layer == null)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3293"), MessageBoxIcon.Hand);
						return;
					}
					if (BiasMode == 1)
					{
						// With no date range, the window is derived from the series of cells that
						// contain a gage centroid. Now and now minus 24 hours start out inverted,
						// which marks that no series has been seen yet.
						if (!HasDateRange)
						{
							DateTime rhs = DateTime.Now;
							DateTime rhs2 = rhs.AddHours(-24.0);
							TGIS_LayerVector rainGage = (TGIS_LayerVector)tGIS_Layer;
							List<long> list = AppHelpers.GetAllShapeIds(rainGage);
							Dictionary<long, int> dictionary = new Dictionary<long, int>();
							for (int i = 0; i < list.Count; i++)
							{
								TGIS_Shape shape = rainGage.GetShape(list[i]);
								TGIS_Point centroid = shape.Centroid();
								// The gage's centroid is mapped to the cell containing it; only
								// the first gage found in each cell is kept.
								shape = AppHelpers.FindShapeAtPoint(matcher._layer, centroid);
								if (shape != null && !dictionary.ContainsKey(shape.Uid))
								{
									dictionary.Add(shape.Uid, i);
								}
							}
							for (int j = 0; j < matcher.Matches.Count; j++)
							{
								if (dictionary.ContainsKey(matcher.Matches[j].ShapeUid) && matcher.Matches[j].LocationIndex >= 0)
								{
									TimeSeriesType timeSeriesType = matcher.SourceFunction.Locations[matcher.Matches[j].LocationIndex];
									if (!timeSeriesType.IsLoaded)
									{
										timeSeriesType.EnsureLoaded();
									}
									if (timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
									{
										int num = timeSeriesType.Time.Length - 1;
										// Start still after end means this is the first series
										// found, so its span seeds the range. Later series only
										// widen it: 01:00–05:00 then 00:00–04:00 gives
										// 00:00–05:00.
										if (rhs > rhs2)
										{
											rhs = timeSeriesType.Time[0];
											rhs2 = timeSeriesType.Time[num];
											continue;
										}
										if (rhs > timeSeriesType.Time[0])
										{
											rhs = timeSeriesType.Time[0];
										}
										if (rhs2 < timeSeriesType.Time[num])
										{
											rhs2 = timeSeriesType.Time[num];
										}
									}
								}
							}
							// When no gage cell had data, the range stays inverted and StartTime
							// and EndTime keep their values. HasDateRange is not changed either
							// way.
							if (rhs2 > rhs)
							{
								StartTime = rhs;
								EndTime = rhs2;
							}
						}
						if (!formMain.radarDataManager.ValidateGages(this, false))
						{
							formMain.HideRadarWait();
							formMain.WriteLogMessage(formMain.radarDataManager.GetLogText(), AppConstants.ApplicationTitle);
							return;
						}
						DataLoaded = true;
					}
					else
					{
						string message;
						// BiasMode values other than 1 and 2 reach this branch but do nothing
						// here.
						if (BiasMode == 2 && !formMain.radarDataManager.TryPrepareRainGage(tGIS_Layer, false, out message))
						{
							FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
							return;
						}
					}
				}
				// Polygon output is distributed even when bias is off or not applicable; bias then
				// stays at 1.
				DistributeToPolygons(matcher, functionType, stringBuilder);
			}
			else if (layerVector.DefaultShapeType == TGIS_ShapeType.Point)
			{
				DistributeToPoints(matcher, functionType, text, stringBuilder);
			}
			// Shape types other than polygon and point produce no series, but the file node is
			// still added and the view refreshed.
			formMain.Graph.AddFileNode(formMain.Graph.fileTree, fileType, true);
			formMain.Graph.RefreshView(true);
		}
		catch (Exception e2)
		{
			// Any exception is logged rather than shown. Partial output written before the failure
			// stays in the function.
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(e2));
		}
		finally
		{
			AppHelpers.ResetCursor();
			if (stringBuilder.Length > 0)
			{
				formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
				stringBuilder.Length = 0;
			}
		}
	}

	/// <summary>
	/// Builds one series per polygon of the source layer. Each value is the share-weighted sum of
	/// the matched cell series. In radar mode it is multiplied by a per-step bias factor; in gage
	/// mode all areas are rescaled so their area-weighted mean equals the gage average.
	/// </summary>
	private void DistributeToPolygons(LayerSeriesMatcher matcher, FunctionType targetFunction, StringBuilder log)
	{
		FormMain formMain = AppContext.MainForm;
		List<AreaBasedShape> areas = new List<AreaBasedShape>();
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(SourceLayerName);
		Dictionary<long, int> usedCells = new Dictionary<long, int>();
		List<GageEntry> usedEntries = new List<GageEntry>();
		// The source layer's shapes are loaded into area entries; a failure ends the method
		// without a message here.
		if (!formMain.radarDataManager.LoadGages(layer, areas, true))
		{
			return;
		}
		// Area uids must run 1, 2, …, n in list order; e.g. uids 1, 2 and 4 fail at the third
		// entry and stop distribution.
		for (int i = 0; i < areas.Count; i++)
		{
			if (areas[i].Uid - 1L != i)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3332"), layer.Name), MessageBoxIcon.Hand);
				return;
			}
		}
		// Fills each area's Parts with the cells it overlaps, giving each part a ShapeUid, a
		// Length and a Share.
		if (!RadarRainfall.CalculateAreaWeights(matcher._layer, layer, areas, null, log))
		{
			return;
		}
		if (NormalizeWeights)
		{
			// Example: part lengths 3 and 1 give shares 0.75 and 0.25. An area whose lengths total
			// zero keeps the shares computed earlier.
			for (int i = 0; i < areas.Count; i++)
			{
				double total = 0.0;
				for (int j = 0; j < areas[i].Parts.Count; j++)
				{
					total += areas[i].Parts[j].Length;
				}
				if (total > 0.0)
				{
					for (int j = 0; j < areas[i].Parts.Count; j++)
					{
						areas[i].Parts[j].Share = areas[i].Parts[j].Length / total;
					}
				}
			}
		}
		// Collects every cell any area touches and warns when an area's shares sum to more than
		// 0.01 away from one, or when no cell touches it.
		for (int i = 0; i < areas.Count; i++)
		{
			double coverage = 0.0;
			for (int j = 0; j < areas[i].Parts.Count; j++)
			{
				if (!usedCells.ContainsKey(areas[i].Parts[j].ShapeUid))
				{
					usedCells.Add(areas[i].Parts[j].ShapeUid, j);
				}
				coverage += areas[i].Parts[j].Share;
			}
			if (areas[i].Parts != null && areas[i].Parts.Count != 0)
			{
				if (Math.Abs(coverage - 1.0) > 0.01 && log != null)
				{
					log.AppendLine(string.Format("{0} is not wholy covered by shapes in {1} layer.", areas[i].Name, matcher._layer.Name));
				}
			}
			else if (log != null)
			{
				log.AppendLine(string.Format("{0} is not covered by any shapes in {1} layer.", areas[i].Name, matcher._layer.Name));
			}
		}
		// With no covered area there is nothing to compute, and the method returns silently.
		if (usedCells.Count == 0)
		{
			return;
		}
		FunctionType radarFunction;
		TimeSeriesType series;
		// In radar mode, the cell under each radar record is also marked as used and stored as
		// LastShapeId, so that cell's series gets loaded too.
		if (BiasApplied && BiasMode == ModeRadar)
		{
			radarFunction = formMain.radarDataManager.ExportFileType.Fns[0];
			for (int i = 0; i < formMain.radarDataManager.RadarRecords.Count; i++)
			{
				series = radarFunction.Locations[formMain.radarDataManager.RadarRecords[i].Row];
				TGIS_Shape cell = AppHelpers.FindShapeAtPoint(matcher._layer, formMain.radarDataManager.RadarRecords[i].Location);
				if (cell == null)
				{
					log.AppendLine(string.Format("Point '{0}' is not covered by any radar cells.", series.ID));
				}
				else
				{
					if (!usedCells.ContainsKey(cell.Uid))
					{
						usedCells.Add(cell.Uid, i);
					}
					formMain.radarDataManager.RadarRecords[i].LastShapeId = cell.Uid;
				}
			}
		}
		// Only matched entries whose cell is used are loaded; all other matches are ignored.
		for (int i = 0; i < matcher.Matches.Count; i++)
		{
			if (usedCells.ContainsKey(matcher.Matches[i].ShapeUid))
			{
				usedEntries.Add(matcher.Matches[i]);
			}
		}
		TimeSeriesType timeBase;
		// On failure the log is written out immediately and cleared, so Execute's finally does not
		// write it again.
		if (!LoadGageSeries(matcher, usedEntries, log, out timeBase))
		{
			if (log.Length > 0)
			{
				formMain.WriteLogMessage(log.ToString(), AppConstants.ApplicationTitle);
				log.Length = 0;
			}
			return;
		}
		// The map is rebuilt from cell uid to position in usedEntries. Add throws on a repeated
		// ShapeUid, and Execute's catch then logs the exception.
		usedCells.Clear();
		for (int i = 0; i < usedEntries.Count; i++)
		{
			usedCells.Add(usedEntries[i].ShapeUid, i);
		}
		int index;
		// Each radar record's export series is overwritten with the loaded series of the cell
		// containing it.
		if (BiasApplied && BiasMode == ModeRadar)
		{
			radarFunction = formMain.radarDataManager.ExportFileType.Fns[0];
			for (int i = 0; i < formMain.radarDataManager.RadarRecords.Count; i++)
			{
				// A record whose cell has no entry gets no series copied.
				if (usedCells.TryGetValue(formMain.radarDataManager.RadarRecords[i].LastShapeId, out index))
				{
					TimeSeriesType source = usedEntries[index].Series;
					series = radarFunction.Locations[formMain.radarDataManager.RadarRecords[i].Row];
					series.CopyDataFrom(source);
				}
			}
		}
		// Every area gets a zero-filled series on the combined time axis. Its Uid is replaced by
		// the series index, so from here on Uid indexes targetFunction.Locations, not shapes.
		for (int i = 0; i < areas.Count; i++)
		{
			series = targetFunction.GetOrAddLocation(areas[i].Name);
			series.Time = new DateTime[timeBase.Time.Length];
			Array.Copy(timeBase.Time, series.Time, series.Time.Length);
			series.Value = new float[series.Time.Length];
			series.IsLoaded = true;
			areas[i].Uid = series.Index;
		}
		StringBuilder report = new StringBuilder();
		// Ratio is each area's fraction of the total area, e.g. areas 30 and 10 give 0.75 and
		// 0.25; the gage-mode rescaling uses it.
		if (BiasApplied && BiasMode == ModeGage)
		{
			double totalArea = 0.0;
			for (int i = 0; i < areas.Count; i++)
			{
				totalArea += areas[i].ShapeArea;
			}
			for (int i = 0; i < areas.Count; i++)
			{
				areas[i].Ratio = areas[i].ShapeArea / totalArea;
			}
			report.AppendLine("Time \t# Raingage Used\tBase Avg. Rainfall (mm/hr)\tArea-weighted Hyetograph Rainfall (mm/hr)\tDifference");
		}
		else if (BiasApplied && BiasMode == ModeRadar)
		{
			report.AppendLine("Time \t# valid Raingage\t  Bias  \tBias source");
		}
		string biasLogPath = null;
		if (BiasApplied && BiasMode == ModeRadar)
		{
			// Per-step bias details go to a temp file as they are produced; after the loop they
			// are merged into the report.
			biasLogPath = Path.GetTempFileName();
		}
		string separator = "---------------------------------------------------------------------------------------------------------\r\n";
		StringBuilder biasLog = new StringBuilder();
		string text = string.Format(Localizer2.GetLocalizedString("1948"), targetFunction.Type);
		formMain.SetProgressBar(text, timeBase.Time.Length);
		for (int t = 0; t < timeBase.Time.Length; t++)
		{
			double bias;
			if (BiasApplied && BiasMode == ModeRadar)
			{
				// The detail buffer is reset each step, so the file gets only that step's text.
				// The factor's description comes back in text and becomes the report row.
				biasLog.Length = 0;
				bool hasAverage = AppContext.MainForm.radarDataManager.ComputeMovingAverageBias(this, null, timeBase.Time[t], biasLog);
				bias = AppContext.MainForm.radarDataManager.ComputeBiasFactor(this, timeBase.Time[t], hasAverage, biasLog, out text);
				report.AppendLine(timeBase.Time[t].ToString("MM/dd/yyyy HH:mm") + "\t" + text);
				if (biasLogPath != null)
				{
					File.AppendAllText(biasLogPath, separator + "Bias calculation report: \t" + timeBase.Time[t].ToString("MM/dd/yyyy HH:mm") + "\r\n" + separator + "\r\n" + biasLog.ToString());
				}
			}
			else
			{
				bias = 1.0;
			}
			for (int i = 0; i < areas.Count; i++)
			{
				if (areas[i].Parts.Count != 0)
				{
					series = targetFunction.Locations[(int)areas[i].Uid];
					double sum = 0.0;
					for (int j = 0; j < areas[i].Parts.Count; j++)
					{
						// A part whose cell has no entry adds no rainfall.
						TimeSeriesType gage = usedCells.TryGetValue(areas[i].Parts[j].ShapeUid, out index) ? usedEntries[index].Series : null;
						if (gage != null && gage.Value != null)
						{
							sum += areas[i].Parts[j].Share * gage.Value[t];
						}
					}
					// Example: shares 0.75 and 0.25 with cell values 4 and 8 give 5. A bias of 1.2
					// makes that 6, rounded to three decimals.
					series.Value[t] = (float)Math.Round(sum * bias, 3);
				}
			}
			float average;
			int gageCount;
			// Gage mode scales every area by the gage average divided by the area-weighted mean.
			// E.g. average 6 over mean 4 gives 1.5, so 5 becomes 7.5. No scaling is done when the
			// mean is zero or no average is available.
			if (BiasApplied && BiasMode == ModeGage && formMain.radarDataManager.GetAverageRainfall(timeBase.Time[t], MaxGageCount, MinGageCount, out average, out gageCount))
			{
				double weighted = 0.0;
				for (int i = 0; i < areas.Count; i++)
				{
					series = targetFunction.Locations[(int)areas[i].Uid];
					weighted += series.Value[t] * areas[i].Ratio;
				}
				if (weighted != 0.0)
				{
					float factor = (float)(average / weighted);
					for (int i = 0; i < areas.Count; i++)
					{
						series = targetFunction.Locations[(int)areas[i].Uid];
						series.Value[t] = series.Value[t] * factor;
					}
					report.AppendLine(timeBase.Time[t].ToString("MM/dd/yyyy HH:mm") + "\t" + gageCount.ToString() + "\t" + average.ToString() + "\t" + weighted.ToString() + "\t" + factor.ToString());
				}
			}
			formMain.Step(t + 1);
		}
		formMain.CloseBar();
		if (report.Length > 0)
		{
			// In radar mode the report and the per-step details are combined into a new temp file.
			// The detail file is then deleted, and a failed delete is ignored.
			if (biasLogPath != null && File.Exists(biasLogPath))
			{
				string reportPath = Path.GetTempFileName();
				File.WriteAllText(reportPath, separator + Localizer2.GetLocalizedString("321") + "\r\n" + separator + report.ToString() + "\r\n" + separator + Localizer2.GetLocalizedString("474") + "\r\n" + separator + "\r\n");
				File.AppendAllText(reportPath, File.ReadAllText(biasLogPath));
				try
				{
					File.Delete(biasLogPath);
				}
				catch
				{
				}
				biasLogPath = reportPath;
			}
			// Only that combined file can be opened, in a text editor and when the user answers
			// yes; otherwise, including all gage-mode runs, the report goes to the log window.
			if (biasLogPath != null && File.Exists(biasLogPath) && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8815"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				AppHelpers.OpenPathWithArguments("notepad.exe", biasLogPath);
			}
			else
			{
				formMain.WriteLogMessage(report.ToString(), "Report");
			}
			report.Length = 0;
		}
	}

	/// <summary>
	/// Trims each loaded series to the configured window, widened back by LagHours in radar mode. A
	/// series whose overlap with the window is not longer than the minimum span is only reported.
	/// Null entries are skipped; the callers only store series with a non-empty Time array.
	/// </summary>
	private void ClipSeriesToPeriod(LayerSeriesMatcher matcher, TimeSeriesType[] seriesArray, StringBuilder log)
	{
		string text = null;
		FormMain formMain = AppContext.MainForm;
		bool proceed = this.HasDateRange;
		if (proceed)
		{
			DateTime dateTime = this.StartTime;
			DateTime dateTime2 = this.EndTime;
			bool flag = this.BiasMode == 1;
			double num;
			if (flag)
			{
				// Example: LagHours 3 with a 10:00–20:00 window searches 07:00–20:00. A series
				// covering 18:00–22:00 overlaps for 2 hours, which is not more than 3, so it is
				// logged and left unclipped.
				dateTime = dateTime.AddHours((double)(-(double)this.LagHours));
				num = (double)this.LagHours;
			}
			else
			{
				num = 0.0;
			}
			// The progress total is the source function's location count, which equals the array
			// length built in LoadGageSeries.
			formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("6385"), matcher.SourceFunction.Type), matcher.SourceFunction.Locations.Count);
			for (int i = 0; i < seriesArray.Length; i++)
			{
				TimeSeriesType timeSeriesType = seriesArray[i];
				proceed = (timeSeriesType != null);
				if (proceed)
				{
					DateTime t = timeSeriesType.Time[0];
					DateTime t2 = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
					bool flag2 = dateTime > t;
					if (flag2)
					{
						t = dateTime;
					}
					bool flag3 = t2 > dateTime2;
					if (flag3)
					{
						t2 = dateTime2;
					}
					bool flag4 = (t2 - t).TotalHours > num;
					if (flag4)
					{
						int num2 = timeSeriesType.BinarySearchIndex(dateTime, 0, timeSeriesType.Time.Length);
						// The end search starts one before the start index, so the clip needs the
						// end index to land strictly after the start.
						int num3 = timeSeriesType.BinarySearchIndex(dateTime2, num2 - 1, timeSeriesType.Time.Length);
						bool flag5 = num3 > num2;
						if (flag5)
						{
							timeSeriesType.ClipToPeriod(num2, num3, dateTime, dateTime2, true, true);
						}
						else
						{
							bool flag6 = text == null;
							if (flag6)
							{
								text = "    " + Localizer2.GetLocalizedString("6081");
							}
							// The message shows the configured StartTime and EndTime, not the
							// lag-shifted start. Any such line added here makes LoadGageSeries
							// fail.
							log.AppendLine(string.Format(text, timeSeriesType.ID, this.StartTime, this.EndTime));
						}
					}
					else
					{
						bool flag7 = text == null;
						if (flag7)
						{
							text = "    " + Localizer2.GetLocalizedString("6081");
						}
						log.AppendLine(string.Format(text, timeSeriesType.ID, this.StartTime, this.EndTime));
					}
					formMain.SetRadarProgressValue(i + 1);
				}
			}
			formMain.HideRadarProgress();
		}
	}

	/// <summary>
	/// Loads the series behind the given entries, at most once per source location. It clips them
	/// when a date range is set and merges them onto one time axis. Any problem message fails the
	/// whole call, leaves combined null and appends the messages to log.
	/// </summary>
	private bool LoadGageSeries(LayerSeriesMatcher matcher, List<GageEntry> entries, StringBuilder log, out TimeSeriesType combined)
	{
		string text = null;
		FormMain formMain = AppContext.MainForm;
		combined = null;
		// Indexed by source location, so entries sharing a location share one loaded series.
		TimeSeriesType[] array = new TimeSeriesType[matcher.SourceFunction.Locations.Count];
		StringBuilder stringBuilder = new StringBuilder();
		formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("6385"), matcher.SourceFunction.Type), entries.Count);
		// Progress is updated every count/100 + 1 entries, e.g. every third entry for 250 entries
		// and every entry below 100.
		int num = entries.Count / 100;
		int num2 = 0;
		for (int i = 0; i < entries.Count; i++)
		{
			int index = entries[i].LocationIndex;
			num2++;
			bool flag = num2 > num;
			if (flag)
			{
				num2 = 0;
				formMain.SetRadarProgressValue(i + 1);
			}
			bool flag2 = index >= 0 && index < array.Length;
			if (flag2)
			{
				bool flag3 = array[index] == null;
				if (flag3)
				{
					TimeSeriesType timeSeriesType = matcher.SourceFunction.Locations[index];
					bool flag4 = !timeSeriesType.IsLoaded;
					if (flag4)
					{
						timeSeriesType.EnsureLoaded();
					}
					bool flag5 = timeSeriesType.Time != null && timeSeriesType.Time.Length != 0;
					if (flag5)
					{
						// The loaded data goes into a new TimeSeriesType object, so later clipping
						// acts on that object rather than on the source function's location.
						TimeSeriesType timeSeriesType2 = new TimeSeriesType();
						timeSeriesType2.ID = timeSeriesType.ID;
						timeSeriesType2.CopyDataFrom(timeSeriesType);
						array[index] = timeSeriesType2;
					}
					else
					{
						bool flag6 = text == null;
						if (flag6)
						{
							text = "    " + Localizer2.GetLocalizedString("1947");
						}
						stringBuilder.AppendLine(string.Format(text, timeSeriesType.ID));
					}
				}
			}
			else
			{
				// An entry without a valid location index is reported only if it carries an error
				// message; otherwise it is skipped and its Series stays null.
				bool flag7 = !string.IsNullOrEmpty(entries[i].ErrorMessage);
				if (flag7)
				{
					stringBuilder.AppendLine(entries[i].ErrorMessage);
				}
			}
		}
		formMain.HideRadarProgress();
		bool hasDateRange = this.HasDateRange;
		if (hasDateRange)
		{
			this.ClipSeriesToPeriod(matcher, array, stringBuilder);
		}
		bool flag8 = stringBuilder.Length > 0;
		bool result;
		if (flag8)
		{
			log.AppendLine(stringBuilder.ToString());
			result = false;
		}
		else
		{
			List<TimeSeriesType> list = new List<TimeSeriesType>();
			for (int j = 0; j < array.Length; j++)
			{
				bool flag9 = array[j] != null;
				if (flag9)
				{
					list.Add(array[j]);
				}
			}
			// The combined series takes every time step found across the loaded series, then
			// accumulates each series' rainfall onto it. Only its Time array is read afterwards,
			// as the output time base.
			List<DateTime> list2 = GridHelper.GetAllTimeSteps(list);
			combined = new TimeSeriesType();
			combined.Time = list2.ToArray();
			for (int k = 0; k < list.Count; k++)
			{
				GigaChart.AccumulateRainfallSeries(list[k], 0, combined, matcher.SourceFunction, true);
			}
			// Entries get their series only on success, and entries with the same location receive
			// the same object.
			for (int l = 0; l < entries.Count; l++)
			{
				bool flag10 = entries[l].LocationIndex >= 0;
				if (flag10)
				{
					entries[l].Series = array[entries[l].LocationIndex];
				}
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Gives each point of the source layer the series of the cell containing it, named by the
	/// point's id field. Unlike the polygon path, there is no clipping, weighting or bias.
	/// </summary>
	private void DistributeToPoints(LayerSeriesMatcher matcher, FunctionType targetFunction, string idField, StringBuilder log)
	{
		FormMain formMain = AppContext.MainForm;
		Dictionary<long, int> usedCells = new Dictionary<long, int>();
		List<GageEntry> usedEntries = new List<GageEntry>();
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(SourceLayerName);
		string missingIdText = null;
		string duplicateIdText = null;
		string noDataText = null;
		Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		List<long> uids = AppHelpers.GetAllShapeIds(layer);
		List<MapLabel> labels = new List<MapLabel>();
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(uids[i]);
			shape = shape.MakeEditable();
			string id = AppHelpers.GetShapeFieldString(shape, idField);
			// Points with an empty id or an id already seen (compared case-insensitively) are
			// logged and skipped. Only the first point with a given id is used.
			if (string.IsNullOrEmpty(id))
			{
				if (missingIdText == null)
				{
					missingIdText = "    " + Localizer2.GetLocalizedString("1952");
				}
				log.AppendLine(string.Format(missingIdText, shape.Uid));
			}
			else if (ids.ContainsKey(id))
			{
				if (duplicateIdText == null)
				{
					duplicateIdText = "    " + Localizer2.GetLocalizedString("1953");
				}
				log.AppendLine(string.Format(duplicateIdText, id, shape.Uid));
			}
			else
			{
				ids.Add(id, i);
				MapLabel label = new MapLabel(id, shape.Centroid());
				shape = AppHelpers.FindShapeAtPoint(matcher._layer, label.Location);
				if (shape == null)
				{
					log.AppendLine(string.Format("Point '{0}' is not covered by any polygon in {1} layer.", label.Text, matcher._layer.Name));
				}
				else
				{
					if (!usedCells.ContainsKey(shape.Uid))
					{
						usedCells.Add(shape.Uid, i);
					}
					label.LastShapeId = shape.Uid;
					labels.Add(label);
				}
			}
		}
		// With no point inside any cell, the user is shown an error and nothing is written.
		if (labels.Count == 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1883"), SourceLayerName), MessageBoxIcon.Hand);
			return;
		}
		for (int i = 0; i < matcher.Matches.Count; i++)
		{
			if (usedCells.ContainsKey(matcher.Matches[i].ShapeUid))
			{
				usedEntries.Add(matcher.Matches[i]);
			}
		}
		FunctionType sourceFunction = matcher.SourceFunction;
		formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("6385"), sourceFunction.Type), usedEntries.Count);
		for (int i = 0; i < usedEntries.Count; i++)
		{
			if (usedEntries[i].LocationIndex >= 0)
			{
				// Entries point at the source function's own location series here; LoadGageSeries
				// instead stores a new object.
				TimeSeriesType series = sourceFunction.Locations[usedEntries[i].LocationIndex];
				if (!series.IsLoaded)
				{
					series.EnsureLoaded();
				}
				if (series.Time != null && series.Time.Length != 0)
				{
					usedEntries[i].Series = series;
					formMain.SetRadarProgressValue(i + 1);
				}
				else
				{
					if (noDataText == null)
					{
						noDataText = "    " + Localizer2.GetLocalizedString("1947");
					}
					// An empty series is not logged now; its message is kept on the entry and
					// logged for each point that falls in its cell.
					usedEntries[i].ErrorMessage = string.Format(noDataText, series.ID);
				}
			}
		}
		formMain.HideRadarProgress();
		usedCells.Clear();
		for (int i = 0; i < usedEntries.Count; i++)
		{
			usedCells.Add(usedEntries[i].ShapeUid, i);
		}
		for (int i = 0; i < labels.Count; i++)
		{
			int index;
			if (usedCells.TryGetValue(labels[i].LastShapeId, out index))
			{
				if (usedEntries[index].Series == null)
				{
					if (usedEntries[index].ErrorMessage != null)
					{
						log.AppendLine(usedEntries[index].ErrorMessage);
					}
				}
				else
				{
					// The target location is found or created by the point's id, and the cell's
					// data is copied into it.
					TimeSeriesType target = targetFunction.GetOrAddLocation(labels[i].Text);
					TimeSeriesType source = usedEntries[index].Series;
					target.CopyDataFrom(source);
					formMain.Step(i + 1);
				}
			}
		}
	}

	/// <summary>
	/// Finds the target layer and the attribute field that links its shapes to series. It shows an
	/// error and returns false when the layer or TargetFunction is missing or no field can be
	/// resolved.
	/// </summary>
	internal bool ResolveTargetLayer(out TGIS_LayerVector layer, out string idField)
	{
		FormMain formMain = AppContext.MainForm;
		idField = null;
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(this.LayerName);
		bool flag = layer == null;
		bool result;
		if (flag)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6089"), this.LayerName), MessageBoxIcon.Hand);
			result = false;
		}
		else
		{
			bool flag2 = this.TargetFunction == null;
			if (flag2)
			{
				// The message lists the layer's file name with each supported series extension
				// appended.
				string value = string.Format(Localizer2.GetLocalizedString("2129"), this.LayerName);
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine(value);
				stringBuilder.AppendLine();
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(layer.Path);
				for (int i = 0; i < FileType.SupportExt.Length; i++)
				{
					stringBuilder.AppendLine(fileNameWithoutExtension + FileType.SupportExt[i]);
				}
				value = stringBuilder.ToString();
				stringBuilder.Length = 0;
				FormMessage.ShowTextWithIcon(value, MessageBoxIcon.Hand);
				result = false;
			}
			else
			{
				// For SWMM or EPANET output files matching the main form's path, ignoring case and
				// surrounding spaces, on a known layer, the "Name" field is used. Otherwise
				// LinkGroup resolves the field for the function's category.
				bool flag4 = (formMain.IsSwmmEngine() || formMain.IsEpanetEngine()) && this.TargetFunction.TSFile.IsOutput && formMain.IsKnownLayerName(layer.Name) && AppHelpers.EqualsIgnoreCaseTrimmed(this.TargetFunction.TSFile.FilePath, formMain.gclass1_0.string_110);
				if (flag4)
				{
					idField = "Name";
				}
				else
				{
					LinkGroup linkGroup = new LinkGroup(layer, null, TargetFunction.Category);
					bool flag5 = !linkGroup.ResolveFieldName();
					if (flag5)
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2647"), layer.Caption), MessageBoxIcon.Hand);
						result = false;
						return result;
					}
					idField = linkGroup.FieldName;
				}
				bool flag6 = this.TargetFunction.TSFile.Format == FileFormat.const_2;
				if (flag6)
				{
					// The result of IsFileReady is not checked; the method still returns true.
					formMain.Graph.IsFileReady(this.TargetFunction.TSFile);
				}
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Finds the source layer, its id field and its series file. When no file is registered for the
	/// layer, a new one is created next to it with the .tsb extension, e.g. cells.shp gives
	/// cells.tsb, marked changed and registered with the context.
	/// </summary>
	private bool ResolveSourceLayer(string layerName, out TGIS_LayerVector layer, out FileType fileType, out string idField)
	{
		fileType = null;
		idField = null;
		FormMain formMain = AppContext.MainForm;
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
		bool flag = layer == null;
		bool result;
		if (flag)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6089"), layerName), MessageBoxIcon.Hand);
			result = false;
		}
		else
		{
			bool flag2 = !RadarDataManager.TryFindIdField(layer, out idField);
			if (flag2)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2647"), layerName), MessageBoxIcon.Hand);
				result = false;
			}
			else
			{
				bool flag3 = !formMain.TryGetFileType(layer, out fileType);
				if (flag3)
				{
					string extension = Path.ChangeExtension(layer.Path, ".tsb");
					fileType = FileType.FromPath(extension);
					fileType.Format = FileFormat.const_0;
					fileType.HasChanged = true;
					fileType.tgis_LayerVector_0 = layer;
					formMain.GetContext().ReplaceFile(fileType);
					result = true;
				}
				else
				{
					bool flag4 = fileType.Format == FileFormat.const_2;
					if (flag4)
					{
						formMain.Graph.IsFileReady(fileType);
					}
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Stores the range in ascending order, e.g. 12:00 to 08:00 is stored as 08:00 to 12:00. It
	/// does not change HasDateRange.
	/// </summary>
	internal void SetDateRange(TimeRange range)
	{
		bool flag = range.EndTime > range.StartTime;
		if (flag)
		{
			this.StartTime = range.StartTime;
			this.EndTime = range.EndTime;
		}
		else
		{
			this.StartTime = range.EndTime;
			this.EndTime = range.StartTime;
		}
	}
}
/// <summary>
/// Pairs a matched cell uid with a source location index. Series and ErrorMessage are filled during
/// loading.
/// </summary>
internal class GageEntry
{
	internal string Label;

	internal long ShapeUid;

	internal int LocationIndex;

	internal TimeSeriesType Series;

	internal string ErrorMessage;

	internal GageEntry()
	{
		// Minus one marks an entry with no source location; the loaders skip such entries.
		this.LocationIndex = -1;
	}
}
