/*
 * Import format for gridded NetCDF radar files, read through the ucar NetCDF library. Matches
 * tests a file by converting it to a shapefile and checking that the output appears.
 * TryGetTimestamp takes the time from the configured settings when they are valid, and otherwise
 * from fixed character positions in the file name. TryGetValues reads the first slice of the
 * file's single grid into a flat, row-by-row array of hourly rates. It uses the step length that
 * _calculateTimestepSeconds derives from the file's time variables or grid name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ucar.nc2;
using ucar.nc2.ft;
using ucar.ma2;
using ucar.nc2.dt.grid;
using ucar.nc2.dt;
using ucar.nc2.dataset;
using ucar.nc2.constants;
using ucar.unidata.geoloc;
using ucar.unidata.geoloc.projection;
using java.util;
using TatukGIS.NDK;
using PCSWMM.Utility;

namespace PCSWMM
{
    class NetCdfGridFormat : ImportFormatBase
    {
        #region ImportFormatBase
        /// <summary>
        /// Reports a match when the conversion leaves a file at targetPath.
        /// </summary>
        public override bool Matches(string sourcePath, string targetPath)
        {
            FileCopier.ConvertToShapefile(sourcePath, targetPath, FileCopier.CopyMode.Format2);
            return File.Exists(targetPath);
        }
        public override string GetVersion()
        {
            return "NetCDF Grid";
        }
        /// <summary>
        /// Without valid settings, the name must be at least 32 characters long: year at index 19,
        /// month at 23, day at 25, hour at 28 and minute at 30, with index 27 not read. Non-numeric
        /// text or an impossible date throws inside the try, and the method returns false.
        /// </summary>
        public override bool TryGetTimestamp(string fileName, out DateTime timeArray)
        {
            timeArray = default(DateTime);
            try
            {
                if (GetSettings() != null && GetSettings().IsValid)
                {
                    return GetSettings().TryParse(fileName, out timeArray);
                }
                else if (fileName != null && fileName.Length >= 32)
                {
                    int year = Convert.ToInt32(fileName.Substring(19, 4));
                    int month = Convert.ToInt32(fileName.Substring(23, 2));
                    int day = Convert.ToInt32(fileName.Substring(25, 2));
                    int hour = Convert.ToInt32(fileName.Substring(28, 2));
                    int minute = Convert.ToInt32(fileName.Substring(30, 2));
                    timeArray = new DateTime(year, month, day, hour, minute, 0);
                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns null when the file cannot be opened as a grid, holds other than exactly one
        /// grid, yields no cells, or throws anywhere. maxValue starts at 0 and only rises, so a
        /// grid of negatives or NaN reports 0, because comparisons with NaN are false.
        /// </summary>
        public override float[] TryGetValues(string filePath, out float maxValue)
        {
            float value;
            double num;
            List<float> values = new List<float>();
            maxValue = 0;

            try
            {
                FeatureDataset featureDataset = FeatureDatasetFactoryManager.open(FeatureType.GRID, filePath, null, new Formatter());
                GridDataset gridDataset = featureDataset as GridDataset;
                if (gridDataset != null)
                {
                    java.util.List geoGrids = gridDataset.getGrids();
                    if (geoGrids.size() == 1)
                    {
                        GeoGrid geoGrid = geoGrids.get(0) as GeoGrid;
                        if (geoGrid != null)
                        {
                            ucar.nc2.Dimension x_dim = geoGrid.getXDimension();
                            ucar.nc2.Dimension y_dim = geoGrid.getYDimension();
                            // readYXData(0, 0) takes the first index of the time and vertical
                            // dimensions, so only one time step of the file is read.
                            ucar.ma2.Array left = geoGrid.readYXData(0, 0);

                            int nout = x_dim.getLength();
                            int mout = y_dim.getLength();
                            double secondsPerTimestep = _calculateTimestepSeconds(featureDataset);
                            // iloc walks the flat array in y-outer, x-inner order, so value k
                            // belongs to row k / nout and column k % nout.
                            int iloc = -1;
                            for (int i = 0; i < mout; i++)
                            {
                                for (int j = 0; j < nout; j++)
                                {
                                    iloc += 1;
                                    
                                    num = left.getDouble(iloc);
                                    // NaN passes through unchanged, and an exact zero skips the
                                    // division, so both stay as they are in the output.
                                    if (Double.IsNaN(num))
                                    {
                                        value = float.NaN;
                                    }
                                    else if (num == 0.0)
                                    {
                                        value = 0.0f;
                                    }
                                    else
                                    {
                                        // Converts an amount per step into a rate per hour: 2.0
                                        // over a 300-second step gives 2.0 * 3600 / 300 = 24.0.
                                        num = num * 3600 / secondsPerTimestep;
                                        value = (float)num;
                                    }
                                    values.Add(value);

                                    if (value > maxValue)
                                    {
                                        maxValue = value;
                                    }
                                }
                            }
                        }
                    }
                }
                featureDataset.close();
                if (values.Count > 0)
                {
                    return values.ToArray();
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// The step length in seconds is valid_time minus start_time, each read as a scalar long. A
        /// variable that is absent or not a VariableDS counts as 0. Example: start_time 1000 and
        /// valid_time 1300 give 300.
        /// </summary>
        private double _calculateTimestepSeconds(FeatureDataset featureDataset)
        {
            //We can either calculate this from the time stamps in the netCDF file or we can check the grid name
            VariableSimpleIF varThen = featureDataset.getDataVariable("start_time");
            long then = 0;
            long now = 0;

            long start_time = then;
            VariableDS variableDS = varThen as VariableDS;
            if (variableDS != null)
            {
                start_time = variableDS.readScalarLong();
            }

            VariableDS variableDS2 = featureDataset.getDataVariable("valid_time") as VariableDS;
            if (variableDS2 != null)
            {
                now = variableDS2.readScalarLong();
            }

            now -= start_time;
            // A zero or negative difference falls back to 3600 when the single grid is named
            // precip1h, and otherwise to 360.
            if (now <= 0)
            {
                GridDataset gridDataset = featureDataset as GridDataset;
                if (gridDataset != null)
                {
                    java.util.List geoGrids = gridDataset.getGrids();
                    if (geoGrids.size() == 1)
                    {
                        GeoGrid geoGrid = geoGrids.get(0) as GeoGrid;
                        if (geoGrid != null && geoGrid.getName() == "precip1h")
                        {
                            return 3600.0;
                        }
                    }
                }
            }

            if (now <= 0)
            {
                now = 360;
            }
            return (double)now;
        }
        #endregion
    }
}
