// Stand-in for the TatukGIS engine (TatukGIS.NDK): layers. A vector layer keeps the shapes that
// are added to it, with their attribute fields, and answers searches, selections and enumerations
// from them; pixel layers keep their extent and cells. Shapefiles are read and written by
// NetTopologySuite (LayerSHP.cs), KML/KMZ, DXF and MapInfo files by plain code (LayerFormats.cs),
// XYZ text files are read as points; other files, databases and
// web services are plain: a source that can't be read leaves an empty layer. Only what the
// program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using TatukGIS.RTL;

namespace TatukGIS.NDK
{
	/// <summary>
	/// Vector layers keep shapes in a list and a map by uid. A new shape gets the first free uid
	/// above GetLastUid, and adding, deleting or changing one marks the layer modified and its
	/// extent stale, to be recomputed from live shapes on the next read. Fields match by
	/// case-insensitive name; deleted ones stay listed, so adding the name again revives them.
	/// Searches (Loop, FindFirst and FindNext, imports) first collect into a list the shapes
	/// passing the extent, a DE-9IM relation and a query of comparisons joined by OR and AND, and a
	/// query the parser can't read matches all. Open runs setUp once until ReOpen.
	/// </summary>
	public delegate void TGIS_ShapeFieldChangeEvent(object sender, TGIS_ShapeFieldChangeEventArgs e);

	public class TGIS_Object
	{
	}

	public class TGIS_BaseObjectDisposable : TGIS_Object, IDisposable
	{
		public virtual void Dispose()
		{
		}
	}

	public class TGIS_ObjectDisposable : TGIS_BaseObjectDisposable
	{
	}

	public class TGIS_FieldInfo
	{
		public string Name { get; set; } = string.Empty;
		public string NewName { get; set; } = string.Empty;
		public string ExportName { get; set; } = string.Empty;
		public TGIS_FieldType FieldType { get; set; }
		public int Width { get; set; }
		public int NewWidth { get; set; }
		public int Decimal { get; set; }
		public int NewDecimal { get; set; }
		public bool Deleted { get; set; }
		public bool Hidden { get; set; }
		public bool ReadOnly { get; set; }
		public bool Saved { get; set; }
		public bool Temporary { get; set; }
		public bool IsUID { get; set; }
	}

	public class TGIS_FieldInfoList : List<TGIS_FieldInfo>
	{
		public TGIS_FieldInfo get_Items(int index)
		{
			return this[index];
		}
	}

	/// <summary>A list of field values by field index.</summary>
	public class TGIS_FieldList : TGIS_ObjectDisposable
	{
		private readonly Dictionary<int, object> items = new Dictionary<int, object>();

		public object this[int index]
		{
			get { return get_Items(index); }
			set { set_Items(index, value); }
		}

		public int Count => items.Count;

		public void Add(int index, object value)
		{
			items[index] = value;
		}

		public object get_Items(int index)
		{
			object value;
			return items.TryGetValue(index, out value) ? value : null;
		}

		public void set_Items(int index, object value)
		{
			items[index] = value;
		}

		public void CopyTo(TGIS_FieldList target)
		{
			foreach (KeyValuePair<int, object> pair in items)
			{
				target.items[pair.Key] = pair.Value;
			}
		}
	}

	public class TGIS_LayerInfo
	{
		public string Name { get; set; } = string.Empty;
		public string Caption { get; set; } = string.Empty;
		public int LayerType { get; set; }

		public TGIS_LayerInfo()
		{
		}

		public TGIS_LayerInfo(string name, int layerType)
		{
			Name = name;
			Caption = name;
			LayerType = layerType;
		}
	}

	public class TGIS_LayerAbstract : TGIS_ObjectDisposable
	{
		public string Name { get; set; } = string.Empty;
		private string caption;

		public string Caption
		{
			get { return string.IsNullOrEmpty(caption) ? Name : caption; }
			set { caption = value; }
		}

