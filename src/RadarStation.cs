/*
 * Models a rectangular latitude/longitude radar grid around a station and the polygons that map
 * onto its cells. Grid geometry comes from the centre, the per-cell increments and height by
 * width, either from the defaults or from a LoadFromFile header. BuildAxes and UpdateExtent derive
 * the cell edges and the extent, and GetIndex turns a coordinate into a row-major cell index.
 * AddShape records each polygon with its cell, and SelectShapes reads values to decide which
 * polygons are visible, selected and which brush they get. DrawShapes and FillBrushMap then
 * consume those per-shape results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class RadarStation
{
	public string Name;

	public double CentreLatitude;

	public double CentreLongitude;

	public double LatitudeIncrement;

	public double LongitudeIncrement;

	public string SiteId;

	private int height;

	private int width;

	/// <summary>
	/// Always height times width; the setters and the constructor recompute it.
	/// </summary>
	private int cellCount;

	/// <summary>
	/// Cell edge arrays of length height+1 and width+1, built lazily by the first GetIndex call.
	/// </summary>
	private double[] latitudes;

	private double[] longitudes;

	/// <summary>
	/// Bounds of the grid in degrees, with X as longitude and Y as latitude; GetIndex rejects
	/// points outside it.
	/// </summary>
	internal TGIS_Extent extent;

	/// <summary>
	/// One value per cell, indexed by ShapeEntry.cell; SelectShapes reads it, so it must be filled
	/// before that call.
	/// </summary>
	internal float[] values;

	private List<GridHelper.ShapeEntry> shapes;

	public int GetHeight()
	{
		return height;
	}

	public void SetHeight(int value)
	{
		height = value;
		cellCount = height * width;
	}

	public int GetWidth()
	{
		return width;
	}

	public void SetWidth(int value)
	{
		width = value;
		cellCount = height * width;
	}

	public int GetCellCount()
	{
		return cellCount;
	}

	/// <summary>
	/// Defaults give a 480 by 480 grid; SetHeight and SetWidth keep cellCount in step.
	/// </summary>
	public RadarStation()
	{
		Name = "Halifax";
		SiteId = "XGO";
		CentreLatitude = 45.0989;
		CentreLongitude = -63.7033;
		LatitudeIncrement = 0.008994;
		LongitudeIncrement = 0.012741;
		height = 480;
		width = 480;
		cellCount = height * width;
		shapes = new List<GridHelper.ShapeEntry>();
	}

	/// <summary>
	/// Only the shape entries are dropped; grid geometry, axes and values stay as they are.
	/// </summary>
	internal void Clear()
	{
		shapes.Clear();
	}

	/// <summary>
	/// Reads the visibility, selection and brush that SelectShapes stored, so SelectShapes must run
	/// first.
	/// </summary>
	internal void DrawShapes(TGIS_LayerVector layer, TGIS_ParamsSectionVector sectionParams, System.Runtime.InteropServices.HandleRef graphics)
	{
		int fillMode = 0;
		layer.IgnoreShapeParams = false;
		for (int i = 0; i < shapes.Count; i++)
		{
			if (!shapes[i].isVisible)
			{
				continue;
			}
			// Selected shapes are drawn through the layer with their area colour set from the cell
			// brush; a shape without Params first gets sectionParams so the colour has somewhere
			// to go.
			if (shapes[i].isSelected)
			{
				TGIS_Shape shape = layer.GetShape(shapes[i].shapeUid);
				if (shape.Params == null)
				{
					shape.Params = sectionParams;
				}
				System.Drawing.SolidBrush brush = (System.Drawing.SolidBrush)shapes[i].brush.Wrapper;
				shape.Params.Area.Color = ConversionExtensions.ToTatukColor(brush.Color);
				shape.Draw();
			}
			else if (shapes[i].screenPoints != null && shapes[i].screenPoints.Length > 2)
			{
				// Unselected polygons with at least three points are filled directly through GDI+
				// using fill mode 0 (alternate), and the native point buffer is freed right after
				// each fill.
				IntPtr intPtr = NativeMethods.AllocPointArray(shapes[i].screenPoints);
				NativeMethods.GdipFillPolygonI(graphics, shapes[i].brush, intPtr, shapes[i].screenPoints.Length, fillMode);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
	}

	/// <summary>
	/// Rebuilds each entry's visibility, selection flag and brush for the current map view.
	/// </summary>
	internal void SelectShapes(TGIS_LayerVector layer, BrushCache brushes)
	{
		// Collects the UIDs of shapes selected in the layer before the parallel loop, which only
		// reads this dictionary.
		var selectedIndices = new Dictionary<long, int>();
		{
			for (int i = 0; i < layer.Items.Count; i++)
			{
				TGIS_Shape shape = layer.Items[i];
				if (shape.IsSelected)
				{
					selectedIndices.Add(shape.Uid, i);
				}
			}
		}
		// Each entry is reset first, so any entry that returns early stays hidden with no brush.
		Parallel.For(0, shapes.Count, delegate(int index)
		{
			GridHelper.ShapeEntry entry = shapes[index];
			entry.isVisible = false;
			entry.isSelected = false;
			entry.brush = default(System.Runtime.InteropServices.HandleRef);
			// Cells whose value is below 0.01 are never shown.
			if (values[entry.cell] >= 0.01f)
			{
				int maxY = 0;
				int minY = 0;
				int minX = 0;
				int maxX = 0;
				// Projects every map point to the viewer and tracks the screen bounding box of the
				// result.
				for (int j = 0; j < entry.mapPoints.Count; j++)
				{
					entry.screenPoints[j] = AppContext.MainForm.tgis_ViewerWnd_0.MapToScreen(entry.mapPoints[j]);
					if (j == 0)
					{
						minX = (maxX = entry.screenPoints[j].X);
						minY = (maxY = entry.screenPoints[j].Y);
					}
					else
					{
						if (entry.screenPoints[j].X < minX)
						{
							minX = entry.screenPoints[j].X;
						}
						if (entry.screenPoints[j].X > maxX)
						{
							maxX = entry.screenPoints[j].X;
						}
						if (entry.screenPoints[j].Y < minY)
						{
							minY = entry.screenPoints[j].Y;
						}
						if (entry.screenPoints[j].Y > maxY)
						{
							maxY = entry.screenPoints[j].Y;
						}
					}
				}
				// Hides polygons that lie entirely off the viewer or collapse to a line or a
				// point; for example, screen x values from -20 to -1 give maxX = -1 <= 0.
				if (maxY <= 0 || minY >= AppContext.MainForm.tgis_ViewerWnd_0.Height || maxX <= 0 || minX >= AppContext.MainForm.tgis_ViewerWnd_0.Width || minX == maxX || maxY == minY)
				{
					return;
				}
				if (selectedIndices.ContainsKey(entry.shapeUid))
				{
					entry.isSelected = true;
				}
				float value = values[entry.cell];
				entry.brush = brushes.GetBrush(value);
				entry.isVisible = true;
			}
		});
	}

	/// <summary>
	/// With the defaults the centre 45.0989 falls between latitude edges 45.094403 and 45.103397,
	/// so its row is 240; the same holds for the longitude column, giving 240*480+240 = 115440.
	/// </summary>
	public int GetIndex(double latitude, double longitude)
	{
		if (latitudes == null || longitudes == null)
		{
			BuildAxes();
		}
		if (!(latitude >= extent.YMin) || !(latitude <= extent.YMax) || !(longitude >= extent.XMin) || !(longitude <= extent.XMax))
		{
			throw new ArgumentOutOfRangeException("TStation.GetIndex()", string.Format("Cannot find radar cell index (lat={0}, lon={1}).", latitude, longitude));
		}
		// Rows follow latitude and columns follow longitude, combined below as row*width+column.
		int row = FindIndex(latitudes, 0, height, latitude);
		int column = FindIndex(longitudes, 0, width, longitude);
		return row * width + column;
	}

	/// <summary>
	/// Recursive binary search for i with axis[i] &lt; value &lt; axis[i+1]; both ends of the range
	/// are tested before halving.
	/// </summary>
	private int FindIndex(double[] axis, int low, int high, double value)
	{
		if (value > axis[low] && value < axis[low + 1])
		{
			return low;
		}
		if (value > axis[high - 1] && value < axis[high])
		{
			return high - 1;
		}
		// A value below axis[middle] searches [low, middle], otherwise [middle, high]; the guard
		// throws when the range can no longer shrink.
		if (low < high)
		{
			int middle = (high + low) / 2;
			if (value < axis[middle])
			{
				return FindIndex(axis, low, middle, value);
			}
			if (middle <= low || middle >= high)
			{
				throw new ArgumentOutOfRangeException("TStation.findIndex()", string.Format("Cannot find radar cell index (lat/lon={0}).", value));
			}
			return FindIndex(axis, middle, high, value);
		}
		throw new ArgumentOutOfRangeException("TStation.findIndex()", string.Format("Cannot find radar cell index (lat/lon={0}).", value));
	}

	/// <summary>
	/// Builds height+1 and width+1 cell edges, starting half a cell plus half the grid (240 cells
	/// for the 480 default) before the centre.
	/// </summary>
	private void BuildAxes()
	{
		// Any extent set earlier is replaced here.
		latitudes = new double[height + 1];
		longitudes = new double[width + 1];
		extent = default(TGIS_Extent);
		double latitude = CentreLatitude;
		double longitude = CentreLongitude;
		double latitudeStep = LatitudeIncrement;
		double longitudeStep = LongitudeIncrement;
		longitude -= longitudeStep / 2.0;
		latitude -= latitudeStep / 2.0;
		longitude -= longitudeStep * (double)(width / 2);
		latitude -= latitudeStep * (double)(height / 2);
		extent.XMin = longitude;
		extent.YMin = latitude;
		for (int i = 0; i < latitudes.Length; i++)
		{
			latitudes[i] = latitude;
			latitude += latitudeStep;
		}
		for (int j = 0; j < longitudes.Length; j++)
		{
			longitudes[j] = longitude;
			longitude += longitudeStep;
		}
		extent.XMax = longitude;
		extent.YMax = latitude;
	}

	/// <summary>
	/// Gives the same XMin and YMin as BuildAxes, without building the edge arrays; with the
	/// defaults XMin = -63.7033 - 0.0063705 - 240*0.012741 = -66.7675105.
	/// </summary>
	internal void UpdateExtent()
	{
		double latitude = CentreLatitude;
		double longitude = CentreLongitude;
		double latitudeStep = LatitudeIncrement;
		double longitudeStep = LongitudeIncrement;
		longitude -= longitudeStep / 2.0;
		latitude -= latitudeStep / 2.0;
		longitude -= longitudeStep * (double)(width / 2);
		latitude -= latitudeStep * (double)(height / 2);
		extent.XMin = longitude;
		extent.YMin = latitude;
		// Max edges are min plus a whole grid of cells: -66.7675105 + 480*0.012741 = -60.6518305.
		extent.XMax = longitude + longitudeStep * (double)width;
		extent.YMax = latitude + latitudeStep * (double)height;
	}

	/// <summary>
	/// Reads a header of "Key value" lines and returns true only when all eight keys appear; the
	/// values go into a new RadarStation, not into this one.
	/// </summary>
	internal bool LoadFromFile(string path)
	{
		bool[] keysFound = new bool[8];
		for (int i = 0; i < keysFound.Length; i++)
		{
			keysFound[i] = false;
		}
		RadarStation station;
		string siteIdKey = "SiteID ";
		string siteNameKey = "SiteName ";
		string latCentreKey = "LatCentre ";
		string lonCentreKey = "LonCentre ";
		string latIncrementKey = "LatitudeIncrement ";
		string lonIncrementKey = "LongitudeIncrement ";
		string heightKey = "Height ";
		string widthKey = "Width ";
		try
		{
			station = new RadarStation();
			// A later line for the same key overwrites an earlier one, and unknown lines are
			// ignored.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
					{
						if (line.StartsWith(siteIdKey))
						{
							station.SiteId = line.Substring(siteIdKey.Length);
							keysFound[0] = true;
						}
						else if (line.StartsWith(siteNameKey))
						{
							station.Name = line.Substring(siteNameKey.Length);
							keysFound[1] = true;
						}
						else if (line.StartsWith(latCentreKey))
						{
							// The coordinates are parsed with the invariant culture; Height and
							// Width use Convert.ToInt32 with the current culture.
							station.CentreLatitude = Convert.ToDouble(line.Substring(latCentreKey.Length), CultureInfo.InvariantCulture);
							keysFound[2] = true;
						}
						else if (line.StartsWith(lonCentreKey))
						{
							station.CentreLongitude = Convert.ToDouble(line.Substring(lonCentreKey.Length), CultureInfo.InvariantCulture);
							keysFound[3] = true;
						}
						else if (line.StartsWith(latIncrementKey))
						{
							station.LatitudeIncrement = Convert.ToDouble(line.Substring(latIncrementKey.Length), CultureInfo.InvariantCulture);
							keysFound[4] = true;
						}
						else if (line.StartsWith(lonIncrementKey))
						{
							station.LongitudeIncrement = Convert.ToDouble(line.Substring(lonIncrementKey.Length), CultureInfo.InvariantCulture);
							keysFound[5] = true;
						}
						else if (line.StartsWith(heightKey))
						{
							station.SetHeight(Convert.ToInt32(line.Substring(heightKey.Length)));
							keysFound[6] = true;
						}
						else if (line.StartsWith(widthKey))
						{
							station.SetWidth(Convert.ToInt32(line.Substring(widthKey.Length)));
							keysFound[7] = true;
						}
						else if (line.StartsWith("Data "))
						{
							// Reading stops at the first line starting with "Data ", so keys after
							// it are never seen.
							break;
						}
					}
				}
			}
			// Any missing key shows a message naming the file and returns false, and the new
			// station is discarded.
			for (int i = 0; i < keysFound.Length; i++)
			{
				if (!keysFound[i])
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3413"), Path.GetFileName(path)), MessageBoxIcon.Hand);
					return false;
				}
			}
			// On success the parsed station becomes the manager's LayerStyleInstance.
			AppContext.MainForm.radarDataManager.LayerStyleInstance = station;
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	/// <summary>
	/// Stores the shape's UID and grid cell together with its points, which are read from part 0.
	/// </summary>
	internal void AddShape(TGIS_Shape shape, int cellIndex)
	{
		GridHelper.ShapeEntry item = new GridHelper.ShapeEntry(shape.Uid, cellIndex);
		{
			int numPoints = shape.GetNumPoints();
			for (int i = 0; i < numPoints; i++)
			{
				TGIS_Point point = shape.GetPoint(0, i);
				item.mapPoints.Add(point);
			}
		}
		// Sized to match mapPoints so SelectShapes can write projected points without allocating.
		item.screenPoints = new System.Drawing.Point[item.mapPoints.Count];
		shapes.Add(item);
	}

	/// <summary>
	/// Only entries that got a brush in the last SelectShapes pass get a style; styles must not
	/// already hold their UIDs, since Dictionary.Add throws on a duplicate key.
	/// </summary>
	internal void FillBrushMap(Dictionary<long, KmlExporter.ShapeStyle> styles, TGIS_ParamsSectionVector sectionParams)
	{
		for (int i = 0; i < shapes.Count; i++)
		{
			if (shapes[i].brush.Wrapper == null)
			{
				continue;
			}
			System.Drawing.SolidBrush solidBrush = (System.Drawing.SolidBrush)shapes[i].brush.Wrapper;
			KmlExporter.ShapeStyle style = new KmlExporter.ShapeStyle();
			style.FillColor = ConversionExtensions.ToTatukColor(solidBrush.Color);
			style.OutlineWidth = sectionParams.Area.OutlineWidth;
			style.Pattern = sectionParams.Area.Pattern;
			styles.Add(shapes[i].shapeUid, style);
		}
	}
}
