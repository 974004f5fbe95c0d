using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using TatukGIS.NDK;

namespace PCSWMM
{
	/// <summary>
	/// Base of every object kept in a project list (TBaseProject.Lists): its ID, its list index
	/// (ObjType), its property values (Data) and its notes. It also carries the downstream
	/// connections and the per-start visit marks that the network accumulations (upstream length,
	/// conserved area) walk with PushDownstream.
	/// </summary>
	[Serializable]
	public class TObject : IIdentified
	{
		/// <summary>The object's name, also its key in the project list.</summary>
		public string ID;

		string IIdentified.ID
		{
			get { return ID; }
			set { ID = value; }
		}

		/// <summary>The index of the project list the object belongs to.</summary>
		public int ObjType;

		/// <summary>Property values, one slot for each field of the object's kind.</summary>
		public string[] Data;

		/// <summary>User notes kept apart from the description.</summary>
		public string UserNotes;

		/// <summary>Set when the description changed and Data[3] is not yet refreshed from it.</summary>
		public bool IsChanged;

		/// <summary>Set while a network walk visits the object.</summary>
		public bool Marked;

		private string generalNotes;

		[NonSerialized]
		private List<TObject> downstream;

		[NonSerialized]
		private byte[] visitMarks;

		[NonSerialized]
		private double upLength;

		[NonSerialized]
		private double area;

		[NonSerialized]
		private double imperviousArea;

		/// <summary>
		/// The description. Setting a different text marks the object as changed, so CommitNotes
		/// copies it into Data[3] before the object is written.
		/// </summary>
		public string GeneralNotes
		{
			get { return generalNotes; }
			set
			{
				if (generalNotes != value)
				{
					generalNotes = value;
					IsChanged = true;
				}
			}
		}

		/// <summary>The length accumulated from upstream by AddUpLength.</summary>
		public double UpLength
		{
			get { return upLength; }
		}

		#region Set-up hooks

		// Called by the constructors of the kinds that size their data from their ObjType.

		/// <summary>Sizes and fills Data for the object's kind.</summary>
		protected virtual void InitializeData()
		{
		}

		/// <summary>Sizes and fills the arrays of the object's kind.</summary>
		protected virtual void InitializeArrays()
		{
		}

		/// <summary>Sets the object's initial state.</summary>
		protected virtual void Initialize()
		{
		}

		#endregion

		#region Copies

		// Subclasses name their copy method CreateCopy, Clone or CloneObject; each of the three
		// reaches whichever one the object's class overrides.

		/// <summary>Returns a copy of the object.</summary>
		public virtual TObject CreateCopy()
		{
			if (Overrides(nameof(Clone))) return Clone();
			if (Overrides(nameof(CloneObject))) return CloneObject();
			return CopyFields();
		}

		/// <summary>Returns a copy of the object.</summary>
		public virtual TObject Clone()
		{
			if (Overrides(nameof(CreateCopy))) return CreateCopy();
			if (Overrides(nameof(CloneObject))) return CloneObject();
			return CopyFields();
		}

		/// <summary>Returns a copy of the object.</summary>
		public virtual TObject CloneObject()
		{
			if (Overrides(nameof(CreateCopy))) return CreateCopy();
			if (Overrides(nameof(Clone))) return Clone();
			return CopyFields();
		}

		/// <summary>Returns a copy of the object.</summary>
		public TObject Copy()
		{
			return CreateCopy();
		}

		private bool Overrides(string methodName, params Type[] parameterTypes)
		{
			Type type = GetType();
			if (type == typeof(TObject)) return false;
			string key = type.FullName + "." + methodName + "/" + parameterTypes.Length.ToString();
			return overrideCache.GetOrAdd(key, delegate
			{
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
				return method != null && method.DeclaringType != typeof(TObject);
			});
		}

		private static readonly ConcurrentDictionary<string, bool> overrideCache = new ConcurrentDictionary<string, bool>();

		/// <summary>
		/// A copy with the ID, kind, notes and its own copy of the data; the network state is not
		/// copied.
		/// </summary>
		private TObject CopyFields()
		{
			TObject copy = (TObject)MemberwiseClone();
			if (Data != null) copy.Data = (string[])Data.Clone();
			copy.downstream = null;
			copy.visitMarks = null;
			return copy;
		}

