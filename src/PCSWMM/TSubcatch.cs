/*
 * Models one subcatchment and keeps its in-memory state in step with its polygon shape on the GIS
 * layer: property strings, infiltration and groundwater arrays, polygon parts, land-use coverages,
 * pollutant loadings and LID units. Constructors call Initialize to size the arrays, then
 * _InitProject to fill them with defaults from the project or from FieldCatalog. The Load* methods
 * read a shape's fields and geometry into the object. ReadShape, CreateOnLayer and the
 * UpdateShape_* helpers write the object back into the shape's attribute fields. LinkToOutfall and
 * RelinkNodes connect the subcatchment to the node or subcatchment named in Data[6] and to
 * groundwater and LID targets, and many methods reach the map and project through
 * AppContext.MainForm.
 */
using System;
using TatukGIS.NDK;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace PCSWMM
{
    /// <summary>
    ///  Represents a Subcatchment object.
    /// </summary>
    [Serializable]
    public class TSubcatch : TEntity, IPositioned
    {

#region " Members "

        /// <summary>
        /// Prefix of the marker line ExportVertices writes before each non-empty part after the
        /// first, e.g. ";Part2: S1" for the second part of subcatchment S1.
        /// </summary>
        internal const string Key_Part = ";Part";
        /// <summary>
        /// Length of Data. UpdateShape_s_and_s also uses it as catalog index 24, the field that
        /// receives the joined LID ids.
        /// </summary>
        const int MAXSUBCATCHPROPS = 24;
        public const int GW_Hcb_Index = 9;
        /// <summary>
        /// Length of GWData and the number of defaults JoinGWProps joins. LoadGroundWater fills the
        /// 13 slots 0..12 from catalog fields 35..47, and UpdateShape_GW writes them back to those
        /// fields.
        /// </summary>
        public const int MaxGWProps = 13;

        // Member variables
        public double X;                                  // x-coordinate of centroid
        public double Y;                                  // y-coordinate of centroid
        /// <summary>
        /// One inner list per polygon part, in part order. AddVertex always appends to the last
        /// part.
        /// </summary>
        public List<List<Vertex>> Vertices;               // A list of vertex points
        /// <summary>
        /// Nine slots that mirror catalog fields 25..33, so slot = field index - 25 (field 27 is
        /// slot 2).
        /// </summary>
        public string[] InfilData;                       // Infiltration data
        public string[] GWData;                          // Groundwater data
        /// <summary>
        /// Set only by LoadGroundWater. UpdateShape_GW writes "YES" and the groundwater fields when
        /// it is true, and only "NO" when it is false.
        /// </summary>
        internal bool HasGroundWater;
        internal string GwLatFlowEqn;
        internal string GwDeepFlowEqn;
        /// <summary>
        /// Rebuilt from the shape by LoadLandUses. SetLandUse drops any entry whose value becomes
        /// zero.
        /// </summary>
        public List<TCoverage> LandUses;
        public List<TLoadings> Loadings;
        /// <summary>
        /// Per-parameter flags. HasInfilUncertainty and HasGWUncertainty treat any entry above zero
        /// as set.
        /// </summary>
        public int[] InfilUncertainData;
        public int[] GWUncertainData;
        /// <summary>
        /// Subcatchments whose outlet id names this one. LinkToOutfall fills it on the target, it
        /// stays null until the first link, and ResetLinks clears it.
        /// </summary>
        public List<TSubcatch> USSubcatch;
        public TBaseNode USOutfall;
        internal List<LidSection.TLIDUnit> LIDs;
        /// <summary>
        /// One slot per seasonal pattern, and a non-null slot counts as assigned.
        /// ClearSeasonPatterns resets every slot to null.
        /// </summary>
        internal string[] SeasonPatts;
        /// <summary>
        /// Model text that ResolveInfilModel turns into an index. It starts as "HORTON" and is
        /// replaced from project options or from the shape's model field.
        /// </summary>
        internal string InfilModel;

        /// <summary>
        /// Recounted on every read by walking all parts, so an AddVertex call shows up at once.
        /// CreateShape and ApplyShape use it to choose between real geometry and a placeholder.
        /// </summary>
        public int NumVertices
        {
            get { return CountVertices(); }
        }

#endregion

#region " Constructors "

        /// <summary>
        /// Copies the uncertainty flags into the arrays this instance already has. Those arrays
        /// must exist and be at least as long as the source's, because Array.CopyTo throws
        /// otherwise. Initialize gives them 9 and 11 slots.
        /// </summary>
        internal override void CopyFrom(TEntity entity)
        {
            base.CopyFrom(entity);
            var source = entity as TSubcatch;
            if (source != null)
            {
                if (source.InfilUncertainData != null)
                    source.InfilUncertainData.CopyTo(InfilUncertainData, 0);
                if (source.GWUncertainData != null)
                    source.GWUncertainData.CopyTo(GWUncertainData, 0);
            }
        }

        /// <summary>
        /// Takes the project from the main form when there is one. With no main form the project is
        /// null, and _InitProject falls back to FieldCatalog defaults.
        /// </summary>
        public TSubcatch()
            : base()
        {
            Initialize();

            var project = AppContext.MainForm?.GetProject();
            _InitProject(project);
        }

        public TSubcatch(TProject project)
            : base()
        {
            // Initialize must come first, because _InitProject copies into the arrays it creates.
            Initialize();
            _InitProject(project);
        }

        internal override object GetVertexState()
        {
            // Pairs with SetVertices, which takes such an object back through ToVertexList.
            return CloneVertices(Vertices);
        }

        /// <summary>
        /// Pushes the current vertex lists into the matching layer shape, then recomputes the
        /// centroid fields from the new geometry. Nothing happens when no shape carries this ID.
        /// </summary>
        internal override void RefreshFromShape()
        {
            var shp = AppContext.MainForm.LayerSync.FindSubcatchShape(ID);
            if (shp == null) return;
            WriteGeometry(shp);
            WriteCentroidFields(shp);
        }

        internal override void SetVertices(object value)
        {
            // When ToVertexList gives null, the current parts are kept.
            var vertices = ToVertexList(value);
            if (vertices != null)
                Vertices = vertices;
        }

        /// <summary>
        /// Data is copied only when the source array has at least as many entries as Data (24). A
        /// shorter one leaves Data as allocated. GWData always takes catalog defaults, even with a
        /// project. InfilModel is read from project options only when a project is given, otherwise
        /// it stays "HORTON".
        /// </summary>
        void _InitProject(TProject project)
        {
            string[] dat;

            if (project != null)
            {
                dat = project.DefProp[3].Data;
                InfilModel = project.Options.Data[1];
            } else
            {
                dat = FieldCatalog.DefaultSubData;
            }

            if (dat != null && dat.Length >= Data.Length)
                AppHelpers.CopyStringArray(dat, Data);

            AppHelpers.CopyStringArray(FieldCatalog.DefaultGWData, GWData);
            LoadInfilDefaults(project);
        }

        private int CountVertices()
        {
            int count = 0;
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (Vertices[i] != null)
                    count += Vertices[i].Count;
            }
            return count;
        }

        /// <summary>
        /// Unlike Data, the source must match InfilData's length exactly (9). Any other length
        /// leaves InfilData unchanged.
        /// </summary>
        internal void LoadInfilDefaults(TProject project)
        {
            string[] dat;
            if (project != null)
                dat = project.DefInfil.Data;
            else
                dat = FieldCatalog.DefaultInfilData;

            if (dat != null && dat.Length == InfilData.Length)
                AppHelpers.CopyStringArray(dat, InfilData);
        }

        /// <summary>
        /// Allocates every array and list with fixed sizes, and ObjType is set to 3. The fixed
        /// lengths here are what CopyFrom, _InitProject and LoadInfilDefaults copy into.
        /// </summary>
        protected override void Initialize()
        {
            USSubcatch = null;
            Vertices = new List<List<Vertex>>();
            Data = new string[MAXSUBCATCHPROPS];
            InfilData = new string[9];
            GWData = new string[MaxGWProps];
            LandUses = new List<TCoverage>();
            Loadings = new List<TLoadings>();
            LIDs = new List<LidSection.TLIDUnit>();
            ObjType = 3;
            SeasonPatts = new string[SeasonalPatterns.Patterns().Length];
            UncertainData = new int[11];
            InfilUncertainData = new int[9];
            GWUncertainData = new int[11];
            InfilModel = "HORTON";
        }

#endregion

#region " Public Methods "

        /// <summary>
        /// True when slot 22 of Data holds any non-empty text.
        /// </summary>
        public bool HasRainGage() { return !string.IsNullOrEmpty(Data[22]); }

        public bool HasSeasonPatterns()
        {
            if (SeasonPatts == null) return false;

            for (int i = 0; i < SeasonPatts.Length; i++)
            {
                if (SeasonPatts[i] != null) return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the array with a new all-null one, so HasSeasonPatterns turns false. It then
        /// blanks every pattern's field on the map shape, writing through the instance MakeEditable
        /// returns. Without a shape only the in-memory slots are cleared.
        /// </summary>
        public void ClearSeasonPatterns()
        {
            SeasonPatts = new string[SeasonalPatterns.Patterns().Length];
            var shp = AppContext.MainForm.LayerSync.FindSubcatchShape(ID);
            if (shp != null)
            {
                shp = shp.MakeEditable();
                for (int i = 0; i < SeasonalPatterns.Patterns().Length; i++)
                    shp.SetField(SeasonalPatterns.Patterns()[i].FieldName, string.Empty);
            }
        }

        /// <summary>
        /// A null array, or one holding only zeros or negatives, reports false. The first positive
        /// entry returns true.
        /// </summary>
        public bool HasInfilUncertainty()
        {
            if (InfilUncertainData != null)
            {
                for (int i = 0; i < InfilUncertainData.Length; i++)
                {
                    if (InfilUncertainData[i] > 0)
                        return true;
                }
            }
            return false;
        }

        public bool HasGWUncertainty()
        {
            if (GWUncertainData != null)
            {
                for (int i = 0; i < GWUncertainData.Length; i++)
                {
                    if (GWUncertainData[i] > 0)
                        return true;
                }
            }
            return false;
        }

#endregion

#region " Internal methods "

        /// <summary>
        /// Builds one line from the catalog's groundwater defaults, not from this instance: each of
        /// the 13 values is padded to width 6, and single spaces separate them.
        /// </summary>
        internal static string JoinGWProps()
        {
            string res;
            char sep = ' ';
            res = SwmmInputWriter.PadField(6, FieldCatalog.DefaultGWData[0], 0, 0);
            for (int i = 1; i < MaxGWProps; i++)
            {
                res = res + sep + SwmmInputWriter.PadField(6, FieldCatalog.DefaultGWData[i], 0, 0);
            }
            return res;
        }
#endregion

#region "Public methods"

        /// <summary>
        /// Appends to the last part, creating the first part when there is none. With two parts,
        /// the point goes to Vertices[1]. Call StartNewPart first to begin a new ring.
        /// </summary>
        public void AddVertex(double X, double Y)
        {
            Vertex pt = new Vertex(X, Y);

            int i = Vertices.Count;
            if (i == 0)
                StartNewPart();
            else
                i--;
            Vertices[i].Add(pt);
        }

        string IPositioned.ID
        {
            get { return ID; }
        }

        /// <summary>A point of the polygon read from an input file: appended, see AddVertex.</summary>
        void IPositioned.MoveTo(double x, double y)
        {
            AddVertex(x, y);
        }

        /// <summary>
        /// Later AddVertex calls go into this new empty part, because it becomes the last one.
        /// </summary>
        internal void StartNewPart() {
            var polyPart = new List<Vertex>();
            Vertices.Add(polyPart);
        }

        /// <summary>
        /// Replaces the LID list with clones of the given units, so later edits to the caller's
        /// units do not reach this list. With resetArea, each clone's Data[1] is overwritten by
        /// ComputeArea. The shape's LID name and count fields are refreshed at the end.
        /// </summary>
        internal void SetLids(List<LidSection.TLIDUnit> x, bool resetArea)
        {
            LIDs.Clear();

            for (int i = 0; i < x.Count; i++)
            {
                var lid = (LidSection.TLIDUnit)x[i].CloneObject();
                if (resetArea)
                    lid.Data[1] = this.ComputeArea().ToString();
                LIDs.Add(lid);
            }
            UpdateLidFields();
        }

        internal TGIS_Shape CreateShape(TGIS_LayerVector layer)
        {
            // If the first attempt gives null, a second attempt passes the layer's default
            // dimension.
            TGIS_Shape shp = layer.CreateShape(TGIS_ShapeType.Polygon);

            if (shp == null)
                shp = layer.CreateShape(TGIS_ShapeType.Polygon, layer.DefaultDimension);


            // Three or more vertices give the real polygon. Otherwise a small placeholder symbol
            // is drawn at 1 percent of the extent.
            if (NumVertices > 2)
                WriteGeometry(shp);
            else
                ApplyPlacement(shp, 1);

            // The centroid is taken from whichever geometry was just written, so X and Y match the
            // new shape.
            var pt = shp.Centroid();
            X = pt.X;
            Y = pt.Y;

            shp = shp.MakeEditable();
            shp.SetField("Name", ID);
            return shp;
        }

        /// <summary>
        /// The size and position come from the extent of the layer named
        /// AppConstants.ObjectTypeNames[1] when that layer exists, otherwise from the shape's own
        /// layer. The symbol is anchored at the node whose id is in Data[6].
        /// </summary>
        internal void ApplyPlacement(TGIS_Shape shape, double pct)
        {
            var ext = shape.Layer.Extent;
            var lyr = VectorLayerExtensions.FindLayerByName(shape.Layer.Viewer.Ref, AppConstants.ObjectTypeNames[1]);
            if (lyr != null) ext = lyr.Extent;

            var outletId = Data[6];
            DrawSymbol(shape, outletId, ext, pct);
        }

        /// <summary>
        /// Draws a closed five-sided outline, six points with the first repeated at the end, that
        /// rises from an anchor point. The anchor is the outlet node's position, or the bottom
        /// middle of the extent when the id is empty or no node has it.
        /// </summary>
        internal static void DrawSymbol(TGIS_Shape shape, string nodeId, TGIS_Extent extent, double percent)
        {

            double halfWidth;
            double halfHeight;
            TBaseNode outletNode;
            if (string.IsNullOrEmpty(nodeId))
                outletNode = null;
            else
                outletNode = AppContext.MainForm.GetProject().FindNodeById(nodeId);
            // With a 2000 by 1000 extent and percent 1, num is 20 and halfHeight is 10, so both become
            // 10.
            halfWidth = extent.XMax - extent.XMin;
            halfWidth = halfWidth * percent / 100.0;
            // A zero or negative extent span would give no size, so 5 map units is used instead.
            if (halfWidth <= 0.0)
            {
                halfWidth = 5.0;
            }

            halfHeight = extent.YMax - extent.YMin;
            halfHeight = halfHeight * percent / 100.0;
            if (halfHeight <= 0.0)
            {
                halfHeight = 5.0;
            }

            // Both half-sizes take the smaller value, so the symbol keeps fixed proportions
            // whatever the extent's aspect.
            if (halfWidth > halfHeight)
                halfWidth = halfHeight;
            else
                halfHeight = halfWidth;
            TGIS_Point point;
            if (outletNode != null)
            {
                point = new TGIS_Point(outletNode.X, outletNode.Y);
            }

            else
            {
                point = new TGIS_Point((extent.XMax + extent.XMin) / 2.0, extent.YMin);

            }

            // With anchor (100, 50) and both half-sizes 10, the points are (100,50), (90,60),
            // (90,80), (110,80), (110,60) and (100,50) again.
            var x = point.X;
            var y = point.Y;
            // Reset clears any old geometry, so the shape ends with exactly this one part.
            shape.Reset();
            shape.Lock(TGIS_Lock.Extent);
            shape.AddPart();
            shape.AddPoint(point);
            shape.AddPoint(new TGIS_Point(x - halfWidth, y + halfHeight));
            shape.AddPoint(new TGIS_Point(x - halfWidth, y + halfHeight * 3));
            shape.AddPoint(new TGIS_Point(x + halfWidth, y + halfHeight * 3));
            shape.AddPoint(new TGIS_Point(x + halfWidth, y + halfHeight));
            shape.AddPoint(point);
            shape.Unlock();
        }

        /// <summary>
        /// Reads the shape's "Area" field first, and falls back to Data[7] when that parses to
        /// zero. The value is scaled by 10000 in SI units and by 43560 otherwise, then rounded to 5
        /// decimals. For example, 2.5 in SI gives 25000.
        /// </summary>
        internal double ComputeArea()
        {
            var mapper = AppContext.MainForm;
            var shp = mapper.LayerSync.FindSubcatchShape(ID);
            var res = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shp, "Area"));
            if (res == 0.0)
                res = AppHelpers.ParseDoubleOrZero(Data[7]);
            if (mapper.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
                res *= 10000;
            else
                res *= 43560;
            return Math.Round(res, 5);
        }

        /// <summary>
        /// Finds the shape by the given id and writes the joined LID names to catalog field 24 and
        /// the LID count to field 23. Nothing happens when there is no main form or no such shape.
        /// </summary>
        private void UpdateShape_s_and_s(string value, string shpField, int value2)
        {
            var mapper = AppContext.MainForm;
            var sub = mapper != null ? mapper.LayerSync.FindSubcatchShape(value) : null;
            if (sub == null) return;

            var nm = FieldCatalog.SubcatchFields()[MAXSUBCATCHPROPS].GetShapeFieldName();
            mapper.SetShapeAttribute(sub, nm, shpField, false, LayerFieldConfig.GetFieldsByAttribute(sub.Layer, nm), false);

            nm = FieldCatalog.SubcatchFields()[23].GetShapeFieldName();
            mapper.SetShapeAttribute(sub,nm,value2,false,LayerFieldConfig.GetFieldsByAttribute(sub.Layer,nm),false);
        }

        internal void UpdateLidFields()
        {
            var shpField = JoinLidIds(LIDs);
            UpdateShape_s_and_s(ID, shpField, LIDs.Count);
        }

        /// <summary>
        /// Joins the LID ids with "; ", so units A and B give "A; B". An empty list gives an empty
        /// string.
        /// </summary>
        internal static string JoinLidIds(List<LidSection.TLIDUnit> x)
        {
            LidSection.TLIDUnit lid;
            var result = string.Empty;
            for (int i = 0; i < x.Count; i++)
            {
                lid = x[i];
                if (i == 0)
                    result = lid.ID;
                else
                    result = result + "; " + lid.ID;
            }
            return result;
        }

        /// <summary>
        /// An empty outlet id, or "*", links nothing. The id is looked up as a node first and as a
        /// subcatchment only when no node has it. Each call appends this subcatchment to the target
        /// again, and only ResetLinks on the target clears its USSubcatch.
        /// </summary>
        internal void LinkToOutfall(TProject d)
        {
            var output = Data[6];
            if (!string.IsNullOrEmpty(output) && output != "*")
            {
                var n1 = d.FindNodeById(output);
                if (n1 == null)
                {
                    var sub = d.FindSubcatch(output);
                    if (sub != null)
                    {
                        if (sub.USSubcatch == null)
                            sub.USSubcatch = new List<TSubcatch>();
                        sub.USSubcatch.Add(this);
                    }
                }
                else
                {
                    n1.AddOutletSubcatchment(this);
                }
            }
        }

        /// <summary>
        /// Clears the upstream list, the outfall reference and the Marked flag, so links can be
        /// rebuilt from scratch by LinkToOutfall.
        /// </summary>
        internal void ResetLinks()
        {
            USSubcatch = null;
	        USOutfall = null;
	        Marked = false;
        }

        internal override TGIS_Shape GetShape()
        {
            // Null when there is no main form or no shape carries this ID.
            return AppContext.MainForm?.LayerSync.FindSubcatchShape(ID);
        }

        /// <summary>
        /// Passes each object this subcatchment points at to UpdateNode: the outlet in Data[6], the
        /// groundwater node and each LID's Data[9] target.
        /// </summary>
        internal override void RelinkNodes()
        {
            var proj = AppContext.MainForm.GetProject();
            UpdateLinkedItems(proj, Data[6]);

            UpdateGWOutlets(proj);
            UpdateLIDs(proj);
        }

        private void UpdateLIDs(TProject d)
        {
            for (int y = 0; y < LIDs.Count; y++)
            {
                var s1 = LIDs[y].Data[9];
                UpdateLinkedItems(d, s1);
            }
        }

        private void UpdateGWOutlets(TProject d)
        {
            var nd = GetGWNode(d);
            UpdateNode(nd);
        }

        /// <summary>
        /// Like LinkToOutfall, a node id wins over a subcatchment id. When neither is found,
        /// UpdateNode receives null.
        /// </summary>
        private void UpdateLinkedItems(TProject d, string item)
        {
            if (!string.IsNullOrEmpty(item) && item != "*")
            {
                var nd = d.FindNodeById(item);
                if (nd == null)
                {
                    var sub1 = d.FindSubcatch(item);
                    UpdateNode(sub1);
                } 
                else
                {
                    UpdateNode(nd);
                }
            }
        }

        /// <summary>
        /// Slot 1 of GWData holds the node id, the same slot the GWNode property exposes. The
        /// result is null for an empty id, a null project or an unknown id.
        /// </summary>
        internal TNode GetGWNode(TProject d)
        {
            if (string.IsNullOrEmpty(GWData[1])) return null;
            if (d == null) return null;
            return d.FindNodeById(GWData[1]);
        }

        private void UpdateLanduses(TGIS_Shape shape)
        {
            for (var x = 0; x < LandUses.Count; x++)
                LandUses[x].ApplyToShape(shape);
        }

        private void UpdateLoadings(TGIS_Shape shape)
        {
            for (var x = 0; x < Loadings.Count; x++)
                Loadings[x].ApplyToShape(shape);
        }

        /// <summary>
        /// Rebuilds LandUses from the shape's land-use columns, which follow the fixed catalog
        /// fields in LayerSync.FieldDefinitions, one column per entry of proj.Lists[27]. The old
        /// Uncertain masks are first remembered by name, ignoring case, so rebuilt entries keep
        /// them. Existing names must be unique ignoring case, because Dictionary.Add throws on a
        /// repeat.
        /// </summary>
        internal void LoadLandUses(TGIS_Shape shape)
        {
            int i, n;
            var mapper = AppContext.MainForm;
            var list = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            for (i = 0; i < LandUses.Count; i++)
                list.Add(LandUses[i].landuseName, LandUses[i].Uncertain);

            var proj = mapper.GetProject();
            n = FieldCatalog.SubcatchFields().Length + proj.Lists[27].Count;
            LandUses.Clear();
            i = FieldCatalog.SubcatchFields().Length;
            while (i < n)
            {
                string fieldName = mapper.LayerSync.FieldDefinitions[i].GetShapeFieldName();
                string s = AppHelpers.GetShapeFieldString(shape, fieldName);
                double value;
                // Text that does not parse, such as "abc" or "", counts as 0 and is skipped. "35"
                // becomes an entry.
                try
                {
                    value = Convert.ToDouble(s);
                }
                catch
                {
                    value = 0.0;
                }

                if (value != 0)
                {
                    TCoverage item = new TCoverage(mapper.LayerSync.FieldDefinitions[i].Name, s);
                    if (list.ContainsKey(item.landuseName))
                    {
                        list.TryGetValue(item.landuseName, out int mask);
                        item.Uncertain = mask;
                    }
                    LandUses.Add(item);
                }
                i++;
            }
        }

        /// <summary>
        /// Loading columns come right after the land-use columns. With catalog length L, 3 land-use
        /// lists and 2 pollutant lists, indices L+3 and L+4 are read. Zero or unparsable values are
        /// skipped, and the Uncertain values are carried over by pollutant name as in LoadLandUses.
        /// </summary>
        internal void LoadLoadings(TGIS_Shape shape)
        {
            int i, n;
            var mapper = AppContext.MainForm;
            var dict = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            dict.Clear();

            for (i = 0; i < Loadings.Count; i++)
                dict.Add(Loadings[i].PollutName, Loadings[i].Uncertain);

            var proj = mapper.GetProject();
            n = FieldCatalog.SubcatchFields().Length + proj.Lists[27].Count;
            i = n;
            n = n + proj.Lists[26].Count;


            Loadings.Clear();
            while (i < n)
            {
                string nm = mapper.LayerSync.FieldDefinitions[i].GetShapeFieldName();
                string s = AppHelpers.GetShapeFieldString(shape, nm);
                double value;
                try
                {
                    value = Convert.ToDouble(s);
                }
                catch
                {
                    value = 0.0;
                }

                if (value != 0)
                {
                    TLoadings item = new TLoadings(mapper.LayerSync.FieldDefinitions[i].Name, s);
                    if (dict.ContainsKey(item.PollutName))
                    {
                        dict.TryGetValue(item.PollutName, out int uncertainty);
                        item.Uncertain = uncertainty;
                    }
                    Loadings.Add(item);
                }
                i++;
            }
        }

        /// <summary>
        /// Matches names with trimming and without case, and returns the first match. v stays null
        /// when there is no match.
        /// </summary>
        internal bool TryGetLandUse(string name, out TCoverage v)
        {
            v = null;
            for (var i = 0; i < LandUses.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, LandUses[i].landuseName))
                {
                    v = LandUses[i];
                    return true;
                }
            }
            return false;
        }

        internal void SetLandUse(string col, object val)
        {

            if (AppHelpers.ToDoubleOrZero(val) == 0.0)
            {
                RemoveLandUse(col);
                return;
            }

            TCoverage c1;
            bool exists = TryGetLandUse(col, out c1);
            if (exists)
            {
                c1.Percent = val?.ToString();
                return;
            }

            c1 = new TCoverage(col,val?.ToString());
            LandUses.Add(c1);
        }

        /// <summary>
        /// Removes only the first entry whose name matches under the same trimmed, case-blind rule.
        /// </summary>
        internal void RemoveLandUse(string col)
        {
            for (var i = 0; i < LandUses.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(col, LandUses[i].landuseName))
                {
                    LandUses.RemoveAt(i);
                    break;
                }
            }
        }

        internal bool TryGetLoading(string name, out TLoadings item)
        {
            item = null;
            int i = 0;
            while (i < Loadings.Count)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, Loadings[i].PollutName))
                {
                    item = Loadings[i];
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// Follows the same rules as SetLandUse: zero removes, an existing entry is updated,
        /// otherwise the pollutant is appended.
        /// </summary>
        internal void SetLoading(string name, object value)
        {
            if (AppHelpers.ToDoubleOrZero(value) == 0.0)
            {
                RemoveLoading(name);
                return;
            }

            TLoadings target;
            bool exists = TryGetLoading(name, out target);
            if (exists)
            {
                target.Loadings = value?.ToString();
                return;
            }

            target = new TLoadings(name,value?.ToString());
            Loadings.Add(target);
        }

        internal void RemoveLoading(string name)
        {
            for (var i = 0; i < Loadings.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, Loadings[i].PollutName))
                {
                    Loadings.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Sums Data[1] × Data[0] over the LID units. Units (Data[0] 2, Data[1] 100) and (1, 50)
        /// give 250. Unparsable entries count as 0, and a null or empty list gives 0.
        /// </summary>
        internal double TotalLidArea()
        {
            if (LIDs != null && LIDs.Count != 0)
            {
                double res = 0;
                for (int i = 0; i < LIDs.Count; i++)
                    res += AppHelpers.ParseDoubleOrZero(LIDs[i].Data[1]) * AppHelpers.ParseDoubleOrZero(LIDs[i].Data[0]);
                return res;
            }
            return 0;
        }

        internal void UpdateCentroid() { UpdateCentroid(AppContext.MainForm.LayerSync.FindSubcatchShape(ID)); }

        /// <summary>
        /// When there is no shape, the stored X and Y are left as they were.
        /// </summary>
        void UpdateCentroid(TGIS_Shape shape)
        {
            if (shape != null)
            {
                var pt = shape.Centroid();
                X = pt.X;
                Y = pt.Y;
            }
        }

        /// <summary>
        /// Replaces all parts with the shape's parts, one Vertices part per shape part, then
        /// rewrites the centroid fields. A null shape leaves the vertices untouched.
        /// </summary>
        internal void LoadGeometry(TGIS_Shape shape)
        {
            if (shape == null) return;
            Vertices.Clear();
            var parts = AppHelpers.GetShapeParts(shape);

            for (int i = 0; i < parts.Length; i++)
                AddPart(parts[i]);
            WriteCentroidFields(shape);
        }

        /// <summary>
        /// X and Y are rounded to the decimals of the layer's X and Y fields, so the object and the
        /// table hold the same values. Errors while writing the fields are ignored. The area is
        /// recomputed only when the settings flag is on.
        /// </summary>
        internal void WriteCentroidFields(TGIS_Shape shape)
        {
            if (shape == null) return;
            var lyr = shape.Layer;
            shape.Lock(TGIS_Lock.Extent);
            var pt = shape.Centroid();
            shape.Unlock();
            this.X = Math.Round(pt.X, VectorLayerExtensions.GetFieldDecimals(lyr, "X"));
            this.Y = Math.Round(pt.Y, VectorLayerExtensions.GetFieldDecimals(lyr, "Y"));
            try
            {
                shape.SetField("X", this.X); // x-coordinate of centroid   
                shape.SetField("Y", this.Y); // y-coordinate of centroid 
                List<LyrProp.TField> listFlds = LayerFieldConfig.GetFieldsByNames(shape.Layer, new[] { "X", "Y" });
                ShapeExtensions.ApplyExpressionFields(shape,listFlds);
            } catch { }
            var opt = AppContext.MainForm;
            if (opt.GetSettingsFlag())
                ShapeMeasures.UpdateShapeArea(shape, null);
        }

        /// <summary>
        /// The caller's list becomes the single part itself, so later changes to that list change
        /// this polygon.
        /// </summary>
        internal void SetVertexList(List<Vertex> part)
        {
            Vertices.Clear();
            Vertices.Add(part);
        }

        void AddPart(List<TGIS_Point> points)
        {
            var polygonPart = new List<Vertex>();
            Vertices.Add(polygonPart);
            for (int i = 0; i < points.Count; i++)
                polygonPart.Add(new Vertex(points[i]));
        }

        /// <summary>
        /// Takes the name, area text (Data[7]) and description (Data[3]) from the shape.
        /// LoadGeometry runs after UpdateCentroid, so X and Y end up as the rounded values
        /// WriteCentroidFields stores.
        /// </summary>
        internal void LoadFromShape(TGIS_Shape shape)
        {
            if (shape == null) return;

            ID = ShapeExtensions.GetName(shape);
            Data[7] = AppHelpers.GetShapeFieldString(shape, "Area");
            Data[3] = AppHelpers.GetShapeFieldString(shape, "Descript");
            UpdateCentroid(shape);
            LoadGeometry(shape);
        }

        /// <summary>
        /// Writes one line per vertex: the ID padded to 16 characters, then X and Y rounded to the
        /// given decimals and padded to the given width. Null or empty parts are skipped, but the
        /// part number still comes from the list index, so the third part is marked ";Part3" even
        /// when the second is empty.
        /// </summary>
        internal void ExportVertices(Action<string> SendToOutput, char separator, int decimals, int width)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (Vertices[i] != null && Vertices[i].Count > 0)
                {
                    if (i > 0)
                    {
                        SendToOutput(Key_Part + (i + 1).ToString() + ": " + ID);
                    }
                    for (int j = 0; j < Vertices[i].Count; j++)
                    {
                        var pt = Vertices[i][j];
                        SendToOutput(SwmmInputWriter.PadField(16, ID, 0, 0) + separator + SwmmInputWriter.PadField(width, Math.Round(pt.X, decimals).ToString(), 0, 0) + separator + SwmmInputWriter.PadField(width, Math.Round(pt.Y, decimals).ToString(), 0, 0));
                    }
                }
            }
        }

        internal void ClearVertices()
        {
            Vertices.Clear();
        }

        /// <summary>
        /// Fewer than three vertices cannot form a polygon, so a placeholder is drawn instead. When
        /// the settings flag is on, a message is shown and the units button is reset.
        /// </summary>
        internal override void ApplyShape(TGIS_Shape shape)
        {
            if (shape == null) return;
            if (NumVertices > 2)
            {
                WriteGeometry(shape);
            } 
            else
            {
                ApplyPlacement(shape, 1);
                var app = AppContext.MainForm;
                if (app.GetSettingsFlag())
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2650"), MessageBoxIcon.Asterisk);
                    app.ResetUnitsButton();
                }
            }
        }

        /// <summary>
        /// Builds one point list per vertex part in the same order and hands them all to the shape
        /// at once, replacing its geometry.
        /// </summary>
        internal void WriteGeometry(TGIS_Shape shape)
        {
            List<TGIS_Point>[] parts = new List<TGIS_Point>[Vertices.Count];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = new List<TGIS_Point>();
                for (int j = 0; j < Vertices[i].Count; j++)
                {
                    parts[i].Add(Vertices[i][j].ToPoint());
                }
            }
            AppHelpers.SetShapeParts(shape, parts);
        }

        /// <summary>
        /// HasGroundWater stays false unless the "GrndWater" field reads YES, ignoring case and
        /// spaces. Catalog fields 35..47 fill GWData slots 0..12, each normalized against the
        /// current SWMM version number. An empty first field stops the copy, but the equations are
        /// still read and HasGroundWater still turns true.
        /// </summary>
        internal void LoadGroundWater(TGIS_Shape shape)
        {
            double fr;
            string str;
            int i;

            HasGroundWater = false;

            str = AppHelpers.GetShapeFieldString(shape, "GrndWater");
            if (str != null && str.ToUpper().Trim() == "YES")
            {
                fr = SwmmVersions.GetVersionNumber(AppContext.MainForm.Simulation.SwmmVersion);

                for (i = 35; i < 48; i++)
                {
                    str = AppHelpers.GetShapeFieldString(shape, FieldCatalog.SubcatchFields()[i].GetShapeFieldName());
                    if (str == "" && i == 35) break;
                    var gw_index = i - 35;
                    str = ProjectLayerSync.NormalizeFieldValue(str, i, fr);
                    GWData[gw_index] = str;
                }
                GwLatFlowEqn = AppHelpers.GetShapeFieldString(shape, "LFEquation");
                GwDeepFlowEqn = AppHelpers.GetShapeFieldString(shape, "DFEquation");
                HasGroundWater = true;
            }
        }

        /// <summary>
        /// InfilData is always filled from fields 25..33. InfilModel changes only when the resolved
        /// index falls inside INFILTRATION_METHODS.
        /// </summary>
        internal void LoadInfiltration(TGIS_Shape shape)
        {
            var m = FieldCatalog.InfilModelField.FieldName;
            var infilModel = AppHelpers.GetShapeFieldString(shape, m);
            var n = ResolveInfilModel(infilModel, AppContext.MainForm.GetProject());

            for (var i = 0; i <= 8; i++)
            {
                var j = i + 25;
                InfilData[i] = AppHelpers.GetShapeFieldString(shape, FieldCatalog.SubcatchFields()[j].GetShapeFieldName());
            }

            if (n >= 0 && n < FieldCatalog.INFILTRATION_METHODS.Length)
                InfilModel = FieldCatalog.INFILTRATION_METHODS[n];
        }

        /// <summary>
        /// Without a project argument, the main form's project is used.
        /// </summary>
        internal int GetInfilModelIndex(TProject d = null)
        {
            if (d == null)
                d = AppContext.MainForm.GetProject();
            return ResolveInfilModel(InfilModel, d);
        }

        /// <summary>
        /// Text that TOptions.TryParseUnit accepts gives its own index. Otherwise the index is 0
        /// when there is no project, or the project's current unit index.
        /// </summary>
        internal int ResolveInfilModel(string value, TProject d)
        {
            int ndx;
            if (!TOptions.TryParseUnit(value, out ndx))
            {
                if (d == null)
                    ndx = 0;
                else
                    ndx = d.Options.GetUnitIndex();
            }
            return ndx;
        }

        /// <summary>
        /// If the model's catalog fields were 25, 26 and 27, the result is the slots 0, 1 and 2.
        /// </summary>
        internal int[] GetInfilParams(TProject d)
        {
            var m = ResolveInfilModel(InfilModel, d);
            // smethod_0 gives the catalog fields (25..33); InfilData holds them from slot 0.
            return Array.ConvertAll(IndexSetHelper.GetInfiltrationModelFields(m), i => i - 25);
        }

        /// <summary>
        /// The centroid is read before UpdateShape2, so UpdateShape_BaseProps writes the current
        /// position. Expression fields are applied last, using the layer's cached fields when none
        /// are passed.
        /// </summary>
        internal override void ReadShape(TGIS_Shape shape, List<LyrProp.TField> fields)
        {
            if (shape == null) return;
            shape = shape.MakeEditable();
            var pt = shape.Centroid();
            X = pt.X;
            Y = pt.Y;
            UpdateShape2(shape);
            if (fields == null) fields = LayerFieldConfig.GetCachedFields(shape.Layer);
            ShapeExtensions.ApplyExpressionFields(shape, fields);
        }

        

        /// <summary>
        /// Writes the base properties, then infiltration, then groundwater, then the shape writer's
        /// output, then seasonal patterns, land uses and loadings. Later writers can overwrite
        /// fields set by earlier ones.
        /// </summary>
        private void UpdateShape2(TGIS_Shape shape)
        {

            UpdateShape_BaseProps(shape);
            UpdateShape_Infiltration(shape);
            UpdateShape_GW(shape);
            AppContext.MainForm.GetShapeWriter().WriteShape(shape);
            SeasonalPatterns.WriteFields(shape, this, null);
            UpdateLanduses(shape);
            UpdateLoadings(shape);
        }

        /// <summary>
        /// Does nothing unless both a shape and a project exist. Fields 44..47 are first set to
        /// -99. They fall inside the groundwater range 35..47, so UpdateShape_GW replaces them when
        /// HasGroundWater is true and leaves -99 otherwise.
        /// </summary>
        internal void CreateOnLayer(TGIS_Shape shape, List<LyrProp.TField> fields)
        {

            var mapper = AppContext.MainForm;
            var d = mapper.GetProject();


            if (shape != null && d != null)
            {
                shape = shape.MakeEditable();
                mapper.LayerSync.ApplyShapeProperties(shape, fields);

                shape.SetField("Name", ID);

                for (var index = 44; index <= 47; index++)
                    shape.SetField(mapper.LayerSync.FieldDefinitions[index].GetShapeFieldName(), -99);


                UpdateShape2(shape);
                if (fields == null) fields = LayerFieldConfig.GetCachedFields(shape.Layer);
                ShapeExtensions.ApplyExpressionFields(shape, fields);

            }
        }

        /// <summary>
        /// The two equation fields are written every time, even when null. Field 50 receives "YES"
        /// or "NO", and only in the "YES" case are the GWData values formatted per slot and written
        /// to fields 35..47.
        /// </summary>
        private void UpdateShape_GW(TGIS_Shape shape)
        {
            int i, index;
            FormMain mapper = AppContext.MainForm;
            shape.SetField("LFEquation", GwLatFlowEqn);
            shape.SetField("DFEquation", GwDeepFlowEqn);

            if (HasGroundWater)
            {
                shape.SetField(mapper.LayerSync.FieldDefinitions[50].GetShapeFieldName(), "YES");
                for (i = 0; i < GWData.Length; i++)
                {
                    if (i >= MaxGWProps)
                        break;
                    var str = ChartFieldWriter.FormatValue(GWData[i], i);
                    index = i + 35;
                    mapper.SetShapeAttribute(shape, mapper.LayerSync.FieldDefinitions[index].GetShapeFieldName(), str, false, null, false);
                }
            }
            else
            {
                shape.SetField(mapper.LayerSync.FieldDefinitions[50].GetShapeFieldName(), "NO");
            }
        }

        /// <summary>
        /// Writes X, Y and catalog fields 3..22. Slot 3 comes from GeneralNotes instead of Data[3],
        /// nulls become "", and text is cut to 254 characters. String fields are set directly,
        /// others go through SetShapeAttribute, and entries with no shape field name are skipped.
        /// Field 23 receives the LID count, "0" when LIDs is null.
        /// </summary>
        private void UpdateShape_BaseProps(TGIS_Shape shape)
        {

            string nm, str;
            FormMain mapper = AppContext.MainForm;
            mapper.SetShapeAttribute(shape, "X", X, false, null, false);
            mapper.SetShapeAttribute(shape, "Y", Y, false, null, false);

            for (var i = 3; i <= 22; i++)
            {
                nm = FieldCatalog.SubcatchFields()[i].GetShapeFieldName();
                if (!string.IsNullOrEmpty(nm))
                {
                    str = i == 3 ? GeneralNotes 
                                 : Data[i];
                    if (str == null) str = "";
                    if (str.Length > 254)
                        str = str.Substring(0, 254);
                    if (FieldCatalog.SubcatchFields()[i].FieldType == TGIS_FieldType.String)
                    {
                        shape.SetField(nm, str);
                    } else
                    {
                        mapper.SetShapeAttribute(shape, nm, str, false, null, false);
                    }
                }
            }

            nm = FieldCatalog.SubcatchFields()[23].GetShapeFieldName();
            if (LIDs != null)
                str = LIDs.Count.ToString();
            else
                str = "0";
            shape.SetField(nm, str);

            WriteLengthField(shape);
        }

        /// <summary>
        /// Length = Data[7] × area factor / Data[8], written only when Data[8] is positive. With
        /// area 2, a factor of 10000 and Data[8] 100, Length is 200.
        /// </summary>
        internal void WriteLengthField(TGIS_Shape shape)
        {
            var area = AppHelpers.ParseDoubleOrZero(Data[7]);
            var v2 = AppHelpers.ParseDoubleOrZero(Data[8]);
            if (v2 > 0)
            {
                var res = area * LayerFieldConfig.GetAreaFactor() / v2;
                AppContext.MainForm.SetShapeAttribute(shape, "Length", res, false, null, false);
            }

        }

        /// <summary>
        /// The model name is written only when its index is valid. The nine InfilData slots then go
        /// to fields 25..33 in order.
        /// </summary>
        private void UpdateShape_Infiltration(TGIS_Shape shape)
        {
            var mapper = AppContext.MainForm;
            var ndx = GetInfilModelIndex(null);
            if (ndx >= 0 && ndx < FieldCatalog.INFILTRATION_METHODS.Length)
                shape.SetField(FieldCatalog.InfilModelField.FieldName, FieldCatalog.INFILTRATION_METHODS[ndx]);
            for (var i = 25; i <= 33; i++)
            {
                mapper.SetShapeAttribute(shape, FieldCatalog.SubcatchFields()[i].GetShapeFieldName(), InfilData[i - 25], false, null, false);
            }

        }


        /// <summary>
        /// Alias for GWData slot 0.
        /// </summary>
        internal string Aquifer
        {
            get
            {
                return GWData[0]; 
            }
            set
            {
                GWData[0] = value;
            }
        }

        /// <summary>
        /// Alias for GWData slot 1, the id GetGWNode looks up.
        /// </summary>
        internal string GWNode
        {
            get {
                return GWData[1];
            }
            set
            {
                GWData[1] = value;
	        }
        }

        /// <summary>
        /// Maps catalog fields 25..33 to InfilData slots, so 27 gives 2. Any other index, such as
        /// 24, gives -1 and false.
        /// </summary>
        internal bool TryGetInfilIndex(int ndx, out int ndx2)
        {
            ndx2 = -1;
            if (ndx >= 25 && ndx <= 33)
                ndx2 = ndx - 25;
            return ndx2 >= 0;
        }

        /// <summary>
        /// Reads from the subcatchment passed in, not from this instance. The result is null for an
        /// index outside 25..33.
        /// </summary>
        internal string GetInfilValue(int ndx, TSubcatch v)
        {
            string res = null;
            if (TryGetInfilIndex(ndx, out int ndx2))
                res = v.InfilData[ndx2];
            return res;
        }

        #endregion


        #region " Nested classes "

        /// <summary>
        /// One land use on the subcatchment, holding its share as text and its uncertainty mask.
        /// </summary>
        [Serializable]
        public class TCoverage
        {
            public string landuseName;
            public string Percent;
            public int Uncertain;

            public TCoverage(string name, string percent)
            {
                landuseName = name;
                Percent = percent;
            }

            public override string ToString()
            {
                return string.Format("{0}: {1}",landuseName,Percent);
            }

            /// <summary>
            /// Looks up the land-use column by name. WriteValue skips the write when no definition
            /// is found.
            /// </summary>
            public void ApplyToShape(TGIS_Shape shape)
            {
                var item = AppContext.MainForm.LayerSync.FindLandUseDefinition(landuseName);
                ApplyWith(shape, item);
            }

            internal void ApplyWith(TGIS_Shape shape, FieldCatalog.FieldDefinition field)
            {
                TLoadings.WriteValue(shape, field, Percent);
            }
        }

        /// <summary>
        /// One pollutant's initial loading as text, with its uncertainty flag.
        /// </summary>
        [Serializable]
        public class TLoadings
        {
            public string PollutName;
            public string Loadings;
            public int Uncertain;

            public TLoadings(string name, string loadings)
            {
                PollutName = name;
                Loadings = loadings;
            }

            /// <summary>
            /// Looks up the initial-buildup column by pollutant name before writing.
            /// </summary>
            public void ApplyToShape(TGIS_Shape shape)
            {
                var mainForm = AppContext.MainForm;
                var item = mainForm.LayerSync.FindInitialBuildupDefinition(PollutName);
                WriteValue(shape, item, Loadings);
            }

            public void ApplyWith(TGIS_Shape shape, FieldCatalog.FieldDefinition field)
            {
                WriteValue(shape, field, Loadings);
            }

            /// <summary>
            /// Writes nothing when the field or the shape is null. An empty or null value is
            /// written as "0".
            /// </summary>
            public static void WriteValue(TGIS_Shape shape, FieldCatalog.FieldDefinition field, string value)
            {
                if (field != null && shape != null)
                {
                    string nm = field.GetShapeFieldName();
                    if (string.IsNullOrEmpty(value)) value = "0";
                    AppContext.MainForm.SetShapeAttribute(shape, nm, value, false, null, false);
                }
            }
        }


        #endregion
    }

}
