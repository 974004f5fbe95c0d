/*
 * Picks the unpacking method from a stream's first bytes, then unpacks the stream. FromHeader
 * inspects a header and fixes the packing. Decompress then reads the whole stream into memory and
 * passes it either to the nested bzip2 decoder or to a deflate stream. Decompress expects the
 * stream to still start with those header bytes, because the zlib path skips two bytes and the
 * bzip2 decoder checks its signature again. Unpacked data always comes back as a new in-memory
 * stream, and input with no packing is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Unpacks the symbology part of a radar product. The first three bytes tell the packing: "BZh"
/// for bzip2, 0x78 for a zlib stream; anything else is stored as is.
/// </summary>
internal class PacketDecompressor
{
	private enum Packing
	{
		None,
		BZip2,
		Zlib
	}

	private readonly Packing packing;

	/// <summary>
	/// Instances come only from FromHeader, so the packing is fixed once per header.
	/// </summary>
	private PacketDecompressor(Packing packing)
	{
		this.packing = packing;
	}

	internal static PacketDecompressor FromHeader(byte[] header3)
	{
		if (header3 != null && header3.Length >= 3 && header3[0] == 'B' && header3[1] == 'Z' && header3[2] == 'h')
		{
			return new PacketDecompressor(Packing.BZip2);
		}
		// Zlib needs the 0x78 first byte and also the zlib header check: the two bytes, read as a
		// big-endian number, must divide by 31. For example, 0x78 0x9C gives 30876, which is 31 ×
		// 996. A null or short header falls through to None.
		if (header3 != null && header3.Length >= 2 && header3[0] == 0x78 && ((header3[0] << 8) | header3[1]) % 31 == 0)
		{
			return new PacketDecompressor(Packing.Zlib);
		}
		return new PacketDecompressor(Packing.None);
	}

	internal java.io.InputStream Decompress(java.io.InputStream input)
	{
		if (packing == Packing.None)
		{
			// No copy is made, so the caller keeps reading the same stream.
			return input;
		}
		byte[] data = ReadAll(input);
		byte[] result;
		if (packing == Packing.BZip2)
		{
			result = new BZip2Decoder(data).Decode();
		}
		else
		{
			// Two header bytes, then a raw deflate stream.
			using (MemoryStream source = new MemoryStream(data, 2, data.Length - 2))
			using (DeflateStream deflate = new DeflateStream(source, CompressionMode.Decompress))
			using (MemoryStream target = new MemoryStream())
			{
				deflate.CopyTo(target);
				result = target.ToArray();
			}
		}
		return new java.io.ByteArrayInputStream(result);
	}

	private static byte[] ReadAll(java.io.InputStream input)
	{
		MemoryStream stream = new MemoryStream();
		// read returns a byte from 0 to 255, or a negative value at the end, so the loop stops
		// only at end of stream.
		for (int value = input.read(); value >= 0; value = input.read())
		{
			stream.WriteByte((byte)value);
		}
		return stream.ToArray();
	}

	/// <summary>A bzip2 stream decoder (all blocks up to the end-of-stream mark).</summary>
	private sealed class BZip2Decoder
	{
		/// <summary>
		/// These are the limits on table count, alphabet (256 byte values plus two extra symbols),
		/// code length and symbols per selector.
		/// </summary>
		private const int MaxGroups = 6;
		private const int MaxAlpha = 258;
		private const int MaxCodeLength = 23;
		private const int GroupSize = 50;

		private readonly byte[] data;
		/// <summary>
		/// Bits are taken most significant first, and bitBuffer holds only the bitCount bits not
		/// yet returned.
		/// </summary>
		private int bytePosition;
		private int bitBuffer;
		private int bitCount;

		internal BZip2Decoder(byte[] data)
		{
			this.data = data;
		}

		private int GetBits(int count)
		{
			// Whole bytes are added until there are enough bits, so the buffer holds at most count
			// + 7 bits.
			while (bitCount < count)
			{
				if (bytePosition >= data.Length)
				{
					throw new EndOfStreamException("Truncated bzip2 data.");
				}
				bitBuffer = (bitBuffer << 8) | data[bytePosition++];
				bitCount += 8;
			}
			// For example, with buffer 0b1011 and 4 bits, count 2 returns 0b10 and leaves 0b11
			// with 2 bits.
			int value = (bitBuffer >> (bitCount - count)) & ((1 << count) - 1);
			bitCount -= count;
			bitBuffer &= (1 << bitCount) - 1;
			return value;
		}

		private bool GetBit()
		{
			return GetBits(1) == 1;
		}

		internal byte[] Decode()
		{
			if (GetBits(8) != 'B' || GetBits(8) != 'Z' || GetBits(8) != 'h')
			{
				throw new InvalidDataException("Not bzip2 data.");
			}
			// The fourth byte is an ASCII digit. For example, '9' gives 900000-byte blocks, and
			// the tt array sized here is reused by every block.
			int level = GetBits(8) - '0';
			if (level < 1 || level > 9)
			{
				throw new InvalidDataException("Bad bzip2 block size.");
			}
			int blockSize = level * 100000;
			int[] tt = new int[blockSize];
			MemoryStream output = new MemoryStream();
			while (true)
			{
				// This is a 48-bit marker read as two 24-bit halves. One value ends the stream,
				// the other starts a block, and anything else is rejected.
				long magic = ((long)GetBits(24) << 24) | (long)GetBits(24);
				GetBits(32);
				if (magic == 0x177245385090L)
				{
					break;
				}
				if (magic != 0x314159265359L)
				{
					throw new InvalidDataException("Bad bzip2 block.");
				}
				DecodeBlock(tt, blockSize, output);
			}
			return output.ToArray();
		}

		private void DecodeBlock(int[] tt, int blockSize, MemoryStream output)
		{
			if (GetBit())
			{
				throw new InvalidDataException("Randomised bzip2 blocks are not supported.");
			}
			// This is the start row for the inverse Burrows-Wheeler transform, checked against the
			// block length once that is known.
			int origPtr = GetBits(24);

			// Symbol map: which byte values occur.
			List<byte> seqToUnseq = new List<byte>();
			// Each set bit here means another 16-bit word follows for that range of 16 byte
			// values, so seqToUnseq lists the used bytes in ascending order.
			int inUse16 = GetBits(16);
			for (int i = 0; i < 16; i++)
			{
				if ((inUse16 & (0x8000 >> i)) != 0)
				{
					int bits = GetBits(16);
					for (int j = 0; j < 16; j++)
					{
						if ((bits & (0x8000 >> j)) != 0)
						{
							seqToUnseq.Add((byte)(i * 16 + j));
						}
					}
				}
			}
			if (seqToUnseq.Count == 0)
			{
				throw new InvalidDataException("Empty bzip2 symbol map.");
			}
			// For example, with 3 bytes in use alphaSize is 5. Symbols 0 and 1 are run symbols, 2
			// and 3 pick move-to-front positions 1 and 2, and 4 ends the block.
			int alphaSize = seqToUnseq.Count + 2;

			// Huffman table selectors, move-to-front coded.
			int groupCount = GetBits(3);
			int selectorCount = GetBits(15);
			if (groupCount < 2 || groupCount > MaxGroups || selectorCount < 1)
			{
				throw new InvalidDataException("Bad bzip2 tables.");
			}
			byte[] groupMtf = new byte[groupCount];
			for (int i = 0; i < groupCount; i++)
			{
				groupMtf[i] = (byte)i;
			}
			byte[] selectors = new byte[selectorCount];
			for (int i = 0; i < selectorCount; i++)
			{
				int j = 0;
				// Each selector is a count of 1 bits ended by a 0. For example, bits 110 with
				// groupMtf [0,1,2] pick table 2 and leave [2,0,1].
				while (GetBit())
				{
					j++;
					if (j >= groupCount)
					{
						throw new InvalidDataException("Bad bzip2 selector.");
					}
				}
				byte value = groupMtf[j];
				for (; j > 0; j--)
				{
					groupMtf[j] = groupMtf[j - 1];
				}
				groupMtf[0] = value;
				selectors[i] = value;
			}

			// Code lengths, delta coded, and the decoding tables built from them.
			int[][] limit = new int[groupCount][];
			int[][] bases = new int[groupCount][];
			int[][] perm = new int[groupCount][];
			int[] minLengths = new int[groupCount];
			for (int t = 0; t < groupCount; t++)
			{
				byte[] lengths = new byte[alphaSize];
				// Lengths are delta coded from a 5-bit start: bit pair 10 adds one, 11 subtracts
				// one, and a single 0 keeps the current length for this symbol. The range check
				// runs before each step, so stored lengths are always between 1 and 20.
				int current = GetBits(5);
				for (int i = 0; i < alphaSize; i++)
				{
					while (true)
					{
						if (current < 1 || current > 20)
						{
							throw new InvalidDataException("Bad bzip2 code length.");
						}
						if (!GetBit())
						{
							break;
						}
						current += GetBit() ? -1 : 1;
					}
					lengths[i] = (byte)current;
				}
				int minLength = 32;
				int maxLength = 0;
				for (int i = 0; i < alphaSize; i++)
				{
					minLength = Math.Min(minLength, lengths[i]);
					maxLength = Math.Max(maxLength, lengths[i]);
				}
				limit[t] = new int[MaxCodeLength + 2];
				bases[t] = new int[MaxCodeLength + 2];
				perm[t] = new int[MaxAlpha];
				CreateDecodeTables(limit[t], bases[t], perm[t], lengths, minLength, maxLength, alphaSize);
				minLengths[t] = minLength;
			}

			// Symbols: run lengths of the first move-to-front entry (RUNA/RUNB) and move-to-front
			// indexes, up to the end-of-block symbol.
			int endOfBlock = seqToUnseq.Count + 1;
			byte[] mtf = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				mtf[i] = (byte)i;
			}
			int[] counts = new int[256];
			int blockLength = 0;
			int groupIndex = -1;
			int groupPosition = 0;
			int[] groupLimit = null;
			int[] groupBase = null;
			int[] groupPerm = null;
			int groupMinLength = 0;
			// Every GroupSize symbols, the next selector picks the table. A code starts with that
			// table's minimum length and grows one bit at a time while it exceeds the limit for
			// its length.
			Func<int> nextSymbol = delegate
			{
				if (groupPosition == 0)
				{
					groupIndex++;
					if (groupIndex >= selectorCount)
					{
						throw new InvalidDataException("Bad bzip2 selectors.");
					}
					groupPosition = GroupSize;
					int table = selectors[groupIndex];
					groupLimit = limit[table];
					groupBase = bases[table];
					groupPerm = perm[table];
					groupMinLength = minLengths[table];
				}
				groupPosition--;
				int length = groupMinLength;
				int code = GetBits(length);
				while (length <= MaxCodeLength && code > groupLimit[length])
				{
					length++;
					code = (code << 1) | GetBits(1);
				}
				int index = code - groupBase[length];
				if (length > MaxCodeLength || index < 0 || index >= MaxAlpha)
				{
					throw new InvalidDataException("Bad bzip2 code.");
				}
				return groupPerm[index];
			};
			int symbol = nextSymbol();
			while (symbol != endOfBlock)
			{
				// A run of symbols 0 and 1 spells a count in bijective base 2: 0 adds the weight
				// and 1 adds twice the weight. For example, 0 then 1 gives 1 + 4 = 5 copies of the
				// front byte, and the move-to-front list is left unchanged.
				if (symbol <= 1)
				{
					int run = 0;
					int weight = 1;
					while (symbol <= 1)
					{
						run += (symbol + 1) * weight;
						weight <<= 1;
						if (run > blockSize)
						{
							throw new InvalidDataException("Bad bzip2 run.");
						}
						symbol = nextSymbol();
					}
					byte value = seqToUnseq[mtf[0]];
					counts[value] += run;
					if (blockLength + run > blockSize)
					{
						throw new InvalidDataException("Bad bzip2 block length.");
					}
					while (run-- > 0)
					{
						tt[blockLength++] = value;
					}
				}
				else
				{
					// Symbol s picks move-to-front position s - 1 and moves that entry to the
					// front, shifting the entries before it down by one.
					int index = symbol - 1;
					byte entry = mtf[index];
					Buffer.BlockCopy(mtf, 0, mtf, 1, index);
					mtf[0] = entry;
					byte value = seqToUnseq[entry];
					counts[value]++;
					if (blockLength >= blockSize)
					{
						throw new InvalidDataException("Bad bzip2 block length.");
					}
					tt[blockLength++] = value;
					symbol = nextSymbol();
				}
			}
			// An empty block allows only origPtr 0.
			if (origPtr < 0 || origPtr >= Math.Max(1, blockLength))
			{
				throw new InvalidDataException("Bad bzip2 origin.");
			}

			// Inverse Burrows-Wheeler transform.
			int[] start = new int[257];
			for (int i = 0; i < 256; i++)
			{
				start[i + 1] = start[i] + counts[i];
			}
			// Each sorted slot gets, in its upper bits, the index of the input byte placed there,
			// and keeps its own byte in the low 8 bits. Decoding assigned tt entries rather than
			// ORing them, so links from an earlier block never remain.
			for (int i = 0; i < blockLength; i++)
			{
				int value = tt[i] & 0xff;
				tt[start[value]++] |= i << 8;
			}

			// Undo the initial run-length coding: four equal bytes are followed by a repeat count.
			int position = tt[origPtr] >> 8;
			int last = -1;
			int same = 0;
			for (int i = 0; i < blockLength; i++)
			{
				position = tt[position];
				int value = position & 0xff;
				position >>= 8;
				// After four equal bytes, the next value is a repeat count, so A A A A then 3
				// gives seven A. last is reset, so a fifth A starts a new count.
				if (same == 4)
				{
					for (int k = 0; k < value; k++)
					{
						output.WriteByte((byte)last);
					}
					same = 0;
					last = -1;
					continue;
				}
				if (value == last)
				{
					same++;
				}
				else
				{
					same = 1;
					last = value;
				}
				output.WriteByte((byte)value);
			}
		}

		private static void CreateDecodeTables(int[] limit, int[] bases, int[] perm, byte[] lengths, int minLength, int maxLength, int alphaSize)
		{
			// Builds canonical Huffman tables: perm lists symbols by length and then by index,
			// limit[i] is the largest code of length i, and code minus bases[i] indexes perm. For
			// example, lengths 1,2,2 give codes 0, 10 and 11, with limit[1]=0, limit[2]=3 and
			// bases[2]=1, so code 11 (3) maps to perm[2].
			int p = 0;
			for (int i = minLength; i <= maxLength; i++)
			{
				for (int j = 0; j < alphaSize; j++)
				{
					if (lengths[j] == i)
					{
						perm[p++] = j;
					}
				}
			}
			for (int j = 0; j < alphaSize; j++)
			{
				bases[lengths[j] + 1]++;
			}
			for (int i = 1; i < bases.Length; i++)
			{
				bases[i] += bases[i - 1];
			}
			int code = 0;
			for (int i = minLength; i <= maxLength; i++)
			{
				code += bases[i + 1] - bases[i];
				limit[i] = code - 1;
				code <<= 1;
			}
			// Lengths above maxLength get the largest limit, so the search in nextSymbol always
			// stops there.
			for (int i = maxLength + 1; i < limit.Length; i++)
			{
				limit[i] = int.MaxValue;
			}
			for (int i = minLength + 1; i <= maxLength; i++)
			{
				bases[i] = ((limit[i - 1] + 1) << 1) - bases[i];
			}
		}
	}
}
