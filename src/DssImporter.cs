/*
 * Moves time series between HEC-DSS files and the application's FileType model in both directions.
 * On import, OpenDssFile reads the catalog, shows FormDSSTable, and after OK files each entry of
 * ExportItems under the FileType; ImportSeriesFromDss later reads one filed series' values. On
 * export, ExportSeries checks each series' time step into ExportItems, lets FormExportDSS review
 * them, then writes each with a DssWriter. Both dialogs get this importer, so FilePath and
 * ExportItems are state they share with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Hec.Dss;
using PCSWMM;
using System.Linq;
using Utility = PCSWMM.Utility;

public class DssImporter
{
	/// <summary>
	/// Holds the DSS file of the current operation: the catalog source on import, the file
	/// WriteItem opens on export, and the file last read by ImportSeriesFromDss.
	/// </summary>
	public string FilePath;
	private FormMain formMain;
	public IList<DssPathCondensed> CatalogPaths;
	/// <summary>
	/// Holds the chosen catalog entries on import and the series that passed step checks on export.
	/// </summary>
	public List<DssExportItem> ExportItems;
	public DssImporter(FormMain mainForm)
	{
		formMain = mainForm;
		ExportItems = new List<DssExportItem>();
	}
	/// <summary>
	/// Opens the file only long enough to read its condensed catalog paths; exceptions go to an
	/// error dialog instead of being thrown, so callers test CatalogPaths.
	/// </summary>
	private void LoadCatalog()
	{
		try
		{
			using (DssReader dssReader = new DssReader(FilePath))
			{
				var dssPathCollection = dssReader.GetCatalog(false);
				CatalogPaths = dssPathCollection.CondensedPaths;
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}
	/// <summary>
	/// An empty path or missing file returns false with no message; an empty or unreadable catalog
	/// shows a message and also returns false.
	/// </summary>
	public bool OpenDssFile(string filePath, FileType fileType)
	{
		try
		{
			if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				FilePath = filePath;
				LoadCatalog();
				if (CatalogPaths != null && CatalogPaths.Count != 0)
				{
					return ShowImportDialog(fileType);
				}
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5441"), MessageBoxIcon.Hand);
				return false;
			}
			return false;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		return false;
	}
	/// <summary>
	/// Messages are written to the main form's log in finally, so every exit path reports them;
	/// with no main form they are dropped.
	/// </summary>
	public bool ExportSeries(FileType fileType, string filePath)
	{
		StringBuilder messages = new StringBuilder();
		try
		{
			if (fileType != null && !string.IsNullOrEmpty(filePath))
			{
				FilePath = filePath;
				CollectExportItems(fileType, messages);
				if (ExportItems.Count == 0)
				{
					messages.AppendLine(Localizer2.GetLocalizedString("5470"));
					return false;
				}
				FormExportDSS formExportDss = new FormExportDSS(formMain, this);
				if (formMain == null)
				{
					formExportDss.ShowInTaskbar = true;
					formExportDss.TopMost = true;
					formExportDss.StartPosition = FormStartPosition.CenterScreen;
				}
				DialogResult dialogResult = formExportDss.ShowDialog();
				formExportDss.Dispose();
				// Returns true once every item has gone to WriteItem; a failed write only adds log
				// lines.
				if (dialogResult == DialogResult.OK && ExportItems.Count != 0)
				{
					for (int i = 0; i < ExportItems.Count; i++)
					{
						WriteItem(ExportItems[i], messages);
					}
					return true;
				}
				return false;
			}
			messages.AppendLine(Localizer2.GetLocalizedString("5468"));
			return false;
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (messages.Length > 0 && formMain != null)
			{
				formMain.WriteLogMessage(messages.ToString(), AppConstants.ApplicationTitle);
			}
		}
		return false;
	}
	/// <summary>
	/// Filing stops at the first item AddCatalogItem rejects, leaving the items before it already
	/// filed.
	/// </summary>
	private bool ShowImportDialog(FileType fileType)
	{
		try
		{
			if (CatalogPaths.Count == 0)
			{
				return false;
			}
			FormDSSTable formDSSTable = new FormDSSTable(formMain, this);
			formDSSTable.ShowInTaskbar = true;
			if (formMain == null)
			{
				formDSSTable.TopMost = true;
				formDSSTable.StartPosition = FormStartPosition.CenterScreen;
			}
			DialogResult dialogResult = formDSSTable.ShowDialog();
			formDSSTable.Dispose();
			if (dialogResult == DialogResult.OK && ExportItems.Count != 0)
			{
				for (int i = 0; i < ExportItems.Count; i++)
				{
					if (!AddCatalogItem(fileType, ExportItems[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		return false;
	}
	/// <summary>
	/// Files the DSS path under a function found or created with "?" as units and clears IsLoaded;
	/// ImportSeriesFromDss later reads the data and refiles the series under the units the file
	/// reports.
	/// </summary>
	private bool AddCatalogItem(FileType fileType, DssExportItem item)
	{
		try
		{
			string category = item.Category;
			string type = item.Type;
			string locationId = item.LocationId;
			DssPath dssPath = item.DssPath;
			FunctionType function = fileType.GetOrAddFunction(category, type, "?");
			TimeSeriesType series = function.GetOrAddLocation(locationId);
			series.DSSPath = dssPath;
			series.IsLoaded = false;
			return true;
		}
		catch (Exception exception)
		{
			Console.Write(exception.ToString());
		}
		return false;
	}
	public bool ImportSeriesFromDss(TimeSeriesType series, bool refreshGraph)
	{
		// The lock check sits outside try, so a rejected call does not clear the lock held by the
		// call in progress.
		if (series.IsLocked)
		{
			return false;
		}
		try
		{
			series.IsLocked = true;
			FileType fileType = series.Fn.TSFile;
			if ((fileType != null) && (fileType.Fns != null))
			{
				if (fileType.Format != FileFormat.DSS)
				{
					return false;
				}
				DssPath dssPath = series.DSSPath;
				if ((dssPath == null) || string.IsNullOrEmpty(dssPath.Epart))
				{
					return false;
				}
				string filePath = fileType.FilePath;
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					List<DateTime> times = new List<DateTime>();
					List<float> values = new List<float>();
					string units = null;
					using (DssReader dssReader = new DssReader(filePath))
					{
						var timeSeries = dssReader.GetTimeSeries(dssPath);
						units = timeSeries.Units?.Trim();
						int firstIndex = 0;
						int index = 0;
						// Skips leading -901.0 or -902.0 entries; if every entry is one, nothing
						// is imported. Example: [-901, -902, 3, -901, 5, -902] gives firstIndex 2,
						// the backward scan gives lastIndex 4, and the copy loop keeps 3 and 5 but
						// drops the interior -901.
						while (index < timeSeries.Values.Length && (timeSeries.Values[index] == -901.0 || timeSeries.Values[index] == -902.0)) {
							index++;
						}
						firstIndex = index;
						if (index >= timeSeries.Values.Length) {
      						return false;
						}
						int lastIndex = timeSeries.Values.Length - 1;
						index = lastIndex;
						while (index > firstIndex && (timeSeries.Values[index] == -901.0 || timeSeries.Values[index] == -902.0))
						{
							index--;
						}
						lastIndex = index;
						index = firstIndex;
						while (index <= lastIndex)
						{
							// Inside the trimmed range those two values and
							// -3.4028234663852886E+38, which equals float.MinValue widened to
							// double, are dropped with their times.
							if (timeSeries.Values[index] != -901.0 && timeSeries.Values[index] != -902.0 && timeSeries.Values[index] != -3.4028234663852886E+38)
							{
								times.Add(timeSeries.Times[index]);
								values.Add((float)timeSeries.Values[index]);
							}
							index++;
						}
					}
					if (times.Count == 0)
					{
						return false;
					}
					FilePath = filePath;
					// The function is looked up again with the units just read. The series leaves
					// its old function first, then replaces an entry with the same ID in the new
					// one or is appended.
					FunctionType fn = fileType.GetOrAddFunction(series.Fn.Category, series.Fn.Type, units);
					series.Fn.RemoveLocation(series);
					int locationIndex = 0;
					while (locationIndex < fn.Locations.Count && series.ID != fn.Locations[locationIndex].ID)
					{
						locationIndex++;
					}
					if (locationIndex < fn.Locations.Count)
					{
						fn.Locations[locationIndex] = series;
					}
					if (locationIndex >= fn.Locations.Count)
					{
						fn.Locations.Add(series);
					}
					series.Fn = fn;
					series.SetData(times, values, true);
					series.IsSelected = true;
					if (refreshGraph)
					{
						for (int i = 0; i < formMain.GetContext().list_0.Count; i++)
						{
							if (AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, formMain.GetContext().list_0[i].FilePath))
							{
								formMain.Graph.method_96(formMain.Graph.class194_0, fileType, true);
								break;
							}
						}
					}
					return true;
				}
				return false;
			}
			return false;
		}
		catch (Exception ex)
		{
			Console.Write(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			series.IsLocked = false;
		}
		return false;
	}
	/// <summary>
	/// A series qualifies only with at least two values, a whole-second first step, that step
	/// throughout, and a start on the stepped grid or accepted at the prompt. Each rejection logs a
	/// line. yesToAll and noToAll carry to-all answers across series.
	/// </summary>
	private void CollectExportItems(FileType fileType, StringBuilder log)
	{
		ExportItems.Clear();
		bool yesToAll = false;
		bool noToAll = false;
		string questionFormat = Localizer2.GetLocalizedString("5471") + "\r\n\r\n" + Localizer2.GetLocalizedString("5472");
		for (int i = 0; i < fileType.Fns.Count; i++)
		{
			FunctionType function = fileType.Fns[i];
			for (int j = 0; j < function.Locations.Count; j++)
			{
				TimeSeriesType series = function.Locations[j];
				if (series.Value != null && series.Value.Length > 1)
				{
					// The first two times set the step; a series with fewer than two values is
					// logged and skipped below.
					DateTime nextTime = series.Time[1];
					DateTime prevTime = series.Time[0];
					TimeSpan timeSpan = nextTime - prevTime;
					// val is the first step truncated to whole seconds, so a step of 90.5 s leaves
					// a fraction and the series is logged and skipped.
					int val = (int)timeSpan.TotalSeconds;
					if (timeSpan.TotalSeconds - val != 0.0)
					{
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("5474"), series.ID, function.Type, timeSpan.TotalMinutes));
						log.AppendLine();
					}
					else
					{
						int k;
						// Stops at the first step unlike val. Example: 00:00, 00:15, 00:30, 00:50
						// give val 900; at k 3 the step is 1200, so the log names 00:30 and 00:50.
						for (k = 2; k < series.Time.Length; k++)
						{
							nextTime = series.Time[k];
							prevTime = series.Time[k - 1];
							timeSpan = nextTime - prevTime;
							if (timeSpan.TotalSeconds - val != 0.0)
							{
								break;
							}
						}
						if (k < series.Time.Length)
						{
							log.AppendLine(string.Format(Localizer2.GetLocalizedString("5475"), series.ID, function.Type));
							log.AppendLine(string.Format(Localizer2.GetLocalizedString("5476"), prevTime, nextTime, val / 60.0, timeSpan.TotalMinutes));
							log.AppendLine();
						}
						else
						{
							DssSeriesInfo info = new DssSeriesInfo();
							info.Period = FormatPeriod(series.Time[0], series.Time[series.Time.Length - 1]);
							info.Interval = TimeWindow.GetInterval(timeSpan);
							info.Units = function.DataUnits;
							info.Source = series;
							if (function.IsRainfall)
							{
								info.DataType = "PER_CUM";
							}
							else
							{
								info.DataType = "INST-VAL";
							}
							DssExportItem item = new DssExportItem();
							item.Category = function.Category;
							item.Type = function.Type;
							item.SeriesInfo = info;
							prevTime = series.Time[0];
							// The start is truncated to whole seconds and round-tripped through
							// HEC date and time strings, giving the time the stepping below starts
							// from.
							prevTime = new DateTime(prevTime.Year, prevTime.Month, prevTime.Day, prevTime.Hour, prevTime.Minute, prevTime.Second);
							Time.DateTimeToHecDateTime(prevTime, out string hecDate, out string hecTime);
							nextTime = Time.ConvertFromHecDateTime(hecDate, hecTime);
							nextTime = new DateTime(nextTime.Year, nextTime.Month, nextTime.Day, nextTime.Hour, nextTime.Minute, nextTime.Second);
							int missingLead = -1;
							// Advances the round-tripped time by val until it reaches or passes
							// the start, counting advances minus one. Example: round trip 00:00,
							// start 00:30, val 900 advances to 00:15 (0) then 00:30 (1) and
							// matches. If it is already later, the count clamps to 0.
							while (prevTime > nextTime)
							{
								nextTime = nextTime.AddSeconds(val);
								missingLead++;
								if (prevTime.ToOADate() == nextTime.ToOADate())
								{
									break;
								}
							}
							if (missingLead < 0)
							{
								missingLead = 0;
							}
							info.MissingLeadCount = missingLead;
							// A start still unequal after stepping prompts the user unless a
							// to-all answer already decides. No, No2All or any answer other than
							// Yes or Yes2All logs and skips the series.
							if (prevTime.ToOADate() != nextTime.ToOADate())
							{
								if (yesToAll)
								{
									log.AppendLine(string.Format(Localizer2.GetLocalizedString("5477"), series.ID, prevTime, nextTime, val / 60.0));
									log.AppendLine();
								}
								else
								{
									if (noToAll)
									{
										log.AppendLine(string.Format(Localizer2.GetLocalizedString("5471"), series.ID, prevTime, val / 60.0));
										log.AppendLine();
										continue;
									}
									Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(questionFormat, series.ID, prevTime, val / 60.0, nextTime), MessageButtons.YesNoToAll, MessageBoxIcon.Question);
									if (dlgResult == Utility.DlgResult.Yes2All)
									{
										yesToAll = true;
									}
									else if (dlgResult != Utility.DlgResult.Yes)
									{
										if (dlgResult == Utility.DlgResult.No2All)
										{
											noToAll = true;
										}
										log.AppendLine(string.Format(Localizer2.GetLocalizedString("5471"), series.ID, prevTime, val / 60.0));
										log.AppendLine();
										continue;
									}
									log.AppendLine(string.Format(Localizer2.GetLocalizedString("5477"), series.ID, prevTime, nextTime, val / 60.0));
									log.AppendLine();
								}
							}
							ExportItems.Add(item);
						}
					}
				}
				else
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("5473"), series.ID, function.Type));
					log.AppendLine();
				}
			}
		}
	}

	/// <summary>
	/// A range appears only when the span holds more than one whole day; 1 Jan 00:00 to 2 Jan 23:00
	/// has Days 1, so only the start date is printed.
	/// </summary>
	private string FormatPeriod(DateTime timeArray, DateTime endTime)
	{
		string result;
		if ((endTime - timeArray).Days > 1)
		{
			result = timeArray.ToString("dd MMM yyyy") + "-" + endTime.ToString("dd MMM yyyy");
		}
		else
		{
			result = timeArray.ToString("dd MMM yyyy");
		}
		return result;
	}
	/// <summary>
	/// Items with no built series are skipped silently. A nonzero status logs the series ID, plus a
	/// specific line for the listed codes only.
	/// </summary>
	private void WriteItem(DssExportItem item, StringBuilder log)
	{
		TimeSeries timeSeries = item?.BuildTimeSeries();
		if (timeSeries == null)
		{
			return;
		}
		int returnStatus;
		using (DssWriter dssWriter = new DssWriter(FilePath))
		{
			returnStatus = dssWriter.Write(timeSeries, false);
			if (returnStatus != 0)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("5478"), item.SeriesInfo.Source.ID));
				switch (returnStatus)
				{
					case 0x0B:
						log.AppendLine(Localizer2.GetLocalizedString("5479"));
						break;
					case 0x0C:
						log.AppendLine(Localizer2.GetLocalizedString("5480"));
						break;
					case 0x0F:
						log.AppendLine(Localizer2.GetLocalizedString("5481"));
						break;
					case 0x18:
						log.AppendLine(Localizer2.GetLocalizedString("5482"));
						break;
					case 0x33:
						log.AppendLine(Localizer2.GetLocalizedString("5483"));
						break;
					case 0x35:
						log.AppendLine(Localizer2.GetLocalizedString("5484"));
						break;
				}
			}
		}
	}
}

public class DssExportItem
{
	public string Category;
	public string Type;
	public string LocationId;
	public DssPath DssPath;
	public DssSeriesInfo SeriesInfo;
	/// <summary>
	/// Prepends MissingLeadCount entries of -901.0 whose times stay default(DateTime), then copies
	/// the source shifted by that count; lead 2 and 3 values give arrays of 5, slots 0-1 padded and
	/// 2-4 copied.
	/// </summary>
	internal TimeSeries BuildTimeSeries()
	{
		TimeSeries timeSeries = new TimeSeries();
		timeSeries.Units = SeriesInfo.Units;
		timeSeries.DataType = SeriesInfo.DataType;
		timeSeries.Path = SeriesInfo.DssPath;
		var length = SeriesInfo.MissingLeadCount + SeriesInfo.Source.Value.Length;
		timeSeries.Times = new DateTime[length];
		timeSeries.Values = new double[length];
		var n = 0;
		while (n < SeriesInfo.MissingLeadCount) {
			timeSeries.Values[n] = -901.0;
			n++;
		}
		n = 0;
		while (n < SeriesInfo.Source.Value.Length) {
			timeSeries.Times[n + SeriesInfo.MissingLeadCount] = SeriesInfo.Source.Time[n];
			timeSeries.Values[n + SeriesInfo.MissingLeadCount] = SeriesInfo.Source.Value[n];
			n++;
		}
		return timeSeries;
	}
}

public class DssSeriesInfo
{
	public TimeSeriesType Source;
	public DssPath DssPath;
	public string Period;
	public string Interval;
	public string Units;
	public string DataType;
	public int MissingLeadCount;
}
