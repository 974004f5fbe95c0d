// Stand-in for the TatukGIS engine (TatukGIS.NDK): grid and surface tools (contours, grid to
// polygons, interpolation, pixel filters, DEM operations), transformations, web service readers,
// configuration and small utilities. Contours (lines through the cell centres), grid to polygons
// (cell squares) and vector to grid (an inverse-distance fill, for every interpolation kind) work on
// the stand-in's cells and shapes; the pixel filters and DEM operations copy the cells. Only what
// the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using TatukGIS.RTL;

namespace TatukGIS.NDK
{
	/// <summary>Error raised by the engine; RefString names what it refers to.</summary>
	public class EGIS_Exception : Exception
	{
		public EGIS_Exception(string message, string refString) : base(message)
		{
			RefString = refString;
		}

		public string RefString { get; }
	}

	public class TGIS_ContourGenerator : TGIS_ObjectDisposable
	{
		public TGIS_ContourGeneratorMode Mode { get; set; } = TGIS_ContourGeneratorMode.Lines;
		public bool Smoothen { get; set; } = true;
		private double[] fixedLevels = new double[0];

		public double[] FixedLevels
		{
			get { return fixedLevels; }
			set { fixedLevels = value ?? new double[0]; }
		}

		public int FixedLevelCount => fixedLevels.Length;

		public event TGIS_BusyEvent BusyEvent;