		#endregion

		#region Notes

		/// <summary>Copies the description into Data[3] and clears IsChanged.</summary>
		internal void CommitNotes()
		{
			if (Data != null && Data.Length > 3) Data[3] = GeneralNotes;
			IsChanged = false;
		}

		/// <summary>Refreshes Data[3] after the description was set.</summary>
		internal void OnNotesChanged()
		{
			CommitNotes();
		}

		/// <summary>Removes the description.</summary>
		internal void ClearNotes()
		{
			GeneralNotes = null;
			CommitNotes();
		}

		/// <summary>The name shown for the object in note lists.</summary>
		internal virtual string GetDisplayName()
		{
			return ID;
		}

		/// <summary>Lists that hold the object (item grids) show its ID.</summary>
		public override string ToString()
		{
			return ID;
		}

		#endregion

		#region Map shape

		/// <summary>The object's shape on the map, for objects that have one.</summary>
		internal virtual TGIS_Shape GetShape()
		{
			if (Overrides(nameof(GetLinkShape))) return GetLinkShape();
			return null;
		}

		/// <summary>The link's shape on the map.</summary>
		internal virtual TGIS_Shape GetLinkShape()
		{
			if (Overrides(nameof(GetShape))) return GetShape();
			return null;
		}

		/// <summary>The object's shape on the map, for objects that have one.</summary>
		internal TGIS_Shape GetMapShape()
		{
			return GetShape();
		}

		/// <summary>Takes state from the same object of another project (see TEntity.CopyFrom).</summary>
		internal void CopyStateFrom(TEntity source)
		{
			(this as TEntity)?.CopyFrom(source);
		}

		// Writing the object to its shape: links, nodes and subcatchments override the writing of
		// the geometry and of the fields under different names; each name reaches the override.

		/// <summary>Writes the object's geometry and drawing to its shape.</summary>
		internal virtual void FillShape(TGIS_Shape shape)
		{
			if (Overrides(nameof(WriteToShape), typeof(TGIS_Shape))) WriteToShape(shape);
		}

		/// <summary>Writes the object's geometry and drawing to its shape.</summary>
		internal virtual void WriteToShape(TGIS_Shape shape)
		{
			if (Overrides(nameof(FillShape), typeof(TGIS_Shape))) FillShape(shape);
		}

