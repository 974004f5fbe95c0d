namespace PCSWMM.Scripts
{
    /// <summary>
    /// Aquifer soil parameters read from and written to the object's Data array, where slots 1 to
    /// 12 hold numbers and slot 13 a pattern name.
    /// </summary>
    public class PyAquifer : PyNonVisualObject
    {
        //Porosity,WP,FC,Ks,Kslope,TensionSlope,UEFrac,LEDepth,LowerLoss,BottomElev,WTElev,UseMoisture,UEPattern

        /// <summary>
        /// Gets or sets the maximum water content for soil layer as a fraction of total soil volume. 
        /// </summary>
        public object Porosity
        {
            // Getters return zero for any text that does not parse as a number, so a blank field
            // reads as 0 rather than failing.
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[1]); }
            // Values are passed as object so a script may supply any numeric type; SetVauleProp
            // handles the check and storage.
            set { SetVauleProp(1, value); }
        }

        /// <summary>
        /// Gets or sets the  minimum water content for soil layer as a fraction of total soil volume when the soil moisture tension 
        /// is so high that plants can no longer extract moisture from the soil (wilting point).
        /// </summary>
        public object WiltingPoint
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[2]); }
            set { SetVauleProp(2, value); }
        }

        /// <summary>
        /// Gets or sets the moisture content of soil layer as a fraction of total soil volume when the upper soil zone is fully saturated 
        /// and free drainage begins.
        /// </summary>
        public object FieldCapacity
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[3]); }
            set { SetVauleProp(3, value); }
        }

        /// <summary>
        /// Gets or sets the hydraulic conductivity for the aquifer's upper zone and saturated groundwater layer  for a fully saturated soil as a table in/hr (mm/hr).
        /// </summary>
        public object Conductivity
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[4]); }
            set { SetVauleProp(4, value); }
        }

        /// <summary>
        /// Gets or sets the slope of the curve of log unsaturated hydraulic conductivity, in in./hr (mm/hr) vs. 
        /// soil moisture deficit (0 -1).
        /// </summary>
        public object ConductivitySlope
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[5]); }
            set { SetVauleProp(5, value); }
        }

        /// <summary>
        /// Gets or sets the slope of the curve of soil tension vs. soil moisture content.
        /// </summary>
        public object TensionSlope
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[6]); }
            set { SetVauleProp(6, value); }
        }

        /// <summary>
        /// Gets or sets the fraction of evaporation from aquifer's upper soil zone that is available when the soil moisture content is at the wilting point.
        /// </summary>

        public object UpperEvapFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[7]); }
            set { SetVauleProp(7, value); }
        }

        /// <summary>
        /// Gets or sets the the zone depth below which water stops evaporating.
        /// </summary>
        public object LowerEvapDepth
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[8]); }
            set { SetVauleProp(8, value); }
        }

        /// <summary>
        /// Gets or sets the rate coefficient for losses of deep percolation from the saturated groundwater layer.
        /// </summary>
        public object LowerGWLoss
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[9]); }
            set { SetVauleProp(9, value); }
        }

        /// <summary>
        /// Gets or sets the elevation of the aquifer bottom relative to its surface.
        /// </summary>
        public object BottomElev
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[10]); }
            set { SetVauleProp(10, value); }
        }

        /// <summary>
        /// Gets or sets the elevation of the water table in the saturated groundwater layer plus the surface elevation. 
        /// </summary>
        public object WaterTableElev
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[11]); }
            set { SetVauleProp(11, value); }
        }

        /// <summary>
        /// Gets or sets the extent to which soil moisture (0) will rise to wilting point (1). 
        /// </summary>
        public object UnsatZoneMoisture
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[12]); }
            set { SetVauleProp(12, value); }
        }


        /// <summary>
        /// Gets or sets the name of the monthly pattern for upper evaporation losses.
        /// </summary>
        public string UpperEvapPattern
        {
            // Returned as stored text, unlike the numeric properties, so an unset pattern is not
            // converted to zero.
            get { return Object.Data[13]; }
            // Goes through the name setter rather than the numeric one because this slot holds a
            // pattern name.
            set { SetNameProp(13, value); }
        }
    }
}
