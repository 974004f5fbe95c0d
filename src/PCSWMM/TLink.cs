/*
 * Models a link between two named nodes, with a kind chosen by ObjType 8 to 12 (conduit, pump,
 * orifice, weir or outlet, as the switches show), its field values as strings in Data, its
 * interior vertices, and an optional inlet usage record. It moves data between the entity and GIS
 * shapes. LoadFromShape reads node names, fields and interior vertices from a shape. WriteToShape
 * writes them back on an EPANET or SWMM path. AlignToNodes and UpdateShapeGeometry rebuild the
 * shape's line from the end nodes' centroids plus the stored vertices. The link also registers
 * itself in its end nodes' link lists, and most shape work goes through AppContext.MainForm, which
 * must be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

namespace PCSWMM
{
    [Serializable]
    public class TLink : TEntity
    {
        /// <summary>
        /// Interior bend points only: when an end node is named, that node's location is not stored
        /// here, and it is added back as the line's end by UpdateShapeGeometry.
        /// </summary>
        internal List<Vertex> VList;

        /// <summary>
        /// Inlet node name; empty or "*" means no node, as HasNoNode1 tests.
        /// </summary>
        public string Node1;

        /// <summary>
        /// Outlet node name; empty or "*" means no node, as HasNoNode2 tests.
        /// </summary>
        public string Node2;

        public double Length;

        [NonSerialized]
        internal List<TLink> AttachedLinks;

        public int VCount => VList.Count;

        /// <summary>
        /// Type 8 is the conduit kind in every switch of this class, so only conduits count as
        /// pipes here.
        /// </summary>
        public virtual bool IsPipe => ObjType == 8;

        public TInletUsage Inlet { get; internal set; }

        /// <summary>The ends of a link, as ShapeMeasures.ReconnectLink numbers them.</summary>
        public enum TConstants
        {
            InletNode = 1,
            OutletNode = 2
        }

        /// <summary>
        /// Leaves Data unset; it is sized when ObjType is later assigned, through OnObjTypeChanged.
        /// </summary>
        public TLink()
        {
            VList = new List<Vertex>();
        }

        public TLink(int objType)
        {
            ObjType = objType;
            VList = new List<Vertex>();
            // Sizes Data and UncertainData for the given kind, so fields can be set at once.
            InitializeData();
        }

        /// <summary>
        /// Wraps the single vertex list in a list of lists, the shape that PackVertexLists and
        /// UnpackVertexLists share with entities holding several lists.
        /// </summary>
        internal override object GetVertexState()
        {
            List<List<Vertex>> lists = new List<List<Vertex>>();
            lists.Add(VList);
            return PackVertexLists(lists);
        }

        /// <summary>
        /// The bool result of AlignToNodes is dropped, so a link whose nodes or shape cannot be
        /// found is left as it was.
        /// </summary>
        internal override void Realign()
        {
            AlignToNodes();
        }

        internal override void RestoreVertices(object state)
        {
            List<List<Vertex>> lists = UnpackVertexLists(state);
            // A state holding zero or several lists is ignored and the current vertices are kept.
            if (lists != null && lists.Count == 1)
            {
                VList = lists[0];
            }
        }

        /// <summary>
        /// Data[16] holds the cross-section shape name, as the name comparisons in this class show.
        /// </summary>
        internal int GetCrossSectionCode()
        {
            return ParseShapeCode(Data[16]);
        }

        /// <summary>
        /// Maps a shape name, case-insensitive and trimmed, to a code: "street" gives 1,
        /// "Trapezoidal" or "RECT_OPEN" give 2, and every other name, including null or empty,
        /// gives 3. TryValidateInlet passes this code to GetInletIds.
        /// </summary>
        internal static int ParseShapeCode(string shapeName)
        {
            int code;
            if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "STREET"))
            {
                code = 1;
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "TRAPEZOIDAL"))
            {
                code = 2;
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "RECT_OPEN"))
            {
                code = 2;
            }
            else
            {
                code = 3;
            }
            return code;
        }

        internal TGIS_Shape CreateLinkShape(TGIS_LayerVector layer)
        {
            // If the first call gives no shape, it is tried again with the layer's default
            // dimension, and the new shape is filled from this link's fields before it is
            // returned.
            TGIS_Shape shape = layer.CreateShape((TGIS_ShapeType)16);
            if (shape == null)
            {
                shape = layer.CreateShape((TGIS_ShapeType)16, layer.DefaultDimension);
            }
            FillShape(shape);
            return shape;
        }

        /// <summary>A link made without its type (new TLink()) gets the arrays of the type it is given.</summary>
        protected override void OnObjTypeChanged()
        {
            InitializeData();
        }

        /// <summary>
        /// Resets Marked and sizes the arrays by kind: Data gets one slot per field name of that
        /// kind, and UncertainData gets a fixed count (15, 2, 5, 7 or 3). Any other ObjType leaves
        /// both arrays untouched.
        /// </summary>
        protected override void InitializeData()
        {
            Marked = false;
            switch (ObjType)
            {
                case 8:
                    Data = new string[FieldCatalog.ConduitFieldNames.Length];
                    UncertainData = new int[15];
                    break;
                case 9:
                    Data = new string[FieldCatalog.PumpFieldNames.Length];
                    UncertainData = new int[2];
                    break;
                case 10:
                    Data = new string[FieldCatalog.OrificeFieldNames.Length];
                    UncertainData = new int[5];
                    break;
                case 11:
                    Data = new string[FieldCatalog.WeirFieldNames.Length];
                    UncertainData = new int[7];
                    break;
                case 12:
                    Data = new string[FieldCatalog.OutletFieldNames.Length];
                    UncertainData = new int[3];
                    break;
            }
        }


        /// <summary>
        /// "*" is the placeholder that SaveToShape and LoadFromShapeWithFields write for a missing
        /// node name.
        /// </summary>
        public bool HasNoNode1()
        {
            return string.IsNullOrEmpty(Node1) || Node1 == "*";
        }

        public bool HasNoNode2()
        {
            return string.IsNullOrEmpty(Node2) || Node2 == "*";
        }

        /// <summary>
        /// Matches in either direction, so A→B also matches the pair (B, A); a link with either end
        /// missing never matches.
        /// </summary>
        public bool ConnectsNodes(string firstNode, string secondNode)
        {
            if (!HasNoNode1() && !HasNoNode2())
            {
                if (Node1 == firstNode && Node2 == secondNode)
                {
                    return true;
                }
                if (Node1 == secondNode && Node2 == firstNode)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only a conduit can be irregular; other kinds return false without reading Data[16].
        /// </summary>
        internal virtual bool IsIrregular()
        {
            if (ObjType != 8)
            {
                return false;
            }
            return AppHelpers.EqualsIgnoreCaseTrimmed(Data[16], "IRREGULAR");
        }

        internal bool IsStreetOrIrregular()
        {
            if (ObjType != 8)
            {
                return false;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Data[16], "STREET"))
            {
                return true;
            }
            return IsIrregular();
        }

        /// <summary>
        /// Uses AddOrReplaceLink, so calling this again does not add a second entry. LinkNodes
        /// appends instead.
        /// </summary>
        internal void AddToNodes(TBaseProject project)
        {
            TBaseNode node = project.FindNode(Node1);
            if (node != null)
            {
                node.AddOrReplaceLink(this);
            }
            node = project.FindNode(Node2);
            if (node != null)
            {
                node.AddOrReplaceLink(this);
            }
        }

        /// <summary>
        /// A null project is allowed and does nothing; ends whose node is not found are skipped.
        /// </summary>
        internal void RemoveFromNodes(TBaseProject project)
        {
            if (project == null)
            {
                return;
            }
            TBaseNode node = project.FindNode(Node1);
            if (node != null)
            {
                node.RemoveLink(this);
            }
            node = project.FindNode(Node2);
            if (node != null)
            {
                node.RemoveLink(this);
            }
        }

        /// <summary>
        /// Returns null for any ObjType outside 8 to 12.
        /// </summary>
        internal virtual Scripts.PyLink CreatePyLink(TBaseProject project)
        {
            switch (ObjType)
            {
                case 8:
                    return new Scripts.PyConduit(this, project);
                case 9:
                    return new Scripts.PySWMMPump(this, project);
                case 10:
                    return new Scripts.PyOrifice(this, project);
                case 11:
                    return new Scripts.PyWeir(this, project);
                case 12:
                    return new Scripts.PyOutlet(this, project);
                default:
                    return null;
            }
        }

        /// <summary>
        /// An unknown kind shows a localized message and returns null. WriteToShape returns early
        /// on that null.
        /// </summary>
        internal virtual FieldCatalog.FieldDefinition[] GetFieldDefinitions()
        {
            FieldCatalog.FieldDefinition[] fields = null;
            switch (ObjType)
            {
                default:
                    FormMessage.ShowTextWithCaption(Localizer2.GetLocalizedString("368"), null);
                    break;
                case 8:
                    fields = FieldCatalog.GetConduitFields();
                    break;
                case 9:
                    fields = FieldCatalog.GetPumpFields();
                    break;
                case 10:
                    fields = FieldCatalog.GetOrificeFields();
                    break;
                case 11:
                    fields = FieldCatalog.GetWeirFields();
                    break;
                case 12:
                    fields = FieldCatalog.GetOutletFields();
                    break;
            }
            return fields;
        }

        /// <summary>
        /// Falls back to the first shape name when Data[5] matches no shape code, because
        /// GetShapeIndex returns 0 then.
        /// </summary>
        internal virtual string GetShapeName()
        {
            int index = GetShapeIndex();
            return FieldCatalog.ShapeNames[index];
        }

        /// <summary>
        /// Searches ShapeCodes in order for a case-insensitive, trimmed match with Data[5] and
        /// returns its position; 0 covers both a match on the first code and no match at all.
        /// </summary>
        internal int GetShapeIndex()
        {
            int index = 0;
            for (int i = 0; i < FieldCatalog.ShapeCodes.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(Data[5], FieldCatalog.ShapeCodes[i]))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        internal void AddVertex(double x, double y)
        {
            Vertex vertex = new Vertex(x, y);
            VList.Add(vertex);
        }

        private void AddVertexPoint(TGIS_Point point)
        {
            VList.Add(new Vertex(point));
        }

        /// <summary>
        /// Each vertex is read out, shifted and stored back at the same index; the list keeps its
        /// length and order.
        /// </summary>
        internal void TranslateVertices(double deltaX, double deltaY)
        {
            {
                Vertex vertex;
                for (int i = 0; i < VList.Count; i++)
                {
                    vertex = VList[i];
                    vertex.X += deltaX;
                    vertex.Y += deltaY;
                    VList[i] = vertex;
                }
            }
        }

        internal void LoadVertices(TGIS_Shape shape)
        {
            // An end with no node keeps its shape point as a vertex, because nothing else will
            // supply that end.
            LoadVerticesFromShape(shape, HasNoNode1(), HasNoNode2());
        }

        /// <summary>
        /// Rebuilds VList from part 0 of the shape, dropping the first and last points when told
        /// to. For example, a 4-point line with both flags false gives start 1 and end 3, so points
        /// 1 and 2 become the vertices. With 2 points, end equals start and VList is left empty.
        /// </summary>
        internal void LoadVerticesFromShape(TGIS_Shape shape, bool includeFirst, bool includeLast)
        {
            if (shape == null)
            {
                return;
            }
            // The shape is prepared before the old vertices are cleared, so a null shape returns
            // before VList is touched.
            AppContext.MainForm.ShapeLookup.PrepareShape(shape);
            ClearVertices();
            int end;
            int start;
            if (includeFirst)
            {
                start = 0;
            }
            else
            {
                start = 1;
            }
            if (includeLast)
            {
                end = shape.GetNumPoints();
            }
            else
            {
                end = shape.GetNumPoints() - 1;
            }
            // Points are read only inside the lock, and only when at least one point falls in the
            // range.
            if (end > start)
            {
                shape.Lock((TGIS_Lock)2);
                for (int i = start; i < end; i++)
                {
                    TGIS_Point point = shape.GetPoint(0, i);
                    AddVertexPoint(point);
                }
                shape.Unlock();
            }
        }

        /// <summary>
        /// Needs the link's shape and both node shapes; if any is missing it returns false and
        /// changes nothing. Otherwise the shape's line runs from the inlet node's centroid through
        /// the stored vertices to the outlet node's centroid.
        /// </summary>
        internal bool AlignToNodes()
        {
            FormMain mainForm = AppContext.MainForm;
            TGIS_Shape inletShape = mainForm.ShapeLookup.FindNodeShape(Node1);
            TGIS_Shape outletShape = mainForm.ShapeLookup.FindNodeShape(Node2);
            TGIS_Point inletPoint;
            TGIS_Point outletPoint;
            TGIS_Shape linkShape = mainForm.ShapeLookup.FindLinkShape(ID);
            if (linkShape != null && inletShape != null && outletShape != null)
            {
                inletShape.Lock((TGIS_Lock)2);
                inletPoint = inletShape.Centroid();
                inletShape.Unlock();
                outletShape.Lock((TGIS_Lock)2);
                outletPoint = outletShape.Centroid();
                outletShape.Unlock();
                UpdateShapeGeometry(linkShape, inletPoint, outletPoint);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the line as start point, vertices, end point. It drops the start or end point
        /// when the first or last vertex already lies within 1e-6 of it, so no point is doubled.
        /// For example, start (0,0), vertices [(0,0),(5,5)] and end (10,0) give
        /// [(0,0),(5,5),(10,0)].
        /// </summary>
        internal void UpdateShapeGeometry(TGIS_Shape shape, TGIS_Point startPoint, TGIS_Point endPoint)
        {
            if (shape == null)
            {
                return;
            }
            shape = shape.MakeEditable();
            // This must run before GetPoints so that the vertices are read in their corrected
            // order.
            OrientVertices(startPoint, endPoint);
            List<TGIS_Point> list = new List<TGIS_Point>(1) { startPoint };
            List<TGIS_Point> vertices = GetPoints();
            if (vertices != null && vertices.Count > 0)
            {
                double tolerance = 1E-06;
                if (TGIS_Utils.GisPoint2Point(startPoint, vertices[0]) < tolerance)
                {
                    // The first vertex takes the place of the start point.
                    list.Clear();
                }
                list.AddRange(vertices);
                if (TGIS_Utils.GisPoint2Point(endPoint, vertices[vertices.Count - 1]) < tolerance)
                {
                    // With no vertex near the start, this removes the last vertex; otherwise it
                    // removes the start point or the first vertex, whichever is last in the list.
                    // The end point is then added as the final point.
                    list.RemoveAt(list.Count - 1);
                }
            }
            list.Add(endPoint);
            AppHelpers.SetShapePoints(shape, list.ToArray());
            // The shape length is recomputed only for conduits, and only when the settings flag is
            // on.
            if (AppContext.MainForm.GetSettingsFlag() && IsPipe)
            {
                ShapeMeasures.UpdateShapeLength(shape, null);
            }
        }

        /// <summary>
        /// Reverses VList when the stored order would make the line cross itself near its ends. The
        /// first test checks whether the segment from the start point to the first vertex crosses
        /// the segment from the end point to the last vertex. The second test applies only when the
        /// last vertex lies nearer the start point than the first vertex does: the list is reversed
        /// unless the reversed pairing would itself cross. Any exception is caught, leaving the
        /// order as it was at that moment.
        /// </summary>
        private void OrientVertices(TGIS_Point startPoint, TGIS_Point endPoint)
        {
            try
            {
                List<TGIS_Point> list = GetPoints();
                // With 0 or 1 vertices the order cannot matter, so nothing is checked.
                if (list.Count > 1)
                {
                    TGIS_Shape startSegment = new TGIS_ShapeArc();
                    AppHelpers.SetShapeLine(startSegment, startPoint, list[0]);
                    TGIS_Shape endSegment = new TGIS_ShapeArc();
                    AppHelpers.SetShapeLine(endSegment, endPoint, list[list.Count - 1]);
                    TGIS_PointList crossings = startSegment.GetCrossings(endSegment);
                    if (crossings != null && ((TatukGIS.RTL.TObjectList<object>)crossings).Count > 0)
                    {
                        VList.Reverse();
                        return;
                    }
                    double distanceToFirst = TGIS_Utils.GisPoint2Point(startPoint, list[0]);
                    double distanceToLast = TGIS_Utils.GisPoint2Point(startPoint, list[list.Count - 1]);
                    // Distances are measured from the start point only. For example, a first
                    // vertex 8 away and a last vertex 2 away lead to the reversed-pairing test.
                    if (distanceToFirst > distanceToLast)
                    {
                        TGIS_Shape reversedSegment = new TGIS_ShapeArc();
                        AppHelpers.SetShapeLine(reversedSegment, startPoint, list[list.Count - 1]);
                        endSegment = new TGIS_ShapeArc();
                        AppHelpers.SetShapeLine(endSegment, endPoint, list[0]);
                        crossings = reversedSegment.GetCrossings(endSegment);
                        if (crossings != null && ((TatukGIS.RTL.TObjectList<object>)crossings).Count > 0)
                        {
                            return;
                        }
                        VList.Reverse();
                    }
                }
            }
            catch
            {
            }
        }

        internal override void FillShape(TGIS_Shape shape)
        {
            ChartFieldWriter.GetInstance().WriteLink(shape, this);
        }

        /// <summary>
        /// Reads the per-kind field that GetInletOffset starts from: Data[7] for conduits, Data[9]
        /// for orifices and weirs, and Data[5] for outlets. Pumps and other kinds give 0, as does
        /// text that does not parse.
        /// </summary>
        internal double GetDefaultLength()
        {
            switch (ObjType)
            {
                case 8:
                    return AppHelpers.ParseDoubleOrZero(Data[7]);
                case 10:
                    return AppHelpers.ParseDoubleOrZero(Data[9]);
                case 11:
                    return AppHelpers.ParseDoubleOrZero(Data[9]);
                case 12:
                    return AppHelpers.ParseDoubleOrZero(Data[5]);
                default:
                    return 0.0;
            }
        }


        /// <summary>
        /// When the project's special option is set, a negative value is raised to 0 and the inlet
        /// node's Data[7] is added. For example, -0.5 with 100 gives 100, and 1.2 with 100 gives
        /// 101.2. Without the option, or if the node is not found, the raw value is returned.
        /// </summary>
        internal double GetInletOffset(TProject project)
        {
            double offset = GetDefaultLength();
            if (project.IsSpecialOptionSet())
            {
                TNode node = project.FindNodeById(Node1);
                if (node != null)
                {
                    double invert = AppHelpers.ParseDoubleOrZero(node.Data[7]);
                    if (offset < 0.0)
                    {
                        offset = 0.0;
                    }
                    offset = invert + offset;
                }
            }
            return offset;
        }

        /// <summary>
        /// Only conduits have an outlet value here, read from Data[8]. It follows the same
        /// clamp-and-add rule as GetInletOffset, using the outlet node's Data[7].
        /// </summary>
        internal double GetOutletOffset(TProject project)
        {
            if (ObjType != 8)
            {
                return 0.0;
            }
            double offset = AppHelpers.ParseDoubleOrZero(Data[8]);
            if (project.IsSpecialOptionSet())
            {
                TNode node = project.FindNodeById(Node2);
                if (node != null)
                {
                    double invert = AppHelpers.ParseDoubleOrZero(node.Data[7]);
                    if (offset < 0.0)
                    {
                        offset = 0.0;
                    }
                    offset = invert + offset;
                }
            }
            return offset;
        }

        /// <summary>
        /// Returns a new list, so changing it does not change VList; SetPoints is the way to store
        /// points.
        /// </summary>
        internal List<TGIS_Point> GetPoints()
        {
            List<TGIS_Point> list = new List<TGIS_Point>();
            for (int i = 0; i < VList.Count; i++)
            {
                list.Add(VList[i].ToPoint());
            }
            return list;
        }

        internal void ClearVertices()
        {
            VList.Clear();
        }

        internal Vertex GetVertex(int index)
        {
            return VList[index];
        }

        /// <summary>
        /// Replaces all vertices with the given points, in order.
        /// </summary>
        internal void SetPoints(List<TGIS_Point> points)
        {
            ClearVertices();
            for (int i = 0; i < points.Count; i++)
            {
                AddVertexPoint(points[i]);
            }
        }

        /// <summary>
        /// Type 8 gives 5, which is the same number GetLinkShape uses as its layer index outside
        /// EPANET mode.
        /// </summary>
        internal virtual int GetTypeIndex()
        {
            return ObjType - 3;
        }

        internal virtual string GetTypeName()
        {
            return AppConstants.ObjectTypeNames[GetTypeIndex()];
        }

        internal void LoadNodesFromShape(TGIS_Shape shape)
        {
            Node1 = AppHelpers.GetShapeFieldString(shape, "InletNode");
            Node2 = AppHelpers.GetShapeFieldString(shape, "OutletNode");
        }

        /// <summary>
        /// The layer index is ObjType in EPANET mode and ObjType - 3 otherwise. Returns null when
        /// there is no main form.
        /// </summary>
        internal override TGIS_Shape GetLinkShape()
        {
            int layerIndex;
            FormMain mainForm = AppContext.MainForm;
            if (mainForm == null)
            {
                return null;
            }
            if (mainForm.IsEpanetEngine())
            {
                layerIndex = ObjType;
            }
            else
            {
                layerIndex = ObjType - 3;
            }
            return mainForm.ShapeLookup.FindShape(layerIndex, ID);
        }

        /// <summary>
        /// Returns -1 for an unknown kind, unlike GetFieldDefinitions, which shows a message.
        /// </summary>
        internal virtual int GetFieldCount()
        {
            int result;
            switch (ObjType)
            {
                default:
                    result = -1;
                    break;
                case 8:
                    result = FieldCatalog.GetConduitFields().Length;
                    break;
                case 9:
                    result = FieldCatalog.GetPumpFields().Length;
                    break;
                case 10:
                    result = FieldCatalog.GetOrificeFields().Length;
                    break;
                case 11:
                    result = FieldCatalog.GetWeirFields().Length;
                    break;
                case 12:
                    result = FieldCatalog.GetOutletFields().Length;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts the caller's field number to a Data index for this kind first. Indexes below 1
        /// are rejected, which includes -1 for unmapped numbers, so only mapped fields reach
        /// ApplyFieldValue.
        /// </summary>
        internal bool TrySetField(int field, string value, string outletType = null)
        {
            int index = GetFieldIndex(field, outletType);
            return index > 0 && ApplyFieldValue(index, value);
        }

        /// <summary>
        /// The first argument to ApplyLinkValue runs 5 to 9 for ObjType 8 to 12, which is ObjType -
        /// 3. Unknown kinds return false.
        /// </summary>
        internal virtual bool ApplyFieldValue(int fieldIndex, string value)
        {
            bool result = false;
            switch (ObjType)
            {
                case 8:
                    result = SwmmFieldWriter.ApplyLinkValue(5, this, FieldCatalog.GetConduitFields()[fieldIndex], fieldIndex, value, false);
                    break;
                case 9:
                    result = SwmmFieldWriter.ApplyLinkValue(6, this, FieldCatalog.GetPumpFields()[fieldIndex], fieldIndex, value, false);
                    break;
                case 10:
                    result = SwmmFieldWriter.ApplyLinkValue(7, this, FieldCatalog.GetOrificeFields()[fieldIndex], fieldIndex, value, false);
                    break;
                case 11:
                    result = SwmmFieldWriter.ApplyLinkValue(8, this, FieldCatalog.GetWeirFields()[fieldIndex], fieldIndex, value, false);
                    break;
                case 12:
                    result = SwmmFieldWriter.ApplyLinkValue(9, this, FieldCatalog.GetOutletFields()[fieldIndex], fieldIndex, value, false);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Dispatches to the per-kind map; outletType matters only for outlets (type 12). Unknown
        /// kinds give -1.
        /// </summary>
        protected virtual int GetFieldIndex(int field, string outletType)
        {
            int result = -1;
            switch (ObjType)
            {
                case 8:
                    result = MapConduitField(field);
                    break;
                case 9:
                    result = MapPumpField(field);
                    break;
                case 10:
                    result = MapOrificeField(field);
                    break;
                case 11:
                    result = MapWeirField(field);
                    break;
                case 12:
                    result = MapOutletField(field, outletType);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Field numbers 1 and 2 map to themselves, and 3 to 8 map to Data indexes 5 to 10,
        /// skipping 3 and 4. Any other number gives -1.
        /// </summary>
        private int MapConduitField(int field)
        {
            int result = -1;
            switch (field)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 5;
                    break;
                case 4:
                    result = 6;
                    break;
                case 5:
                    result = 7;
                    break;
                case 6:
                    result = 8;
                    break;
                case 7:
                    result = 9;
                    break;
                case 8:
                    result = 10;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Case-sensitive and exact: only a conduit whose Data[4] is exactly "2D" counts.
        /// </summary>
        internal bool IsTwoDimensional()
        {
            if (ObjType != 8)
            {
                return false;
            }
            if (Data[4] != "2D")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Numbers 1 to 6 map to 1, 2, 5, 6, 7 and 8; any other number gives -1.
        /// </summary>
        private int MapPumpField(int field)
        {
            int result = -1;
            switch (field)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 5;
                    break;
                case 4:
                    result = 6;
                    break;
                case 5:
                    result = 7;
                    break;
                case 6:
                    result = 8;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Counts links at this link's inlet node that run in the same direction between the same
        /// two nodes. This link itself counts if it is in that node's list, and links running the
        /// other way are not counted.
        /// </summary>
        internal int CountParallelLinks(TProject project)
        {
            TLink link;
            int count = 0;
            TNode node = project.FindNodeById(Node1);
            // FindNodeById may return null, so a link with Node1 "*" or missing counts no links.
            if (node == null)
            {
                return 0;
            }
            for (int i = 0; i < node.Links.Count; i++)
            {
                link = node.Links[i];
                if (link.Node1 == Node1 && link.Node2 == Node2)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Numbers 1 to 11 map to 1, 2, 5, then 9 to 14, then 16 and 17, skipping 15. Any other
        /// number gives -1.
        /// </summary>
        private int MapWeirField(int field)
        {
            int result = -1;
            switch (field)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 5;
                    break;
                case 4:
                    result = 9;
                    break;
                case 5:
                    result = 10;
                    break;
                case 6:
                    result = 11;
                    break;
                case 7:
                    result = 12;
                    break;
                case 8:
                    result = 13;
                    break;
                case 9:
                    result = 14;
                    break;
                case 10:
                    result = 16;
                    break;
                case 11:
                    result = 17;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Numbers 1 to 7 map to 1, 2, 5, then 9 to 12; any other number gives -1.
        /// </summary>
        private int MapOrificeField(int field)
        {
            int result = -1;
            switch (field)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 5;
                    break;
                case 4:
                    result = 9;
                    break;
                case 5:
                    result = 10;
                    break;
                case 6:
                    result = 11;
                    break;
                case 7:
                    result = 12;
                    break;
            }
            return result;
        }

        /// <summary>
        /// The outlet type is upper-cased and searched for "TABULAR". For example, "Tabular/Depth"
        /// maps field 5 to index 10 and field 6 to index 6, while any other type maps them to 8 and
        /// 9. Field 7 gives 6 either way, and null is treated as empty.
        /// </summary>
        private int MapOutletField(int field, string outletType)
        {
            int result = -1;
            outletType = (outletType ?? string.Empty).ToUpper();
            bool isTabular = outletType.IndexOf("TABULAR") >= 0;
            switch (field)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 5;
                    break;
                case 4:
                    result = 7;
                    break;
                case 5:
                    result = isTabular ? 10 : 8;
                    break;
                case 6:
                    result = isTabular ? 6 : 9;
                    break;
                case 7:
                    result = 6;
                    break;
            }
            return result;
        }

        /// <summary>
        /// True only for a conduit whose shape name, case-insensitive and trimmed, is one of the
        /// seven listed.
        /// </summary>
        internal virtual bool IsValidCurveType()
        {
            if (ObjType != 8)
            {
                return false;
            }
            string text = Data[16];
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, "RECT_OPEN") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "TRAPEZOIDAL") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "TRIANGULAR") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "PARABOLIC") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "POWER") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "DUMMY") &&
                !AppHelpers.EqualsIgnoreCaseTrimmed(text, "Irregular"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives 0 for non-conduits. An irregular conduit takes its depth from the conduit shape's
        /// profile, and a street conduit from the street named in Data[26] (0 if that street is not
        /// found). Any other shape parses Data[17], then lets ComputeMaxDepth adjust it using
        /// Data[18] and the unit system. A Data[17] of "N/A" gives 0.
        /// </summary>
        internal virtual double GetMaxDepth()
        {
            double result = 0.0;
            if (ObjType == 8)
            {
                FormMain mainForm = AppContext.MainForm;
                string text = Data[16];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "IRREGULAR"))
                {
                    result = ProfileTracer.GetIrregularMaxDepth(mainForm.GetProject(), mainForm.ShapeLookup.FindConduitShape(ID));
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "STREET"))
                {
                    TStreet tStreet = mainForm.GetProject().FindStreet(Data[26]);
                    result = tStreet != null ? tStreet.GetTransectMaxDepth() : 0.0;
                }
                else if (Data[17] != "N/A")
                {
                    result = AppHelpers.ParseDoubleOrZero(Data[17]);
                    double geometry2 = AppHelpers.ParseDoubleOrZero(Data[18]);
                    FormXsect.ComputeMaxDepth(text, geometry2, mainForm.GetProject().UnitSystem, ref result);
                }
            }
            return result;
        }

        /// <summary>
        /// Connects the link to its outlet node. With an inlet usage record, the node named in
        /// Inlet.Data[1] is joined to the outlet node, or to the link itself when the outlet node
        /// is not found.
        /// </summary>
        internal override void ConnectToNodes()
        {
            TBaseNode tBaseNode = AppContext.MainForm.GetActiveProject()?.FindNode(Node2);
            ConnectTo(tBaseNode);
            if (Inlet != null)
            {
                TBaseNode baseNode = AppContext.MainForm.GetActiveProject()?.FindNode(Inlet.Data[1]);
                if (tBaseNode != null)
                {
                    tBaseNode.ConnectTo(baseNode);
                    return;
                }
                ConnectTo(baseNode);
            }
        }

        /// <summary>
        /// Appends this link to each found end node's list without checking for duplicates. The
        /// inlet node gets a down-link count and the outlet node an up-link count, so calling this
        /// twice adds and counts twice.
        /// </summary>
        internal void LinkNodes(TBaseProject project)
        {
            Marked = false;
            TBaseNode tBaseNode = project.FindNode(Node1);
            if (tBaseNode != null)
            {
                tBaseNode.Links.Add(this);
                tBaseNode.NumDownLinks++;
            }
            tBaseNode = project.FindNode(Node2);
            if (tBaseNode != null)
            {
                tBaseNode.Links.Add(this);
                tBaseNode.NumUpLinks++;
            }
        }

        /// <summary>
        /// Empty node names become "*" on the link even when the shape is null.
        /// </summary>
        internal void SaveToShape(TGIS_Shape shape)
        {
            if (string.IsNullOrEmpty(Node1))
            {
                Node1 = "*";
            }
            if (string.IsNullOrEmpty(Node2))
            {
                Node2 = "*";
            }
            if (shape != null)
            {
                shape.SetField("Name", ID);
                shape.SetField("InletNode", Node1);
                shape.SetField("OutletNode", Node2);
            }
        }

        internal bool LoadFromShape(TGIS_Shape shape)
        {
            return LoadFromShapeWithFields(shape, GetFieldDefinitions());
        }

        /// <summary>
        /// Reads the name, node names and field values from the shape, then the vertices. Any
        /// exception is written to the console and makes it return false.
        /// </summary>
        internal bool LoadFromShapeWithFields(TGIS_Shape shape, FieldCatalog.FieldDefinition[] fields)
        {
            if (shape == null)
            {
                return false;
            }
            string text;
            string text2;
            FormMain formMain;
            int num;
            int layerIndex;
            bool result;
            try
            {
                ID = ShapeExtensions.GetName(shape);
                Node1 = AppHelpers.GetShapeFieldString(shape, "InletNode");
                Node2 = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                if (string.IsNullOrEmpty(Node1))
                {
                    Node1 = "*";
                }
                if (string.IsNullOrEmpty(Node2))
                {
                    Node2 = "*";
                }
                formMain = AppContext.MainForm;
                num = fields.Length;
                layerIndex = formMain.GetLayerNameIndex(shape.Layer.Name);
                // In SWMM mode, on layer index 5 the last field definition is left out of the
                // loop, and the inlet usage values are read from their own shape fields into
                // Inlet.
                if (formMain.IsSwmmEngine() && layerIndex == 5)
                {
                    num--;
                    foreach (KeyValuePair<string, int> item in LinkLayer2.BuildInletUsageIndex())
                    {
                        SetInletField(shape.GetField(item.Key), item.Value);
                    }
                }
                // Entries 0 to 2 are not read in this loop; the name and node fields are read by
                // name above.
                for (int i = 3; i < num; i++)
                {
                    text = fields[i].GetFieldName();
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    text2 = AppHelpers.GetShapeFieldString(shape, text);
                    // An empty value at index 17 on layer index 8 is replaced by the first default
                    // option, which is also written back to the shape.
                    if (formMain.IsSwmmEngine() && layerIndex == 8 && i == 17 && string.IsNullOrEmpty(text2))
                    {
                        text2 = FieldCatalog.DefaultOptions[0];
                        shape.SetField(text, text2);
                    }
                    // In SWMM mode index 3 goes to GeneralNotes rather than Data, and
                    // OnNotesChanged runs whether or not the text changed.
                    if (formMain.IsSwmmEngine() && i == 3)
                    {
                        if (GeneralNotes != text2)
                        {
                            GeneralNotes = text2;
                        }
                        OnNotesChanged();
                    }
                    else
                    {
                        Data[i] = text2;
                    }
                }
                // Parts are joined before the vertices are read, because LoadVerticesFromShape
                // reads only part 0.
                ShapeExtensions.JoinParts(shape);
                LoadVertices(shape);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                result = false;
                return result;
            }
            return true;
        }

        internal override void WriteToShape(TGIS_Shape shape, List<LyrProp.TField> layerFields)
        {
            FieldCatalog.FieldDefinition[] fields = GetFieldDefinitions();
            if (shape == null || fields == null)
            {
                return;
            }
            // Node names are saved before the fields, then expression fields are recomputed from
            // the layer's cached field list when the caller gives none.
            shape = shape.MakeEditable();
            SaveToShape(shape);
            if (AppContext.MainForm.IsEpanetEngine())
            {
                WriteEpanetFields(shape, fields);
            }
            else
            {
                WriteSwmmFields(shape, fields);
            }
            if (layerFields == null)
            {
                layerFields = LayerFieldConfig.GetCachedFields(shape.Layer);
            }
            ShapeExtensions.ApplyExpressionFields(shape, layerFields);
        }

        /// <summary>
        /// Writes every named field from index 3 up; null becomes empty and values over 254
        /// characters are cut to 254.
        /// </summary>
        private void WriteEpanetFields(TGIS_Shape shape, FieldCatalog.FieldDefinition[] fields)
        {
            string value;
            FormMain formMain = AppContext.MainForm;
            for (int i = 3; i < fields.Length; i++)
            {
                string text = fields[i].GetFieldName();
                if (!string.IsNullOrEmpty(text))
                {
                    value = Data[i];
                    if (value == null)
                    {
                        value = string.Empty;
                    }
                    if (value.Length > 254)
                    {
                        value = value.Substring(0, 254);
                    }
                    formMain.SetShapeAttribute(shape, text, value, false, null, false);
                }
            }
        }

        /// <summary>
        /// Writes index 3 from GeneralNotes and the rest from Data, with the same null and
        /// 254-character handling as the EPANET path. Conduits skip index 28 and then get their
        /// inlet fields written.
        /// </summary>
        private void WriteSwmmFields(TGIS_Shape shape, FieldCatalog.FieldDefinition[] fields)
        {
            string text;
            string value;
            FormMain formMain = AppContext.MainForm;
            TProject project = formMain.GetProject();
            if (shape == null)
            {
                return;
            }
            bool flag = ObjType == 8;
            bool flag2 = formMain.HasValidConduits();
            for (int i = 3; i < fields.Length; i++)
            {
                text = fields[i].GetFieldName();
                if (string.IsNullOrEmpty(text) || (flag && i == 28))
                {
                    continue;
                }
                value = ((i != 3) ? Data[i] : GeneralNotes);
                if (value == null)
                {
                    value = string.Empty;
                }
                if (value.Length > 254)
                {
                    value = value.Substring(0, 254);
                }
                // When the project lacks valid conduits, a "*" in the InOffset or OutOffset field
                // is replaced by the matching end node's Data[7]. If that node is not found, the
                // "*" is kept.
                if (!flag2 && value == "*")
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "InOffset"))
                    {
                        TNode tNode = project.FindNodeById(Node1);
                        if (tNode != null)
                        {
                            value = tNode.Data[7];
                        }
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "OutOffset"))
                    {
                        TNode tNode2 = project.FindNodeById(Node2);
                        if (tNode2 != null)
                        {
                            value = tNode2.Data[7];
                        }
                    }
                }
                // Fields of type 0 are set directly on the shape; all others go through
                // SetShapeAttribute.
                if (fields[i].FieldType == 0)
                {
                    shape.SetField(text, value);
                }
                else
                {
                    formMain.SetShapeAttribute(shape, text, value, false, null, false);
                }
            }
            if (flag)
            {
                WriteInletFields(shape);
            }
        }

        /// <summary>
        /// Writes each inlet usage field, plus the "Inlet" YES or NO flag, to the link's shape.
        /// Values come from Inlet.Data when the inlet is valid and from the defaults otherwise,
        /// each taken at the index the usage map gives for that field. With no shape given, the
        /// link's own shape is looked up.
        /// </summary>
        internal void WriteInletFields(TGIS_Shape shape = null)
        {
            if (shape == null)
            {
                shape = GetLinkShape();
            }
            TGIS_LayerVector layer = shape?.Layer;
            Dictionary<string, int> dictionary = LinkLayer2.BuildInletUsageIndex();
            List<string> list = dictionary.Keys.ToList();
            list.Add("Inlet");
            List<LyrProp.TField> layerFields = LayerFieldConfig.GetFieldsByNames(layer, list.ToArray());
            shape = shape.MakeEditable();
            string[] array;
            string hasInlet;
            if (Inlet != null && Inlet.IsValid())
            {
                array = Inlet.Data;
                hasInlet = "YES";
            }
            else
            {
                array = FormInletUsage.DefaultValues;
                hasInlet = "NO";
            }
            foreach (KeyValuePair<string, int> item in dictionary)
            {
                shape.SetField(item.Key, array[item.Value]);
            }
            shape.SetField("Inlet", hasInlet);
            ShapeExtensions.ApplyExpressionFields(shape, layerFields);
        }

        /// <summary>
        /// Creates the inlet usage record on first use, so reading fields from a shape is enough to
        /// give a link an Inlet. A null value is stored as null.
        /// </summary>
        internal void SetInletField(object value, int index)
        {
            if (Inlet == null)
            {
                Inlet = new TInletUsage();
            }
            Inlet.Data[index] = value == null ? null : value.ToString();
        }

        /// <summary>
        /// Sets only the YES or NO flag and recomputes the expression fields that refer to it.
        /// </summary>
        internal void UpdateInletShape(TGIS_Shape shape)
        {
            string text;
            if (Inlet != null && Inlet.IsValid())
            {
                text = "YES";
            }
            else
            {
                text = "NO";
            }
            List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Inlet");
            shape.SetField("Inlet", text);
            ShapeExtensions.ApplyExpressionFields(shape, list);
        }

        /// <summary>
        /// Inlet.Data[0] names the project inlet. The method returns false when there is no usage
        /// record or no inlet by that name.
        /// </summary>
        internal bool TryGetInlet(out TInlet inlet)
        {
            inlet = null;
            if (Inlet == null)
            {
                return false;
            }
            inlet = AppContext.MainForm.GetProject().FindInlet(Inlet.Data[0]);
            if (inlet == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A blank or null id is accepted and leaves message alone. Otherwise the inlet must exist
        /// in the project and be listed for this conduit's cross-section code. The message is set
        /// only when false is returned.
        /// </summary>
        internal bool TryValidateInlet(string inletId, ref string message)
        {
            inletId = inletId?.Trim();
            if (string.IsNullOrEmpty(inletId))
            {
                return true;
            }
            TProject tProject = AppContext.MainForm?.GetProject();
            TInlet tInlet = tProject?.FindInlet(inletId);
            if (tInlet == null)
            {
                message = string.Format(Localizer2.GetLocalizedString("10795"), inletId);
                return false;
            }
            if (!tProject.GetInletIds(GetCrossSectionCode()).Contains(inletId))
            {
                message = string.Format("Inlet '{0}' ({1}) cannot apply to {2} conduit.", inletId, tInlet.GetTypeName(), Data[16]);
                return false;
            }
            return true;
        }
    }

}
