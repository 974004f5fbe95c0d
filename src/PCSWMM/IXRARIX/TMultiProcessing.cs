/*
 * Two serializable, field-only classes carry settings: one per time series with source and
 * destination links and a step, the other with raster folders, a link, point-mode input and a
 * value range.
 */
using System;

using PCSWMM.Timeseries;

namespace PCSWMM.IXRARIX
{
    [Serializable()]
    public class TMultiProcessingTS     //Time Series
    {
        public string TSName;
        /// <summary>
        /// Both links are created with the object, so they start non-null.
        /// </summary>
        public TimeseriesLink SrcSQL = new TimeseriesLink();
        public TimeseriesLink DstSQL = new TimeseriesLink();
        public int TimeStep = 0;    //Minutely Traking Time Step
    }
    
    [Serializable()]
    public class TMultiProcessing
    {
        //raster
        public string SharedLyrFolder;
        public string RealLyrFolder;
        public string LyrPath;
        public string SharedFolder;
        public string RealFolder;

        public TimeseriesLink SQL = new TimeseriesLink();

        //Points Data
        public bool IsPoint = false;
        public string InitRadarFile;

        /// <summary>
        /// Internal, so only code in this assembly sets the range; both bounds start at zero.
        /// </summary>
        internal double MinValidRF = 0.0;
        internal double MaxValidRF = 0.0;
        internal bool UseLimit = false;
    }
}
