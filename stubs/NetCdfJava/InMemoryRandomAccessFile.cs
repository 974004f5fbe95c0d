// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): a random-access file over bytes in memory.
using System;
using System.IO;

namespace ucar.unidata.io
{
	public class InMemoryRandomAccessFile
	{
		/// <summary>The byte order given to order(): 0 is big-endian (the default), 1 little-endian.</summary>
		private const int LittleEndian = 1;

		private readonly byte[] data;
		private long position;
		private bool littleEndian;

		public InMemoryRandomAccessFile(string name, byte[] data)
		{
			this.data = data;
		}

		public void order(int endian)
		{
			littleEndian = endian == LittleEndian;
		}

		public void seek(long pos)
		{
			position = pos;
		}

		private byte[] Take(int count)
		{
			if (position + count > data.Length)
			{
				throw new EndOfStreamException();
			}
			byte[] bytes = new byte[count];
			System.Array.Copy(data, position, bytes, 0, count);
			position += count;
			if (littleEndian != BitConverter.IsLittleEndian)
			{
				System.Array.Reverse(bytes);
			}
			return bytes;
		}

		public short readShort()
		{
			return BitConverter.ToInt16(Take(2), 0);
		}

		public float readFloat()
		{
			return BitConverter.ToSingle(Take(4), 0);
		}

		public void close()
		{
		}
	}
}
