/*
 * Decodes several binary radar product layouts, and NetCDF data, into polygon cells and writes
 * them to a shapefile. Load reads the product code from the record and fills ShapeBins, sixteen
 * lists of GridCell grouped by colour level. It picks one of the decoders by that code, and each
 * decoder clips cells against spatialFilter when that filter has an extent. ExportToShapefile then
 * walks the bins in order. It uses AddFields and SetFields, keyed by the same product code, to
 * build the attribute table, and saves through SaveLayer. Load must run before export, because
 * ShapeBins and RawValues are only allocated there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ucar.ma2;
using ucar.nc2;
using ucar.nc2.dt;
using ucar.nc2.ft;
using ucar.unidata.io;
using PCSWMM;

internal class RadarImporter : INameProvider
{
	private const string ColorIndexField = "ColorIndex";
	private const string ValueField = "Value";

	/// <summary>
	/// Sixteen lists indexed by colour level. Every decoder writes a cell into the list matching
	/// its level, and the export walks the lists in index order.
	/// </summary>
	internal List<GridCell>[] ShapeBins;

	/// <summary>
	/// Threshold value per level, parsed from the header labels. It is left as zeros for product
	/// -39, and SetFields reads it only for product -31.
	/// </summary>
	internal float[] RawValues;

	private IBinaryRecord binaryRecord;

	/// <summary>
	/// Optional clipping region from the main form. When it is non-null and has an extent set, a
	/// cell is kept only if Accepts returns true.
	/// </summary>
	internal FileRecord spatialFilter;

	public RadarImporter(IBinaryRecord record)
	{
		binaryRecord = record;
		spatialFilter = AppContext.MainForm?.RadarDataManager.ProjectBuilderInstance;
	}

	/// <summary>
	/// Reads two bytes and reverses them before converting, so that a big-endian halfword becomes a
	/// native value on little-endian hosts. For example, bytes FF FF give -1, the divider every
	/// decoder scans for.
	/// </summary>
	public static short ReadBigEndianInt16(BinaryReader reader)
	{
		byte[] array = reader.ReadBytes(2);
		System.Array.Reverse(array);
		return BitConverter.ToInt16(array, 0);
	}

	public static int ReadBigEndianInt32(BinaryReader reader)
	{
		byte[] array = reader.ReadBytes(4);
		System.Array.Reverse(array);
		return BitConverter.ToInt32(array, 0);
	}

	/// <summary>
	/// Creates the attribute columns for the product code. The names and the order must match the
	/// branches in SetFields for the same code. An unknown code adds no columns.
	/// </summary>
	private void AddFields(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		int num = binaryRecord.ReadCount();
		if (num == -31)
		{
			layer.AddField(ValueField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 3);
			layer.AddField(ColorIndexField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 0);
		}
		else if (num == -38)
		{
			layer.AddField(ValueField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 3);
			layer.AddField(ColorIndexField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 0);
		}
		else if (num == -34)
		{
			layer.AddField(ValueField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 3);
			layer.AddField(ColorIndexField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 0);
		}
		else if (num == -39)
		{
			// For -39 the column set comes from GetVelocityFields, and SetFields addresses those
			// same columns by position 0 to 5.
			FieldCatalog.FieldDefinition[] array = RadarDataManager.GetVelocityFields();
			foreach (FieldCatalog.FieldDefinition field in array)
			{
				layer.AddField(field.Name, field.FieldType, field.Width, field.Decimals);
			}
		}
		else if (num == -21)
		{
			layer.AddField(ValueField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 3);
			layer.AddField(ColorIndexField, TatukGIS.NDK.TGIS_FieldType.Number, 8, 0);
		}
		else if (num == 88)
		{
			layer.AddField("ID", TatukGIS.NDK.TGIS_FieldType.Number, 12, 0);
			layer.AddField("Rainfall", TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
		}
	}

	/// <summary>
	/// Writes one cell's attributes. For -31 the colour index is the bin position itself and the
	/// value is the parsed threshold of that bin, so every cell in one bin shares one value.
	/// </summary>
	private void SetFields(TatukGIS.NDK.TGIS_Shape shape, int productType, GridCell cell, int binIndex)
	{
		if (productType == -31)
		{
			shape.SetField(ColorIndexField, binIndex);
			shape.SetField(ValueField, RawValues[binIndex]);
		}
		else if (productType == -38)
		{
			shape.SetField(ColorIndexField, cell.LevelIndex);
			shape.SetField(ValueField, cell.Value);
		}
		else if (productType == -34)
		{
			shape.SetField(ColorIndexField, cell.LevelIndex);
			shape.SetField(ValueField, cell.Value);
		}
		else if (productType == -39)
		{
			string name = RadarDataManager.GetVelocityFields()[4].Name;
			shape.SetField(name, cell.LevelIndex);
			name = RadarDataManager.GetVelocityFields()[5].Name;
			// The stored value is multiplied by 25.4 and rounded to three decimals. For example,
			// 0.5 becomes 12.7.
			shape.SetField(name, System.Math.Round(cell.Value * 25.4, 3));
			name = RadarDataManager.GetVelocityFields()[0].Name;
			shape.SetField(name, System.Math.Round(cell.Azimuth, 3));
			name = RadarDataManager.GetVelocityFields()[1].Name;
			shape.SetField(name, System.Math.Round(cell.StartRange, 3));
			name = RadarDataManager.GetVelocityFields()[2].Name;
			shape.SetField(name, System.Math.Round(cell.EndRange, 3));
			name = RadarDataManager.GetVelocityFields()[3].Name;
			shape.SetField(name, System.Math.Round(cell.Altitude, 3));
		}
		else if (productType == -21)
		{
			shape.SetField(ColorIndexField, cell.LevelIndex);
			shape.SetField(ValueField, cell.Value);
		}
		else if (productType == 88)
		{
			shape.SetField("ID", cell.LevelIndex);
			shape.SetField("Rainfall", cell.Value);
		}
	}

	/// <summary>
	/// Allocates the bins, reads the thresholds, and then dispatches on the product code. Codes
	/// -32, 88 without a NetCDF reader, and any unknown code decode no cells, but they still reach
	/// Skip.
	/// </summary>
	public void Load(IAction onFinished)
	{
		int num = binaryRecord.ReadCount();
		ShapeBins = new List<GridCell>[16];
		RawValues = new float[ShapeBins.Length];
		for (int i = 0; i < 16; i++)
		{
			ShapeBins[i] = new List<GridCell>();
		}
		// -39 is read through the NetCDF sweep path, which has no label thresholds, so its
		// RawValues stay at zero.
		if (num != -39)
		{
			for (int j = 0; j < RawValues.Length; j++)
			{
				RawValues[j] = ParseThreshold(j);
			}
		}
		try
		{
			if (num == -31)
			{
				ReadRunLengthRadials();
			}
			else if (num == -38)
			{
				ReadDigitalRadials();
			}
			else if (num != -32)
			{
				if (num == -34)
				{
					ReadRasterRuns();
				}
				else if (num == -39 || num == -21)
				{
					ReadRadialSweep(onFinished);
				}
				else if (num == 88 && binaryRecord is NetCdfGridReader)
				{
					((NetCdfGridReader)binaryRecord).ReadGridCells(ShapeBins[0]);
				}
			}
			// Skip runs only after a successful decode. The general exception handler repeats it,
			// while an IOException is rethrown without it.
			binaryRecord.Skip();
		}
		catch (IOException ex)
		{
			Console.Write(ex.Message);
			throw;
		}
		catch (Exception ex2)
		{
			try
			{
				binaryRecord.Skip();
			}
			catch (Exception ex3)
			{
				Console.Write(ex3.Message);
			}
			// Non-IO failures are wrapped in a new exception that carries the original text and
			// the record label. The inner exception itself is not attached.
			throw new Exception("CAUGHT EXCEPTION:  \n" + ex2?.ToString() + "\n--- THIS DATA IS POSSIBLY CORRUPT ---" + binaryRecord.ReadLabel());
		}
		finally
		{
			// onFinished runs on every path, including after a rethrow. Its own failure is only
			// written to the console, so it cannot hide the original exception.
			try
			{
				onFinished.Execute();
			}
			catch (Exception ex4)
			{
				Console.Write(ex4.Message);
			}
		}
	}

	/// <summary>
	/// Decodes a row-based run-length raster on the grid defined by StereographicProjection. Each
	/// row holds pairs of (run length, level), and every run with a valid level becomes a rectangle
	/// polygon. While decoding, it tracks the largest rate that is not the 255 marker and stores it
	/// in the header.
	/// </summary>
	private void ReadRasterRuns()
	{
		List<PointPair> list = new List<PointPair>();
		BinaryReader binaryReader = binaryRecord.GetReader();
		// The stream is rewound, and the decoder then steps past three header sections, each
		// ending in a -1 halfword. The order of these reads fixes the byte offset of the row data.
		binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		double num = 0.0;
		double num2 = 0.03937007874015748;
		StereographicProjection @class = new StereographicProjection();
		// Projects the record's min and max values, used here as latitude and longitude, to grid
		// coordinates. The result becomes the origin that every column and row offset is added to.
		double[] array = @class.ToGridCoordinates(binaryRecord.ReadMinValue(), binaryRecord.ReadMaxValue());
		double num3 = array[0];
		double num4 = array[1];
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		ReadBigEndianInt16(binaryReader);
		ReadBigEndianInt32(binaryReader);
		ReadBigEndianInt16(binaryReader);
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		ReadBigEndianInt32(binaryReader);
		// Five header halfwords follow. Only the fifth is used, as the number of rows.
		short[] array2 = new short[5];
		for (int i = 0; i < 5; i++)
		{
			array2[i] = ReadBigEndianInt16(binaryReader);
		}
		for (int j = 0; j < array2[4]; j++)
		{
			int k = 0;
			int num5 = ReadBigEndianInt16(binaryReader);
			// num5 is the byte length of the row. Anything outside 2..32000 is treated as
			// corruption before allocation.
			if (num5 < 2 || num5 > 32000)
			{
				throw new PCSWMM.Exceptions.DecodeException("DATA CORRUPTION ENCOUNTERED", binaryRecord.ReadLabel());
			}
			short[] array3 = new short[num5];
			for (int l = 0; l < num5; l++)
			{
				array3[l] = binaryReader.ReadByte();
			}
			// Each run takes two bytes, so the number of runs is half the byte count. For example,
			// 40 bytes give 20 runs, and more than 131 runs is rejected.
			short num6 = (short)((double)num5 / 2.0);
			if (num6 > 131 || num6 < 1)
			{
				throw new PCSWMM.Exceptions.DecodeException("VALUE OF nruns > 131 (=" + $"{num6}" + ") -- UNABLE TO DECODE", binaryRecord.ReadLabel());
			}
			for (int m = 0; m < num6; m++)
			{
				short num7 = array3[m * 2];
				if (num7 > 131 || num7 < 1)
				{
					throw new PCSWMM.Exceptions.DecodeException("VALUE OF xrun > 131 (=" + $"{num7}" + ") -- UNABLE TO DECODE", binaryRecord.ReadLabel());
				}
				short num8 = array3[1 + m * 2];
				// Converts the level byte to a rate as num2 × 10^((level × 0.125 − 6.125) / 10).
				// For example, level 49 gives an exponent of 0 and a rate equal to num2, about
				// 0.0394.
				float num9 = (float)(num2 * Math.Pow(10.0, ((double)num8 * 0.125 - 6.125) / 10.0));
				if ((double)num9 > num)
				{
					int num10 = num8;
					if (num10 != 255 && num10 > 0)
					{
						num = num9;
					}
				}
				int num11 = GetRateClass(num9);
				// Levels 0 and 255, and any rate whose class is 0, create no polygon. k still
				// advances by the run length, so later runs stay in their columns.
				if (num8 < 255 && num8 > 0 && num11 > 0)
				{
					list.Clear();
					// The ring has 2 + 2·xrun vertices: two down the left edge, then one per
					// column along row j+1, then back along row j. The first vertex is appended
					// again at the end to close the ring.
					double[] array4 = new double[2 + num7 * 2];
					double[] array5 = new double[2 + num7 * 2];
					array4[0] = num3 + (double)(k - 65);
					array5[0] = num4 - (double)(j - 66);
					array4[1] = num3 + (double)(k - 65);
					array5[1] = num4 - (double)(j + 1 - 66);
					for (int n = 0; n < num7; n++)
					{
						array4[2 + n] = num3 + (double)(k + n + 1 - 65);
						array5[2 + n] = num4 - (double)(j + 1 - 66);
					}
					for (int num12 = num7 - 1; num12 >= 0; num12--)
					{
						array4[2 + num7 + (num7 - 1 - num12)] = num3 + (double)(k + num12 + 1 - 65);
						array5[2 + num7 + (num7 - 1 - num12)] = num4 - (double)(j - 66);
					}
					for (int num13 = 0; num13 < 2 + num7 * 2; num13++)
					{
						// ToLatLon returns longitude first and reuses its result array, so each
						// pair is copied into a PointPair at once. The casts to int drop any
						// fractional grid position.
						array = @class.ToLatLon((int)array4[num13], (int)array5[num13]);
						list.Add(new PointPair(array[0], array[1]));
					}
					array = @class.ToLatLon((int)array4[0], (int)array5[0]);
					list.Add(new PointPair(array[0], array[1]));
					try
					{
						if (list.Count > 3)
						{
							GridCell class2 = new GridCell(list);
							class2.LevelIndex = num11;
							class2.Value = num9;
							if (spatialFilter != null && spatialFilter.IsExtentSet())
							{
								if (spatialFilter.Accepts(class2))
								{
									ShapeBins[num11].Add(class2);
								}
							}
							else
							{
								ShapeBins[num11].Add(class2);
							}
						}
					}
					catch (Exception ex)
					{
						Console.Write(ex.Message);
					}
				}
				k += num7;
			}
		}
		((WmoHeaderReader)binaryRecord).SetShortSlotThree((short)Math.Round(num * 100.0));
	}

	/// <summary>
	/// Maps a rate to class 1..11 by fixed bounds, with each lower bound inclusive. For example,
	/// 0.3 gives 3 and 4.0 or more gives 11. Zero, negative and NaN rates fall through to 0, and
	/// the caller skips class 0.
	/// </summary>
	private static int GetRateClass(float rate)
	{
		if ((double)rate > 0.0 && (double)rate < 0.1)
		{
			return 1;
		}
		if ((double)rate >= 0.1 && (double)rate < 0.25)
		{
			return 2;
		}
		if ((double)rate >= 0.25 && (double)rate < 0.5)
		{
			return 3;
		}
		if ((double)rate >= 0.5 && (double)rate < 0.75)
		{
			return 4;
		}
		if ((double)rate >= 0.75 && (double)rate < 1.0)
		{
			return 5;
		}
		if ((double)rate >= 1.0 && (double)rate < 1.5)
		{
			return 6;
		}
		if ((double)rate >= 1.5 && (double)rate < 2.0)
		{
			return 7;
		}
		if ((double)rate >= 2.0 && (double)rate < 2.5)
		{
			return 8;
		}
		if ((double)rate >= 2.5 && (double)rate < 3.0)
		{
			return 9;
		}
		if ((double)rate >= 3.0 && (double)rate < 4.0)
		{
			return 10;
		}
		if ((double)rate >= 4.0)
		{
			return 11;
		}
		return 0;
	}

	/// <summary>
	/// Decodes a compressed radial product in which each gate holds one byte. The compressed tail
	/// is unpacked and its header skipped, then a packet code of 16 is required. Each radial then
	/// becomes quadrilaterals whose corners are projected and cached per (radial, gate), so that
	/// neighbouring cells share PointPair instances.
	/// </summary>
	private void ReadDigitalRadials()
	{
		List<PointPair> list = new List<PointPair>();
		BinaryReader binaryReader = binaryRecord.GetReader();
		binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		binaryReader.ReadBytes(100);
		byte[] array = new byte[3];
		binaryReader.Read(array, 0, 3);
		PacketDecompressor @class = PacketDecompressor.FromHeader(array);
		// Steps back three bytes, so that the bytes just read as the decompression header are
		// included in the buffer handed to the decompressor.
		binaryReader.BaseStream.Seek(-3L, SeekOrigin.Current);
		byte[] array2 = new byte[binaryReader.BaseStream.Length - binaryReader.BaseStream.Position];
		binaryReader.Read(array2, 0, array2.Length);
		java.io.DataInputStream dataInputStream = new java.io.DataInputStream(@class.Decompress(new java.io.ByteArrayInputStream(array2)));
		dataInputStream.readShort();
		dataInputStream.readShort();
		dataInputStream.readInt();
		dataInputStream.readShort();
		do
		{
		}
		while (dataInputStream.readShort() != -1);
		dataInputStream.readInt();
		short num = dataInputStream.readShort();
		// A packet code of 1 leaves the method without decoding anything, and any other code
		// except 16 throws.
		if (num != 1)
		{
			if (num != 16)
			{
				throw new Exception("8-bit packet type=16 NOT FOUND.  Found packet code of: " + $"{num}" + binaryRecord.ReadLabel());
			}
			InMemoryRandomAccessFile inMemoryRandomAccessFile = new InMemoryRandomAccessFile("Threshold bytes", ((WmoHeaderReader)binaryRecord).GetRawHeader());
			// Order 0 selects big-endian reading in the ucar RandomAccessFile. The same leading
			// header bytes are then read twice, first as five shorts and then as two floats, and
			// both views are passed to DecodeValue.
			inMemoryRandomAccessFile.order(0);
			inMemoryRandomAccessFile.seek(0L);
			int num2 = inMemoryRandomAccessFile.readShort();
			int num3 = inMemoryRandomAccessFile.readShort();
			int num4 = inMemoryRandomAccessFile.readShort();
			int num5 = inMemoryRandomAccessFile.readShort();
			int num6 = inMemoryRandomAccessFile.readShort();
			inMemoryRandomAccessFile.seek(0L);
			float num7 = inMemoryRandomAccessFile.readFloat();
			float float_ = inMemoryRandomAccessFile.readFloat();
			inMemoryRandomAccessFile.close();
			int[] array3 = new int[5] { num2, num3, num4, num5, num6 };
			float[] array4 = new float[2] { num7, float_ };
			short[] array5 = new short[6];
			for (int i = 0; i < 6; i++)
			{
				array5[i] = dataInputStream.readShort();
			}
			// The sixth header halfword is the default range step per gate. The flags switch below
			// replaces it with fixed steps for the listed products.
			double num8_ = array5[4];
			int num9 = binaryRecord.ReadFlags();
			switch (num9)
			{
			case 186:
				num8_ = 300.0;
				break;
			case 180:
			case 182:
				num8_ = 150.0;
				break;
			case 99:
			case 159:
			case 161:
			case 163:
			case 170:
			case 165:
			case 177:
				num8_ = 250.0;
				break;
			case 134:
			case 135:
				num8_ = 1000.0;
				break;
			}
			// array5[5] is the radial count and array5[1] the gate count. array5[0] is the first
			// gate index, which offsets every cache column.
			int num10 = array5[5];
			int num11 = array5[1];
			if (num10 < 0 || num11 < 0 || array5[0] < 0)
			{
				throw new PCSWMM.Exceptions.DecodeException("DATA CORRUPTION ENCOUNTERED", binaryRecord.ReadLabel());
			}
			ProjectionHelper class2 = new ProjectionHelper();
			class2.Configure(binaryRecord);
			// Corner cache with one more row and column than radials and gates. This lets cell (k,
			// g) read corners at k+1 and g+1 without a bounds check.
			PointPair[][] array6 = new PointPair[num10 + 1][];
			for (int j = 0; j < num10 + 1; j++)
			{
				array6[j] = new PointPair[num11 + 1];
			}
			for (int k = 0; k < num10; k++)
			{
				AppContext.MainForm?.Step(k + 3);
				short num12 = dataInputStream.readShort();
				short num13 = dataInputStream.readShort();
				short num14 = dataInputStream.readShort();
				// Rejects a radial whose gates would run past the gate count. Without this check,
				// the cache index num21 + 1 could leave the array.
				if (num12 > 0 && array5[0] + num12 > num11)
				{
					throw new PCSWMM.Exceptions.DecodeException("DATA CORRUPTION ENCOUNTERED", binaryRecord.ReadLabel());
				}
				// Start and width angles are given in tenths of a degree. The sine and cosine of
				// the start edge and the end edge are computed once per radial.
				double num15 = Math.Sin(ToRadians((double)(int)num13 / 10.0));
				double num16 = Math.Cos(ToRadians((double)(int)num13 / 10.0));
				double num17 = Math.Sin(ToRadians((double)(int)num13 / 10.0 + (double)(int)num14 / 10.0));
				double num18 = Math.Cos(ToRadians((double)(int)num13 / 10.0 + (double)(int)num14 / 10.0));
				for (int l = 0; l < num12; l++)
				{
					int num19 = dataInputStream.readUnsignedByte();
					double num20 = DecodeValue(num19, array3, array4);
					// DecodeValue returns -999 or NaN for levels meaning no data. Those gates are
					// skipped, although their byte is already consumed.
					if (num20 == -999.0 || double.IsNaN(num20))
					{
						continue;
					}
					list.Clear();
					int num21 = array5[0] + l;
					if (array6[k][num21] == null)
					{
						// Corner distances use the gate's position within the radial times the
						// range step. The offset index is used only for the cache slot.
						double d = (double)l * num8_ * num15;
						double d2 = (double)l * num8_ * num16;
						double[] array7 = class2.ToWgs84Coordinates(d, d2);
						array6[k][num21] = new PointPair(array7[0], array7[1]);
					}
					list.Add(array6[k][num21]);
					if (array6[k][num21 + 1] == null)
					{
						double d3 = ((double)l * num8_ + num8_) * num15;
						double d4 = ((double)l * num8_ + num8_) * num16;
						double[] array8 = class2.ToWgs84Coordinates(d3, d4);
						array6[k][num21 + 1] = new PointPair(array8[0], array8[1]);
					}
					list.Add(array6[k][num21 + 1]);
					if (array6[k + 1][num21 + 1] == null)
					{
						double d5 = ((double)l * num8_ + num8_) * num17;
						double d6 = ((double)l * num8_ + num8_) * num18;
						double[] array9 = class2.ToWgs84Coordinates(d5, d6);
						array6[k + 1][num21 + 1] = new PointPair(array9[0], array9[1]);
					}
					list.Add(array6[k + 1][num21 + 1]);
					if (array6[k + 1][num21] == null)
					{
						double d7 = (double)l * num8_ * num17;
						double d8 = (double)l * num8_ * num18;
						double[] array10 = class2.ToWgs84Coordinates(d7, d8);
						array6[k + 1][num21] = new PointPair(array10[0], array10[1]);
					}
					list.Add(array6[k + 1][num21]);
					list.Add(array6[k][num21]);
					try
					{
						GridCell class3 = null;
						if (list.Count > 3)
						{
							class3 = new GridCell(list);
							// The level is scaled from 0..255 onto the sixteen bins. For example,
							// byte 200 gives 200/256 × 16 = 12.5, which becomes bin 12.
							int num22 = (int)((double)num19 / 256.0 * 16.0);
							if (num22 > ShapeBins.Length)
							{
								num22 = 0;
							}
							class3.LevelIndex = num22;
							class3.Value = num20;
							if (spatialFilter != null && spatialFilter.IsExtentSet())
							{
								if (spatialFilter.Accepts(class3))
								{
									ShapeBins[num22].Add(class3);
								}
							}
							else
							{
								ShapeBins[num22].Add(class3);
							}
						}
					}
					catch (Exception ex)
					{
						Console.Write(ex.Message);
					}
				}
				// A radial with an odd byte count is followed by one padding byte, which is read
				// so that the next radial header starts at the right offset.
				if (num12 % 2 == 1)
				{
					dataInputStream.readUnsignedByte();
				}
			}
		}
	}

	/// <summary>
	/// Converts a raw level byte to a physical value using the product flags. A -999 or NaN result
	/// means the level has no data. Flags not listed return the level unchanged.
	/// </summary>
	private double DecodeValue(int level, int[] thresholds, float[] scaling)
	{
		int num = binaryRecord.ReadFlags();
		if (num == 186)
		{
			thresholds = new int[3] { -320, 5, 256 };
		}
		switch (num)
		{
		case 32:
		case 94:
		case 180:
		case 186:
			if (level == 0 || level == 1)
			{
				return -999.0;
			}
			return (double)thresholds[0] / 10.0 + level * thresholds[1] / 10.0;
		case 99:
		case 182:
			if (level == 0)
			{
				return -999.0;
			}
			if (level == 1)
			{
				return 800.0;
			}
			// Same linear form, scaled by 1.94384. Level 1 returns the fixed value 800.
			return 1.94384 * ((double)thresholds[0] / 10.0 + level * thresholds[1] / 10.0);
		case 138:
			if (level == 0)
			{
				return -999.0;
			}
			return thresholds[1] * 0.01 * level;
		case 135:
			if (level == 0 || level == 1)
			{
				return -999.0;
			}
			// Masks the level with thresholds[0], divides by thresholds[1], and subtracts
			// thresholds[2].
			return (float)(level & thresholds[0]) / (float)thresholds[1] - (float)thresholds[2];
		case 134:
		{
			if (level == 0 || level == 1)
			{
				return -999.0;
			}
			// The parameters are stored as 16-bit packed floats. Levels below 20 use a linear
			// mapping, and higher levels use an exponential one.
			float num2 = HalfToSingle((short)thresholds[0]);
			float num3 = HalfToSingle((short)thresholds[1]);
			float num4 = HalfToSingle((short)thresholds[3]);
			float num5 = HalfToSingle((short)thresholds[4]);
			int num6 = ToUnsigned((byte)level);
			if (num6 < 20)
			{
				return ((float)num6 - num3) / num2;
			}
			return (float)Math.Exp(((float)num6 - num5) / num4);
		}
		case 159:
		case 161:
		case 163:
			if (level == 0 || level == 2)
			{
				return double.NaN;
			}
			if (level == 1)
			{
				return 800.0;
			}
			// Uses the two header floats as scale and offset. For example, scale 2 and offset 66
			// turn level 100 into 17.
			return (level - scaling[1]) / scaling[0];
		case 170:
		case 172:
		case 173:
		case 174:
		case 175:
			if (level == 0)
			{
				return double.NaN;
			}
			return (level - scaling[1]) / scaling[0] * 0.01;
		case 165:
		case 177:
			if (level == 0)
			{
				return double.NaN;
			}
			return (double)level * 0.1;
		}
		return level;
	}

	private static double ToRadians(double degrees)
	{
		return degrees = degrees * 3.1415926535897931 / 180.0;
	}

	private static double ToDegrees(double radians)
	{
		return radians = radians * 180.0 / 3.1415926535897931;
	}

	/// <summary>
	/// Splits the halfword into a sign bit (bit 15), a 5-bit exponent (bits 10 to 14) and a 10-bit
	/// fraction. Exponent 0 takes the branch without the implicit leading 1.
	/// </summary>
	private static float HalfToSingle(short value)
	{
		int num = (value >> 15) & 1;
		int num2 = (value >> 10) & 0x1F;
		int num3 = value & 0x3FF;
		float num4;
		if (num2 == 0)
		{
			num4 = (float)Math.Pow(-1.0, num) * 2.0f * (0f + (float)num3 / 1024f);
		}
		else
		{
			num4 = (float)(Math.Pow(-1.0, num) * Math.Pow(2.0, num2 - 16) * (1f + (float)num3 / 1024f));
		}
		return num4;
	}

	private static int ToUnsigned(byte value)
	{
		return value & 0xFF;
	}

	/// <summary>
	/// Opens the record label as a radial feature dataset and hands the first RadialVariable, with
	/// this importer, to NetcdfSweepWriter. If there is no such variable, the method returns
	/// without decoding. Exceptions are only written to the console, so Load sees no failure from
	/// this path.
	/// </summary>
	private void ReadRadialSweep(IAction onFinished)
	{
		RadialDatasetSweep.RadialVariable radialVariable = null;
		RadialDatasetSweep radialDatasetSweep = null;
		try
		{
			string text = binaryRecord.ReadLabel();
			radialDatasetSweep = (RadialDatasetSweep)FeatureDatasetFactoryManager.open(ucar.nc2.constants.FeatureType.RADIAL, text, null, new java.util.Formatter());
			NetcdfSweepWriter @class = new NetcdfSweepWriter(binaryRecord);
			java.util.List dataVariables = radialDatasetSweep.getDataVariables();
			if (dataVariables != null)
			{
				int num = dataVariables.size();
				for (int i = 0; i < num; i++)
				{
					object obj = dataVariables.get(i);
					if (radialVariable == null && obj is RadialDatasetSweep.RadialVariable)
					{
						radialVariable = (RadialDatasetSweep.RadialVariable)obj;
						break;
					}
				}
			}
			if (radialVariable == null)
			{
				return;
			}
			AppContext.MainForm?.SetRange(2, 1);
			@class.SetVariable(radialVariable);
			@class.ProcessSweeps(onFinished, this);
			// The dataset is set to null after closing, so that the finally block does not close
			// it a second time.
			radialDatasetSweep.close();
			radialDatasetSweep = null;
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		finally
		{
			try
			{
				if (radialDatasetSweep != null)
				{
					radialDatasetSweep.close();
					radialDatasetSweep = null;
				}
			}
			catch (Exception ex2)
			{
				Console.Write(ex2.Message);
			}
		}
	}

	/// <summary>
	/// Turns the header label of one level into a number. RF, TH and ND map to -100, -200 and -999.
	/// A missing label or one that fails to parse gives -9999, and a blank label also gives -9999.
	/// </summary>
	private float ParseThreshold(int index)
	{
		float result = -9999f;
		try
		{
			string text = ((WmoHeaderReader)binaryRecord).GetEntryLabel(index);
			if (text == null)
			{
				return -9999f;
			}
			text = text.Trim();
			if (text.Length > 0)
			{
				if (string.CompareOrdinal(text, "RF") == 0)
				{
					result = -100f;
				}
				else if (string.CompareOrdinal(text, "TH") == 0)
				{
					result = -200f;
				}
				else if (string.CompareOrdinal(text, "ND") == 0)
				{
					result = -999f;
				}
				else if (text[0] == '-')
				{
					// The sign is removed before conversion. For example, "-5" gives -5 and
					// "+12.5" gives 12.5.
					result = 0f - Convert.ToSingle(text.Substring(1));
				}
				else if (text[0] == '+')
				{
					result = Convert.ToSingle(text.Substring(1));
				}
				else
				{
					result = Convert.ToSingle(text);
				}
			}
		}
		catch (Exception ex)
		{
			result = -9999f;
			Console.Write(ex.Message);
		}
		return result;
	}

	/// <summary>
	/// Returns false without creating a layer when all bins are empty. Otherwise it builds an
	/// in-memory polygon layer, fills it bin by bin, and saves it. Success is judged only by
	/// whether the file exists afterwards, because SaveLayer handles its own errors.
	/// </summary>
	internal bool ExportToShapefile(string fileName)
	{
		FormMain formMain_ = AppContext.MainForm;
		TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = null;
		try
		{
			int num = 0;
			for (int i = 0; i < ShapeBins.Length; i++)
			{
				num += ShapeBins[i].Count;
			}
			if (num == 0)
			{
				bool result = false;
				return result;
			}
			tGIS_LayerVector = new TatukGIS.NDK.TGIS_LayerVector();
			tGIS_LayerVector.TagInternal = 1;
			tGIS_LayerVector.Name = Path.GetFileNameWithoutExtension(fileName);
			if (formMain_ == null)
			{
				tGIS_LayerVector.Open();
			}
			else
			{
				// With a main form, any older layer of the same name is removed first. The layer
				// is then re-fetched from the viewer, and edits go to the viewer's instance. The
				// finally block removes it from the viewer again.
				formMain_.RemoveLayerIfPresent(tGIS_LayerVector.Name);
				formMain_.GisViewer.Add(tGIS_LayerVector);
				tGIS_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)formMain_.GisViewer.Get(tGIS_LayerVector.Name);
			}
			tGIS_LayerVector.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Polygon;
			AddFields(tGIS_LayerVector);
			int num2 = binaryRecord.ReadCount();
			num = 0;
			if (formMain_ != null)
			{
				formMain_.SetProgressBar("Exporting to shape file...", ShapeBins.Length);
			}
			for (int j = 0; j < ShapeBins.Length; j++)
			{
				if (formMain_ != null)
				{
					formMain_.SetRange(j, 1);
				}
				for (int k = 0; k < ShapeBins[j].Count; k++)
				{
					GridCell class2 = ShapeBins[j][k];
					TatukGIS.NDK.TGIS_Shape tGIS_Shape = tGIS_LayerVector.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);
					if (tGIS_Shape == null)
					{
						// Falls back to the overload that takes a dimension when the first
						// CreateShape call returns null.
						tGIS_Shape = tGIS_LayerVector.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon, tGIS_LayerVector.DefaultDimension);
					}
					tGIS_Shape.Reset();
					// Points are added while the extent is locked, and Unlock then applies them in
					// one step.
					tGIS_Shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
					tGIS_Shape.AddPart();
					for (int l = 0; l < class2.Points.Count; l++)
					{
						tGIS_Shape.AddPoint(class2.Points[l]);
					}
					tGIS_Shape.Unlock();
					tGIS_Shape = tGIS_Shape.MakeEditable();
					// The bin index j is passed along, because product -31 uses it as the colour
					// index and as the threshold lookup.
					SetFields(tGIS_Shape, num2, class2, j);
					num++;
				}
			}
			tGIS_LayerVector.RecalcExtent();
			if (num > 0)
			{
				if (formMain_ != null)
				{
					formMain_.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), tGIS_LayerVector.Name));
				}
				SaveLayer(tGIS_LayerVector, fileName);
				return File.Exists(fileName);
			}
			formMain_?.CloseBar();
			return false;
		}
		finally
		{
			if (tGIS_LayerVector != null)
			{
				formMain_?.RemoveLayerIfPresent(tGIS_LayerVector.Name);
			}
		}
	}

	/// <summary>
	/// Copies the layer into a new file layer. When the radar manager has an extent, the import is
	/// clipped to that extent; otherwise the whole world is used. Errors are written to the console
	/// and not rethrown.
	/// </summary>
	private void SaveLayer(TatukGIS.NDK.TGIS_LayerVector layer, string fileName)
	{
		try
		{
			RadarDataManager gClass = AppContext.MainForm?.RadarDataManager;
			bool useExtent;
			TatukGIS.NDK.TGIS_Extent gisExtent;
			if (gClass != null && gClass.ProjectBuilderInstance.IsExtentSet())
			{
				useExtent = true;
				gisExtent = gClass.ProjectBuilderInstance.GetExtent();
			}
			else
			{
				useExtent = false;
				gisExtent = TatukGIS.NDK.TGIS_Utils.GisWholeWorld();
			}
			TatukGIS.NDK.TGIS_LayerVector obj = (TatukGIS.NDK.TGIS_LayerVector)TatukGIS.NDK.TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName);
			obj.Path = fileName;
			obj.ImportLayer(layer, gisExtent, layer.DefaultShapeType, string.Empty, useExtent);
			obj.Dispose();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Decodes radials made of run-length bytes. In each byte the high nibble is the run length and
	/// the low nibble is the colour level 0..15, which indexes ShapeBins directly. Every run with a
	/// non-zero level becomes an annular polygon between two azimuth edges, projected through
	/// ProjectionHelper.
	/// </summary>
	private void ReadRunLengthRadials()
	{
		BinaryReader binaryReader = binaryRecord.GetReader();
		binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		short num = ReadBigEndianInt16(binaryReader);
		ReadBigEndianInt32(binaryReader);
		short num2 = ReadBigEndianInt16(binaryReader);
		// If the values read do not fall within 0..20 and 0..100, one more section with the same
		// layout is skipped before the data header.
		if (num < 0 || num > 20 || num2 < 0 || num2 > 100)
		{
			do
			{
			}
			while (ReadBigEndianInt16(binaryReader) != -1);
			ReadBigEndianInt16(binaryReader);
			ReadBigEndianInt32(binaryReader);
			ReadBigEndianInt16(binaryReader);
		}
		do
		{
		}
		while (ReadBigEndianInt16(binaryReader) != -1);
		ReadBigEndianInt32(binaryReader);
		short[] array = new short[7];
		for (int i = 0; i < 7; i++)
		{
			array[i] = ReadBigEndianInt16(binaryReader);
		}
		int num3 = binaryRecord.ReadFlags();
		if (num3 == 34)
		{
			array[5] = 1000;
		}
		string text = Convert.ToString(array[0], 16);
		text = text.ToUpper();
		// Packet codes BA0F and BA07, and code 1, are not decoded. The stream is rewound and no
		// cells are added.
		if (!(text == "BA0F") && !(text == "BA07"))
		{
			if (array[0] == 1)
			{
				binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
				return;
			}
			// The range step per gate comes from header word six, adjusted by flag. For example,
			// with flag 20 a value of 500 becomes 1000, and with flag 25 or 28 it is divided by
			// 3.875.
			double num4 = array[5];
			if (num3 == 25 || num3 == 28)
			{
				num4 /= 3.875;
			}
			if (num3 == 20)
			{
				num4 *= 2.0;
			}
			if (num3 == 181)
			{
				num4 = 150.0;
			}
			bool flag = true;
			double num5 = 0.0;
			int num6 = 0;
			int num7 = 1000000;
			ProjectionHelper class2 = new ProjectionHelper();
			class2.Configure(binaryRecord);
			for (int j = 0; j < array[6]; j++)
			{
				AppContext.MainForm?.Step(j + 3);
				short num8 = ReadBigEndianInt16(binaryReader);
				short num9 = ReadBigEndianInt16(binaryReader);
				short num10 = ReadBigEndianInt16(binaryReader);
				if (flag)
				{
					flag = false;
					// The compass azimuth in tenths is turned into a math angle, 90 − azimuth,
					// wrapped into 0..360. For example, 450 gives 45 and 1200 gives 330. The first
					// radial's start angle is kept as the closing reference.
					num5 = 90.0 - (double)num9 / 10.0;
					if (num5 < 0.0)
					{
						num5 += 360.0;
					}
				}
				double num11 = 90.0 - (double)num9 / 10.0;
				double num12 = 90.0 - ((double)num9 / 10.0 + (double)num10 / 10.0);
				if (num11 < 0.0)
				{
					num11 += 360.0;
				}
				if (num12 < 0.0)
				{
					num12 += 360.0;
				}
				// After 300 radials, an end edge that wraps back just short of the first start
				// angle is snapped to it. Setting j very high ends the loop once this radial is
				// finished.
				if (num12 < num5 && j > 300 && Math.Abs(num12 - num5) < 100.0)
				{
					num12 = num5;
					j = 10000000;
				}
				if (num11 == 0.0 || num11 == 90.0 || num11 == 180.0 || num11 == 270.0 || num11 == 360.0)
				{
					num11 += 1E-05;
				}
				if (num12 == 0.0 || num12 == 90.0 || num12 == 180.0 || num12 == 270.0 || num12 == 360.0)
				{
					num12 += 1E-05;
				}
				num11 = num11 * Math.PI / 180.0;
				num12 = num12 * Math.PI / 180.0;
				int num13 = 0;
				// There are two bytes per halfword of radial length, so 2·num8 run bytes are read.
				// num13 is the running gate position.
				for (int k = 0; k < 2 * num8; k++)
				{
					byte b = binaryReader.ReadByte();
					int num14 = b >> 4;
					int num15 = b - (num14 << 4);
					// The first run of each radial is shortened by one and the position starts at
					// 1. For example, byte 0x53 covers gates 1 to 4 at level 3.
					if (num13 == 0)
					{
						num14--;
						num13 = 1;
					}
					int num16;
					// num6 and num7 form a gate window. num16 trims the part of a run that lies
					// before num6, and runs ending before num6 or starting at num7 are skipped.
					if (num13 < num6 && num13 + num14 >= num6)
					{
						num16 = num6 - num13;
					}
					else
					{
						num16 = 0;
					}
					if (num15 <= 0 || num14 <= 0 || num13 + num14 < num6 || num13 >= num7 || num14 - num16 <= 0)
					{
						num13 += num14;
						continue;
					}
					List<TatukGIS.NDK.TGIS_Point> list = new List<TatukGIS.NDK.TGIS_Point>();
					if (num13 + num14 > num7)
					{
						num14 = num7 - num13;
					}
					// The ring runs from the inner corner on the end edge to the inner corner on
					// the start edge, outward along the start edge one gate at a time, and back
					// inward along the end edge. The first point is repeated at the end to close
					// it.
					double[] array2 = new double[2 + (num14 - num16) * 2];
					double[] array3 = new double[2 + (num14 - num16) * 2];
					array2[0] = (double)(num13 + num16) * num4 * Math.Cos(num12);
					array3[0] = (double)(num13 + num16) * num4 * Math.Sin(num12);
					array2[1] = (double)(num13 + num16) * num4 * Math.Cos(num11);
					array3[1] = (double)(num13 + num16) * num4 * Math.Sin(num11);
					for (int l = 0; l < num14 - num16; l++)
					{
						array2[2 + l] = (double)(num13 + num16 + l + 1) * num4 * Math.Cos(num11);
						array3[2 + l] = (double)(num13 + num16 + l + 1) * num4 * Math.Sin(num11);
					}
					for (int num17 = num14 - num16 - 1; num17 >= 0; num17--)
					{
						array2[2 + num14 - num16 + (num14 - num16 - 1 - num17)] = (double)(num13 + num16 + num17 + 1) * num4 * Math.Cos(num12);
						array3[2 + num14 - num16 + (num14 - num16 - 1 - num17)] = (double)(num13 + num16 + num17 + 1) * num4 * Math.Sin(num12);
					}
					for (int m = 0; m < 2 + (num14 - num16) * 2; m++)
					{
						TatukGIS.NDK.TGIS_Point item = class2.ToWgs84Point(array2[m], array3[m]);
						list.Add(item);
					}
					TatukGIS.NDK.TGIS_Point item2 = class2.ToWgs84Point(array2[0], array3[0]);
					list.Add(item2);
					try
					{
						if (list.Count > 3)
						{
							GridCell item3 = new GridCell(list);
							if (spatialFilter != null && spatialFilter.IsExtentSet())
							{
								if (spatialFilter.Accepts(item3))
								{
									ShapeBins[num15].Add(item3);
								}
							}
							else
							{
								ShapeBins[num15].Add(item3);
							}
						}
					}
					catch (Exception ex)
					{
						Console.Write(ex.Message);
					}
					num13 += num14;
				}
			}
		}
		else
		{
			binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
		}
	}

	/// <summary>
	/// Opens the record label as a NetCDF file and returns one string per element of the
	/// TabMessagePage variable. It returns null when that variable is absent. The file is closed on
	/// every path, including the early return.
	/// </summary>
	public string[] GetNames()
	{
		string[] result;
		NetcdfFile netcdfFile = NetcdfFile.open(binaryRecord.ReadLabel());
		try
		{
			Variable variable = netcdfFile.findVariable("TabMessagePage");
			if (variable == null)
			{
				return null;
			}
			ucar.ma2.Array array = variable.read();
			Index index = array.getIndex();
			int[] shape = array.getShape();
			result = new string[shape[0]];
			for (int i = 0; i < shape[0]; i++)
			{
				string text = array.getObject(index.set(i)).ToString();
				result[i] = text;
			}
		}
		finally
		{
			netcdfFile.close();
		}
		return result;
	}

	/// <summary>
	/// Converts between latitude/longitude and a fixed grid, using a standard latitude of 60° and a
	/// reference longitude of -105°, with a grid step of 4762.5 and offsets 401 and 1601. The
	/// instance keeps its intermediate values in fields, so one instance must not be used from two
	/// threads at once.
	/// </summary>
	private class StereographicProjection
	{
		private const double EarthRadius = 6372000.0;

		private double radius;

		private double gridX;

		private double gridY;

		private double longitudeAngle;

		private double[] result = new double[2];

		private double standardLatitude = ToRadians(60.0);

		private double referenceLongitude = ToRadians(-105.0);

		public double[] ToGridCoordinates(double latitude, double longitude)
		{
			// The longitude is shifted by 15 degrees before it is projected. The result is a new
			// array of (column, row).
			double shifted = longitude + 15.0;
			latitude = ToRadians(latitude);
			longitude = ToRadians(shifted);
			radius = EarthRadius * Math.Cos(latitude) * ((1.0 + Math.Sin(standardLatitude)) / (1.0 + Math.Sin(latitude)));
			gridX = radius * Math.Cos(longitude);
			gridY = radius * Math.Sin(longitude);
			result = new double[2];
			result[0] = gridX / 4762.5 + 401.0;
			result[1] = gridY / 4762.5 + 1601.0;
			return result;
		}

		/// <summary>
		/// Returns (longitude, latitude), in that order, in the shared result array. Any later call
		/// overwrites that array, so callers must copy the values before the next call.
		/// </summary>
		public double[] ToLatLon(double column, double row)
		{
			gridX = 4762.5 * (column - 401.0);
			gridY = 4762.5 * (row - 1601.0);
			radius = Math.Sqrt(gridX * gridX + gridY * gridY);
			if (gridY > 0.0)
			{
				longitudeAngle = 270.0 - ToDegrees(referenceLongitude) - ToDegrees(Math.Atan2(gridY, gridX));
			}
			else
			{
				longitudeAngle = -90.0 - ToDegrees(referenceLongitude) - ToDegrees(Math.Atan2(gridY, gridX));
			}
			// Angles below 180 are negated into west longitudes, and the rest become 360 minus the
			// angle. For example, 250 gives 110.
			if (longitudeAngle < 180.0)
			{
				result[0] = longitudeAngle * -1.0;
			}
			else
			{
				result[0] = 360.0 - longitudeAngle;
			}
			result[1] = 90.0 - 2.0 * ToDegrees(Math.Atan(radius / (EarthRadius * (1.0 + Math.Sin(standardLatitude)))));
			return result;
		}
	}
}
