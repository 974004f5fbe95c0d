// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): the calls into Debian's NetCDF C library
// (package libnetcdf19) that the reading classes use.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ucar.nc2
{
	internal static class NetCdfNative
	{
		private const string Library = "libnetcdf.so.19";

		internal const int NC_NOWRITE = 0;
		internal const int NC_GLOBAL = -1;
		internal const int NC_CHAR = 2;
		internal const int NC_STRING = 12;
		private const int NameBufferSize = 257;

		[DllImport(Library)]
		private static extern int nc_open(string path, int mode, out int ncid);

		[DllImport(Library)]
		private static extern int nc_close(int ncid);

		[DllImport(Library)]
		private static extern IntPtr nc_strerror(int status);

		[DllImport(Library)]
		private static extern int nc_inq_nvars(int ncid, out int nvars);

		[DllImport(Library)]
		private static extern int nc_inq_varname(int ncid, int varid, byte[] name);

		[DllImport(Library)]
		private static extern int nc_inq_vartype(int ncid, int varid, out int xtype);

		[DllImport(Library)]
		private static extern int nc_inq_varndims(int ncid, int varid, out int ndims);

		[DllImport(Library)]
		private static extern int nc_inq_vardimid(int ncid, int varid, int[] dimids);

		[DllImport(Library)]
		private static extern int nc_inq_dimname(int ncid, int dimid, byte[] name);

		[DllImport(Library)]
		private static extern int nc_inq_dimlen(int ncid, int dimid, out UIntPtr length);

		[DllImport(Library)]
		private static extern int nc_inq_att(int ncid, int varid, string name, out int xtype, out UIntPtr length);

		[DllImport(Library)]
		private static extern int nc_get_att_text(int ncid, int varid, string name, byte[] value);

		[DllImport(Library)]
		private static extern int nc_get_att_double(int ncid, int varid, string name, double[] value);

		[DllImport(Library)]
		private static extern int nc_get_vara_double(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, double[] values);

		[DllImport(Library)]
		private static extern int nc_get_vara_text(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, byte[] values);

		[DllImport(Library)]
		private static extern int nc_get_vara_string(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, IntPtr[] values);

		[DllImport(Library)]
		private static extern int nc_free_string(UIntPtr length, IntPtr[] values);

		[DllImport(Library)]
		private static extern int nc_get_var1_longlong(int ncid, int varid, UIntPtr[] index, long[] value);

		private static void Check(int status, string what)
		{
			if (status != 0)
			{
				throw new IOException(what + ": " + Marshal.PtrToStringAnsi(nc_strerror(status)));
			}
		}

		private static string ToName(byte[] buffer)
		{
			int length = Array.IndexOf(buffer, (byte)0);
			return Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
		}

		internal static int Open(string path)
		{
			Check(nc_open(path, NC_NOWRITE, out int ncid), path);
			return ncid;
		}

		internal static void Close(int ncid)
		{
			Check(nc_close(ncid), "close");
		}

		internal static int VariableCount(int ncid)
		{
			Check(nc_inq_nvars(ncid, out int count), "variables");
			return count;
		}

		internal static string VariableName(int ncid, int varid)
		{
			byte[] buffer = new byte[NameBufferSize];
			Check(nc_inq_varname(ncid, varid, buffer), "variable name");
			return ToName(buffer);
		}

		internal static int VariableType(int ncid, int varid)
		{
			Check(nc_inq_vartype(ncid, varid, out int xtype), "variable type");
			return xtype;
		}

		internal static int[] VariableDimensionIds(int ncid, int varid)
		{
			Check(nc_inq_varndims(ncid, varid, out int rank), "variable rank");
			int[] dimids = new int[rank];
			Check(nc_inq_vardimid(ncid, varid, dimids), "variable dimensions");
			return dimids;
		}

		internal static string DimensionName(int ncid, int dimid)
		{
			byte[] buffer = new byte[NameBufferSize];
			Check(nc_inq_dimname(ncid, dimid, buffer), "dimension name");
			return ToName(buffer);
		}

		internal static int DimensionLength(int ncid, int dimid)
		{
			Check(nc_inq_dimlen(ncid, dimid, out UIntPtr length), "dimension length");
			return (int)length.ToUInt64();
		}

		/// <summary>The attribute as text, or null when the variable has no such text attribute.</summary>
		internal static string TextAttribute(int ncid, int varid, string name)
		{
			if (nc_inq_att(ncid, varid, name, out int xtype, out UIntPtr length) != 0 || xtype != NC_CHAR)
			{
				return null;
			}
			byte[] buffer = new byte[(int)length.ToUInt64()];
			Check(nc_get_att_text(ncid, varid, name, buffer), name);
			return ToName(buffer);
		}

		/// <summary>The attribute's numbers, or null when the variable has no such numeric attribute.</summary>
		internal static double[] NumericAttribute(int ncid, int varid, string name)
		{
			if (nc_inq_att(ncid, varid, name, out int xtype, out UIntPtr length) != 0 || xtype == NC_CHAR || xtype == NC_STRING)
			{
				return null;
			}
			double[] values = new double[(int)length.ToUInt64()];
			Check(nc_get_att_double(ncid, varid, name, values), name);
			return values;
		}

		private static UIntPtr[] ToSizes(int[] values)
		{
			UIntPtr[] sizes = new UIntPtr[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				sizes[i] = new UIntPtr((uint)values[i]);
			}
			return sizes;
		}

		private static int Product(int[] count)
		{
			int size = 1;
			foreach (int n in count)
			{
				size *= n;
			}
			return size;
		}

		internal static double[] ReadDoubles(int ncid, int varid, int[] start, int[] count)
		{
			double[] values = new double[Product(count)];
			Check(nc_get_vara_double(ncid, varid, ToSizes(start), ToSizes(count), values), "read");
			return values;
		}

		internal static byte[] ReadChars(int ncid, int varid, int[] start, int[] count)
		{
			byte[] values = new byte[Product(count)];
			Check(nc_get_vara_text(ncid, varid, ToSizes(start), ToSizes(count), values), "read");
			return values;
		}

		internal static string[] ReadStrings(int ncid, int varid, int[] start, int[] count)
		{
			int size = Product(count);
			IntPtr[] pointers = new IntPtr[size];
			Check(nc_get_vara_string(ncid, varid, ToSizes(start), ToSizes(count), pointers), "read");
			string[] values = new string[size];
			for (int i = 0; i < size; i++)
			{
				values[i] = PtrToUtf8(pointers[i]);
			}
			// The C library allocated every string that nc_get_vara_string returned. Each is first
			// copied into a managed string above and then all are released together here, so the
			// pointers must not be read after this call.
			nc_free_string(new UIntPtr((uint)size), pointers);
			return values;
		}

		/// <summary>The first value of the variable (its only one when it is a scalar).</summary>
		internal static long ReadFirstLong(int ncid, int varid, int rank)
		{
			long[] value = new long[1];
			Check(nc_get_var1_longlong(ncid, varid, new UIntPtr[rank], value), "read");
			return value[0];
		}

		private static string PtrToUtf8(IntPtr pointer)
		{
			if (pointer == IntPtr.Zero)
			{
				return null;
			}
			int length = 0;
			while (Marshal.ReadByte(pointer, length) != 0)
			{
				length++;
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(pointer, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
