/*
 * Creates a Florida Type II storm with no extra parameters; its only own check is that
 * TotalRainfall is positive before the base validation runs.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates Florida Type II design storms.
    /// </summary>
    public class PyDesignStormFloridaTypeII : PyBaseDesignStorm
    {
        internal PyDesignStormFloridaTypeII() : base()
        {
            Title = "Florida_Type_II";
            designStorm = new FloridaStorm(Title, ProfileKind.FloridaTypeII);
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            return base.ValidateInputs();
        }
    }
}
