using System;
using System.IO;
using System.Text;

/// <summary>
/// Reads the entries of a tar archive of radar files one after the other: the ustar and GNU
/// forms (with the ustar name prefix and GNU long names). Each entry's data follows its 512-byte
/// header and is padded to a multiple of 512 bytes.
/// </summary>
internal class RadarFileReader
{
	private const int BlockSize = 512;

	private readonly Stream stream;

	private TarEntry current;

	/// <summary>Bytes of the current entry's data not yet read, and the padding after them.</summary>
	private long remaining;

	private long padding;

	/// <summary>An entry of the archive.</summary>
	internal class TarEntry
	{
		private readonly string name;

		internal TarEntry(string name)
		{
			this.name = name;
		}

		internal string GetName()
		{
			return this.name;
		}
	}

	internal RadarFileReader(Stream stream)
	{
		this.stream = stream;
	}

	internal TarEntry CurrentEntry()
	{
		return this.current;
	}

	/// <summary>Moves to the next entry (with filesOnly, the next regular file); false at the end of the archive.</summary>
	internal bool MoveNext(bool filesOnly)
	{
		while (true)
		{
			this.Skip(this.remaining + this.padding);
			this.remaining = 0;
			this.padding = 0;
			byte[] header = this.ReadBlock();
			if (header == null || IsZeroBlock(header))
			{
				this.current = null;
				return false;
			}
			string name = ReadString(header, 0, 100);
			long size = ReadOctal(header, 124, 12);
			char type = (char)header[156];
			if (ReadString(header, 257, 5) == "ustar")
			{
				string prefix = ReadString(header, 345, 155);
				if (prefix.Length > 0)
				{
					name = prefix + "/" + name;
				}
			}
			if (type == 'L')
			{
				// A GNU long name: the data is the name of the entry that follows.
				byte[] longName = this.ReadBytes(size);
				this.Skip(PaddingOf(size));
				byte[] next = this.ReadBlock();
				if (longName == null || next == null)
				{
					this.current = null;
					return false;
				}
				name = Encoding.UTF8.GetString(longName).TrimEnd('\0');
				size = ReadOctal(next, 124, 12);
				type = (char)next[156];
			}
			bool isFile = type == '0' || type == '\0' || type == '7';
			this.current = new TarEntry(name);
			// A directory entry has no data.
			this.remaining = type == '5' ? 0 : size;
			this.padding = PaddingOf(this.remaining);
			if (isFile || !filesOnly)
			{
				return true;
			}
		}
	}

	/// <summary>Copies the data of the current entry to the output.</summary>
	internal void CopyCurrentTo(Stream output)
	{
		byte[] buffer = new byte[81920];
		while (this.remaining > 0)
		{
			int read = this.stream.Read(buffer, 0, (int)Math.Min(buffer.Length, this.remaining));
			if (read <= 0)
			{
				throw new EndOfStreamException("The tar archive ends inside an entry.");
			}
			output.Write(buffer, 0, read);
			this.remaining -= read;
		}
	}

	private static long PaddingOf(long size)
	{
		long rest = size % BlockSize;
		return rest == 0 ? 0 : BlockSize - rest;
	}

	private byte[] ReadBlock()
	{
		byte[] block = this.ReadBytes(BlockSize);
		return block != null && block.Length == BlockSize ? block : null;
	}

	private byte[] ReadBytes(long count)
	{
		byte[] data = new byte[count];
		int offset = 0;
		while (offset < count)
		{
			int read = this.stream.Read(data, offset, (int)(count - offset));
			if (read <= 0)
			{
				return null;
			}
			offset += read;
		}
		return data;
	}

	private void Skip(long count)
	{
		if (count <= 0)
		{
			return;
		}
		if (this.stream.CanSeek)
		{
			this.stream.Seek(count, SeekOrigin.Current);
			return;
		}
		this.ReadBytes(count);
	}

	private static bool IsZeroBlock(byte[] block)
	{
		foreach (byte value in block)
		{
			if (value != 0)
			{
				return false;
			}
		}
		return true;
	}

	private static string ReadString(byte[] block, int offset, int length)
	{
		int end = offset;
		while (end < offset + length && block[end] != 0)
		{
			end++;
		}
		return Encoding.UTF8.GetString(block, offset, end - offset).Trim();
	}

	private static long ReadOctal(byte[] block, int offset, int length)
	{
		string text = ReadString(block, offset, length);
		long value = 0;
		foreach (char c in text)
		{
			if (c < '0' || c > '7')
			{
				break;
			}
			value = value * 8 + (c - '0');
		}
		return value;
	}
}
