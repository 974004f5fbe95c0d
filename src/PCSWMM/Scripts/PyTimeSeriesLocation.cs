using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Python interface of Time series object.
    /// </summary>
    /// <seealso cref="TimeSeriesType" />
    public class PyTimeSeriesLocation
    {
        TimeSeriesType timeSeriesType;

        public PyTimeSeriesLocation(TimeSeriesType timeSeriesType)
        {
            this.timeSeriesType = timeSeriesType;
        }

        /// <summary>
        /// Python console uses this function to print the object.
        /// </summary>
        /// <returns>Returns the name of the location.</returns>
        public override string ToString()
        {
            return Name;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name (ID) of the location.
        /// </summary>
        public string Name
        {
            get
            {
                return timeSeriesType.ID;
            }
            set
            {
                // The file must be writable before the ID changes, so a read-only file throws
                // before any state is touched.
                timeSeriesType.Fn.TSFile.EnsureWritable();
                timeSeriesType.ID = value;
                // Marking the file changed after the edit lets the host know it has unsaved
                // changes.
                timeSeriesType.Fn.TSFile.MarkChanged();
            }
        }

        /// <summary>
        /// Gets or sets the time series as pairs of date and value.
        /// </summary>
        public object Data
        {
            get
            {
                return getData();
            }
            set
            {
                // The assigned value may be a list of (oaDate, value) tuples or an array of
                // PyDateTimeValue; see setDate.
                setDate(value);
            }
        }

        /// <summary>
        /// Date and time expressed as OLE (Object Linking and Embedding) date. The value is recorded as the number of days 
        /// from midnight, 30 December 1899
        /// </summary>
        public double[] OADates
        {
            get
            {
                // Time and Value are filled lazily, so they are loaded before reading; if still
                // null after loading, null is returned rather than an empty array.
                if (!timeSeriesType.IsLoaded)
                {
                    timeSeriesType.EnsureLoaded();
                }

                if (timeSeriesType.Time == null)
                {
                    return null;
                }

                // Each DateTime becomes an OLE date; for example noon on 1 January 1900 gives 2.5.
                double[] oaDate = new double[timeSeriesType.Time.Length];
                for (int i = 0; i < timeSeriesType.Time.Length; i++)
                {
                    oaDate[i] = timeSeriesType.Time[i].ToOADate();
                }

                return oaDate;
            }
        }

        /// <summary>
        /// Event values.
        /// </summary>
        public float[] Values
        {
            get
            {
                if (!timeSeriesType.IsLoaded)
                {
                    timeSeriesType.EnsureLoaded();
                }

                if (timeSeriesType?.Value == null)
                {
                    return null;
                }

                // A new array is returned, so changes made from Python do not write back into the
                // series.
                float[] data = new float[timeSeriesType.Value.Length];
                for (int i = 0; i < timeSeriesType.Value.Length; i++)
                {
                    data[i] = timeSeriesType.Value[i];
                }

                return data;
            }
        }
        #endregion

        #region Get Data

        /// <summary>
        /// Get time series in the value type.
        /// </summary>
        /// <returns>Value type data.</returns>
        PyDateTimeValue[] getData()
        {
            if (!timeSeriesType.IsLoaded)
            {
                timeSeriesType.EnsureLoaded();
            }

            // Only Time is checked for null; Value is indexed with the same length, so the two
            // arrays are expected to match in size.
            if (timeSeriesType.Time == null)
            {
                return null;
            }

            PyDateTimeValue[] values = new PyDateTimeValue[timeSeriesType.Time.Length];
            for (int i=0; i< timeSeriesType.Time.Length; i++)
            {
                values[i] = new PyDateTimeValue(timeSeriesType.Time[i], timeSeriesType.Value[i]);
            }
            return values;
        }
        #endregion

        #region Set Data

        /// <summary>
        /// Add time series to event series.
        /// </summary>
        /// <param name="value">A list of value types containing oaDate and value</param>
        void setDate(object value)
        {
            timeSeriesType.Fn.TSFile.EnsureWritable();

            // Tuple input is tried first; a null result means it was not a tuple list, and the
            // value is then read as PyDateTimeValue items.
            List<PyDateTimeValue> data = getDataList(value);

            if (data == null)
            {
                data = PCSWMMpy.GetArray<PyDateTimeValue>(value);
            }

            // Dates must be non-decreasing; this check runs before ResizeData so a bad list leaves
            // the stored series unchanged.
            checkReverseDate(data);

            // The series is resized to the new count and fully overwritten, so any previous points
            // are replaced, not merged.
            timeSeriesType.ResizeData(data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                timeSeriesType.Time[i] = data[i].DateTime;
                timeSeriesType.Value[i] = data[i].Value;
            }

            // Setting IsLoaded stops a later EnsureLoaded from reloading from file and discarding
            // the assigned data.
            timeSeriesType.IsLoaded = true;
            timeSeriesType.Fn.TSFile.MarkChanged();
        }

        /// <summary>
        /// Assign two sets of series data to an event series.
        /// </summary>
        /// <param name="oadates">A list of oaDates</param>
        /// <param name="value">A list of nodes</param>
        [System.Runtime.CompilerServices.IndexerName("data")]
        public object this[object oadates]
        {
            set
            {
                if (oadates != null && value != null)
                {
                    timeSeriesType.Fn.TSFile.EnsureWritable();

                    List<double> date = PCSWMMpy.GetArray<double>(oadates);
                    List<float> data = PCSWMMpy.GetArray<float>(value);

                    // Lengths are compared before any conversion so a mismatch changes nothing.
                    if (date.Count != data.Count)
                    {
                        throw new Exception("The input oadates and valves have different lengths.");
                    }

                    List<DateTime> dates = new List<DateTime>();
                    for(int i=0; i< date.Count; i++)
                    {
                        // FromOADate throws for values outside the OLE date range, which aborts
                        // the assignment before SetData.
                        dates.Add(DateTime.FromOADate(date[i]));
                    }

                    timeSeriesType.SetData(dates, data, true);

                    timeSeriesType.IsLoaded = true;

                    timeSeriesType.Fn.TSFile.MarkChanged();
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
        }
        #endregion

        #region Get and Set Data

        /// <summary>
        /// Converts a list of (oaDate, value) tuples to date and value pairs.
        /// </summary>
        /// <param name="value">Time and value list.</param>
        /// <returns>List of date and time and value type.</returns>
        List<PyDateTimeValue> getDataList(object value)
        {
            // Only the first item decides whether the input is treated as tuples; later items that
            // are not 2-tuples are skipped silently.
            List<object> objs = PCSWMMpy.GetArray<object>(value);
            if (objs != null && objs.Count > 0)
            {
                PyObject p = objs[0] as PyObject;
                if (p!= null && PyTuple.IsTupleType(p))
                {
                    try
                    {
                        // The GIL is held while reading Python tuple items because they are Python
                        // objects.
                        using (Py.GIL())
                        {
                            List<PyDateTimeValue> data = new List<PyDateTimeValue>();

                            for (int i = 0, len = objs.Count; i < len; i++)
                            {
                                PyObject po = objs[i] as PyObject;

                                if (po != null)
                                {
                                    PyTuple tuple = PyTuple.AsTuple(po);
                                    if (tuple.Length() == 2)
                                    {
                                        double date = TypeHelper.ToDouble(tuple[0]);
                                        float dataValue = TypeHelper.ToSingle(tuple[1]);

                                        PyDateTimeValue dataNode = new PyDateTimeValue(DateTime.FromOADate(date), dataValue);

                                        data.Add(dataNode);
                                    }
                                }
                            }

                            // An empty result returns null so the caller falls back to the
                            // PyDateTimeValue path.
                            if (data.Count > 0)
                            {
                                return data;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }
        #endregion

        #region Check Time Series

        /// <summary>
        /// Check if the time series is in the ascending order.
        /// </summary>
        /// <param name="data">A list of value types containing oaDate and value</param>
        void checkReverseDate(List<PyDateTimeValue> data)
        {
            for (int i = 1; i < data.Count; i++)
            {
                // Equal adjacent times pass; only a strictly earlier time than its predecessor
                // throws.
                if (data[i-1].DateTime > data[i].DateTime)
                {
                    throw new Exception("Reversed time found at " + data[i].DateTime.ToString());
                }
            }
        }
        #endregion

        #region Objective Function
        /// <summary>
        /// Gets function type.
        /// </summary>
        /// <returns>Function of the time series location.</returns>
        FunctionType getFn()
        {
            // A separate FunctionType holding only this location is built so the calculation
            // covers this one series.
            FunctionType fn = new FunctionType();
            fn.Category = timeSeriesType.Fn.Category;
            fn.Type = timeSeriesType.Fn.Type;
            fn.DataUnits = timeSeriesType.Fn.DataUnits;
            fn.Locations.Add(timeSeriesType);

            if (!timeSeriesType.IsLoaded)
            {
                timeSeriesType.EnsureLoaded();
            }

            return fn;
        }

        /// <summary>
        /// Return the objective function calculator.
        /// </summary>
        /// <param name="exceed">The target value of exceedance, like 0 for overflow rate and 0 for water level constraint.
        /// A time series without exceedance will have objective function of 0.</param>
        /// <param name="deficit">The target value of deficit rate, like non-zero target inflow rate, like 19 for flow.
        /// A time series without deficit will have objeective function of 0.</param>
        /// <param name="min_interevent_hours">Separate result by this minimum hours. A multi-hour event will be reported as single event.</param>
        /// <returns>Objective function calculator.</returns>
        public PyObjectiveFunction get_objective_function(float exceed, float deficit, float min_interevent_hours = 0f)
        {
            FunctionDisplayInfo calc = new FunctionDisplayInfo();
            // Exceedance maps to lowerLimit and deficit to upperLimit; keep this mapping in step
            // with ObjFunction.
            calc.lowerLimit = exceed;
            calc.upperLimit = deficit;
            calc.interval = min_interevent_hours;
            FunctionType fn = getFn();
            if (ObjFunction.ComputeSeries(calc, fn, true))
            {
                return new PyObjectiveFunction(calc);
            }

            // Null is returned when the calculation reports failure, so Python receives None.
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Python interface of objective function calculator.
    /// </summary>
    public class PyObjectiveFunction
    {
        FunctionDisplayInfo objectiveFn;

        internal PyObjectiveFunction(FunctionDisplayInfo objectiveFn)
        {
            this.objectiveFn = objectiveFn;
        }

        /// <summary>
        /// Gets the maximum
        /// </summary>
        public double Max
        {
            get
            {
                // Each statistic is read from column 0 of a fixed row: 0 max, 1 min, 2 mean, 3 and
                // 4 durations, 5 and 6 counts, 7 and 8 volumes, 9 total.
                return objectiveFn.values[0, 0];
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        public double Min
        {
            get
            {
                return objectiveFn.values[1, 0];
            }
        }

        /// <summary>
        /// Gets the mean.
        /// </summary>
        public double Mean
        {
            get
            {
                return objectiveFn.values[2, 0];
            }
        }

        /// <summary>
        /// Gets the duration of exceedances.
        /// </summary>
        public double DurationOfExceedances
        {
            get
            {
                return objectiveFn.values[3, 0];
            }
        }

        /// <summary>
        /// Gets the duration of deficits.
        /// </summary>
        public double DurationOfDeficits
        {
            get
            {
                return objectiveFn.values[4, 0];
            }
        }

        /// <summary>
        /// Gets the number of exceedances.
        /// </summary>
        public double NumberOfExceedances
        {
            get
            {
                return objectiveFn.values[5, 0];
            }
        }

        /// <summary>
        /// Gets the number of deficits.
        /// </summary>
        public double NumberOfDeficits
        {
            get
            {
                return objectiveFn.values[6, 0];
            }
        }

        /// <summary>
        /// Gets the exceedance volume.
        /// </summary>
        public double VolOfExceedances
        {
            get
            {
                return objectiveFn.values[7, 0];
            }
        }

        /// <summary>
        /// Gets the deficit volume.
        /// </summary>
        public double VolOfDeficits
        {
            get
            {
                return objectiveFn.values[8, 0];
            }
        }

        /// <summary>
        /// Gets the total.
        /// </summary>
        public double Total
        {
            get
            {
                return objectiveFn.values[9, 0];
            }
        }
    }
}
