/*
 * Presents an outlet link's attributes at Data positions 5 through 10 as script properties.
 * Getters read the strings directly or parse numbers with AppHelpers.ParseDoubleOrZero, and
 * setters write through PyLink's SetValueField, SetListField or SetNameField using the outlet
 * field catalog.
 */
namespace PCSWMM.Scripts
{
    public class PyOutlet : PyLink
    {
        public object InletOffset
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[5]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOutletFields(), 5, value);
            }
        }
        public string FlapGate
        {
            get
            {
                return this.TheLink.Data[6];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOutletFields(), 6, FieldCatalog.PollutantUnitValues, value);
            }
        }
        public string RatingCurveType
        {
            get
            {
                return this.TheLink.Data[7];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOutletFields(), 7, FieldCatalog.OutletRatingCurveValues, value);
            }
        }
        /// <summary>
        /// Declared out of positional order: Curve sits at Data position 10, after FunctionCoeff at
        /// 8 and FunctionExp at 9, so the property order here does not follow the stored layout.
        /// </summary>
        public string Curve
        {
            get
            {
                return this.TheLink.Data[10];
            }
            set
            {
                this.SetNameField(FieldCatalog.GetOutletFields(), 10, value);
            }
        }
        /// <summary>
        /// The getter and setter share position 8. Changing one index without the other would make
        /// the property read a different field than it writes.
        /// </summary>
        public object FunctionCoeff
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[8]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOutletFields(), 8, value);
            }
        }
        public object FunctionExp
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[9]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOutletFields(), 9, value);
            }
        }
        internal PyOutlet(TLink aLink, TBaseProject project)
            : base(aLink, project)
        {
        }
    }
}
