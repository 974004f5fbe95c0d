/*
 * Gives MeshBuilder its per-cell and per-conduit helper objects, plus small state holders for its
 * filtering and parallel loops. A CellShape takes its polygon, name and ground elevation from a
 * cell shape, gets its junction's point and invert from a layer or the main form, and collects the
 * junction's 2D conduits. From those conduits it derives an average width, a volume and a
 * complexity test. ConduitLink carries one conduit's nodes, shape and length, and the state
 * classes bind shared lists and counters to Parallel.For loops or area filters.
 */
using PCSWMM;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TatukGIS.NDK;

internal partial class MeshBuilder
{
	internal partial class CellShape
	{
		/// <summary>
		/// Returns the list itself, not a copy, so anything the caller adds or removes changes this
		/// cell's conduits.
		/// </summary>
		internal List<MeshBuilder.ConduitLink> GetConduits()
		{
			return Conduits;
		}

		public string GetCaption()
		{
			return Caption;
		}

		private void SetCaption(string value)
		{
			Caption = value;
		}

		internal double GetArea()
		{
			return Area2;
		}

		internal double GetReferenceLength()
		{
			return ReferenceLength;
		}

		internal TGIS_Point GetCentroid()
		{
			return tgis_Point_0;
		}

		private void SetCentroid(TGIS_Point value)
		{
			tgis_Point_0 = value;
		}

		internal double GetInvertElevation()
		{
			return InvertElevation;
		}

		private void SetInvertElevation(double value)
		{
			InvertElevation = value;
		}

		internal bool GetHasOutflow()
		{
			return HasOutflow;
		}

		internal void SetHasOutflow(bool value)
		{
			HasOutflow = value;
		}

		internal bool GetIsResolved()
		{
			return IsResolved;
		}

		private void SetIsResolved(bool value)
		{
			IsResolved = value;
		}

		internal double GetGroundElevation()
		{
			return GroundElevation;
		}

		private void SetGroundElevation(double value)
		{
			GroundElevation = value;
		}

		/// <summary>
		/// Example: 5 conduits gives true; 4 conduits gives true only when HasOutflow is set; 3
		/// conduits with outflow gives false.
		/// </summary>
		internal bool IsComplex()
		{
			if (Conduits.Count > 4)
			{
				return true;
			}
			if (Conduits.Count == 4 && GetHasOutflow())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The conduit list exists before Initialize runs but stays empty until LoadConduits fills
		/// it.
		/// </summary>
		public CellShape(TGIS_Shape shape, FieldCatalog.TUnitSystem unitSystem)
		{
			Conduits = new List<MeshBuilder.ConduitLink>();
			Initialize(shape, unitSystem);
		}

		/// <summary>
		/// The junction is found by JunName, first in uidsByName and otherwise through the main
		/// form. When it is found, the centroid becomes the junction's first point and the invert
		/// comes from InvertElev. When it is not found, only the resolved flag is cleared and the
		/// old centroid and invert stay.
		/// </summary>
		internal void LoadFromLayer(TGIS_LayerVector layer, Dictionary<string, long> uidsByName)
		{
			long uid;
			TGIS_Shape item;
			if (uidsByName.TryGetValue(JunName, out uid))
			{
				item = layer.GetShape(uid);
			}
			else
			{
				item = AppContext.MainForm.gclass27_0.method_60(1, JunName);
			}
			TGIS_Shape junction = item;
			if (junction != null)
			{
				SetCentroid(junction.GetPoint(0, 0));
				SetInvertElevation(Convert.ToDouble(junction.GetField("InvertElev")));
				SetIsResolved(true);
				return;
			}
			SetIsResolved(false);
		}

		/// <summary>
		/// Ground elevation comes from ResolutionField and falls back to zero. AvgWidth is reset to
		/// 1.0 until ComputeAverageWidth replaces it. UpdateArea runs last because it reads the
		/// polygon view stored here.
		/// </summary>
		internal void Initialize(TGIS_Shape shape, FieldCatalog.TUnitSystem unitSystem)
		{
			tgis_Shape_0 = shape.AsPolygon();
			tgis_ShapeArc_0 = shape.AsArc();
			Id = shape.Uid;
			tgis_Extent_0 = shape.Extent;
			JunName = AppHelpers.GetShapeFieldString(shape, MeshBuilder.JunctionNameField);
			SetGroundElevation(AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.ResolutionField)));
			AvgWidth = 1.0;
			SetCaption(AppHelpers.GetShapeFieldString(shape, MeshBuilder.StyleField));
			UpdateArea(unitSystem);
		}

