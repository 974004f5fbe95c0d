// Stand-in for the TatukGIS engine (TatukGIS.NDK): pixel (grid and image) layers kept in memory,
// the GeoPackage and web layers. Reading and writing raster files, databases and web tiles is
// plain: a source that can't be read leaves an empty layer; an image layer saves a blank image of
// its size. Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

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

		public void Build(string path, bool grid, TGIS_CSCoordinateSystem cs, TGIS_Extent extent, int width, int height, TGIS_LayerPixelSubFormat subFormat)
		{
			if (!string.IsNullOrEmpty(path))
			{
				Path = path;
			}
			Build(grid, cs, extent, width, height);
		}

		private float[][] Cells()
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

		public TGIS_LayerPixelLock LockPixels(TGIS_Extent extent, TGIS_CSCoordinateSystem cs, int mode, bool writable)
		{
			float[][] cells = Cells();
			return new TGIS_LayerPixelLock
			{
				Grid = cells,
				Bounds = new Rectangle(0, 0, BitWidth - 1, BitHeight - 1)
			};
		}

		public void UnlockPixels(ref TGIS_LayerPixelLock pixelLock)
		{
			pixelLock = null;
			Recalculate();
		}

		/// <summary>An image layer (.png, .jpg, .bmp, .tif) is written at its size in its format;
		/// the viewer draws nothing, so an image exported from it is blank.</summary>
		public override void SaveData()
		{
			System.Drawing.Imaging.ImageFormat format;
			switch ((System.IO.Path.GetExtension(Path ?? string.Empty) ?? string.Empty).ToLowerInvariant())
			{
				case ".png": format = System.Drawing.Imaging.ImageFormat.Png; break;
				case ".jpg": case ".jpeg": format = System.Drawing.Imaging.ImageFormat.Jpeg; break;
				case ".bmp": format = System.Drawing.Imaging.ImageFormat.Bmp; break;
				case ".tif": case ".tiff": format = System.Drawing.Imaging.ImageFormat.Tiff; break;
				default: format = null; break;
			}
			if (format != null)
			{
				using (var bitmap = new Bitmap(Math.Max(BitWidth, 1), Math.Max(BitHeight, 1)))
					bitmap.Save(Path, format);
			}
			base.SaveData();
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
			CS = source.CS;
			Build(source.IsGridImage, source.CS, extent, source.BitWidth, source.BitHeight);
			PutGrid(extent, source.Cells());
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

	public class TGIS_LayerFLT : TGIS_LayerPixel
	{
	}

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

	public class TGIS_LayerGRD : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerADF : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerGDAL : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerWebTiles : TGIS_LayerPixel
	{
	}

	public class TGIS_LayerWMTS : TGIS_LayerWebTiles
	{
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
