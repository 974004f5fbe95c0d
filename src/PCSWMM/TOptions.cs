/*
 * Keeps the analysis options as a fixed array of 45 option strings plus a list of report lines,
 * and converts between those strings and typed values. GetCodeIndex maps an input-file keyword to
 * a Data slot. It uses the TConstants layout when the main form reports the EPANET engine, and
 * FieldCatalog.OptionNames otherwise. GetStartDateTime reads slots 3 and 4; GetTimeStamp and the
 * dated duration read slots 7 and 8, which SetEndDate and SetEndTime write. The undated duration
 * parses slot 23 as hours, minutes, seconds, days or clock time.
 */
namespace PCSWMM
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    [Serializable]
    public class TOptions : TObject
    {
        /// <summary>
        /// The Data slot of each EPANET option, in the order the input file writer reads them.
        /// </summary>
        public enum TConstants
        {
            FLOWUNITS = 0,
            HEADLOSS = 1,
            SPECGRAV = 2,
            VISCOS = 3,
            TRIALS = 4,
            ACCURACY = 5,
            UNBALANCED = 6,
            PATTERN = 7,
            DEMANDMULT = 8,
            EMITEREXPON = 9,
            STATUSREPORT = 10,
            PARAMETER = 11,
            MASS_UNITS = 12,
            RELATIVE_DIFF = 13,
            TRACE_NODE = 14,
            QUAL_TOL = 15,
            /// <summary>
            /// No member has the value 16, yet GetEpanetOptionIndex still returns slot 16 for
            /// keyword position 16.
            /// </summary>
            BULK_ORDER = 17,
            WALL_ORDER = 18,
            BULK_COEFF = 19,
            WALL_COEFF = 20,
            LIMIT_CONC = 21,
            WALL_CORREL = 22,
            DURATION = 23,
            HYDSTEP = 24,
            QUALSTEP = 25,
            PATSTEP = 26,
            PATSTART = 27,
            RPTSTEP = 28,
            RPTSTART = 29,
            STARTTIME = 30,
            STATISTIC = 31,
            PUMP_EFFIC = 32,
            PRICE = 33,
            PRICEPATTERN = 34,
            DEMANDCHARGE = 35,
            CHECKFREQ = 36,
            MAXCHKNUM = 37,
            DAMPLIMIT = 38,
            MAXHEADERR = 39,
            MAXFLOWERR = 40,
            DEMANDMODEL = 41,
            MINPRESSURE = 42,
            REQPRESSURE = 43,
            PRESSURE_EXP = 44
        }

        /// <summary>
        /// Report lines are kept apart from Data. CopyFrom refills this list; it does not replace
        /// the list object.
        /// </summary>
        public List<string> Report;

        public TOptions()
        {
            this.Report = new List<string>();
            // 45 slots, so index 0x2c (44) from GetEpanetOptionIndex is the last slot.
            this.Data = new string[0x2d];
            // The array must exist before this call, because CopyStringArray writes into it.
            AppHelpers.CopyStringArray(FieldCatalog.GetDefaultOptions(), this.Data);
            this.ReportAverage = false;
        }

        /// <summary>
        /// A null source leaves this object unchanged.
        /// </summary>
        public void CopyFrom(TOptions source)
        {
            if (source != null)
            {
                // Copies as many entries as both Data arrays hold.
                for (int i = 0; i < Math.Min(this.Data.Length, source.Data.Length); i++)
                {
                    this.Data[i] = source.Data[i];
                }
                // Cleared even when the source has no report lines, so in that case the copy ends
                // with an empty list.
                this.Report.Clear();
                if ((source.Report != null) && (source.Report.Count > 0))
                {
                    this.Report.AddRange(source.Report);
                }
                this.ReportAverage = source.ReportAverage;
            }
        }

        /// <summary>
        /// Looks up Data[1] among FieldCatalog.FlowUnitCodes. An unrecognised code gives 0, the
        /// first entry, because TryParseUnit sets index to 0 on failure and its result flag is
        /// ignored here.
        /// </summary>
        public int GetUnitIndex()
        {
            TryParseUnit(this.Data[1], out int index);
            return index;
        }

        /// <summary>
        /// Compares case-insensitively after trimming and returns the position of the first match.
        /// </summary>
        public static bool TryParseUnit(string text, out int index)
        {
            for (int i = 0; i < FieldCatalog.FlowUnitCodes.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, FieldCatalog.FlowUnitCodes[i]))
                {
                    index = i;
                    return true;
                }
            }
            index = 0;
            return false;
        }

        public string GetUnitName()
        {
            int index = this.GetUnitIndex();
            // An index outside the label table falls back to 0 before the lookup.
            if ((index < 0) || (index >= FieldCatalog.GetFlowUnitLabels().Length))
            {
                index = 0;
            }
            return FieldCatalog.GetFlowUnitLabels()[index];
        }

        internal int GetCodeIndex(string keyword, string line)
        {
            // Uppercased so the non-EPANET path can compare with == against OptionNames; the
            // EPANET path receives the uppercased keyword too.
            keyword = keyword.ToUpper();
            if (global::AppContext.MainForm.IsEpanetEngine())
            {
                return this.GetEpanetOptionIndex(keyword, line);
            }
            // Exact match only. Unlike the EPANET path there is no prefix match, and an unknown
            // keyword returns -1.
            for (int i = 0; i < FieldCatalog.OptionNames.Length; i++)
            {
                if (FieldCatalog.OptionNames[i] == keyword)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// FindPrefixIndex gives the keyword's position in ModelConstants.OptionKeywords. The
        /// switch then keeps that position or moves it to a slot near the end of Data. Keywords
        /// that share a position are told apart by the keyword itself or by the whole line. A
        /// negative position from a failed match passes through the default unchanged.
        /// </summary>
        private int GetEpanetOptionIndex(string keyword, string line)
        {
            int index = AppHelpers.FindPrefixIndex(keyword, ModelConstants.OptionKeywords, 4);
            switch (index)
            {
                case 0:
                    return 0;

                case 1:
                    // Position 1 goes to slot 1 (HEADLOSS), unless the keyword is exactly
                    // HEADERROR, which goes to slot 39 (MAXHEADERR).
                    if (keyword.ToUpper() != "HEADERROR")
                    {
                        return 1;
                    }
                    return 0x27;

                case 2:
                    return 2;

                case 8:
                    // Position 8 stays at slot 8 (DEMANDMULT) unless "MODEL" appears after the
                    // start of the line, which gives slot 41 (DEMANDMODEL). The test is > 0, so a
                    // line that begins with MODEL does not count.
                    if (line.IndexOf("MODEL", StringComparison.OrdinalIgnoreCase) <= 0)
                    {
                        return 8;
                    }
                    return 0x29;

                case 9:
                    return 9;

                case 12:
                    // With EXPONENT after the start of the line, position 12 goes to slot 44
                    // (PRESSURE_EXP). Otherwise break falls through to the final return, which
                    // keeps slot 12 (MASS_UNITS).
                    if (line.IndexOf("EXPONENT", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        return 0x2c;
                    }
                    break;

                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 13:
                case 15:
                case 0x10:
                    return index;

                // Positions 18 to 23 map to slots 40, 42, 43, 36, 37 and 38, which are MAXFLOWERR,
                // MINPRESSURE, REQPRESSURE, CHECKFREQ, MAXCHKNUM and DAMPLIMIT.
                case 0x12:
                    return 40;

                case 0x13:
                    return 0x2a;

                case 20:
                    return 0x2b;

                case 0x15:
                    return 0x24;

                case 0x16:
                    return 0x25;

                case 0x17:
                    return 0x26;

                default:
                    return index;
            }
            return index;
        }

        /// <summary>
        /// With useDates, Data[3] and Data[4] joined by a space are parsed into now, which starts
        /// as the current time. Without useDates, the result is today at midnight.
        /// </summary>
        internal DateTime GetStartDateTime(bool useDates)
        {
            DateTime now = DateTime.Now;
            if (useDates)
            {
                AppHelpers.TryParseUsDate(this.Data[3] + " " + this.Data[4], ref now);
            }
            else
            {
                now = new DateTime(now.Year, now.Month, now.Day);
            }
            return now;
        }

        /// <summary>The infiltration model index of the options, see GetUnitIndex.</summary>
        internal int GetInfiltrationModelIndex()
        {
            return this.GetUnitIndex();
        }

        /// <summary>The start of the simulation, see GetStartDateTime.</summary>
        internal DateTime GetSimulationStart(bool useDates)
        {
            return this.GetStartDateTime(useDates);
        }

        /// <summary>The end of the simulation, see GetTimeStamp.</summary>
        internal DateTime GetSimulationEnd(bool useDates)
        {
            return this.GetTimeStamp(useDates);
        }

        /// <summary>
        /// Parses Data[5] and Data[6] as one date-time string, starting from the current time.
        /// </summary>
        internal DateTime GetEndDateTime()
        {
            DateTime now = DateTime.Now;
            AppHelpers.TryParseUsDate(this.Data[5] + " " + this.Data[6], ref now);
            return now;
        }

        /// <summary>
        /// With useDates, the stamp comes straight from Data[7] and Data[8]. Otherwise it is
        /// today's midnight plus the duration: a duration text of "24" gives 86400 seconds, which
        /// is midnight tomorrow.
        /// </summary>
        internal DateTime GetTimeStamp(bool useDates)
        {
            DateTime now = DateTime.Now;
            if (useDates)
            {
                AppHelpers.TryParseUsDate(this.Data[7] + " " + this.Data[8], ref now);
                return now;
            }
            now = this.GetStartDateTime(useDates);
            return now.AddSeconds(this.GetDurationSeconds(useDates));
        }

        /// <summary>
        /// Always reads the dated start, adds the offset and writes the result into Data[7] and
        /// Data[8]. After this, GetTimeStamp(true) returns the start plus the given seconds.
        /// </summary>
        internal void ShiftStartTime(double seconds)
        {
            DateTime time = this.GetStartDateTime(true);
            time = time.AddSeconds(seconds);
            this.SetEndDate(time);
            this.SetEndTime(time);
        }

        internal void SetEndDate(DateTime date)
        {
            // Builds month, day and year separated by '/', the US order that GetTimeStamp and the
            // dated duration parse back.
            this.Data[7] = AppHelpers.FormatTwoDigits(date.Month) + "/" + AppHelpers.FormatTwoDigits(date.Day) + "/" + date.Year.ToString();
        }

        internal void SetEndTime(DateTime time)
        {
            // Joins hour, minute and second with ':' into Data[8], the time half of the stamp in
            // Data[7].
            this.Data[8] = AppHelpers.FormatTwoDigits(time.Hour) + ":" + AppHelpers.FormatTwoDigits(time.Minute) + ":" + AppHelpers.FormatTwoDigits(time.Second);
        }

        internal double GetDurationSeconds(bool useDates)
        {
            if (useDates)
            {
                return this.GetSwmmDurationSeconds();
            }
            return this.GetEpanetDurationSeconds();
        }

        /// <summary>
        /// Returns the stamp in slots 7 and 8 minus the start in slots 3 and 4, in seconds. If
        /// either text fails to parse, it shows a localized error naming that text and returns 0.
        /// An end before the start gives a negative result, which is returned unchanged.
        /// </summary>
        private double GetSwmmDurationSeconds()
        {
            DateTime start;
            DateTime end;
            string dateTimeText = this.Data[3] + " " + this.Data[4];
            if (!AppHelpers.TryParseUsDateOut(dateTimeText, out start))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1249"), dateTimeText), MessageBoxIcon.Hand);
                return 0.0;
            }
            dateTimeText = this.Data[7] + " " + this.Data[8];
            if (!AppHelpers.TryParseUsDateOut(dateTimeText, out end))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1250"), dateTimeText), MessageBoxIcon.Hand);
                return 0.0;
            }
            TimeSpan span = end - start;
            return span.TotalSeconds;
        }

        /// <summary>
        /// Converts the duration text in Data[23] (DURATION) from hours to seconds, using only the
        /// last field or the last two. "6" gives 21600. "12:30" fails as a plain number, then
        /// ParseHours gives 12.5, so 45000. For "30 MIN", ParseHours("MIN") returns -1, so the
        /// previous field is retried with MIN as the unit: 0.5 hours, so 1800. Empty text, no
        /// fields, or zero or negative hours give 0.
        /// </summary>
        private double GetEpanetDurationSeconds()
        {
            double hours = 0.0;
            string durationText = this.Data[0x17];
            if (string.IsNullOrEmpty(durationText))
            {
                return 0.0;
            }
            List<string> fields = new List<string>();
            int count = 0;
            AppHelpers.SplitQuotedFields(durationText, ref fields, ref count);
            // Steps count back from the field count to the index of the last field; a value below
            // 0 means there were no fields.
            count--;
            if (count < 0)
            {
                return 0.0;
            }
            if (!this.TryParseNumber(fields[count], ref hours))
            {
                hours = this.ParseHours(fields[count], string.Empty);
                if ((hours < 0.0) && (count > 0))
                {
                    hours = this.ParseHours(fields[count - 1], fields[count]);
                }
            }
            if (hours <= 0.0)
            {
                return 0.0;
            }
            return (hours * 3600.0);
        }

        private bool TryParseNumber(string text, ref double result)
        {
            if (AppHelpers.TryParseDouble(text, out double value))
            {
                result = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads up to three ':'-separated numbers as hours, minutes and seconds, then applies an
        /// optional unit. A single number with SEC, MIN, HOU or DAY is scaled to hours. Several
        /// numbers fold into decimal hours, so "1:30:36" gives 1.51. AM and PM turn clock time into
        /// 24-hour hours: 12 AM gives 0, 12 PM stays 12 and 3 PM gives 15. A value of 13 or more
        /// with either is rejected. Any non-numeric part or unknown unit returns -1.
        /// </summary>
        private double ParseHours(string text, string units)
        {
            int count;
            double[] parts = new double[3];
            double part = 0.0;
            char[] separator = new char[] { ':' };
            string[] tokens = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            for (count = 0; count < 3; count++)
            {
                if (count >= tokens.Length)
                {
                    break;
                }
                if (!this.TryParseNumber(tokens[count], ref part))
                {
                    return -1.0;
                }
                parts[count] = part;
            }
            if (units != null)
            {
                units = units.Trim();
            }
            if (count == 1)
            {
                if (string.IsNullOrEmpty(units))
                {
                    return parts[0];
                }
                if (this.StartsWithKeyword(units, "SEC"))
                {
                    return (parts[0] / 3600.0);
                }
                if (this.StartsWithKeyword(units, "MIN"))
                {
                    return (parts[0] / 60.0);
                }
                if (this.StartsWithKeyword(units, "HOU"))
                {
                    return parts[0];
                }
                if (this.StartsWithKeyword(units, "DAY"))
                {
                    return (parts[0] * 24.0);
                }
            }
            if (count > 1)
            {
                parts[0] = (parts[0] + (parts[1] / 60.0)) + (parts[2] / 3600.0);
            }
            if (string.IsNullOrEmpty(units))
            {
                return parts[0];
            }
            if (this.StartsWithKeyword(units, "AM"))
            {
                if (parts[0] >= 13.0)
                {
                    return -1.0;
                }
                if (parts[0] >= 12.0)
                {
                    return (parts[0] - 12.0);
                }
                return parts[0];
            }
            if (this.StartsWithKeyword(units, "PM"))
            {
                if (parts[0] >= 13.0)
                {
                    return -1.0;
                }
                if (parts[0] >= 12.0)
                {
                    return parts[0];
                }
                return (parts[0] + 12.0);
            }
            return -1.0;
        }

        /// <summary>
        /// Case-insensitive prefix test after trimming both strings. "minutes" matches "MIN", but
        /// "MI" does not, because the text must be at least as long as the keyword.
        /// </summary>
        private bool StartsWithKeyword(string text, string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return false;
            }
            keyword = keyword.Trim().ToUpper();
            text = text.Trim().ToUpper();
            for (int i = 0; i < keyword.Length; i++)
            {
                if (i >= text.Length)
                {
                    return false;
                }
                if (text[i] != keyword[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts false in the constructor and is carried over by CopyFrom.
        /// </summary>
        public bool ReportAverage { get; set; }
    }
}
