namespace PCSWMM.Scripts
{
    /// <summary>
    /// One pollutant's buildup settings on a land use; every setter writes into the shared
    /// BuildupData array and marks the land use changed.
    /// </summary>
    public class PyBuildup
    {
        private TNonpointSource NPS;
        private PyLandUse landuse;

        internal PyBuildup(PyLandUse objLanduse, TNonpointSource NPS)
        {
            landuse = objLanduse;
            this.NPS = NPS;
        }

        /// <summary>
        /// Gets the pollutant associated with the buildup function.
        /// </summary>
        public string Pollutant
        {
            get { return NPS.ID; }
        }

        /// <summary>
        /// Gets or sets the buildup function type.
        /// </summary>
        public string FunctionType
        {
            get { return NPS.BuildupData[0]; }
            // Only names from the buildup function list are accepted.
            set { setBuildup(0, FormLanduse.BuildupFunctionNames, value); }
        }

        /// <summary>
        /// Gets or sets the maximum buildup possible.
        /// </summary>
        public object MaxBuildup
        {
            get { return AppHelpers.ParseDoubleOrZero(NPS.BuildupData[1]); }
            set { setBuildup(1, value); }
        }

        /// <summary>
        ///  Gets or sets the buildup rate constant.
        /// </summary>
        public object RateConst
        {
            get { return AppHelpers.ParseDoubleOrZero(NPS.BuildupData[2]); }
            set { setBuildup(2, value); }
        }

        /// <summary>
        /// Gets or sets the saturation buildup rate constant constant.
        /// </summary>
        public object SaturationConst
        {
            get { return AppHelpers.ParseDoubleOrZero(NPS.BuildupData[3]); }
            set { setBuildup(3, value); }
        }

        /// <summary>
        /// Gets or sets the scaling factor for an exponential build up.
        /// </summary>
        public object ScalingFactor
        {
            // Shares slot 2 with RateConst, so setting either one changes the other.
            get { return AppHelpers.ParseDoubleOrZero(NPS.BuildupData[2]); }
            set { setBuildup(2, value); }
        }

        /// <summary>
        /// Gets or sets the name of the time series of additional pollutant buildup (lbs/acre or kg/ha) that occurs each time step
        /// (defined only if Constant is selected as the normalizer).
        /// </summary>
        public string Series
        {
            // Shares slot 3 with SaturationConst; reading it after a numeric value was stored
            // returns that number as text, and reading SaturationConst after a series name returns
            // zero.
            get { return NPS.BuildupData[3]; }
            // The name is checked before storing, and Changed runs only after the store, so a
            // rejected name leaves the data and change flag untouched.
            set { PyValidate.CheckName(value); NPS.BuildupData[3] = value; landuse.Changed(); }
        }

        /// <summary>
        /// Gets or sets the name of the normalizing agent (Curb Length, which allows build up to be linked to curb length, 
        /// Area, or Constant) for the pollutant.
        /// </summary>
        public string Normalizer
        {
            get
            {
                return NPS.BuildupData[4];
            }
            // Only names from the curb type list are accepted.
            set { setBuildup(4, FormLanduse.CurbTypeNames, value); }
        }

        private void setBuildup(int attr_Index, object value)
        {
            // The checked value is stored before Changed runs, so a rejected value leaves the data
            // unchanged.
            NPS.BuildupData[attr_Index] = PyValidate.CheckNumber(value);
            landuse.Changed();
        }

        private void setBuildup(int attr_Index, string[] list, string value)
        {
            NPS.BuildupData[attr_Index] = PyValidate.CheckList(list, value, null);
            landuse.Changed();
        }
    }
}
