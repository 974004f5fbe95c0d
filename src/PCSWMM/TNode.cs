/*
 * Holds one network node (a junction, outfall, divider or storage unit) and moves its data between
 * the model object and a GIS shape record. A switch on the node type sizes the attribute arrays
 * and picks the field definitions, script wrappers and layer names. LoadFromShape reads base
 * fields, then inflows, treatment and storage seepage; WriteShapeFields writes them back in a
 * matching order and ends with rim elevation and base fields. Inflows sit in case-insensitive
 * dictionaries, and only their "FLOW" entries map to shape fields. Every inflow read or write
 * refreshes an "Inflows" YES/NO field. Polygon outlines are kept as vertex parts that are rebuilt
 * from shapes, shifted, exported as text lines and written back to polygon shapes.
 */
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TatukGIS.NDK;

namespace PCSWMM
{
    /// <summary>
    /// The two subcatchment lists are NonSerialized, so they come back null after deserialization;
    /// the Clear and Add helpers below recreate them in that case.
    /// </summary>
    [Serializable]
    public class TNode : TBaseNode, IPositioned
    {
        /// <summary>
        /// Dry weather inflows keyed by name. Only the "FLOW" entry maps to node inflow fields 4 to
        /// 8; other keys are kept and only count toward the Inflows flag.
        /// </summary>
        public Dictionary<string, TInflow> DWInflow;

        /// <summary>
        /// Direct inflows, keyed like DWInflow. The "FLOW" entry maps to inflow fields 0 to 3, with
        /// its Data slots laid out by ReadDirectInflow.
        /// </summary>
        public Dictionary<string, TInflow> DXInflow;
        /// <summary>
        /// Hydrograph group
        /// </summary>
        public string IIGroup;

        /// <summary>
        /// Read from and written to node inflow field 10. HasInflows ignores it, so an area without
        /// a group does not set the Inflows flag.
        /// </summary>
        public double IIArea;

        /// <summary>
        /// Pollutant name to treatment expression, matched case-insensitively. SetTreatment and
        /// ReadTreatment never store an empty expression, so WriteTreatmentFlag can turn Count &gt;
        /// 0 into YES.
        /// </summary>
        public Dictionary<string, string> Treatment;

        /// <summary>
        /// outlet subcatchments
        /// </summary>
        [NonSerialized] //we do not want to serialize subcatchment structures
        public List<TSubcatch> OutletSubcatchments;

        /// <summary>
        /// Like OutletSubcatchments, it is filled through AddRoutedSubcatchment and emptied in
        /// ResetState.
        /// </summary>
        [NonSerialized] //we do not want to serialize subcatchment structures
        public List<TSubcatch> RoutedSubcatchments;

        /// <summary>
        /// Storage unit infiltration
        /// </summary>
        public string[] InfilData;

        /// <summary>
        /// Each inner list is one part of a polygon outline. The list stays empty for point nodes,
        /// because SyncPositionFromShape fills it only from shapes of more than two points.
        /// </summary>
        public List<List<Vertex>> Vertices;

        #region properties

        /// <summary>
        /// Counts vertices across all parts. For example, one part of 2 and one of 1 gives 3, which
        /// counts as a polygon.
        /// </summary>
        public bool IsPolygon
        {
            get { return CountVertices() > 2; }
        }

        /// <summary>
        /// A null group and an empty group both mean no RDII. ReadInflowFields stores null when the
        /// group field is blank.
        /// </summary>
        public bool HasRDII
        {
            get
            {
                return !string.IsNullOrEmpty(IIGroup);
            }
        }

        /// <summary>
        /// The null check covers a list that was not restored after deserialization.
        /// </summary>
        internal bool HasOutletSubs
        {
            get
            {
                return OutletSubcatchments != null && OutletSubcatchments.Count > 0;
            }
        }

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public TNode()
            : base()
        {
            // InitializeArrays reads ObjType, which base() has already set. The inflow and
            // treatment methods assume the dictionaries that InitializeCollections creates.
            InitializeArrays();
            InitializeCollections();

            return;
        }

        /// <summary>
        /// objectType goes to the base constructor, which fixes ObjType before the arrays are sized
        /// from it.
        /// </summary>
        public TNode(int objectType)
            : base(objectType) // call base constructor with value
        {
            InitializeArrays();
            InitializeCollections();
            return;
        }

        /// <summary>
        /// object data
        /// </summary>
        protected override void InitializeArrays()
        {
            // Any type other than the four node kinds falls to default and gets 23 data slots. The
            // Data indices used elsewhere depend on these lengths: for example, dividers (19
            // slots) have Data[12], while junctions (12 slots) do not.
            switch (base.ObjType)
            {
                default:
                    Data = new string[23];
                    UncertainData = new int[17];
                    break;

                case ObjectType.Junction:
                    Data = new string[12];
                    UncertainData = new int[9];
                    break;

                case ObjectType.Outfall:
                    Data = new string[15];
                    UncertainData = new int[6];
                    break;

                case ObjectType.Divider:
                    Data = new string[19];
                    UncertainData = new int[13];
                    break;

                case ObjectType.Storage:
                    Data = new string[23]; UncertainData = new int[21];
                    break;
            }
            return;
        }

