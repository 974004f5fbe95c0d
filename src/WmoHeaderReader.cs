/*
 * Decodes a binary product header from a file and exposes its fields through getters. WriteTitle
 * reads the first 50 bytes as ASCII and looks for "SDUS", then "NXUS", then "UF". For a "UF" match
 * past offset 0, it hands the file reader to LoadUfHeader. Otherwise it joins 30 header bytes with
 * the payload from BinaryDataReader.ReadPayload into an in-memory buffer. It then scans that
 * buffer for a -1 separator, reads big-endian fields in a fixed order, and finally builds labels
 * from a 16-entry level table. The getters return defaults until WriteTitle succeeds. The buffer's
 * reader stays open for callers of GetReader until Skip or Dispose releases it.
 */
using System;
using System.IO;
using System.Text;
using PCSWMM;

internal class WmoHeaderReader : IBinaryRecord, IDisposable
{
	/// <summary>
	/// Set by WriteTitle from a big-endian Int32 divided by 1000, so 38500 becomes 38.5, or by
	/// LoadUfHeader from the record's latitude.
	/// </summary>
	protected double scaledFirst;

	protected double scaledSecond;

	/// <summary>
	/// Holds an unscaled Int16 from the header, or the UF record's height above sea level.
	/// </summary>
	protected double rawThird;

	/// <summary>
	/// Selects the ReadCount group and the labelling branch in BuildEntryLabels. LoadUfHeader sets
	/// it to -21.
	/// </summary>
	private short productCode;

	private short kindCode;

	private DateTime timestamp;

	private int flagsValue;

	protected string stationCode;

	private string label;

	/// <summary>
	/// Slots 0 to 2 are filled before the level table and slots 3 to 9 after it. SetShortSlotThree
	/// overwrites slot 3.
	/// </summary>
	private short[] shortSlots = new short[10];

	/// <summary>
	/// Both level arrays are filled pairwise from rawHeader, flag byte first and then value byte.
	/// </summary>
	private int[] levelFlags = new int[16];

	private int[] levelValues = new int[16];

	private string[] entryLabels = new string[16];

	/// <summary>
	/// Replaced by WriteTitle with the bytes actually read, which can be fewer than 32 near the end
	/// of the buffer.
	/// </summary>
	private byte[] rawHeader = new byte[32];

	private MemoryStream memoryStream;

	private BinaryReader reader;

