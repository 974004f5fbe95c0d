namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Calgary' design storms.
    /// </summary>
    public class PyDesignStormCalgary : PyBaseDesignStorm
    {
        private string returnPeriod;
        private int duration;
        /// <summary>
        /// Gets or sets the return period.
        /// </summary>
        public string ReturnPeriod
        {
            get { return returnPeriod; }
            set
            {
                returnPeriod = PyValidate.CheckList(GetReturnPeriods(), value);
            }
        }

        /// <summary>
        /// Gets or sets the storm duration (hours).
        /// </summary>
        /// <remarks>
        /// Acceptable values are 1 or 24 hours.
        /// </remarks>
        public int Duration
        {
            get { return duration; }
            set
            {
                switch (value)
                {
                    case 1:
                    case 24:
                        break;
                    default:
                        HandleError("Invalid storm duration in hours. Must be 1 or 24.");
                        break;
                }
                duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the rainfall format.
        /// </summary>
        /// <remarks>
        /// Not used for this design storm.
        /// </remarks>
        public override string RainFormat
        {
            get { return base.RainFormat; }
            set
            {
                HandleError($"RainFormat is read-only for '{Title}' design storm.");
            }
        }
        /// <summary>
        /// This internal member hides the public total, so Calgary scripts cannot set a total; the
        /// profile comes from the return period and duration.
        /// </summary>
        internal double TotalRainfall { get; }

        internal PyDesignStormCalgary()
        {
            Title = "Calgary";
            designStorm = new CalgaryStorm(Title, ProfileKind.Calgary);
            // Set through the property, so the 1-hour default passes the same check as script
            // input.
            Duration = 1;
            returnPeriod = GetReturnPeriods()[0];
        }

        /// <summary>
        /// Returns the list of IDF return periods.
        /// </summary>
        internal virtual string[] GetReturnPeriods()
        {
            return CalgaryStorm.ReturnPeriods;
        }

        /// <summary>
        /// Checks if the storm duration is correct.
        /// </summary>
        protected virtual void ValidateDuration()
        {
            if (Duration != 1 && Duration != 24)
            {
                HandleError("Invalid storm duration in hours. Must be 1 or 24.");
            }
        }

        /// <summary>
        /// The duration becomes the model's factor, which also sets the simulation length.
        /// </summary>
        protected override bool ValidateInputs()
        {
            PyValidate.CheckList(GetReturnPeriods(), ReturnPeriod, "ReturnPeriod");
            ValidateDuration();
            designStorm.SetFactor(Duration);

            if (designStorm is CalgaryStorm calgary)
            {
                calgary.SetReturnPeriod(ReturnPeriod);
                // Only the Edmonton kind takes a storm type; the Calgary model has no type to set.
                if (calgary.Kind == ProfileKind.Edmonton)
                {
                    calgary.SetDesignStormType(GetDSType());
                }
            }
            return base.ValidateInputs();
        }
    }
}
