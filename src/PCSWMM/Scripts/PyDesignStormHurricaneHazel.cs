namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Hurricane Hazel' design storms.
    /// </summary>
    public class PyDesignStormHurricaneHazel : PyBaseDesignStorm
    {
        /// <summary>
        /// Area starts as null and has no default, so it must be set before running, or the list
        /// check in ValidateInputs deals with it.
        /// </summary>
        private string area = null;
        private HurricaneStorm hurricaneTimminsDS;
        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        public string Area
        {
            get { return area; }
            set
            {
                area = PyValidate.CheckList(GetAreas(), value);
            }
        }

        /// <summary>
        /// Hides the public total so scripts cannot set it; the amounts come from the chosen area.
        /// </summary>
        internal double TotalRainfall { get; }

        internal PyDesignStormHurricaneHazel() : base()
        {
            Title = "Hurricane Hazel";
            // Called from the base-class constructor; Timmins overrides CreateDS, so it gets its
            // own model before its own constructor runs.
            designStorm = hurricaneTimminsDS = CreateDS();
        }

        /// <summary>
        /// Creates a new DS class instance.
        /// </summary>
        internal virtual HurricaneStorm CreateDS()
        {
            return new HurricaneStorm("Hurricane Hazel (Southern Ontario)", ProfileKind.HurricaneHazel);
        }

        /// <summary>
        /// Gets a list of valid areas for this design storm.
        /// </summary>
        protected virtual string[] GetAreas()
        {
            return HurricaneStorm.HazelRangeLabels;
        }

        protected override bool ValidateInputs()
        {
            PyValidate.CheckList(GetAreas(), Area, "Area");
            // The area must reach the model before the base checks its data.
            hurricaneTimminsDS.set_Range(Area);
            return base.ValidateInputs();
        }
    }

    /// <summary>
    /// Generates 'Timmins' design storms.
    /// </summary>
    public class PyDesignStormTimmins : PyDesignStormHurricaneHazel
    {
        internal PyDesignStormTimmins()
        {
            Title = "Timmins";
        }

        internal override HurricaneStorm CreateDS()
        {
            return new HurricaneStorm("Timmins Storm (Northern Ontario)", ProfileKind.Timmins);
        }

        protected override string[] GetAreas()
        {
            return HurricaneStorm.TimminsRangeLabels;
        }
    }
}
