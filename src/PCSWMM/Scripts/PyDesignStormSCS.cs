/*
 * Configures an SCS storm by type, duration in hours and rain interval in minutes. The property
 * setters report values outside their fixed sets. ValidateInputs rechecks the combination: 48
 * hours is allowed only for one type, with a forced 30-minute interval, and 15-minute steps only
 * for storms of at least 24 hours. Valid values go to ScsStorm as the factor and interval before
 * the base validation.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'SCS' design storms.
    /// </summary>
    public class PyDesignStormSCS : PyBaseDesignStorm
    {
        private string type = null;
        private int duration;
        private int rainInterval;
        private ScsStorm scs;
        /// <summary>
        /// Gets or sets the type of storm.
        /// </summary>
        public string Type
        {
            get { return type; }
            set
            {
                type = PyValidate.CheckList(ScsStorm.StormTypes, value);
            }
        }

        /// <summary>
        /// Gets or sets the storm duration (hours).
        /// </summary>
        /// <remarks>
        /// Acceptable values are 6, 12, 18, 24 or 48 hours (for Type II only).
        /// </remarks>
        public int Duration
        {
            get { return duration; }
            set
            {
                switch (value)
                {
                    case 6:
                    case 12:
                    case 18:
                    case 24:
                    case 48:
                        break;
                    default:
                        HandleError("Invalid storm duration in hours. Must be 6, 12, 18 or 24 (48 hours is for Type II only)");
                        break;
                }
                duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the rain interval (minutes).
        /// </summary>
        /// <remarks>
        /// Acceptable values is 6 or 15 minutes.
        /// </remarks>
        public int RainInterval
        {
            get { return rainInterval; }
            set
            {
                switch (value)
                {
                    case 6:
                    case 15:
                        break;
                    default:
                        HandleError("Invalid rainfall interval in minutes. Must be 6 or 15.");
                        break;
                }
                rainInterval = value;
            }
        }
        internal PyDesignStormSCS()
        {
            Title = "SCS";
            designStorm = scs = new ScsStorm(Title, ProfileKind.Scs);
            type = ScsStorm.StormTypes[0];
            // Set through the field rather than the Duration setter; 24 is one of the accepted
            // values anyway.
            duration = 24;
            RainInterval = 6;
        }

        protected override string GetDSType()
        {
            return type;
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(ScsStorm.StormTypes, Type, "SCS Type");

            bool checkinterval = true;
            if (Duration == 48)
            {
                // Index 2 of ScsStorm.StormTypes is the type the message calls Type II; any other
                // type reports an error here.
                if (Type != ScsStorm.StormTypes[2])
                {
                    HandleError("Only Type II suports 48 hours duration.");
                }
                // Written to the field, bypassing the RainInterval setter that accepts only 6 or
                // 15, so after a 48-hour validation the property reads 30 and the interval checks
                // below are skipped.
                rainInterval = 30;
                checkinterval = false;
            }
            else
            if (Duration != 6 && Duration != 12 && Duration != 18 && Duration != 24)
            {
                HandleError("Invalid storm duration in hours. Must be 6, 12, 18 or 24 (48 hours is for Type II only)");
            }

            if (checkinterval)
            {
                if (RainInterval != 6 && RainInterval != 15)
                {
                    HandleError("Invalid rainfall interval in minutes. Must be 6 or 15.");
                }

                // 15-minute steps need at least 24 hours, so 12 hours at 15 minutes is reported,
                // while 24 at 15 or 12 at 6 pass.
                if (RainInterval == 15 && Duration < 24)
                {
                    HandleError("Invalid rainfall interval in minutes. Must be 6 if Duration is less than 24 hours.");
                }
            }

            // The factor is the duration in hours; the base doubles it under 24 for the simulation
            // window, so 6 hours ends the run 12 hours after start, while 24 stays 24.
            scs.SetFactor(Duration);
            scs.SetRainInterval(RainInterval);
            designStorm.SetColumns(ScsStorm.StormTypes);
            return base.ValidateInputs();
        }
    }
}
