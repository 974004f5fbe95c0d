/*
 * Wraps a SWMM time series so scripts can read and change its comment, its external file name and
 * its data rows. Rows live in three parallel string lists on the wrapped TTimeseries (Dates, Times
 * and Values). Every writer keeps the three lists the same length and calls Changed after an edit.
 * SetObject must run first, because every member uses the wrapped object.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    /// <inheritdoc cref="IPySWMMTimeSeries" />
    public class PySWMMTimeSeries : PyNonVisualObject
    {
        private TTimeseries timeseries;

        /// <inheritdoc cref="IPySWMMTimeSeries.SetObject()" />
        internal override void SetObject(TObject obj, TBaseProject project = null)
        {
            // timeseries is null when obj is not a TTimeseries.
            timeseries = obj as TTimeseries;
            base.SetObject(obj, project);
        }

        /// <inheritdoc cref="IPySWMMTimeSeries.Description" />
        public string Description
        {
            get { return timeseries.Comment; }
            set { timeseries.Comment = value; }
        }

        /// <inheritdoc cref="IPySWMMTimeSeries.ExternalFile" />
        public string ExternalFile
        {
            get { return timeseries.Filename; }
            set
            {
                timeseries.Filename = value;
                Changed();
            }
        }

        /// <inheritdoc cref="IPySWMMTimeSeries.Data" />
        public object Data
        {
            get { return getData(); }
            set { setData(value); }
        }

        private PyDateTimeValue[] getData()
        {
            PyDateTimeValue timedValue;
            List<PyDateTimeValue> result = new List<PyDateTimeValue>();
            // BuildArrays is given the project's start date. A row's DateTime is filled only when
            // ArrTime has an entry at that index, and values that fail to parse become 0.
            timeseries.BuildArrays(FormTSEditor.GetStartDate(AppContext.MainForm?.GetProject()));
            for (int valueIndex = 0; valueIndex < timeseries.Dates.Count; valueIndex++)
            {
                timedValue = new PyDateTimeValue
                {
                    Date = timeseries.Dates[valueIndex],
                    Time = timeseries.Times[valueIndex],
                    Value = AppHelpers.ParseFloatOrZero(timeseries.Values[valueIndex])
                };
                if (timeseries.ArrTime != null && valueIndex < timeseries.ArrTime.Length)
                    timedValue.DateTime = timeseries.ArrTime[valueIndex];

                result.Add(timedValue);
            }
            return result.ToArray();
        }

        private void setData(Object list)
        {
            // All existing rows are cleared before the input is converted. Each item's CheckTime
            // runs before its row is added, and values are stored as text through ToString.
            timeseries.ClearData();
            List<PyDateTimeValue> timedValues = PCSWMMpy.GetArray<PyDateTimeValue>(list);
            for (int i = 0; i < timedValues.Count; i++)
            {
                timedValues[i].CheckTime();
                timeseries.Dates.Add(timedValues[i].Date);
                timeseries.Times.Add(timedValues[i].Time);
                timeseries.Values.Add(timedValues[i].Value.ToString());
            }
            Changed();
        }

        /// <inheritdoc cref="IPySWMMTimeSeries.add_data()" />
        public void add_data(string dateStr, string timeStr, object value)
        {
            // Appends one row at the end, with no sorting and no duplicate check.
            timeseries.Dates.Add(dateStr);
            timeseries.Times.Add(timeStr);
            timeseries.Values.Add(value.ToString());
            Changed();
        }

        /// <inheritdoc cref="IPySWMMTimeSeries.delete_data()" />
        public void delete_data(string dateStr, string timeStr, object value)
        {
            // Removes only the first row whose date, time and value text all match exactly. The
            // value is compared by its ToString text, and when no row matches the method returns
            // without calling Changed.
            int i = 0;
            for (; i < timeseries.Dates.Count; i++)
            {
                if (timeseries.Dates[i] == dateStr
                    && timeseries.Times[i] == timeStr
                    && timeseries.Values[i] == value.ToString())
                    break;
            }
            if (i >= timeseries.Dates.Count)
                return;

            timeseries.Dates.RemoveAt(i);
            timeseries.Times.RemoveAt(i);
            timeseries.Values.RemoveAt(i);
            Changed();
        }
    }
}
