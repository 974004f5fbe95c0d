/*
 * Reads a tagged binary stream on top of BinaryReader, where integers, reals and strings each
 * begin with a tag or length byte. lastByte keeps the most recent byte read or peeked, and state
 * keeps the kind of the last value. Together they let an empty list or a true boolean be answered
 * without consuming any bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal class EpanetReader : BinaryReader
{
	private enum ReadState
	{
		Idle,
		EmptyList,
		AfterNumber,
		AfterString
	}

	private int lastByte;

	private ReadState state;

	private Encoding encoding;

	internal EpanetReader(Stream stream, Encoding textEncoding) : base(stream, textEncoding, false)
	{
		encoding = textEncoding;
		state = ReadState.Idle;
		lastByte = 0;
	}

	/// <summary>
	/// A peeked byte of 12 or more selects the Int32-length form; otherwise the base reader's 7-bit
	/// length prefix is used.
	/// </summary>
	public override string ReadString()
	{
		SkipStringMarker();
		if (lastByte >= 12)
		{
			return ReadLongString();
		}
		// Inside a list whose next byte is 0, nothing is consumed, so ReadStringList can still see
		// and consume the terminator.
		if (state == ReadState.EmptyList && lastByte == 0)
		{
			return string.Empty;
		}
		string result = base.ReadString();
		state = ReadState.AfterString;
		return result;
	}

	private string ReadLongString()
	{
		lastByte = ReadByte();
		int count = ReadInt32();
		byte[] bytes = ReadBytes(count);
		state = ReadState.AfterString;
		return encoding.GetString(bytes);
	}

	private void SkipStringMarker()
	{
		lastByte = PeekChar();
		if (lastByte == 6)
		{
			// A byte of 6 is skipped, and the string after it is read in the short form.
			BaseStream.Position++;
		}
	}

	internal List<string> ReadStringList()
	{
		List<string> list = new List<string>();
		// The first byte is a list marker, and 0 means an empty list. After each item, a peeked 0
		// ends the list and is consumed.
		lastByte = ReadByte();
		state = ReadState.EmptyList;
		while (lastByte != 0)
		{
			string item = ReadString();
			list.Add(item);
			lastByte = PeekChar();
			if (lastByte == 0)
			{
				lastByte = ReadByte();
				break;
			}
		}
		state = ReadState.Idle;
		return list;
	}

	/// <summary>
	/// The count read is the stored count raised to minCount. Strings that fall past
	/// the array end are read and dropped. For example, with offset 3 and length 30, at most 27 are
	/// kept.
	/// </summary>
	internal void ReadStringArray(int offset, int minCount, ref string[] values)
	{
		int stored = ReadInteger();
		int num = Math.Min(stored, values.Length);
		num = Math.Max(num, minCount);
		state = ReadState.Idle;
		// With stored 20, length 30 and minCount 26, num is 26, so 26 strings are read into
		// indexes 3 to 28.
		for (int i = 0; i < Math.Max(num, stored); i++)
		{
			string text = ReadString();
			int index = i + offset;
			if (index < values.Length)
			{
				values[index] = text;
			}
		}
	}

	internal double ReadReal()
	{
		// Skips one tag byte, then decodes a little-endian 80-bit extended float: a sign bit, a
		// 15-bit exponent biased by 16383 and an explicit integer bit at bit 63.
		ReadByte();
		byte[] array = ReadBytes(10);
		state = ReadState.AfterNumber;
		int num = 10;
		int sign = ((array[num - 1] & 128) == 128) ? -1 : 1;
		array[num - 1] = (byte)(array[num - 1] & 0x7F);
		ushort exponent = BitConverter.ToUInt16(array, num - 2);
		int integerBit = ((array[num - 3] & 128) == 128) ? 1 : 0;
		double fraction = 0.0;
		double weight = 1.0;
		// Each pass tests bit 62 and then shifts left, so the n-th fraction bit adds 2^-n. For
		// 1.5, the integer bit is 1 and only bit 62 is set.
		for (ulong bits = BitConverter.ToUInt64(array, 0); bits != 0; bits <<= 1)
		{
			weight /= 2.0;
			if ((bits & 4611686018427387904UL) == 4611686018427387904UL)
			{
				fraction += weight;
			}
		}
		return Math.Round(sign * Math.Pow(2.0, exponent - 16383) * (integerBit + fraction), 5);
	}

	internal int ReadInteger()
	{
		byte[] array = new byte[2];
		array[0] = ReadByte();
		byte b = (array[1] = ReadByte());
		lastByte = b;
		state = ReadState.AfterNumber;
		// The tag picks the width: 2 is one unsigned byte, 3 is Int16 and 4 is Int32. Any other
		// tag returns 0 after two bytes. For example, 03 2C 01 gives 300.
		if (array[0] == 2)
		{
			return array[1];
		}
		if (array[0] == 3)
		{
			array[0] = array[1];
			byte b2 = (array[1] = ReadByte());
			lastByte = b2;
			return BitConverter.ToInt16(array, 0);
		}
		if (array[0] == 4)
		{
			byte[] array2 = new byte[4];
			array2[0] = array[1];
			array2[1] = ReadByte();
			array2[2] = ReadByte();
			byte b3 = (array2[3] = ReadByte());
			lastByte = b3;
			return BitConverter.ToInt32(array2, 0);
		}
		return 0;
	}

	public override bool ReadBoolean()
	{
		// Returns true without consuming a byte when the last value was a string whose leading
		// byte was 8.
		if (state == ReadState.AfterString && lastByte == 8)
		{
			return true;
		}
		return base.ReadBoolean();
	}
}
