/*
 * Sets up an MSE storm whose Type is chosen from MseStorm.StormTypes and starts at the first
 * entry. Before base validation it checks that TotalRainfall is positive and the type is listed,
 * and installs the type list as columns. GetDSType returns the type for the base to pass on.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'MSE' design storms.
    /// </summary>
    public class PyDesignStormMSE : PyBaseDesignStorm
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
                type = PyValidate.CheckList(MseStorm.StormTypes, value);
            }
        }

        internal PyDesignStormMSE()
        {
            Title = "MSE";
            designStorm = new MseStorm(Title, ProfileKind.Mse);
            type = MseStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(MseStorm.StormTypes, Type, "MSE Type");
            designStorm.SetColumns(MseStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
