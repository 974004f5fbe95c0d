using System;
using System.IO;
using System.Text;
using java.util.zip;

internal class BinaryDataReader
{
	public const byte DeflateMethod = 8;

	public const byte MaxWindowBits = 15;

	/// <summary>
	/// Reads the whole stream, which needs at least 100 bytes for the header scan. It skips text
	/// lines ending in CR CR LF and returns the rest, inflated when that rest opens with a zlib
	/// header.
	/// </summary>
	public static byte[] ReadPayload(BinaryReader reader)
	{
		int offset = 0;
		long length = reader.BaseStream.Length;
		int position;
		reader.BaseStream.Seek(0L, SeekOrigin.Begin);
		int size = (int)length;
		byte[] buffer = new byte[size];
		if (reader.Read(buffer, 0, size) != size)
		{
			Console.Write(" error reading nids product header");
		}
		string header = Encoding.ASCII.GetString(buffer, 0, 100);
		int lineCount = 0;
		position = header.IndexOf("\r\r\n");
		// offset ends just after the last CR CR LF in the first 100 bytes. If there is none, it
		// stays 0.
		while (position != -1)
		{
			offset = position + 3;
			lineCount++;
			position = header.IndexOf("\r\r\n", position + 1);
		}
		reader.BaseStream.Seek(offset, SeekOrigin.Begin);
		byte[] marker = new byte[2];
		Array.Copy(buffer, offset, marker, 0, 2);
		int compressed = IsZlibHeader(marker);
		byte[] id = new byte[3];
		if (lineCount != 0)
		{
			if (lineCount <= 4)
			{
				Array.Copy(buffer, offset - 6, id, 0, 3);
			}
		}
		else
		{
			Console.Write("ReadNexrInfo:: Unable to seek to ID ");
		}
		byte[] result;
		if (compressed == 1)
		{
			result = Inflate(buffer, size, offset);
			if (result == null)
			{
				Console.Write("ReadNexrInfo:: error uncompressing image");
			}
		}
		else
		{
			result = new byte[buffer.Length - offset];
			Array.Copy(buffer, offset, result, 0, buffer.Length - offset);
		}
		return result;
	}

	/// <summary>
	/// Applies the zlib header rules: method 8, a window of at most 32 KB, and (CMF·256+FLG)
	/// divisible by 31. For example, 0x78 0x9C gives 30876, which is 31·996.
	/// </summary>
	internal static int IsZlibHeader(byte[] header)
	{
		short first = ToUnsignedByte(header[0]);
		short second = ToUnsignedByte(header[1]);
		if ((first & 0xF) == 8 && (first >> 4) + 8 <= 15 && ((first << 8) + second) % 31 == 0)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A C# byte is already 0–255, so the value comes back unchanged.
	/// </summary>
	public static short ToUnsignedByte(byte value)
	{
		return (short)((value >= 0) ? value : (value + 256));
	}

	internal static int IsR3Header(byte[] header)
	{
		if (Encoding.ASCII.GetString(header).StartsWith("R3"))
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// The last 4 input bytes are left out. Output grows by 10000 bytes whenever more than 20000
	/// have been produced, leaving room for each 4000-byte step.
	/// </summary>
	private static byte[] Inflate(byte[] data, int length, int offset)
	{
		int available = length - offset;
		if (available <= 0)
		{
			return null;
		}
		Array.Copy(data, offset, data, offset, available - 4);
		int inflated = 0;
		int total = 0;
		int capacity = 24500;
		byte[] output = new byte[24500];
		Inflater inflater = new Inflater();
		inflater.setInput(data, offset, available - 4);
		int outputOffset = 0;
		int growThreshold = 20000;
		while (inflater.getRemaining() > 0)
		{
			try
			{
				inflated = inflater.inflate(output, outputOffset, 4000);
			}
			catch (Exception ex)
			{
				throw new IOException(ex.Message);
			}
			outputOffset += inflated;
			total += inflated;
			if (total > growThreshold)
			{
				byte[] copy = new byte[total];
				Array.Copy(output, 0, copy, 0, total);
				capacity += 10000;
				output = new byte[capacity];
				Array.Copy(copy, 0, output, 0, total);
			}
			// When nothing was inflated, a following zlib header restarts the inflater on the
			// remaining bytes. Otherwise the rest is appended raw and decoding stops.
			if (inflated != 0)
			{
				continue;
			}
			int remaining = inflater.getRemaining();
			byte[] nextHeader = new byte[2];
			Array.Copy(data, offset + available - 4 - remaining, nextHeader, 0, 2);
			if (total + remaining > capacity)
			{
				byte[] copy = new byte[total];
				Array.Copy(output, 0, copy, 0, total);
				capacity += 10000;
				output = new byte[capacity];
				Array.Copy(copy, 0, output, 0, total);
			}
			if (IsZlibHeader(nextHeader) != 0)
			{
				inflater.reset();
				inflater.setInput(data, offset + available - 4 - remaining, remaining);
				continue;
			}
			Array.Copy(data, offset + available - 4 - remaining, output, total, remaining);
			total += remaining;
			break;
		}
		inflater.end();
		byte first = output[0];
		byte second = output[1];
		// The low 14 bits of the first two bytes give a length in 2-byte units, so 0x00 0x0F skips
		// 30 bytes. Two more LF-terminated lines are then skipped, and null is returned if this
		// runs past the end.
		int start = 2 * (((first & 0x3F) << 8) + second);
		int lines = 0;
		while (lines < 2)
		{
			while (start < total && output[start] != 10)
			{
				start++;
			}
			start++;
			lines++;
		}
		if (start > total)
		{
			return null;
		}
		byte[] result = new byte[total - start];
		Array.Copy(output, start, result, 0, total - start);
		return result;
	}
}
