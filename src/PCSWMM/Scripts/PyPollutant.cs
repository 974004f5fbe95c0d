/*
 * Exposes a pollutant's Data text slots 1 through 10 as script properties. Numeric properties
 * parse their slot to a double, or give zero, and write through the base class's SetVauleProp.
 * Text properties return the raw slot and write through SetListProp, which checks against a fixed
 * list, or through SetNameProp for the co-pollutant. The base class supplies Object and these
 * setters.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Defines a pollutant
    /// </summary>
    public class PyPollutant : PyNonVisualObject
    {
        /// <summary>
        /// Constructor for Pollutant
        /// </summary>
        public PyPollutant()
        {
        }

        public string Units
        {
            get { return Object.Data[1]; }
            set { SetListProp(1, FieldCatalog.PollutantYesNoValues, value); }
        }

        public object RainConcentration
        { 
            // Reads return a double, so an empty or non-numeric slot reads back as 0 rather than
            // as its text.
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[2]); }
            set { SetVauleProp(2, value); }
        }

        public object GWConcentration
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[3]); }
            set { SetVauleProp(3, value); }
        }
        public object IIConcentration
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[4]); }
            set { SetVauleProp(4, value); }
        }
        public object DWFConcentration
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[5]); }
            set { SetVauleProp(5, value); }
        }

        public object InitialConcentration
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[6]); }
            set { SetVauleProp(6, value); }
        }

        public object DecayCoeff
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[7]); }
            set { SetVauleProp(7, value); }
        }

        public string SnowOnly
        {
            get { return Object.Data[8]; }
            set { SetListProp(8, FieldCatalog.PollutantUnitValues, value); }
        }

        public string CoPollutant
        {
            get { return Object.Data[9]; }
            // The co-pollutant is checked as a name by SetNameProp, not against a list.
            set { SetNameProp(9, value); }
        }
        public object CoFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[10]); }
            set { SetVauleProp(10, value); }
        }
    }
}
