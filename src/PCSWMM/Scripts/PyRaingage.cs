using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Describes the properties of a raingage
    /// </summary>
    public class PyRaingage : PyNonVisualObject
    {
        /// <summary>
        /// Getter for raingage X-Coordinate
        /// </summary>
        public double X
        {
            get
            {
                // Coordinates exist only when the wrapped object is a raingage; otherwise reads
                // return 0 and writes are ignored.
                var gage = Object as TRaingage;
                if (gage != null) return gage.X;
                return 0;
            }
            set
            {
                var gage = Object as TRaingage;
                if (gage != null)
                {
                    gage.X = value;
                    // The coordinate is also written to its text slot so the stored data agrees
                    // with the numeric field; the project is then marked changed.
                    gage.Data[1] = gage.X.ToString();
                    Changed();
                }
            }
        }

        /// <summary>
        /// Getter for raingage Y-Coordinate
        /// </summary>
        public double Y
        {
            get
            {
                var gage = Object as TRaingage;
                if (gage != null) return gage.Y;
                return 0;
            }
            set
            {
                var gage = Object as TRaingage;
                if (gage != null)
                {
                    gage.Y = value;
                    // Same mirroring as X, into slot 2, then the project is marked changed.
                    gage.Data[2] = gage.Y.ToString();
                    Changed();
                }
            }
        }
        /// <summary>
        /// Getter/Setter for Raingage Class--description
        /// </summary>
        public string Description
        {
            get => Object.Data[3];
            set
            {
                Object.Data[3] = value;
                Changed();
            }
        }
        /// <summary>
        /// Getter/Setter for raingage Tag 
        /// </summary>
        public string Tag
        {
            get { return Object.Data[4]; }
            set
            {
                //Checking the Tag
                PyValidate.CheckTag(value);
                
                Object.Data[4] = value;
                Changed();
            }
        }
        /// <summary>
        /// Getter/Setter for raingage RainFormat 
        /// </summary>
        public string RainFormat
        {
            get { return Object.Data[5]; }
            set { SetListProp(5, FieldCatalog.RainFormatValues, value); }
        }
        /// <summary>
        /// Getter/Setter for raingage TimeInterval 
        /// </summary>
        public string TimeInterval
        {
            get { return Object.Data[6]; }
            set
            {
                // Stored without any check.
                Object.Data[6] = value;
                Changed();
            }
        }
        /// <summary>
        /// Getter/Setter for raingage SnowCatchFactor 
        /// </summary>
        public Object SnowCatchFactor
        {
            get { return AppHelpers.ParseDoubleOrZero(Object.Data[7]); }
            set { SetVauleProp(7, value); }
        }

        /// <summary>
        /// Getter/Setter for raingage DataSource 
        /// ("FILE" or "TIMESERIES")
        /// </summary>
        public string DataSource
        {
            get { return Object.Data[8]; }
            // Allowed values come from the raingage class itself.
            set { SetListProp(8, TRaingage.RaingageDataSource, value); }
        }

        /// <summary>
        /// Getter/Setter for raingage TimeSeriesName 
        /// </summary>
        public string Series
        {
            // Slots 9 and 11 are skipped; the series name is in 10 and the file in 12.
            get { return Object.Data[10]; }
            set { SetNameProp(10, value); }
        }
        /// <summary>
        /// Getter/Setter for raingage File 
        /// </summary>
        public string File
        {
            get { return Object.Data[12]; }
            set
            {
                // The file path is stored as given, with no name check.
                Object.Data[12] = value;
                Changed();
            }
        }

        /// <summary>
        /// Getter/Setter for raingage StationID 
        /// </summary>
        public string StationID
        {
            get { return Object.Data[13]; }
            set { SetNameProp(13, value); }
        }
        /// <summary>
        /// Getter/Setter for raingage RainUnits 
        /// </summary>
        public string RainUnits
        {
            get { return Object.Data[14]; }
            set { SetListProp(14, FieldCatalog.RainUnitValues, value); }
        }
    }
}