		/// <summary>
		/// Appends matching links without clearing the list first, so a second call adds the same
		/// conduits again. A missing junction throws only when throwIfMissing is set. A null result
		/// from imethod_0 also counts as a missing junction.
		/// </summary>
		internal void LoadConduits(bool throwIfMissing)
		{
			PCSWMM.TNode junction = AppContext.MainForm.imethod_0()?.GetNodeInList(4, JunName);
			if (junction == null)
			{
				if (throwIfMissing)
				{
					throw new Exception($"Junction {JunName} is not found.");
				}
				return;
			}
			for (int i = 0; i < junction.Links.Count; i++)
			{
				PCSWMM.TLink tLink = junction.Links[i];
				if (tLink.ObjType == 8 && ShapeExtensions.IsAny2DTag(tLink))
				{
					MeshBuilder.ConduitLink link = new MeshBuilder.ConduitLink(tLink);
					if (link != null)
					{
						Conduits.Add(link);
					}
				}
			}
		}

		/// <summary>
		/// Width is the area divided by half the total conduit length. Example: area 200 with four
		/// conduits of 10 gives 40, halved to 20, so the width is 10. With no conduits, or a zero
		/// total, the previous AvgWidth stays.
		/// </summary>
		internal void ComputeAverageWidth()
		{
			double lengthSum = 0.0;
			if (Conduits.Count > 0)
			{
				for (int i = 0; i < Conduits.Count; i++)
				{
					lengthSum += Conduits[i].Length;
				}
				lengthSum /= 2.0;
				if (lengthSum > 0.0)
				{
					AvgWidth = Area2 / lengthSum;
				}
			}
		}

		/// <summary>
		/// Example: two conduits with span 2 and depth 1.5 give 3 + 3 = 6, halved to 3.000. An
		/// empty list gives 0.
		/// </summary>
		internal double ComputeVolume()
		{
			double volume = 0.0;
			for (int i = 0; i < Conduits.Count; i++)
			{
				volume += Conduits[i].Span * Conduits[i].Depth;
			}
			volume /= 2.0;
			return Math.Round(volume, 3);
		}

