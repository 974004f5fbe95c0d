using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// This class is used in Python for scripting and is NOT used in the PCSWMM app.
    /// </summary>
    public class PyTemperature
    {
        /// <summary>
        /// Shared parent wrapper; every setter here writes into its Climatology object and then
        /// calls Changed so the project sees the edit.
        /// </summary>
        PyClimatology climatology;

        internal PyTemperature(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the Temperature Data Source (TSERIES, FILE, or WINDOW).
        /// </summary>
        public string Type
        {
            get { return climatology.Climatology.GetTempDataSourceName(); }
            set
            {
                // CheckList validates the value against the form's data source list before it is
                // stored.
                climatology.Climatology.SetTempDataSourceFromName(PyValidate.CheckList(FormClimatology.dataSourceList, value));
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the name of the time series that provides daily temperature values.
        /// </summary>
        public string TimeSeries
        {
            get { return climatology.Climatology.TempTseries; }
            set
            {
                PyValidate.CheckName(value);
                climatology.Climatology.TempTseries = value;
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the name of the external climate file that contains the temperature values.
        /// </summary>
        public string ExternalClimateFile
        {
            get { return climatology.Climatology.TempFile; }
            set
            {
                climatology.Climatology.TempFile = value;
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the starting date for the period covered by the climate file.
        /// </summary>
        public string StartDate
        {
            get { return climatology.Climatology.TempStartDate; }
            set
            {
                climatology.Climatology.TempStartDate = value;
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the temperature units of measurement (DEGREES_FAHRENHEIT, DEGREES_CELSIUS).
        /// Only apply to SWMM5.2.1.
        /// </summary>
        public string UnitsType
        {
            get
            {
                if (climatology.IsCurrentProject)
                {
                    // The version guard runs only for the current project; other projects skip it
                    // and read or write the value directly.
                    if (!AppContext.MainForm.IsSwmm521OrLater()) //5.2.1
                    {
                        throw new Exception("PyTemperature.UnitsType only applies to SWMM5.2.1 or later.");
                    }
                }

                // A stored index outside the unit list falls back to the first unit name instead
                // of throwing.
                if (climatology.Climatology.TempUnitsType >= 0 && climatology.Climatology.TempUnitsType < FieldCatalog.TempUnitTypes.Length)
                {
                    return FieldCatalog.TempUnitTypes[climatology.Climatology.TempUnitsType];
                }

                return FieldCatalog.TempUnitTypes[0];
            }
            set
            {
                if (climatology.IsCurrentProject)
                {
                    if (!AppContext.MainForm.IsSwmm521OrLater()) //5.2.1
                    {
                        throw new Exception("PyTemperature.UnitsType only applies to SWMM5.2.1 or later.");
                    }
                }

                // The validated name is passed to SetTempUnitsType, which stores the units type.
                climatology.Climatology.SetTempUnitsFromName(PyValidate.CheckList(FieldCatalog.TempUnitTypes, value));

                climatology.Changed();
            }
        }
    }

    public class PyEvaporation
    {
        PyClimatology climatology;

        internal PyEvaporation(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the Evaporation Data Source (CONSTANT, TIMESERIES, FILE or RECORDS).
        /// </summary>
        public string Type
        {
            get { return climatology.Climatology.GetEvapTypeName(); }
            set
            {
                climatology.Climatology.SetEvapTypeFromName(PyValidate.CheckList(FieldCatalog.EvapDataSources, value));
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the Constant evaporation (in/day or mm/day).
        /// </summary>
        public object ConstValue
        {
            // Slot 0 of EvapData doubles as the constant value, so it is also the first monthly
            // average shown by MonthlyAverages.
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.EvapData[0]); }
            set
            {
                // Setting the constant overwrites the January entry of MonthlyAverages, since both
                // use EvapData[0].
                climatology.Climatology.EvapData[0] = PyValidate.CheckNumber(value);
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the Name of the time series data for evaporation (in/day or mm/day).
        /// </summary>
        public string TimeSeries
        {
            get { return climatology.Climatology.EvapTseries; }
            set
            {
                PyValidate.CheckName(value);
                climatology.Climatology.EvapTseries = value;
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the Pan coefficients for each month of the year (12).
        /// </summary>
        public object PanCoeff
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.PanData); }
            // SetArray replaces the field through the ref, so the array passed in is validated and
            // reported by PyClimatology.
            set { climatology.SetArray(ref climatology.Climatology.PanData, value); }
        }


        /// <summary>
        ///  Get or set the Evap monthly averages (in/day or mm/day, 12 months).
        /// </summary>
        public object MonthlyAverages
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.EvapData); }
            set { climatology.SetArray(ref climatology.Climatology.EvapData, value); }
        }

        /// <summary>
        /// Get or set the Name of the monthly soil recovery pattern (blank if not exists).
        /// </summary>
        public string MonthlySoilRecoveryPattern
        {
            get { return climatology.Climatology.RecoveryPat; }
            set
            {
                PyValidate.CheckName(value);
                climatology.Climatology.RecoveryPat = value;
                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set option to restore evaporation loss to upper soil zone.
        /// </summary>
        public string OnlyDuringDryPeriods
        {
            get
            {
                // Returns "No" or "Yes", while the setter compares the checked value against
                // "YES".
                if (!climatology.Climatology.EvapDryOnly)
                {
                    return "No";
                }
                else
                {
                    return "Yes";
                }
            }
            set
            {
                // Validation uses the PollutantUnitValues list; only a checked value equal to
                // "YES" sets EvapDryOnly, any other accepted entry clears it.
                var value2 = PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value);

                climatology.Climatology.EvapDryOnly = value2 == "YES";
                climatology.Changed();
            }
        }
    }

    public class PyWindSpeed
    {
        PyClimatology climatology;

        internal PyWindSpeed(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the source of wind speed data (FILE or MONTHLY).
        /// </summary>
        public string Type
        {
            get 
            {
                // Any nonzero WindType reads back as Monthly, and the setter only ever writes 0 or
                // 1.
                if (climatology.Climatology.WindType != 0)
                {
                    return "Monthly";
                }
                else
                {
                    return "File";
                }
            }
            set
            {
                // Only the first wind source option maps to 0 (File); every other accepted option
                // maps to 1.
                if (PyValidate.CheckList(FormClimatology.WindSourceOptions, value) == FormClimatology.WindSourceOptions[0])
                {
                    climatology.Climatology.WindType = 0;
                }
                else
                {
                    climatology.Climatology.WindType = 1;
                }

                climatology.Changed();
            }
        }

        /// <summary>
        /// Get or set the Monthly average wind speed (miles/day or m/day, 12 values).
        /// </summary>
        public object MonthlyAverages
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.WindSpeed); }
            set { climatology.SetArray(ref climatology.Climatology.WindSpeed, value); }
        }
    }

    public class PySnowMelt
    {
        PyClimatology climatology;

        internal PySnowMelt(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the'Dividing Temperature between snow and rain (F or C). Valid range: -22 &lt;= value &lt; 40.
        /// </summary>
        public object DividingTemperature
        {
            // Getters parse the stored text and return 0 when it cannot be parsed.
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[0]); }
            set { setSnowMelt(0, value); }
        }

        /// <summary>
        /// Get or set the Area fraction represented by ATI weights. Valid range: Positive number greater than zero.
        /// </summary>
        public object ATIWeightFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[1]); }
            set { setSnowMelt(1, value); }
        }

        /// <summary>
        /// Get or set the Ratio of negative melt (or refreeze) to snow water equivalent.  Valid range: Positive number greater than zero.
        /// </summary>
        public object NegativeMeltRatio
        {
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[2]); }
            set { setSnowMelt(2, value); }
        }

        /// <summary>
        /// Get or set the Average elevation of catchment area. Valid range: Any number
        /// </summary>
        public object Elev
        {
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[3]); }
            set { setSnowMelt(3, value); }
        }

        /// <summary>
        /// Get or set the Latitude angle of catchment area. Valid range: -90 &lt;= value &lt;= 90
        /// </summary>
        public object LatitudeDegree
        {
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[4]); }
            set { setSnowMelt(4, value); }
        }

        /// <summary>
        /// Get or set the Correction in degrees between actual longitude and the center of the time zone.  Valid range: -180 &lt; value &lt; 180
        /// </summary>
        public object LongitudeCorrection
        {
            get { return AppHelpers.ParseDoubleOrZero(climatology.Climatology.SnowMelt[5]); }
            set { setSnowMelt(5, value); }
        }

        /// <summary>
        /// Each property maps to a fixed SnowMelt slot, 0 to 5 in declaration order. Only
        /// CheckNumber is applied here, so the ranges in the property summaries are not enforced in
        /// this method.
        /// </summary>
        void setSnowMelt(int attr_Index, object value)
        {
            climatology.Climatology.SnowMelt[attr_Index] = PyValidate.CheckNumber(value);
            climatology.Changed();
        }
    }

    public class PyArealDepletion
    {
        PyClimatology climatology;
        internal PyArealDepletion(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the 10 percentages of impervious area for area A10.
        /// </summary>
        public object Imperv
        {
            get { return getADC(0); }
            set { setADC(0, value); }
        }

        /// <summary>
        /// Get or set the percentages of pervious area for area A10.
        /// </summary>
        public object Perv
        {
            get { return getADC(1); }
            set { setADC(1, value); }
        }

        /// <summary>
        /// Row 0 of ADCurve holds impervious values and row 1 pervious values; the column count
        /// sets the array length.
        /// </summary>
        object getADC(int attr_Index)
        {
            double[] result = new double[climatology.Climatology.ADCurve.GetLength(1)];
            for (int i = 0; i < result.Length; i++)
            {
                // Entries that cannot be parsed come back as 0.
                result[i] = AppHelpers.ParseDoubleOrZero(climatology.Climatology.ADCurve[attr_Index, i]);
            }
            return result;
        }

        void setADC(int attr_Index, object value)
        {
            var len = climatology.Climatology.ADCurve.GetLength(1);
            var values = PCSWMMpy.GetArray<object>(value);
            // The whole row is replaced only when the array length matches the column count
            // exactly; a null or wrong-sized input throws before anything is written.
            if (values != null && values.Count == len)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // Values are stored as text, and a null element is stored as null.
                    climatology.Climatology.ADCurve[attr_Index, i] = values[i]?.ToString();
                }
            }
            else
            {
                throw new Exception($"Array of {len} elements is reqired.");
            }
            climatology.Changed();
        }
    }

    public class PyAdjustments
    {
        PyClimatology climatology;
        internal PyAdjustments(PyClimatology climatology)
        {
            this.climatology = climatology;
        }

        /// <summary>
        /// Get or set the monthly adjustments to temperature (12 floats)
        /// </summary>
        public object Temperature
        {
            // Each adjustment array is read and written through the shared GetDoubleArray and
            // SetArray helpers.
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.TempAdjust); }
            set { climatology.SetArray(ref climatology.Climatology.TempAdjust, value); }
        }

        /// <summary>
        /// Get or set the monthly adjustments to evaporation (12 floats)
        /// </summary>
        public object Evap
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.EvapAdjust); }
            set { climatology.SetArray(ref climatology.Climatology.EvapAdjust, value); }
        }

        /// <summary>
        /// Get or set the monthly adjustments to rainfall (12 floats)
        /// </summary>
        public object Rainfall
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.RainAdjust); }
            set { climatology.SetArray(ref climatology.Climatology.RainAdjust, value); }
        }

        /// <summary>
        /// Get or set the monthly adjustments to soil conductivity (12 floats)
        /// </summary>
        public object SoilConductivity
        {
            get { return PyClimatology.GetDoubleArray(climatology.Climatology.CondAdjust); }
            set { climatology.SetArray(ref climatology.Climatology.CondAdjust, value); }
        }
    }
}