		public bool Active { get; set; } = true;
		public int ZOrder { get; set; }
	}

	public class TGIS_Layer : TGIS_LayerAbstract
	{
		private TGIS_Extent extent = TGIS_Utils.GisNoWorld();
		internal IGIS_Viewer viewer;

		public TGIS_Layer()
		{
			ParamsList = new TGIS_ParamsList(CreateSection);
		}

		internal virtual TGIS_ParamsSection CreateSection()
		{
			return new TGIS_ParamsSectionVector();
		}

		public string Path { get; set; } = string.Empty;
		public TGIS_CSCoordinateSystem CS { get; set; } = TGIS_CSFactory.ByEPSG(0);
		public bool CachedPaint { get; set; }
		public TStrings CustomData { get; } = new TStringList();
		public string FileInfo => FFileInfo;
		protected string FFileInfo = string.Empty;
		protected bool FIsModified;
		protected bool FIsReadOnly;
		protected int FSubType;
		protected bool FIsOpened;
		public bool IsReadOnly => FIsReadOnly;
		public TGIS_ParamsList ParamsList { get; }
		public TGIS_LayerAbstract ParentLayer { get; internal set; }
		public TList<TGIS_Layer> SubLayers { get; } = new TList<TGIS_Layer>();
		public int TagInternal { get; set; }
		public int Transparency { get; set; } = 100;
		public object UserObject { get; set; }
		public string ConfigName { get; set; } = string.Empty;
		public bool UseConfig { get; set; }
		public TGIS_Transform Transform { get; set; }
		public TGIS_RendererAbstract Renderer => viewer?.Renderer;
		public TGIS_LayerStatistics Statistics { get; } = new TGIS_LayerStatistics();
		public bool Basemap { get; set; }

		public TGIS_ViewerRef Viewer => new TGIS_ViewerRef(viewer);

		public TGIS_ParamsSection Params
		{
			get { return ParamsList.Current; }
			set { ParamsList.Current = value; }
		}

		public virtual TGIS_Extent Extent
		{
			get { return extent; }
			set { extent = value; }
		}

		public TGIS_Extent ProjectedExtent
		{
			get { return Extent; }
			set { Extent = value; }
		}

		public void Lock()
		{
		}

		public void Unlock()
		{
		}

		public void ClearModified()
		{
			FIsModified = false;
		}

		public virtual void ReOpen()
		{
			FIsOpened = false;
			Open();
		}

		public virtual bool IsPixel()
		{
			return false;
		}

		/// <summary>Opens the layer once (setUp); later calls do nothing until ReOpen.</summary>
		public void Open()
		{
			if (FIsOpened)
			{
				return;
			}
			FIsOpened = true;
			// A vector layer given only a file takes the file's name, as an opened file layer does.
			if (this is TGIS_LayerVector && string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Path))
			{
				Name = System.IO.Path.GetFileNameWithoutExtension(Path);
			}
			setUp();
			AfterSetUp();
		}

		protected virtual void setUp()
		{
		}

		internal virtual void AfterSetUp()
		{
		}

		public virtual void RecalcExtent()
		{
		}

		public virtual void Draw()
		{
		}

		public virtual bool MustSave()
		{
			return FIsModified;
		}

		public virtual bool MustCalculateStatistics()
		{
			return false;
		}

		public virtual void SaveData()
		{
			FIsModified = false;
		}

		public virtual void SaveAll()
		{
			SaveData();
		}

		public virtual void RevertAll()
		{
			FIsModified = false;
		}

		public virtual void ReadConfig()
		{
		}

		public virtual void RereadConfig()
		{
		}

		public virtual void WriteConfig()
		{
		}

