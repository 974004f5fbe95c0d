/*
 * Holds a timestamp with a float value, plus date and time text for scripts. The text is filled
 * lazily: reading Date or Time calls CheckTime, which formats DateTime as MM/dd/yyyy and HH:mm:ss
 * when no time text exists. SetTime goes the other way, parsing the text back into DateTime.
 */
using System;
using System.Globalization;

namespace PCSWMM.Scripts
{
    public class PyDateTimeValue
    {
        private string date;
        private string time;

        public float Value;
        public DateTime DateTime;

        /// <summary>
        /// Shared by all instances. It is created on first use as a writable clone of the invariant
        /// format, because InvariantInfo itself is read-only.
        /// </summary>
        private static DateTimeFormatInfo info;

        public string Date
        {
            get
            {
                CheckTime();
                return date;
            }
            set
            {
                date = value;
            }
        }

        public string Time
        {
            get
            {
                CheckTime();
                return time;
            }
            set
            {
                time = value;
            }
        }

        public double OADate
        {
            get
            {
                return DateTime.ToOADate();
            }
        }

        internal PyDateTimeValue()
        {

        }

        internal PyDateTimeValue(DateTime dateTime, float value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public override string ToString()
        {
            // Reading Time runs CheckTime first, so a value whose year is above 99 prints as the
            // formatted date, a space, the time, ", " and the value, even when no text was ever
            // assigned.
            if (!string.IsNullOrEmpty(Time))
            {
                return Date + " " + Time + ", " + Value;
            }

            return DateTime + ", " + Value;
        }

        internal void CheckTime()
        {
            // Text is filled only while time is empty, so once it is set, later changes to
            // DateTime are not reflected. A default DateTime has year 1 and is left unformatted.
            if (string.IsNullOrEmpty(time) && DateTime.Year > 99)
            {
                if (info == null)
                {
                    info = (DateTimeFormatInfo)DateTimeFormatInfo.InvariantInfo.Clone();
                    info.DateSeparator = "/";
                    info.TimeSeparator = ":";
                }

                date = DateTime.ToString("MM/dd/yyyy", info);
                time = DateTime.ToString("HH:mm:ss", info);
            }
        }

        internal void SetTime()
        {
            DateTime dtime;
            // Date and Time go through their getters, so empty time text is first regenerated from
            // the current DateTime. On a failed parse, DateTime stays unchanged.
            if (AppHelpers.TryParseUsDateOut(Date + " " + Time, out dtime))
            {
                DateTime = dtime;
            }
        }
    }
}
