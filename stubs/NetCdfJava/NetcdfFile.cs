// Stand-in for NetCDF-Java (the ucar.* namespaces, and the few java.* classes the program uses with
// them), written for .NET: NetCDF files, their variables, dimensions, attributes and arrays are read
// through Debian's NetCDF C library (libnetcdf.so.19, package libnetcdf19), so NetCDF-3 and NetCDF-4
// files are read and other formats (GRIB, NIDS) fail to open with an IOException. Only the root
// group of a NetCDF-4 file is seen. Only what the program calls.
using System;
using System.Collections.Generic;

namespace ucar.nc2
{
	public class NetcdfFile
	{
		private readonly List<Variable> variables = new List<Variable>();

		protected NetcdfFile(string location)
		{
			Id = NetCdfNative.Open(location);
			try
			{
				var dimensions = new Dictionary<int, Dimension>();
				int count = NetCdfNative.VariableCount(Id);
				for (int varid = 0; varid < count; varid++)
				{
					int[] dimids = NetCdfNative.VariableDimensionIds(Id, varid);
					var shape = new Dimension[dimids.Length];
					for (int i = 0; i < dimids.Length; i++)
					{
						if (!dimensions.TryGetValue(dimids[i], out Dimension dimension))
						{
							dimension = new Dimension(NetCdfNative.DimensionName(Id, dimids[i]), NetCdfNative.DimensionLength(Id, dimids[i]));
							dimensions.Add(dimids[i], dimension);
						}
						shape[i] = dimension;
					}
					variables.Add(CreateVariable(varid, NetCdfNative.VariableName(Id, varid), shape));
				}
			}
			catch
			{
				NetCdfNative.Close(Id);
				throw;
			}
		}

		internal int Id { get; }

		internal IList<Variable> Variables
		{
			get { return variables; }
		}

		/// <summary>Opens a file for reading; throws an IOException when it is not a NetCDF file.</summary>
		public static NetcdfFile open(string location)
		{
			return new NetcdfFile(location);
		}

		internal virtual Variable CreateVariable(int varid, string name, Dimension[] dimensions)
		{
			return new Variable(this, varid, name, dimensions);
		}

		/// <summary>The variable of that name, or null.</summary>
		public Variable findVariable(string name)
		{
			foreach (Variable variable in variables)
			{
				if (variable.ShortName == name)
				{
					return variable;
				}
			}
			return null;
		}

		public void close()
		{
			NetCdfNative.Close(Id);
		}
	}

	public class Dimension
	{
		private readonly string name;
		private readonly int length;

		internal Dimension(string name, int length)
		{
			this.name = name;
			this.length = length;
		}

		public string getName()
		{
			return name;
		}

		public int getLength()
		{
			return length;
		}
	}

	/// <summary>A variable as a feature dataset lists it.</summary>
	public interface VariableSimpleIF
	{
	}

	public class Variable : VariableSimpleIF
	{
		internal Variable(NetcdfFile file, int varid, string name, Dimension[] dimensions)
		{
			File = file;
			VarId = varid;
			ShortName = name;
			Dimensions = dimensions;
			DataType = NetCdfNative.VariableType(file.Id, varid);
		}

		internal NetcdfFile File { get; }

		internal int VarId { get; }

		internal string ShortName { get; }

		internal Dimension[] Dimensions { get; }

		internal int DataType { get; }

		internal int[] Shape
		{
			get
			{
				int[] shape = new int[Dimensions.Length];
				for (int i = 0; i < shape.Length; i++)
				{
					shape[i] = Dimensions[i].getLength();
				}
				return shape;
			}
		}

		/// <summary>A text attribute of the variable, or null.</summary>
		internal string TextAttribute(string name)
		{
			return NetCdfNative.TextAttribute(File.Id, VarId, name);
		}

		/// <summary>The first number of a numeric attribute of the variable, or null.</summary>
		internal double? NumericAttribute(string name)
		{
			double[] values = NumericAttributeValues(name);
			return values != null && values.Length > 0 ? values[0] : (double?)null;
		}

		/// <summary>The numbers of a numeric attribute of the variable, or null.</summary>
		internal double[] NumericAttributeValues(string name)
		{
			return NetCdfNative.NumericAttribute(File.Id, VarId, name);
		}

		/// <summary>The name with the characters that need it escaped by a backslash.</summary>
		public string getFullNameEscaped()
		{
			var escaped = new System.Text.StringBuilder();
			foreach (char c in ShortName)
			{
				if (c == '.' || c == '/' || c == '\\' || c == '(' || c == ')' || char.IsWhiteSpace(c))
				{
					escaped.Append('\\');
				}
				escaped.Append(c);
			}
			return escaped.ToString();
		}

		/// <summary>All the data: numbers as stored (text variables give strings, the last dimension of a
		/// char variable being the length of each string).</summary>
		public ucar.ma2.Array read()
		{
			int[] shape = Shape;
			return Read(new int[shape.Length], shape);
		}

		internal virtual ucar.ma2.Array Read(int[] start, int[] count)
		{
			if (DataType == NetCdfNative.NC_STRING)
			{
				return new ucar.ma2.Array(count, NetCdfNative.ReadStrings(File.Id, VarId, start, count));
			}
			if (DataType == NetCdfNative.NC_CHAR)
			{
				byte[] chars = NetCdfNative.ReadChars(File.Id, VarId, start, count);
				if (count.Length == 0)
				{
					return new ucar.ma2.Array(count, new object[] { ((char)chars[0]).ToString() });
				}
				int width = count[count.Length - 1];
				int[] shape = new int[count.Length - 1];
				System.Array.Copy(count, shape, shape.Length);
				object[] strings = new object[width == 0 ? 0 : chars.Length / width];
				for (int i = 0; i < strings.Length; i++)
				{
					strings[i] = System.Text.Encoding.UTF8.GetString(chars, i * width, width).TrimEnd('\0');
				}
				return new ucar.ma2.Array(shape, strings);
			}
			return new ucar.ma2.Array(count, NetCdfNative.ReadDoubles(File.Id, VarId, start, count));
		}
	}
}
