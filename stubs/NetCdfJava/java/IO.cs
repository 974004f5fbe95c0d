// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): the java.io streams the program uses with
// it, big-endian as in Java.
using System.IO;

namespace java.io
{
	public abstract class InputStream
	{
		/// <summary>The next byte (0 to 255), or -1 at the end.</summary>
		public abstract int read();
	}

	public class ByteArrayInputStream : InputStream
	{
		private readonly byte[] buffer;
		private int position;

		public ByteArrayInputStream(byte[] buf)
		{
			buffer = buf;
		}

		public override int read()
		{
			return position < buffer.Length ? buffer[position++] : -1;
		}
	}

	public class DataInputStream : InputStream
	{
		private readonly InputStream input;

		public DataInputStream(InputStream @in)
		{
			input = @in;
		}

		public override int read()
		{
			return input.read();
		}

		/// <summary>The next byte; throws EndOfStreamException at the end.</summary>
		public int readUnsignedByte()
		{
			int value = input.read();
			if (value < 0)
			{
				throw new EndOfStreamException();
			}
			return value;
		}

		public short readShort()
		{
			return (short)((readUnsignedByte() << 8) | readUnsignedByte());
		}

		public int readInt()
		{
			return (readUnsignedByte() << 24) | (readUnsignedByte() << 16) | (readUnsignedByte() << 8) | readUnsignedByte();
		}
	}
}
