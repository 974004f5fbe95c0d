// Stand-in for the TatukGIS engine (TatukGIS.NDK): coordinate systems and units. A system keeps its
// EPSG code, name and WKT text, and is made once for its code (or text). Points and extents are
// projected by ProjNET between the systems it is given here (geographic WGS 84, Web Mercator, the
// WGS 84 UTM zones); between other systems they stay unchanged. Only what the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace TatukGIS.NDK
{
	public class TGIS_CSAbstract : TGIS_ObjectDisposable
	{
		public int EPSG { get; protected set; }
		public string WKT { get; protected set; } = string.Empty;
		public string Description { get; protected set; } = string.Empty;

		public string DescriptionEx
		{
			get { return Description; }
			set { Description = value ?? string.Empty; }
		}
	}

	public class TGIS_CSUnits : TGIS_CSAbstract
	{
		public double Factor { get; }
		public string Symbol { get; }

		public TGIS_CSUnits(int epsg, string name, string symbol, double factor)
		{
			EPSG = epsg;
			WKT = name;
			Description = name;
			Symbol = symbol;
			Factor = factor;
		}

		/// <summary>A length given in metres, written in these units.</summary>
		public string AsLinear(double value, bool prefix)
		{
			return (Factor != 0 ? value / Factor : value).ToString("0.##") + " " + Symbol;
		}

		/// <summary>Picks metres or kilometres (feet or miles) for a length in metres.</summary>
		public TGIS_CSUnits AutoSelect(bool small, ref double length)
		{
			TGIS_CSUnitsList list = new TGIS_CSUnitsList();
			bool imperial = EPSG == 9002 || EPSG == 9003 || EPSG == 9093;
			if (imperial)
			{
				return Math.Abs(length) >= 1609.344 ? list.ByEPSG(9093) : list.ByEPSG(9002);
			}
			return Math.Abs(length) >= 1000 ? list.ByEPSG(9036) : list.ByEPSG(9001);
		}
	}

	public class TGIS_CSUnitsList
	{
		private static readonly TGIS_CSUnits[] units =
		{
			new TGIS_CSUnits(9001, "Meter", "m", 1.0),
			new TGIS_CSUnits(9036, "kilometre", "km", 1000.0),
			new TGIS_CSUnits(9002, "Foot", "ft", 0.3048),
			new TGIS_CSUnits(9003, "US survey foot", "ftUS", 0.304800609601219),
			new TGIS_CSUnits(9093, "Statute mile", "mi", 1609.344),
			new TGIS_CSUnits(9102, "degree", "°", 1.0),
			new TGIS_CSUnits(904201, "Meter", "m", 1.0),
			new TGIS_CSUnits(904202, "Foot", "ft", 0.3048)
		};

		public int Count()
		{
			return units.Length;
		}

		public TGIS_CSUnits get_Units(int index)
		{
			return units[index];
		}

		public TGIS_CSUnits ByEPSG(int epsg)
		{
			return Array.Find(units, u => u.EPSG == epsg);
		}

		public TGIS_CSUnits ByWKT(string wkt)
		{
			return Array.Find(units, u => string.Equals(u.WKT, wkt, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Symbol, wkt, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class TGIS_CSCoordinateSystem : TGIS_CSAbstract
	{
		public TGIS_CSCoordinateSystem()
		{
		}

		internal TGIS_CSCoordinateSystem(int epsg, string wkt, string description)
		{
			EPSG = epsg;
			WKT = wkt ?? string.Empty;
			Description = description ?? string.Empty;
		}

		public bool ReversedCoordinates { get; set; }

		public TGIS_Point ToGeocs(TGIS_Point point)
		{
			return Project(this, TGIS_CSFactory.ByEPSG(4326), point);
		}

		public TGIS_Point FromGeocs(TGIS_Point point)
		{
			return Project(TGIS_CSFactory.ByEPSG(4326), this, point);
		}

		private static readonly Dictionary<string, MathTransform> transforms = new Dictionary<string, MathTransform>();

		/// <summary>The ProjNET system of this one: by EPSG code, or for a WKT without one by its
		/// name; null for the systems not handed on.</summary>
		private CoordinateSystem Projection()
		{
			int code = EPSG;
			if (code == 0 && Regex.IsMatch(WKT, "WGS.?(19)?84", RegexOptions.IgnoreCase))
			{
				Match utm = Regex.Match(WKT, "^PROJCS\\[\"[^\"]*UTM.?zone.?(\\d+)\\s*([NS])", RegexOptions.IgnoreCase);
				if (utm.Success)
				{
					code = (utm.Groups[2].Value.ToUpperInvariant() == "N" ? 32600 : 32700) + int.Parse(utm.Groups[1].Value);
				}
				else if (Regex.IsMatch(WKT, "^PROJCS\\[\"[^\"]*(Pseudo.Mercator|Auxiliary.Sphere)", RegexOptions.IgnoreCase))
				{
					code = 3857;
				}
				else if (WKT.StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase))
				{
					code = 4326;
				}
			}
			if (code == 4326)
			{
				return GeographicCoordinateSystem.WGS84;
			}
			if (code == 3857 || code == 900913 || code == 102100)
			{
				return ProjectedCoordinateSystem.WebMercator;
			}
			if ((code > 32600 && code <= 32660) || (code > 32700 && code <= 32760))
			{
				return ProjectedCoordinateSystem.WGS84_UTM(code % 100, code < 32700);
			}
			return null;
		}

		/// <summary>A point from one system into another through ProjNET; unchanged when either
		/// system is not handed on, or both are the same.</summary>
		private static TGIS_Point Project(TGIS_CSCoordinateSystem source, TGIS_CSCoordinateSystem target, TGIS_Point point)
		{
			CoordinateSystem from = source?.Projection();
			CoordinateSystem to = target?.Projection();
			if (from == null || to == null || source.IsSame(target))
			{
				return point;
			}
			string key = from.WKT + "|" + to.WKT;
			MathTransform transform;
			lock (transforms)
			{
				if (!transforms.TryGetValue(key, out transform))
				{
					transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(from, to).MathTransform;
					transforms[key] = transform;
				}
			}
			double x = point.X, y = point.Y;
			transform.Transform(ref x, ref y);
			return new TGIS_Point(x, y);
		}

		/// <summary>The extent of points along the extent's edges, projected.</summary>
		private static TGIS_Extent ProjectExtent(TGIS_CSCoordinateSystem source, TGIS_CSCoordinateSystem target, TGIS_Extent extent)
		{
			if (source?.Projection() == null || target?.Projection() == null || source.IsSame(target) || TGIS_Utils.GisIsEmptyExtent(extent))
			{
				return extent;
			}
			TGIS_Extent result = TGIS_Utils.GisNoWorld();
			const int steps = 8;
			for (int i = 0; i <= steps; i++)
			{
				double x = extent.XMin + (extent.XMax - extent.XMin) * i / steps;
				double y = extent.YMin + (extent.YMax - extent.YMin) * i / steps;
				foreach (TGIS_Point point in new[] { new TGIS_Point(x, extent.YMin), new TGIS_Point(x, extent.YMax), new TGIS_Point(extent.XMin, y), new TGIS_Point(extent.XMax, y) })
				{
					TGIS_Point p = Project(source, target, point);
					if (!double.IsNaN(p.X + p.Y) && !double.IsInfinity(p.X + p.Y))
					{
						result = TGIS_Utils.GisMaxExtent(result, new TGIS_Extent(p.X, p.Y, p.X, p.Y));
					}
				}
			}
			return TGIS_Utils.GisIsEmptyExtent(result) ? extent : result;
		}

		public string FullWKT => WKT;
		public string PrettyWKT => WKT;
		/// <summary>
		/// The whole world is always answered here, unlike the engine, which gives each system's
		/// own area of use.
		/// </summary>
		public TGIS_Extent ValidityExtent => TGIS_Utils.GisWholeWorld();
		public TGIS_Extent ValidityExtentWGS => new TGIS_Extent(-180, -90, 180, 90);

		public bool IsSame(TGIS_CSCoordinateSystem other)
		{
			if (other == null)
			{
				return false;
			}
			if (EPSG != 0 || other.EPSG != 0)
			{
				return EPSG == other.EPSG;
			}
			return string.Equals(WKT, other.WKT, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return obj is TGIS_CSCoordinateSystem cs && IsSame(cs);
		}

		public override int GetHashCode()
		{
			return EPSG;
		}

		public bool CanConvert(TGIS_CSCoordinateSystem other)
		{
			return Projection() != null && other?.Projection() != null;
		}

		public bool CanConvertEx(TGIS_CSCoordinateSystem other)
		{
			return CanConvert(other);
		}

		public TGIS_Point ToCS(TGIS_CSCoordinateSystem target, TGIS_Point point)
		{
			return Project(this, target, point);
		}

		public TGIS_Point FromCS(TGIS_CSCoordinateSystem source, TGIS_Point point)
		{
			return Project(source, this, point);
		}

		public TGIS_Extent ExtentToCS(TGIS_CSCoordinateSystem target, TGIS_Extent extent)
		{
			return ProjectExtent(this, target, extent);
		}

		public TGIS_Extent ExtentFromCS(TGIS_CSCoordinateSystem source, TGIS_Extent extent)
		{
			return ProjectExtent(source, this, extent);
		}

		public void SaveAsWKTFile(string path)
		{
			File.WriteAllText(path, WKT);
		}
	}

	public class TGIS_CSUnknownCoordinateSystem : TGIS_CSCoordinateSystem
	{
		public TGIS_CSUnknownCoordinateSystem() : base(0, string.Empty, "Unknown")
		{
		}
	}

	public class TGIS_CSGeographicCoordinateSystem : TGIS_CSCoordinateSystem
	{
		internal TGIS_CSGeographicCoordinateSystem(int epsg, string wkt, string description) : base(epsg, wkt, description)
		{
		}
	}

	public class TGIS_CSProjectedCoordinateSystem : TGIS_CSCoordinateSystem
	{
		internal TGIS_CSProjectedCoordinateSystem(int epsg, string wkt, string description) : base(epsg, wkt, description)
		{
		}

		public TGIS_CSUnits Units
		{
			get
			{
				bool feet = WKT.IndexOf("foot", StringComparison.OrdinalIgnoreCase) >= 0 || WKT.IndexOf("feet", StringComparison.OrdinalIgnoreCase) >= 0;
				return new TGIS_CSUnitsList().ByEPSG(feet ? 9002 : 9001);
			}
		}

	}

	/// <summary>Makes coordinate systems from EPSG codes and WKT text. A system is made once and
	/// answered again for its EPSG code (or, without one, its WKT text); the unknown system is one
	/// object, as the program compares systems as objects.</summary>
	public static class TGIS_CSFactory
	{
		private static readonly Dictionary<string, TGIS_CSCoordinateSystem> made = new Dictionary<string, TGIS_CSCoordinateSystem>();
		private static readonly TGIS_CSCoordinateSystem unknown = new TGIS_CSUnknownCoordinateSystem();

		private static TGIS_CSCoordinateSystem Once(int epsg, string text, Func<TGIS_CSCoordinateSystem> make)
		{
			string key = epsg > 0 ? "EPSG:" + epsg : text;
			lock (made)
			{
				TGIS_CSCoordinateSystem cs;
				if (!made.TryGetValue(key, out cs))
				{
					made[key] = cs = make();
				}
				return cs;
			}
		}

		public static TGIS_CSCoordinateSystem ByEPSG(int epsg)
		{
			if (epsg <= 0)
			{
				return unknown;
			}
			string name = "EPSG:" + epsg;
			// Any code from 4000 to 4999 is made geographic and every other code projected, unlike
			// the engine, which takes the kind of system from its own definitions.
			if (epsg >= 4000 && epsg < 5000)
			{
				// The WKT built here holds only the name and the EPSG authority, unlike the
				// engine, which builds the full definition from its database; this short text is
				// what WKT, FullWKT, PrettyWKT and SaveAsWKTFile give back for systems made by
				// code.
				return Once(epsg, null, () => new TGIS_CSGeographicCoordinateSystem(epsg, "GEOGCS[\"" + name + "\",AUTHORITY[\"EPSG\",\"" + epsg + "\"]]", name));
			}
			return Once(epsg, null, () => new TGIS_CSProjectedCoordinateSystem(epsg, "PROJCS[\"" + name + "\",AUTHORITY[\"EPSG\",\"" + epsg + "\"]]", name));
		}

		public static TGIS_CSCoordinateSystem ByWKT(string wkt)
		{
			if (string.IsNullOrWhiteSpace(wkt))
			{
				return unknown;
			}
			string text = wkt.Trim();
			int epsg = 0;
			MatchCollection codes = Regex.Matches(text, "AUTHORITY\\[\"EPSG\",\\s*\"?(\\d+)\"?\\]", RegexOptions.IgnoreCase);
			if (codes.Count > 0)
			{
				int.TryParse(codes[codes.Count - 1].Groups[1].Value, out epsg);
			}
			else
			{
				int.TryParse(text, out epsg);
				if (epsg > 0)
				{
					return ByEPSG(epsg);
				}
			}
			Match name = Regex.Match(text, "^\\w+\\[\"([^\"]*)\"");
			string description = name.Success ? name.Groups[1].Value : text;
			if (text.StartsWith("PROJCS", StringComparison.OrdinalIgnoreCase))
			{
				return Once(epsg, text, () => new TGIS_CSProjectedCoordinateSystem(epsg, text, description));
			}
			if (text.StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase))
			{
				return Once(epsg, text, () => new TGIS_CSGeographicCoordinateSystem(epsg, text, description));
			}
			return unknown;
		}

		public static TGIS_CSCoordinateSystem ByWKTFile(string path)
		{
			return File.Exists(path) ? ByWKT(File.ReadAllText(path)) : unknown;
		}
	}

	/// <summary>The systems this stand-in knows by code (a short list).</summary>
	public class TGIS_CSGeographicCoordinateSystemList
	{
		private static readonly int[] codes = { 4326, 4269, 4267, 4258 };

		public int Count()
		{
			return codes.Length;
		}

		public TGIS_CSAbstract get_WKTObject(int index)
		{
			return TGIS_CSFactory.ByEPSG(codes[index]);
		}

		public TGIS_CSCoordinateSystem ByEPSG(int epsg)
		{
			return TGIS_CSFactory.ByEPSG(epsg);
		}
	}

	public class TGIS_CSProjectedCoordinateSystemList
	{
		private static readonly int[] codes = { 3857, 32617, 32618, 26917, 26918, 2019, 2958 };

		public int Count()
		{
			return codes.Length;
		}

		public TGIS_CSAbstract get_WKTObject(int index)
		{
			return TGIS_CSFactory.ByEPSG(codes[index]);
		}

		public TGIS_CSCoordinateSystem ByEPSG(int epsg)
		{
			return TGIS_CSFactory.ByEPSG(epsg);
		}
	}

	/// <summary>Functions the engine offers outside its classes.</summary>
	public static class __Global
	{
		public const int GIS_RS_BUSY_SAVE = 1;
		public const int GIS_RS_ERR_SERVER_ERROR = 2;

		public static TGIS_CSUnitsList CSUnitsList()
		{
			return new TGIS_CSUnitsList();
		}

		public static string _rsrc(int id)
		{
			switch (id)
			{
				// Only these two ids are told apart, and every other id gives the server error
				// text, unlike the engine, which returns its own resource string for each id.
				case GIS_RS_BUSY_SAVE: return "Saving {0}";
				default: return "Server error {0}";
			}
		}

		public static TGIS_Extent GisExtent(double xmin, double ymin, double xmax, double ymax)
		{
			return new TGIS_Extent(xmin, ymin, xmax, ymax);
		}

		public static TGIS_Extent GisMaxExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return TGIS_Utils.GisMaxExtent(a, b);
		}

		public static bool GisContainExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return TGIS_Utils.GisContainExtent(a, b);
		}

		public static bool GisIsSameExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return TGIS_Utils.GisIsSameExtent(a, b);
		}

		public static bool GisIsValidExtent(TGIS_Extent e)
		{
			return !TGIS_Utils.GisIsEmptyExtent(e) && !double.IsNaN(e.XMin) && !double.IsNaN(e.YMin) && !double.IsNaN(e.XMax) && !double.IsNaN(e.YMax) && !double.IsInfinity(e.XMin) && !double.IsInfinity(e.XMax);
		}

		public static bool GisIsMetricSystem()
		{
			return System.Globalization.RegionInfo.CurrentRegion.IsMetric;
		}

		/// <summary>Replaces {field} names in a label text by the shape's values.</summary>
		public static string GisExpandLabel(string text, TGIS_Shape shape)
		{
			if (text == null || shape == null)
			{
				return text;
			}
			return Regex.Replace(text, "\\{([^}]+)\\}", m => Convert.ToString(shape.GetField(m.Groups[1].Value), System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>A colour from text (name, #RRGGBB or R:G:B), or the default.</summary>
		public static TGIS_Color ParamColor(string text, TGIS_Color defaultColor)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultColor;
			}
			try
			{
				System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml(text.Trim());
				return TGIS_Color.FromARGB(c.A, c.R, c.G, c.B);
			}
			catch (Exception)
			{
				return defaultColor;
			}
		}
	}
}