	[System.Runtime.CompilerServices.SpecialName]
	internal DateTime GetTimestamp()
	{
		return timestamp;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetTimestamp(DateTime value)
	{
		timestamp = value;
	}

	public WmoHeaderReader(string label)
	{
		this.label = label;
	}

	/// <summary>
	/// BinaryReader.Close also closes its underlying stream, so when a reader exists the memory
	/// stream only needs to be dropped.
	/// </summary>
	void IDisposable.Dispose()
	{
		if (reader != null)
		{
			reader.Close();
			reader = null;
			memoryStream = null;
		}
		else if (memoryStream != null)
		{
			memoryStream.Close();
			memoryStream = null;
		}
	}

	public BinaryReader GetReader()
	{
		return reader;
	}

	/// <summary>
	/// Unlike Dispose, this closes the stream again even after closing the reader, and it can be
	/// called repeatedly.
	/// </summary>
	public void Skip()
	{
		if (reader != null)
		{
			reader.Close();
			reader = null;
		}
		if (memoryStream != null)
		{
			memoryStream.Close();
			memoryStream = null;
		}
	}

	public double ReadMinValue()
	{
		return scaledFirst;
	}

	public double ReadMaxValue()
	{
		return scaledSecond;
	}

	public double ReadStep()
	{
		return rawThird;
	}

	public short ReadFlags()
	{
		return productCode;
	}

	public short ReadKind()
	{
		return kindCode;
	}

	public float GetFlagsValue()
	{
		return flagsValue;
	}

	public string ReadTitle()
	{
		return stationCode;
	}

	public void SetShortSlotThree(short value)
	{
		shortSlots[3] = value;
	}

	/// <summary>
	/// Products in ReadCount group -38 have no entry labels and get null. An index outside 0 to 15
	/// is caught, its message is written and "N/A" is returned.
	/// </summary>
	public string GetEntryLabel(int index)
	{
		try
		{
			if (ReadCount() == -38)
			{
				return null;
			}
			return entryLabels[index];
		}
		catch (System.Exception ex)
		{
			Console.Write(ex.Message);
			return "N/A";
		}
	}

	public byte[] GetRawHeader()
	{
		return rawHeader;
	}

	public string ReadLabel()
	{
		return label;
	}

	/// <summary>
	/// Every path that does not throw leaves the fields filled, except the "NXUS" return, which
	/// happens before any field is read. A null, empty or missing path throws "File not found.".
	/// </summary>
	public void WriteTitle(string filePath)
	{
		string headerText = null;
		int wmoStart = 0;
		FileStream input = null;
		BinaryReader binaryReader = null;
		if (!string.IsNullOrEmpty(filePath))
		{
			if (File.Exists(filePath))
			{
				try
				{
					input = new FileStream(filePath, FileMode.Open, FileAccess.Read);
					binaryReader = new BinaryReader(input);
					byte[] value = binaryReader.ReadBytes(50);
					headerText = Encoding.ASCII.GetString(value);
					// If none of the markers is found, wmoStart stays -1 and the 30 prefix bytes
					// remain zero.
					wmoStart = headerText.IndexOf("SDUS");
					if (wmoStart == -1)
					{
						wmoStart = headerText.IndexOf("NXUS");
					}
					if (wmoStart == -1)
					{
						wmoStart = headerText.IndexOf("UF");
						if (wmoStart > 0)
						{
							LoadUfHeader(binaryReader);
							binaryReader.Close();
							return;
						}
					}
					byte[] array = new byte[30];
					if (wmoStart >= 0)
					{
						// This throws when fewer than 30 of the 50 bytes follow wmoStart, and the
						// catch reports it as a header decode error.
						Array.Copy(value, wmoStart, array, 0, 30);
					}
					byte[] value2 = BinaryDataReader.ReadPayload(binaryReader);
					byte[] array2 = new byte[array.Length + value2.Length];
					Array.Copy(array, 0, array2, 0, array.Length);
					Array.Copy(value2, 0, array2, array.Length, value2.Length);
					binaryReader.Close();
					// The file objects are dropped here so that the catch does not close them
					// again. From this point on, the in-memory buffer is the only source.
					binaryReader = null;
					input = null;
					memoryStream = new MemoryStream(array2);
					reader = new BinaryReader(memoryStream);
					byte[] value3 = reader.ReadBytes(30);
					string text = Encoding.ASCII.GetString(value3);
					if (text.Substring(0, 4) == "SDUS")
					{
						// The code is built from character 7 plus characters 24 to 26 of the
						// 30-byte prefix.
						stationCode = text[7].ToString() + text.Substring(24, 3);
						reader.BaseStream.Seek(0L, SeekOrigin.Begin);
						// Reads two-byte words from the start of the buffer until one equals -1,
						// which leaves the reader just past the first separator at an even offset.
						while (RadarImporter.ReadBigEndianInt16(reader) != -1)
						{
						}
					}
					else
					{
						if (text.Substring(0, 4) == "NXUS")
						{
							return;
						}
						reader.BaseStream.Seek(0L, SeekOrigin.Begin);
						while (RadarImporter.ReadBigEndianInt16(reader) != -1)
						{
						}
						Console.Write("--FIRST BREAKPOINT-- FILE POINTER LOCATION = " + reader.BaseStream.Position.ToString());
					}
					// The reads must follow the layout exactly, because adding or dropping a
					// single read shifts every later field.
					scaledFirst = (double)RadarImporter.ReadBigEndianInt32(reader) / 1000.0;
					scaledSecond = (double)RadarImporter.ReadBigEndianInt32(reader) / 1000.0;
					rawThird = RadarImporter.ReadBigEndianInt16(reader);
					productCode = RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt16(reader);
					kindCode = RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt32(reader);
					RadarImporter.ReadBigEndianInt16(reader);
					RadarImporter.ReadBigEndianInt32(reader);
					for (int i = 0; i < 2; i++)
					{
						shortSlots[i] = RadarImporter.ReadBigEndianInt16(reader);
					}
					RadarImporter.ReadBigEndianInt16(reader);
					shortSlots[2] = RadarImporter.ReadBigEndianInt16(reader);
					// Holds 16 flag/value byte pairs. When bytes are missing, ReadByte returns -1
					// for the absent pairs.
					rawHeader = reader.ReadBytes(rawHeader.Length);
					MemoryStream levelStream = new MemoryStream(rawHeader);
					for (int j = 0; j < 16; j++)
					{
						levelFlags[j] = levelStream.ReadByte();
						levelValues[j] = levelStream.ReadByte();
					}
					levelStream.Close();
					levelStream = null;
					for (int k = 0; k < 7; k++)
					{
						shortSlots[k + 3] = RadarImporter.ReadBigEndianInt16(reader);
					}
					flagsValue = reader.ReadByte();
					reader.ReadByte();
					RadarImporter.ReadBigEndianInt32(reader);
					RadarImporter.ReadBigEndianInt32(reader);
					RadarImporter.ReadBigEndianInt32(reader);
					// Labels depend on productCode, flagsValue and the level arrays, so this call
					// must come after all of them are read.
					BuildEntryLabels();
					return;
				}
				catch (Exception ex)
				{
					long position = 0L;
					long length = 0L;
					try
					{
						position = reader.BaseStream.Position;
						length = reader.BaseStream.Length;
					}
					catch
					{
					}
					Console.Write("ERROR DUMP: wmoStart=" + wmoStart + "\n" + headerText);
					Console.Write("ERROR DUMP: f-loc=" + position.ToString() + " file-size=" + length.ToString());
					// A failure with the position at the end of the buffer means the separator
					// scan ran out, so it is reported separately. Position and length stay 0 if
					// the reader was never created.
					if (position == length)
					{
						throw new Exception("Header Decode Error = No Section Separators Found: " + filePath);
					}
					Console.Write("CAUGHT EXCEPTION:  " + ex.Message);
					try
					{
						if (binaryReader != null)
						{
							binaryReader.Close();
							binaryReader = null;
							input = null;
						}
						else if (input != null)
						{
							input.Close();
							input = null;
						}
					}
					catch (System.Exception ex2)
					{
						Console.Write(ex2.Message);
					}
					throw new Exception("Header Decode Error = " + ex.Message + filePath);
				}
			}
			throw new Exception("File not found." + filePath);
		}
		throw new Exception("File not found." + filePath);
	}

	private void LoadUfHeader(BinaryReader binaryReader)
	{
		UfFileReader2 record = UfFileReader.ReadRecord(binaryReader);
		if (record != null)
		{
			productCode = -21;
			scaledFirst = record.GetLatitude();
			scaledSecond = record.GetLongitude();
			rawThird = record.GetHeightAboveSeaLevel();
			SetTimestamp(record.GetTimestamp());
		}
	}

	/// <summary>
	/// For product 34, fixed labels for entries 0 to 7 are chosen by flagsValue. For any other
	/// product, each entry's flag byte is read as 8 binary digits, most significant first.
	/// </summary>
	private void BuildEntryLabels()
	{
		if (productCode == 34)
		{
			if (flagsValue == 0)
			{
				entryLabels[0] = "FILTER OFF";
				entryLabels[1] = "NO CLUTTER";
				entryLabels[2] = "L";
				entryLabels[3] = "M";
				entryLabels[4] = "H (Bypass Map)";
				entryLabels[5] = "L";
				entryLabels[6] = "M";
				entryLabels[7] = "H (Force Filter)";
			}
			else
			{
				entryLabels[0] = "FILTER OFF";
				entryLabels[1] = "NO CLUTTER";
				entryLabels[2] = "";
				entryLabels[3] = "";
				entryLabels[4] = "CLUTTER";
				entryLabels[5] = "";
				entryLabels[6] = "";
				entryLabels[7] = "FORCE FILTER";
			}
			return;
		}
		for (int i = 0; i < 16; i++)
		{
			string text = ToBinaryString(levelFlags[i], 8);
			// When the top bit is set, values 0 to 3 map to fixed text. Any other value leaves the
			// entry unchanged.
			if (text[0] == '1')
			{
				if (levelValues[i] == 0)
				{
					entryLabels[i] = "";
				}
				else if (levelValues[i] == 1)
				{
					entryLabels[i] = "TH";
				}
				else if (levelValues[i] == 2)
				{
					entryLabels[i] = "ND";
				}
				else if (levelValues[i] == 3)
				{
					entryLabels[i] = "RF";
				}
			}
			else
			{
				// The first matching bit wins. For example, flag 0x20 ("00100000") with value 35
				// gives "1.75", flag 0x10 with 35 gives "3.5", and flag 0x08 gives "> 35".
				entryLabels[i] = levelValues[i].ToString();
				if (text[2] == '1')
				{
					entryLabels[i] = ((double)levelValues[i] / 20.0).ToString("F02");
				}
				else if (text[3] == '1')
				{
					entryLabels[i] = ((double)levelValues[i] / 10.0).ToString("F01");
				}
				else if (text[4] == '1')
				{
					entryLabels[i] = "> " + levelValues[i].ToString();
				}
				else if (text[5] == '1')
				{
					entryLabels[i] = "< " + levelValues[i].ToString();
				}
				else if (text[6] == '1')
				{
					entryLabels[i] = "+ " + levelValues[i].ToString();
				}
				else if (text[7] == '1')
				{
					entryLabels[i] = "- " + levelValues[i].ToString();
				}
			}
		}
	}

	/// <summary>
	/// Checks run in order and the first match wins. -21 is passed through for UF headers, and
	/// unlisted codes give -1.
	/// </summary>
	public int ReadCount()
	{
		if (productCode == -1)
		{
			return -20;
		}
		if (productCode == 19 || productCode == 20 || productCode == 28 || productCode == 30 || productCode == 25 || productCode == 27 || productCode == 34 || productCode == 56 || productCode == 31 || productCode == 78 || productCode == 79 || productCode == 80 || productCode == 181 || productCode == 169 || productCode == 171)
		{
			return -31;
		}
		if (productCode == 41 || productCode == 57 || productCode == 65 || productCode == 66 || productCode == 90 || productCode == 36 || productCode == 37 || productCode == 38)
		{
			return -32;
		}
		if (productCode == 58 || productCode == 59 || productCode == 60 || productCode == 61 || productCode == 62 || productCode == 141)
		{
			return -33;
		}
		if (productCode == 81)
		{
			return -34;
		}
		if (productCode == 2)
		{
			return -36;
		}
		if (productCode == 48)
		{
			return -35;
		}
		if (productCode == 152)
		{
			return -37;
		}
		if (productCode == 32 || productCode == 94 || productCode == 99 || productCode == 138 || productCode == 134 || productCode == 135 || productCode == 186 || productCode == 180 || productCode == 182 || productCode == 159 || productCode == 161 || productCode == 163 || productCode == 170 || productCode == 165 || productCode == 172 || productCode == 174 || productCode == 175 || productCode == 177)
		{
			return -38;
		}
		if (productCode == 176)
		{
			return -39;
		}
		if (productCode == -21)
		{
			return -21;
		}
		return -1;
	}

	/// <summary>
	/// Pads the base-2 text on the left to the given width, so 5 with width 8 gives "00000101".
	/// Longer results are left uncut, so -1 yields 32 ones.
	/// </summary>
	private string ToBinaryString(int value, int width)
	{
		string text = Convert.ToString(value, 2);
		int length = text.Length;
		for (int i = 0; i < width - length; i++)
		{
			text = "0" + text;
		}
		return text;
	}
}
