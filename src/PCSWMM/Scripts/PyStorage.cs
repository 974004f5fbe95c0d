/*
 * Exposes a storage node to scripts through two stored string arrays. Data holds the geometry and
 * curve fields at positions 8 to 22, and InfilData holds three infiltration values at positions 0
 * to 2. Data fields are written through PyNode's SetValueField, SetListField and SetNameField with
 * the storage field catalog. Infiltration fields instead go through the private setInfilField,
 * which checks the number and, for the current project, formats it against the node's shape and
 * calls Changed(). StorageCurveType is the only setter whose allowed values depend on application
 * state.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyStorage : PyNode
    {
        public object Depth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[8]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 8, value);
            }
        }
        public object InitialDepth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[9]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 9, value);
            }
        }
        public object SurchargeDepth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[10]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 10, value);
            }
        }
        /// <summary>
        /// EvapFactor reads position 12. Position 11 is not exposed by any property in this class.
        /// </summary>
        public object EvapFactor
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[12]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 12, value);
            }
        }
        public object Seepage
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[13]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 13, value);
            }
        }
        public string StorageCurveType
        {
            get
            {
                return this.TheNode.Data[14];
            }
            set
            {
                // The basic list applies only when all three conditions hold together: the node
                // belongs to the current project, a main form exists, and that form reports no
                // extended shape support. In any other case, such as a null MainForm or a node
                // from another project, the value is validated against the extended list.
                if (this.IsCurrentProject && AppContext.MainForm != null && !AppContext.MainForm.SupportsExtendedStorageShapes())
                    this.SetListField(FieldCatalog.GetStorageFields(), 14, FieldCatalog.StorageCurveTypesBasic, value);
                else
                    this.SetListField(FieldCatalog.GetStorageFields(), 14, FieldCatalog.StorageCurveTypesExtended, value);
            }
        }
        public object FunctionExp
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[16]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 16, value);
            }
        }
        public object FunctionConst
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[17]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 17, value);
            }
        }
        /// <summary>
        /// FunctionCoeff is at position 15, ahead of FunctionExp at 16 and FunctionConst at 17,
        /// even though it is declared after them.
        /// </summary>
        public object FunctionCoeff
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[15]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 15, value);
            }
        }
        public string Curve
        {
            get
            {
                return this.TheNode.Data[18];
            }
            set
            {
                this.SetNameField(FieldCatalog.GetStorageFields(), 18, value);
            }
        }
        public object MajorLength
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[19]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 19, value);
            }
        }
        public object MinorLength
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[20]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 20, value);
            }
        }
        public object SideSlope
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[21]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 21, value);
            }
        }
        public object Height
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[22]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetStorageFields(), 22, value);
            }
        }
        /// <summary>
        /// SuctionHead, Conductivity and InitialDeficit index InfilData rather than Data, and they
        /// write through setInfilField instead of the base class helpers.
        /// </summary>
        public object SuctionHead
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.InfilData[0]);
            }
            set
            {
                this.setInfilField(0, value);
            }
        }
        public object Conductivity
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.InfilData[1]);
            }
            set
            {
                this.setInfilField(1, value);
            }
        }
        public object InitialDeficit
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.InfilData[2]);
            }
            set
            {
                this.setInfilField(2, value);
            }
        }
        internal PyStorage(TNode node, TBaseProject project)
            : base(node, project)
        {
        }
        /// <summary>
        /// attr_Index addresses both InfilData and the GetStorageInfilFields list, so the two must
        /// line up. For Conductivity, index 1 takes its field name from catalog position 1 and
        /// stores the result in InfilData[1].
        /// </summary>
        private void setInfilField(int attr_Index, object value)
        {
            // The number check runs before the branch, so values are checked on both the
            // current-project path and the plain store below.
            PyValidate.CheckNumber(value);
            if (this.IsCurrentProject)
            {
                string name = FieldCatalog.GetStorageInfilFields()[attr_Index].Name;
                // The text stored is what PyValidate.SetField returns for this shape and field
                // name, not value.ToString(). Changed() then runs, and the early return keeps the
                // fallback store below from overwriting that text.
                string text = PyValidate.SetField(this.TheNode.GetShape(), name, value);
                this.TheNode.InfilData[attr_Index] = text;
                this.Changed();
                return;
            }
            // Outside the current project, the value is stored as its plain string form, or as
            // null for a null value, with no SetField formatting and no Changed() call.
            this.TheNode.InfilData[attr_Index] = ((value != null) ? value.ToString() : null);
        }
    }
}
