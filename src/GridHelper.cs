/*
 * Imports text grid radar frames into the radar database and shows them on the map.
 * ImportPlainFiles, ImportZipFiles and ImportGzipFiles all pass through ImportFiles. For each
 * frame it takes the time from a 12-digit run in the name, reads the values after the "Data" line
 * with ReadGridValues, gzips them with ToByteArray and inserts a row with SaveFrame. The station
 * held in the radar manager's LayerStyleInstance is the shared state: its size, extent and
 * increments lay out the layer in BuildGridLayer, check value counts on import and place cells
 * when drawing, and ShowFrame stores the current values in it. Cells are numbered row * width +
 * col with row 0 at the south, and gage records keep that index in Column for ImportRecord.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using TatukGIS.NDK;

/// <summary>
/// The default (Canadian) grid radar format: text grid files with a station header ("SiteID ",
/// "LatCentre ", ... as RadarStation reads them) followed by a "Data" line and the cell values,
/// row by row from the south. Frames are stored in the radar database like the GRIB2 frames
/// (Name, Date, MaxRainfall, gzip-compressed float array), so the table helpers are shared.
/// </summary>
internal class GridHelper : ImportFormatBase
{
	/// <summary>One grid cell polygon of the radar layer, prepared for direct drawing.</summary>
	internal class ShapeEntry
	{
		internal long shapeUid;
		/// <summary>
		/// Cell index row * width + col, the same number as the shape's ID field and its position
		/// in a frame's values array.
		/// </summary>
		internal int cell;
		internal bool isVisible;
		internal bool isSelected;
		internal List<TGIS_Point> mapPoints;
		internal Point[] screenPoints;
		internal HandleRef brush;

		internal ShapeEntry(long uid, int cellIndex)
		{
			shapeUid = uid;
			cell = cellIndex;
			mapPoints = new List<TGIS_Point>();
		}
	}

	private const string IdField = "ID";
	private const string RainfallField = "Rainfall";
	private const string StationSection = "Grid Station";

	/// <summary>
	/// Built once by GetProductList and cleared by ResetCache; holds a single rainfall product
	/// whose Description names the database table.
	/// </summary>
	private static LookupItem[] products;

	/// <summary>
	/// Column list built once by GetGridFields and cleared by ResetCache, so the next call rebuilds
	/// the captions.
	/// </summary>
	private static List<ColumnInfo2> gridFields;

	internal static void ResetCache()
	{
		products = null;
		gridFields = null;
	}

	internal static LookupItem[] GetProductList()
	{
		if (products == null)
		{
			products = new LookupItem[] { new LookupItem(0, "rainfall", "mm/h", "Rainfall", "Rainfall", true) };
		}
		return products;
	}

	internal static LookupItem[] GetGridProducts() => GetProductList();

	/// <summary>Products of the GRIB2 model rainfall, which shares this table layout.</summary>
	internal static LookupItem[] GetProducts() => RadarRainfall.GetRadarProducts();

	private static RadarDataManager Radar => AppContext.MainForm.RadarManager;

	private static RadarStation Station
	{
		get
		{
			RadarDataManager radar = Radar;
			// A default station is created and installed on first use, so callers of Station never
			// get null.
			if (radar.LayerStyleInstance == null)
			{
				radar.LayerStyleInstance = new RadarStation();
			}
			return radar.LayerStyleInstance;
		}
	}

	internal static void LoadSettings(IniFile ini)
	{
		RadarStation station = new RadarStation();
		station.SiteId = ini.ReadString(StationSection, "SiteID", station.SiteId);
		station.Name = ini.ReadString(StationSection, "SiteName", station.Name);
		station.CentreLatitude = ReadDouble(ini, "LatCentre", station.CentreLatitude);
		station.CentreLongitude = ReadDouble(ini, "LonCentre", station.CentreLongitude);
		station.LatitudeIncrement = ReadDouble(ini, "LatitudeIncrement", station.LatitudeIncrement);
		station.LongitudeIncrement = ReadDouble(ini, "LongitudeIncrement", station.LongitudeIncrement);
		station.SetHeight(ini.ReadInteger(StationSection, "Height", station.GetHeight()));
		station.SetWidth(ini.ReadInteger(StationSection, "Width", station.GetWidth()));
		// The extent is derived from the size and increments, so it is refreshed only after they
		// are all read, and only then is the station installed. Keys that are missing or do not
		// parse keep the default of a fresh RadarStation.
		station.UpdateExtent();
		Radar.LayerStyleInstance = station;
	}

	private static double ReadDouble(IniFile ini, string key, double defaultValue)
	{
		double value;
		// Parsing with the invariant culture lets a value such as 45.5 written by SaveSettings
		// read back the same on a machine that uses comma decimals. Text that does not parse
		// yields defaultValue rather than an exception.
		string text = ini.ReadString(StationSection, key, defaultValue.ToString(CultureInfo.InvariantCulture));
		return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	internal static void SaveSettings(IniFile ini)
	{
		// Going through Station creates a default station when none is installed, so the section
		// is always written, with the same keys LoadSettings reads.
		RadarStation station = Station;
		ini.WriteString(StationSection, "SiteID", station.SiteId);
		ini.WriteString(StationSection, "SiteName", station.Name);
		ini.WriteString(StationSection, "LatCentre", station.CentreLatitude.ToString(CultureInfo.InvariantCulture));
		ini.WriteString(StationSection, "LonCentre", station.CentreLongitude.ToString(CultureInfo.InvariantCulture));
		ini.WriteString(StationSection, "LatitudeIncrement", station.LatitudeIncrement.ToString(CultureInfo.InvariantCulture));
		ini.WriteString(StationSection, "LongitudeIncrement", station.LongitudeIncrement.ToString(CultureInfo.InvariantCulture));
		ini.WriteString(StationSection, "Height", station.GetHeight().ToString());
		ini.WriteString(StationSection, "Width", station.GetWidth().ToString());
	}

	/// <summary>A station with a positive size and increments and a database to write to.</summary>
	internal static bool ValidateSettings(RadarDataManager radar)
	{
		RadarStation station = radar.LayerStyleInstance;
		return station != null && station.GetWidth() > 0 && station.GetHeight() > 0
			&& station.LatitudeIncrement > 0.0 && station.LongitudeIncrement > 0.0
			&& !string.IsNullOrEmpty(radar.ConnectionString);
	}

	internal static DataTable GetGridTable()
	{
		RadarDataManager radar = Radar;
		if (string.IsNullOrEmpty(radar.GetRootFolder()) || string.IsNullOrEmpty(radar.ConnectionString))
		{
			return null;
		}
		// The animated product must be one this format lists. When it is not, or when the tables
		// cannot be imported, no table is returned.
		int index = LookupArrayExtensions.IndexOfLookup(GetProductList(), radar.AnimateProduct);
		if (index < 0 || !radar.EnsureTablesImported())
		{
			return null;
		}
		return QueryGridTable(radar.StartDate, radar.EndDate, GetProductList()[index].Description);
	}

	internal static DataTable QueryGridTable(DateTime startTime, DateTime endTime, string tableName)
	{
		// Uses the GRIB2 query because both formats store frames in the same table layout.
		return RadarRainfall.QueryRainfallTable(startTime, endTime, tableName);
	}

	/// <summary>Reads the frame time from a run of 12 digits (yyyyMMddHHmm) in the file name.</summary>
	public override bool TryGetTimestamp(string fileName, out DateTime timeArray)
	{
		// An out value must be set on every path, so this placeholder is assigned first; callers
		// must ignore it when false is returned. Only the first run of 12 digits is tried, so in a
		// longer digit run its first 12 digits are used.
		timeArray = DateTime.Now;
		Match match = Regex.Match(Path.GetFileName(fileName) ?? string.Empty, "\\d{12}");
		return match.Success && DateTime.TryParseExact(match.Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeArray);
	}

	/// <summary>Destination folder\yyyyMM\fileName, created when missing.</summary>
	internal static bool TryGetDestinationPath(string folder, string fileName, ref string outputPath)
	{
		DateTime date;
		if (!new GridHelper().TryGetTimestamp(fileName, out date))
		{
			// Without a time the bare file name is returned and no folder is created.
			outputPath = fileName;
			return false;
		}
		// Frames are grouped in one subfolder per month, named yyyyMM from the frame time.
		string path = Path.Combine(folder, date.ToString("yyyyMM"));
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		outputPath = Path.Combine(path, fileName);
		return true;
	}

	internal static bool IsGridLayer(TGIS_Layer layer) => IsRadarGridLayer(layer);

	/// <summary>True for the radar grid layer: the product layer with ID and Rainfall fields.</summary>
	internal static bool IsRadarGridLayer(TGIS_Layer layer)
	{
		TGIS_LayerVector vector = layer as TGIS_LayerVector;
		// The name is compared trimmed and case-insensitively. A layer with the right name but
		// without both fields is not the grid layer.
		return vector != null && AppHelpers.EqualsIgnoreCaseTrimmed(vector.Name, Radar.ProductFileName)
			&& vector.FindField(IdField) >= 0 && vector.FindField(RainfallField) >= 0;
	}

	internal static bool TryFindGridLayer(out TGIS_LayerVector layer)
	{
		layer = VectorLayerExtensions.FindLayerByName(AppContext.MainForm.Viewer, Radar.ProductFileName) as TGIS_LayerVector;
		// A same-named layer without the ID and Rainfall fields counts as absent, so
		// BuildGridLayer then adds a new layer.
		if (layer != null && !IsRadarGridLayer(layer))
		{
			layer = null;
		}
		return layer != null;
	}

	/// <summary>
	/// Builds the grid layer from the station (one polygon per cell, ID = cell index) when the map
	/// has none, and registers the cells with the station for direct drawing.
	/// </summary>
	internal static void BuildGridLayer()
	{
		RadarDataManager radar = Radar;
		RadarStation station = Station;
		TGIS_LayerVector layer;
		if (string.IsNullOrEmpty(radar.ProductFileName))
		{
			return;
		}
		if (!TryFindGridLayer(out layer))
		{
			// Cell corners are computed from extent.XMin and YMin plus multiples of the
			// increments, so the extent is refreshed first.
			station.UpdateExtent();
			layer = new TGIS_LayerVector();
			layer.Name = radar.ProductFileName;
			layer.AddField(IdField, TGIS_FieldType.Number, 10, 0);
			layer.AddField(RainfallField, TGIS_FieldType.Float, 10, 3);
			int width = station.GetWidth();
			int height = station.GetHeight();
			// Row 0 is the southern row, matching the south-first order of the file values. For
			// example, with width 4, row 2, col 1 gets ID 9 and spans x from XMin +
			// LongitudeIncrement to XMin + 2 * LongitudeIncrement.
			for (int row = 0; row < height; row++)
			{
				double y0 = station.extent.YMin + row * station.LatitudeIncrement;
				for (int col = 0; col < width; col++)
				{
					double x0 = station.extent.XMin + col * station.LongitudeIncrement;
					TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Polygon);
					shape.AddPart();
					// The corners go lower-left, upper-left, upper-right, then lower-right.
					shape.AddPoint(new TGIS_Point(x0, y0));
					shape.AddPoint(new TGIS_Point(x0, y0 + station.LatitudeIncrement));
					shape.AddPoint(new TGIS_Point(x0 + station.LongitudeIncrement, y0 + station.LatitudeIncrement));
					shape.AddPoint(new TGIS_Point(x0 + station.LongitudeIncrement, y0));
					shape.SetField(IdField, row * width + col);
					shape.SetField(RainfallField, 0f);
				}
			}
			AppContext.MainForm.AddLayer(layer, true);
		}
		// Registration runs for both a new and an existing layer. Clearing first keeps repeated
		// calls from registering cells twice.
		station.Clear();
		foreach (long uid in AppHelpers.GetAllShapeIds(layer))
		{
			TGIS_Shape shape = layer.GetShape(uid);
			station.AddShape(shape, Convert.ToInt32(shape.GetField(IdField)));
		}
	}

	/// <summary>
	/// Shows one stored frame: the values go to the station for direct drawing, or else into the
	/// Rainfall field of each cell.
	/// </summary>
	internal static void ShowFrame(byte[] data, bool drawDirect, TGIS_LayerVector layer)
	{
		// When ToFloatArray yields null, nothing changes and the previous frame stays in the
		// station.
		float[] values = RadarRainfall.ToFloatArray(data);
		if (values == null)
		{
			return;
		}
		// The station always gets the values, so direct drawing and GetFrameDetails see this frame
		// even when the layer fields are updated as well.
		Station.values = values;
		if (drawDirect || layer == null)
		{
			return;
		}
		foreach (long uid in AppHelpers.GetAllShapeIds(layer))
		{
			TGIS_Shape shape = layer.GetShape(uid).MakeEditable();
			int index = Convert.ToInt32(shape.GetField(IdField));
			// Cells whose ID falls outside the array get 0, so a frame shorter than the grid
			// leaves them dry instead of failing.
			shape.SetField(RainfallField, (index >= 0 && index < values.Length) ? values[index] : 0f);
		}
	}

	/// <summary>Fills the cells of the current frame as rectangles, origin at the grid's lower-left screen corner.</summary>
	internal static void DrawFrameCells(Point origin, float scaleX, float scaleY, HandleRef graphics, RadarStation station, BrushCache brushes, int maxWidth, int maxHeight)
	{
		if (station == null || station.values == null || brushes == null)
		{
			return;
		}
		int width = station.GetWidth();
		int height = station.GetHeight();
		for (int row = 0; row < height; row++)
		{
			// Screen y grows downward while rows count up from the south, so row r spans from
			// origin.Y - (r+1)*scaleY up to origin.Y - r*scaleY. For example, origin.Y 500, scaleY
			// 10 and row 2 give y0 470 and y1 480.
			int y1 = (int)Math.Round(origin.Y - row * scaleY);
			int y0 = (int)Math.Round(origin.Y - (row + 1) * scaleY);
			// Rows wholly outside the 0 to maxHeight band are skipped before any of their columns
			// are looked at.
			if (y1 < 0 || y0 > maxHeight)
			{
				continue;
			}
			for (int col = 0; col < width; col++)
			{
				int index = row * width + col;
				// Values below 0.01 are not painted, so dry cells stay transparent; indices past a
				// short values array are skipped.
				if (index >= station.values.Length || station.values[index] < 0.01f)
				{
					continue;
				}
				int x0 = (int)Math.Round(origin.X + col * scaleX);
				int x1 = (int)Math.Round(origin.X + (col + 1) * scaleX);
				if (x1 < 0 || x0 > maxWidth)
				{
					continue;
				}
				// Width and height are kept at least one pixel, so cells that rounding collapses
				// when zoomed far out still show.
				NativeMethods.GdipFillRectangleI(graphics, brushes.GetBrush(station.values[index]), x0, y0, Math.Max(1, x1 - x0), Math.Max(1, y1 - y0));
			}
		}
	}

	internal static CustomProperty GetShapeProperties(TGIS_Shape shape, CustomProperty property)
	{
		return RadarRainfall.FillShapeProperties(shape, property);
	}

	internal static List<ColumnInfo2> GetGridFields(TGIS_LayerVector layer)
	{
		if (gridFields == null)
		{
			FieldCatalog.FieldDefinition[] definitions = RadarRainfall.GetPropertyDefinitions();
			gridFields = new List<ColumnInfo2>();
			// Captions come from the first two shared property definitions, in order, for ID and
			// Rainfall.
			gridFields.Add(new ColumnInfo2(IdField, definitions[0].Caption, TGIS_FieldType.Number, 0));
			gridFields.Add(new ColumnInfo2(RainfallField, definitions[1].Caption, TGIS_FieldType.Float, 3));
		}
		return gridFields;
	}

	/// <summary>Detail text of a stored frame: its name, time and the station.</summary>
	internal static string GetFrameDetails(string name)
	{
		RadarStation station = Station;
		StringBuilder builder = new StringBuilder();
		builder.AppendLine(name);
		DateTime date;
		if (new GridHelper().TryGetTimestamp(name, out date))
		{
			builder.AppendLine(date.ToString("yyyy-MM-dd HH:mm"));
		}
		builder.AppendLine(station.SiteId + " " + station.Name);
		if (station.values != null)
		{
			// The maximum is taken over the station's current values, those last given to
			// ShowFrame. Starting from 0, an empty array reports 0.
			float max = 0f;
			foreach (float value in station.values)
			{
				max = Math.Max(max, value);
			}
			builder.AppendLine(max.ToString("0.###"));
		}
		return builder.ToString();
	}

	/// <summary>Sorted union of the time steps of the series.</summary>
	internal static List<DateTime> GetAllTimeSteps(List<TimeSeriesType> series)
	{
		SortedSet<DateTime> times = new SortedSet<DateTime>();
		foreach (TimeSeriesType item in series)
		{
			if (item != null && item.Time != null)
			{
				// Only the first NumPoints entries count, bounded by the array length. The sorted
				// set drops times repeated across series.
				for (int i = 0; i < item.NumPoints && i < item.Time.Length; i++)
				{
					times.Add(item.Time[i]);
				}
			}
		}
		return new List<DateTime>(times);
	}

	/// <summary>Names of the stored frames whose values the grid layer can show.</summary>
	internal static void AddFrameNames(TGIS_LayerVector layer, List<string> names)
	{
		if (!IsRadarGridLayer(layer))
		{
			return;
		}
		DataTable table = GetGridTable();
		if (table == null)
		{
			return;
		}
		foreach (DataRow row in table.Rows)
		{
			// Column 0 of the query result is the frame Name.
			names.Add(row[0].ToString());
		}
	}

	internal static byte[] ToByteArray(float[] values)
	{
		// Four bytes per float are copied in memory order, so 10 values become 40 bytes before
		// gzip. ToFloatArray turns stored data back into floats.
		byte[] bytes = new byte[values.Length * 4];
		Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
		return RadarRainfall.CompressGzip(bytes);
	}

	/// <summary>Writes one frame as an ESRI ASCII grid, named by its time, into the product folder.</summary>
	internal static void SaveGrid(DateTime time, float[] values)
	{
		RadarStation station = Station;
		station.UpdateExtent();
		int width = station.GetWidth();
		int height = station.GetHeight();
		string folder = Radar.GetProductFolder();
		// Nothing is written without a product folder or values. The file is named by the frame
		// time, so saving the same time again overwrites it.
		if (string.IsNullOrEmpty(folder) || values == null)
		{
			return;
		}
		Directory.CreateDirectory(folder);
		string path = Path.Combine(folder, time.ToString("yyyyMMddHHmm") + ".asc");
		using (StreamWriter writer = new StreamWriter(path))
		{
			writer.WriteLine("ncols " + width);
			writer.WriteLine("nrows " + height);
			writer.WriteLine("xllcorner " + station.extent.XMin.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("yllcorner " + station.extent.YMin.ToString(CultureInfo.InvariantCulture));
			// Only one cell size is written, taken from the longitude increment.
			writer.WriteLine("cellsize " + station.LongitudeIncrement.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("NODATA_value -9999");
			// ASCII grids list the northern row first.
			for (int row = height - 1; row >= 0; row--)
			{
				StringBuilder line = new StringBuilder();
				for (int col = 0; col < width; col++)
				{
					int index = row * width + col;
					// Cells past the end of a short values array are written as the NODATA value.
					line.Append(index < values.Length ? values[index].ToString(CultureInfo.InvariantCulture) : "-9999");
					line.Append(col < width - 1 ? " " : string.Empty);
				}
				writer.WriteLine(line.ToString());
			}
		}
	}

	/// <summary>Stores in each gage record (Column) the index of the grid cell that holds it.</summary>
	internal static bool TryBuildGageIndex(List<MapLabel> records, out string message)
	{
		message = null;
		TGIS_LayerVector layer;
		if (!TryFindGridLayer(out layer))
		{
			// Without a grid layer the message carries the expected layer name, and no record is
			// changed.
			message = Radar.ProductFileName;
			return false;
		}
		StringBuilder missing = new StringBuilder();
		foreach (MapLabel record in records)
		{
			TGIS_Shape shape = AppHelpers.FindShapeAtPoint(layer, record.Location);
			if (shape == null)
			{
				// A gage outside every cell gets Column -1, which ImportRecord reads as rainfall
				// 0, and its Text is listed in the message.
				record.Column = -1;
				missing.AppendLine(record.Text);
			}
			else
			{
				record.Column = Convert.ToInt32(shape.GetField(IdField));
			}
		}
		message = missing.ToString();
		// Returns true only when every gage fell in a cell; an empty record list gives true with
		// an empty message.
		return missing.Length == 0;
	}

	/// <summary>
	/// Appends the rainfall of one stored frame (Name, Date, MaxRainfall, Data) at each gage to the
	/// gage's series.
	/// </summary>
	internal static void ImportRecord(object[] itemArray)
	{
		RadarDataManager radar = Radar;
		// itemArray follows the table's column order: index 1 is Date and index 3 the compressed
		// Data.
		float[] values = RadarRainfall.ToFloatArray(itemArray[3]);
		if (values == null || radar.ExportFileType == null || radar.RadarRecords == null)
		{
			return;
		}
		DateTime time = Convert.ToDateTime(itemArray[1]);
		// Only the first function of the export file is filled; each gage's Row selects its series
		// in that function's Locations.
		FunctionType function = radar.ExportFileType.Fns[0];
		foreach (MapLabel record in radar.RadarRecords)
		{
			float value = (record.Column >= 0 && record.Column < values.Length) ? values[record.Column] : 0f;
			// With clamping on, values below MinRainfall become 0 and values above MaxRainfall are
			// capped. For example, with Min 0.1 and Max 100, 0.05 gives 0 and 150 gives 100.
			if (radar.ClampRainfall)
			{
				if (value < radar.MinRainfall)
				{
					value = 0f;
				}
				if (value > radar.MaxRainfall)
				{
					value = (float)radar.MaxRainfall;
				}
			}
			TimeSeriesType series = function.Locations[record.Row];
			// A frame no later than the series' last time is skipped. This keeps times strictly
			// increasing and lets a repeated import add nothing, provided frames arrive in
			// ascending time.
			if (series.Time != null && series.Time.Length != 0 && time <= series.Time[series.Time.Length - 1])
			{
				continue;
			}
			// Each frame adds one point, and the new time and value go into the last slot.
			int count = series.NumPoints + 1;
			series.ResizeData(count);
			series.Time[count - 1] = time;
			series.Value[count - 1] = value;
		}
	}

	/// <summary>Applies the listed frames to the rainfall series, as for the GRIB2 frames.</summary>
	internal void Run(bool interactive)
	{
		RadarRainfall.ImportListedFiles(interactive);
	}

	/// <summary>Imports the new grid files of the input folder.</summary>
	internal static void DownloadLatest()
	{
		string folder = Radar.InputFolder2;
		if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
		{
			// Imports only frames not yet stored, from the top folder only, and keeps the source
			// files.
			ImportPlainFiles(folder, GetProductList()[0].Name, false, false, true);
		}
	}

	/// <summary>Imports plain grid files.</summary>
	internal static void ImportPlainFiles(string folder, string product, bool includeSubfolders, bool deleteSource, bool missingOnly)
	{
		ImportFiles(folder, product, includeSubfolders, missingOnly, "*.*", delegate(string file, Action<string, Stream> import)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				import(Path.GetFileName(file), stream);
			}
			// The file is deleted only after its stream is closed. It is deleted even when the
			// frame was skipped as stored or unreadable. An exception while saving leaves the file
			// in place, and ImportFiles logs it.
			if (deleteSource)
			{
				File.Delete(file);
			}
		});
	}

	/// <summary>Imports the grid files held in zip archives.</summary>
	internal static void ImportZipFiles(string folder, string product, bool includeSubfolders, bool missingOnly)
	{
		ImportFiles(folder, product, includeSubfolders, missingOnly, "*.zip", delegate(string file, Action<string, Stream> import)
		{
			using (ZipArchive archive = ZipFile.OpenRead(file))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					// Zero-length entries, such as folders, are skipped. Each entry is imported
					// under its own name, so one archive can hold many frames.
					if (entry.Length > 0)
					{
						using (Stream stream = entry.Open())
						{
							import(entry.Name, stream);
						}
					}
				}
			}
		});
	}

	/// <summary>Imports gzip-compressed grid files.</summary>
	internal static void ImportGzipFiles(string folder, string product, bool includeSubfolders, bool missingOnly)
	{
		ImportFiles(folder, product, includeSubfolders, missingOnly, "*.gz", delegate(string file, Action<string, Stream> import)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
				{
					import(Path.GetFileNameWithoutExtension(file), gzip);
				}
			}
		});
	}

	private static void ImportFiles(string folder, string product, bool includeSubfolders, bool missingOnly, string pattern, Action<string, Action<string, Stream>> open)
	{
		FormMain formMain = AppContext.MainForm;
		RadarDataManager radar = Radar;
		StringBuilder log = new StringBuilder();
		// An unknown product falls back to the first listed one rather than failing.
		int index = Math.Max(0, LookupArrayExtensions.IndexOfLookup(GetProductList(), product));
		string tableName = GetProductList()[index].Description;
		string[] files = Directory.GetFiles(folder, pattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		HashSet<string> existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// With missingOnly, every stored frame name is loaded once so those frames are skipped.
		// Names compare case-insensitively.
		if (missingOnly)
		{
			DataTable table = QueryGridTable(DateTime.MinValue, DateTime.MaxValue, tableName);
			if (table != null)
			{
				foreach (DataRow row in table.Rows)
				{
					existing.Add(row[0].ToString());
				}
			}
		}
		// The cancel flag is reset so an earlier cancel does not stop this run; it is checked
		// before each file.
		radar.CancelRequested = false;
		formMain.ShowRadarProgress(folder, files.Length);
		try
		{
			for (int i = 0; i < files.Length && !radar.CancelRequested; i++)
			{
				formMain.SetRadarProgressValue(i + 1);
				try
				{
					open(files[i], delegate(string name, Stream stream)
					{
						// The entry name without its extension is the key for duplicate checks and
						// the value of the Name column.
						string frameName = Path.GetFileNameWithoutExtension(name);
						DateTime date;
						if (existing.Contains(frameName))
						{
							return;
						}
						if (!new GridHelper().TryGetTimestamp(name, out date))
						{
							log.AppendLine(name);
							return;
						}
						float maxValue;
						float[] values = ReadGridValues(stream, out maxValue);
						if (values == null)
						{
							log.AppendLine(name);
							return;
						}
						if (SaveFrame(tableName, frameName, date, maxValue, ToByteArray(values)))
						{
							// Recording the saved name keeps a frame that appears twice in one run
							// from being stored twice, even without missingOnly.
							existing.Add(frameName);
						}
					});
				}
				catch (Exception ex)
				{
					// A failing file is logged and the loop goes on with the next one.
					log.AppendLine(files[i] + ": " + ex.Message);
				}
			}
		}
		finally
		{
			// The progress display is hidden whatever happens in the loop.
			formMain.HideRadarProgress();
		}
		if (log.Length > 0)
		{
			formMain.WriteLogMessage(log.ToString(), folder);
		}
	}

	/// <summary>
	/// Reads the values that follow the "Data" line: width × height numbers of the station grid.
	/// Returns null when the count does not match.
	/// </summary>
	private static float[] ReadGridValues(Stream stream, out float maxValue)
	{
		maxValue = 0f;
		RadarStation station = Station;
		List<float> values = new List<float>(station.GetCellCount());
		char[] separators = new char[] { ' ', '\t', ',', ';' };
		bool inData = false;
		using (StreamReader reader = new StreamReader(stream))
		{
			for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
			{
				if (!inData)
				{
					// Header lines are skipped until a line starting with "Data" in any case; that
					// line itself holds no values.
					inData = line.StartsWith("Data", StringComparison.OrdinalIgnoreCase);
					continue;
				}
				foreach (string part in line.Split(separators, StringSplitOptions.RemoveEmptyEntries))
				{
					float value;
					// Unparsable or negative tokens count as 0 instead of being dropped, so the
					// count still matches the grid and the cells stay aligned.
					if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0f)
					{
						value = 0f;
					}
					values.Add(value);
					maxValue = Math.Max(maxValue, value);
				}
			}
		}
		// A 480 by 480 station, for example, needs exactly 230400 values. Any other count,
		// including a file with no Data line, gives null, and the caller logs the file.
		if (values.Count != station.GetWidth() * station.GetHeight())
		{
			return null;
		}
		return values.ToArray();
	}

	private static bool SaveFrame(string tableName, string name, DateTime date, float maxValue, byte[] data)
	{
		// Returns false when no connection opens. Insert errors propagate to ImportFiles, and the
		// connection is closed either way.
		OleDbConnection connection = FormImport.OpenAccessConnection(Radar.ConnectionString);
		if (connection == null)
		{
			return false;
		}
		try
		{
			// Only the table name comes from the product list; the four values go in as positional
			// parameters matched by order to the ? marks.
			OleDbCommand command = new OleDbCommand(string.Format("INSERT INTO [{0}] ([Name], [Date], [MaxRainfall], [Data]) VALUES (?, ?, ?, ?)", tableName), connection);
			command.Parameters.AddWithValue("name", name);
			command.Parameters.Add("date", OleDbType.Date).Value = date;
			command.Parameters.AddWithValue("max", maxValue);
			command.Parameters.Add("data", OleDbType.Binary, 0).Value = data;
			command.ExecuteNonQuery();
			return true;
		}
		finally
		{
			connection.Close();
		}
	}
}
