// Stand-in for the TatukGIS engine (TatukGIS.NDK): shapes (point, multipoint, arc, polygon and the
// rest) kept as parts of points with their attribute values; lengths, areas, centroids and
// extents come from the points. Only what the program calls.
using System;
using System.Collections.Generic;

namespace TatukGIS.NDK
{
	public class TGIS_ShapeAbstract : TGIS_ObjectDisposable
	{
		public TGIS_ShapePolygon AsPolygon()
		{
			TGIS_Shape shape = (TGIS_Shape)this;
			return this as TGIS_ShapePolygon ?? (TGIS_ShapePolygon)shape.CloneAs(TGIS_ShapeType.Polygon);
		}
	}

	public class TGIS_Shape : TGIS_ShapeAbstract
	{
		internal readonly List<List<TGIS_Point3D>> parts = new List<List<TGIS_Point3D>>();
		internal Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		// Values by the layer's field index, handed over by the program (by reflection) for the
		// shapes of its own layers; read and written in place of the values by name when set.
		private TGIS_FieldList mappedFields;
		internal TGIS_ShapeType shapeType;
		internal TGIS_LayerVector layer;
		internal long uid = -1;
		private TGIS_Lock lockLevel = TGIS_Lock.None;
		private bool isSelected;
		// FParams and FGeometryChanged are also set by the program by reflection.
		private TGIS_ParamsSectionVector FParams;
		private bool FGeometryChanged;

		public TGIS_Shape()
		{
			shapeType = TGIS_ShapeType.Unknown;
		}

		internal TGIS_Shape(TGIS_ShapeType type)
		{
			shapeType = type;
		}

		/// <summary>Makes an empty shape of the given kind.</summary>
		internal static TGIS_Shape Make(TGIS_ShapeType type)
		{
			switch (type)
			{
				case TGIS_ShapeType.Point: return new TGIS_ShapePoint();
				case TGIS_ShapeType.MultiPoint: return new TGIS_ShapeMultiPoint();
				case TGIS_ShapeType.Arc: return new TGIS_ShapeArc();
				case TGIS_ShapeType.Polygon: return new TGIS_ShapePolygon();
				case TGIS_ShapeType.MultiPatch: return new TGIS_ShapeMultiPatch();
				case TGIS_ShapeType.Complex: return new TGIS_ShapeComplex();
				default: return new TGIS_Shape(type);
			}
		}

