// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): java.util.zip.Inflater, which inflates
// zlib streams, through zlib itself (libz.so.1, which libnetcdf19 depends on). As in Java, inflation
// stops at the end of a zlib stream, and getRemaining() then tells how much input is left after it.
// Written for 64-bit Linux (the z_stream layout with 8-byte longs and pointers).
using System;
using System.Runtime.InteropServices;

namespace java.util.zip
{
	public class Inflater
	{
		private const string Library = "libz.so.1";
		private const string ZlibVersion = "1.2.11";
		private const int StreamSize = 112;
		private const int NextInOffset = 0;
		private const int AvailInOffset = 8;
		private const int NextOutOffset = 24;
		private const int AvailOutOffset = 32;
		private const int Z_OK = 0;
		private const int Z_STREAM_END = 1;
		private const int Z_BUF_ERROR = -5;

		[DllImport(Library)]
		private static extern int inflateInit_(IntPtr stream, string version, int streamSize);

		[DllImport(Library)]
		private static extern int inflate(IntPtr stream, int flush);

		[DllImport(Library)]
		private static extern int inflateReset(IntPtr stream);

		[DllImport(Library)]
		private static extern int inflateEnd(IntPtr stream);

		private IntPtr stream;
		private IntPtr input;
		private bool finished;

		public Inflater()
		{
			stream = Marshal.AllocHGlobal(StreamSize);
			for (int i = 0; i < StreamSize; i++)
			{
				Marshal.WriteByte(stream, i, 0);
			}
			if (inflateInit_(stream, ZlibVersion, StreamSize) != Z_OK)
			{
				Marshal.FreeHGlobal(stream);
				stream = IntPtr.Zero;
				throw new InvalidOperationException("zlib could not be initialized.");
			}
		}

		/// <summary>Takes a copy of len bytes of b from off as the input.</summary>
		public void setInput(byte[] b, int off, int len)
		{
			FreeInput();
			input = Marshal.AllocHGlobal(Math.Max(len, 1));
			Marshal.Copy(b, off, input, len);
			Marshal.WriteIntPtr(stream, NextInOffset, input);
			Marshal.WriteInt32(stream, AvailInOffset, len);
		}

		/// <summary>Input bytes not yet inflated.</summary>
		public int getRemaining()
		{
			return Marshal.ReadInt32(stream, AvailInOffset);
		}

		/// <summary>Inflates into b from off, at most len bytes; returns how many were written (0 once the
		/// stream has ended or when more input is needed). Throws on corrupt data.</summary>
		public int inflate(byte[] b, int off, int len)
		{
			if (finished || len == 0)
			{
				return 0;
			}
			GCHandle handle = GCHandle.Alloc(b, GCHandleType.Pinned);
			try
			{
				Marshal.WriteIntPtr(stream, NextOutOffset, handle.AddrOfPinnedObject() + off);
				Marshal.WriteInt32(stream, AvailOutOffset, len);
				int status = inflate(stream, 0);
				int written = len - Marshal.ReadInt32(stream, AvailOutOffset);
				if (status == Z_STREAM_END)
				{
					finished = true;
				}
				else if (status != Z_OK && status != Z_BUF_ERROR)
				{
					throw new FormatException("Invalid zlib data (zlib status " + status + ").");
				}
				return written;
			}
			finally
			{
				Marshal.WriteIntPtr(stream, NextOutOffset, IntPtr.Zero);
				handle.Free();
			}
		}

		/// <summary>Starts a new stream; the input must be set again.</summary>
		public void reset()
		{
			inflateReset(stream);
			FreeInput();
			Marshal.WriteIntPtr(stream, NextInOffset, IntPtr.Zero);
			Marshal.WriteInt32(stream, AvailInOffset, 0);
			finished = false;
		}

		/// <summary>Frees zlib's memory; the inflater is not used after it.</summary>
		public void end()
		{
			if (stream != IntPtr.Zero)
			{
				inflateEnd(stream);
				Marshal.FreeHGlobal(stream);
				stream = IntPtr.Zero;
			}
			FreeInput();
		}

		private void FreeInput()
		{
			if (input != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(input);
				input = IntPtr.Zero;
			}
		}
	}
}
