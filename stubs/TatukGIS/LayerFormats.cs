// Stand-in for the TatukGIS engine (TatukGIS.NDK): the KML/KMZ, DXF and MapInfo (.mif/.mid) layers.
// Each reads its file into shapes when it opens (points, lines and polygons with their parts, and
// the names and fields the format carries) and writes its shapes back when imported into, or saved once changed.
// Plain code for that subset only: styles, blocks, texts and other entities are not read or written.
// Only what the program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TatukGIS.NDK
{
	/// <summary>What the three file layers share: adding a read shape, and writing when imported into.</summary>
	internal static class FileLayers
	{
		internal static TGIS_Shape Add(TGIS_LayerVector layer, TGIS_ShapeType type, List<List<TGIS_Point3D>> parts)
		{
			TGIS_Shape shape = layer.CreateShape(type);
			foreach (List<TGIS_Point3D> part in parts)
			{
				shape.AddPart();
				foreach (TGIS_Point3D point in part)
				{
					shape.AddPoint3D(point);
				}
			}
			if (layer.DefaultShapeType == TGIS_ShapeType.Unknown)
			{
				layer.DefaultShapeType = type;
			}
			return shape;
		}

		internal static void SetField(TGIS_LayerVector layer, TGIS_Shape shape, string name, object value)
		{
			if (layer.FindField(name) < 0)
			{
				layer.AddField(name, TGIS_FieldType.String, 254, 0);
			}
			shape.values[name] = value;
		}

		/// <summary>The fields that are written, by name.</summary>
		internal static List<TGIS_FieldInfo> Fields(TGIS_LayerVector layer)
		{
			return layer.Fields.Where(f => !f.Deleted).ToList();
		}

		internal static string Text(object value)
		{
			return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		internal static double Number(string text)
		{
			double value;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		internal static string Number(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A KML layer (.kml, or the first .kml inside a .kmz): the placemarks of the Document or
	/// Folder named as the layer (with or without the file-name prefix the program puts in front), or
	/// all of them when none is; a placemark's name is its Name field and its ExtendedData values its
	/// other fields. Written (.kml only) as one Document in WGS 84.</summary>
	public class TGIS_LayerKML : TGIS_LayerVector
	{
		private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

		private XDocument Load()
		{
			if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
			{
				return null;
			}
			if (!Path.EndsWith(".kmz", StringComparison.OrdinalIgnoreCase))
			{
				return XDocument.Load(Path);
			}
			using (ZipArchive zip = ZipFile.OpenRead(Path))
			{
				ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
				if (entry == null)
				{
					return null;
				}
				using (Stream stream = entry.Open())
				{
					return XDocument.Load(stream);
				}
			}
		}

		private static string Child(XElement element, string name)
		{
			return element?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim() ?? string.Empty;
		}

		/// <summary>The name of the Document or Folder that holds the placemark.</summary>
		private static string Container(XElement placemark)
		{
			return Child(placemark.Parent, "name");
		}

		private static IEnumerable<XElement> Placemarks(XDocument doc)
		{
			return doc.Descendants().Where(e => e.Name.LocalName == "Placemark");
		}

		/// <summary>The Documents and Folders that hold placemarks, by name.</summary>
		public List<TGIS_LayerInfo> GetAvailableLayers()
		{
			List<TGIS_LayerInfo> layers = new List<TGIS_LayerInfo>();
			XDocument doc = Load();
			if (doc != null)
			{
				foreach (string name in Placemarks(doc).Select(Container).Where(n => n.Length > 0).Distinct())
				{
					layers.Add(new TGIS_LayerInfo(name, 0));
				}
			}
			return layers;
		}

		private static List<TGIS_Point3D> Coordinates(XElement element)
		{
			List<TGIS_Point3D> points = new List<TGIS_Point3D>();
			foreach (string tuple in Child(element, "coordinates").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] v = tuple.Split(',');
				if (v.Length >= 2)
				{
					points.Add(new TGIS_Point3D(FileLayers.Number(v[0]), FileLayers.Number(v[1]), v.Length > 2 ? FileLayers.Number(v[2]) : 0, 0));
				}
			}
			return points;
		}

		protected override void setUp()
		{
			XDocument doc = Load();
			if (doc == null)
			{
				return;
			}
			Clear();
			CS = TGIS_CSFactory.ByEPSG(4326);
			string prefix = System.IO.Path.GetFileNameWithoutExtension(Path) + ".";
			HashSet<string> containers = new HashSet<string>(Placemarks(doc).Select(Container));
			string only = containers.Contains(Name) ? Name : Name.StartsWith(prefix) && containers.Contains(Name.Substring(prefix.Length)) ? Name.Substring(prefix.Length) : null;
			foreach (XElement placemark in Placemarks(doc))
			{
				if (only != null && Container(placemark) != only)
				{
					continue;
				}
				// The polygon's rings, else the lines, else the points (a geometry with no coordinates
				// is passed over).
				List<XElement> geometries = placemark.Descendants().ToList();
				Func<string, List<List<TGIS_Point3D>>> parts = kind => geometries.Where(e => e.Name.LocalName == kind).Select(Coordinates).Where(c => c.Count > 0).ToList();
				List<List<TGIS_Point3D>> rings = parts("LinearRing"), lines = parts("LineString"), points = new List<List<TGIS_Point3D>> { parts("Point").SelectMany(c => c).ToList() };
				TGIS_Shape shape = rings.Count > 0 ? FileLayers.Add(this, TGIS_ShapeType.Polygon, rings)
					: lines.Count > 0 ? FileLayers.Add(this, TGIS_ShapeType.Arc, lines)
					: FileLayers.Add(this, points[0].Count > 1 ? TGIS_ShapeType.MultiPoint : TGIS_ShapeType.Point, points);
				FileLayers.SetField(this, shape, "Name", Child(placemark, "name"));
				foreach (XElement data in geometries.Where(e => e.Name.LocalName == "Data" || e.Name.LocalName == "SimpleData"))
				{
					string name = (string)data.Attribute("name");
					if (!string.IsNullOrEmpty(name))
					{
						FileLayers.SetField(this, shape, name, data.Name.LocalName == "Data" ? Child(data, "value") : data.Value);
					}
				}
			}
			RecalcExtent();
			FIsModified = false;
		}

		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			base.ImportLayerEx(source, extent, type, scope, shape, de9im, truncated);
			SaveData();
		}

		/// <summary>Writes the shapes to a .kml path: each a Placemark named by its Name field (or its
		/// uid), its fields as ExtendedData, its points in WGS 84.</summary>
		public override void SaveData()
		{
			if (FIsModified && !string.IsNullOrEmpty(Path) && Path.EndsWith(".kml", StringComparison.OrdinalIgnoreCase))
			{
				TGIS_CSCoordinateSystem wgs = TGIS_CSFactory.ByEPSG(4326);
				XElement document = new XElement(Kml + "Document", new XElement(Kml + "name", Name));
				foreach (TGIS_Shape shape in Items)
				{
					if (shape.IsDeleted)
					{
						continue;
					}
					List<XElement> geometries = new List<XElement>();
					for (int p = 0; p < shape.GetNumParts(); p++)
					{
						List<string> tuples = new List<string>();
						foreach (TGIS_Point3D point in shape.parts[p])
						{
							TGIS_Point g = CS is TGIS_CSUnknownCoordinateSystem ? new TGIS_Point(point.X, point.Y) : CS.ToCS(wgs, new TGIS_Point(point.X, point.Y));
							tuples.Add(FileLayers.Number(g.X) + "," + FileLayers.Number(g.Y) + "," + FileLayers.Number(point.Z));
						}
						if ((shape.ShapeType & (TGIS_ShapeType.Point | TGIS_ShapeType.MultiPoint)) != 0)
						{
							geometries.AddRange(tuples.Select(t => new XElement(Kml + "Point", new XElement(Kml + "coordinates", t))));
							continue;
						}
						XElement coordinates = new XElement(Kml + "coordinates", string.Join(" ", tuples));
						geometries.Add(shape.ShapeType == TGIS_ShapeType.Polygon
							? new XElement(Kml + "Polygon", new XElement(Kml + "outerBoundaryIs", new XElement(Kml + "LinearRing", coordinates)))
							: new XElement(Kml + "LineString", coordinates));
					}
					object name = shape.GetField("Name");
					document.Add(new XElement(Kml + "Placemark",
						new XElement(Kml + "name", name == null ? shape.Uid.ToString(CultureInfo.InvariantCulture) : FileLayers.Text(name)),
						new XElement(Kml + "ExtendedData", FileLayers.Fields(this).Select(f => new XElement(Kml + "Data", new XAttribute("name", f.Name), new XElement(Kml + "value", FileLayers.Text(shape.GetField(f.Name)))))),
						geometries.Count == 1 ? geometries[0] : new XElement(Kml + "MultiGeometry", geometries)));
				}
				new XDocument(new XElement(Kml + "kml", document)).Save(Path);
			}
			base.SaveData();
		}
	}

	/// <summary>An ASCII DXF layer: the POINT, LINE, LWPOLYLINE and POLYLINE (with its VERTEXes)
	/// entities of the ENTITIES section, a closed polyline as a polygon; the entity's layer is the
	/// Layer field. Written as POINT and POLYLINE entities, a part each.</summary>
	public class TGIS_LayerDXF : TGIS_LayerVector
	{
		private string entity, layerName;
		private int flags;
		private List<TGIS_Point3D> points = new List<TGIS_Point3D>();
		private List<TGIS_Point3D> polyline;

		private void Add(TGIS_ShapeType type, List<TGIS_Point3D> part)
		{
			TGIS_Shape shape = FileLayers.Add(this, type, new List<List<TGIS_Point3D>> { part });
			FileLayers.SetField(this, shape, "Layer", layerName);
		}

		/// <summary>Ends the entity that was read: its shape, or its vertex added to the polyline.</summary>
		private void EndEntity()
		{
			switch (entity)
			{
				case "POINT": Add(TGIS_ShapeType.Point, points); break;
				case "LINE": Add(TGIS_ShapeType.Arc, points); break;
				case "LWPOLYLINE": Add((flags & 1) != 0 ? TGIS_ShapeType.Polygon : TGIS_ShapeType.Arc, points); break;
				case "POLYLINE": polyline = new List<TGIS_Point3D>(); break;
				case "VERTEX": polyline?.AddRange(points); break;
				case "SEQEND":
					if (polyline != null)
					{
						Add((flags & 1) != 0 ? TGIS_ShapeType.Polygon : TGIS_ShapeType.Arc, polyline);
					}
					polyline = null;
					break;
			}
		}

		protected override void setUp()
		{
			if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
			{
				return;
			}
			Clear();
			string[] lines = File.ReadAllLines(Path);
			string section = null;
			entity = null;
			for (int i = 0; i + 1 < lines.Length; i += 2)
			{
				int code;
				int.TryParse(lines[i].Trim(), out code);
				string value = lines[i + 1].Trim();
				if (code == 0)
				{
					if (section == "ENTITIES")
					{
						EndEntity();
					}
					entity = value;
					points = new List<TGIS_Point3D>();
					if (value != "VERTEX" && value != "SEQEND")
					{
						layerName = string.Empty;
						flags = 0;
					}
					if (value == "ENDSEC")
					{
						section = null;
					}
					continue;
				}
				if (code == 2 && entity == "SECTION")
				{
					section = value;
				}
				else if (code == 8 && entity != "VERTEX")
				{
					layerName = value;
				}
				else if (code == 70 && entity != "VERTEX")
				{
					flags = (int)FileLayers.Number(value);
				}
				else if (code == 10 || code == 11)
				{
					points.Add(new TGIS_Point3D(FileLayers.Number(value), 0, 0, 0));
				}
				else if ((code == 20 || code == 21) && points.Count > 0)
				{
					TGIS_Point3D last = points[points.Count - 1];
					points[points.Count - 1] = new TGIS_Point3D(last.X, FileLayers.Number(value), last.Z, 0);
				}
				else if ((code == 30 || code == 31) && points.Count > 0)
				{
					TGIS_Point3D last = points[points.Count - 1];
					points[points.Count - 1] = new TGIS_Point3D(last.X, last.Y, FileLayers.Number(value), 0);
				}
			}
			RecalcExtent();
			FIsModified = false;
		}

		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			base.ImportLayerEx(source, extent, type, scope, shape, de9im, truncated);
			SaveData();
		}

		/// <summary>Writes the shapes as an ENTITIES section: a POINT for each point, a POLYLINE
		/// (closed for a polygon) for each part of a line or polygon; the DXF layer is the shape's
		/// Layer field, or the layer's name.</summary>
		public override void SaveData()
		{
			if (FIsModified && !string.IsNullOrEmpty(Path))
			{
				StringBuilder dxf = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
				Action<int, string> pair = (code, value) => dxf.Append(code).Append('\n').Append(value).Append('\n');
				Action<TGIS_Point3D> point = p =>
				{
					pair(10, FileLayers.Number(p.X));
					pair(20, FileLayers.Number(p.Y));
					pair(30, FileLayers.Number(p.Z));
				};
				foreach (TGIS_Shape shape in Items)
				{
					string layer = FileLayers.Text(shape.GetField("Layer"));
					layer = layer.Length > 0 ? layer : Name;
					foreach (List<TGIS_Point3D> part in shape.parts)
					{
						if ((shape.ShapeType & (TGIS_ShapeType.Point | TGIS_ShapeType.MultiPoint)) != 0)
						{
							foreach (TGIS_Point3D p in part)
							{
								pair(0, "POINT");
								pair(8, layer);
								point(p);
							}
							continue;
						}
						pair(0, "POLYLINE");
						pair(8, layer);
						pair(66, "1");
						pair(70, shape.ShapeType == TGIS_ShapeType.Polygon ? "1" : "0");
						foreach (TGIS_Point3D p in part)
						{
							pair(0, "VERTEX");
							pair(8, layer);
							point(p);
						}
						pair(0, "SEQEND");
					}
				}
				dxf.Append("0\nENDSEC\n0\nEOF\n");
				File.WriteAllText(Path, dxf.ToString());
			}
			base.SaveData();
		}
	}

	/// <summary>A MapInfo interchange layer: the .mif's columns and its Point, Line, Pline, Region and
	/// Multipoint objects, with each object's row of the .mid beside it as its fields.</summary>
	public class TGIS_LayerMIF : TGIS_LayerVector
	{
		private string MidPath => System.IO.Path.ChangeExtension(Path, ".mid");

		/// <summary>The values of a .mid row split at the delimiter outside quotes.</summary>
		private static List<string> Row(string line, char delimiter)
		{
			List<string> values = new List<string>();
			StringBuilder value = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
				{
					value.Append('"');
					i++;
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == delimiter && !quoted)
				{
					values.Add(value.ToString());
					value.Clear();
				}
				else
				{
					value.Append(c);
				}
			}
			values.Add(value.ToString());
			return values;
		}

		protected override void setUp()
		{
			if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
			{
				return;
			}
			Clear();
			string[] lines = File.ReadAllLines(Path);
			char delimiter = '\t';
			List<string> columns = new List<string>();
			int at = 0;
			for (; at < lines.Length; at++)
			{
				string[] words = lines[at].Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				string word = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
				if (word == "data")
				{
					break;
				}
				if (word == "delimiter" && words.Length > 1)
				{
					delimiter = words[1].Trim('"')[0];
				}
				else if (word == "columns" && words.Length > 1)
				{
					int count = (int)FileLayers.Number(words[1]);
					for (int c = 1; c <= count && at + c < lines.Length; c++)
					{
						string[] column = lines[at + c].Trim().Split(new[] { ' ', '\t', '(' }, StringSplitOptions.RemoveEmptyEntries);
						string kind = column.Length > 1 ? column[1].ToLowerInvariant() : "char";
						AddField(column[0], kind == "char" ? TGIS_FieldType.String : kind == "integer" || kind == "smallint" ? TGIS_FieldType.Number : kind == "logical" ? TGIS_FieldType.Boolean : kind == "date" ? TGIS_FieldType.Date : TGIS_FieldType.Float, kind == "char" && column.Length > 2 ? (int)FileLayers.Number(column[2].TrimEnd(')')) : 20, kind == "char" ? 0 : 6);
						columns.Add(column[0]);
					}
					at += count;
				}
			}
			string[] rows = File.Exists(MidPath) ? File.ReadAllLines(MidPath) : new string[0];
			string[] tokens = string.Join("\n", lines.Skip(at + 1)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int next = 0, row = 0;
			Func<double> number = () => next < tokens.Length ? FileLayers.Number(tokens[next++]) : 0;
			Func<int, List<TGIS_Point3D>> read = n => Enumerable.Range(0, n).Select(i => new TGIS_Point3D(number(), number(), 0, 0)).ToList();
			while (next < tokens.Length)
			{
				string word = tokens[next++].ToLowerInvariant();
				List<List<TGIS_Point3D>> parts = new List<List<TGIS_Point3D>>();
				TGIS_ShapeType type;
				switch (word)
				{
					case "point": type = TGIS_ShapeType.Point; parts.Add(read(1)); break;
					case "line": type = TGIS_ShapeType.Arc; parts.Add(read(2)); break;
					case "multipoint": type = TGIS_ShapeType.MultiPoint; parts.Add(read((int)number())); break;
					case "pline":
						type = TGIS_ShapeType.Arc;
						int sections = 1;
						if (next < tokens.Length && tokens[next].Equals("multiple", StringComparison.OrdinalIgnoreCase))
						{
							next++;
							sections = (int)number();
						}
						for (int s = 0; s < sections; s++)
						{
							parts.Add(read((int)number()));
						}
						break;
					case "region":
						type = TGIS_ShapeType.Polygon;
						for (int s = (int)number(); s > 0; s--)
						{
							parts.Add(read((int)number()));
						}
						break;
					case "none": case "text": case "arc": case "rect": case "roundrect": case "ellipse":
						row++;
						continue;
					default:
						continue;
				}
				TGIS_Shape shape = FileLayers.Add(this, type, parts);
				List<string> values = row < rows.Length ? Row(rows[row], delimiter) : new List<string>();
				for (int c = 0; c < columns.Count && c < values.Count; c++)
				{
					TGIS_FieldType kind = FieldInfo(FindField(columns[c])).FieldType;
					shape.values[columns[c]] = kind == TGIS_FieldType.Number || kind == TGIS_FieldType.Float ? FileLayers.Number(values[c]) : (object)values[c];
				}
				row++;
			}
			RecalcExtent();
			FIsModified = false;
		}

		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			base.ImportLayerEx(source, extent, type, scope, shape, de9im, truncated);
			SaveData();
		}

		/// <summary>Writes the .mif (its columns, then a Point, Multipoint, Pline or Region for each
		/// shape) and the .mid beside it (a row of values for each).</summary>
		public override void SaveData()
		{
			if (FIsModified && !string.IsNullOrEmpty(Path))
			{
				List<TGIS_FieldInfo> fields = FileLayers.Fields(this);
				StringBuilder mif = new StringBuilder("Version 300\nCharset \"WindowsLatin1\"\nDelimiter \",\"\n");
				mif.Append("Columns ").Append(Math.Max(fields.Count, 1)).Append('\n');
				foreach (TGIS_FieldInfo f in fields)
				{
					string kind = f.FieldType == TGIS_FieldType.String ? "Char(" + Math.Max(1, Math.Min(f.Width, 254)) + ")" : f.FieldType == TGIS_FieldType.Boolean ? "Logical" : "Float";
					mif.Append("  ").Append(f.Name).Append(' ').Append(kind).Append('\n');
				}
				if (fields.Count == 0)
				{
					mif.Append("  GIS_UID Integer\n");
				}
				mif.Append("Data\n\n");
				StringBuilder mid = new StringBuilder();
				Action<List<TGIS_Point3D>> part = points =>
				{
					mif.Append("  ").Append(points.Count).Append('\n');
					foreach (TGIS_Point3D p in points)
					{
						mif.Append(FileLayers.Number(p.X)).Append(' ').Append(FileLayers.Number(p.Y)).Append('\n');
					}
				};
				foreach (TGIS_Shape shape in Items)
				{
					if (shape.IsDeleted || shape.GetNumPoints() == 0)
					{
						continue;
					}
					List<TGIS_Point3D> all = shape.parts.SelectMany(p => p).ToList();
					if (shape.ShapeType == TGIS_ShapeType.Point)
					{
						mif.Append("Point ").Append(FileLayers.Number(all[0].X)).Append(' ').Append(FileLayers.Number(all[0].Y)).Append('\n');
					}
					else if (shape.ShapeType == TGIS_ShapeType.MultiPoint)
					{
						mif.Append("Multipoint");
						part(all);
					}
					else
					{
						mif.Append(shape.ShapeType == TGIS_ShapeType.Polygon ? "Region " + shape.parts.Count + "\n" : shape.parts.Count == 1 ? "Pline" : "Pline Multiple " + shape.parts.Count + "\n");
						shape.parts.ForEach(part);
					}
					mid.Append(fields.Count == 0 ? shape.Uid.ToString(CultureInfo.InvariantCulture) : string.Join(",", fields.Select(f => f.FieldType == TGIS_FieldType.String
						? "\"" + FileLayers.Text(shape.GetField(f.Name)).Replace("\"", "\"\"") + "\"" : FileLayers.Text(shape.GetField(f.Name))))).Append('\n');
				}
				File.WriteAllText(Path, mif.ToString());
				File.WriteAllText(MidPath, mid.ToString());
			}
			base.SaveData();
		}
	}
}
