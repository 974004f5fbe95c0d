/*
 * Configures a California storm whose Type comes from CaliforniaStorm.StormTypes, defaulting to
 * the first entry. Validation checks for a positive total rainfall and the type, installs the type
 * list as columns, then runs the base checks. GetDSType exposes the chosen type so the base can
 * hand it to the storm model.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'California' design storms.
    /// </summary>
    public class PyDesignStormCalifornia : PyBaseDesignStorm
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
                type = PyValidate.CheckList(CaliforniaStorm.StormTypes, value);
            }
        }

        internal PyDesignStormCalifornia() : base()
        {
            Title = "California";
            designStorm = new CaliforniaStorm(Title, ProfileKind.California);
            type = CaliforniaStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            // A total of zero or less reports string-table error 4343.
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(CaliforniaStorm.StormTypes, Type, "CaliforniaDS Type");
            designStorm.SetColumns(CaliforniaStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
