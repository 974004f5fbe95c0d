/*
 * Configures an AES regional-profile storm whose Type picks one of RegionalProfile.RegionNames,
 * defaulting to the first. ValidateInputs checks total rainfall and type, loads the region names
 * as columns, then defers to the base, which passes GetDSType's result to the storm model.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'AES' design storms.
    /// </summary>
    public class PyDesignStormAES : PyBaseDesignStorm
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
                type = PyValidate.CheckList(RegionalProfile.RegionNames, value);
            }
        }

        internal PyDesignStormAES() : base()
        {
            Title = "AES";
            // Title is assigned first because the profile is built with it.
            designStorm = new RegionalProfile(Title, ProfileKind.Aes);
            type = RegionalProfile.RegionNames[0];
        }

        protected override string GetDSType()
        {
            return type;
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(RegionalProfile.RegionNames, Type, "AES Type");
            designStorm.SetColumns(RegionalProfile.RegionNames);
            return base.ValidateInputs();
        }
    }
}