		public long Uid => uid;
		public TGIS_LayerVector Layer { get { return layer; } set { layer = value; } }
		public TGIS_ShapeType ShapeType => shapeType;
		public TGIS_DimensionType Dimension { get; set; } = TGIS_DimensionType.XY;
		public bool IsDeleted { get; internal set; }
		public bool IsEmpty => GetNumPoints() == 0;
		public bool IsFixed { get; set; }
		public bool IsHidden { get; set; }
		public bool GeometryChanged { get { return FGeometryChanged; } internal set { FGeometryChanged = value; } }
		public TGIS_Lock LockLevel => lockLevel;

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected == value)
				{
					return;
				}
				isSelected = value;
				if (layer != null)
				{
					if (value)
					{
						layer.selected.Add(uid);
					}
					else
					{
						layer.selected.Remove(uid);
					}
				}
			}
		}

		public TGIS_ParamsSectionVector Params
		{
			get
			{
				if (FParams == null)
				{
					FParams = new TGIS_ParamsSectionVector();
				}
				return FParams;
			}
			set { FParams = value; }
		}

		public TGIS_Extent Extent
		{
			get
			{
				bool any = false;
				TGIS_Extent e = new TGIS_Extent(0, 0, 0, 0);
				foreach (List<TGIS_Point3D> part in parts)
				{
					foreach (TGIS_Point3D p in part)
					{
						if (!any)
						{
							e = new TGIS_Extent(p.X, p.Y, p.X, p.Y);
							any = true;
						}
						else
						{
							e.XMin = Math.Min(e.XMin, p.X);
							e.YMin = Math.Min(e.YMin, p.Y);
							e.XMax = Math.Max(e.XMax, p.X);
							e.YMax = Math.Max(e.YMax, p.Y);
						}
					}
				}
				return any ? e : TGIS_Utils.GisNoWorld();
			}
		}

		public TGIS_Extent ProjectedExtent => Extent;

		public TGIS_Extent3D Extent3D
		{
			get
			{
				TGIS_Extent e = Extent;
				TGIS_Extent3D r = new TGIS_Extent3D { XMin = e.XMin, YMin = e.YMin, XMax = e.XMax, YMax = e.YMax };
				bool any = false;
				foreach (List<TGIS_Point3D> part in parts)
				{
					foreach (TGIS_Point3D p in part)
					{
						r.ZMin = any ? Math.Min(r.ZMin, p.Z) : p.Z;
						r.ZMax = any ? Math.Max(r.ZMax, p.Z) : p.Z;
						r.MMin = any ? Math.Min(r.MMin, p.M) : p.M;
						r.MMax = any ? Math.Max(r.MMax, p.M) : p.M;
						any = true;
					}
				}
				return r;
			}
		}

		public double PointsZMax => Extent3D.ZMax;

		// ---- geometry building ----

		private void Changed()
		{
			GeometryChanged = true;
			if (layer != null)
			{
				layer.ShapeChanged(this);
			}
		}

		public void Reset()
		{
			parts.Clear();
			Changed();
		}

		public void AddPart()
		{
			parts.Add(new List<TGIS_Point3D>());
			Changed();
		}

		public void AddPoint(TGIS_Point point)
		{
			AddPoint3D(new TGIS_Point3D(point.X, point.Y, 0.0));
		}

		public void AddPoint3D(TGIS_Point3D point)
		{
			if (parts.Count == 0)
			{
				parts.Add(new List<TGIS_Point3D>());
			}
			parts[parts.Count - 1].Add(point);
			Changed();
		}

		public void Lock(TGIS_Lock level)
		{
			lockLevel = level;
		}

		public void Unlock()
		{
			lockLevel = TGIS_Lock.None;
			if (layer != null)
			{
				layer.ShapeChanged(this);
			}
		}

		public int GetNumParts()
		{
			return parts.Count;
		}

		public int GetNumPoints()
		{
			int n = 0;
			foreach (List<TGIS_Point3D> part in parts)
			{
				n += part.Count;
			}
			return n;
		}

		public int GetPartSize(int part)
		{
			return part >= 0 && part < parts.Count ? parts[part].Count : 0;
		}

		public TGIS_Point GetPoint(int part, int index)
		{
			TGIS_Point3D p = parts[part][index];
			return new TGIS_Point(p.X, p.Y);
		}

		public void CopyGeometry(TGIS_Shape source)
		{
			parts.Clear();
			if (source == null)
			{
				return;
			}
			foreach (List<TGIS_Point3D> part in source.parts)
			{
				parts.Add(new List<TGIS_Point3D>(part));
			}
			Changed();
		}

		public void CopyFields(TGIS_Shape source)
		{
			if (source == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object> pair in source.AllValues())
			{
				SetField(pair.Key, pair.Value);
			}
		}

		/// <summary>The values by name: those kept by name and those by the layer's field index.</summary>
		internal Dictionary<string, object> AllValues()
		{
			Dictionary<string, object> all = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
			if (mappedFields != null && layer != null)
			{
				for (int i = 0; i < layer.Fields.Count; i++)
				{
					if (!layer.Fields[i].Deleted)
					{
						all[layer.Fields[i].Name] = mappedFields[i];
					}
				}
			}
			return all;
		}

		/// <summary>The field's index in the shape's values by index, or -1 when they are not set.</summary>
		private int MappedIndex(string name)
		{
			return mappedFields != null && layer != null ? layer.FindField(name) : -1;
		}

		/// <summary>A detached copy of the geometry and fields, of the given kind.</summary>
		internal TGIS_Shape CloneAs(TGIS_ShapeType type)
		{
			TGIS_Shape copy = Make(type);
			copy.CopyGeometry(this);
			copy.values = AllValues();
			copy.Dimension = Dimension;
			return copy;
		}

		/// <summary>
		/// Gives back this same shape instead of an editable copy, so every edit lands on the
		/// caller's instance directly, unlike the engine.
		/// </summary>
		public TGIS_Shape MakeEditable()
		{
			return this;
		}

		public TGIS_ShapeArc AsArc()
		{
			return this as TGIS_ShapeArc ?? (TGIS_ShapeArc)CloneAs(TGIS_ShapeType.Arc);
		}


		/// <summary>
		/// cs is ignored in this stub: the copy keeps the source coordinates with no reprojection,
		/// whereas the engine converts the copy into the given coordinate system.
		/// </summary>
		public TGIS_Shape CreateCopyCS(TGIS_CSCoordinateSystem cs)
		{
			return CloneAs(shapeType);
		}

		/// <summary>
		/// Every argument is ignored here: no reprojection, truncation or clipping to the extent is
		/// applied, only a plain copy of the same kind, unlike the engine.
		/// </summary>
		public TGIS_Shape PrepareExportShape(TGIS_CSCoordinateSystem cs, TGIS_Extent extent, bool truncated, bool clip)
		{
			return CloneAs(shapeType);
		}

		/// <summary>
		/// snapLayer and snapDistance are ignored in this stub, so the point goes exactly where
		/// given with no snapping to that layer, unlike the engine.
		/// </summary>
		public void SetPosition(TGIS_Point point, TGIS_LayerVector snapLayer, double snapDistance)
		{
			parts.Clear();
			AddPart();
			AddPoint(point);
		}

		/// <summary>
		/// Empty in this stub: vertex order stays as added, while the engine reorders the rings to
		/// match the rule.
		/// </summary>
		public void ChangeWinding(TGIS_WindingRule rule)
		{
		}

		/// <summary>
		/// Empty in this stub: nothing is rendered, unlike the engine, which draws the shape on its
		/// viewer.
		/// </summary>
		public void Draw()
		{
		}

		/// <summary>
		/// Empty in this stub: nothing flashes on a viewer as it does in the engine.
		/// </summary>
		public void Flash()
		{
		}

		public bool Touch(TGIS_Shape other)
		{
			return new TGIS_Topology().Touch(this, other);
		}

		public bool Cross(TGIS_Shape other)
		{
			return new TGIS_Topology().Cross(this, other);
		}

		/// <summary>Whether the two shapes share any point.</summary>
		public bool Intersect(TGIS_Shape other)
		{
			return other != null && !new TGIS_Topology().Disjoint(this, other);
		}

		public TGIS_Shape Union(TGIS_Shape other, bool fixShape)
		{
			return new TGIS_Topology().Combine(this, other, TGIS_TopologyCombineType.Union, fixShape);
		}

		/// <summary>Distance from a point to one part; the nearest point of that part is returned in projection.</summary>
		public double Distance2Part(TGIS_Point point, double tolerance, int part, ref TGIS_Point projection)
		{
			double best = double.MaxValue;
			if (part < 0 || part >= parts.Count)
			{
				return best;
			}
			List<TGIS_Point3D> line = parts[part];
			if (line.Count == 1)
			{
				projection = new TGIS_Point(line[0].X, line[0].Y);
				return TGIS_Utils.GisPoint2Point(point, projection);
			}
			for (int i = 1; i < line.Count; i++)
			{
				TGIS_Point q = TGIS_Utils.GisPointOnLine(new TGIS_Point(line[i - 1].X, line[i - 1].Y), new TGIS_Point(line[i].X, line[i].Y), point);
				double d = TGIS_Utils.GisPoint2Point(q, point);
				if (d < best)
				{
					best = d;
					projection = q;
				}
			}
			return best;
		}

		public void ExportToWKB(ref object wkb)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write((byte)1);
			int kind;
			switch (shapeType)
			{
				case TGIS_ShapeType.Point: kind = 1; break;
				case TGIS_ShapeType.Arc: kind = parts.Count > 1 ? 5 : 2; break;
				case TGIS_ShapeType.Polygon: kind = 3; break;
				default: kind = 4; break;
			}
			writer.Write(kind);
			if (kind == 1)
			{
				TGIS_Point p = GetNumPoints() > 0 ? GetPoint(0, 0) : new TGIS_Point(0, 0);
				writer.Write(p.X);
				writer.Write(p.Y);
			}
			else if (kind == 2)
			{
				WriteRing(writer, parts.Count > 0 ? parts[0] : new List<TGIS_Point3D>());
			}
			else if (kind == 3)
			{
				writer.Write(parts.Count);
				foreach (List<TGIS_Point3D> part in parts)
				{
					WriteRing(writer, part);
				}
			}
			else
			{
				int count = kind == 5 ? parts.Count : GetNumPoints();
				writer.Write(count);
				foreach (List<TGIS_Point3D> part in parts)
				{
					if (kind == 5)
					{
						writer.Write((byte)1);
						writer.Write(2);
						WriteRing(writer, part);
						continue;
					}
					foreach (TGIS_Point3D p in part)
					{
						writer.Write((byte)1);
						writer.Write(1);
						writer.Write(p.X);
						writer.Write(p.Y);
					}
				}
			}
			writer.Flush();
			wkb = stream.ToArray();
		}

		private static void WriteRing(System.IO.BinaryWriter writer, List<TGIS_Point3D> ring)
		{
			writer.Write(ring.Count);
			foreach (TGIS_Point3D p in ring)
			{
				writer.Write(p.X);
				writer.Write(p.Y);
			}
		}

		// ---- attributes ----

		public object GetField(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (string.Equals(name, "GIS_UID", StringComparison.OrdinalIgnoreCase))
			{
				return uid;
			}
			int index = MappedIndex(name);
			if (index >= 0)
			{
				return mappedFields[index];
			}
			object value;
			if (values.TryGetValue(name, out value))
			{
				return value;
			}
			return null;
		}

		public object GetFieldEx(string name)
		{
			return GetField(name);
		}

		public void SetField(string name, object value)
		{
			if (name == null)
			{
				return;
			}
			object old;
			int index = MappedIndex(name);
			if (index >= 0)
			{
				old = mappedFields[index];
				mappedFields[index] = value;
			}
			else
			{
				values.TryGetValue(name, out old);
				values[name] = value;
			}
			// A field the layer lacks raises no change.
			if (layer != null && !Equals(old, value) && layer.FindField(name) >= 0)
			{
				layer.RaiseShapeFieldChange(this, name);
			}
		}

		// ---- measures ----

		public double Length()
		{
			double total = 0.0;
			foreach (List<TGIS_Point3D> part in parts)
			{
				for (int i = 1; i < part.Count; i++)
				{
					total += Dist(part[i - 1], part[i]);
				}
				if (shapeType == TGIS_ShapeType.Polygon && part.Count > 2 && !Same(part[0], part[part.Count - 1]))
				{
					total += Dist(part[part.Count - 1], part[0]);
				}
			}
			return total;
		}

		/// <summary>
		/// Same planar sum as Length in this stub, whereas the engine measures in the layer's
		/// coordinate system, on the ellipsoid for geographic ones.
		/// </summary>
		public double LengthCS()
		{
			return Length();
		}

		public double Area()
		{
			if (shapeType != TGIS_ShapeType.Polygon)
			{
				return 0.0;
			}
			double total = 0.0;
			foreach (List<TGIS_Point3D> part in parts)
			{
				total += Math.Abs(SignedArea(part));
			}
			return total;
		}

		/// <summary>
		/// Same planar area as Area in this stub, whereas the engine measures in the layer's
		/// coordinate system, on the ellipsoid for geographic ones.
		/// </summary>
		public double AreaCS()
		{
			return Area();
		}

		internal static double SignedArea(List<TGIS_Point3D> ring)
		{
			double a = 0.0;
			for (int i = 0; i < ring.Count; i++)
			{
				TGIS_Point3D p = ring[i];
				TGIS_Point3D q = ring[(i + 1) % ring.Count];
				a += p.X * q.Y - q.X * p.Y;
			}
			return a / 2.0;
		}

		public TGIS_Point Centroid()
		{
			if (shapeType == TGIS_ShapeType.Polygon)
			{
				double cx = 0.0, cy = 0.0, area = 0.0;
				foreach (List<TGIS_Point3D> part in parts)
				{
					for (int i = 0; i < part.Count; i++)
					{
						TGIS_Point3D p = part[i];
						TGIS_Point3D q = part[(i + 1) % part.Count];
						double f = p.X * q.Y - q.X * p.Y;
						cx += (p.X + q.X) * f;
						cy += (p.Y + q.Y) * f;
						area += f;
					}
				}
				if (Math.Abs(area) > 1e-12)
				{
					return new TGIS_Point(cx / (3.0 * area), cy / (3.0 * area));
				}
			}
			if (shapeType == TGIS_ShapeType.Arc)
			{
				double len = Length();
				if (len > 0)
				{
					return ((TGIS_Shape)this).PointAt(len / 2.0);
				}
			}
			int n = GetNumPoints();
			if (n == 0)
			{
				return new TGIS_Point(0, 0);
			}
			double sx = 0.0, sy = 0.0;
			foreach (List<TGIS_Point3D> part in parts)
			{
				foreach (TGIS_Point3D p in part)
				{
					sx += p.X;
					sy += p.Y;
				}
			}
			return new TGIS_Point(sx / n, sy / n);
		}

		public TGIS_Point PointOnShape()
		{
			if (shapeType == TGIS_ShapeType.Polygon)
			{
				TGIS_Point c = Centroid();
				if (Contains(c))
				{
					return c;
				}
			}
			return GetNumPoints() > 0 ? GetPoint(0, 0) : Centroid();
		}

		/// <summary>The point at a distance along the parts, in their order.</summary>
		internal TGIS_Point PointAt(double distance)
		{
			TGIS_Point last = new TGIS_Point(0, 0);
			bool any = false;
			foreach (List<TGIS_Point3D> part in parts)
			{
				for (int i = 1; i < part.Count; i++)
				{
					double d = Dist(part[i - 1], part[i]);
					if (distance <= d && d > 0)
					{
						double t = distance / d;
						return new TGIS_Point(part[i - 1].X + (part[i].X - part[i - 1].X) * t, part[i - 1].Y + (part[i].Y - part[i - 1].Y) * t);
					}
					distance -= d;
				}
				if (part.Count > 0)
				{
					last = new TGIS_Point(part[part.Count - 1].X, part[part.Count - 1].Y);
					any = true;
				}
			}
			return any ? last : new TGIS_Point(0, 0);
		}

		/// <summary>Distance from a point to the shape (0 inside a polygon).</summary>
		public double Distance(TGIS_Point point, double tolerance)
		{
			if (shapeType == TGIS_ShapeType.Polygon && Contains(point))
			{
				return 0.0;
			}
			double best = double.MaxValue;
			foreach (List<TGIS_Point3D> part in parts)
			{
				if (part.Count == 1)
				{
					best = Math.Min(best, TGIS_Utils.GisPoint2Point(point, new TGIS_Point(part[0].X, part[0].Y)));
				}
				int n = part.Count;
				int last = shapeType == TGIS_ShapeType.Polygon ? n : n - 1;
				for (int i = 0; i < last && n > 1; i++)
				{
					TGIS_Point a = new TGIS_Point(part[i].X, part[i].Y);
					TGIS_Point b = new TGIS_Point(part[(i + 1) % n].X, part[(i + 1) % n].Y);
					best = Math.Min(best, TGIS_Utils.GisLine2Point(a, b, point));
				}
			}
			return best == double.MaxValue ? double.MaxValue : best;
		}

		public double Distance2Shape(TGIS_Shape other)
		{
			if (other == null)
			{
				return double.MaxValue;
			}
			// Shapes whose segments cross are at no distance, whatever their vertices' distances.
			if (GetCrossings(other).Count > 0)
			{
				return 0.0;
			}
			double best = double.MaxValue;
			foreach (List<TGIS_Point3D> part in other.parts)
			{
				foreach (TGIS_Point3D p in part)
				{
					best = Math.Min(best, Distance(new TGIS_Point(p.X, p.Y), 0.0));
				}
			}
			foreach (List<TGIS_Point3D> part in parts)
			{
				foreach (TGIS_Point3D p in part)
				{
					best = Math.Min(best, other.Distance(new TGIS_Point(p.X, p.Y), 0.0));
				}
			}
			return best;
		}

		public TGIS_Point GetSnapPoint(TGIS_Point point, double precision, ref double distance)
		{
			TGIS_Point best = point;
			double bestDistance = double.MaxValue;
			foreach (List<TGIS_Point3D> part in parts)
			{
				foreach (TGIS_Point3D p in part)
				{
					TGIS_Point q = new TGIS_Point(p.X, p.Y);
					double d = TGIS_Utils.GisPoint2Point(point, q);
					if (d < bestDistance)
					{
						bestDistance = d;
						best = q;
					}
				}
			}
			distance = bestDistance;
			// No vertex within the precision: the point itself, as the program's callers expect.
			return bestDistance <= precision ? best : point;
		}

		/// <summary>Whether a point lies inside the polygon (even-odd over all parts).</summary>
		internal bool Contains(TGIS_Point point)
		{
			bool inside = false;
			foreach (List<TGIS_Point3D> part in parts)
			{
				int n = part.Count;
				for (int i = 0, j = n - 1; i < n; j = i++)
				{
					if ((part[i].Y > point.Y) != (part[j].Y > point.Y) &&
						point.X < (part[j].X - part[i].X) * (point.Y - part[i].Y) / (part[j].Y - part[i].Y) + part[i].X)
					{
						inside = !inside;
					}
				}
			}
			return inside;
		}

		public bool Contains(TGIS_Shape other)
		{
			if (other == null || other.GetNumPoints() == 0)
			{
				return false;
			}
			foreach (List<TGIS_Point3D> part in other.parts)
			{
				foreach (TGIS_Point3D p in part)
				{
					TGIS_Point q = new TGIS_Point(p.X, p.Y);
					if (shapeType == TGIS_ShapeType.Polygon ? !(Contains(q) || Distance(q, 0.0) < 1e-9) : Distance(q, 0.0) > 1e-9)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>Points where the segments of the two shapes cross.</summary>
		public TGIS_PointList GetCrossings(TGIS_Shape other)
		{
			TGIS_PointList result = new TGIS_PointList();
			if (other == null)
			{
				return result;
			}
			foreach (List<TGIS_Point3D> a in Rings())
			{
				foreach (List<TGIS_Point3D> b in other.Rings())
				{
					for (int i = 1; i < a.Count; i++)
					{
						for (int j = 1; j < b.Count; j++)
						{
							TGIS_Point cross;
							if (TGIS_Utils.SegmentCross(a[i - 1], a[i], b[j - 1], b[j], out cross))
							{
								result.Add(cross);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>The parts as open lines (polygon rings closed).</summary>
		internal IEnumerable<List<TGIS_Point3D>> Rings()
		{
			foreach (List<TGIS_Point3D> part in parts)
			{
				if (shapeType == TGIS_ShapeType.Polygon && part.Count > 2 && !Same(part[0], part[part.Count - 1]))
				{
					List<TGIS_Point3D> ring = new List<TGIS_Point3D>(part);
					ring.Add(part[0]);
					yield return ring;
				}
				else
				{
					yield return part;
				}
			}
		}

		// ---- operations kept plain: they return copies of the geometry ----

		public TGIS_Shape Intersection(TGIS_Shape other)
		{
			return Intersection(other, false);
		}

		public TGIS_Shape Intersection(TGIS_Shape other, bool fixShape)
		{
			return new TGIS_Topology().Intersection(this, other, fixShape);
		}

		public TGIS_Shape Difference(TGIS_Shape other)
		{
			return Difference(other, false);
		}

		public TGIS_Shape Difference(TGIS_Shape other, bool fixShape)
		{
			return new TGIS_Topology().Combine(this, other, TGIS_TopologyCombineType.Difference, fixShape);
		}

		public TGIS_Shape Join(TGIS_Shape other, bool fixShape)
		{
			return new TGIS_Topology().Combine(this, other, TGIS_TopologyCombineType.Union, fixShape);
		}

		public TGIS_Shape Simplify(double tolerance)
		{
			return Simplify(tolerance, false);
		}

		/// <summary>Drops points closer than the tolerance to the previous point kept.</summary>
		public TGIS_Shape Simplify(double tolerance, bool fixShape)
		{
			TGIS_Shape copy = CloneAs(shapeType);
			copy.parts.Clear();
			foreach (List<TGIS_Point3D> part in parts)
			{
				List<TGIS_Point3D> kept = new List<TGIS_Point3D>();
				for (int i = 0; i < part.Count; i++)
				{
					if (i == 0 || i == part.Count - 1 || Dist(kept[kept.Count - 1], part[i]) > tolerance)
					{
						kept.Add(part[i]);
					}
				}
				copy.parts.Add(kept);
			}
			return copy;
		}

		/// <summary>
		/// factor and fixShape are ignored in this stub: the result is an unsmoothed copy of the
		/// geometry, unlike the engine, which smooths it.
		/// </summary>
		public TGIS_Shape Smooth(int factor, bool fixShape)
		{
			return CloneAs(shapeType);
		}

		// ---- arc helpers ----

		public double GetAngle(bool atEnd)
		{
			if (parts.Count == 0 || parts[0].Count < 2)
			{
				return 0.0;
			}
			List<TGIS_Point3D> part = atEnd ? parts[parts.Count - 1] : parts[0];
			TGIS_Point3D a = atEnd ? part[part.Count - 2] : part[0];
			TGIS_Point3D b = atEnd ? part[part.Count - 1] : part[1];
			return Math.Atan2(b.Y - a.Y, b.X - a.X);
		}

		/// <summary>
		/// offset is ignored in this stub, so the point lies on the line itself rather than beside
		/// it at the offset as in the engine.
		/// </summary>
		public TGIS_Point GetPointOnLine(double distance, double offset)
		{
			return PointAt(distance);
		}

		/// <summary>Distance along the line to the point nearest to the given one.</summary>
		public double GetDistanceOnLine(TGIS_Point point, ref int part, ref int index, ref double distance)
		{
			double along = 0.0, bestAlong = 0.0, best = double.MaxValue;
			for (int p = 0; p < parts.Count; p++)
			{
				List<TGIS_Point3D> line = parts[p];
				for (int i = 1; i < line.Count; i++)
				{
					TGIS_Point a = new TGIS_Point(line[i - 1].X, line[i - 1].Y);
					TGIS_Point b = new TGIS_Point(line[i].X, line[i].Y);
					TGIS_Point q = TGIS_Utils.GisPointOnLine(a, b, point);
					double d = TGIS_Utils.GisPoint2Point(q, point);
					if (d < best)
					{
						best = d;
						bestAlong = along + TGIS_Utils.GisPoint2Point(a, q);
						part = p;
						index = i - 1;
					}
					along += TGIS_Utils.GisPoint2Point(a, b);
				}
			}
			distance = best == double.MaxValue ? 0.0 : best;
			return bestAlong;
		}

		internal static double Dist(TGIS_Point3D a, TGIS_Point3D b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		internal static bool Same(TGIS_Point3D a, TGIS_Point3D b)
		{
			return a.X == b.X && a.Y == b.Y;
		}
	}

	public class TGIS_ShapePoint : TGIS_Shape
	{
		public TGIS_ShapePoint() : base(TGIS_ShapeType.Point)
		{
		}

		public TGIS_ShapePoint(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.Point)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapeMultiPoint : TGIS_Shape
	{
		public TGIS_ShapeMultiPoint() : base(TGIS_ShapeType.MultiPoint)
		{
		}

		public TGIS_ShapeMultiPoint(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.MultiPoint)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapeArc : TGIS_Shape
	{
		public TGIS_ShapeArc() : base(TGIS_ShapeType.Arc)
		{
		}

		public TGIS_ShapeArc(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.Arc)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapePolygon : TGIS_Shape
	{
		public TGIS_ShapePolygon() : base(TGIS_ShapeType.Polygon)
		{
		}

		public TGIS_ShapePolygon(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.Polygon)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapeMultiPatch : TGIS_Shape
	{
		public TGIS_ShapeMultiPatch() : base(TGIS_ShapeType.MultiPatch)
		{
		}

		public TGIS_ShapeMultiPatch(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.MultiPatch)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapeComplex : TGIS_Shape
	{
		public TGIS_ShapeComplex() : base(TGIS_ShapeType.Complex)
		{
		}

		public TGIS_ShapeComplex(object source, object mapping, bool mapped, long uid, TGIS_LayerVector layer, TGIS_DimensionType dimension) : base(TGIS_ShapeType.Complex)
		{
			this.uid = uid;
			this.layer = layer;
			Dimension = dimension;
		}
	}

	public class TGIS_ShapeList : TatukGIS.RTL.TObjectList<TGIS_Shape>
	{
	}

	/// <summary>The uids of the selected shapes of a layer.</summary>
	public class TGIS_SelectedShapeList : List<long>
	{
	}
}
