// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): grids of a NetCDF file that follows the
// CF conventions. A grid is a numeric variable of two or more dimensions whose last two are Y and X,
// with a coordinate variable for each of them, or with two-dimensional latitude and longitude named
// by its "coordinates" attribute; dimensions before Y are time (a coordinate with "units since") and
// level. Latitude and longitude come from those coordinates, or from projected x and y through the
// grid's CF grid mapping (see Projection.cs); other grids throw NotSupportedException when asked for
// them.
using System;
using System.Collections.Generic;
using ucar.nc2;
using ucar.nc2.dataset;
using ucar.nc2.ft;
using ucar.unidata.geoloc;

namespace ucar.nc2.dt
{
	public interface GridCoordSystem
	{
		/// <summary>Latitude and longitude of the grid point at column x, row y.</summary>
		LatLonPoint getLatLon(int xindex, int yindex);
	}
}

namespace ucar.nc2.dt.grid
{
	public class GridDataset : FeatureDataset
	{
		private readonly NetcdfDataset file;
		private readonly java.util.ArrayList grids = new java.util.ArrayList();

		private GridDataset(NetcdfDataset file)
		{
			this.file = file;
			foreach (Variable variable in file.Variables)
			{
				GeoGrid grid = GeoGrid.TryCreate(file, (VariableDS)variable);
				if (grid != null)
				{
					grids.Add(grid);
				}
			}
		}

		/// <summary>Opens a NetCDF file; throws an IOException when it is not one.</summary>
		public static GridDataset open(string location)
		{
			return new GridDataset(new NetcdfDataset(location));
		}

		/// <summary>The grids, as GeoGrid objects.</summary>
		public java.util.List getGrids()
		{
			return grids;
		}

		public VariableSimpleIF getDataVariable(string shortName)
		{
			return file.findVariable(shortName);
		}

		public void close()
		{
			file.close();
		}
	}

	public class GeoGrid
	{
		private readonly VariableDS variable;
		private readonly int timeIndex;
		private readonly int levelIndex;
		private readonly CoordSystem coordSystem;

		private GeoGrid(VariableDS variable, int timeIndex, int levelIndex, CoordSystem coordSystem)
		{
			this.variable = variable;
			this.timeIndex = timeIndex;
			this.levelIndex = levelIndex;
			this.coordSystem = coordSystem;
		}

		/// <summary>The grid of a variable, or null when the variable is not a grid.</summary>
		internal static GeoGrid TryCreate(NetcdfFile file, VariableDS variable)
		{
			int rank = variable.Dimensions.Length;
			if (rank < 2 || variable.DataType == NetCdfNative.NC_CHAR || variable.DataType == NetCdfNative.NC_STRING
				|| Coordinates.IsLatitude(variable) || Coordinates.IsLongitude(variable))
			{
				return null;
			}
			Dimension y = variable.Dimensions[rank - 2];
			Dimension x = variable.Dimensions[rank - 1];
			Variable xAxis = Coordinates.Find(file, x);
			Variable yAxis = Coordinates.Find(file, y);
			Variable latitude = null;
			Variable longitude = null;
			string names = variable.TextAttribute("coordinates");
			if (names != null)
			{
				foreach (string name in names.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Variable candidate = file.findVariable(name);
					if (candidate != null && candidate.Dimensions.Length == 2 && candidate.Dimensions[0] == y && candidate.Dimensions[1] == x)
					{
						if (Coordinates.IsLatitude(candidate))
						{
							latitude = candidate;
						}
						else if (Coordinates.IsLongitude(candidate))
						{
							longitude = candidate;
						}
					}
				}
			}
			bool twoDimensional = latitude != null && longitude != null;
			if (!twoDimensional && (xAxis == null || yAxis == null))
			{
				return null;
			}
			int timeIndex = -1;
			int levelIndex = -1;
			for (int i = 0; i < rank - 2; i++)
			{
				Variable axis = Coordinates.Find(file, variable.Dimensions[i]);
				if (timeIndex < 0 && axis != null && Coordinates.IsTime(axis))
				{
					timeIndex = i;
				}
				else if (levelIndex < 0)
				{
					levelIndex = i;
				}
			}
			CoordSystem coordSystem = twoDimensional
				? new CoordSystem(latitude, longitude, x.getLength())
				: new CoordSystem(xAxis, yAxis, variable.TextAttribute("grid_mapping"));
			return new GeoGrid(variable, timeIndex, levelIndex, coordSystem);
		}

		public string getName()
		{
			return variable.ShortName;
		}

		/// <summary>The units attribute, or null.</summary>
		public string getUnitsString()
		{
			return variable.TextAttribute("units")?.Trim();
		}

		public Dimension getXDimension()
		{
			return variable.Dimensions[variable.Dimensions.Length - 1];
		}

		public Dimension getYDimension()
		{
			return variable.Dimensions[variable.Dimensions.Length - 2];
		}

		public GridCoordSystem getCoordinateSystem()
		{
			return coordSystem;
		}

		/// <summary>The Y-by-X values at one time and one level (either is ignored when the grid has
		/// no such dimension).</summary>
		public ucar.ma2.Array readYXData(int t, int z)
		{
			int rank = variable.Dimensions.Length;
			int[] start = new int[rank];
			int[] count = new int[rank];
			for (int i = 0; i < rank; i++)
			{
				count[i] = i < rank - 2 ? 1 : variable.Dimensions[i].getLength();
			}
			if (timeIndex >= 0)
			{
				start[timeIndex] = t;
			}
			if (levelIndex >= 0)
			{
				start[levelIndex] = z;
			}
			return Reshape(variable.Read(start, count), count, rank - 2);
		}

