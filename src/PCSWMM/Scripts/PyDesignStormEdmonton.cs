using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Edmonton' design storms.
    /// </summary>
    public class PyDesignStormEdmonton : PyDesignStormCalgary
    {
        private string type = null;
        /// <summary>
        /// Gets or sets the type of storm.
        /// </summary>
        public string Type
        {
            get { return type; }
            set
            {
                type = PyValidate.CheckList(CalgaryStorm.EdmontonTypes, value);
            }
        }
        /// <summary>
        /// Hides the base Duration from scripts; the constructor sets this read-only copy to 4,
        /// while the factor stays the base value of 1.
        /// </summary>
        internal new int Duration { get; }

        internal PyDesignStormEdmonton()
        {
            Title = "Edmonton";
            designStorm = new CalgaryStorm(Title, ProfileKind.Edmonton);
            Duration = 4;
            type = CalgaryStorm.EdmontonTypes[0];
        }

        /// <summary>
        /// Returns the list of IDF return periods.
        /// </summary>
        internal override string[] GetReturnPeriods()
        {
            return CalgaryStorm.EdmontonReturnPeriods;
        }

        /// <summary>
        /// Checks if the storm duration is correct.
        /// </summary>
        protected override void ValidateDuration()
        {
            designStorm.SetColumns(CalgaryStorm.EdmontonTypes);
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
