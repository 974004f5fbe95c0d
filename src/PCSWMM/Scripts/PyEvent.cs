/*
 * Holds one event period as four text fields (start date and time, end date and time) plus a Use
 * flag. It can build them from two DateTime values, checks that all four are filled, and writes
 * them as one line separated by double spaces.
 */
using System;
using System.Globalization;

namespace PCSWMM.Scripts
{
    public class PyEvent
    {
        private const string dateFormat = "MM/dd/yyyy";
        private const string timeFormat = "HH:mm";
        public bool Use { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public string EndDate { get; set; }
        public string EndTime { get; set; }

        public PyEvent()
        {
            Use = true;
        }

        public PyEvent(DateTime start, DateTime timeArray)
        {
            this.Use = true;
            var info = new DateTimeFormatInfo();
            info.ShortDatePattern = PyEvent.dateFormat;
            // In a custom format string, "/" is replaced by the DateSeparator of the given info,
            // so setting the separator keeps slashes in the output.
            info.DateSeparator = "/";

            this.StartDate = start.ToString(PyEvent.dateFormat, info);
            this.StartTime = start.ToString(PyEvent.timeFormat, info);
            this.EndDate = timeArray.ToString(PyEvent.dateFormat, info);
            this.EndTime = timeArray.ToString(PyEvent.timeFormat, info);
        }

        /// <summary>
        /// Returns true or throws. The start is checked first, so when both start and end are
        /// missing, only the start error is raised.
        /// </summary>
        internal bool IsValid()
        {
            string date_time = StartDate + " " + StartTime;
            if(!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(StartTime))
            {
                // The variable is reused for the end parts so the message shows the pair that
                // failed.
                date_time = EndDate + " " + EndTime;
                if (string.IsNullOrEmpty(EndDate) || string.IsNullOrEmpty(EndTime))
                {
                    throw new Exception("Invalid event end time: " + date_time);
                }
            }
            else
            {
                throw new Exception("Invalid event start time: " + date_time);
            }

            return true;
        }

        public override string ToString()
        {
            // A disabled event gets a leading ";". The rest of the line is the same either way.
            string result = Use ? string.Empty : ";";
            result += "  " + StartDate;
            result += "  " + StartTime;
            result += "  " + EndDate;
            result += "  " + EndTime;
            return result;
        }
    }
}
