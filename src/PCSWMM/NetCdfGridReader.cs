/*
 * Builds polygon cells for a gridded NetCDF radar file, one cell per grid point, and presents the
 * file through IBinaryRecord. Most IBinaryRecord members return fixed values or do nothing.
 * ReadLabel gives the file path, and ReadFlags and ReadCount both return the flags value set in
 * the constructor. ReadGridCells reads the first slice of the single grid and derives cell edges
 * from the grid's centre coordinates through _getArrayLongitude, _getArrayLatitude and
 * _getArrayValues. It then adds one closed rectangle per point, carrying that point's value and
 * flat index.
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
    class NetCdfGridReader : IBinaryRecord
    {
        private short flags;
        private string filePath;

        internal NetCdfGridReader(string path)
        {
            flags = 88;
            filePath = path;
        }

        #region IBinaryRecord
        public void Skip()
        {
        }
        public void WriteTitle(string title)
        {
        }
        #endregion
        #region IBinaryRecord
        public double ReadStep()
        {
            return 0.0;
        }
        public BinaryReader GetReader()
        {
            return null;
        }
        #endregion
        #region IBinaryRecord
        public string ReadLabel()
        {
            return filePath;
        }
        public string ReadTitle()
        {
            return null;
        }
        public double ReadMinValue()
        {
            return 0.0;
        }
        public double ReadMaxValue()
        {
            return 0.0;
        }
        public short ReadFlags()
        {
            return flags;
        }
        public int ReadCount()
        {
            // Returns the same stored flags number as ReadFlags, widened to int.
            return (int)flags;
        }
        public short ReadKind()
        {
            return 0;
        }
        #endregion


        /// <summary>
        /// A null list returns at once, without opening the file. A file with other than exactly
        /// one grid is closed, and an exception naming the path is thrown. Cells already in the
        /// list are kept, and new ones are appended after them.
        /// </summary>
        internal void ReadGridCells(List<GridCell> cells)
        {
            if (cells == null)
            {
                return;
            }
            PointPair coordinate;
            List<PointPair> corners = new List<PointPair>();
            GridCell geoPolygon;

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
                        ucar.nc2.dt.GridCoordSystem gridCoord = geoGrid.getCoordinateSystem();
                        ucar.nc2.Dimension x_dim = geoGrid.getXDimension();
                        ucar.nc2.Dimension y_dim = geoGrid.getYDimension();
                        // This reads the same first slice, in the same y-outer, x-inner order, as
                        // NetCdfGridFormat.TryGetValues, so LevelIndex below equals that method's
                        // value index.
                        ucar.ma2.Array left = geoGrid.readYXData(0, 0);

                        int xout = x_dim.getLength(); //#x-values in coordinate array
                        int yout = y_dim.getLength(); //#y-values in coordinate array

                        // X and Y hold edges, one more than the point counts, so X[i + 1] and Y[j
                        // + 1] stay in range for the last cell.
                        double[] X = _getArrayLongitude(gridCoord, xout);
                        double[] Y = _getArrayLatitude(gridCoord, yout);

                        int iloc = -1;
                        double value;
                        for (int j = 0; j < yout; j++) //loop over Y dimension
                        {
                            for (int i = 0; i < xout; i++) //loop over X dimension
                            {
                                iloc += 1;

                                value = left.getDouble(iloc);
                                if (double.IsNaN(value))
                                {
                                    // A NaN point still gets its polygon, but carries -99999.0 as
                                    // its value.
                                    value = -99999.0;
                                }
                                // corners is cleared and refilled for each cell. The ring starts
                                // and ends on the lower-left corner, so it is closed.
                                corners.Clear();
                                coordinate = new PointPair(X[i], Y[j]);//LL
                                corners.Add(coordinate);
                                corners.Add(new PointPair(X[i + 1], Y[j]));//LR
                                corners.Add(new PointPair(X[i + 1], Y[j + 1]));//UR
                                corners.Add(new PointPair(X[i], Y[j + 1]));//UL
                                corners.Add(coordinate);//LL
                                geoPolygon = new GridCell(corners);
                                geoPolygon.LevelIndex = iloc;
                                geoPolygon.Value = value;
                                cells.Add(geoPolygon);
                            }
                        }
                        featureDataset.close();
                        return;
                    }
                }
            }
            featureDataset.close();
            throw new Exception("Invalid NetCDF grid radar file: " + this.filePath);
        }

        /// <summary>
        /// Longitudes come from the first row only (y index 0) and latitudes from the first column
        /// only, so each column and each row gets a single coordinate.
        /// </summary>
        private double[] _getArrayLongitude(ucar.nc2.dt.GridCoordSystem gridCoordSystem, int xout)
        {
            LatLonPoint latLon;
            List<double> values = new List<double>();
            for (int i = 0; i < xout; i++)
            {
                latLon = gridCoordSystem.getLatLon(i, 0);
                values.Add(latLon.getLongitude());
            }
            return _getArrayValues(values);
        }

        private double[] _getArrayLatitude(ucar.nc2.dt.GridCoordSystem gridCoordSystem, int yout)
        {
            LatLonPoint latLon;
            List<double> values = new List<double>();
            for (int j = 0; j < yout; j++)
            {
                latLon = gridCoordSystem.getLatLon(0, j);
                values.Add(latLon.getLatitude());
            }
            return _getArrayValues(values);
        }

        /// <summary>
        /// Turns n centre coordinates into n + 1 edges: midpoints between neighbours, with the
        /// outer edges pushed out by half the end spacing. Example: 10, 12, 14 give 9, 11, 13, 15.
        /// At least two values are needed; with fewer, the list indexing throws.
        /// </summary>
        private double[] _getArrayValues(List<double> values)
        {
            double[] arr = new double[values.Count + 1];
            arr[0] = values[0] - (0.5 * (values[1] - values[0]));
            // xout first indexes the last value for the end edge. It is then reused as the loop
            // index and ends equal to values.Count, which is the last slot of arr.
            int xout = values.Count - 1;
            double last = values[xout] + (0.5 * (values[xout] - values[xout - 1]));
            xout = 1;
            for (; xout < values.Count; xout++)
            {
                arr[xout] = 0.5 * (values[xout] + values[xout - 1]);
            }
            arr[xout] = last;
            return arr;
        }

    }
}
