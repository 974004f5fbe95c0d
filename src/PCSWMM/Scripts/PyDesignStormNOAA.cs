/*
 * Sets up a NOAA storm with a Type drawn from NoaaStorm.StormTypes, initially the first one.
 * ValidateInputs rejects a non-positive total rainfall or an unlisted type, loads the type list as
 * the model's columns, then hands over to the base, which receives the type through GetDSType.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'NOAA' design storms.
    /// </summary>
    public class PyDesignStormNOAA : PyBaseDesignStorm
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
                type = PyValidate.CheckList(NoaaStorm.StormTypes, value);
            }
        }

        internal PyDesignStormNOAA()
        {
            Title = "NOAA";
            designStorm = new NoaaStorm(Title, ProfileKind.Noaa);
            type = NoaaStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(NoaaStorm.StormTypes, Type, "NOAA Type");
            designStorm.SetColumns(NoaaStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
