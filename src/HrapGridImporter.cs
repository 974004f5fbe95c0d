/*
 * Reads gridded rainfall files, optionally gzip-compressed, in which each record is framed by a
 * 4-byte length that is repeated after it. Matches parses the header, detects byte-swapped files
 * from the first marker, and writes a polygon shapefile with one projected cell per grid square.
 * TryGetValues reparses the same header, jumps to the first data row and returns scaled values
 * with missing cells flagged. Both readers first call DecompressGzipInPlace, which swaps a
 * compressed source for its decompressed copy.
 */
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using TatukGIS.NDK;

internal class HrapGridImporter : ImportFormatBase
{
	public override string GetVersion()
	{
		return "HRAP Grid";
	}

	public override bool TryGetTimestamp(string fileName, out DateTime timeArray)
	{
		timeArray = default(DateTime);
		try
		{
			if (fileName != null && fileName.Length >= 16)
			{
				// Characters 4–15 are read as a four-digit year followed by two digits each for
				// month, day, hour and minute. A name shorter than 16, a non-numeric slice or an
				// impossible date returns false with timeArray left at default.
				int year = Convert.ToInt32(fileName.Substring(4, 4));
				int month = Convert.ToInt32(fileName.Substring(8, 2));
				int day = Convert.ToInt32(fileName.Substring(10, 2));
				int hour = Convert.ToInt32(fileName.Substring(12, 2));
				int minute = Convert.ToInt32(fileName.Substring(14, 2));
				timeArray = new DateTime(year, month, day, hour, minute, 0);
				return true;
			}
			return false;
		}
		catch
		{
			return false;
		}
	}

