/*
 * Sets up a Nevada storm whose Type must be one of NevadaStorm.StormTypes, defaulting to the
 * first. ValidateInputs checks for a positive total rainfall and the type, supplies the type list
 * as columns, and finishes with the base checks, which obtain the chosen type through GetDSType.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Nevada' design storms.
    /// </summary>
    public class PyDesignStormNevada : PyBaseDesignStorm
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
                type = PyValidate.CheckList(NevadaStorm.StormTypes, value);
            }
        }

        internal PyDesignStormNevada()
        {
            Title = "Nevada";
            designStorm = new NevadaStorm(Title, ProfileKind.Nevada);
            type = NevadaStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(NevadaStorm.StormTypes, Type, "Nevada Type");
            designStorm.SetColumns(NevadaStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
