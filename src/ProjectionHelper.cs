/*
 * Converts planar metre offsets in an Albers equal-area projection on NAD83 into WGS84
 * longitude/latitude through TatukGIS. Configure or Initialize must run before either conversion
 * method, because both use the two coordinate systems it builds. The Albers system takes the given
 * latitude as its origin and places standard parallels one degree on each side, so latitude 35
 * gives parallels 34 and 36. Numbers are formatted with the invariant culture, so the WKT always
 * uses '.' decimals regardless of locale.
 */
using System.Globalization;
using TatukGIS.NDK;

internal class ProjectionHelper
{
	public const string WktWgs84 = "GEOGCS[\"WGS84\", DATUM[\"WGS84\", SPHEROID[\"WGS84\", 6378137.0, 298.257223563]], PRIMEM[\"Greenwich\", 0.0], UNIT[\"degree\",0.017453292519943295], AXIS[\"Longitude\",EAST], AXIS[\"Latitude\",NORTH]]";

	private TGIS_CSCoordinateSystem wgs84;

	private TGIS_CSCoordinateSystem albers;

	public void Configure(IBinaryRecord record)
	{
		// ReadMaxValue is passed as the central meridian and ReadMinValue as the origin latitude.
		Initialize(record.ReadMaxValue(), record.ReadMinValue());
	}

	public void Initialize(double centralMeridian, double latitude)
	{
		albers = BuildAlbersSystem(centralMeridian, latitude);
		wgs84 = TGIS_CSFactory.ByWKT("GEOGCS[\"WGS84\", DATUM[\"WGS84\", SPHEROID[\"WGS84\", 6378137.0, 298.257223563]], PRIMEM[\"Greenwich\", 0.0], UNIT[\"degree\",0.017453292519943295], AXIS[\"Longitude\",EAST], AXIS[\"Latitude\",NORTH]]");
	}

	private TGIS_CSCoordinateSystem BuildAlbersSystem(double centralMeridian, double latitude)
	{
		return TGIS_CSFactory.ByWKT("PROJCS[\"Albers_Conic_Equal_Area\",GEOGCS[\"NAD83\",DATUM[\"NAD83\",SPHEROID[\"GRS_1980\",6378137.0,298.25722210100002],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.017453292519943295]],PROJECTION[\"Albers_Conic_Equal_Area\"],PARAMETER[\"false_easting\",0.0],PARAMETER[\"false_northing\",0.0],PARAMETER[\"central_meridian\"," + centralMeridian.ToString(CultureInfo.InvariantCulture) + "],PARAMETER[\"standard_parallel_1\"," + (latitude - 1.0).ToString(CultureInfo.InvariantCulture) + "],PARAMETER[\"standard_parallel_2\"," + (latitude + 1.0).ToString(CultureInfo.InvariantCulture) + "],PARAMETER[\"latitude_of_origin\"," + latitude.ToString(CultureInfo.InvariantCulture) + "],UNIT[\"metre\",1.0]]");
	}

	internal TGIS_Point ToWgs84Point(double x, double y)
	{
		TGIS_Point origin = new TGIS_Point(x, y);
		return albers.ToCS(wgs84, origin);
	}

	internal double[] ToWgs84Coordinates(double x, double y)
	{
		TGIS_Point point = new TGIS_Point(x, y);
		point = albers.ToCS(wgs84, point);
		// Returns {X, Y}, that is, {longitude, latitude}, following the WGS84 axis order.
		return new double[2] { point.X, point.Y };
	}
}