		/// <summary>
		/// The extent test is a cheap rejection before the shapes are merged. overlap receives the
		/// shared length even when it falls below minimum, so callers can read it either way. The
		/// result is true only when the shared length is at least minimum.
		/// </summary>
		internal bool TryGetOverlap(MeshBuilder.CellShape other, double minimum, out double overlap)
		{
			overlap = 0.0;
			if (tgis_Shape_0 != null && other != null && other.tgis_Shape_0 != null)
			{
				if (!TGIS_Utils.GisIsCommonExtent(tgis_Extent_0, other.tgis_Extent_0))
				{
					return false;
				}
				double sharedLength;
				if (ShapeExtensions.TryMergeShapes(tgis_Shape_0, other.tgis_Shape_0, out TGIS_Shape _, out sharedLength, true))
				{
					overlap = sharedLength;
					return sharedLength >= minimum;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing when the shape has no polygon view, so Area2 keeps its last value. Example:
		/// an area of 400 gives a reference length of sqrt(400)/20 = 1. In US units with singleCell
		/// set, an area of 100 becomes 1076.391 first.
		/// </summary>
		internal void UpdateArea(FieldCatalog.TUnitSystem unitSystem)
		{
			if (tgis_Shape_0 == null)
			{
				return;
			}
			double width = AppHelpers.GetShapeArea(tgis_Shape_0, out var singleCell);
			if (unitSystem == FieldCatalog.TUnitSystem.usUS & singleCell)
			{
				width *= 10.76391;
			}
			Area2 = width;
			ReferenceLength = Math.Sqrt(Area2) / 20.0;
		}
	}

	[DebuggerDisplay("Name = {Name}, {Node1}-{Node2}: {Length}")]
	internal class ConduitLink
	{
		/// <summary>
		/// StartNode and EndNode are the keys UpdateLength looks up in its node-point map.
		/// </summary>
		internal string StartNode;

		internal string EndNode;

		internal string ConduitId;

		internal TGIS_Point StartPoint;

		internal TGIS_Point EndPoint;

		internal double Offset;

		internal double MinimumLength;

		internal double Length;

		internal double Slope;

		internal double Roughness = MeshBuilder.DefaultDepth;

		internal double Capacity;

		internal double MaxValue = MeshBuilder.ManningRoughness;

		internal double Flow = 0.0;

		internal double Depth;

		internal double Span;

		internal int StartIndex;

		internal int EndIndex;

		internal TGIS_Extent Extent;

		internal TGIS_Shape Shape;

		internal ConduitLink()
		{
		}

		/// <summary>
		/// Throws when the link has no shape. The length is measured on the shape and multiplied by
		/// 3.28084 only when the project uses US units and singleCell is set.
		/// </summary>
		internal ConduitLink(PCSWMM.TLink link)
			: this()
		{
			TGIS_Shape linkShape = link.GetLinkShape();
			if (linkShape == null)
			{
				throw new Exception($"Conduit {link.ID} is not found.");
			}
			Shape = linkShape;
			StartNode = link.Node1;
			EndNode = link.Node2;
			ConduitId = link.ID;
			double length = AppHelpers.GetShapeLength(Shape, out var singleCell);
			if (AppContext.MainForm.imethod_0().UnitSystem == FieldCatalog.TUnitSystem.usUS & singleCell)
			{
				length *= 3.28084;
			}
			Length = length;
		}

		/// <summary>
		/// Sets the length to the straight-line distance between the two node points times factor.
		/// If either node is absent from the map, Length is unchanged.
		/// </summary>
		internal void UpdateLength(Dictionary<string, TGIS_Point> nodePoints, double factor)
		{
			if (nodePoints.TryGetValue(StartNode, out var value) && nodePoints.TryGetValue(EndNode, out var value2))
			{
				double length = TGIS_Utils.GisPoint2Point(value, value2) * factor;
				if (length != Length)
				{
					Length = length;
				}
			}
		}

		/// <summary>
		/// Writes Depth to the shape's Length field and Span to Geom2 through the main form, which
		/// receives the given field list.
		/// </summary>
		internal void WriteToShape(List<PCSWMM.LyrProp.TField> fields)
		{
			Shape.SetField("Length", Depth);
			AppContext.MainForm.SetShapeAttribute(Shape, "Geom2", Span, true, fields, false);
		}
	}

	/// <summary>
	/// Keeps the uid taken at construction and an area that is recomputed only after the geometry
	/// changes.
	/// </summary>
	internal class CellInfo
	{
		private readonly TGIS_Shape shape;

		private readonly long Identifier;

		private double CachedArea;

		internal string GroupName;

		private bool IsDeletable;

		public TGIS_Shape Shape
		{
			get
			{
				return shape;
			}
		}

		public long Uid
		{
			get
			{
				return Identifier;
			}
		}

		internal bool CanDeleteJunction
		{
			get
			{
				return IsDeletable;
			}
			set
			{
				IsDeletable = value;
			}
		}

		/// <summary>
		/// Recomputes and stores the area only when GeometryChanged is set, then calls
		/// NotifyGeometryChanged. Otherwise it returns the stored value.
		/// </summary>
		public double Area
		{
			get
			{
				if (Shape.GeometryChanged)
				{
					CachedArea = Shape.Area();
					ShapeExtensions.NotifyGeometryChanged(Shape);
				}
				return CachedArea;
			}
		}

		/// <summary>
		/// A positive area is stored as given. Zero or a negative value makes the constructor
		/// measure the shape instead.
		/// </summary>
		internal CellInfo(TGIS_Shape cellShape, double area)
		{
			shape = cellShape;
			Identifier = cellShape.Uid;
			if (area > 0.0)
			{
				CachedArea = area;
			}
			else
			{
				CachedArea = cellShape.Area();
			}
		}
	}

	/// <summary>
	/// Only Edges is initialized. Every other field keeps its default until a caller sets it.
	/// </summary>
	internal class MeshCell
	{
		internal long Key;

		internal string Name;

		internal string Label;

		internal TGIS_Point Location;

		internal float[] XCoordinates;

		internal float[] YCoordinates;

		internal List<MeshBuilder.CellEdge> Edges;

		internal bool IsClosed;

		internal Point ScreenPoint;

		internal double Scale;

		internal double Rotation;

		internal double Opacity;

		internal bool IsVisible;

		internal MeshCell()
		{
			Edges = new List<MeshBuilder.CellEdge>();
		}
	}
	internal class CellEdge
	{
		internal double Bearing;

		internal int Index;

		internal bool IsSelected;

		internal string Text;

		internal double X;

		internal double Y;

		internal double Width;

		internal double Height;

		internal CellEdge(string text)
		{
			Text = text;
		}
	}

	/// <summary>
	/// The instance methods are the targets for the static delegate fields. SelectTypeCode ignores
	/// its entity and always returns 8, and SelectShape returns its input unchanged.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly DelegateCache Instance = new DelegateCache();

		public static Func<CellInfo, long> UidSelector;

		public static Func<CellInfo, CellInfo> ShapeSelector;

		public static Action DoNothing;

		public static Func<PyEntity, string> NameSelector;

		public static Func<PyEntity, int> TypeCodeSelector;

		internal long SelectUid(CellInfo cell)
		{
			return cell.Uid;
		}

		internal CellInfo SelectShape(CellInfo cell)
		{
			return cell;
		}

		internal void DoNothing2()
		{
		}

		internal string SelectName(PyEntity entity)
		{
			return entity["Name"].ToString();
		}

		internal int SelectTypeCode(PyEntity entity)
		{
			return 8;
		}
	}

	/// <summary>
	/// Builder must be assigned before WriteLine is called.
	/// </summary>
	private sealed class LogWriter
	{
		public StringBuilder Builder;

		internal void WriteLine(string line)
		{
			Builder.AppendLine(line);
		}
	}

	/// <summary>
	/// Keeps a shape when its area is below MaxArea and, if MinArea is positive, not above MinArea.
	/// Example: with MaxArea 100 and MinArea 50, an area of 40 is kept while 60 and 120 are
	/// dropped. IsMatch and Record reflect the last shape examined.
	/// </summary>
	private sealed class CellBuildState
	{
		public bool IsMatch;

		public double MaxArea;

		public double MinArea;

		public CellInfo Record;

		public string GroupName;

		public List<CellInfo> Results;

		internal void Collect(TGIS_Shape shape)
		{
			double area = shape.Area();
			IsMatch = area < MaxArea;
			if (IsMatch && MinArea > 0.0 && area > MinArea)
			{
				IsMatch = false;
			}
			if (IsMatch)
			{
				Record = new CellInfo(shape, area);
				Record.GroupName = GroupName;
				Results.Add(Record);
			}
		}
	}

	/// <summary>
	/// Uses the same area filter as CellBuildState but adds matches without a group name.
	/// </summary>
	private sealed class AreaRangeCollector
	{
		public bool IsMatch;

		public double MaxArea;

		public double MinArea;

		public List<CellInfo> Results;

		internal void Collect(TGIS_Shape shape)
		{
			double area = shape.Area();
			IsMatch = area < MaxArea;
			if (IsMatch && MinArea > 0.0 && area > MinArea)
			{
				IsMatch = false;
			}
			if (IsMatch)
			{
				Results.Add(new CellInfo(shape, area));
			}
		}
	}

	/// <summary>
	/// Creates a junction at the shape's centroid using the shared id and uid maps and the mesh's
	/// name root, then registers the shape's uid as a special cell. Any change CreateNamedJunction
	/// makes to elevation stays local.
	/// </summary>
	private sealed class BuildContext
	{
		public Dictionary<string, int> JunctionIds;

		public Dictionary<string, long> JunctionUids;

		public MeshBuilder Owner;

		internal string NameCell(TGIS_Shape shape, double elevation)
		{
			string result = Owner.CreateNamedJunction(JunctionIds, JunctionUids, shape.Centroid(), Owner.py2DCreateMesh_0.JunctionNameRoot, ref elevation);
			Owner.py2DCreateMesh_0.AddSpecialCell(shape.Uid);
			return result;
		}
	}

	/// <summary>
	/// All iterations share the Junctions and Conduits lists. Counter is raised through Interlocked
	/// so concurrent iterations do not lose increments.
	/// </summary>
	private sealed class ElevationTaskState
	{
		public int Counter;

		public List<TGIS_ShapePolygon> Polygons;

		public Action<int> ProcessAction;

		public MeshBuilder Owner;

		public List<CellShape> Junctions;

		public List<ConduitLink> Conduits;

		internal void Increment()
		{
			Interlocked.Increment(ref Counter);
		}

		internal void RunParallel()
		{
			// The delegate is created on the first run and reused afterwards. There is one
			// iteration per polygon index.
			Parallel.For(0, Polygons.Count, ProcessAction ?? (ProcessAction = ProcessJunction));
		}

		internal void ProcessJunction(int index)
		{
			Owner.ProcessPolygonConduits(Junctions, Conduits, Polygons[index], Increment);
		}
	}

	/// <summary>
	/// StartPoints and PointLists must each hold at least Count entries, because iteration i reads
	/// entry i of both.
	/// </summary>
	private sealed class GridBuildContext
	{
		public int Counter;

		public int Count;

		public MeshBuilder Owner;

		public int Level;

		public ShapeRing Context;

		public double Tolerance;

		public double MinLength;

		public double MaxLength;

		public TGIS_Point[] StartPoints;

		public List<TGIS_Point>[] PointLists;

		public bool IsClosed;

		public Action<int> ProcessAction;

		internal void Increment()
		{
			Interlocked.Increment(ref Counter);
		}

		internal void RunParallel()
		{
			// Runs TraceCellRow once per index from 0 to Count - 1 in parallel, and every
			// iteration shares Level, Context and the length limits.
			Parallel.For(0, Count, ProcessAction ?? (ProcessAction = ProcessItem));
		}

		internal void ProcessItem(int index)
		{
			Owner.TraceCellRow(index, Level, Context, Tolerance, MinLength, MaxLength, StartPoints[index], PointLists[index], IsClosed, Increment);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct NearestCandidate
	{
		public TGIS_Point Location;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct IndexedValue
	{
		public int Index;

		public double Value;
	}

	/// <summary>
	/// These structs only group values. They have no behaviour of their own.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct PolygonMergeContext
	{
		public List<TGIS_Point>[] PointGroups;

		public TGIS_Shape Shape;

		public TGIS_ShapePolygon Polygon;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct CellBuildState2
	{
		public string Key;

		public object Tag;

		public bool IsEnabled;

		public TGIS_ShapePolygon Polygon;

		public string Prefix;

		public string Suffix;

		public MeshBuilder Owner;

		public bool IsClosed;

		public double Tolerance;

		public TGIS_Shape Shape;

		public int Count;

		public double Distance2;

		public TGIS_Topology Topology;

		public int Limit;

		public bool IsForced;

		public Func<TGIS_Shape, double, string> NameFunc;

		public Dictionary<long, int> UidIndex;

		public int Position;

		public TGIS_LayerVector Layer;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ArcSnapState
	{
		public TGIS_ShapeArc Arc;

		public double Length;
	}
	[StructLayout(LayoutKind.Auto)]
	private struct ImportOptions
	{
		public MeshBuilder Owner;

		public int Mode;

		public FunctionType FunctionKind;

		public FileType Format;

		public FunctionType FallbackFunction;
	}
}

/// <summary>
/// Pairs an id with a map point.
/// </summary>
internal class NodePoint
{
	internal long Id;

	internal TGIS_Point Location;
}
