// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): feature datasets and their variables,
// which read their data "enhanced": packed numbers unpacked by scale_factor and add_offset, and
// values equal to _FillValue or missing_value given as NaN.
using System.IO;
using ucar.nc2.dt.grid;

namespace ucar.nc2.dataset
{
	public class VariableDS : Variable
	{
		internal VariableDS(NetcdfFile file, int varid, string name, Dimension[] dimensions)
			: base(file, varid, name, dimensions)
		{
		}

		internal override ucar.ma2.Array Read(int[] start, int[] count)
		{
			if (DataType == NetCdfNative.NC_CHAR || DataType == NetCdfNative.NC_STRING)
			{
				return base.Read(start, count);
			}
			double[] values = NetCdfNative.ReadDoubles(File.Id, VarId, start, count);
			double? fill = NumericAttribute("_FillValue");
			double? missing = NumericAttribute("missing_value");
			double scale = NumericAttribute("scale_factor") ?? 1.0;
			double offset = NumericAttribute("add_offset") ?? 0.0;
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] == fill || values[i] == missing)
				{
					values[i] = double.NaN;
				}
				else
				{
					values[i] = values[i] * scale + offset;
				}
			}
			return new ucar.ma2.Array(count, values);
		}

		/// <summary>The variable's first (for a scalar, only) value as a whole number.</summary>
		public long readScalarLong()
		{
			long raw = NetCdfNative.ReadFirstLong(File.Id, VarId, Dimensions.Length);
			double? scale = NumericAttribute("scale_factor");
			double? offset = NumericAttribute("add_offset");
			if (scale == null && offset == null)
			{
				return raw;
			}
			return (long)(raw * (scale ?? 1.0) + (offset ?? 0.0));
		}
	}

	/// <summary>A NetCDF file whose variables read enhanced.</summary>
	internal class NetcdfDataset : NetcdfFile
	{
		internal NetcdfDataset(string location)
			: base(location)
		{
		}

		internal override Variable CreateVariable(int varid, string name, Dimension[] dimensions)
		{
			return new VariableDS(this, varid, name, dimensions);
		}
	}
}

namespace ucar.nc2.constants
{
	public enum FeatureType
	{
		GRID,
		RADIAL
	}
}

namespace ucar.nc2.ft
{
	using ucar.nc2.constants;

	public interface FeatureDataset
	{
		/// <summary>The variable of that name in the dataset, or null.</summary>
		VariableSimpleIF getDataVariable(string shortName);

		void close();
	}

	public static class FeatureDatasetFactoryManager
	{
		/// <summary>Opens a grid dataset (a NetCDF file). Radial radar datasets are not read here: asking
		/// for one throws an IOException. The task argument is not used.</summary>
		public static FeatureDataset open(FeatureType wantFeatureType, string location, object task, java.util.Formatter errlog)
		{
			if (wantFeatureType == FeatureType.RADIAL)
			{
				throw new IOException("Radial radar datasets are not read: " + location);
			}
			return GridDataset.open(location);
		}
	}
}
