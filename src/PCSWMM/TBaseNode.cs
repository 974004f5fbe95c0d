/*
 * Base network node that keeps its coordinates, the links attached to it, and its attribute values
 * in step with a TatukGIS shape. Links are stored on the node and read by direction: a link whose
 * Node1 equals the node's ID leaves it, and one whose Node2 equals the ID enters it. SetFieldValue
 * turns a 1-based token position from an input line into a field index, using a separate map for
 * each ObjType (4, 5, 6, 7), then writes the value through WriteFieldValue. SaveShape,
 * WriteToShape, SyncPositionFromShape and LoadFromShape copy position and attributes between the
 * node and its shape in either direction.
 */
using PCSWMM.LyrProp;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

namespace PCSWMM
{
	[Serializable]
	public class TBaseNode : TEntity
	{
		public long Uid;
		public double X;
		public double Y;
		/// <summary>
		/// Excluded from serialization, so it can be null after deserialization; ResetState
		/// recreates it in that case.
		/// </summary>
		[NonSerialized]
		public List<TLink> Links;
		public int PathLen;
		public int NumUpLinks;
		public int NumDownLinks;
		/// <summary>
		/// True only when the mesh builder flag is set and Data[4] is exactly "2D", "2D_In" or
		/// "2D_OUT"; the comparison is case-sensitive.
		/// </summary>
		internal bool Is2DNode =>
			AppContext.MainForm.GetMeshBuilder().bool_4 && (this.Data[4] == "2D" || this.Data[4] == "2D_In" || this.Data[4] == "2D_OUT");

		public TBaseNode()
		{
			this.Links = new List<TLink>();
		}

		public TBaseNode(int objType)
		{
			this.ObjType = objType;
			this.Links = new List<TLink>();
		}

		internal virtual PyVisualObject CreatePyVisualObject(TBaseProject project)
		{
			return null;
		}

		/// <summary>
		/// Only an ObjType 7 TNode flagged IsPolygon returns its packed vertex rings; every other
		/// node returns a one-point list at (X, Y).
		/// </summary>
		internal override object GetShapePoints()
		{
			if (this is TNode node && this.ObjType == 7 && node.IsPolygon)
			{
				return this.PackVertices(node.Vertices);
			}
			return new List<TGIS_Point>
			{
				new TGIS_Point(X, Y)
			};
		}

		/// <summary>
		/// Writes geometry and X/Y first, then realigns the attached links so they end at the
		/// node's new position; with no shape, nothing changes.
		/// </summary>
		internal override void SaveShape()
		{
			TGIS_Shape shape = GetShape();
			if (shape == null)
			{
				return;
			}
			WriteToShape(shape);
			SaveLinks();
		}

		/// <summary>
		/// A null unpack result leaves the node unchanged. ObjType 7 nodes keep every ring, and X/Y
		/// come from the first vertex of the first ring; an empty first ring leaves X/Y as they
		/// were.
		/// </summary>
		internal override void LoadGeometry(object state)
		{
			List<List<Vertex>> list = this.UnpackVertices(state);
			if (list != null)
			{
				if (this is TNode tNode && tNode.ObjType == 7)
				{
					tNode.Vertices = list;
				}
				if (list.Count > 0 && list[0].Count > 0)
				{
					X = list[0][0].X;
					Y = list[0][0].Y;
				}
			}
		}

		internal virtual FieldCatalog.FieldDefinition[] GetFieldDefinitions()
		{
			return null;
		}

		/// <summary>
		/// Returns false as soon as a link ends here (Node2 == ID), skipping self-loops where Node1
		/// == Node2. The match is exact and case-sensitive, and an empty list gives true.
		/// </summary>
		internal bool HasNoInflows()
		{
			bool flag = true;
			for (int i = 0; i < Links.Count; i++)
			{
				TLink link = Links[i];
				if (link.Node1 != link.Node2 && link.Node2 == ID)
				{
					flag = false;
					break;
				}
			}
			return flag;
		}

		/// <summary>
		/// Returns without change if this exact object is already present. If another link has the
		/// same ID, it is replaced in its current position, so the list keeps one entry per ID;
		/// otherwise the link is appended.
		/// </summary>
		internal void AddOrReplaceLink(TLink link)
		{
			if (link == null)
			{
				return;
			}
			for (int i = 0; i < Links.Count; i++)
			{
				if (Links[i] == link)
				{
					return;
				}
				if (Links[i].ID == link.ID)
				{
					Links[i] = link;
					return;
				}
			}
			Links.Add(link);
		}

