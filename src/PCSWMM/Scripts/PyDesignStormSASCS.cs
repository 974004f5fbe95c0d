/*
 * Sets up a Southern African SCS storm with a Type from SasCsStorm.StormTypes, defaulting to the
 * first. ValidateInputs checks for a positive total rainfall and a listed type, installs the type
 * list as columns, then runs the base validation, which takes the type from GetDSType.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Southern African SCS' design storms.
    /// </summary>
    public class PyDesignStormSASCS : PyBaseDesignStorm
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
                type = PyValidate.CheckList(SasCsStorm.StormTypes, value);
            }
        }

        internal PyDesignStormSASCS()
        {
            // The title differs from the class's short name and is passed into the storm model.
            Title = "South Africa SCS";
            designStorm = new SasCsStorm(Title, ProfileKind.SouthAfricaScs);
            type = SasCsStorm.StormTypes[0];
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(SasCsStorm.StormTypes, Type, "SASC Type");
            designStorm.SetColumns(SasCsStorm.StormTypes);
            return base.ValidateInputs();
        }

        protected override string GetDSType()
        {
            return type;
        }
    }
}
