// Stand-in for the TatukGIS engine (TatukGIS.NDK): pixel (grid and image) layers kept in memory,
// the GeoPackage and web layers. ESRI ASCII grids (.grd, .asc) and float grids with a .hdr header
// (.flt) are read into the cells when the layer opens, with the .prj beside them, and both
// write their cells (and a float grid its .hdr) to their file when saved; other raster
// files, databases and web tiles are plain: a source that can't be read leaves an empty layer.
// Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace TatukGIS.NDK
{
	public class TGIS_LayerPixelSubFormat
	{
		public TGIS_LayerPixelSubFormat()
		{
		}

		public TGIS_LayerPixelSubFormat(int pixelFormat, bool grayScale, int subformat, int compression, int compressionLevel)
		{
			PixelFormat = pixelFormat;
			GrayScale = grayScale;
			Subformat = subformat;
			Compression = compression;
		}

		public int PixelFormat { get; }
		public bool GrayScale { get; }
		public int Subformat { get; }
		public int Compression { get; }
	}

	/// <summary>Cells of a pixel layer locked for reading or writing.</summary>
	public class TGIS_LayerPixelLock
	{
		public float[][] Grid;
		public float[][] Band;
		public int[] Bitmap;
		public Rectangle Bounds;

		public int BitmapPos(int column, int row)
		{
			return (row - Bounds.Top) * (Bounds.Width + 1) + (column - Bounds.Left);
		}
	}

	public class TGIS_PixelItem
	{
		public TGIS_Point Center { get; internal set; }
		public TGIS_Color Color { get; internal set; }
		public double Distance { get; internal set; }
		public float Value { get; internal set; }
	}

	public class TGIS_LayerPixel : TGIS_Layer
	{
		public static int MemoryLayerLimit = 300;
		private float[][] grid;

		public TGIS_LayerPixel()
		{
			Extent = new TGIS_Extent(0, 0, 0, 0);
		}

		internal override TGIS_ParamsSection CreateSection()
		{
			return new TGIS_ParamsSectionPixel();
		}

		public new TGIS_ParamsSectionPixel Params
		{
			get { return (TGIS_ParamsSectionPixel)ParamsList.Current; }
			set { ParamsList.Current = value; }
		}

		public int BitWidth { get; protected set; }
		public int BitHeight { get; protected set; }
		public int BandsCount { get; protected set; } = 1;
		public bool IsGridImage { get; set; } = true;
		public float NoDataValue { get; set; } = -9999f;
		public float MinHeight { get; set; }
		public float MaxHeight { get; set; }
		public List<TGIS_LayerPixelSubFormat> Capabilities { get; } = new List<TGIS_LayerPixelSubFormat> { new TGIS_LayerPixelSubFormat() };

		public override bool IsPixel()
		{
			return true;
		}

		public bool IsGrid()
		{
			return IsGridImage;
		}

		public void Build(bool grid, TGIS_CSCoordinateSystem cs, TGIS_Extent extent, double cellSize)
		{
			int width = cellSize > 0 ? Math.Max(1, (int)Math.Ceiling((extent.XMax - extent.XMin) / cellSize)) : 1;
			int height = cellSize > 0 ? Math.Max(1, (int)Math.Ceiling((extent.YMax - extent.YMin) / cellSize)) : 1;
			Build(grid, cs, extent, width, height);
		}

		public void Build(bool grid, TGIS_CSCoordinateSystem cs, TGIS_Extent extent, int width, int height)
		{
			IsGridImage = grid;
			CS = cs ?? CS;
			Extent = extent;
			if (height <= 0 && width > 0)
			{
				double w = extent.XMax - extent.XMin;
				height = w > 0 ? Math.Max(1, (int)Math.Round(width * (extent.YMax - extent.YMin) / w)) : width;
			}
			BitWidth = Math.Max(width, 1);
			BitHeight = Math.Max(height, 1);
			grid = false;
			this.grid = new float[BitHeight][];
			for (int i = 0; i < BitHeight; i++)
			{
				this.grid[i] = new float[BitWidth];
				for (int j = 0; j < BitWidth; j++)
				{
					this.grid[i][j] = NoDataValue;
				}
			}
		}

		public void Build(string path, TGIS_CSCoordinateSystem cs, TGIS_Extent extent, int width, int height)
		{
			if (!string.IsNullOrEmpty(path))
			{
				Path = path;
			}
			Build(true, cs, extent, width, height);
		}

		/// <summary>
		/// subFormat is ignored in this stub, so every layer is built as float cells in memory,
		/// whereas TatukGIS uses it to choose the pixel format and compression of the file it
		/// builds.
		/// </summary>
		public void Build(string path, bool grid, TGIS_CSCoordinateSystem cs, TGIS_Extent extent, int width, int height, TGIS_LayerPixelSubFormat subFormat)
		{
			if (!string.IsNullOrEmpty(path))
			{
				Path = path;
			}
			Build(grid, cs, extent, width, height);
		}

		protected float[][] Cells()
		{
			if (grid == null)
			{
				Build(true, CS, Extent, Math.Max(BitWidth, 1), Math.Max(BitHeight, 1));
			}
			return grid;
		}

		private double CellWidth => BitWidth > 0 ? (Extent.XMax - Extent.XMin) / BitWidth : 0;
		private double CellHeight => BitHeight > 0 ? (Extent.YMax - Extent.YMin) / BitHeight : 0;

		private TGIS_Point CellCenter(int column, int row)
		{
			return new TGIS_Point(Extent.XMin + (column + 0.5) * CellWidth, Extent.YMax - (row + 0.5) * CellHeight);
		}

		private bool CellOf(TGIS_Point point, out int column, out int row)
		{
			column = CellWidth > 0 ? (int)Math.Floor((point.X - Extent.XMin) / CellWidth) : -1;
			row = CellHeight > 0 ? (int)Math.Floor((Extent.YMax - point.Y) / CellHeight) : -1;
			return column >= 0 && row >= 0 && column < BitWidth && row < BitHeight;
		}

		/// <summary>
		/// The extent, coordinate system, mode and writable flag are ignored in this stub. The lock
		/// always spans every cell, and Grid is the layer's own cell array, so writes land in the
		/// layer at once. Band and Bitmap stay null even for an image. TatukGIS instead locks only
		/// the part under the given extent and fills the bitmap for image layers.
		/// </summary>
		public TGIS_LayerPixelLock LockPixels(TGIS_Extent extent, TGIS_CSCoordinateSystem cs, int mode, bool writable)
		{
			float[][] cells = Cells();
			return new TGIS_LayerPixelLock
			{
				Grid = cells,
				Bounds = new Rectangle(0, 0, BitWidth - 1, BitHeight - 1)
			};
		}

		/// <summary>
		/// Only drops the lock and recomputes the value range, since writes through the lock
		/// already went straight into the cells; TatukGIS writes a writable lock back to the layer
		/// when it is unlocked.
		/// </summary>
		public void UnlockPixels(ref TGIS_LayerPixelLock pixelLock)
		{
			pixelLock = null;
			Recalculate();
		}

		public void PutGrid(TGIS_Extent extent, float[][] values)
		{
			float[][] cells = Cells();
			for (int row = 0; row < values.Length && row < BitHeight; row++)
			{
				for (int column = 0; column < values[row].Length && column < BitWidth; column++)
				{
					cells[row][column] = values[row][column];
				}
			}
			Recalculate();
		}

		public void ReadGridLine(ref float[] line, int row, int start, int count)
		{
			float[][] cells = Cells();
			if (line == null || line.Length < count)
			{
				line = new float[count];
			}
			for (int i = 0; i < count; i++)
			{
				line[i] = row >= 0 && row < BitHeight && start + i < BitWidth ? cells[row][start + i] : NoDataValue;
			}
		}

		/// <summary>The cell value at a point.</summary>
		public bool Locate(TGIS_Point point, ref TGIS_Color color, ref double[] values, ref bool transparent)
		{
			int column, row;
			if (!CellOf(point, out column, out row))
			{
				transparent = true;
				return false;
			}
			float value = Cells()[row][column];
			values = new double[] { value };
			transparent = value == NoDataValue;
			return !transparent;
		}

		/// <summary>Cells whose centres fall in the shape's extent (inside it for a polygon).</summary>
		public IEnumerable<TGIS_PixelItem> Loop(double band, TGIS_Shape shape, bool skipNoData)
		{
			if (shape == null)
			{
				return new List<TGIS_PixelItem>();
			}
			return Loop(shape.Extent, band, skipNoData, shape);
		}

		public IEnumerable<TGIS_PixelItem> Loop(TGIS_Extent extent, double band, bool skipNoData)
		{
			return Loop(extent, band, skipNoData, null);
		}

		private IEnumerable<TGIS_PixelItem> Loop(TGIS_Extent extent, double band, bool skipNoData, TGIS_Shape shape)
		{
			List<TGIS_PixelItem> found = new List<TGIS_PixelItem>();
			float[][] cells = Cells();
			for (int row = 0; row < BitHeight; row++)
			{
				for (int column = 0; column < BitWidth; column++)
				{
					TGIS_Point center = CellCenter(column, row);
					if (!TGIS_Utils.GisIsPointInsideExtent(center, extent))
					{
						continue;
					}
					if (shape != null && shape.ShapeType == TGIS_ShapeType.Polygon && !shape.Contains(center))
					{
						continue;
					}
					float value = cells[row][column];
					if (skipNoData && value == NoDataValue)
					{
						continue;
					}
					found.Add(new TGIS_PixelItem { Center = center, Value = value, Distance = shape == null ? 0 : shape.Distance(center, 0) });
				}
			}
			return found;
		}

		public void ImportLayer(TGIS_LayerPixel source, TGIS_Extent extent)
		{
			if (source == null)
			{
				return;
			}
			if (grid == null)
			{
				CS = source.CS;
				Build(source.IsGridImage, source.CS, extent, source.BitWidth, source.BitHeight);
				PutGrid(extent, source.Cells());
				return;
			}
			// A built layer takes the source's value at each of its cell centres in the extent;
			// the source's no-data cells leave the cell as it is, so several sources merge.
			float[][] sourceCells = source.Cells();
			for (int row = 0; row < BitHeight; row++)
			{
				for (int column = 0; column < BitWidth; column++)
				{
					TGIS_Point center = CellCenter(column, row);
					int sourceColumn, sourceRow;
					if (TGIS_Utils.GisIsPointInsideExtent(center, extent) && source.CellOf(center, out sourceColumn, out sourceRow) && sourceCells[sourceRow][sourceColumn] != source.NoDataValue)
					{
						grid[row][column] = sourceCells[sourceRow][sourceColumn];
					}
				}
			}
			Recalculate();
		}

		/// <summary>Fills the layer from an ESRI grid header (ncols, nrows, xllcorner or xllcenter,
		/// yllcorner or yllcenter, cellsize, nodata_value) and its rows, top row first; the
		/// coordinate system comes from the .prj beside the file.</summary>
		protected void ReadGrid(Dictionary<string, double> header, Func<int, float[]> readRow)
		{
			int columns = (int)header["ncols"];
			int rows = (int)header["nrows"];
			double cell = header["cellsize"];
			double x = header.ContainsKey("xllcorner") ? header["xllcorner"] : header["xllcenter"] - cell / 2;
			double y = header.ContainsKey("yllcorner") ? header["yllcorner"] : header["yllcenter"] - cell / 2;
			double noData;
			if (header.TryGetValue("nodata_value", out noData))
			{
				NoDataValue = (float)noData;
			}
			foreach (string prj in new[] { Path + ".prj", System.IO.Path.ChangeExtension(Path, ".prj") })
			{
				if (CS is TGIS_CSUnknownCoordinateSystem && File.Exists(prj))
				{
					CS = TGIS_CSFactory.ByWKTFile(prj);
				}
			}
			Build(true, CS, new TGIS_Extent(x, y, x + columns * cell, y + rows * cell), columns, rows);
			for (int row = 0; row < rows; row++)
			{
				grid[row] = readRow(columns);
			}
			Recalculate();
		}

		/// <summary>A header's "name value" line, or false for a line that starts with a number.</summary>
		protected static bool ReadHeaderLine(string line, Dictionary<string, double> header)
		{
			string[] parts = (line ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2 || !char.IsLetter(parts[0][0]))
			{
				return false;
			}
			double value;
			if (double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				header[parts[0].ToLowerInvariant()] = value;
			}
			else
			{
				header[parts[0].ToLowerInvariant() + "=" + parts[1].ToLowerInvariant()] = 1;
			}
			return true;
		}

		/// <summary>Recomputes the lowest and highest values.</summary>
		public void Recalculate()
		{
			if (grid == null)
			{
				return;
			}
			bool any = false;
			foreach (float[] line in grid)
			{
				foreach (float value in line)
				{
					if (value == NoDataValue || float.IsNaN(value))
					{
						continue;
					}
					MinHeight = any ? Math.Min(MinHeight, value) : value;
					MaxHeight = any ? Math.Max(MaxHeight, value) : value;
					any = true;
				}
			}
		}

	}

	/// <summary>A float grid: 4-byte floats, rows from the top, described by the .hdr beside it.</summary>
	public class TGIS_LayerFLT : TGIS_LayerPixel
	{
		protected override void setUp()
		{
			string hdr = System.IO.Path.ChangeExtension(Path, ".hdr");
			if (BitWidth > 0 || !File.Exists(Path) || !File.Exists(hdr))
			{
				return;
			}
			Dictionary<string, double> header = new Dictionary<string, double>();
			foreach (string line in File.ReadAllLines(hdr))
			{
				ReadHeaderLine(line, header);
			}
			bool swap = header.ContainsKey("byteorder=msbfirst") == BitConverter.IsLittleEndian;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(Path)))
			{
				ReadGrid(header, columns =>
				{
					byte[] bytes = reader.ReadBytes(columns * 4);
					float[] line = new float[columns];
					for (int i = 0; i < columns; i++)
					{
						if (swap)
						{
							Array.Reverse(bytes, i * 4, 4);
						}
						line[i] = BitConverter.ToSingle(bytes, i * 4);
					}
					return line;
				});
			}
		}

		/// <summary>Writes the cells to the path as 4-byte floats (least significant byte first), top
		/// row first, and the .hdr beside it that the reader above takes.</summary>
		public override void SaveData()
		{
			float[][] cells = Cells();
			File.WriteAllText(System.IO.Path.ChangeExtension(Path, ".hdr"), string.Format(CultureInfo.InvariantCulture,
				"ncols {0}\nnrows {1}\nxllcorner {2}\nyllcorner {3}\ncellsize {4}\nNODATA_value {5}\nbyteorder LSBFIRST\n",
				BitWidth, BitHeight, Extent.XMin, Extent.YMin, (Extent.XMax - Extent.XMin) / BitWidth, NoDataValue));
			using (BinaryWriter writer = new BinaryWriter(File.Create(Path)))
			{
				foreach (float[] line in cells)
				{
					foreach (float value in line)
					{
						byte[] bytes = BitConverter.GetBytes(value);
						if (!BitConverter.IsLittleEndian)
						{
							Array.Reverse(bytes);
						}
						writer.Write(bytes);
					}
				}
			}
			base.SaveData();
		}
	}

	/// <summary>
	/// Like the JPG, PNG, BMP, ADF, GDAL, WMS and WCS layers below, this stub reads no file, so the
	/// layer opens with no cells and a zero extent, whereas TatukGIS reads the image or grid from
	/// its source.
	/// </summary>
	public class TGIS_LayerTIFF : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerJPG : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerPNG : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerBMP : TGIS_LayerPixel
	{
	}

	/// <summary>An ESRI ASCII grid: a header of "name value" lines, then the values row by row.</summary>
	public class TGIS_LayerGRD : TGIS_LayerPixel
	{
		protected override void setUp()
		{
			if (BitWidth > 0 || !File.Exists(Path))
			{
				return;
			}
			Dictionary<string, double> header = new Dictionary<string, double>();
			List<string> values = new List<string>();
			foreach (string line in File.ReadLines(Path))
			{
				if (values.Count == 0 && ReadHeaderLine(line, header))
				{
					continue;
				}
				values.AddRange(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			}
			int next = 0;
			ReadGrid(header, columns =>
			{
				float[] line = new float[columns];
				for (int i = 0; i < columns; i++, next++)
				{
					line[i] = next < values.Count ? float.Parse(values[next], CultureInfo.InvariantCulture) : NoDataValue;
				}
				return line;
			});
		}

		/// <summary>Writes the cells to the path as an ESRI ASCII grid, top row first.</summary>
		public override void SaveData()
		{
			float[][] cells = Cells();
			using (StreamWriter writer = new StreamWriter(Path))
			{
				writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "ncols {0}\nnrows {1}\nxllcorner {2}\nyllcorner {3}\ncellsize {4}\nNODATA_value {5}",
					BitWidth, BitHeight, Extent.XMin, Extent.YMin, (Extent.XMax - Extent.XMin) / BitWidth, NoDataValue));
				foreach (float[] line in cells)
				{
					writer.WriteLine(string.Join(" ", Array.ConvertAll(line, v => v.ToString(CultureInfo.InvariantCulture))));
				}
			}
			base.SaveData();
		}
	}

	public class TGIS_LayerADF : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerGDAL : TGIS_LayerPixel
	{
	}

	/// <summary>A web tile layer: keeps its source text (Path) and covers the Web Mercator world;
	/// no tile is fetched.</summary>
	public class TGIS_LayerWebTiles : TGIS_LayerPixel
	{
		protected override void setUp()
		{
			CS = TGIS_CSFactory.ByEPSG(3857);
			Extent = new TGIS_Extent(-20037508.34, -20037508.34, 20037508.34, 20037508.34);
		}
	}

	public class TGIS_LayerWMTS : TGIS_LayerWebTiles
	{
		/// <summary>
		/// Always empty in this stub, whereas TatukGIS lists the layers that the service offers.
		/// </summary>
		public List<TGIS_LayerInfo> GetAvailableLayers()
		{
			return new List<TGIS_LayerInfo>();
		}
	}

	public class TGIS_LayerWMS : TGIS_LayerPixel
	{
		public TatukGIS.RTL.TStrings UseLayers { get; } = new TatukGIS.RTL.TStringList();
	}

	public class TGIS_LayerWCS : TGIS_LayerPixel
	{
	}

	/// <summary>A GeoPackage table layer; the database itself is not read or written.</summary>
	public class TGIS_LayerSqlGpkgSqlite : TGIS_LayerSqlAbstract
	{
		protected TGIS_DbAbstract oGisDb = new TGIS_DbAbstract();

		public string Table { get; set; } = string.Empty;
		public string TableGeometry { get; set; } = string.Empty;
		protected string FViewFeatures = string.Empty;
		protected string identifier = string.Empty;
		protected string description = string.Empty;

		public string ViewFeatures
		{
			get { return FViewFeatures; }
			set { FViewFeatures = value ?? string.Empty; }
		}

		/// <summary>
		/// Always empty in this stub, whereas TatukGIS lists the tables that the GeoPackage holds.
		/// </summary>
		public List<TGIS_LayerInfo> GetAvailableLayers()
		{
			return new List<TGIS_LayerInfo>();
		}

		public virtual void Build(string path, TGIS_Extent extent, TGIS_ShapeType type, TGIS_DimensionType dimension)
		{
			Path = path;
			Extent = extent;
			DefaultShapeType = type;
			DefaultDimension = dimension;
		}

		/// <summary>
		/// These methods, like the macro methods below, do nothing in this stub, whereas TatukGIS
		/// opens and closes the database and changes it through them.
		/// </summary>
		public void OpenConnection() { }
		public void CloseConnection() { }
		public void CloseActiveDatasets() { }
		protected void macroConnect() { }
		protected void macroDisconnect() { }
		protected void macroBeginBatchMode() { }
		protected void macroEndBatchMode() { }
		protected void macroUpdateStart() { }
		protected void macroUpdateEnd() { }
		protected void macroTableDrop() { }
		protected void macroSpatialIndexCreate() { }
		protected void macroMasterUpdate(TGIS_Extent extent, TGIS_ShapeType type, string name, TGIS_DimensionType dimension) { }

		protected string getCmd(int index)
		{
			return string.Empty;
		}

		protected string safeName(string name)
		{
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		protected void RaiseBusyPrepare(TGIS_LayerVector layer, string message) { }
		protected void RaiseBusyRelease(TGIS_LayerVector layer) { }

		protected bool RaiseBusyShake(TGIS_LayerVector layer, long position, long end)
		{
			return false;
		}
	}

	/// <summary>The database connection of an SQL layer (not connected in this stand-in).</summary>
	public class TGIS_DbAbstract
	{
		public void sqlQueryClose(int cursor) { }
		public void sqlTableClose(int cursor) { }
		public void sqlExec(string command) { }
	}
}