		/// <summary>
		/// Removes only the first entry that is either the same object or has the same ID.
		/// </summary>
		internal void RemoveLink(TLink link)
		{
			if (link == null)
			{
				return;
			}
			int i;
			for (i = 0; i < Links.Count && Links[i] != link && Links[i].ID != link.ID; i++)
			{
			}
			if (i != Links.Count)
			{
				Links.RemoveAt(i);
			}
		}

		/// <summary>
		/// Returns null when there is no main form.
		/// </summary>
		internal override TGIS_Shape GetShape()
		{
			return AppContext.MainForm?.gclass27_0.method_60(GetShapeLayerType(), ID);
		}

		internal virtual int GetSubTypeCode()
		{
			return 0;
		}

		internal virtual int GetShapeLayerType()
		{
			return 0;
		}

		internal virtual string GetLayerName()
		{
			return string.Empty;
		}

		internal virtual string GetTableName()
		{
			return null;
		}

		/// <summary>
		/// Null or empty Links give true. Otherwise returns false at the first link leaving this
		/// node (Node1 matched case-insensitively after trimming); with includeTagged false, links
		/// carrying any 2D tag are ignored.
		/// </summary>
		internal bool HasNoOpenLinks(bool includeTagged = true)
		{
			if (Links == null || Links.Count == 0)
			{
				return true;
			}
			for (int i = 0; i < Links.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(ID, Links[i].Node1) && (includeTagged || !ShapeExtensions.IsAny2DTag(Links[i])))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Collects links whose Node2 equals this ID, compared in lower case. Under the SWMM engine
		/// with the mesh flag set, ObjType 8 links with Data[4] == "2D" are skipped.
		/// </summary>
		internal List<TLink> GetIncomingLinks()
		{
			TLink link = null;
			List<TLink> list = new List<TLink>();
			FormMain mainForm = AppContext.MainForm;
			string id = ID?.ToLower();
			for (int i = 0; i < Links.Count; i++)
			{
				link = Links[i];
				if (mainForm.IsSwmmEngine() && link.ObjType == 8 && mainForm.GetMeshBuilder().bool_4 && link.Data[4] == "2D")
				{
					continue;
				}
				string outletId = link.Node2?.ToLower();
				if (outletId == id)
				{
					list.Add(link);
				}
			}
			return list;
		}

		/// <summary>
		/// GetFieldIndex can rewrite position. For infiltration fields it becomes an offset from
		/// the start of the infiltration tokens and indexes InfilData. A fieldIndex of zero or
		/// below writes no regular field, but an infiltration value can still be stored.
		/// </summary>
		internal bool SetFieldValue(int position, string value, string[] tokens = null)
		{
			bool result = false;
			bool isInfilField = false;
			int fieldIndex = GetFieldIndex(ref position, tokens, out isInfilField);
			if (isInfilField)
			{
				value = FirstToken(value);
			}
			if (AppContext.MainForm.IsEpanetEngine())
			{
				if (ObjType == 2 && fieldIndex == 11)
				{
					value = FirstToken(value);
				}
				else if (fieldIndex == 3 && value.Length > 0 && value[0] == ';')
				{
					value = value.Substring(1);
				}
			}
			if (fieldIndex > 0)
			{
				result = WriteFieldValue(fieldIndex, value);
			}
			if (position >= 0 && isInfilField && this is TNode tNode)
			{
				tNode.InfilData[position] = value;
				result = SwmmFieldWriter.SetNodeField(4, this, FieldCatalog.GetSeepageLossFields()[position], -1, value);
			}
			return result;
		}

		/// <summary>
		/// Returns the text before the first space, e.g. "12.5 ft" gives "12.5". A string with no
		/// space, or one starting with a space, is returned unchanged.
		/// </summary>
		private string FirstToken(string value)
		{
			int index = value.IndexOf(' ');
			if (index > 0)
			{
				value = value.Substring(0, index);
			}
			return value;
		}

		/// <summary>
		/// Positions are 1-based token indexes. Unmapped positions and any ObjType other than 4 to
		/// 7 return -1.
		/// </summary>
		protected virtual int GetFieldIndex(ref int position, string[] tokens, out bool isInfilField)
		{
			int result = -1;
			isInfilField = false;
			switch (ObjType)
			{
			case 4:
				result = GetJunctionFieldIndex(position);
				break;
			case 5:
				result = GetOutfallFieldIndex(position, tokens);
				break;
			case 6:
				result = GetDividerFieldIndex(position, tokens);
				break;
			case 7:
				result = GetStorageFieldIndex(ref position, tokens, out isInfilField);
				break;
			}
			return result;
		}

		/// <summary>
		/// Junction positions 1 to 5 map to fields 7 to 11.
		/// </summary>
		private int GetJunctionFieldIndex(int position)
		{
			switch (position)
			{
			case 1:
				return 7;
			case 2:
				return 8;
			case 3:
				return 9;
			case 4:
				return 10;
			case 5:
				return 11;
			default:
				return -1;
			}
		}

		/// <summary>
		/// tokens[2] selects the outfall type; an unknown keyword counts as type 0. For types above
		/// 1 with at least 4 tokens, position 3 maps to 11 to 14 by type, position 4 maps to 8 when
		/// there are at least 5 tokens, and the gate field moves to position 5. Example: type 3
		/// with 6 tokens gives 3→12, 4→8, 5→9. Otherwise position 3 maps to 8 (needs 4 tokens) and
		/// position 4 maps to 9.
		/// </summary>
		private int GetOutfallFieldIndex(int position, string[] tokens)
		{
			if (position == 1)
			{
				return 7;
			}
			if (position == 2)
			{
				return 10;
			}
			int gatePosition = 4;
			int outfallType = AppHelpers.FindPrefixIndex(tokens[2], FieldCatalog.OutfallTypeKeywords, 4);
			if (outfallType < 0)
			{
				outfallType = 0;
			}
			int result;
			if (outfallType > 1 && tokens.Length >= 4)
			{
				if (position == 3)
				{
					switch (outfallType)
					{
					case 2:
						result = 11;
						break;
					case 3:
						result = 12;
						break;
					case 4:
						result = 13;
						break;
					case 5:
						result = 14;
						break;
					default:
						result = -1;
						break;
					}
				}
				else
				{
					result = -1;
				}
				gatePosition = 5;
				if (tokens.Length >= 5 && position == 4)
				{
					result = 8;
				}
			}
			else if (tokens.Length >= 4 && position == 3)
			{
				result = 8;
			}
			else
			{
				result = -1;
			}
			if (position == gatePosition && result < 0)
			{
				result = 9;
			}
			return result;
		}

		/// <summary>
		/// tokens[3] is the divider type. Position 4 holds its own parameter (CUTOFF→14,
		/// TABULAR→15, WEIR→16, plus 5→17 and 6→18). The four common fields start at 5, or at 4 for
		/// OVERFLOW and 7 for WEIR, and map to 8 to 11. Example: WEIR at position 8 gives offset 1,
		/// so field 9. Positions 1 to 3 map to 7, 12 and 13.
		/// </summary>
		private int GetDividerFieldIndex(int position, string[] tokens)
		{
			int result = -1;
			string dividerType = tokens[3].ToUpper();
			int commonStart = 5;
			if (dividerType == "OVERFLOW")
			{
				commonStart = 4;
			}
			else if (dividerType == "CUTOFF")
			{
				if (position == 4)
				{
					result = 14;
				}
			}
			else if (dividerType == "TABULAR")
			{
				if (position == 4)
				{
					result = 15;
				}
			}
			else if (dividerType == "WEIR")
			{
				if (position == 4)
				{
					result = 16;
				}
				else if (position == 5)
				{
					result = 17;
				}
				else if (position == 6)
				{
					result = 18;
				}
				commonStart = 7;
			}
			if (position >= commonStart)
			{
				position -= commonStart;
				switch (position)
				{
				case 0:
					result = 8;
					break;
				case 1:
					result = 9;
					break;
				case 2:
					result = 10;
					break;
				case 3:
					result = 11;
					break;
				default:
					result = -1;
					break;
				}
			}
			else if (result < 0)
			{
				switch (position)
				{
				case 1:
					result = 7;
					break;
				case 2:
					result = 12;
					break;
				case 3:
					result = 13;
					break;
				default:
					result = -1;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// A "TABULAR" tokens[4] moves the infiltration start from 10 to 8. At or past that start,
		/// the field is flagged as infiltration and position becomes the offset from the start.
		/// When the start token is also the last token, it maps to 13 with position 1. Example:
		/// non-tabular with 13 tokens, position 11 gives 13 with position 1.
		/// </summary>
		private int GetStorageFieldIndex(ref int position, string[] tokens, out bool isInfilField)
		{
			int result = -1;
			bool isTabular = tokens[4].ToUpper() == "TABULAR";
			isInfilField = false;
			int infilStart = 10;
			if (isTabular)
			{
				infilStart -= 2;
			}
			int tokenCount = tokens.Length;
			if (position >= infilStart)
			{
				isInfilField = true;
				if (position == tokenCount - 1 && position == infilStart)
				{
					result = 13;
					position = 1;
				}
				else
				{
					if (position == infilStart + 1)
					{
						result = 13;
					}
					position -= infilStart;
				}
			}
			else
			{
				switch (position)
				{
				case 1:
					result = 7;
					break;
				case 2:
					result = 8;
					break;
				case 3:
					result = 9;
					break;
				case 4:
					result = 14;
					break;
				case 5:
					// Positions 5 to 7 map to different fields for tabular and non-tabular
					// storage.
					result = ((!isTabular) ? 15 : 18);
					break;
				case 6:
					result = ((!isTabular) ? 16 : 11);
					break;
				case 7:
					result = ((!isTabular) ? 17 : 12);
					break;
				case 8:
					result = 11;
					break;
				case 9:
					result = 12;
					break;
				case 10:
					result = 19;
					break;
				case 11:
					result = 20;
					break;
				case 12:
					result = 21;
					break;
				case 13:
					result = 22;
					break;
				default:
					result = -1;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// fieldIndex must be a valid index into the chosen field array.
		/// </summary>
		internal virtual bool WriteFieldValue(int fieldIndex, string value)
		{
			bool result = false;
			switch (ObjType)
			{
			case 4:
				result = SwmmFieldWriter.SetNodeField(1, this, FieldCatalog.GetJunctionFields()[fieldIndex], fieldIndex, value);
				break;
			case 5:
				result = SwmmFieldWriter.SetNodeField(2, this, FieldCatalog.OutfallFields()[fieldIndex], fieldIndex, value);
				break;
			case 6:
				result = SwmmFieldWriter.SetNodeField(3, this, FieldCatalog.GetDividerFields()[fieldIndex], fieldIndex, value);
				break;
			case 7:
				// When IsSwmm51013OrLater holds, storage field 11 is written to index 10 instead.
				if (fieldIndex == 11 && IsSwmm51013OrLater())
				{
					fieldIndex = 10;
				}
				result = SwmmFieldWriter.SetNodeField(4, this, FieldCatalog.GetStorageUnitFields()[fieldIndex], fieldIndex, value);
				break;
			}
			return result;
		}

		/// <summary>
		/// False unless the SWMM engine is active and gclass1_0 is set; otherwise compares the
		/// version number with 51013.0.
		/// </summary>
		private bool IsSwmm51013OrLater()
		{
			FormMain mainForm = AppContext.MainForm;
			if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null)
			{
				return SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0) >= 51013.0;
			}
			return false;
		}

		internal virtual int GetPrimaryIndex()
		{
			return -1;
		}

		internal virtual int GetSecondaryIndex()
		{
			return -1;
		}

		/// <summary>
		/// Clears the links and the up/down counters before they are rebuilt; PathLen is left
		/// unchanged.
		/// </summary>
		internal virtual void ResetState()
		{
			if (Links == null)
			{
				Links = new List<TLink>();
			}
			else
			{
				Links.Clear();
			}
			Marked = false;
			NumDownLinks = 0;
			NumUpLinks = 0;
		}

		/// <summary>
		/// Passes each link that leaves this node (Node1 match, case-insensitive and trimmed) to
		/// AddDownstream; nothing is removed from Links here.
		/// </summary>
		internal override void RemoveOutletLinks()
		{
			for (int i = 0; i < Links.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(Links[i].Node1, ID))
				{
					AddDownstream(Links[i]);
				}
			}
		}

		/// <summary>
		/// Exact ID match. Any exception, such as a null Links, is swallowed and gives false.
		/// </summary>
		internal bool HasLinkWithId(string linkId)
		{
			try
			{
				for (int i = 0; i < Links.Count; i++)
				{
					if (Links[i].ID == linkId)
					{
						return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// After a rename, points each link end matching oldId at the current ID. Node1 is checked
		/// first, so a link with both ends equal to oldId only has Node1 updated. With
		/// updateShapes, the link shape's InletNode or OutletNode attribute is also changed.
		/// </summary>
		internal void ReconnectLinks(string oldId, bool updateShapes = true)
		{
			FormMain mainForm = AppContext.MainForm;
			for (int i = 0; i < Links.Count; i++)
			{
				TLink link = Links[i];
				TGIS_Shape shape;
				if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, oldId))
				{
					link.Node1 = ID;
					if (!updateShapes)
					{
						continue;
					}
					int typeIndex = link.GetTypeIndex();
					shape = mainForm.FindShape(typeIndex, link.ID);
					if (shape != null)
					{
						shape = shape.MakeEditable();
						mainForm.SetShapeAttribute(shape, "InletNode", ID, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InletNode"), false);
					}
				}
				else
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, oldId))
					{
						continue;
					}
					link.Node2 = ID;
					if (updateShapes)
					{
						int typeIndex = link.GetTypeIndex();
						shape = mainForm.FindShape(typeIndex, link.ID);
						if (shape != null)
						{
							shape = shape.MakeEditable();
							mainForm.SetShapeAttribute(shape, "OutletNode", ID, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutletNode"), false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fields 0 to 2 are skipped because Name, X and Y are set directly. Under SWMM, index 3
		/// takes GeneralNotes. Null becomes "", and values are cut to 254 characters.
		/// </summary>
		protected void WriteFieldsToShape(FieldCatalog.FieldDefinition[] fields, TGIS_Shape shape)
		{
			if (shape == null)
			{
				return;
			}
			shape.SetField("Name", ID);
			shape.SetField("X", X);
			shape.SetField("Y", Y);
			FormMain mainForm = AppContext.MainForm;
			for (int i = 3; i < fields.Length; i++)
			{
				string fieldName = fields[i].GetLayerFieldName();
				if (string.IsNullOrEmpty(fieldName))
				{
					continue;
				}
				string value = ((i == 3 && mainForm.IsSwmmEngine()) ? GeneralNotes : Data[i]) ?? "";
				if (value.Length > 254)
				{
					value = value.Substring(0, 254);
				}
				mainForm.SetShapeAttribute(shape, fieldName, value, false, null, false);
			}
		}

		internal void SaveLinks()
		{
			foreach (TLink item in Links)
			{
				item.AlignToNodes();
			}
		}

		/// <summary>
		/// Rewrites geometry, then the X/Y attributes, then re-evaluates the layer's expression
		/// fields named X and Y so they see the new values.
		/// </summary>
		internal override void WriteToShape(TGIS_Shape shape)
		{
			if (shape == null)
			{
				return;
			}
			WriteGeometry(shape);
			shape.SetField("X", X);
			shape.SetField("Y", Y);
			List<TField> list = LayerFieldConfig.GetFieldsByNames(shape.Layer, new string[] { "X", "Y" });
			ShapeExtensions.ApplyExpressionFields(shape, list);
		}

		/// <summary>
		/// Rounds the reference point to the layer's decimal count for X and Y, e.g. 2 decimals
		/// turns 123.4567 into 123.46. A failed write-back is ignored, and X/Y keep the rounded
		/// values.
		/// </summary>
		internal virtual void SyncPositionFromShape(TGIS_Shape shape)
		{
			if (shape == null)
			{
				return;
			}
			TGIS_Point point = ShapeExtensions.GetReferencePoint(shape, true);
			X = Math.Round(point.X, VectorLayerExtensions.GetFieldDecimals(shape.Layer, "X"));
			Y = Math.Round(point.Y, VectorLayerExtensions.GetFieldDecimals(shape.Layer, "Y"));
			try
			{
				shape.SetField("X", X);
				shape.SetField("Y", Y);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the shape's geometry with one part holding one point at (X, Y), with the extent
		/// locked during the edit.
		/// </summary>
		internal virtual void WriteGeometry(TGIS_Shape shape)
		{
			shape = shape.MakeEditable();
			shape.Lock(TGIS_Lock.Extent);
			shape.Reset();
			shape.AddPart();
			shape.AddPoint(new TGIS_Point(X, Y));
			shape.Unlock();
		}

		/// <summary>
		/// Builds a polygon only for an InfiltrationLayer when the version check passes and the
		/// TNode has a ring with more than 2 vertices; otherwise builds a point. Returns null if
		/// the layer creates no shape.
		/// </summary>
		internal TGIS_Shape CreateShape(TGIS_LayerVector layer)
		{
			bool flag = false;
			if (layer is InfiltrationLayer && AppContext.MainForm.IsSwmmVersionAtLeast() && this is TNode tNode && tNode.Vertices.Count > 0)
			{
				for (int i = 0; i < tNode.Vertices.Count; i++)
				{
					if (tNode.Vertices[i] != null && tNode.Vertices[i].Count > 2)
					{
						flag = true;
						break;
					}
				}
			}
			TGIS_Shape shape;
			if (flag)
			{
				shape = layer.CreateShape(TGIS_ShapeType.Polygon, layer.DefaultDimension);
			}
			else
			{
				shape = layer.CreateShape(TGIS_ShapeType.Point, layer.DefaultDimension);
			}
			if (shape == null)
			{
				return null;
			}
			WriteGeometry(shape);
			shape.SetField("Name", ID);
			return shape;
		}

		/// <summary>
		/// Under SWMM, drops only the first field whose expression type is Option2 before applying
		/// expressions.
		/// </summary>
		internal override void WriteShapeFields(TGIS_Shape shape, List<TField> fields = null)
		{
			if (fields == null)
			{
				fields = LayerFieldConfig.GetCachedFields(shape?.Layer);
			}
			if (AppContext.MainForm.IsSwmmEngine())
			{
				for (int i = 0; i < fields.Count; i++)
				{
					if (fields[i].Expression.ExprType == LevelKind.Option2)
					{
						fields.RemoveAt(i);
						break;
					}
				}
			}
			ShapeExtensions.ApplyExpressionFields(shape, fields);
		}

		/// <summary>
		/// If there is no shape, only X/Y change. Links are not realigned here, unlike in
		/// SaveShape.
		/// </summary>
		internal void MoveTo(TGIS_Point point)
		{
			X = point.X;
			Y = point.Y;
			TGIS_Shape shape = GetShape();
			WriteToShape(shape);
		}

		/// <summary>
		/// Without a shape, the coordinates stay unchanged. Only geometry is rewritten, not the X/Y
		/// attributes.
		/// </summary>
		internal virtual void Offset(double dx, double dy)
		{
			TGIS_Shape shape = GetShape();
			if (shape == null)
			{
				return;
			}
			X += dx;
			Y += dy;
			WriteGeometry(shape);
		}

		/// <summary>
		/// ID comes from the shape name, and fields are read from index 3 on. Under SWMM, an empty
		/// outfall (ObjType 5) field 14 becomes "*", and field 3 goes to GeneralNotes followed by
		/// CommitNotes. An exception is printed and returns false, leaving fields read before the
		/// error already applied.
		/// </summary>
		internal virtual bool LoadFromShape(TGIS_Shape shape, FieldCatalog.FieldDefinition[] fields)
		{
			try
			{
				if (shape == null)
				{
					return false;
				}
				ID = ShapeExtensions.GetName(shape);
				FormMain mainForm = AppContext.MainForm;
				for (int i = 3; i < fields.Length; i++)
				{
					string fieldName = fields[i].GetLayerFieldName();
					if (fieldName == "")
					{
						continue;
					}
					string value = AppHelpers.GetShapeFieldString(shape, fieldName);
					if (string.IsNullOrEmpty(value) && mainForm.IsSwmmEngine() && ObjType == 5 && i == 14)
					{
						value = "*";
					}
					if (mainForm.IsSwmmEngine() && i == 3)
					{
						if (GeneralNotes != value)
						{
							GeneralNotes = value;
						}
						CommitNotes();
					}
					else
					{
						Data[i] = value;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				return false;
			}
			return true;
		}
	}
}