		/// <summary>Writes the object's values to the fields of its shape (all fields when null).</summary>
		internal virtual void WriteToShape(TGIS_Shape shape, List<LyrProp.TField> fields)
		{
			if (Overrides(nameof(WriteShapeFields), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) WriteShapeFields(shape, fields);
			else if (Overrides(nameof(ReadShape), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) ReadShape(shape, fields);
		}

		/// <summary>Writes the object's values to the fields of its shape (all fields when null).</summary>
		internal virtual void WriteShapeFields(TGIS_Shape shape, List<LyrProp.TField> fields)
		{
			if (Overrides(nameof(WriteToShape), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) WriteToShape(shape, fields);
			else if (Overrides(nameof(ReadShape), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) ReadShape(shape, fields);
		}

		/// <summary>Writes the object's values to the fields of its shape (all fields when null).</summary>
		internal virtual void ReadShape(TGIS_Shape shape, List<LyrProp.TField> fields)
		{
			if (Overrides(nameof(WriteToShape), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) WriteToShape(shape, fields);
			else if (Overrides(nameof(WriteShapeFields), typeof(TGIS_Shape), typeof(List<LyrProp.TField>))) WriteShapeFields(shape, fields);
		}

		// The vertex hooks of the map objects: nodes, links and subcatchments override them under
		// different names (get the vertices, set them, save them to the shape); each name reaches
		// whichever one the object's class overrides.

		/// <summary>The object's vertices, packed by PackVertices.</summary>
		internal virtual object GetVertexState()
		{
			if (Overrides(nameof(GetShapePoints))) return GetShapePoints();
			return null;
		}

		/// <summary>The object's vertices, packed by PackVertices.</summary>
		internal virtual object GetShapePoints()
		{
			if (Overrides(nameof(GetVertexState))) return GetVertexState();
			return null;
		}

		/// <summary>Sets the object's vertices from a value packed as by PackVertices.</summary>
		internal virtual void RestoreVertices(object state)
		{
			if (Overrides(nameof(SetVertices), typeof(object))) SetVertices(state);
			else if (Overrides(nameof(LoadGeometry), typeof(object))) LoadGeometry(state);
		}

		/// <summary>Sets the object's vertices from a value packed as by PackVertices.</summary>
		internal virtual void LoadGeometry(object state)
		{
			if (Overrides(nameof(SetVertices), typeof(object))) SetVertices(state);
			else if (Overrides(nameof(RestoreVertices), typeof(object))) RestoreVertices(state);
		}

		/// <summary>Sets the object's vertices from a value packed as by PackVertices.</summary>
		internal virtual void SetVertices(object value)
		{
			if (Overrides(nameof(LoadGeometry), typeof(object))) LoadGeometry(value);
			else if (Overrides(nameof(RestoreVertices), typeof(object))) RestoreVertices(value);
		}

		/// <summary>Brings the object's shape up to date with its vertices.</summary>
		internal virtual void SaveShape()
		{
			if (Overrides(nameof(Realign))) Realign();
			else if (Overrides(nameof(RefreshFromShape))) RefreshFromShape();
		}

		/// <summary>Brings the object's shape up to date with its vertices.</summary>
		internal virtual void Realign()
		{
			if (Overrides(nameof(SaveShape))) SaveShape();
			else if (Overrides(nameof(RefreshFromShape))) RefreshFromShape();
		}

		/// <summary>Brings the object's shape up to date with its vertices.</summary>
		internal virtual void RefreshFromShape()
		{
			if (Overrides(nameof(SaveShape))) SaveShape();
			else if (Overrides(nameof(Realign))) Realign();
		}

		/// <summary>
		/// Packs rings of vertices as map points: one list of points for a single ring, a list of
		/// such lists otherwise. The points are copies.
		/// </summary>
		internal object PackVertices(List<List<Vertex>> rings)
		{
			if (rings == null) return null;
			List<List<TGIS_Point>> packed = new List<List<TGIS_Point>>();
			foreach (List<Vertex> ring in rings)
			{
				List<TGIS_Point> points = new List<TGIS_Point>();
				if (ring != null)
				{
					foreach (Vertex vertex in ring) points.Add(new TGIS_Point(vertex.X, vertex.Y));
				}
				packed.Add(points);
			}
			if (packed.Count == 1) return packed[0];
			return packed;
		}

		/// <summary>Packs rings of vertices (see PackVertices).</summary>
		internal object PackVertexLists(List<List<Vertex>> rings)
		{
			return PackVertices(rings);
		}

		/// <summary>Packs rings of vertices (see PackVertices).</summary>
		internal object CloneVertices(List<List<Vertex>> rings)
		{
			return PackVertices(rings);
		}

		/// <summary>
		/// Unpacks rings of vertices from map points or vertices, one list of them for a single
		/// ring or a list of such lists; null for anything else.
		/// </summary>
		internal List<List<Vertex>> UnpackVertices(object state)
		{
			System.Collections.IEnumerable items = state as System.Collections.IEnumerable;
			if (items == null || state is string) return null;
			List<List<Vertex>> rings = new List<List<Vertex>>();
			List<Vertex> single = new List<Vertex>();
			foreach (object item in items)
			{
				if (item is TGIS_Point point) single.Add(new Vertex(point.X, point.Y));
				else if (item is Vertex vertex) single.Add(vertex);
				else
				{
					List<List<Vertex>> inner = UnpackVertices(item);
					if (inner == null) return null;
					rings.AddRange(inner);
				}
			}
			if (single.Count > 0) rings.Insert(0, single);
			return rings;
		}

		/// <summary>Unpacks rings of vertices (see UnpackVertices).</summary>
		internal List<List<Vertex>> UnpackVertexLists(object state)
		{
			return UnpackVertices(state);
		}

		/// <summary>Unpacks rings of vertices (see UnpackVertices).</summary>
		internal List<List<Vertex>> ToVertexList(object state)
		{
			return UnpackVertices(state);
		}

		#endregion

		#region Network walks

		/// <summary>Adds a downstream connection that PushDownstream follows.</summary>
		internal void ConnectTo(TObject target)
		{
			if (target == null) return;
			if (downstream == null) downstream = new List<TObject>();
			if (!downstream.Contains(target)) downstream.Add(target);
		}

		/// <summary>Adds a downstream connection that PushDownstream follows.</summary>
		internal void AddDownstream(TObject target)
		{
			ConnectTo(target);
		}

		/// <summary>Adds a downstream connection that PushDownstream follows.</summary>
		internal void UpdateNode(TObject target)
		{
			ConnectTo(target);
		}

		/// <summary>
		/// First pass before a walk: clears the connections, the marks and the accumulated
		/// values.
		/// </summary>
		internal void ResetWalkState()
		{
			downstream?.Clear();
			visitMarks = null;
			upLength = 0;
			area = 0;
			imperviousArea = 0;
		}

		/// <summary>
		/// Second pass before a walk, once every object had ResetWalkState: the object connects itself
		/// to what lies downstream of it. Links, nodes and subcatchments override it under the
		/// names ConnectToNodes, RemoveOutletLinks and RelinkNodes.
		/// </summary>
		internal virtual void ConnectDownstream()
		{
			if (Overrides(nameof(ConnectToNodes))) ConnectToNodes();
			else if (Overrides(nameof(RemoveOutletLinks))) RemoveOutletLinks();
			else if (Overrides(nameof(RelinkNodes))) RelinkNodes();
		}

		/// <summary>Connects a link to its downstream node.</summary>
		internal virtual void ConnectToNodes()
		{
		}

		/// <summary>Connects a node to the links that leave it.</summary>
		internal virtual void RemoveOutletLinks()
		{
		}

		/// <summary>Connects a subcatchment to its outlet.</summary>
		internal virtual void RelinkNodes()
		{
		}

		/// <summary>Releases the walk state once the results were read.</summary>
		internal void ReleaseVisitMarks()
		{
			visitMarks = null;
		}

		/// <summary>Pushes the objects directly downstream on the stack.</summary>
		internal void PushDownstream(Stack<TObject> stack, bool includeMarked)
		{
			if (downstream == null) return;
			foreach (TObject item in downstream)
			{
				if (includeMarked || !item.Marked) stack.Push(item);
			}
		}

		/// <summary>Makes room for one visit bit for each start, in chunks of eight.</summary>
		internal void EnsureVisitMarks(int chunkCount)
		{
			lock (this)
			{
				if (visitMarks == null || visitMarks.Length < chunkCount)
				{
					byte[] marks = new byte[chunkCount];
					visitMarks?.CopyTo(marks, 0);
					visitMarks = marks;
				}
			}
		}

		/// <summary>True when the start with this chunk and bit already visited the object.</summary>
		internal bool IsVisited(int chunk, int bit)
		{
			lock (this)
			{
				return visitMarks != null && chunk < visitMarks.Length && (visitMarks[chunk] & (1 << bit)) != 0;
			}
		}

		/// <summary>Records the visit of the start with this chunk and bit.</summary>
		internal void MarkVisited(int chunk, int bit)
		{
			lock (this)
			{
				if (visitMarks == null || chunk >= visitMarks.Length) EnsureVisitMarks(chunk + 1);
				visitMarks[chunk] |= (byte)(1 << bit);
			}
		}

		/// <summary>Adds a length that reaches the object from upstream.</summary>
		internal void AddUpLength(double length)
		{
			lock (this)
			{
				upLength += length;
			}
		}

		/// <summary>Adds a subcatchment's area and impervious area that drain through the object.</summary>
		internal void AddDrainageArea(SubcatchmentArea subcatchment)
		{
			lock (this)
			{
				area += subcatchment.area;
				imperviousArea += subcatchment.imperviousArea;
			}
		}

		/// <summary>The area and impervious area accumulated by AddDrainageArea.</summary>
		internal void GetDrainageArea(out double totalArea, out double totalImperviousArea)
		{
			lock (this)
			{
				totalArea = area;
				totalImperviousArea = imperviousArea;
			}
		}

		#endregion
	}
}