		/// <summary>Deletes a shape by uid (vector layers).</summary>
		public virtual void Delete(long uid)
		{
		}
	}

	public class TGIS_LayerStatistics
	{
		public void Calculate()
		{
		}
	}

	public class TGIS_ShapeFieldChangeEventArgs : EventArgs
	{
		public TGIS_ShapeFieldChangeEventArgs(TGIS_Shape shape, int id)
		{
			Shape = shape;
			Id = id;
		}

		public TGIS_Shape Shape { get; }
		public int Id { get; }
	}

	public class TGIS_LayerEventArgs : EventArgs
	{
		public TGIS_LayerEventArgs(TGIS_Layer layer)
		{
			Layer = layer;
		}

		public TGIS_Layer Layer { get; }
	}

	public class TGIS_ShapeEventArgs : EventArgs
	{
		public TGIS_ShapeEventArgs(TGIS_Shape shape)
		{
			Shape = shape;
		}

		public TGIS_Shape Shape { get; }
	}

	/// <summary>The cursor of a user-defined layer's enumeration.</summary>
	public class TGIS_LayerVectorCursor
	{
		public TGIS_Shape currShape;
		public long currUid;
		public bool isEof;
	}

	public class TGIS_LayerVector : TGIS_Layer
	{
		internal readonly TGIS_ShapeList items = new TGIS_ShapeList();
		private readonly Dictionary<long, TGIS_Shape> byUid = new Dictionary<long, TGIS_Shape>();
		internal readonly TGIS_SelectedShapeList selected = new TGIS_SelectedShapeList();
		private readonly TGIS_FieldInfoList fields = new TGIS_FieldInfoList();
		protected long lastUid;
		protected bool FUseRTree;
		private bool extentKnown;
		private TGIS_LayerVectorEnumerator findCursor;

		public TGIS_ShapeType DefaultShapeType { get; set; } = TGIS_ShapeType.Unknown;
		public virtual TGIS_ShapeType SupportedShapes { get; set; } = TGIS_ShapeType.Point | TGIS_ShapeType.MultiPoint | TGIS_ShapeType.Arc | TGIS_ShapeType.Polygon | TGIS_ShapeType.MultiPatch;
		public TGIS_DimensionType DefaultDimension { get; set; } = TGIS_DimensionType.XY;
		public TGIS_DimensionType SupportedDimensions { get; set; } = TGIS_DimensionType.XYZM;
		public bool IgnoreShapeParams { get; set; }
		public bool UseRTree { get { return FUseRTree; } set { FUseRTree = value; } }
		public bool IsTopmost { get; set; }
		public TGIS_FieldInfoList Fields => fields;
		public TGIS_ShapeList Items => items;
		public TGIS_SelectedShapeList SelectedList => selected;

		public new TGIS_ParamsSectionVector Params
		{
			get { return (TGIS_ParamsSectionVector)ParamsList.Current; }
			set { ParamsList.Current = value; }
		}

		public event TGIS_LayerEvent PaintLayerEvent;
		public event TGIS_ShapeEvent PaintShapeEvent;
		public event TGIS_ShapeFieldChangeEvent ShapeFieldChangeEvent;

		public override TGIS_Extent Extent
		{
			get
			{
				if (!extentKnown)
				{
					RecalcExtent();
				}
				return base.Extent;
			}
			set
			{
				base.Extent = value;
				extentKnown = true;
			}
		}

		public override void RecalcExtent()
		{
			TGIS_Extent e = TGIS_Utils.GisNoWorld();
			foreach (TGIS_Shape shape in items)
			{
				if (!shape.IsDeleted && shape.GetNumPoints() > 0)
				{
					e = TGIS_Utils.GisMaxExtent(e, shape.Extent);
				}
			}
			base.Extent = e;
			extentKnown = true;
		}

		internal void ShapeChanged(TGIS_Shape shape)
		{
			extentKnown = false;
			FIsModified = true;
		}

		internal void RaiseShapeFieldChange(TGIS_Shape shape, string name)
		{
			FIsModified = true;
			ShapeFieldChangeEvent?.Invoke(this, new TGIS_ShapeFieldChangeEventArgs(shape, FindField(name)));
		}

		// ---- fields ----

		public virtual void AddField(string name, TGIS_FieldType type, int width, int decimals)
		{
			int index = FindFieldInternal(name);
			if (index >= 0)
			{
				TGIS_FieldInfo old = fields[index];
				if (!old.Deleted)
				{
					return;
				}
				old.Deleted = false;
				old.FieldType = type;
				old.Width = width;
				old.Decimal = decimals;
				return;
			}
			fields.Add(new TGIS_FieldInfo { Name = name, NewName = name, ExportName = name, FieldType = type, Width = width, NewWidth = width, Decimal = decimals, NewDecimal = decimals });
			FIsModified = true;
		}

		public void DeleteField(string name)
		{
			int index = FindFieldInternal(name);
			if (index >= 0)
			{
				fields[index].Deleted = true;
				FIsModified = true;
			}
		}

		public void RenameField(string name, string newName, int width, int decimals)
		{
			int index = FindFieldInternal(name);
			if (index < 0)
			{
				return;
			}
			TGIS_FieldInfo info = fields[index];
			foreach (TGIS_Shape shape in items)
			{
				object value;
				if (!string.Equals(name, newName, StringComparison.OrdinalIgnoreCase) && shape.values.TryGetValue(name, out value))
				{
					shape.values.Remove(name);
					shape.values[newName] = value;
				}
			}
			info.Name = newName;
			info.NewName = newName;
			info.Width = width;
			info.NewWidth = width;
			info.Decimal = decimals;
			info.NewDecimal = decimals;
			FIsModified = true;
		}

		/// <summary>Index of a field that is not deleted, or -1.</summary>
		public virtual int FindField(string name)
		{
			int index = FindFieldInternal(name);
			return index >= 0 && !fields[index].Deleted ? index : -1;
		}

		/// <summary>Index of a field by name, deleted ones too, or -1.</summary>
		public int FindFieldInternal(string name)
		{
			for (int i = 0; i < fields.Count; i++)
			{
				if (string.Equals(fields[i].Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		public TGIS_FieldInfo FieldInfo(int index)
		{
			return fields[index];
		}

		public void ImportStructure(TGIS_LayerVector source)
		{
			if (source == null)
			{
				return;
			}
			foreach (TGIS_FieldInfo info in source.Fields)
			{
				if (!info.Deleted)
				{
					AddField(info.Name, info.FieldType, info.Width, info.Decimal);
				}
			}
		}

		public void PrepareExportFieldNames(int maxLength, bool upper, bool unique)
		{
			foreach (TGIS_FieldInfo info in fields)
			{
				string name = info.NewName ?? info.Name;
				if (maxLength > 0 && name.Length > maxLength)
				{
					name = name.Substring(0, maxLength);
				}
				info.ExportName = upper ? name.ToUpperInvariant() : name;
			}
		}

		// ---- shapes ----

		public virtual long GetLastUid()
		{
			return lastUid;
		}

		/// <summary>Adds a shape under a new uid: one past GetLastUid (an override of GetLastUid that
		/// advances the counter itself keeps it; otherwise the counter moves to the new uid).</summary>
		private TGIS_Shape Attach(TGIS_Shape shape)
		{
			long before = lastUid;
			long uid = GetLastUid() + 1;
			while (byUid.ContainsKey(uid))
			{
				uid++;
			}
			if (lastUid == before)
			{
				lastUid = uid;
			}
			shape.uid = uid;
			shape.layer = this;
			items.Add(shape);
			byUid[shape.uid] = shape;
			extentKnown = false;
			FIsModified = true;
			return shape;
		}

		public TGIS_Shape CreateShape(TGIS_ShapeType type)
		{
			return CreateShape(type, DefaultDimension);
		}

		public TGIS_Shape CreateShape(TGIS_ShapeType type, TGIS_DimensionType dimension)
		{
			TGIS_Shape shape = TGIS_Shape.Make(type);
			shape.Dimension = dimension;
			return Attach(shape);
		}

		/// <summary>Adds a copy of the shape (geometry and fields) and returns the copy.</summary>
		public TGIS_Shape AddShape(TGIS_Shape shape)
		{
			if (shape == null)
			{
				return null;
			}
			return Attach(shape.CloneAs(shape.ShapeType));
		}

		public TGIS_Shape AddShape(TGIS_Shape shape, bool copyFields)
		{
			if (shape == null)
			{
				return null;
			}
			TGIS_Shape copy = shape.CloneAs(shape.ShapeType);
			if (!copyFields)
			{
				copy.values.Clear();
			}
			return Attach(copy);
		}

		public TGIS_Shape GetShape(long uid)
		{
			TGIS_Shape shape;
			return byUid.TryGetValue(uid, out shape) && !shape.IsDeleted ? shape : null;
		}

		public override void Delete(long uid)
		{
			TGIS_Shape shape;
			if (!byUid.TryGetValue(uid, out shape))
			{
				return;
			}
			shape.IsSelected = false;
			shape.IsDeleted = true;
			byUid.Remove(uid);
			items.Remove(shape);
			extentKnown = false;
			FIsModified = true;
		}

		public void InvalidateSelection()
		{
		}

		public void DeselectAll()
		{
			foreach (long uid in selected.ToArray())
			{
				TGIS_Shape shape = GetShape(uid);
				if (shape != null)
				{
					shape.IsSelected = false;
				}
			}
			selected.Clear();
		}

		public void Clear()
		{
			items.Clear();
			byUid.Clear();
			selected.Clear();
			extentKnown = false;
		}

		public override void RevertAll()
		{
			base.RevertAll();
		}

		// ---- searches ----

		public TGIS_LayerVectorEnumerator Loop()
		{
			return Loop(TGIS_Utils.GisWholeWorld(), string.Empty, null, string.Empty, false);
		}

		public TGIS_LayerVectorEnumerator Loop(TGIS_Extent extent)
		{
			return Loop(extent, string.Empty, null, string.Empty, false);
		}

		public TGIS_LayerVectorEnumerator Loop(TGIS_Extent extent, string query)
		{
			return Loop(extent, query, null, string.Empty, false);
		}

		public TGIS_LayerVectorEnumerator Loop(TGIS_Extent extent, string query, TGIS_Shape shape, string de9im)
		{
			return Loop(extent, query, shape, de9im, false);
		}

		public TGIS_LayerVectorEnumerator Loop(TGIS_Extent extent, string query, TGIS_Shape shape, string de9im, bool skipDeleted)
		{
			List<TGIS_Shape> found = new List<TGIS_Shape>();
			TGIS_Query parsed = TGIS_Query.Parse(query);
			foreach (TGIS_Shape item in items.ToArray())
			{
				if (item.IsDeleted)
				{
					continue;
				}
				if (item.GetNumPoints() > 0 && !TGIS_Utils.GisIsCommonExtent(extent, item.Extent))
				{
					continue;
				}
				if (shape != null && !TGIS_Relate.Matches(item, shape, de9im))
				{
					continue;
				}
				if (!parsed.Matches(item))
				{
					continue;
				}
				found.Add(item);
			}
			return new TGIS_LayerVectorEnumerator(found);
		}

		public TGIS_Shape FindFirst()
		{
			return FindFirst(TGIS_Utils.GisWholeWorld(), string.Empty, null, string.Empty, false);
		}

		public TGIS_Shape FindFirst(TGIS_Extent extent)
		{
			return FindFirst(extent, string.Empty, null, string.Empty, false);
		}

		public TGIS_Shape FindFirst(TGIS_Extent extent, string query)
		{
			return FindFirst(extent, query, null, string.Empty, false);
		}

		public TGIS_Shape FindFirst(TGIS_Extent extent, string query, TGIS_Shape shape, string de9im)
		{
			return FindFirst(extent, query, shape, de9im, false);
		}

		public TGIS_Shape FindFirst(TGIS_Extent extent, string query, TGIS_Shape shape, string de9im, bool skipDeleted)
		{
			findCursor = Loop(extent, query, shape, de9im, skipDeleted);
			return FindNext();
		}

		public TGIS_Shape FindNext()
		{
			if (findCursor != null && findCursor.MoveNext())
			{
				return findCursor.GetCurrent();
			}
			findCursor = null;
			return null;
		}

		/// <summary>The shape nearest to the point within the precision, or null.</summary>
		public TGIS_Shape Locate(TGIS_Point point, double precision)
		{
			return Locate(point, precision, false);
		}

		public TGIS_Shape Locate(TGIS_Point point, double precision, bool visibleOnly)
		{
			double distance = 0;
			int part = 0;
			TGIS_Point projection = point;
			return LocateEx(point, precision, -1, ref distance, ref part, ref projection);
		}

		public TGIS_Shape LocateEx(TGIS_Point point, double precision, long uid, ref double distance, ref int part, ref TGIS_Point projection)
		{
			TGIS_Shape best = null;
			double bestDistance = double.MaxValue;
			foreach (TGIS_Shape shape in items)
			{
				if (shape.IsDeleted || (uid >= 0 && shape.Uid != uid))
				{
					continue;
				}
				double d = shape.Distance(point, precision);
				if (d <= precision && d < bestDistance)
				{
					bestDistance = d;
					best = shape;
				}
			}
			if (best != null)
			{
				distance = bestDistance;
				double ignored = 0;
				projection = best.GetSnapPoint(point, precision, ref ignored);
			}
			return best;
		}

		// ---- import and export (kept in memory) ----

		public void ImportLayer(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, bool truncated)
		{
			ImportLayerEx(source, extent, type, scope, null, string.Empty, truncated);
		}

		public virtual void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			if (source == null)
			{
				return;
			}
			ImportStructure(source);
			foreach (TGIS_Shape item in source.Loop(extent, scope, shape, de9im, false).ToList())
			{
				if (type == TGIS_ShapeType.Unknown || item.ShapeType == type)
				{
					AddShape(item);
				}
			}
			RecalcExtent();
		}

		public void ExportLayer(TGIS_LayerVector target, TGIS_Extent extent, TGIS_ShapeType type, string scope, bool truncated)
		{
			if (target != null)
			{
				target.ImportLayer(this, extent, type, scope, truncated);
			}
		}

		protected void RaisePaintLayer()
		{
			PaintLayerEvent?.Invoke(this, new TGIS_LayerEventArgs(this));
		}

		protected void RaisePaintShape(TGIS_Shape shape)
		{
			PaintShapeEvent?.Invoke(this, new TGIS_ShapeEventArgs(shape));
		}
	}

	/// <summary>Enumeration over the shapes a search found (GetEnumerator returns itself).</summary>
	public class TGIS_LayerVectorEnumerator : System.Collections.IEnumerator, IEnumerable<TGIS_Shape>, IEnumerator<TGIS_Shape>
	{
		private readonly List<TGIS_Shape> shapes;
		private int index = -1;

		internal TGIS_LayerVectorEnumerator(List<TGIS_Shape> shapes)
		{
			this.shapes = shapes;
		}

		public TGIS_Shape Current => index >= 0 && index < shapes.Count ? shapes[index] : null;

		object System.Collections.IEnumerator.Current => Current;

		public TGIS_Shape GetCurrent()
		{
			return Current;
		}

		public bool MoveNext()
		{
			index++;
			return index < shapes.Count;
		}

		public void Reset()
		{
			index = -1;
		}

		public void Dispose()
		{
		}

		public TGIS_LayerVectorEnumerator GetEnumerator()
		{
			return this;
		}

		IEnumerator<TGIS_Shape> IEnumerable<TGIS_Shape>.GetEnumerator()
		{
			return this;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}

		internal List<TGIS_Shape> ToList()
		{
			return new List<TGIS_Shape>(shapes);
		}
	}

	/// <summary>Shape against shape tests named by a DE-9IM pattern (approximate).</summary>
	internal static class TGIS_Relate
	{
		internal static bool Matches(TGIS_Shape item, TGIS_Shape shape, string de9im)
		{
			TGIS_Topology topology = new TGIS_Topology();
			string pattern = de9im ?? string.Empty;
			if (pattern == TGIS_Utils.GIS_RELATE_CONTAINS())
			{
				return topology.Contains(shape, item);
			}
			if (pattern == TGIS_Utils.GIS_RELATE_DISJOINT())
			{
				return topology.Disjoint(item, shape);
			}
			if (pattern == TGIS_Utils.GIS_RELATE_EQUALITY())
			{
				return topology.Equality(item, shape);
			}
			if (pattern.StartsWith("F", StringComparison.Ordinal))
			{
				return topology.Touch(item, shape);
			}
			return TGIS_Utils.GisIsCommonExtent(item.Extent, shape.Extent) && (item.Distance2Shape(shape) <= topology.Tolerance || shape.Contains(item) || item.Contains(shape));
		}
	}

	/// <summary>A simple attribute query: comparisons joined by AND / OR (AND binds first).</summary>
	internal class TGIS_Query
	{
		private readonly List<List<string[]>> alternatives = new List<List<string[]>>();
		private bool matchAll;

		internal static TGIS_Query Parse(string text)
		{
			TGIS_Query query = new TGIS_Query();
			if (string.IsNullOrWhiteSpace(text))
			{
				query.matchAll = true;
				return query;
			}
			string clean = text.Replace("(", " ").Replace(")", " ");
			foreach (string alternative in System.Text.RegularExpressions.Regex.Split(clean, @"\s+OR\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
			{
				List<string[]> terms = new List<string[]>();
				foreach (string term in System.Text.RegularExpressions.Regex.Split(alternative, @"\s+AND\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
				{
					System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(term.Trim(), @"^\[?([^\s=<>!\]]+)\]?\s*(<>|!=|<=|>=|=|<|>|\s+LIKE\s+|\s+IS\s+NOT\s+NULL|\s+IS\s+NULL)\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					if (!m.Success)
					{
						query.matchAll = true;
						return query;
					}
					string value = m.Groups[3].Value.Trim();
					if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
					{
						value = value.Substring(1, value.Length - 2);
					}
					terms.Add(new[] { m.Groups[1].Value, m.Groups[2].Value.Trim().ToUpperInvariant(), value });
				}
				query.alternatives.Add(terms);
			}
			return query;
		}

		internal bool Matches(TGIS_Shape shape)
		{
			if (matchAll)
			{
				return true;
			}
			foreach (List<string[]> terms in alternatives)
			{
				bool all = true;
				foreach (string[] term in terms)
				{
					if (!Test(shape, term))
					{
						all = false;
						break;
					}
				}
				if (all)
				{
					return true;
				}
			}
			return false;
		}

		private static bool Test(TGIS_Shape shape, string[] term)
		{
			object value = string.Equals(term[0], "UID", StringComparison.OrdinalIgnoreCase) ? shape.Uid : shape.GetField(term[0]);
			string op = System.Text.RegularExpressions.Regex.Replace(term[1], @"\s+", " ");
			if (op == "IS NULL")
			{
				return value == null || value is DBNull;
			}
			if (op == "IS NOT NULL")
			{
				return !(value == null || value is DBNull);
			}
			string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
			if (op == "LIKE")
			{
				string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(term[2]).Replace("%", ".*").Replace("_", ".") + "$";
				return System.Text.RegularExpressions.Regex.IsMatch(text, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
			int compare;
			double a, b;
			if (value != null && !(value is string) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out a) && double.TryParse(term[2], NumberStyles.Float, CultureInfo.InvariantCulture, out b))
			{
				compare = a.CompareTo(b);
			}
			else
			{
				compare = string.Compare(text, term[2], StringComparison.OrdinalIgnoreCase);
			}
			switch (op)
			{
				case "=": return compare == 0;
				case "<>": case "!=": return compare != 0;
				case "<": return compare < 0;
				case ">": return compare > 0;
				case "<=": return compare <= 0;
				default: return compare >= 0;
			}
		}
	}

	/// <summary>A layer whose shapes the program supplies itself.</summary>
	public class TGIS_LayerVectorUDF : TGIS_LayerVector
	{
		protected TGIS_LayerVectorCursor[] cursorUdf = { new TGIS_LayerVectorCursor() };
		public bool InMemory { get; set; } = true;

		internal override void AfterSetUp()
		{
			setUp3();
			Prepare();
		}

		public virtual void Prepare()
		{
		}

		protected virtual void setUp3()
		{
		}
	}

	public class TGIS_LayerVectorSqlAbstract : TGIS_LayerVector
	{
		protected TStrings FSQLParameters = new TStringList();

		public void set_SQLParameter(string name, string value)
		{
			FSQLParameters.set_Values(name, value);
		}
	}

	public class TGIS_LayerSqlAbstract : TGIS_LayerVectorSqlAbstract
	{
	}

	public class TGIS_LayerSqlAdo : TGIS_LayerSqlAbstract
	{
	}

	public class TGIS_LayerSqlOgisAdo : TGIS_LayerSqlAbstract
	{
	}

	public class TGIS_LayerSqlGmAdo : TGIS_LayerSqlAbstract
	{
	}

	public class TGIS_LayerSqlPgdbAdo : TGIS_LayerSqlAbstract
	{
	}

	public class TGIS_LayerDWG : TGIS_LayerVector
	{
	}

	public class TGIS_LayerDGN : TGIS_LayerVector
	{
	}

	public class TGIS_LayerJSON : TGIS_LayerVector
	{
	}

	public class TGIS_LayerFGDB : TGIS_LayerVector
	{
	}

	public class TGIS_LayerWFS : TGIS_LayerVector
	{
	}

	/// <summary>A layer of XYZ points read from a text file: a vector layer of points.</summary>
	public class TGIS_LayerXYZ : TGIS_LayerVector
	{
		/// <summary>Reads a point from each line of X, Y and Z (with decimal points) separated by spaces,
		/// tabs or commas (other lines, such as a header, are skipped); the Z is also the point's "Z" field.</summary>
		protected override void setUp()
		{
			if (string.IsNullOrEmpty(Path) || !System.IO.File.Exists(Path))
			{
				return;
			}
			Clear();
			DefaultShapeType = TGIS_ShapeType.Point;
			AddField("Z", TGIS_FieldType.Float, 20, 5);
			foreach (string line in System.IO.File.ReadLines(Path))
			{
				string[] columns = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
				double x, y, z;
				if (columns.Length >= 3 && double.TryParse(columns[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
					&& double.TryParse(columns[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
					&& double.TryParse(columns[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
				{
					TGIS_Shape shape = CreateShape(TGIS_ShapeType.Point);
					shape.AddPart();
					shape.AddPoint3D(new TGIS_Point3D(x, y, z, 0));
					shape.values["Z"] = z;
				}
			}
			RecalcExtent();
			FIsModified = false;
		}
	}

	public class TGIS_LayerLAS : TGIS_LayerVector
	{
	}

	public class TGIS_LayerCompoundVector : TGIS_LayerVector
	{
	}
}