        void InitializeCollections()
        {
            Vertices = new List<List<Vertex>>();
            // Case-insensitive keys make "flow" and "FLOW" one entry, so the "FLOW" lookups below
            // find an entry whatever its casing.
            DWInflow = new Dictionary<string, TInflow>(StringComparer.InvariantCultureIgnoreCase);
            DXInflow = new Dictionary<string, TInflow>(StringComparer.InvariantCultureIgnoreCase);
            Treatment = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            this.OutletSubcatchments = new List<TSubcatch>();
            this.RoutedSubcatchments = new List<TSubcatch>();

            IIGroup = string.Empty;
            IIArea = 0;
            // Storage infiltration always has three entries, one per field in
            // FieldCatalog.GetSeepageLossFields, and each starts as "0". Writing and loading index this
            // array by that field list, so the two lengths must stay equal.
            InfilData = new string[3];
            for (int i = 0; i < InfilData.Length; i++)
            {
                InfilData[i] = "0";
            }
        }


        /// <summary>
        /// Returns true when either inflow dictionary has any entry or an RDII group is set; IIArea
        /// alone does not count.
        /// </summary>
        internal bool HasInflows()
        {
            if (DWInflow != null && DWInflow.Count > 0)
            {
                return true;
            }

            if (DXInflow != null && DXInflow.Count > 0)
            {
                return true;
            }

            if (HasRDII)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears both inflow dictionaries, the group and the area, but not Treatment. A node with
        /// only IIArea set fails HasInflows, so its area stays and cleared is false.
        /// </summary>
        internal void ClearInflows(out bool cleared)
        {

            cleared = false;
            if (HasInflows())
            {
                this.DXInflow.Clear();
                this.DWInflow.Clear();
                this.IIGroup = string.Empty;
                this.IIArea = 0;
                cleared = true;
            }
        }

        /// <summary>
        /// Writes the flag through PyValidate.SetField, where WriteInflowFields uses
        /// FormMain.SetShapeAttribute. Both follow the HasInflows rule.
        /// </summary>
        internal void WriteInflowsFlag(TatukGIS.NDK.TGIS_Shape shape)
        {
            string value;
            if (this.HasInflows())
            {
                value = "YES";
            }
            else
            {
                value = "NO";
            }
            PyValidate.SetField(shape, "Inflows", value);
        }

        /// <summary>
        /// Types outside the four node kinds get null, so callers receive no script object for
        /// them.
        /// </summary>
        internal override PyVisualObject CreatePyVisualObject(TBaseProject project)
        {
            switch (base.ObjType)
            {
                default:
                    return null;
                case ObjectType.Junction:
                    return new PySWMMJunction(this, project);
                case ObjectType.Outfall:
                    return new PyOutfall(this, project);
                case ObjectType.Divider:
                    return new PyDivider(this, project);
                case ObjectType.Storage:
                    return new PyStorage(this, project);
            }
        }

        /// <summary>
        /// An unexpected type shows a localized message and yields null. WriteShapeFields then
        /// writes nothing, because it checks for null definitions.
        /// </summary>
        internal override FieldCatalog.FieldDefinition[] GetFieldDefinitions()
        {
            FieldCatalog.FieldDefinition[] result = null;
            switch (ObjType)
            {
                default:
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2644"), ObjType), System.Windows.Forms.MessageBoxIcon.Hand);
                    break;

                case ObjectType.Junction:
                    result = FieldCatalog.GetJunctionFields();
                    break;
                case ObjectType.Outfall:
                    result = FieldCatalog.OutfallFields();
                    break;
                case ObjectType.Divider:
                    result = FieldCatalog.GetDividerFields();
                    break;
                case ObjectType.Storage:
                    result = FieldCatalog.GetStorageUnitFields();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the number of fields defined for the node type, for example
        /// GetJunctionFields().Length for a junction, or -1 for any other type.
        /// </summary>
        internal override int GetSubTypeCode()
        {
            int result;
            switch (ObjType)
            {
                default:
                    result = -1;
                    break;
                case ObjectType.Junction:
                    result = FieldCatalog.GetJunctionFields().Length;
                    break;
                case ObjectType.Outfall:
                    result = FieldCatalog.OutfallFields().Length;
                    break;
                case ObjectType.Divider:
                    result = FieldCatalog.GetDividerFields().Length;
                    break;
                case ObjectType.Storage:
                    result = FieldCatalog.GetStorageUnitFields().Length;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks only dry weather inflows. It returns true at the first entry with a
        /// chainedInflow, and false for a null or empty dictionary or when no entry is chained.
        /// </summary>
        internal bool HasInflowTables()
        {
            bool result;
            if (this.DWInflow == null || this.DWInflow.Count == 0)
            {
                result = false;
            }
            else
            {

                foreach (TInflow tinflow in this.DWInflow.Values)
                {

                    if (tinflow.chainedInflow != null)
                    {
                        return true;
                    }
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the sum of Data[7] and Data[8], with unparseable text read as 0 and no rounding.
        /// For outfalls the result is Data[7] alone, where WriteRimElevation writes nothing.
        /// </summary>
        internal double GetRimElevation()
        {
            double DWInflowBase = AppHelpers.ParseDoubleOrZero(this.Data[7]);
            double DWPattern = 0;
            if (ObjType != ObjectType.Outfall)
            {
                DWPattern = AppHelpers.ParseDoubleOrZero(this.Data[8]);
            }
            return DWInflowBase + DWPattern;
        }

        /// <summary>
        /// Passes this node's ID to MergePatterns of each chained dry weather inflow; direct
        /// inflows are untouched.
        /// </summary>
        internal void AssignInflowNodeIds()
        {
            foreach (TInflow tinflow in this.DWInflow.Values)
            {
                if (tinflow.chainedInflow != null)
                {
                    tinflow.MergePatterns(this.ID);
                }
            }
        }


        /// <summary>
        /// Counts from Junction, so Junction maps to 1 and each later enum member to its distance
        /// from Junction plus one. GetTableName and GetLayerName index their arrays with the same
        /// value.
        /// </summary>
        internal override int GetShapeLayerType()
        {
            return this.ObjType - ObjectType.Junction + 1;
        }

        internal override string GetTableName()
        {
            return AppConstants.ObjectTypeNames[this.ObjType - ObjectType.Junction + 1];
        }

        internal override string GetLayerName()
        {
            return AppConstants.DisplayLabels()[this.ObjType - ObjectType.Junction + 1];
        }

        /// <summary>
        /// Empties the subcatchment lists after the base reset, recreating them if they are null.
        /// </summary>
        internal override void ResetState()
        {

            base.ResetState();
            this.ClearOutletSubcatchments();
            this.ClearRoutedSubcatchments();
        }


        /// <summary>
        /// Recreating the list covers a node whose NonSerialized list came back null.
        /// </summary>
        internal void ClearRoutedSubcatchments()
        {

            if (this.RoutedSubcatchments == null)
            {
                this.RoutedSubcatchments = new List<TSubcatch>();
                return;
            }
            this.RoutedSubcatchments.Clear();
        }

        /// <summary>
        /// There is no duplicate check, so a subcatchment added twice appears twice.
        /// </summary>
        internal void AddRoutedSubcatchment(TSubcatch subcatch)
        {


            if (this.RoutedSubcatchments == null)
            {
                this.RoutedSubcatchments = new List<TSubcatch>();
            }
            this.RoutedSubcatchments.Add(subcatch);
        }


        internal void ClearOutletSubcatchments()
        {

            if (this.OutletSubcatchments == null)
            {
                this.OutletSubcatchments = new List<TSubcatch>();
                return;
            }

            this.OutletSubcatchments.Clear();
        }

        internal void AddOutletSubcatchment(TSubcatch subcatch)
        {
            if (this.OutletSubcatchments == null)
            {
                this.OutletSubcatchments = new List<TSubcatch>();
            }
            this.OutletSubcatchments.Add(subcatch);
        }


        /// <summary>
        /// After the base call, an outfall adds the subcatchment named in Data[9] as a downstream
        /// object, looked up in the current project. A divider adds the link named in Data[12],
        /// looked up in any link list. Blank IDs add nothing, and other node types keep only what
        /// the base leaves.
        /// </summary>
        internal override void RemoveOutletLinks()
        {
            base.RemoveOutletLinks();
            string subcatchId;
            if (this.ObjType == ObjectType.Outfall)
            {
                subcatchId = this.Data[9];
                if (!string.IsNullOrEmpty(subcatchId))
                {
                    TSubcatch subcatch = AppContext.MainForm.GetProject().LookupSubcatch(subcatchId);
                    base.AddDownstream(subcatch);
                    return;
                }
            }
            else if (this.ObjType == ObjectType.Divider)
            {
                subcatchId = this.Data[12];
                if (!string.IsNullOrEmpty(subcatchId))
                {
                    TLink link = AppContext.MainForm.GetProject().FindLinkInAnyList(subcatchId);
                    base.AddDownstream(link);
                }
            }
        }

        /// <summary>
        /// Sets the sort key for every attached link: an orifice gets Data[5] parsed (0 if
        /// unparseable), and every other link gets 0. SortLinksByLength orders by these values.
        /// </summary>
        internal void UpdateLinkLengths()
        {

            for (int i = 0; i < this.Links.Count; i++)
            {
                TLink tlink = this.Links[i];
                if (tlink.ObjType == ObjectType.Orifice)
                {
                    tlink.Length = AppHelpers.ParseDoubleOrZero(tlink.Data[5]);
                }
                else
                {
                    tlink.Length = 0.0;
                }
            }
        }

        /// <summary>
        /// In-place exchange sort, ascending by Length, with quadratic comparisons. Lengths 5, 0, 3
        /// become 0, 5, 3 after i=0 and 0, 3, 5 after i=1. Equal lengths can swap order: 2a, 2b, 1
        /// ends as 1, 2b, 2a.
        /// </summary>
        internal void SortLinksByLength()
        {
            for (int i = 0; i < this.Links.Count - 1; i++)
            {
                for (int j = i + 1; j < this.Links.Count; j++)
                {
                    if (this.Links[j].Length < this.Links[i].Length)
                    {
                        TLink value = this.Links[i];
                        this.Links[i] = this.Links[j];
                        this.Links[j] = value;
                    }
                }
            }
        }





        /// <summary>
        /// Writes typed fields, inflows, treatment fields and flag, storage seepage, rim elevation
        /// and then base fields, all to the editable shape MakeEditable returns. A null shape or
        /// null definitions writes nothing, not even base fields. The fields argument reaches only
        /// the base call.
        /// </summary>
        internal override void WriteShapeFields(TatukGIS.NDK.TGIS_Shape shape, List<LyrProp.TField> fields)
        {
            FieldCatalog.FieldDefinition[] definitions = this.GetFieldDefinitions();
            FormMain frm = AppContext.MainForm;
            if (shape != null && definitions != null)
            {
                shape = shape.MakeEditable();
                this.WriteFieldsToShape(definitions, shape);

                this.WriteInflowFields(shape, null);
                // A non-null empty list stops WriteTreatmentFlag from looking up the layer's
                // treatment fields.
                List<LyrProp.TField> list = new List<LyrProp.TField>();
                this.WriteTreatmentFields(shape, null, list);
                if (this.ObjType == ObjectType.Storage)
                {
                    // Fields with empty names are skipped but the index still advances, keeping
                    // InfilData[i] paired with field i.
                    for (int i = 0; i < FieldCatalog.GetSeepageLossFields().Length; i++)
                    {
                        string fieldName = FieldCatalog.GetSeepageLossFields()[i].ShortName;
                        if (fieldName != "")
                        {
                            frm.SetShapeAttribute(shape, fieldName, this.InfilData[i], false, null, false);
                        }
                    }
                }

                this.WriteRimElevation(shape);
                base.WriteShapeFields(shape, fields);
            }
        }


        /// <summary>
        /// For every type except outfalls, writes RimElev as Data[7] + Data[8] rounded to three
        /// decimals, with unparseable text read as 0. For example, "10.1234" and "2.0005" give
        /// 12.1239, which is written as 12.124.
        /// </summary>
        void WriteRimElevation(TatukGIS.NDK.TGIS_Shape shape)
        {

            if (shape == null)
            {
                return;
            }
            if (this.ObjType != ObjectType.Outfall)
            {
                double MaxDepth = AppHelpers.ParseDoubleOrZero(this.Data[7]);
                double InvertBelowSurface;
                if (this.ObjType == ObjectType.Junction)
                {
                    InvertBelowSurface = AppHelpers.ParseDoubleOrZero(this.Data[8]);
                }
                else if (this.ObjType == ObjectType.Storage)
                {
                    InvertBelowSurface = AppHelpers.ParseDoubleOrZero(this.Data[8]);
                }
                else
                {
                    InvertBelowSurface = AppHelpers.ParseDoubleOrZero(this.Data[8]);
                }
                double rimElevation = Math.Round(MaxDepth + InvertBelowSurface, 3);


                shape.SetField("RimElev", (object)rimElevation);

            }


        }

        /// <summary>
        /// A null or empty expression removes the pollutant; otherwise the expression is added or
        /// replaced. Keys match case-insensitively, so "TSS" replaces an entry stored as "tss".
        /// </summary>
        internal void SetTreatment(string pollutant, string expression)
        {

            if (string.IsNullOrEmpty(expression))
            {
                if (this.Treatment.ContainsKey(pollutant))
                {
                    this.Treatment.Remove(pollutant);
                }
            }
            else if (this.Treatment.ContainsKey(pollutant))
            {
                this.Treatment[pollutant] = expression;
            }
            else
            {
                this.Treatment.Add(pollutant, expression);
            }
        }



        /// <summary>
        /// Runs only with a shape and a set gclass38_2 array. For each entry, the field from
        /// GetLayerFieldName gets this node's expression for ModelObjectName, or empty text, which
        /// blanks untreated pollutants. Events on a PcswmmVectorLayer are paused for the batch and
        /// resumed in finally, even after an error. Errors go into the list only when one is given.
        /// </summary>
        internal void WriteTreatmentFields(TatukGIS.NDK.TGIS_Shape shape, List<string> errors, List<LyrProp.TField> fields)
        {
            string name, key, value;
            FormMain frm = AppContext.MainForm;
            if (shape != null && frm.gclass27_0.gclass38_2 != null)
            {
                PcswmmVectorLayer layerDb = null;
                bool eventsSuspended = false;
                try
                {

                    if (shape.Layer is PcswmmVectorLayer vectorLayer)
                    {
                        layerDb = vectorLayer;
                        layerDb.SuspendFieldEvents();
                        eventsSuspended = true;
                    }

                    for (int i = 0; i < frm.gclass27_0.gclass38_2.Length; i++)
                    {
                        key = frm.gclass27_0.gclass38_2[i].ModelObjectName;
                        name = frm.gclass27_0.gclass38_2[i].GetLayerFieldName();
                        if (this.Treatment != null && this.Treatment.ContainsKey(key))
                        {
                            this.Treatment.TryGetValue(key, out value);
                        }
                        else
                        {
                            value = string.Empty;
                        }
                        shape.SetField(name, value);
                    }
                    this.WriteTreatmentFlag(shape, fields);
                }
                catch (Exception ex)
                {
                    if (errors != null)
                    {
                        errors.Add(AppHelpers.GetExceptionDetails(ex));
                    }
                }
                finally
                {
                    if (eventsSuspended)
                    {
                        layerDb.ResumeFieldEvents();
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Collects every treatment field name plus the flag field name (junction field 6), then
        /// returns the matching field entries from the layer.
        /// </summary>
        List<LyrProp.TField> GetTreatmentFields(TGIS_LayerVector layer)
        {
            FormMain frm = AppContext.MainForm;
            List<string> list = new List<string>();
            for (int i = 0; i < frm.gclass27_0.gclass38_2.Length; i++)
            {
                string key = frm.gclass27_0.gclass38_2[i].GetLayerFieldName();
                list.Add(key);
            }
            string key2 = FieldCatalog.GetJunctionFields()[6].ShortName;
            list.Add(key2);
            return LayerFieldConfig.GetFieldsByNames((TatukGIS.NDK.TGIS_LayerVector)layer, list.ToArray());
        }

        /// <summary>
        /// Rebuilds the direct "FLOW" inflow from the shape. Slots 0 and 2 get "FLOW", 1 the series
        /// from field 2, 3 "1.0", 4 the scale from field 3, 5 the baseline from field 0 and 6 the
        /// text of field 1. WriteInflowFields writes slots 5, 6, 1 and 4 back to fields 0 to 3.
        /// </summary>
        bool ReadDirectInflow(TatukGIS.NDK.TGIS_Shape shape)
        {


            string fieldValue;
            float baseline;
            string name = FieldCatalog.GetNodeInflowFields()[2].ShortName;
            fieldValue = AppHelpers.GetShapeFieldString(shape, name);
            name = FieldCatalog.GetNodeInflowFields()[0].GetLayerFieldName();
            baseline = AppHelpers.ToFloatOrZero((object)shape.GetField(name));
            // The old entry is removed first, so a shape without direct inflow leaves none behind.
            if (this.DXInflow.ContainsKey("FLOW"))
            {
                this.DXInflow.Remove("FLOW");
            }
            // Returns false only when both the series and the baseline are absent. A series with
            // baseline 0, or a baseline with no series, still creates an entry.
            if (!(fieldValue != "") && baseline == 0f)
            {
                return false;
            }
            name = FieldCatalog.GetNodeInflowFields()[3].ShortName;
            // Blank or unparseable scale text becomes 0 and is stored as "0".
            float scaleFactor = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, name));
            TInflow tInflow = new TInflow(true);
            tInflow.Data[0] = "FLOW";
            tInflow.Data[1] = fieldValue;
            tInflow.Data[2] = "FLOW";
            tInflow.Data[3] = "1.0";
            tInflow.Data[4] = scaleFactor.ToString() ?? "";
            tInflow.Data[5] = baseline.ToString() ?? "";
            tInflow.Data[6] = AppHelpers.GetShapeFieldString(shape, FieldCatalog.GetNodeInflowFields()[1].ShortName);
            this.DXInflow.Add("FLOW", tInflow);
            return true;
        }

        /// <summary>
        /// The base result is returned unchanged; the inflow, treatment and seepage reads that
        /// follow do not affect it. Seepage is read only for storage units.
        /// </summary>
        internal override bool LoadFromShape(TatukGIS.NDK.TGIS_Shape shape, FieldCatalog.FieldDefinition[] fieldDefinitions)
        {

            bool result = base.LoadFromShape(shape, fieldDefinitions);
            this.ReadInflowFields(shape);
            ReadTreatment(shape);
            if (this.ObjType == ObjectType.Storage)
            {
                for (int i = 0; i < FieldCatalog.GetSeepageLossFields().Length; i++)
                {
                    string name = FieldCatalog.GetSeepageLossFields()[i].ShortName;
                    this.InfilData[i] = AppHelpers.GetShapeFieldString(shape, name);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces Treatment with the non-empty values of the treatment fields, keyed by
        /// ModelObjectName, then writes the YES/NO flag back to the shape. If a step throws, for
        /// example when two names differ only in case and Add meets a duplicate key, the entries
        /// added so far remain and the exception stops here.
        /// </summary>
        void ReadTreatment(TatukGIS.NDK.TGIS_Shape shape)
        {

            string name, key, value;
            FormMain frm = AppContext.MainForm;
            if (shape != null && frm.gclass27_0.gclass38_2 != null)
            {
                try
                {
                    this.Treatment.Clear();
                    for (int i = 0; i < frm.gclass27_0.gclass38_2.Length; i++)
                    {
                            name = frm.gclass27_0.gclass38_2[i].GetLayerFieldName();
                            key = frm.gclass27_0.gclass38_2[i].ModelObjectName;
                            value = AppHelpers.GetShapeFieldString(shape, name);
                            if (!string.IsNullOrEmpty(value))
                            {
                                this.Treatment.Add(key, value);
                            }
                    }
                    this.WriteTreatmentFlag(shape, null);
                }
                catch (Exception ex)
                {
                    AppHelpers.GetExceptionDetails(ex);
                }
            }
        }
        /// <summary>
        /// The flag field is junction field 6 for every node type. When fields is null, the layer's
        /// treatment fields are looked up and passed to SetShapeAttribute.
        /// </summary>
        internal void WriteTreatmentFlag(TatukGIS.NDK.TGIS_Shape shape, List<LyrProp.TField> fields = null)
        {
            FormMain frm = AppContext.MainForm;
            string fieldName = FieldCatalog.GetJunctionFields()[6].ShortName;

            if (fields == null)
            {
                fields = GetTreatmentFields(shape.Layer);
            }

            if (this.Treatment.Count > 0)
            {
                frm.SetShapeAttribute(shape, fieldName, "YES", false, fields, false);
                return;
            }

            frm.SetShapeAttribute(shape, fieldName, "NO", false, fields, false);
        }

        /// <summary>
        /// Removes the dry weather "FLOW" entry and recreates it only when field 4 parses to
        /// non-zero; text such as "abc" parses to 0 and gives none. The raw base text goes to
        /// Data[1] and pattern fields 5 to 8 to Data[2] to Data[5]. WriteInflowFields maps field
        /// index to Data[index - 3], so field 6 maps to Data[3].
        /// </summary>
        bool ReadDryWeatherInflow(TatukGIS.NDK.TGIS_Shape shape)
        {

            string name = FieldCatalog.GetNodeInflowFields()[4].ShortName;
            string inflowBaseValue = AppHelpers.GetShapeFieldString(shape, name);
            float DWInflowBase = AppHelpers.ParseFloatOrZero(inflowBaseValue);
            if (this.DWInflow.ContainsKey("FLOW"))
            {
                this.DWInflow.Remove("FLOW");
            }
            if (DWInflowBase != 0f)
            {
                name = FieldCatalog.GetNodeInflowFields()[5].ShortName;
                string pattern1 = AppHelpers.GetShapeFieldString(shape, name);
                name = FieldCatalog.GetNodeInflowFields()[6].ShortName;
                string pattern2 = AppHelpers.GetShapeFieldString(shape, name);
                name = FieldCatalog.GetNodeInflowFields()[7].ShortName;
                string pattern3 = AppHelpers.GetShapeFieldString(shape, name);
                name = FieldCatalog.GetNodeInflowFields()[8].ShortName;
                string pattern4 = AppHelpers.GetShapeFieldString(shape, name);
                TInflow tInflow = new TInflow(false);
                tInflow.Data[0] = "FLOW";
                tInflow.Data[1] = inflowBaseValue;
                tInflow.Data[2] = pattern1;
                tInflow.Data[3] = pattern2;
                tInflow.Data[4] = pattern3;
                tInflow.Data[5] = pattern4;
                DWInflow.Add("FLOW", tInflow);
                return true;
            }
            return false;
        }



        /// <summary>
        /// Reads direct, dry weather and RDII data, then sets the shape's Inflows field. A blank
        /// group field stores null, and IIArea is parsed regardless, with blank text read as 0.
        /// After the flag is written, layer fields tied to the Inflows attribute are recomputed.
        /// </summary>
        public void ReadInflowFields(TatukGIS.NDK.TGIS_Shape shape)
        {
            string fieldName, fieldText, groupName;
            bool hasInflows = false;
            if (shape == null)
            {
                return;
            }
            shape = shape.MakeEditable();
            if (this.ReadDirectInflow(shape))
            {
                hasInflows = true;
            } if (this.ReadDryWeatherInflow(shape))
            {
                hasInflows = true;
            }
            fieldName = FieldCatalog.GetNodeInflowFields()[9].ShortName;
            groupName = AppHelpers.GetShapeFieldString(shape, fieldName);
            if (!string.IsNullOrEmpty(groupName))
            {
                this.IIGroup = groupName;
                if (this.HasRDII)
                {
                    hasInflows = true;
                }
            }
            else
            {
                this.IIGroup = null;
            }
            fieldName = FieldCatalog.GetNodeInflowFields()[10].GetLayerFieldName();
            fieldText = AppHelpers.GetShapeFieldString(shape, fieldName);

            this.IIArea = AppHelpers.ParseDoubleOrZero(fieldText);

            // The count check also catches entries under keys other than "FLOW", which the two
            // readers leave in place.
            if (!hasInflows)
            {
                if (this.DXInflow.Count > 0)
                {
                    hasInflows = true;
                }
                else if (this.DWInflow.Count > 0)
                {
                    hasInflows = true;
                }
            }
            List<LyrProp.TField> inflowFields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Inflows");
            if (hasInflows)
            {
                fieldText = "YES";
            }
            else
            {
                fieldText = "NO";
            }
            shape.SetField("Inflows", fieldText);
            if (inflowFields != null && inflowFields.Count > 0)
            {
                ShapeExtensions.ApplyExpressionFields(shape, inflowFields);
            }
        }

        /// <summary>
        /// Writes to the node's own shape, if GetShape finds one, without collecting errors.
        /// </summary>
        public void RefreshShapeInflows()
        {
            TGIS_Shape shape = GetShape();
            if (shape != null)
            {
                WriteInflowFields(shape, null);
            }
        }

        /// <summary>
        /// Pushes the "FLOW" entries, the RDII group and area, and the Inflows flag into the shape,
        /// skipping fields whose layer name is empty. An exception stops the remaining writes and
        /// goes to errors when given. Paused field events are resumed in finally.
        /// </summary>
        public void WriteInflowFields(TatukGIS.NDK.TGIS_Shape shape, List<string> errors)
        {

            string name, value;
            int index;
            bool hasInflows = false;
            FormMain frm = AppContext.MainForm;
            TInflow timflowDX;
            TInflow timflowDW;
            PcswmmVectorLayer layerDb = null;
            bool eventsSuspended = false;
            if (shape == null)
            {
                return;
            }
            try
            {
                shape = shape.MakeEditable();
                if (shape.Layer is PcswmmVectorLayer vectorLayer)
                {
                    layerDb = vectorLayer;
                    layerDb.SuspendFieldEvents();
                    eventsSuspended = true;
                }
                DXInflow.TryGetValue("FLOW", out timflowDX);
                DWInflow.TryGetValue("FLOW", out timflowDW);
                // Field 0 gets Data[5] (baseline), field 1 Data[6], field 2 Data[1] (series) and
                // field 3 Data[4] (scale), the inverse of ReadDirectInflow.
                if (timflowDX != null)
                {
                    for (index = 0; index <= 3; index++)
                    {
                        if (index == 0)
                        {
                            value = timflowDX.Data[5];
                        }
                        else if (index == 1)
                        {
                            value = timflowDX.Data[6];
                        }
                        else if (index == 2)
                        {
                            value = timflowDX.Data[1];
                        }
                        else
                        {
                            if (index != 3)
                            {
                                continue;
                            }
                            value = timflowDX.Data[4];
                        }
                        name = FieldCatalog.GetNodeInflowFields()[index].GetLayerFieldName();
                        if (value == null)
                        {
                            value = "";
                        }
                        // Values longer than 254 characters are cut to their first 254.
                        if (value.Length > 254)
                        {
                            value = value.Substring(0, 254);
                        }
                        if (name != "")
                        {
                            frm.SetShapeAttribute(shape, name, value, false, null, false);
                        }
                    }
                    hasInflows = true;
                }
                else

                {
                    // Without a direct inflow the fields get 0 baseline, 1.0 scale and empty text
                    // for fields 1 and 2, so a later ReadDirectInflow creates no entry.
                    for (index = 0; index <= 3; index++)
                    {
                        name = FieldCatalog.GetNodeInflowFields()[index].GetLayerFieldName();
                        if (name != "")
                        {
                            if (index == 3)
                            {
                                frm.SetShapeAttribute(shape, name, "1.0", false, null, false);
                            }
                            else if (index == 0)
                            {
                                frm.SetShapeAttribute(shape, name, "0", false, null, false);
                            }
                            else
                            {
                                frm.SetShapeAttribute(shape, name, "", false, null, false);
                            }
                        }
                    }
                }

                // Fields 4 to 8 take Data[1] to Data[5]; for example, field 8 reads Data[5].
                if (timflowDW != null)
                {
                    for (index = 4; index <= 8; index++)
                    {
                        name = FieldCatalog.GetNodeInflowFields()[index].GetLayerFieldName();
                        value = timflowDW.Data[(index - 4) + 1];
                        if (value == null)
                        {
                            value = "";
                        }
                        if (value.Length > 254)
                        {
                            value = value.Substring(0, 254);
                        }
                        if (name != "")
                        {
                            frm.SetShapeAttribute(shape, name, value, false, null, false);
                        }
                    }
                    hasInflows = true;
                }
                else
                {
                    // Field 4 is set to "0", which ReadDryWeatherInflow treats as no inflow, and
                    // the pattern fields are emptied.
                    for (index = 4; index <= 8; index++)
                    {
                        name = FieldCatalog.GetNodeInflowFields()[index].GetLayerFieldName();
                        if (name != "")
                        {
                            if (index == 4)
                            {
                                frm.SetShapeAttribute(shape, name, "0", false, null, false);
                            }
                            else
                            {
                                frm.SetShapeAttribute(shape, name, "", false, null, false);
                            }
                        }
                    }
                }
                // Group and area are written without an empty-name check, and a null IIGroup is
                // passed as is.
                name = FieldCatalog.GetNodeInflowFields()[9].GetLayerFieldName();
                frm.SetShapeAttribute(shape, name, this.IIGroup, false, null, false);
                name = FieldCatalog.GetNodeInflowFields()[10].GetLayerFieldName();
                frm.SetShapeAttribute(shape, name, this.IIArea, false, null, false);
                if (this.HasRDII)
                {
                    hasInflows = true;
                }
                // Falling back to the counts makes the flag match HasInflows even for entries
                // under other keys.
                if (!hasInflows)
                {
                    if (this.DXInflow.Count > 0)
                    {
                        hasInflows = true;
                    }
                    else if (this.DWInflow.Count > 0)
                    {
                        hasInflows = true;
                    }
                }
                name = "Inflows";
                if (hasInflows)
                {
                    frm.SetShapeAttribute(shape, name, "YES", false, null, false);
                }
                else
                {
                    frm.SetShapeAttribute(shape, name, "NO", false, null, false);
                }
            }
            catch (Exception ex)
            {
                if (errors != null)
                {
                    errors.Add(AppHelpers.GetExceptionDetails(ex));
                }
            }
            finally
            {
                if (eventsSuspended)
                {
                    layerDb.ResumeFieldEvents();
                }
            }
            return;
        }

        /// <summary>
        /// Replaces this node's inflows, RDII group and area, and treatments with the source's
        /// values. The target dictionaries keep their own case-insensitive comparers.
        /// </summary>
        internal void CopyInflowsFrom(TNode source)
        {

            this.DXInflow.Clear();
            foreach (KeyValuePair<string, TInflow> keyValuePair in source.DXInflow)
            {
                this.DXInflow.Add(keyValuePair.Key, keyValuePair.Value);
            }
            this.DWInflow.Clear();
            foreach (KeyValuePair<string, TInflow> keyValuePair2 in source.DWInflow)
            {
                this.DWInflow.Add(keyValuePair2.Key, keyValuePair2.Value);
            }
            this.IIGroup = source.IIGroup;
            this.IIArea = source.IIArea;

            this.Treatment.Clear();
            foreach (KeyValuePair<string, string> keyValuePair3 in source.Treatment)
            {
                this.Treatment.Add(keyValuePair3.Key, keyValuePair3.Value);
            }
        }

        internal void ClearVertices()
        {
            this.Vertices.Clear();
        }


        /// <summary>
        /// Writes one line per vertex: the ID padded to 16, then X and Y rounded to digits and
        /// padded to width, joined by separator. Null or empty parts are skipped. Each written part
        /// after index 0 is preceded by a line with its 1-based number; for example, index 1 of
        /// node S1 gives ";Part2: S1".
        /// </summary>
        internal void ExportVertices(Action<string> writeLine, char separator, int digits, int width)
        {
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                if (this.Vertices[i] != null && this.Vertices[i].Count != 0)
                {
                    if (i > 0)
                    {
                        writeLine("" + ";Part" + (i + 1).ToString() + ": " + this.ID);
                    }
                    for (int j = 0; j < this.Vertices[i].Count; j++)
                    {
                        Vertex vertex = this.Vertices[i][j];
                        writeLine(SwmmInputWriter.PadField(16, this.ID, 0, 0) + separator.ToString() + SwmmInputWriter.PadField(width, Math.Round(vertex.X, digits).ToString() ?? "", 0, 0) + separator.ToString() + SwmmInputWriter.PadField(width, Math.Round(vertex.Y, digits).ToString() ?? "", 0, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Leaves exactly one part: the given list itself. Later AddVertex calls therefore append
        /// to the caller's list.
        /// </summary>
        internal void SetVertices(List<Vertex> vertices)
        {
            this.Vertices.Clear();
            this.Vertices.Add(vertices);
        }


        /// <summary>
        /// The part is added to Vertices before it is filled, and each point is converted through
        /// the Vertex constructor.
        /// </summary>
        private void AddVertexPart(List<TatukGIS.NDK.TGIS_Point> points)
        {
            List<Vertex> part = new List<Vertex>();
            this.Vertices.Add(part);
            for (int i = 0; i < points.Count; i++)
            {
                part.Add(new Vertex(points[i]));
            }
        }

        /// <summary>
        /// Existing vertices are cleared first, and only shapes with more than two points rebuild
        /// parts, so a point shape leaves the node non-polygon. The base sync runs last in both
        /// cases.
        /// </summary>
        internal override void SyncPositionFromShape(TatukGIS.NDK.TGIS_Shape shape)
        {

            this.Vertices.Clear();
            if (shape != null && shape.GetNumPoints() > 2)
            {

                List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
                for (int i = 0; i < parts.Length; i++)
                {
                    AddVertexPart(parts[i]);
                }

            }
            base.SyncPositionFromShape(shape);
        }



        int CountVertices()
        {
            int result = 0;

            for (int i = 0; i < this.Vertices.Count; i++)
            {
                if (this.Vertices[i] != null)
                {
                    result += this.Vertices[i].Count;
                }
            }
            return result;
        }

        /// <summary>
        /// Appends to the last part, creating a first part when there is none. With no parts
        /// partIndex stays 0 after AddEmptyVertexPart; with three parts it becomes 2.
        /// </summary>
        public void AddVertex(double x, double y)
        {
            Vertex item = new Vertex(x, y);
            int partIndex = this.Vertices.Count;
            if (partIndex == 0)
            {
                this.AddEmptyVertexPart();
            }
            else
            {
                partIndex--;
            }
            this.Vertices[partIndex].Add(item);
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
        /// Starts a new part, so following AddVertex calls append to it.
        /// </summary>
        internal void AddEmptyVertexPart()
        {

            List<Vertex> item = new List<Vertex>();
            this.Vertices.Add(item);
        }

        /// <summary>
        /// Shifts every vertex by dx and dy, storing a new Vertex in each slot, then lets the base
        /// offset its own position.
        /// </summary>
        internal override void Offset(double dx, double dy)
        {

            if (this.Vertices != null)
            {
                for (int i = 0; i < this.Vertices.Count; i++)
                {
                    for (int j = 0; j < this.Vertices[i].Count; j++)
                    {
                        this.Vertices[i][j] = new Vertex(this.Vertices[i][j].X + dx, this.Vertices[i][j].Y + dy);
                    }
                }
            }
            base.Offset(dx, dy);
        }

        /// <summary>
        /// Only polygon shapes receive the vertex parts, each converted point by point in order.
        /// The follow-up is the base SyncPositionFromShape, not this class's override, so Vertices
        /// are not cleared and rebuilt from the shape just written. Other shape types use the base
        /// write.
        /// </summary>
        internal override void WriteGeometry(TGIS_Shape shape)
        {

            if (shape.ShapeType == TGIS_ShapeType.Polygon)
            {
                List<TGIS_Point>[] parts = new List<TGIS_Point>[this.Vertices.Count];
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = new List<TGIS_Point>();
                    for (int j = 0; j < this.Vertices[i].Count; j++)
                    {
                        parts[i].Add(this.Vertices[i][j].ToPoint());
                    }
                }
                AppHelpers.SetShapeParts(shape, parts);
                base.SyncPositionFromShape(shape);
                return;
            }
            base.WriteGeometry(shape);
        }
    }
}
