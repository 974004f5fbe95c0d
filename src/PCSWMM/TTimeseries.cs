/*
 * Holds a time series as three parallel string lists (dates, times, values), edited through the
 * IGrid interface and the row methods. It turns those lists into typed arrays or a series object.
 * Edits call MarkChanged, which sets Dirty and dataChanged and drops ArrTime and ArrValue until
 * BuildArrays rebuilds them and clears Dirty. The data can instead come from a file named by
 * Filename; LoadFile reads it, and BuildSeries triggers that load when the lists are empty. The
 * value transforms rewrite Values without calling MarkChanged.
 */
namespace PCSWMM
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;

    [Serializable]
    public class TTimeseries : TObject, IGrid
    {
        /// <summary>
        /// Fixed base for ParseTime: times are added to it and then subtracted again in
        /// BuildSeries, so only the offset matters.
        /// </summary>
        private static readonly DateTime TimeBase = new DateTime(0x7c8, 8, 8);

        public string Comment;
        public string Filename;
        public List<string> Dates;
        public List<string> Times;
        public List<string> Values;
        /// <summary>
        /// Typed copies built by BuildArrays; null before that and after any edit or ClearData.
        /// </summary>
        public DateTime[] ArrTime;
        public float[] ArrValue;
        /// <summary>
        /// True while ArrTime and ArrValue are missing or stale; starts true.
        /// </summary>
        public bool Dirty;
        /// <summary>
        /// Set by MarkChanged and cleared only through DataChanged; ClearData and LoadFile leave it
        /// alone.
        /// </summary>
        private bool dataChanged;

        public TTimeseries()
        {
            this.ObjType = 0x16;
            this.Comment = "";
            this.ID = "";
            this.Filename = "";
            this.Dirty = true;
            this.dataChanged = false;
            this.Dates = new List<string>();
            this.Times = new List<string>();
            this.Values = new List<string>();
        }

        public void ClearData()
        {
            this.Dates.Clear();
            this.Times.Clear();
            this.Values.Clear();
            this.ArrTime = null;
            this.ArrValue = null;
            this.Dirty = true;
        }

        public override TObject Clone()
        {
            TTimeseries copy = new TTimeseries();
            copy.ID = this.ID;
            copy.Comment = this.Comment;
            copy.Filename = this.Filename;
            copy.Dirty = this.Dirty;
            // Arrays are copied only when ArrTime has entries. dataChanged is not copied, so the
            // clone starts with it false.
            if ((this.ArrTime != null) && (this.ArrTime.Length > 0))
            {
                copy.ArrTime = new DateTime[this.ArrTime.Length];
                copy.ArrValue = new float[this.ArrValue.Length];
                Array.Copy(this.ArrTime, copy.ArrTime, this.ArrTime.Length);
                Array.Copy(this.ArrValue, copy.ArrValue, this.ArrValue.Length);
            }
            for (int i = 0; i < this.Dates.Count; i++)
            {
                copy.Dates.Add(this.Dates[i]);
            }
            for (int i = 0; i < this.Times.Count; i++)
            {
                copy.Times.Add(this.Times[i]);
            }
            for (int i = 0; i < this.Values.Count; i++)
            {
                copy.Values.Add(this.Values[i]);
            }
            return copy;
        }

        private void MarkChanged()
        {
            this.dataChanged = true;
            this.Dirty = true;
            this.ArrTime = null;
            this.ArrValue = null;
        }

        /// <summary>
        /// Missing cells (a null row, a short row or a null entry) become empty strings, so the
        /// three lists keep the same length.
        /// </summary>
        internal void AppendRow(object[] row)
        {
            this.Dates.Add(this.GetCell(row, 0));
            this.Times.Add(this.GetCell(row, 1));
            this.Values.Add(this.GetCell(row, 2));
            this.MarkChanged();
        }

        /// <summary>
        /// A negative index inserts at the front; an index at or past the end appends.
        /// </summary>
        internal void InsertRow(int index, object[] row)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index < this.Dates.Count)
            {
                this.Dates.Insert(index, this.GetCell(row, 0));
                this.Times.Insert(index, this.GetCell(row, 1));
                this.Values.Insert(index, this.GetCell(row, 2));
                this.MarkChanged();
            }
            else if (index >= this.Dates.Count)
            {
                this.AppendRow(row);
            }
        }

        private string GetCell(object[] row, int column)
        {
            if (((row != null) && (column < row.Length)) && (row[column] != null))
            {
                return row[column].ToString();
            }
            return string.Empty;
        }

        internal void RemoveRow(int index)
        {
            if ((index >= 0) && (index < this.Dates.Count))
            {
                this.Dates.RemoveAt(index);
                this.Times.RemoveAt(index);
                this.Values.RemoveAt(index);
                this.MarkChanged();
            }
        }

        internal void ClearRow(int index)
        {
            if ((index >= 0) && (index < this.Dates.Count))
            {
                this.Dates[index] = string.Empty;
                this.Times[index] = string.Empty;
                this.Values[index] = string.Empty;
                this.MarkChanged();
            }
        }

        /// <summary>
        /// Replaces each value after the first with its difference from the original previous
        /// value, so 1, 3, 6 becomes 1, 2, 3. Values that fail to parse count as 0, and the first
        /// value is kept as text.
        /// </summary>
        public void ComputeDifferences()
        {
            List<string> differences = new List<string>();
            for (int i = 0; i < this.Values.Count; i++)
            {
                if (i == 0)
                {
                    differences.Add(this.Values[i]);
                }
                else
                {
                    double previous = AppHelpers.ParseDoubleOrZero(this.Values[i - 1]);
                    double current = AppHelpers.ParseDoubleOrZero(this.Values[i]);
                    differences.Add((current - previous).ToString());
                }
            }
            this.Values = differences;
        }

        /// <summary>
        /// Replaces values with running totals, so 1, 3, 6 becomes 1, 4, 10. Each total is rounded
        /// to GetOrderOfMagnitude(total) + 3 decimal digits.
        /// </summary>
        public void ComputeCumulative()
        {
            List<string> cumulative = new List<string>();
            double total = 0.0;
            for (int i = 0; i < this.Values.Count; i++)
            {
                double value = AppHelpers.ParseDoubleOrZero(this.Values[i]);
                total += value;
                int digits = AppHelpers.GetOrderOfMagnitude(total) + 3;
                cumulative.Add(Math.Round(total, digits).ToString());
            }
            this.Values = cumulative;
        }

        public void ScaleFromPerMinute(int interval)
        {
            // With interval 15 the factor is 4, so 0.5 becomes 2. An interval of 0 makes the
            // factor infinite.
            double factor = 60.0 / ((double)interval);
            for (int i = 0; i < this.Values.Count; i++)
            {
                double value = AppHelpers.ParseDoubleOrZero(this.Values[i]) * factor;
                this.Values[i] = value.ToString();
            }
        }

        public void ScaleToPerMinute(int interval)
        {
            for (int i = 0; i < this.Values.Count; i++)
            {
                double value = AppHelpers.ParseDoubleOrZero(this.Values[i]);
                // The inverse of ScaleFromPerMinute: with interval 15, 2 becomes 2 * 15 / 60 =
                // 0.5.
                value = (value * ((double)interval)) / 60.0;
                this.Values[i] = value.ToString();
            }
        }

        internal void RoundValues()
        {
            for (int i = 0; i < this.Values.Count; i++)
            {
                double value = AppHelpers.ParseDoubleOrZero(this.Values[i]);
                // Digits are the value's order of magnitude plus 3, capped at 9.
                int digits = AppHelpers.GetOrderOfMagnitude(value);
                digits += 3;
                if (digits > 9)
                {
                    digits = 9;
                }
                this.Values[i] = Math.Round(value, digits).ToString();
            }
        }

        internal void SetRow(int index, object[] row)
        {
            if ((index >= 0) && (index < this.Dates.Count))
            {
                this.Dates[index] = this.GetCell(row, 0);
                this.Times[index] = this.GetCell(row, 1);
                this.Values[index] = this.GetCell(row, 2);
                this.MarkChanged();
            }
        }

        internal void LoadIfNeeded()
        {
            // Loads only when Filename is set and the file exists; otherwise the lists are left as
            // they are.
            if (!string.IsNullOrEmpty(this.Filename) && File.Exists(this.Filename))
            {
                this.LoadFile(this.Filename);
            }
        }

        /// <summary>
        /// Clears the lists, then takes lines[1] as the comment, so the file needs at least two
        /// lines. From the third line on, lines starting with ';' are appended to the comment. A
        /// line that splits into three fields on tab, space or comma gives date, time and value.
        /// Two fields give an empty date, a time and a value. Lines with any other field count are
        /// skipped.
        /// </summary>
        internal void LoadFile(string path)
        {
            this.ClearData();
            char[] separator = new char[] { '\t', ' ', ',' };
            string[] lines = AppHelpers.ReadTextLines(path);
            this.Comment = lines[1];
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("947"), lines.Length, false);
            for (int index = 2; index < lines.Length; index++)
            {
                string line = lines[index];
                if (line.StartsWith(";"))
                {
                    this.Comment = this.Comment + line.Substring(1) + "\r\n";
                }
                else
                {
                    string[] fields = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    if ((fields.Length >= 2) && (fields.Length <= 3))
                    {
                        if (fields.Length == 3)
                        {
                            this.Dates.Add(fields[0]);
                            this.Times.Add(fields[1]);
                            this.Values.Add(fields[2]);
                        }
                        else
                        {
                            this.Dates.Add(string.Empty);
                            this.Times.Add(fields[0]);
                            this.Values.Add(fields[1]);
                        }
                        progress.Increment(0);
                    }
                }
            }
            progress.Finish();
        }

        /// <summary>
        /// Turns each row into a DateTime and a float. The date carries forward from the last row
        /// that had one, starting from startDate, so rows with blank dates use the previous day. A
        /// row whose value or date fails to convert is dropped and its message written to the
        /// console, so the arrays can be shorter than the lists.
        /// </summary>
        internal void BuildArrays(DateTime startDate)
        {
            FormMain mainForm = global::AppContext.MainForm;
            DateTime date = startDate;
            List<DateTime> times = new List<DateTime>();
            List<float> values = new List<float>();
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("3254"), this.Dates.Count, false);
            for (int i = 0; i < this.Dates.Count; i++)
            {
                float value;
                try
                {
                    if (this.Values[i] == null)
                    {
                        value = 0f;
                    }
                    else
                    {
                        value = Convert.ToSingle(this.Values[i]);
                    }
                    if (!string.IsNullOrWhiteSpace(this.Dates[i]))
                    {
                        date = DateTime.Parse(this.Dates[i], mainForm.DateFormat, DateTimeStyles.NoCurrentDateDefault);
                    }
                    int hours;
                    int minutes;
                    int seconds;
                    // The hours, minutes and seconds read from the time cell are added to the
                    // carried day.
                    AppHelpers.TryParseDms(this.Times[i], out hours, out minutes, out seconds);
                    DateTime time = date;
                    time = time.AddHours((double)hours);
                    time = time.AddMinutes((double)minutes);
                    time = time.AddSeconds((double)seconds);
                    times.Add(time);
                    values.Add(value);
                }
                catch (Exception exception)
                {
                    Console.Write(exception.Message);
                }
                progress.Increment(0);
            }
            this.ArrTime = times.ToArray();
            this.ArrValue = values.ToArray();
            this.Dirty = false;
            progress.Finish();
        }

        /// <summary>
        /// The row count comes from Times while GetValue3 checks Dates; the edit methods keep the
        /// two lists the same length.
        /// </summary>
        int IGrid.GetSize()
        {
            return this.Times.Count;
        }

        object IGrid.GetValue(int row, int column)
        {
            return this.GetValue3(row, column);
        }

        protected object GetValue3(int row, int column)
        {
            if ((row >= 0) && (row < this.Dates.Count))
            {
                if (column == 0)
                {
                    return this.Dates[row];
                }
                if (column == 1)
                {
                    return this.Times[row];
                }
                if (column == 2)
                {
                    return this.Values[row];
                }
            }
            return null;
        }

        bool IGrid.TrySetValue(int row, int column, object value)
        {
            return this.SetValue(row, column, value);
        }

        protected bool SetValue(int row, int column, object value)
        {
            // Writing to the row just past the end first appends an empty row, so a grid can grow
            // one row at a time. A column outside 0 to 2 then returns false, but the appended row
            // stays.
            if (row == this.Dates.Count)
            {
                this.AppendRow(null);
            }
            if ((row >= 0) && (row < this.Dates.Count))
            {
                string text;
                if (value == null)
                {
                    text = string.Empty;
                }
                else
                {
                    text = value.ToString();
                }
                if (column == 0)
                {
                    this.Dates[row] = text;
                }
                else if (column == 1)
                {
                    this.Times[row] = text;
                }
                else if (column == 2)
                {
                    this.Values[row] = text;
                }
                else
                {
                    return false;
                }
                this.MarkChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the first value and the last time and date, which shifts the values up one row
        /// against the times. With times t1 to t3 and values v1 to v3, the rows become (t1, v2) and
        /// (t2, v3). MarkChanged is not called.
        /// </summary>
        internal void TrimEnds()
        {
            if (this.Values.Count != 0)
            {
                int index = this.Values.Count - 1;
                this.Values.RemoveAt(0);
                this.Times.RemoveAt(index);
                this.Dates.RemoveAt(index);
            }
        }

        /// <summary>
        /// Loads the file first if the lists are empty. The day starts as defaultDate's date, or
        /// the first row's date if it parses, and each later date that parses replaces it. Each
        /// time is added to that day as an offset, so time "1.5" gives 01:30. Values that fail to
        /// parse become 0.
        /// </summary>
        internal TimeSeriesType BuildSeries(DateTime defaultDate)
        {
            List<DateTime> times = new List<DateTime>();
            List<float> values = new List<float>();
            TimeSeriesType series = new TimeSeriesType();
            series.ID = this.ID;
            if (this.Times.Count < 1)
            {
                this.LoadIfNeeded();
            }
            if (this.Times.Count > 0)
            {
                DateTime parsed;
                DateTime day = new DateTime(defaultDate.Year, defaultDate.Month, defaultDate.Day);
                if (((this.Dates[0] != null) && (this.Dates[0] != "")) && AppHelpers.TryParseUsDateOut(this.Dates[0], out parsed))
                {
                    day = new DateTime(parsed.Year, parsed.Month, parsed.Day);
                }
                for (int i = 0; i < this.Times.Count; i++)
                {
                    if (!string.IsNullOrEmpty(this.Dates[i]) && AppHelpers.TryParseUsDateOut(this.Dates[i], out parsed))
                    {
                        day = new DateTime(parsed.Year, parsed.Month, parsed.Day);
                    }
                    parsed = this.ParseTime(this.Times[i]);
                    // Subtracting TimeBase leaves the plain offset, which can pass a day: "25:00"
                    // lands at 01:00 on the next day.
                    parsed = day.Add(parsed - TimeBase);
                    times.Add(parsed);
                    float value = AppHelpers.ParseFloatOrZero(this.Values[i]);
                    values.Add(value);
                }
            }
            series.SetData(times, values, true);
            return series;
        }

        /// <summary>
        /// Accepts decimal hours with no ':', or integer H:M or H:M:S. Anything else returns
        /// TimeBase itself, a zero offset.
        /// </summary>
        private DateTime ParseTime(string text)
        {
            DateTime time = TimeBase;
            if ((text.IndexOf(':') < 0) && AppHelpers.TryParseFloat(text, out float hoursValue))
            {
                time = time.AddHours((double)hoursValue);
                return time;
            }
            string[] parts = text.Split(new char[] { ':' });
            if ((parts.Length == 2) && (AppHelpers.TryToInt(parts[0], out int hours) && AppHelpers.TryToInt(parts[1], out int minutes)))
            {
                time = time.AddHours((double)hours);
                time = time.AddMinutes((double)minutes);
            }
            else if (((parts.Length == 3) && (AppHelpers.TryToInt(parts[0], out int hours3) && AppHelpers.TryToInt(parts[1], out int minutes3))) && AppHelpers.TryToInt(parts[2], out int seconds3))
            {
                time = time.AddHours((double)hours3);
                time = time.AddMinutes((double)minutes3);
                time = time.AddSeconds((double)seconds3);
            }
            return time;
        }

        public bool DataChanged
        {
            get
            {
                return this.dataChanged;
            }
            set
            {
                this.dataChanged = value;
            }
        }
    }
}