	private TGIS_LayerVector CreateGridLayer(string shapePath, double xOrigin, double yOrigin, int rows, int columns, double cellSize, bool project)
	{
		TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVector();
		List<TGIS_Point[]> list = new List<TGIS_Point[]>();
		FormMain formMain = AppContext.MainForm;
		// Corners form a (rows+1) by (columns+1) lattice built row by row, with x stepping by
		// cellSize from xOrigin and y stepping after each row. When project is set, each corner
		// goes through HrapToLatLon.
		for (int i = 0; i < rows + 1; i++)
		{
			double x = xOrigin;
			TGIS_Point[] array = new TGIS_Point[columns + 1];
			for (int j = 0; j < columns + 1; j++)
			{
				if (project)
				{
					array[j] = HrapToLatLon(x, yOrigin);
				}
				else
				{
					array[j] = new TGIS_Point(x, yOrigin);
				}
				x += cellSize;
			}
			list.Add(array);
			yOrigin += cellSize;
		}
		tGIS_LayerVector.Name = "_tmp_test_grid_HRAP_layer";
		tGIS_LayerVector.TagInternal = 1;
		tGIS_LayerVector.AddField("ID", TGIS_FieldType.Number, 12, 0);
		tGIS_LayerVector.AddField("rainfall", TGIS_FieldType.Float, 32, 5);
		formMain.RemoveLayerIfPresent(tGIS_LayerVector.Name);
		formMain.tgis_ViewerWnd_0.Add(tGIS_LayerVector);
		tGIS_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(tGIS_LayerVector.Name);
		tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Polygon;
		string text = Path.GetFileNameWithoutExtension(shapePath);
		formMain.RemoveLayerIfPresent(text);
		TGIS_Point[] array2 = new TGIS_Point[5];
		int num = 0;
		// Each cell becomes a closed five-point ring, the last point repeating the first, and IDs
		// run in row-major order: 2 rows and 3 columns give 12 corners and polygons 0 to 5.
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				array2[4] = (array2[0] = list[i][j]);
				array2[1] = list[i][j + 1];
				array2[2] = list[i + 1][j + 1];
				array2[3] = list[i + 1][j];
				AppHelpers.CreateShapeFromArray(tGIS_LayerVector, array2).SetField("ID", num);
				num++;
			}
		}
		TGIS_LayerSHP tGIS_LayerSHP = new TGIS_LayerSHP();
		tGIS_LayerSHP.Path = shapePath;
		tGIS_LayerSHP.ImportLayer(tGIS_LayerVector, TGIS_Utils.GisWholeWorld(), TGIS_ShapeType.Polygon, string.Empty, false);
		formMain.DeleteLayerByName(tGIS_LayerVector.Name);
		return tGIS_LayerVector;
	}

	/// <summary>
	/// When swap is set, the four bytes are reversed before being reinterpreted in machine order,
	/// so a file written in the opposite byte order reads correctly. ReadSwappedInt16 does the same
	/// with two bytes.
	/// </summary>
	private static int ReadSwappedInt32(BinaryReader reader, bool swap)
	{
		int num;
		if (swap)
		{
			byte[] value = reader.ReadBytes(4);
			value = ReverseBytes(value);
			int[] array = new int[1];
			Buffer.BlockCopy(value, 0, array, 0, value.Length);
			num = array[0];
		}
		else
		{
			num = reader.ReadInt32();
		}
		return num;
	}

	private static short ReadSwappedInt16(BinaryReader reader, bool swap)
	{
		short num;
		if (swap)
		{
			byte[] value = reader.ReadBytes(2);
			value = ReverseBytes(value);
			short[] array = new short[1];
			Buffer.BlockCopy(value, 0, array, 0, value.Length);
			num = array[0];
		}
		else
		{
			num = reader.ReadInt16();
		}
		return num;
	}

	/// <summary>
	/// Latitude comes from an arcsine of the squared scale term and the squared distance from the
	/// point (401, 1601); longitude comes from atan2, rotated, wrapped into 0–360 and negated. At
	/// (401, 1601) the distance is 0, so latitude is 90; atan2(0,0) is 0, and 270+105 = 375 wraps
	/// to 15, which is returned as x = -15.
	/// </summary>
	private TGIS_Point HrapToLatLon(double hrapX, double hrapY)
	{
		double num = 6371.2;
		double num2 = 105.0;
		double num3 = 180.0 / Math.PI;
		double num4 = 4.7625;
		double num5 = Math.PI / 3.0;
		double num6 = hrapX - 401.0;
		double num7 = hrapY - 1601.0;
		double num8 = num6 * num6 + num7 * num7;
		double num9 = num * (1.0 + Math.Sin(num5)) / num4;
		num9 *= num9;
		double y = Math.Asin((num9 - num8) / (num9 + num8)) * num3;
		double num10 = Math.Atan2(num7, num6) * num3;
		if (num10 < 0.0)
		{
			num10 += 360.0;
		}
		double num11 = 270.0 + num2 - num10;
		if (num11 < 0.0)
		{
			num11 += 360.0;
		}
		if (num11 > 360.0)
		{
			num11 -= 360.0;
		}
		return new TGIS_Point(0.0 - num11, y);
	}

	private static byte[] ReverseBytes(byte[] bytes)
	{
		byte[] array = new byte[bytes.Length];
		int num = array.Length - 1;
		for (int i = 0; i < bytes.Length; i++)
		{
			array[num] = bytes[i];
			num--;
		}
		return array;
	}

	public override bool Matches(string sourcePath, string shapePath)
	{
		TGIS_LayerVector tGIS_LayerVector = null;
		try
		{
			DecompressGzipInPlace(ref sourcePath);
			using (BinaryReader binaryReader = new BinaryReader(new FileStream(sourcePath, FileMode.Open, FileAccess.Read)))
			{
				int num = binaryReader.ReadInt32();
				// A leading length other than 16 marks the file as byte-swapped. Swapped files
				// then take all four header integers without the origin range checks below.
				bool flag = num != 16;
				float xOrigin;
				float yOrigin;
				int columns;
				int rows;
				if (flag)
				{
					xOrigin = ReadSwappedInt32(binaryReader, flag);
					yOrigin = ReadSwappedInt32(binaryReader, flag);
					columns = ReadSwappedInt32(binaryReader, flag);
					rows = ReadSwappedInt32(binaryReader, flag);
				}
				else
				{
					xOrigin = binaryReader.ReadInt32();
					yOrigin = binaryReader.ReadInt32();
					// Unswapped origins read as integers that fall outside 1–1121 in x or 1–1601
					// in y are reread from the same eight bytes as floats. If they are still out
					// of range, the file is rejected.
					if (xOrigin < 1f || xOrigin > 1121f || yOrigin < 1f || yOrigin > 1601f)
					{
						binaryReader.BaseStream.Seek(4L, SeekOrigin.Begin);
						xOrigin = binaryReader.ReadSingle();
						yOrigin = binaryReader.ReadSingle();
					}
					if (xOrigin < 1f || xOrigin > 1121f || yOrigin < 1f || !(yOrigin <= 1601f))
					{
						return false;
					}
					columns = binaryReader.ReadInt32();
					rows = binaryReader.ReadInt32();
				}
				int num3 = binaryReader.ReadInt32();
				if (num != num3)
				{
					return false;
				}
				num = ReadSwappedInt32(binaryReader, flag);
				float cellSize;
				// The second record's length sets the cell size. A 16-byte record holds two
				// integers, then the cell size float and another float; every other length,
				// including one row of two-byte values (columns*2), leaves 1.
				if (num != 66 && num != 38 && num != 37 && num != columns * 2)
				{
					if (num == 16)
					{
						binaryReader.ReadInt32();
						binaryReader.ReadInt32();
						cellSize = flag ? BitConverter.ToSingle(ReverseBytes(binaryReader.ReadBytes(4)), 0) : binaryReader.ReadSingle();
						binaryReader.ReadSingle();
						num3 = ReadSwappedInt32(binaryReader, flag);
						if (num != num3)
						{
							return false;
						}
					}
					else
					{
						cellSize = 1f;
					}
				}
				else
				{
					cellSize = 1f;
				}
				// The grid is always projected here. Any exception, including one from
				// decompression, shows an error dialog and returns false.
				tGIS_LayerVector = CreateGridLayer(shapePath, xOrigin, yOrigin, rows, columns, cellSize, true);
			}
			return tGIS_LayerVector != null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	public override float[] TryGetValues(string sourcePath, out float maxValue)
	{
		float[] array = null;
		bool flag = false;
		DecompressGzipInPlace(ref sourcePath);
		maxValue = 0f;
		using (BinaryReader binaryReader = new BinaryReader(new FileStream(sourcePath, FileMode.Open, FileAccess.Read)))
		{
			int num = binaryReader.ReadInt32();
			bool swap = num != 16;
			float xOrigin;
			float yOrigin;
			int columns;
			int rows;
			if (swap)
			{
				xOrigin = ReadSwappedInt32(binaryReader, swap);
				yOrigin = ReadSwappedInt32(binaryReader, swap);
				columns = ReadSwappedInt32(binaryReader, swap);
				rows = ReadSwappedInt32(binaryReader, swap);
			}
			else
			{
				xOrigin = binaryReader.ReadInt32();
				yOrigin = binaryReader.ReadInt32();
				if (xOrigin < 1f || xOrigin > 1121f || yOrigin < 1f || yOrigin > 1601f)
				{
					binaryReader.BaseStream.Seek(4L, SeekOrigin.Begin);
					xOrigin = binaryReader.ReadSingle();
					yOrigin = binaryReader.ReadSingle();
				}
				if (xOrigin < 1f || xOrigin > 1121f || yOrigin < 1f || !(yOrigin <= 1601f))
				{
					return null;
				}
				columns = binaryReader.ReadInt32();
				rows = binaryReader.ReadInt32();
			}
			int num4 = binaryReader.ReadInt32();
			if (num != num4)
			{
				return null;
			}
			num = ReadSwappedInt32(binaryReader, swap);
			// The header record takes 4+16+4 = 24 bytes, so each seek lands past the second
			// record: 66 gives 24+4+66+4 = 98, 38 gives 70 and 37 gives 69. A length of columns*2
			// means that record is already the first data row, so the stream rewinds to its marker
			// at 24.
			if (num == 66)
			{
				binaryReader.BaseStream.Seek(98L, SeekOrigin.Begin);
			}
			else if (num == 38)
			{
				binaryReader.BaseStream.Seek(70L, SeekOrigin.Begin);
			}
			else if (num == 37)
			{
				binaryReader.BaseStream.Seek(69L, SeekOrigin.Begin);
			}
			else if (num == columns * 2)
			{
				binaryReader.BaseStream.Seek(24L, SeekOrigin.Begin);
			}
			else
			{
				binaryReader.ReadBytes(num);
				num4 = ReadSwappedInt32(binaryReader, swap);
				if (num != num4)
				{
					return null;
				}
				flag = true;
			}
			array = new float[columns * rows];
			int num5 = 0;
			for (int i = 0; i < rows; i++)
			{
				num = ReadSwappedInt32(binaryReader, swap);
				// Row byte length divided by columns gives bytes per value. After an unknown
				// header record, 4 reads floats and anything else reads 16-bit integers; swapped
				// files always read swapped 16-bit integers.
				float num6 = num / columns;
				for (int j = 0; j < columns; j++)
				{
					float num2;
					if (swap)
					{
						num2 = ReadSwappedInt16(binaryReader, true);
					}
					else if (flag)
					{
						if (num6 == 4f)
						{
							num2 = binaryReader.ReadSingle();
						}
						else if (num6 == 2f)
						{
							num2 = binaryReader.ReadInt16();
						}
						else
						{
							num2 = binaryReader.ReadInt16();
						}
					}
					else
					{
						num2 = binaryReader.ReadInt16();
					}
					// Negative raw values become -999 and never raise maxValue; other values are
					// divided by 100, so a raw 250 stores 2.5. Because maxValue starts at 0, an
					// all-missing grid reports 0.
					if (num2 < 0f)
					{
						num2 = -999f;
					}
					else
					{
						num2 /= 100f;
					}
					array[num5] = num2;
					num5++;
					if (num2 > maxValue)
					{
						maxValue = num2;
					}
				}
				// A trailing marker that differs from the row's leading one stops reading, and the
				// later rows stay 0 in the returned array.
				num4 = ReadSwappedInt32(binaryReader, swap);
				if (num != num4)
				{
					break;
				}
			}
		}
		return array;
	}

	internal static void DecompressGzipInPlace(ref string path)
	{
		// Only a path ending in 'z' is handled: dropping that last character names the output, the
		// ref path switches to it, and the compressed original is then deleted. If decompression
		// fails, the partial output is removed and the path is left unchanged, so the original
		// survives.
		FileInfo fileInfo = new FileInfo(path);
		string text = path;
		if (path.EndsWith("z"))
		{
			string text2 = path.Substring(0, path.Length - 1);
			try
			{
				using (FileStream fileStream = fileInfo.OpenRead())
				{
					using (FileStream fileStream2 = File.Create(text2))
					{
						using (GZipStream gZipStream = new GZipStream(fileStream, CompressionMode.Decompress))
						{
							gZipStream.CopyTo(fileStream2);
						}
					}
					path = text2;
				}
			}
			catch
			{
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
			}
		}
		if (text != path)
		{
			File.Delete(text);
		}
	}
}