		/// <summary>All the values at one time (ignored when the grid has no time dimension).</summary>
		public ucar.ma2.Array readVolumeData(int t)
		{
			int[] start = new int[variable.Dimensions.Length];
			int[] count = variable.Shape;
			if (timeIndex >= 0)
			{
				start[timeIndex] = t;
				count[timeIndex] = 1;
			}
			return variable.Read(start, count);
		}

		/// <summary>The same values with the shape from dimension "from" on.</summary>
		private static ucar.ma2.Array Reshape(ucar.ma2.Array array, int[] count, int from)
		{
			int[] shape = new int[count.Length - from];
			System.Array.Copy(count, from, shape, 0, shape.Length);
			double[] values = new double[array.getSize()];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = array.getDouble(i);
			}
			return new ucar.ma2.Array(shape, values);
		}
	}

	/// <summary>How variables are recognized as coordinates (CF conventions).</summary>
	internal static class Coordinates
	{
		/// <summary>The coordinate variable of a dimension (one-dimensional, named as it), or null.</summary>
		internal static Variable Find(NetcdfFile file, Dimension dimension)
		{
			Variable variable = file.findVariable(dimension.getName());
			return variable != null && variable.Dimensions.Length == 1 && variable.Dimensions[0] == dimension ? variable : null;
		}

		private static string Lower(Variable variable, string attribute)
		{
			return variable.TextAttribute(attribute)?.Trim().ToLowerInvariant() ?? string.Empty;
		}

		private static readonly string[] LatitudeUnits = { "degrees_north", "degree_north", "degrees_n", "degree_n", "degreesn", "degreen" };
		private static readonly string[] LongitudeUnits = { "degrees_east", "degree_east", "degrees_e", "degree_e", "degreese", "degreee" };

		internal static bool IsLatitude(Variable variable)
		{
			return Lower(variable, "standard_name") == "latitude" || Array.IndexOf(LatitudeUnits, Lower(variable, "units")) >= 0;
		}

		internal static bool IsLongitude(Variable variable)
		{
			return Lower(variable, "standard_name") == "longitude" || Array.IndexOf(LongitudeUnits, Lower(variable, "units")) >= 0;
		}

		internal static bool IsTime(Variable variable)
		{
			return Lower(variable, "units").Contains(" since ") || Lower(variable, "axis") == "t" || Lower(variable, "standard_name") == "time";
		}
	}

	internal class CoordSystem : ucar.nc2.dt.GridCoordSystem
	{
		private readonly Variable xAxis;
		private readonly Variable yAxis;
		private readonly string gridMapping;
		private readonly Variable latitude;
		private readonly Variable longitude;
		private readonly int width;
		private ucar.ma2.Array xValues;
		private ucar.ma2.Array yValues;
		private Projection projection;
		private double xScale;
		private double yScale;

		internal CoordSystem(Variable xAxis, Variable yAxis, string gridMapping)
		{
			this.xAxis = xAxis;
			this.yAxis = yAxis;
			this.gridMapping = gridMapping;
		}

		internal CoordSystem(Variable latitude, Variable longitude, int width)
		{
			this.latitude = latitude;
			this.longitude = longitude;
			this.width = width;
		}

		public LatLonPoint getLatLon(int xindex, int yindex)
		{
			if (xValues == null)
			{
				if (latitude != null)
				{
					yValues = latitude.read();
					xValues = longitude.read();
				}
				else if (Coordinates.IsLongitude(xAxis) && Coordinates.IsLatitude(yAxis))
				{
					xValues = xAxis.read();
					yValues = yAxis.read();
				}
				else
				{
					Variable mapping = gridMapping != null ? xAxis.File.findVariable(gridMapping) : null;
					projection = mapping != null ? Projection.Create(mapping) : null;
					if (projection == null)
					{
						throw new NotSupportedException("Grid coordinates " + xAxis.ShortName + " and " + yAxis.ShortName
							+ (gridMapping != null ? " (grid mapping " + gridMapping + ")" : string.Empty) + " are not converted to latitude and longitude.");
					}
					xValues = xAxis.read();
					yValues = yAxis.read();
					xScale = Projection.MetresPer(xAxis);
					yScale = Projection.MetresPer(yAxis);
				}
			}
			if (latitude != null)
			{
				int element = yindex * width + xindex;
				return new LatLonPoint(yValues.getDouble(element), xValues.getDouble(element));
			}
			if (projection != null)
			{
				return projection.ToLatLon(xValues.getDouble(xindex) * xScale, yValues.getDouble(yindex) * yScale);
			}
			return new LatLonPoint(yValues.getDouble(yindex), xValues.getDouble(xindex));
		}
	}
}

namespace ucar.unidata.geoloc
{
	public class LatLonPoint
	{
		private readonly double latitude;
		private readonly double longitude;

		internal LatLonPoint(double latitude, double longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
		}

		public double getLatitude()
		{
			return latitude;
		}

		public double getLongitude()
		{
			return longitude;
		}
	}
}

namespace ucar.unidata.geoloc.projection
{
	/// <summary>The program imports this namespace but names nothing in it; this type only makes the
	/// namespace exist.</summary>
	internal static class NamespaceMarker
	{
	}
}
