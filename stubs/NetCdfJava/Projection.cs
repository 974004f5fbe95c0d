// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): latitude and longitude of projected grid
// coordinates, for the CF grid mappings polar_stereographic and lambert_conformal_conic (on a sphere:
// earth_radius, else 6371229 m) and latitude_longitude. Other mappings are not converted.
using System;
using ucar.unidata.geoloc;

namespace ucar.nc2.dt.grid
{
	internal abstract class Projection
	{
		private const double DefaultEarthRadius = 6371229.0;

		protected double Radius;
		protected double FalseEasting;
		protected double FalseNorthing;

		/// <summary>The projection of a grid mapping variable, or null when its mapping is not one of
		/// those converted.</summary>
		internal static Projection Create(Variable mapping)
		{
			Projection projection;
			switch (mapping.TextAttribute("grid_mapping_name")?.Trim())
			{
				case "polar_stereographic":
					projection = new PolarStereographic(mapping);
					break;
				case "lambert_conformal_conic":
					projection = new LambertConformal(mapping);
					break;
				case "latitude_longitude":
					return new LatitudeLongitude();
				default:
					return null;
			}
			projection.Radius = mapping.NumericAttribute("earth_radius") ?? DefaultEarthRadius;
			projection.FalseEasting = mapping.NumericAttribute("false_easting") ?? 0.0;
			projection.FalseNorthing = mapping.NumericAttribute("false_northing") ?? 0.0;
			return projection;
		}

		/// <summary>Metres per unit of a projection coordinate (its units are metres or kilometres).</summary>
		internal static double MetresPer(Variable axis)
		{
			string units = axis.TextAttribute("units")?.Trim().ToLowerInvariant() ?? string.Empty;
			// Only "km" or a unit spelled from "kilomet" scales by 1000. Any other text, and a
			// missing units attribute, is taken as metres.
			return units == "km" || units.StartsWith("kilomet") ? 1000.0 : 1.0;
		}

		protected static double Radians(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}

		protected static double Degrees(double radians)
		{
			return radians * 180.0 / Math.PI;
		}

		/// <summary>Latitude and longitude of projected x and y in metres.</summary>
		internal abstract LatLonPoint ToLatLon(double x, double y);

		private class LatitudeLongitude : Projection
		{
			internal override LatLonPoint ToLatLon(double x, double y)
			{
				return new LatLonPoint(y, x);
			}
		}

		private class PolarStereographic : Projection
		{
			private readonly double centralLongitude;
			private readonly bool north;
			private readonly double scale;

			internal PolarStereographic(Variable mapping)
			{
				centralLongitude = Radians(mapping.NumericAttribute("straight_vertical_longitude_from_pole")
					?? mapping.NumericAttribute("longitude_of_projection_origin") ?? 0.0);
				north = (mapping.NumericAttribute("latitude_of_projection_origin") ?? 90.0) > 0.0;
				double? standardParallel = mapping.NumericAttribute("standard_parallel");
				scale = standardParallel != null
					? (1.0 + Math.Sin(Math.Abs(Radians(standardParallel.Value)))) / 2.0
					: mapping.NumericAttribute("scale_factor_at_projection_origin") ?? 1.0;
			}

			internal override LatLonPoint ToLatLon(double x, double y)
			{
				x -= FalseEasting;
				y -= FalseNorthing;
				double rho = Math.Sqrt(x * x + y * y);
				double colatitude = 2.0 * Math.Atan(rho / (2.0 * Radius * scale));
				double latitude = Math.PI / 2.0 - colatitude;
				double longitude = centralLongitude + (north ? Math.Atan2(x, -y) : Math.Atan2(x, y));
				return new LatLonPoint(Degrees(north ? latitude : -latitude), Degrees(Normalize(longitude)));
			}
		}

		private class LambertConformal : Projection
		{
			private readonly double centralLongitude;
			private readonly double n;
			private readonly double f;
			private readonly double rho0;

			internal LambertConformal(Variable mapping)
			{
				double[] parallels = mapping.NumericAttributeValues("standard_parallel") ?? new double[] { 0.0 };
				double phi1 = Radians(parallels[0]);
				double phi2 = Radians(parallels.Length > 1 ? parallels[1] : parallels[0]);
				double phi0 = Radians(mapping.NumericAttribute("latitude_of_projection_origin") ?? parallels[0]);
				centralLongitude = Radians(mapping.NumericAttribute("longitude_of_central_meridian") ?? 0.0);
				n = Math.Abs(phi1 - phi2) < 1e-10
					? Math.Sin(phi1)
					: Math.Log(Math.Cos(phi1) / Math.Cos(phi2)) / Math.Log(Math.Tan(Math.PI / 4.0 + phi2 / 2.0) / Math.Tan(Math.PI / 4.0 + phi1 / 2.0));
				f = Math.Cos(phi1) * Math.Pow(Math.Tan(Math.PI / 4.0 + phi1 / 2.0), n) / n;
				rho0 = f / Math.Pow(Math.Tan(Math.PI / 4.0 + phi0 / 2.0), n);
			}

			internal override LatLonPoint ToLatLon(double x, double y)
			{
				x = (x - FalseEasting) / Radius;
				y = rho0 - (y - FalseNorthing) / Radius;
				double rho = Math.Sign(n) * Math.Sqrt(x * x + y * y);
				double theta = n > 0 ? Math.Atan2(x, y) : Math.Atan2(-x, -y);
				double latitude = rho == 0.0
					? Math.Sign(n) * Math.PI / 2.0
					: 2.0 * Math.Atan(Math.Pow(f / rho, 1.0 / n)) - Math.PI / 2.0;
				return new LatLonPoint(Degrees(latitude), Degrees(Normalize(centralLongitude + theta / n)));
			}
		}

		/// <summary>A longitude in radians brought into -180 to 180 degrees.</summary>
		private static double Normalize(double longitude)
		{
			while (longitude > Math.PI)
			{
				longitude -= 2.0 * Math.PI;
			}
			while (longitude < -Math.PI)
			{
				longitude += 2.0 * Math.PI;
			}
			return longitude;
		}
	}
}
