/*
 * Builds rainfall time series for the gauges or area shapes of a map layer from a sequence of
 * gridded radar shapefiles. GenerateRainfallFile fetches the file list for a time range.
 * BuildCells lays a 131×131-point grid on a temporary layer around the target layer and links the
 * grid cells to gauges or area shapes. LoadRadarFiles then opens each file in turn and feeds the
 * value found at each cell centre into that cell's DpaCell, keeping all cells' RainfallSeries
 * aligned with a shared list of times. Finally the series are written per gauge, or as
 * area-weighted sums per area shape, and the temporary grid layer is removed.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class RainfallGridLoader
{
	private const double RadarLatitude = 42.944;

	private const double RadarLongitude = -78.732;

	private const int GridRows = 131;

	private const int GridColumns = 131;

	private const int MaxGapMinutes = 12;

	private FormMain formMain;

	/// <summary>
	/// One entry per kept grid cell. For a point layer, a cell containing several gauges appears
	/// once per gauge.
	/// </summary>
	public List<DpaCell> Cells;

	private const string DpaLayerName = "_layer_DPA";

	public RainfallGridLoader()
	{
		Cells = new List<DpaCell>();
		formMain = AppContext.MainForm;
	}

	/// <summary>
	/// Returns false on any unlinked gauge or area, on an exception, or when no cell remains. For
	/// area layers it fills areaShapes with each area's intersecting cells and their area shares.
	/// </summary>
	private bool BuildCells(TGIS_LayerVector targetLayer, bool isPointLayer, List<AreaBasedShape> areaShapes)
	{
		try
		{
			Cells.Clear();
			ComputeGridCoordinates(42.944, -78.732, false, out var latitudes, out var longitudes);
			TGIS_Extent extent = targetLayer.Extent;
			// The extent grows by 0.05 on each side so that cells straddling the layer's edge are
			// kept.
			double margin = 0.05;
			extent.XMin -= margin;
			extent.XMax += margin;
			extent.YMax += margin;
			extent.YMin -= margin;
			GetGridLayer(out var gridLayer);
			TGIS_Point[] corners = new TGIS_Point[4];
			for (int i = 1; i < 131; i++)
			{
				for (int j = 1; j < 131; j++)
				{
					corners[0].X = longitudes[j, i];
					corners[0].Y = latitudes[j, i];
					corners[1].X = longitudes[j - 1, i];
					corners[1].Y = latitudes[j - 1, i];
					corners[2].X = longitudes[j - 1, i - 1];
					corners[2].Y = latitudes[j - 1, i - 1];
					corners[3].X = longitudes[j, i - 1];
					corners[3].Y = latitudes[j, i - 1];
					int cornerIndex;
					// Finds the first corner inside the extent. A cell is built if any of its four
					// corners lies inside, so only cells with every corner outside are skipped.
					for (cornerIndex = 0; cornerIndex < corners.Length && !TGIS_Utils.GisIsPointInsideExtent(corners[cornerIndex], extent); cornerIndex++)
					{
					}
					if (cornerIndex < corners.Length)
					{
						TGIS_Shape cellShape = gridLayer.CreateShape(TGIS_ShapeType.Polygon);
						cellShape.Reset();
						cellShape.Lock(TGIS_Lock.Extent);
						cellShape.AddPart();
						cornerIndex = 0;
						while (cornerIndex < corners.Length)
						{
							cellShape.AddPoint(corners[cornerIndex]);
							cornerIndex++;
						}
						cellShape.Unlock();
						// Corners 0 and 2 are diagonally opposite, so their midpoint is the cell
						// centre later used to sample radar values.
						DpaCell cell = new DpaCell(string.Format("row{0}col{1}", j + 1, i + 1))
						{
							Center = new TGIS_Point((corners[0].X + corners[2].X) / 2.0, (corners[0].Y + corners[2].Y) / 2.0),
							CellShapeUid = cellShape.Uid,
							LinkedShapeUid = -1L
						};
						Cells.Add(cell);
					}
				}
			}
			// The index is built before duplicate cells are appended, so a grid shape uid always
			// maps to its first DpaCell.
			Dictionary<long, int> cellIndex = new Dictionary<long, int>();
			for (int k = 0; k < Cells.Count; k++)
			{
				cellIndex.Add(Cells[k].CellShapeUid, k);
			}
			if (isPointLayer)
			{
				List<long> shapeIds = AppHelpers.GetAllShapeIds(targetLayer);
				for (int l = 0; l < shapeIds.Count; l++)
				{
					TGIS_Shape gaugeShape = targetLayer.GetShape(shapeIds[l]);
					gaugeShape = gaugeShape.MakeEditable();
					TGIS_Point point = gaugeShape.GetPoint(0, 0);
					gaugeShape = gridLayer.Locate(point, 0.0);
					if (gaugeShape != null && cellIndex.ContainsKey(gaugeShape.Uid))
					{
						cellIndex.TryGetValue(gaugeShape.Uid, out var index);
						// A second gauge in an already linked cell gets its own copy of the cell,
						// so every gauge ends with a separate series.
						if (Cells[index].LinkedShapeUid >= 0)
						{
							Cells.Add(new DpaCell(Cells[index].Name) { Center = Cells[index].Center, CellShapeUid = Cells[index].CellShapeUid, LinkedShapeUid = shapeIds[l] });
							continue;
						}
						Cells[index].LinkedShapeUid = shapeIds[l];
						continue;
					}
					// A gauge that falls in no grid cell aborts the whole build.
					FormMessage.ShowTextWithIcon("Failed initializing DPA cell for raingage uid =" + shapeIds[l], MessageBoxIcon.Hand);
					return false;
				}
				for (int n = Cells.Count - 1; n >= 0; n--)
				{
					if (Cells[n].LinkedShapeUid < 0)
					{
						Cells.RemoveAt(n);
					}
				}
			}
			else
			{
				List<long> areaIds = AppHelpers.GetAllShapeIds(targetLayer);
				TGIS_Topology topology = new TGIS_Topology();
				ShapeExtensions.ConfigureToleranceForCS(topology, targetLayer?.CS);
				for (int m = 0; m < areaIds.Count; m++)
				{
					TGIS_Shape areaShape = targetLayer.GetShape(areaIds[m]);
					areaShape = areaShape.MakeEditable();
					AreaBasedShape weightedShape = new AreaBasedShape(areaShape, null);
					// The DE-9IM pattern "T********" selects grid polygons whose interiors
					// intersect the area shape.
					TGIS_Shape gridShape = gridLayer.FindFirst(areaShape.Extent, "", areaShape, "T********", true);
					bool failed = false;
					while (gridShape != null)
					{
						gridShape = gridShape.MakeEditable();
						TGIS_Shape intersection = topology.Combine(gridShape, areaShape, TGIS_TopologyCombineType.Intersection, false);
						if (intersection != null)
						{
							AreaPart part = new AreaPart();
							part.Area = intersection.Area();
							// Example: an 8 km² area overlapped by 2 km² of a cell gets a share of
							// 0.25 for that cell.
							part.Share = part.Area / weightedShape.ShapeArea;
							part.ShapeUid = gridShape.Uid;
							// An intersecting grid shape that is not one of this run's cells
							// aborts the build.
							if (!cellIndex.ContainsKey(gridShape.Uid))
							{
								failed = true;
								break;
							}
							cellIndex.TryGetValue(gridShape.Uid, out var index);
							part.Tag = Cells[index];
							// For area layers this only marks the cell as used; a cell shared by
							// several areas keeps the last area's uid.
							Cells[index].LinkedShapeUid = areaIds[m];
							weightedShape.Parts.Add(part);
						}
						gridShape = gridLayer.FindNext();
					}
					if (!failed && weightedShape.Parts.Count >= 0)
					{
						areaShapes.Add(weightedShape);
						continue;
					}
					FormMessage.ShowTextWithIcon("Failed initializing DPA cell for subcatchment uid =" + areaIds[m], MessageBoxIcon.Hand);
					return false;
				}
				for (int n = Cells.Count - 1; n >= 0; n--)
				{
					if (Cells[n].LinkedShapeUid < 0)
					{
						Cells.RemoveAt(n);
					}
				}
			}
			if (Cells.Count > 0)
			{
				return true;
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		return false;
	}

	/// <summary>
	/// Reuses the grid layer by name if the viewer already has one; otherwise it adds a new one and
	/// reads it back from the viewer.
	/// </summary>
	private void GetGridLayer(out TGIS_LayerVector gridLayer)
	{
		gridLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("_layer_DPA");
		if (gridLayer == null)
		{
			gridLayer = new TGIS_LayerVector();
			gridLayer.Name = "_layer_DPA";
			gridLayer.TagInternal = 1;
			gridLayer.Transparency = 60;
			formMain.AddLayerWithRefresh(gridLayer, false);
			gridLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("_layer_DPA");
		}
		gridLayer.DefaultShapeType = TGIS_ShapeType.Polygon;
	}

	/// <summary>
	/// Clears each cell's window and baseline but keeps RainfallSeries, so values already produced
	/// stay aligned with the time list.
	/// </summary>
	private void ResetCells()
	{
		for (int i = 0; i < Cells.Count; i++)
		{
			Cells[i].IsInitialized = false;
			Cells[i].Timestamps.Clear();
			Cells[i].Amounts.Clear();
		}
	}

	/// <summary>
	/// The order matters: cells must exist before LoadRadarFiles fills them, and the file is
	/// written only after every radar file is processed. On failure, rainfallFile may be null or
	/// only partly filled.
	/// </summary>
	public bool GenerateRainfallFile(string layerName, DateTime timeArray, DateTime endTime, StringBuilder log, out FileType rainfallFile)
	{
		rainfallFile = null;
		List<AreaBasedShape> areaShapes = new List<AreaBasedShape>();
		string style;
		List<float> values = new List<float>();
		List<DateTime> times = new List<DateTime>();
		try
		{
			TGIS_LayerVector targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
			bool isPointLayer = targetLayer.DefaultShapeType == TGIS_ShapeType.Point;
			style = RadarDataManager.GetRadarProducts()[6].Description;
			DataTable dataTable = formMain.radarDataManager.LoadTableForRange(timeArray, endTime, style);
			if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3343"), style), MessageBoxIcon.Hand);
				return false;
			}
			if (!BuildCells(targetLayer, isPointLayer, areaShapes))
			{
				return false;
			}
			if (!LoadRadarFiles(dataTable, times, log))
			{
				return false;
			}
			if (!RadarDataManager.TryFindIdField(targetLayer, out var idField))
			{
				return false;
			}
			List<long> shapeIds = AppHelpers.GetAllShapeIds(targetLayer);
			rainfallFile = formMain.radarDataManager.GetOrCreateRainfallFile(shapeIds, targetLayer, true);
			PCSWMM.FunctionType functionType = rainfallFile.Fns[0];
			if (isPointLayer)
			{
				// In point mode there is exactly one cell per gauge, so each cell becomes one
				// location named from the gauge's ID field.
				functionType.Locations.Clear();
				for (int i = 0; i < Cells.Count; i++)
				{
					TGIS_Shape gaugeShape = targetLayer.GetShape(Cells[i].LinkedShapeUid);
					gaugeShape = gaugeShape.MakeEditable();
					string id = AppHelpers.GetShapeFieldString(gaugeShape, idField);
					TimeSeriesType timeSeries = functionType.GetOrAddLocation(id);
					values.Clear();
					for (int j = 0; j < Cells[i].RainfallSeries.Count; j++)
					{
						double value = Math.Round(Cells[i].RainfallSeries[j], 3);
						values.Add((float)value);
					}
					timeSeries.SetData(times, values, false);
				}
			}
			else
			{
				for (int k = 0; k < areaShapes.Count; k++)
				{
					// Locations are taken by position, so this relies on the rainfall file listing
					// areas in the same order as areaShapes.
					TimeSeriesType areaSeries = functionType.Locations[k];
					TGIS_Shape areaShape = targetLayer.GetShape(areaShapes[k].Uid);
					areaShape = areaShape.MakeEditable();
					areaSeries.ID = AppHelpers.GetShapeFieldString(areaShape, idField);
					// An area with no intersecting cells gets its ID set but keeps its existing
					// data.
					if (areaShapes[k].Parts.Count == 0)
					{
						continue;
					}
					values.Clear();
					for (int l = 0; l < times.Count; l++)
					{
						double weighted = 0.0;
						for (int m = 0; m < areaShapes[k].Parts.Count; m++)
						{
							// Example: shares 0.25 and 0.75 with rates 2 and 4 give 0.25 × 2 +
							// 0.75 × 4 = 3.5 for this time step.
							weighted += areaShapes[k].Parts[m].Share * ((DpaCell)areaShapes[k].Parts[m].Tag).RainfallSeries[l];
						}
						weighted = Math.Round(weighted, 3);
						values.Add((float)weighted);
					}
					areaSeries.SetData(times, values, false);
				}
			}
			formMain.Graph.method_96(formMain.Graph.class194_0, rainfallFile, true);
			return true;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			// The temporary grid layer is removed whether or not generation succeeded.
			formMain.RemoveLayerIfPresent("_layer_DPA");
			formMain.layerCtrl.gclass283_0.RefreshGallery();
		}
		return false;
	}

	/// <summary>
	/// Each row names one radar file. Rows with an unparsable date or no output file are logged and
	/// skipped, and add nothing to times or to any series. Exceptions propagate to the caller after
	/// the viewer lock and cursor are released.
	/// </summary>
	private bool LoadRadarFiles(DataTable dataTable, List<DateTime> times, StringBuilder log)
	{
		string fileName = null;
		DateTime fileTime = DateTime.Now;
		// Because previousTime starts at its default value, the first file always counts as a gap
		// and starts every cell fresh.
		DateTime previousTime = default(DateTime);
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try
		{
			AppHelpers.ShowWaitCursor();
			string productFolder = formMain.radarDataManager.GetProductFolderByIndex(6);
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("1948"), string.Empty), dataTable.Rows.Count);
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				string name = dataTable.Rows[i].ItemArray[0].ToString();
				if (!RadarDataManager.TryParseLocalFileDate(name, ref fileTime))
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("3413"), name));
					continue;
				}
				if (!formMain.radarDataManager.TryGetOutputFile(productFolder, name + ".shp", ref fileName))
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), fileName));
					continue;
				}
				// Example: times ending 10:00, 10:05 and a next file at 10:30 give a 25-minute
				// gap. Cells reset, 10:10 is added with a zero for every cell, and then 10:30 is
				// added.
				if ((fileTime - previousTime).TotalMinutes > 12.0)
				{
					ResetCells();
					// A filler step is added only when more than two times exist, since the step
					// length comes from the last two.
					if (times.Count > 2)
					{
						TimeSpan step = times[times.Count - 1] - times[times.Count - 2];
						DateTime gapTime = times[times.Count - 1];
						gapTime = gapTime.AddSeconds(step.TotalSeconds);
						times.Add(gapTime);
						for (int j = 0; j < Cells.Count; j++)
						{
							Cells[j].RainfallSeries.Add(0.0);
						}
					}
				}
				times.Add(fileTime);
				previousTime = fileTime;
				if (!File.Exists(fileName))
				{
					// A missing shapefile still adds a zero reading to every cell, keeping each
					// RainfallSeries the same length as times.
					for (int k = 0; k < Cells.Count; k++)
					{
						Cells[k].AddRainfallWithRate(fileTime, 0.0);
					}
					continue;
				}
				TGIS_Layer radarLayer = TGIS_Utils.GisCreateLayer(name, fileName);
				formMain.RemoveLayerIfPresent(name);
				formMain.AddLayerWithRefresh(radarLayer, false);
				TGIS_LayerVector radarVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(name);
				formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), name), Cells.Count);
				// Progress is reported about every hundredth cell. With fewer than 100 cells the
				// interval is 0 and every cell reports.
				int progressInterval = Cells.Count / 100;
				int counter = 0;
				for (int l = 0; l < Cells.Count; l++)
				{
					counter++;
					if (counter > progressInterval)
					{
						counter = 0;
						formMain.SetRadarProgressValue(l);
					}
					TGIS_Shape radarShape = radarVector.Locate(Cells[l].Center, 0.0);
					if (radarShape != null)
					{
						radarShape = radarShape.MakeEditable();
						double rainfall = AppHelpers.ToDoubleOrZero(radarShape.GetField("Rainfall"));
						Cells[l].AddRainfallWithRate(fileTime, rainfall);
					}
					else
					{
						Cells[l].AddRainfallWithRate(fileTime, 0.0);
					}
				}
				// Each radar layer is deleted once sampled, so only one is loaded at a time.
				formMain.DeleteLayerByName(name);
				formMain.HideRadarProgress();
				formMain.Step(i);
			}
			formMain.CloseBar();
		}
		finally
		{
			viewerLock.ReleaseLock();
			AppHelpers.ResetCursor();
		}
		return true;
	}

	/// <summary>
	/// Fills 131×131 arrays with the latitude and longitude of grid points around the given
	/// location, using a polar stereographic forward and inverse transform with 0.1-unit steps.
	/// </summary>
	private void ComputeGridCoordinates(double latitude, double longitude, bool centered, out double[,] latitudes, out double[,] longitudes)
	{
		latitudes = new double[131, 131];
		longitudes = new double[131, 131];
		double scale = 249.6348607;
		double poleOffset = 433.0;
		double cellSize = 0.1;
		double radiansToDegrees = 57.29577951308232;
		double degreesToRadians = 0.017453292519943295;
		double sinLatitude = Math.Sin(latitude * degreesToRadians);
		double cosLatitude = Math.Cos(latitude * degreesToRadians);
		double sinLongitude = Math.Sin((longitude + 105.0) * degreesToRadians);
		double cosLongitude = Math.Cos((longitude + 105.0) * degreesToRadians);
		double hrapX = 1.0 + sinLatitude;
		hrapX = scale * cosLatitude * sinLongitude / hrapX;
		hrapX += 433f;
		double hrapY = 1.0 + sinLatitude;
		hrapY = scale * cosLatitude * cosLongitude / hrapY;
		hrapY += 433f;
		// The start lies 66 steps below the scaled position, so the location falls near the middle
		// of the 131 points.
		int originX = (int)(10.0 * hrapX) - 66;
		int originY = (int)(10.0 * hrapY) - 66;
		double offsetX = -4330f;
		// With centered true, points shift half a step so that they mark cell centres instead of
		// corners.
		double startX = (!centered) ? ((originX + offsetX) / 10.0) : ((originX + offsetX + 0.5) / 10.0);
		int offsetY = -10 * (int)poleOffset;
		double startY = (!centered) ? ((originY + offsetY) / 10.0) : ((originY + offsetY + 0.5) / 10.0);
		for (int i = 0; i < 131; i++)
		{
			for (int j = 0; j < 131; j++)
			{
				double x = startX + cellSize * (double)i;
				double y = startY + cellSize * (double)j;
				double pointLatitude = x * x + y * y;
				pointLatitude = Math.Sqrt(pointLatitude) / scale;
				pointLatitude = 90.0 - 2.0 * Math.Atan(pointLatitude) * radiansToDegrees;
				pointLatitude += 0.00508;
				// Rows are filled in reverse, so row 0 holds the largest y of each column.
				latitudes[131 - j - 1, i] = pointLatitude;
				double pointLongitude = 0.0 - 105.0 + Math.Atan2(x, y) * radiansToDegrees;
				longitudes[131 - j - 1, i] = pointLongitude;
			}
		}
	}
}
