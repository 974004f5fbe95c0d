/*
 * Sets up an NRCC storm with a Type from NrccStorm.StormTypes, starting at the first entry.
 * Validation requires a positive total rainfall and a listed type, sets the type list as columns
 * on the storm model, then runs the base validation, which reads the type back through GetDSType.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'NRCC' design storms.
    /// </summary>
    public class PyDesignStormNRCC : PyBaseDesignStorm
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
                type = PyValidate.CheckList(NrccStorm.StormTypes, value);
            }
        }

        internal PyDesignStormNRCC()
        {
            Title = "NRCC";
            designStorm = new NrccStorm(Title, ProfileKind.Nrcc);
            type = NrccStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(NrccStorm.StormTypes, Type, "NRCC Type");
            designStorm.SetColumns(NrccStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
