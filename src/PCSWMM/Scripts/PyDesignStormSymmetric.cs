namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Symmetric' design storms.
    /// </summary>
    public class PyDesignStormSymmetric : PyBaseDesignStorm
    {
        private IdfStorm symmetric;
        /// <summary>
        /// Gets or sets the name of the IDF name.
        /// </summary>
        public string IDFName { get; set; }

        /// <summary>
        /// Gets or sets the return period.
        /// </summary>
        public int ReturnPeriod { get; set; } = 2;

        /// <summary>
        /// Gets or sets whether to use a smooth distribution.
        /// </summary>
        public bool Smoothed { get; set; }

        /// <summary>
        /// Hides the public total; depth comes from the IDF curve and return period.
        /// </summary>
        internal double TotalRainfall { get; }
        internal PyDesignStormSymmetric()
        {
            Title = "Symmetric";
            designStorm = symmetric = new IdfStorm(Title, ProfileKind.Symmetric);
        }
        protected override bool ValidateInputs()
        {
            // The IDF curve is looked up by name; an unknown or unset name stops here.
            var idf = IdfCurve.LoadByName(IDFName);
            if (idf == null)
            {
                HandleError(string.Format(StringTable.LookupText("1719"), StringTable.LookupText("9658")));
                return false;
            }
            if (ReturnPeriod <= 0)
            {
                HandleError(string.Format(StringTable.LookupText("8456"), StringTable.LookupText("4881"), ReturnPeriod));
                return false;
            }
            symmetric.SetIdf(idf);
            symmetric.SetReturnPeriod(ReturnPeriod);
            symmetric.SetSmoothed(Smoothed);
            // This data check is made here so its error is reported before the base pushes name
            // and format.
            if (!symmetric.HasData())
            {
                HandleError(symmetric.GetTitle());
                return false;
            }
            return base.ValidateInputs();
        }
    }
}