		/// <summary>Contour lines at each fixed level, traced between the cell centres (marching
		/// squares) and joined into one arc a line, with the level in the named field.</summary>
		public void Generate(TGIS_LayerPixel source, TGIS_LayerVector target, string field)
		{
			if (source == null || target == null)
			{
				return;
			}
			float[][] cells = source.LockPixels(source.Extent, source.CS, 0, false).Grid;
			int rows = source.BitHeight, columns = source.BitWidth;
			double cw = (source.Extent.XMax - source.Extent.XMin) / columns, ch = (source.Extent.YMax - source.Extent.YMin) / rows;
			if (!string.IsNullOrEmpty(field) && target.FindField(field) < 0)
			{
				target.AddField(field, TGIS_FieldType.Float, 10, 3);
			}
			for (int l = 0; l < fixedLevels.Length; l++)
			{
				BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(l, fixedLevels.Length));
				double level = fixedLevels[l];
				// A crossing is keyed by its cell edge: (row, column, 0) the edge to the right of a
				// centre, (row, column, 1) the edge below it.
				Dictionary<long, List<long>> links = new Dictionary<long, List<long>>();
				Dictionary<long, TGIS_Point> points = new Dictionary<long, TGIS_Point>();
				Func<int, int, int, long> key = (r, c, d) => ((long)r * (columns + 1) + c) * 2 + d;
				Func<int, int, double> at = (r, c) => cells[r][c];
				for (int r = 0; r + 1 < rows; r++)
				{
					for (int c = 0; c + 1 < columns; c++)
					{
						int[][] corners = { new[] { r, c }, new[] { r, c + 1 }, new[] { r + 1, c + 1 }, new[] { r + 1, c } };
						bool noData = false;
						foreach (int[] k in corners)
						{
							noData |= cells[k[0]][k[1]] == source.NoDataValue;
						}
						if (noData)
						{
							continue;
						}
						// Edges of the square in order: top, right, bottom, left.
						long[] edges = { key(r, c, 0), key(r, c + 1, 1), key(r + 1, c, 0), key(r, c, 1) };
						List<int> crossed = new List<int>();
						for (int e = 0; e < 4; e++)
						{
							int[] a = corners[e], b = corners[(e + 1) % 4];
							double va = at(a[0], a[1]), vb = at(b[0], b[1]);
							if ((va < level) != (vb < level))
							{
								double t = (level - va) / (vb - va);
								double row = a[0] + t * (b[0] - a[0]), column = a[1] + t * (b[1] - a[1]);
								points[edges[e]] = new TGIS_Point(source.Extent.XMin + (column + 0.5) * cw, source.Extent.YMax - (row + 0.5) * ch);
								crossed.Add(e);
							}
						}
						for (int i = 0; i + 1 < crossed.Count; i += 2)
						{
							long a = edges[crossed[i]], b = edges[crossed[i + 1]];
							if (!links.ContainsKey(a)) links[a] = new List<long>();
							if (!links.ContainsKey(b)) links[b] = new List<long>();
							links[a].Add(b);
							links[b].Add(a);
						}
					}
				}
				// Lines start at open ends first, then the closed rings that are left.
				List<long> starts = new List<long>();
				foreach (KeyValuePair<long, List<long>> link in links)
				{
					if (link.Value.Count == 1) starts.Add(link.Key);
				}
				starts.AddRange(links.Keys);
				foreach (long start in starts)
				{
					if (links[start].Count == 0)
					{
						continue;
					}
					// The generator always makes arcs from straight segments, because Mode and
					// Smoothen are never read; TatukGIS builds polygons in polygon mode and
					// smooths the lines when Smoothen is set.
					TGIS_Shape shape = target.CreateShape(TGIS_ShapeType.Arc);
					shape.AddPart();
					shape.AddPoint(points[start]);
					long current = start;
					while (links[current].Count > 0)
					{
						long next = links[current][0];
						links[current].Remove(next);
						links[next].Remove(current);
						shape.AddPoint(points[next]);
						current = next;
					}
					if (!string.IsNullOrEmpty(field))
					{
						shape.SetField(field, level);
					}
				}
			}
			BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(fixedLevels.Length, fixedLevels.Length));
		}
	}

	public class TGIS_GridToPolygon : TGIS_ObjectDisposable
	{
		public bool IgnoreNoData { get; set; }
		public bool SplitShapes { get; set; }
		public float Tolerance { get; set; }

		public event TGIS_BusyEvent BusyEvent;

		/// <summary>A square polygon a cell with its value in the named field: one shape a value,
		/// or one a cell with SplitShapes; no-data cells are left out with IgnoreNoData.</summary>
		public void Generate(TGIS_LayerPixel source, TGIS_LayerVector target, string field)
		{
			if (source == null || target == null)
			{
				return;
			}
			float[][] cells = source.LockPixels(source.Extent, source.CS, 0, false).Grid;
			int rows = source.BitHeight, columns = source.BitWidth;
			double cw = (source.Extent.XMax - source.Extent.XMin) / columns, ch = (source.Extent.YMax - source.Extent.YMin) / rows;
			if (!string.IsNullOrEmpty(field) && target.FindField(field) < 0)
			{
				target.AddField(field, TGIS_FieldType.Float, 10, 3);
			}
			Dictionary<float, TGIS_Shape> byValue = new Dictionary<float, TGIS_Shape>();
			BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(0, rows));
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					float value = cells[r][c];
					if (IgnoreNoData && value == source.NoDataValue)
					{
						continue;
					}
					TGIS_Shape shape;
					if (SplitShapes || !byValue.TryGetValue(value, out shape))
					{
						shape = target.CreateShape(TGIS_ShapeType.Polygon);
						byValue[value] = shape;
						if (!string.IsNullOrEmpty(field))
						{
							shape.SetField(field, value);
						}
					}
					// Each cell is added as its own square part, so neighbouring cells of one
					// value keep their shared edges. Tolerance is never read, whereas TatukGIS
					// traces merged outlines of equal-value regions.
					double x = source.Extent.XMin + c * cw, y = source.Extent.YMax - r * ch;
					shape.AddPart();
					shape.AddPoint(new TGIS_Point(x, y));
					shape.AddPoint(new TGIS_Point(x + cw, y));
					shape.AddPoint(new TGIS_Point(x + cw, y - ch));
					shape.AddPoint(new TGIS_Point(x, y - ch));
					shape.AddPoint(new TGIS_Point(x, y));
				}
				BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(r + 1, rows));
			}
		}
	}

	public class TGIS_VectorToGridAbstract : TGIS_ObjectDisposable
	{
		public double Radius { get; set; }
		public bool Windowed { get; set; }
		public int MinPoints { get; set; }
		public int MaxPoints { get; set; }
		public double Exponent { get; set; } = 2.0;
		public TGIS_VectorToGridCoordinate Coordinate { get; set; } = TGIS_VectorToGridCoordinate.None;

		public event TGIS_BusyEvent BusyEvent;

		/// <summary>Fills each cell of the target with the inverse-distance weighted mean of the
		/// source's points in the extent (the named field's value, or 1 with no field), within the
		/// radius when Windowed; a point on a cell centre gives its value.</summary>
		public void Generate(TGIS_LayerVector source, TGIS_Extent extent, string field, TGIS_LayerPixel target, TGIS_Extent targetExtent)
		{
			if (source == null || target == null)
			{
				return;
			}
			List<TGIS_Point> points = new List<TGIS_Point>();
			List<double> values = new List<double>();
			foreach (TGIS_Shape shape in source.Loop(extent))
			{
				// Coordinate is never read, so with no field every point counts as 1; TatukGIS can
				// take the value from a point's Z or M coordinate instead.
				double value = 1;
				if (!string.IsNullOrEmpty(field))
				{
					object fieldValue = shape.GetField(field);
					if (fieldValue == null || fieldValue is DBNull || !double.TryParse(Convert.ToString(fieldValue, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
					{
						continue;
					}
				}
				for (int part = 0; part < shape.GetNumParts(); part++)
				{
					for (int i = 0; i < shape.GetPartSize(part); i++)
					{
						points.Add(shape.GetPoint(part, i));
						values.Add(value);
					}
				}
			}
			TGIS_LayerPixelLock cells = target.LockPixels(targetExtent, target.CS, 0, true);
			int rows = target.BitHeight, columns = target.BitWidth;
			double cw = (target.Extent.XMax - target.Extent.XMin) / columns, ch = (target.Extent.YMax - target.Extent.YMin) / rows;
			for (int r = 0; r < rows; r++)
			{
				BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(r, rows));
				for (int c = 0; c < columns; c++)
				{
					double x = target.Extent.XMin + (c + 0.5) * cw, y = target.Extent.YMax - (r + 0.5) * ch;
					double sum = 0, weights = 0;
					int used = 0;
					// Every point that passes the radius test is weighted, because MaxPoints is
					// never read; the Kriging semivariance, the spline tension and the point-cloud
					// assignment and window size are ignored as well, so every subclass gives this
					// same inverse-distance result.
					for (int i = 0; i < points.Count; i++)
					{
						double d = Math.Sqrt((points[i].X - x) * (points[i].X - x) + (points[i].Y - y) * (points[i].Y - y));
						if (Windowed && Radius > 0 && d > Radius)
						{
							continue;
						}
						if (d < 1e-12)
						{
							sum = values[i];
							weights = 1;
							used = int.MaxValue;
							break;
						}
						double w = 1 / Math.Pow(d, Exponent);
						sum += w * values[i];
						weights += w;
						used++;
					}
					cells.Grid[r][c] = weights > 0 && used >= MinPoints ? (float)(sum / weights) : target.NoDataValue;
				}
			}
			target.UnlockPixels(ref cells);
			BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(rows, rows));
		}
	}

	public class TGIS_InterpolationIDW : TGIS_VectorToGridAbstract
	{
	}

	public class TGIS_InterpolationKriging : TGIS_VectorToGridAbstract
	{
		public TGIS_SemivarianceAbstract Semivariance { get; set; }
	}

	public class TGIS_InterpolationSplines : TGIS_VectorToGridAbstract
	{
		public double Tension { get; set; }
	}

	public class TGIS_GaussianHeatmap : TGIS_VectorToGridAbstract
	{
	}

	public class TGIS_PointCloudToGrid : TGIS_VectorToGridAbstract
	{
		public TGIS_PointCloudAssignment Assignment { get; set; }
		public int WindowSize { get; set; }
	}

	public class TGIS_SemivarianceAbstract
	{
	}

	public class TGIS_SemivarianceCircular : TGIS_SemivarianceAbstract { }
	public class TGIS_SemivarianceExponential : TGIS_SemivarianceAbstract { }
	public class TGIS_SemivarianceGaussian : TGIS_SemivarianceAbstract { }
	public class TGIS_SemivarianceLinear : TGIS_SemivarianceAbstract { }
	public class TGIS_SemivariancePowerLaw : TGIS_SemivarianceAbstract { }
	public class TGIS_SemivarianceSpherical : TGIS_SemivarianceAbstract { }

	/// <summary>A filter over a source pixel layer into a destination one; kept plain (copies cells).</summary>
	public class TGIS_PixelFilterAbstract : TGIS_ObjectDisposable
	{
		public TGIS_LayerPixel SourceLayer { get; set; }
		public TGIS_LayerPixel DestinationLayer { get; set; }

		public void Execute()
		{
			if (SourceLayer != null && DestinationLayer != null)
			{
				DestinationLayer.ImportLayer(SourceLayer, ((TGIS_Layer)SourceLayer).Extent);
			}
		}
	}

	public class TGIS_PixelFilter : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterAlphaTrimmedMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterArithmeticMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterContraHarmonicMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterGeometricMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterHarmonicMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterMajority : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterMaximum : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterMedian : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterMinimum : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterMinority : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterSum : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterWeightedMean : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterWeightedMedian : TGIS_PixelFilterAbstract { }
	public class TGIS_PixelFilterYpMean : TGIS_PixelFilterAbstract { }

	public class TGIS_DemOperation : TGIS_ObjectDisposable
	{
	}

	public class TGIS_DemOperationAspect : TGIS_DemOperation { }
	public class TGIS_DemOperationRoughness : TGIS_DemOperation { }
	public class TGIS_DemOperationTPI : TGIS_DemOperation { }

	public class TGIS_DemGenerator : TGIS_ObjectDisposable
	{
		/// <summary>Kept plain: the output gets the source's cells.</summary>
		public void Process(TGIS_LayerPixel source, TGIS_Extent extent, TGIS_LayerPixel output, TGIS_DemOperation operation, TGIS_BusyEvent busy)
		{
			if (source != null && output != null)
			{
				output.ImportLayer(source, extent);
			}
			busy?.Invoke(this, new TGIS_BusyEventArgs(1, 1));
		}
	}

	public class TGIS_Transform : TGIS_ObjectDisposable
	{
		public virtual TGIS_Point Transform(TGIS_Point point)
		{
			return point;
		}
	}

	/// <summary>A first-order (affine) fit of the control points, by least squares.</summary>
	public class TGIS_TransformPolynomial : TGIS_Transform
	{
		private readonly List<TGIS_Point> sources = new List<TGIS_Point>();
		private readonly List<TGIS_Point> targets = new List<TGIS_Point>();
		private double[] cx = { 0, 1, 0 };
		private double[] cy = { 0, 0, 1 };

		public int Error { get; private set; }

		public void Clear()
		{
			sources.Clear();
			targets.Clear();
		}

		public void AddPoint(TGIS_Point source, TGIS_Point target, int index)
		{
			sources.Add(source);
			targets.Add(target);
		}

		/// <summary>
		/// The order argument is ignored, so the fit is always first order; TatukGIS also fits
		/// second- and third-order polynomials.
		/// </summary>
		public void Prepare(TGIS_PolynomialOrder order)
		{
			Error = 0;
			double[] x = Fit(p => p.X);
			double[] y = Fit(p => p.Y);
			if (x == null || y == null)
			{
				Error = 1;
				return;
			}
			cx = x;
			cy = y;
		}

		private double[] Fit(Func<TGIS_Point, double> value)
		{
			if (sources.Count < 3)
			{
				return null;
			}
			double[,] m = new double[3, 4];
			for (int i = 0; i < sources.Count; i++)
			{
				double[] row = { 1, sources[i].X, sources[i].Y };
				for (int a = 0; a < 3; a++)
				{
					for (int b = 0; b < 3; b++)
					{
						m[a, b] += row[a] * row[b];
					}
					m[a, 3] += row[a] * value(targets[i]);
				}
			}
			for (int c = 0; c < 3; c++)
			{
				int pivot = c;
				for (int r = c + 1; r < 3; r++)
				{
					if (Math.Abs(m[r, c]) > Math.Abs(m[pivot, c])) pivot = r;
				}
				if (Math.Abs(m[pivot, c]) < 1e-12)
				{
					return null;
				}
				for (int k = 0; k < 4; k++)
				{
					double t = m[c, k]; m[c, k] = m[pivot, k]; m[pivot, k] = t;
				}
				for (int r = 0; r < 3; r++)
				{
					if (r == c) continue;
					double f = m[r, c] / m[c, c];
					for (int k = c; k < 4; k++) m[r, k] -= f * m[c, k];
				}
			}
			return new[] { m[0, 3] / m[0, 0], m[1, 3] / m[1, 1], m[2, 3] / m[2, 2] };
		}

		public override TGIS_Point Transform(TGIS_Point point)
		{
			return new TGIS_Point(cx[0] + cx[1] * point.X + cx[2] * point.Y, cy[0] + cy[1] * point.X + cy[2] * point.Y);
		}
	}

	/// <summary>Splits text at separator characters into Result.</summary>
	public class TGIS_Tokenizer : TGIS_ObjectDisposable
	{
		public TStrings Result { get; } = new TStringList();

		public void Execute(string text, char[] separators)
		{
			Result.Clear();
			foreach (string part in (text ?? string.Empty).Split(separators))
			{
				Result.Add(part.Trim());
			}
		}

		public void ExecuteEx(string text, char separator)
		{
			Execute(text, new[] { separator });
		}
	}

	/// <summary>A memory stream with the engine's little-endian write helpers.</summary>
	public class TGIS_MemoryStream : MemoryStream
	{
		public void WriteDouble(double value, int size)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			Write(bytes, 0, Math.Min(size, bytes.Length));
		}

		public void WriteInteger(int value)
		{
			Write(BitConverter.GetBytes(value), 0, 4);
		}

		public void Write(byte[] buffer, int count)
		{
			Write(buffer, 0, count);
		}
	}

	/// <summary>Engine configuration text.</summary>
	public class TGIS_Config : TGIS_ObjectDisposable
	{
		private readonly TStrings lines = new TStringList();
		private TGIS_Layer layer;

		public void SetStrings(TStrings source)
		{
			lines.Clear();
			if (source != null)
			{
				lines.AddRange(source);
			}
		}

		public void GetStrings(TStrings target)
		{
			if (target != null)
			{
				target.Clear();
				target.AddRange(lines);
			}
		}

		public void SetLayer(TGIS_Layer layer)
		{
			this.layer = layer;
		}
	}

	public class TGIS_ConfigIni : TGIS_Config
	{
		/// <summary>
		/// The owner and the path are ignored, so the configuration starts empty; TatukGIS reads
		/// its settings from the INI file at that path.
		/// </summary>
		public TGIS_ConfigIni(object owner, string path)
		{
		}
	}

	/// <summary>A pixel file being written.</summary>
	public class TGIS_FilePixel : TGIS_ObjectDisposable
	{
		protected int FWidth;
		protected int FHeight;

		public int Width => FWidth;
		public int Height => FHeight;
	}

	public class TGIS_WFSFeature
	{
		public string Name { get; set; } = string.Empty;
		public string Title { get; set; } = string.Empty;
		public string DefaultSRS { get; set; } = string.Empty;
		public TGIS_Extent WGS84BBox { get; set; }
	}

	/// <summary>Readers of web service capabilities; no network access in this stand-in, so they
	/// load nothing and report an error.</summary>
	public class TGIS_FileWebService : TGIS_ObjectDisposable
	{
		public TGIS_FileWebService(IGIS_Viewer viewer, object owner)
		{
		}

		public int TimeOut { get; set; }
		public string Error { get; protected set; } = string.Empty;

		public void Load(string path)
		{
			Load(path, null);
		}

		public void Load(string path, object headers)
		{
			Error = "Web services are not available.";
		}
	}

	public class TGIS_FileWFS : TGIS_FileWebService
	{
		private readonly List<TGIS_WFSFeature> features = new List<TGIS_WFSFeature>();

		public TGIS_FileWFS(IGIS_Viewer viewer, object owner) : base(viewer, owner)
		{
		}

		public TStrings DataFormats { get; } = new TStringList();
		public int FeaturesCount => features.Count;

		public TGIS_WFSFeature get_Feature(int index)
		{
			return features[index];
		}
	}

	public class TGIS_FileWCS : TGIS_FileWebService
	{
		public TGIS_FileWCS(IGIS_Viewer viewer, object owner) : base(viewer, owner)
		{
		}

		public TStrings AllCRS { get; } = new TStringList();
		public TStrings AllCoverages { get; } = new TStringList();
		public TStrings ImageFormats { get; } = new TStringList();
		public bool AxisOrderIgnored { get; set; }
		public bool AxisOrderReversed { get; set; }
	}

	public class TGIS_FileWMS : TGIS_FileWebService
	{
		public TGIS_FileWMS(IGIS_Viewer viewer, object owner) : base(viewer, owner)
		{
		}

		public TStrings AllLayers { get; } = new TStringList();
	}

	public class TGIS_FileFGDB : TGIS_ObjectDisposable
	{
		public TList<TGIS_LayerInfo> GetAvailableLayers(string path)
		{
			return new TList<TGIS_LayerInfo>();
		}

		public void CloseDatabase()
		{
		}
	}

	public class TGIS_HttpResponse
	{
		public int Status { get; internal set; }
		public string Headers { get; internal set; } = string.Empty;
		public Stream Stream { get; internal set; } = new MemoryStream();
	}

	public static class TGIS_WebUtils
	{
		/// <summary>No network access in this stand-in: answers with status 0.</summary>
		public static TGIS_HttpResponse HttpFetch(string url, Stream stream, object onProgress, bool redirect, int timeout, string agent, string referer, string user, string password, bool useCache)
		{
			return new TGIS_HttpResponse { Status = 0, Headers = "Web access is not available." };
		}
	}

	/// <summary>Keeps the licence text it is given; it unlocks nothing.</summary>
	public static class TGIS_LicenseManager
	{
		private static string license = string.Empty;

		public static void SetLicense(string text)
		{
			license = text ?? string.Empty;
		}
	}

	/// <summary>The XML document of web capabilities.</summary>
	public class TGIS_XMLDocument : TatukGIS.RTL.XML.IXMLDocument
	{
		private readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

		public int ParseOptions { get; set; }

		public TatukGIS.RTL.XML.IXMLNode DocumentElement => document.DocumentElement == null ? null : new TatukGIS.RTL.XML.TXMLNode(document.DocumentElement);

		public void LoadFromStream(Stream stream, int encoding)
		{
			document.Load(stream);
		}
	}
}
