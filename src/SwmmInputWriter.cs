/*
 * Builds the full text of a SWMM input file from a project, one line at a time, through the
 * inherited AddLine buffer. WriteSections calls one writer per bracketed section in a fixed order.
 * Each writer reads a numbered entry of project.Lists, writes a header line, asks tableWriter for
 * the column header rows, and records a section index. Rows are fixed-width columns built by
 * PadField and the static Format helpers, which also realign later columns when an ID overflows
 * its width. swmmVersionNumber decides which sections and fields appear. Node sections fill four
 * counters that later sections read, and in truncate mode long lists stop after about ten rows,
 * updating outputTruncated and truncationLine.
 */
using System;
using System.Collections.Generic;
using PCSWMM.User_Controls;

/// <summary>
/// Exporter holding the per-run state that the section writers share. Entry points are
/// CreateExtraLines (optionally truncated preview lines), WriteAllSectionsWithProgress and
/// ShouldSkipLine (full output saved to a file), and the profile export methods.
/// </summary>
public class SwmmInputWriter : ProjectTextExporter
{
    /// <summary>
    /// Stays null when the base project passed to the constructor is not a TProject; every section
    /// writer dereferences it without a check.
    /// </summary>
    internal PCSWMM.TProject project;
    /// <summary>
    /// Numeric form of swmmVersion, used in every version comparison. Most gates use &gt;= or &gt;,
    /// but some use == (51006 for [GW_FLOW] and the extra storage field), so those match only that
    /// exact number.
    /// </summary>
    internal double swmmVersionNumber;
    internal SwmmVersions.SwmmVersion swmmVersion;
    /// <summary>
    /// Set to true by any section that cuts its rows short; only CreateExtraLines clears it again.
    /// </summary>
    internal bool outputTruncated;
    internal int truncationLine;
    /// <summary>
    /// Object-count limit above which truncate mode shortens a section. With 5001 subcatchments
    /// only the first ten rows are written; with exactly 5000 every row is. Time series use a limit
    /// of 100 instead.
    /// </summary>
    private const int LargeListThreshold = 5000;
    /// <summary>
    /// Counts of nodes that have direct inflows, dry-weather inflows, RDII and treatment.
    /// CountNodeExtras raises them while the node sections run. [INFLOWS], [DWF], [RDII] and
    /// [TREATMENT] are skipped when their count is zero, so the node sections must run first.
    /// </summary>
    private int directInflowCount;
    private int dryWeatherInflowCount;
    private int rdiiCount;
    private int treatmentCount;
    /// <summary>
    /// Writes the ";;" column header rows for the sections. The version-specific subclass is picked
    /// once in the constructor.
    /// </summary>
    private TableWriter tableWriter;

    /// <summary>
    /// Version number and table writer are fixed here for the writer's lifetime. The counters are
    /// zeroed here and again at the start of each WriteSections run.
    /// </summary>
    public SwmmInputWriter(PCSWMM.TBaseProject baseProject, SwmmVersions.SwmmVersion version) : base(baseProject)
    {
        PCSWMM.TProject swmmProject = baseProject as PCSWMM.TProject;
        if (swmmProject != null)
        {
            this.project = swmmProject;
        }
        this.swmmVersion = version;
        this.swmmVersionNumber = SwmmVersions.GetNumber(version);
        this.directInflowCount = 0;
        this.dryWeatherInflowCount = 0;
        this.rdiiCount = 0;
        this.treatmentCount = 0;
        // The comparisons are strict. A number of 51015 picks VersionWriter51014, 51014 picks
        // VersionWriter51013, and 51013 or lower falls through to the base TableWriter.
        if (this.swmmVersionNumber > 51014.0)
        {
            this.tableWriter = new VersionWriter51014(this);
        }
        else if (this.swmmVersionNumber > 51013.0)
        {
            this.tableWriter = new VersionWriter51013(this);
        }
        else
        {
            this.tableWriter = new TableWriter(this);
        }
    }

    /// <summary>
    /// Picks the SWMM version to write for a project. A null project gives SWMM5_2_4. When the
    /// project is the same object that AppContext.MainForm.imethod_0() returns and gclass1_0 is
    /// set, that object's tswmm_0 wins over the project's own SWMM5Version.
    /// </summary>
    internal static SwmmVersions.SwmmVersion ResolveSwmmVersion(PCSWMM.TProject targetProject)
    {
        if (targetProject == null)
        {
            return SwmmVersions.SwmmVersion.SWMM5_2_4;
        }
        if ((targetProject == AppContext.MainForm.imethod_0()) && (AppContext.MainForm.gclass1_0 != null))
        {
            return AppContext.MainForm.gclass1_0.tswmm_0;
        }
        return targetProject.SWMM5Version;
    }

    /// <summary>
    /// Header extras are delegated entirely to the version-specific table writer.
    /// </summary>
    internal override void WriteHeaderExtras()
    {
        this.tableWriter.WriteEmptySection();
    }

    /// <summary>
    /// Writes a multi-line note as ";"-prefixed comment lines. Each "\r"-separated part becomes one
    /// line, and a part with no "\r" longer than 1020 characters is cut at that length. Null, empty
    /// or all-whitespace text writes nothing.
    /// </summary>
    private void WriteComment(string comment)
    {
        int index;
        // Upper bound on the characters taken from the comment for one output line.
        int maxLength = 1020;

        if (string.IsNullOrEmpty(comment))
        {
            return;
        }
        comment = comment.Trim();
        if (comment.Length == 0)
        {
            return;
        }

        // The first line ends at the first carriage return; a long comment with none is cut at
        // maxLength instead.
        index = comment.IndexOf("\r");
        if (index < 0 && comment.Length > maxLength)
        {
            index = maxLength;
        }

        // Each pass emits the text before index, then drops it plus one character and trims the
        // rest. Trimming removes the "\n" of a "\r\n" pair. For example, "a\r\nb" yields ";a",
        // then the loop ends and ";b" follows.
        while (index > 0)
        {
            if (index > maxLength)
            {
                index = maxLength;
            }

            this.AddLine(";" + comment.Substring(0, index));

            comment = comment.Substring(index + 1);
            comment = comment.Trim();

            index = comment.IndexOf("\r");
            if (index < 0 && comment.Length > maxLength)
            {
                index = maxLength;
            }
        }

        // The remainder after the last break is always written, even when it is shorter than
        // maxLength.
        this.AddLine(";" + comment);
    }

    /// <summary>
    /// Writes [OPTIONS] from a copy of the project's 44 option strings, so the fallbacks and unit
    /// change below do not alter the project itself. Options are written in groups separated by
    /// blank lines, and several are included only for certain versions or only when set to "YES".
    /// </summary>
    private void WriteOptions()
    {
        string header = "[OPTIONS]";
        this.AddLine("");
        this.AddLine(header);
        this.tableWriter.WriteTitle();
        this.sectionIndexes.Add(1);
        int index = 0;
        // Exactly 0x2c (44) entries are copied, so Options.Data must hold at least that many.
        string[] values = new string[0x2c];
        for (index = 0; index < 0x2c; index++)
        {
            values[index] = this.project.Options.Data[index];
        }
        // A blank entry 5 or 7 takes the value of entry 3, and a blank entry 6 or 8 takes entry 4.
        // This happens before any option is written.
        if (values[5].Trim().Length == 0)
        {
            values[5] = values[3];
        }
        if (values[6].Trim().Length == 0)
        {
            values[6] = values[4];
        }
        if (values[7].Trim().Length == 0)
        {
            values[7] = values[3];
        }
        if (values[8].Trim().Length == 0)
        {
            values[8] = values[4];
        }
        // Entry 0x12 is stored as a percentage and written as a fraction: "25" becomes "0.25".
        // Text that ParseDoubleOrZero cannot read is written as "0".
        values[0x12] = (AppHelpers.ParseDoubleOrZero(values[0x12]) / 100.0).ToString();
        this.WriteOption(0, values[0]);
        this.WriteOption(1, values[1]);
        this.WriteOption(2, values[2]);
        // The option order below is the output order, not index order. Entry 0x1c is written only
        // from version 50014.
        this.WriteOption(0x1b, values[0x1b]);
        if (this.swmmVersionNumber >= 50014.0)
        {
            this.WriteOption(0x1c, values[0x1c]);
        }
        this.WriteOption(0x10, values[0x10]);
        this.WriteOption(0x16, values[0x16]);
        this.AddLine("");
        // Entries 3 to 15 form one contiguous block in the output.
        for (index = 3; index <= 15; index++)
        {
            this.WriteOption(index, values[index]);
        }
        if (this.swmmVersionNumber >= 51013.0)
        {
            this.WriteOption(0x2a, values[0x2a]);
        }
        this.AddLine("");
        this.WriteOption(0x11, values[0x11]);
        this.WriteOption(0x15, values[0x15]);
        this.WriteOption(0x1a, values[0x1a]);
        // From version 51013, entry 0x29 is written only when it differs, case-insensitively after
        // trimming, from the first SurchargeMethodKeywords value.
        if ((this.swmmVersionNumber >= 51013.0) && !AppHelpers.EqualsIgnoreCaseTrimmed(values[0x29], FieldCatalog.SurchargeMethodKeywords[0]))
        {
            this.WriteOption(0x29, values[0x29]);
        }
        this.WriteOption(0x12, values[0x12]);
        this.WriteOption(0x13, values[0x13]);
        this.WriteOption(20, values[20]);
        if (this.swmmVersionNumber >= 51006.0)
        {
            for (index = 0x23; index <= 0x26; index++)
            {
                this.WriteOption(index, values[index]);
            }
        }
        if (this.swmmVersionNumber >= 51009.0)
        {
            this.WriteOption(0x27, values[0x27]);
            this.WriteOption(40, values[40]);
        }
        // Before version 50014, entry 0x1d is written whatever its value. From 50014, entries 0x1d
        // to 0x21 (and 0x22 from 51006) appear only when they equal "YES", so a "NO" entry is left
        // out.
        if (this.swmmVersionNumber < 50014.0)
        {
            this.WriteOption(0x1d, values[0x1d]);
        }
        else
        {
            for (index = 0x1d; index <= 0x21; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(values[index], "YES"))
                {
                    this.WriteOption(index, values[index]);
                }
            }
            if ((this.swmmVersionNumber >= 51006.0) && AppHelpers.EqualsIgnoreCaseTrimmed(values[0x22], "YES"))
            {
                this.WriteOption(0x22, values[0x22]);
            }
            // Entry 0x2b is considered only for versions that SwmmVersions.IsCustomBuild accepts,
            // and then only when it is "YES".
            if (SwmmVersions.IsCustomBuild(this.swmmVersion))
            {
                index = 0x2b;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(values[0x2b], "YES"))
                {
                    this.WriteOption(index, values[index]);
                }
            }
        }
    }

    /// <summary>
    /// Formats one option line: the catalog keyword padded to 20 characters, the column separator,
    /// then the value exactly as given.
    /// </summary>
    private void WriteOption(int optionIndex, string value)
    {
        string item = AppHelpers.PadWithSpaces(20, FieldCatalog.OptionKeywordList[optionIndex]) + this.ColumnSeparator().ToString() + value;
        this.AddLine(item);
    }

    /// <summary>
    /// Right-pads text with spaces to width, and never cuts longer text. Null becomes empty. When
    /// the line is already past where this column should start, the width shrinks by the overshoot
    /// so later columns return to their place. For example, expectedColumn 16 with actualColumn 20
    /// turns width 10 into 6. AppContext.MainForm.bool_18 turns this shrinking off.
    /// </summary>
    public static string PadField(int width, string text, int expectedColumn = 0, int actualColumn = 0)
    {
        if (text == null)
        {
            text = "";
        }
        if ((actualColumn > expectedColumn) && !AppContext.MainForm.bool_18)
        {
            width -= actualColumn - expectedColumn;
        }
        while (text.Length < width)
        {
            text = text + " ";
        }
        return text;
    }

    /// <summary>
    /// [RAINGAGES] is written only when list 2 has gages. The ID column width comes from the table
    /// writer's header row, so IDs line up under that header.
    /// </summary>
    private void WriteRaingages()
    {
        string header = "[RAINGAGES]";
        if (this.project.Lists[2].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            int idWidth;
            this.tableWriter.WriteColumnHeaders(out idWidth);
            this.sectionIndexes.Add(2);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[2])
            {
                PCSWMM.TRaingage raingage = (PCSWMM.TRaingage)pair.Value;
                // The gage's Data[3] note is written as comment lines just above its row.
                this.WriteComment(raingage.Data[3]);
                string item = PadField(idWidth, raingage.ID, 0, 0) + this.ColumnSeparator().ToString() + FormatRaingage(raingage.Data, this.ColumnSeparator());
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Builds the gage's data columns after its ID. The source field data[8] decides the tail. If
    /// it matches the first RaingageDataSource entry, only the series name from data[10] follows.
    /// Otherwise a quoted file name from data[12] follows, then data[13] and data[14].
    /// </summary>
    internal static string FormatRaingage(string[] data, char separator)
    {
        string line = PadField(9, data[5], 0, 0);
        line = line + separator.ToString() + PadField(8, data[6], 0, 0);
        line = line + separator.ToString() + PadField(8, data[7], 0, 0);
        line = line + separator.ToString() + PadField(10, data[8], 0, 0);
        if (AppHelpers.EqualsIgnoreCaseTrimmed(data[8], PCSWMM.TRaingage.RaingageDataSource[0]))
        {
            return (line + separator.ToString() + PadField(0x10, data[10], 0, 0));
        }
        string fileName = data[12];
        // The file name is always wrapped in double quotes so a path with spaces stays one field.
        fileName = "\"" + fileName + "\"";
        line = line + separator.ToString() + PadField(0x10, fileName, 0, 0);
        line = line + separator.ToString() + PadField(10, data[13], 0, 0);
        return (line + separator.ToString() + PadField(5, data[14], 0, 0));
    }

    /// <summary>
    /// Versions before 50015 use the legacy layout, with one row per month holding all responses.
    /// Later versions use one row per month and response.
    /// </summary>
    private void WriteHydrographs()
    {
        if (this.swmmVersionNumber < 50015.0)
        {
            this.WriteLegacyHydrographs();
        }
        else
        {
            this.WriteMonthlyHydrographs();
        }
    }

    /// <summary>
    /// For each unit hydrograph, writes a name-and-gage row, then a row for each of the 13 months
    /// and 3 responses that has at least one non-blank value. Params is indexed as [month,
    /// parameter, response].
    /// </summary>
    private void WriteMonthlyHydrographs()
    {
        string header = "[HYDROGRAPHS]";
        if (this.project.Lists[0x19].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteDividerRow();
            this.sectionIndexes.Add(3);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x19])
            {
                PCSWMM.THydrograph hydrograph = (PCSWMM.THydrograph)pair.Value;
                // The first row of each hydrograph pairs its ID with the raingage and is written
                // even when no month has data.
                string item = PadField(0x10, hydrograph.ID, 0, 0);
                item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, hydrograph.Raingage, 0, 0) });
                this.AddLine(item);
                // A month-response combination is written only if any of its three parameters is
                // non-blank. An all-blank combination gets no row at all rather than a row of
                // zeros.
                for (int i = 0; i < 13; i++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int hasData = 0;
                        for (int j = 0; j < 3; j++)
                        {
                            if ((hydrograph.Params[i, j, k] != null) && (hydrograph.Params[i, j, k].Trim().Length > 0))
                            {
                                hasData = 1;
                                break;
                            }
                        }
                        if (hasData > 0)
                        {
                            item = PadField(0x10, hydrograph.ID, 0, 0);
                            item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, FieldCatalog.HydrographMonths[i], 0, 0) });
                            item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(8, FieldCatalog.HydrographResponses[k], 0, 0) });
                            for (int j = 0; j < 3; j++)
                            {
                                string value;
                                // Blank or null parameters in a written row become "0", so each
                                // row always has three values.
                                if ((hydrograph.Params[i, j, k] == null) || (hydrograph.Params[i, j, k].Trim().Length == 0))
                                {
                                    value = "0";
                                }
                                else
                                {
                                    value = hydrograph.Params[i, j, k].Trim();
                                }
                                item = item + this.ColumnSeparator().ToString() + PadField(8, value, 0, 0);
                            }
                            // Three initial-abstraction values follow, taken for the same month
                            // and response. Blanks become "0".
                            for (int j = 0; j < 3; j++)
                            {
                                string initAbs = hydrograph.InitAbs[i, j, k];
                                if ((initAbs == null) || (initAbs.Trim() == ""))
                                {
                                    initAbs = "0";
                                }
                                item = item + this.ColumnSeparator().ToString() + PadField(8, initAbs, 0, 0);
                            }
                            this.AddLine(item);
                        }
                    }
                }
            }
            this.AddLine("");
        }
    }

    /// <summary>
    /// Legacy layout with one row per month. The row is written when any of the three responses has
    /// a non-blank parameter. It then holds all nine parameters, in response-major order.
    /// </summary>
    private void WriteLegacyHydrographs()
    {
        string header = "[HYDROGRAPHS]";
        if (this.project.Lists[0x19].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteSubDivider();
            this.sectionIndexes.Add(3);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x19])
            {
                PCSWMM.THydrograph hydrograph = (PCSWMM.THydrograph)pair.Value;
                string item = PadField(0x10, hydrograph.ID, 0, 0);
                item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, hydrograph.Raingage, 0, 0) });
                this.AddLine(item);
                for (int i = 0; i < 13; i++)
                {
                    // hasData is reset for each response and the scan stops at the first response
                    // with data, so after the loop it tells whether any response had a value.
                    int hasData = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        hasData = 0;
                        for (int j = 0; j < 3; j++)
                        {
                            if ((hydrograph.Params[i, j, k] != null) && (hydrograph.Params[i, j, k].Trim().Length > 0))
                            {
                                hasData = 1;
                                break;
                            }
                        }
                        if (hasData > 0)
                        {
                            break;
                        }
                    }
                    if (hasData > 0)
                    {
                        item = PadField(0x10, hydrograph.ID, 0, 0);
                        item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, FieldCatalog.HydrographMonths[i], 0, 0) });
                        for (int k = 0; k < 3; k++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                string value;
                                if ((hydrograph.Params[i, j, k] == null) || (hydrograph.Params[i, j, k].Trim().Length == 0))
                                {
                                    value = "0";
                                }
                                else
                                {
                                    value = hydrograph.Params[i, j, k].Trim();
                                }
                                item = item + this.ColumnSeparator().ToString() + PadField(8, value, 0, 0);
                            }
                        }
                        // Only the first response's initial-abstraction values are written in this
                        // layout. The values for the other two responses are not output.
                        for (int j = 0; j < 3; j++)
                        {
                            string initAbs = hydrograph.InitAbs[i, j, 0];
                            if ((initAbs == null) || (initAbs.Trim() == ""))
                            {
                                initAbs = "0";
                            }
                            item = item + this.ColumnSeparator().ToString() + PadField(8, initAbs, 0, 0);
                        }
                        this.AddLine(item);
                    }
                }
            }
            this.AddLine("");
        }
    }

    /// <summary>
    /// The entire [TEMPERATURE] section, including the wind, snowmelt and ADC lines, is skipped
    /// when TempDataSource is 0.
    /// </summary>
    private void WriteTemperature()
    {
        string header = "[TEMPERATURE]";
        if (this.project.Climatology.TempDataSource != 0)
        {
            string item;
            this.AddLine("");
            this.AddLine(header);
            this.sectionIndexes.Add(0x2e);
            // Source 1 writes a TIMESERIES line and source 2 a FILE line. Either line is left out
            // when its series name or file name is empty, while the remaining lines are still
            // written.
            if ((this.project.Climatology.TempDataSource == 1) && (this.project.Climatology.TempTseries.Length > 0))
            {
                item = "TIMESERIES  " + this.ColumnSeparator().ToString() + this.project.Climatology.TempTseries;
                this.AddLine(item);
            }
            else if ((this.project.Climatology.TempDataSource == 2) && (this.project.Climatology.TempFile.Length > 0))
            {
                string fileName = this.project.Climatology.TempFile;
                fileName = "\"" + fileName + "\"";
                item = "FILE        " + this.ColumnSeparator().ToString() + fileName;
                // An empty start date is written as "*" so the units field after it stays in its
                // position.
                if (this.project.Climatology.TempStartDate.Length > 0)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, this.project.Climatology.TempStartDate, 0, 0);
                }
                else
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, "*", 0, 0);
                }
                // The units keyword is added only from version 52002, and only when TempUnitsType
                // is a valid index into TemperatureUnitKeywords.
                if ((this.swmmVersionNumber >= 52002.0) && (this.project.Climatology.TempUnitsType >= 0) && (this.project.Climatology.TempUnitsType < FieldCatalog.TemperatureUnitKeywords.Length))
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(3, FieldCatalog.TemperatureUnitKeywords[this.project.Climatology.TempUnitsType], 0, 0);
                }
                this.AddLine(item);
            }
            // WindType 0 writes the bare FILE keyword. Any other value writes MONTHLY followed by
            // every WindSpeed entry.
            if (this.project.Climatology.WindType == 0)
            {
                item = "WINDSPEED   " + this.ColumnSeparator().ToString() + "FILE";
            }
            else
            {
                item = "WINDSPEED   " + this.ColumnSeparator().ToString() + "MONTHLY   ";
                for (int i = 0; i < this.project.Climatology.WindSpeed.Length; i++)
                {
                    item = item + this.ColumnSeparator().ToString() + this.project.Climatology.WindSpeed[i];
                }
            }
            this.AddLine(item);
            item = "SNOWMELT              ";
            for (int j = 0; j < this.project.Climatology.SnowMelt.Length; j++)
            {
                item = item + this.ColumnSeparator().ToString() + this.project.Climatology.SnowMelt[j];
            }
            this.AddLine(item);
            // Two ADC lines follow, for impervious and pervious areas, each with ten values from
            // ADCurve rows 0 and 1.
            item = "ADC         " + this.ColumnSeparator().ToString() + "IMPERVIOUS";
            for (int k = 0; k < 10; k++)
            {
                item = item + this.ColumnSeparator().ToString() + this.project.Climatology.ADCurve[0, k];
            }
            this.AddLine(item);
            item = "ADC         " + this.ColumnSeparator().ToString() + "PERVIOUS  ";
            for (int m = 0; m < 10; m++)
            {
                item = item + this.ColumnSeparator().ToString() + this.project.Climatology.ADCurve[1, m];
            }
            this.AddLine(item);
        }
    }

    /// <summary>
    /// Before version 50016 the section is skipped for a constant rate (type 0) that parses to
    /// zero, and for type 5. From 50016 it is always written.
    /// </summary>
    private void WriteEvaporation()
    {
        string header = "[EVAPORATION]";
        string str = "";
        if (this.swmmVersionNumber < 50016.0)
        {
            if ((this.project.Climatology.EvapType == 0) && (AppHelpers.ParseDoubleOrZero(this.project.Climatology.EvapData[0]) == 0.0))
            {
                return;
            }
            if (this.project.Climatology.EvapType == 5)
            {
                return;
            }
        }
        this.AddLine("");
        this.AddLine(header);
        this.tableWriter.WriteUnitsRow();
        this.sectionIndexes.Add(4);
        // Types 0 to 3 and 5 each build one line. Any other type leaves str empty, so an empty
        // line is added.
        switch (this.project.Climatology.EvapType)
        {
            case 0:
                str = PadField(0x10, FieldCatalog.EvaporationKeywords[0], 0, 0) + this.ColumnSeparator().ToString() + this.project.Climatology.EvapData[0];
                break;

            case 1:
                str = PadField(0x10, FieldCatalog.EvaporationKeywords[1], 0, 0) + this.ColumnSeparator().ToString() + this.project.Climatology.EvapTseries;
                break;

            case 2:
                {
                    str = PadField(0x10, FieldCatalog.EvaporationKeywords[2], 0, 0);
                    for (int i = 0; i < this.project.Climatology.PanData.Length; i++)
                    {
                        str = str + this.ColumnSeparator() + PadField(6, this.project.Climatology.PanData[i], 0, 0);
                    }
                    break;
                }
            case 3:
                {
                    str = PadField(0x10, FieldCatalog.EvaporationKeywords[3], 0, 0);
                    for (int i = 0; i < this.project.Climatology.EvapData.Length; i++)
                    {
                        str = str + this.ColumnSeparator() + PadField(6, this.project.Climatology.EvapData[i], 0, 0);
                    }
                    break;
                }
            case 5:
                str = FieldCatalog.EvaporationKeywords[5];
                break;
        }
        this.AddLine(str);
        // A RECOVERY line is added from version 50014 when a recovery pattern name is set. A
        // DRY_ONLY line is always added after version 50018, set to YES or NO.
        if ((this.swmmVersionNumber >= 50014.0) && !string.IsNullOrEmpty(this.project.Climatology.RecoveryPat))
        {
            this.AddLine("RECOVERY     " + this.project.Climatology.RecoveryPat);
        }
        if (this.swmmVersionNumber > 50018.0)
        {
            if (this.project.Climatology.EvapDryOnly)
            {
                this.AddLine("DRY_ONLY         YES");
            }
            else
            {
                this.AddLine("DRY_ONLY         NO");
            }
        }
    }

    /// <summary>
    /// Writes [ADJUSTMENTS] from version 51007 when any of the four monthly adjustment arrays has a
    /// non-empty entry. From 51013 per-subcatchment adjustments follow. The header is written at
    /// most once across both parts.
    /// </summary>
    private void WriteAdjustments()
    {
        bool headerWritten = false;
        if (this.swmmVersionNumber >= 51007.0)
        {
            bool hasTemperature = false;
            bool hasEvaporation = false;
            bool hasRainfall = false;
            bool hasConductivity = false;
            // Assumes each adjustment array has at least 12 entries; one non-empty month is enough
            // to write that whole row.
            for (int j = 0; j < 12; j++)
            {
                if (!string.IsNullOrEmpty(this.project.Climatology.TempAdjust[j]))
                {
                    hasTemperature = true;
                }
                if (!string.IsNullOrEmpty(this.project.Climatology.EvapAdjust[j]))
                {
                    hasEvaporation = true;
                }
                if (!string.IsNullOrEmpty(this.project.Climatology.RainAdjust[j]))
                {
                    hasRainfall = true;
                }
                if (!string.IsNullOrEmpty(this.project.Climatology.CondAdjust[j]))
                {
                    hasConductivity = true;
                }
            }
            // The non-short-circuit | is used only to combine booleans; the result is the same as
            // with ||.
            if (hasTemperature | hasEvaporation | hasRainfall | hasConductivity)
            {
                headerWritten = true;
                WriteAdjustmentsHeader();
                if (hasTemperature)
                {
                    string item = "TEMPERATURE   " + this.ColumnSeparator() + "                ";
                    for (int i = 0; i < 12; i++)
                    {
                        // Blank temperature and evaporation months default to "0.0", while
                        // rainfall and conductivity (below) default to "1.0".
                        string value = this.project.Climatology.TempAdjust[i];
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "0.0";
                        }
                        item = item + this.ColumnSeparator() + AppHelpers.PadWithSpaces(6, value);
                    }
                    this.AddLine(item);
                }
                if (hasEvaporation)
                {
                    string item = "EVAPORATION   " + this.ColumnSeparator() + "                ";
                    for (int i = 0; i < 12; i++)
                    {
                        string value = this.project.Climatology.EvapAdjust[i];
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "0.0";
                        }
                        item = item + this.ColumnSeparator() + AppHelpers.PadWithSpaces(6, value);
                    }
                    this.AddLine(item);
                }
                if (hasRainfall)
                {
                    string item = "RAINFALL      " + this.ColumnSeparator() + "                ";
                    for (int i = 0; i < 12; i++)
                    {
                        string value = this.project.Climatology.RainAdjust[i];
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "1.0";
                        }
                        item = item + this.ColumnSeparator() + AppHelpers.PadWithSpaces(6, value);
                    }
                    this.AddLine(item);
                }
                if (hasConductivity)
                {
                    string item = "CONDUCTIVITY  " + this.ColumnSeparator() + "                ";
                    for (int i = 0; i < 12; i++)
                    {
                        string value = this.project.Climatology.CondAdjust[i];
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "1.0";
                        }
                        item = item + this.ColumnSeparator() + AppHelpers.PadWithSpaces(6, value);
                    }
                    this.AddLine(item);
                }
            }
        }
        // headerWritten tells the subcatchment pass whether the section header already exists, so
        // it is not repeated.
        if (this.swmmVersionNumber >= 51013.0)
        {
            this.WriteSubcatchAdjustments(headerWritten);
        }
    }

    /// <summary>
    /// Gathers up to three adjustment lines per subcatchment, from Data[0x13], Data[0x14] and
    /// Data[0x15], keyed by SubcatchAdjustmentKeywords 0 to 2. The lines are buffered so the header
    /// can be written only if at least one exists.
    /// </summary>
    private void WriteSubcatchAdjustments(bool headerWritten)
    {
        int index;
        string item;
        List<string> list = new List<string>();
        foreach (PCSWMM.TObject obj in this.project.Lists[3].Values)
        {
            if (!string.IsNullOrEmpty(obj.Data[0x13]))
            {
                item = FieldCatalog.SubcatchAdjustmentKeywords[0] + "        " + this.ColumnSeparator().ToString() + PadField(0x10, obj.ID, 0, 0) + this.ColumnSeparator().ToString() + obj.Data[0x13];
                list.Add(item);
            }
            if (!string.IsNullOrEmpty(obj.Data[0x14]))
            {
                item = FieldCatalog.SubcatchAdjustmentKeywords[1] + "        " + this.ColumnSeparator().ToString() + PadField(0x10, obj.ID, 0, 0) + this.ColumnSeparator().ToString() + obj.Data[20];
                list.Add(item);
            }
            if (!string.IsNullOrEmpty(obj.Data[0x15]))
            {
                item = FieldCatalog.SubcatchAdjustmentKeywords[2] + "         " + this.ColumnSeparator().ToString() + PadField(0x10, obj.ID, 0, 0) + this.ColumnSeparator().ToString() + obj.Data[0x15];
                list.Add(item);
            }
        }
        // With no collected lines nothing is written, not even the header.
        if (list.Count > 0)
        {
            if (!headerWritten)
            {
                this.WriteAdjustmentsHeader();
            }
            for (index = 0; index < list.Count; index++)
            {
                this.AddLine(list[index]);
            }
        }
    }

    /// <summary>
    /// Writes the [ADJUSTMENTS] header, its column row, and the section index 0x35.
    /// </summary>
    private void WriteAdjustmentsHeader()
    {
        this.AddLine("");
        this.AddLine("[ADJUSTMENTS]");
        this.tableWriter.WriteParameterHeader();
        this.sectionIndexes.Add(0x35);
    }

    /// <summary>
    /// Event lines are written exactly as stored, from version 51011, and only when the project has
    /// events.
    /// </summary>
    private void WriteEvents()
    {
        if ((this.swmmVersionNumber >= 51011.0) && (this.project.Events.Count != 0))
        {
            this.AddLine("");
            this.AddLine("[EVENTS]");
            string item = ";;Start Date         End Date";
            this.AddLine(item);
            this.sectionIndexes.Add(0x36);
            for (int i = 0; i < this.project.Events.Count; i++)
            {
                this.AddLine(this.project.Events[i]);
            }
        }
    }

    /// <summary>
    /// Writes [SUBCATCHMENTS]. Before each row it commits pending notes on changed objects, so the
    /// note in Data[3] is current when WriteComment emits it.
    /// </summary>
    private void WriteSubcatchments(bool truncate)
    {
        string header = "[SUBCATCHMENTS]";
        if (this.project.Lists[3].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteValueHeader();
            this.sectionIndexes.Add(5);
            // In truncate mode a list larger than LargeListThreshold stops after the tenth row. A
            // marker line tagged with section 5 is added, followed by a localized message
            // formatted with the total count.
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            Dictionary<string, PCSWMM.TObject>.Enumerator enumerator = this.project.Lists[3].GetEnumerator();
            while (enumerator.MoveNext())
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)enumerator.Current.Value;
                if (enumerator.Current.Value.IsChanged)
                {
                    enumerator.Current.Value.CommitNotes();
                }
                this.WriteComment(subcatch.Data[3]);
                string item = PadField(0x10, subcatch.ID, 0, 0);
                // ID overflow beyond 16 characters is passed as offset so FormatSubcatchment can
                // shrink its first field to compensate. A 16-character or shorter ID gives offset
                // 0.
                item += this.ColumnSeparator().ToString() + FormatSubcatchment(subcatch.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    // truncationLine keeps the earliest truncation point across all sections.
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 5);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds the subcatchment data columns. column tracks where each field should start within
    /// this string, and PadField shrinks a field when line.Length has passed that point. With
    /// offset 2 and data[5] "RG1", the first field is 14 wide and column is 14. The next field then
    /// starts on time, so the 18-character ID row ends its second field at the same position a
    /// 16-character ID would.
    /// </summary>
    internal static string FormatSubcatchment(string[] data, char separator, int offset = 0)
    {
        string line = PadField(0x10, data[5], 0, offset);
        int column = 0x10 - offset;
        line = line + separator.ToString() + PadField(0x10, data[6], column, line.Length);
        column += 0x11;
        line = line + separator.ToString() + PadField(8, data[7], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[10], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[8], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[9], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[0x12], column, line.Length);
        // The last field is padded without realignment, since nothing follows it.
        return (line + separator.ToString() + PadField(0x10, data[0x16], 0, 0));
    }

    /// <summary>
    /// Writes [SUBAREAS] for the same subcatchment list, with the same ten-row truncation as
    /// [SUBCATCHMENTS] but tagged 6. No notes are written here.
    /// </summary>
    private void WriteSubareas(bool truncate)
    {
        string header = "[SUBAREAS]";
        if (this.project.Lists[3].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteRuleRow();
            this.sectionIndexes.Add(6);
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[3])
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)pair.Value;
                string item = PadField(0x10, subcatch.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatSubarea(subcatch.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 6);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes subarea fields Data[11] to Data[0x10] with the same column realignment as
    /// FormatSubcatchment. Each field is 10 wide with one separator, so column advances by 11.
    /// </summary>
    internal static string FormatSubarea(string[] data, char separator, int offset = 0)
    {
        string line = PadField(10, data[11], 0, offset);
        int column = 10 - offset;
        line = line + separator.ToString() + PadField(10, data[12], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[13], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[14], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[15], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[0x10], column, line.Length);
        // Data[0x11] is appended only when the routing field is not exactly "OUTLET"; the
        // comparison is case-sensitive.
        if (!(data[0x10] == "OUTLET"))
        {
            line = line + separator.ToString() + PadField(10, data[0x11], 0, 0);
        }
        return line;
    }

    /// <summary>
    /// Writes [INFILTRATION]. The column header row depends on the project-wide infiltration model:
    /// models 0 and 3, 1 and 4, and 2 each get a different row.
    /// </summary>
    private void WriteInfiltration(bool truncate)
    {
        string header = "[INFILTRATION]";
        if (this.project.Lists[3].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.sectionIndexes.Add(7);
            int modelID = this.project.Options.GetInfiltrationModelIndex();
            // The project model's fields as InfilData slots: catalog indexes 25..33 from slot 0.
            int[] paramIndexes = Array.ConvertAll(this.project.GetProcessIndexes(), i => i - 25);
            switch (modelID)
            {
                case 0:
                case 3:
                    this.tableWriter.WriteShortRuleRow();
                    break;

                case 1:
                case 4:
                    this.tableWriter.WriteCompactRuleRow();
                    break;

                case 2:
                    this.tableWriter.WriteMinimalRuleRow();
                    break;
            }
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            Dictionary<string, PCSWMM.TObject>.Enumerator enumerator = this.project.Lists[3].GetEnumerator();
            while (enumerator.MoveNext())
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)enumerator.Current.Value;
                string item = PadField(0x10, subcatch.ID, 0, 0);
                int column = 16;
                // After version 51014, each subcatchment uses its own parameter indexes. It always
                // gets five columns, with "0" where its model has fewer parameters or a value is
                // blank.
                if (swmmVersionNumber > 51014.0)
                {
                    int subcatchModel = subcatch.GetInfilModelIndex(null);
                    paramIndexes = subcatch.GetInfilParams(this.project);
                    for (int i = 0; i < 5; i++)
                    {
                        if (i >= paramIndexes.Length)
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(10, "0", column, item.Length);
                        }
                        else if ((subcatch.InfilData[paramIndexes[i]] != null) && (subcatch.InfilData[paramIndexes[i]] != ""))
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(10, subcatch.InfilData[paramIndexes[i]], column, item.Length);
                        }
                        else
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(10, "0", column, item.Length);
                        }
                        column += 11;
                    }
                    // When the subcatchment's own model differs from the project model, its model
                    // name is appended as a sixth field so each row states which model its values
                    // belong to.
                    if (subcatchModel != modelID)
                    {
                        item = item + this.ColumnSeparator().ToString() + subcatch.InfilModel;
                    }
                }
                else
                {
                    // Older versions write exactly as many columns as the project model has
                    // parameters, with blanks written as "0".
                    for (int i = 0; i < paramIndexes.Length; i++)
                    {
                        if ((subcatch.InfilData[paramIndexes[i]] != null) && (subcatch.InfilData[paramIndexes[i]] != ""))
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(10, subcatch.InfilData[paramIndexes[i]], column, item.Length);
                        }
                        else
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(10, "0", column, item.Length);
                        }
                        column += 11;
                    }
                }
                this.AddLine(item);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 7);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes [AQUIFERS]. WriteFlagColumns reports how many data columns the current version's
    /// header has, and each row is cut to match.
    /// </summary>
    private void WriteAquifers()
    {
        string header = "[AQUIFERS]";
        if (this.project.Lists[0x1c].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            int columnCount;
            this.tableWriter.WriteFlagColumns(out columnCount);
            this.sectionIndexes.Add(8);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1c])
            {
                PCSWMM.TAquifer aquifer = (PCSWMM.TAquifer)pair.Value;
                string item = PadField(0x10, aquifer.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatAquifer(aquifer.Data, this.ColumnSeparator(), columnCount, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes aquifer fields data[1] through data[columnCount-1], each 6 wide with realignment. For
    /// example, columnCount 14 writes data[1] to data[13]. A columnCount of 2 or less writes only
    /// data[1].
    /// </summary>
    internal static string FormatAquifer(string[] data, char separator, int columnCount, int offset = 0)
    {
        string line = PadField(6, data[1], 0, offset);
        int column = 6 - offset;
        for (int i = 2; i < columnCount; i++)
        {
            line = line + separator.ToString() + PadField(6, data[i], column, line.Length);
            column += 7;
        }
        return line;
    }

    /// <summary>
    /// Writes [GROUNDWATER] when the project has at least one aquifer. It walks the subcatchments
    /// and writes those flagged HasGroundWater that name an aquifer other than "*". Subcatchments
    /// with lateral or deep flow equations are collected for the later flow section.
    /// </summary>
    private void WriteGroundwater(bool truncate)
    {
        string header = "[GROUNDWATER]";
        List<PCSWMM.TSubcatch> list = new List<PCSWMM.TSubcatch>();
        if (this.project.Lists[0x1c].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteFooterColumns();
            this.sectionIndexes.Add(9);
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            Dictionary<string, PCSWMM.TObject>.Enumerator enumerator = this.project.Lists[3].GetEnumerator();
            while (enumerator.MoveNext())
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)enumerator.Current.Value;
                // A blank or "*" aquifer name in GWData[0] means the subcatchment gets no
                // groundwater row, even if HasGroundWater is set.
                if (subcatch.HasGroundWater && (!string.IsNullOrEmpty(subcatch.GWData[0]) && (subcatch.GWData[0] != "*")))
                {
                    string item = PadField(0x10, subcatch.ID, 0, 0);
                    item = string.Concat(new object[] { item, this.ColumnSeparator().ToString(), PadField(0x10, subcatch.GWData[0], 0x10, item.Length) });
                    item = string.Concat(new object[] { item, this.ColumnSeparator().ToString(), PadField(0x10, subcatch.GWData[1], 0x21, item.Length) });
                    // The aquifer and receiving-node fields take two 16-wide columns plus
                    // separators, so the numeric fields start at column 50.
                    int column = 50;
                    for (int i = 2; i < subcatch.GWData.Length; i++)
                    {
                        // At most GWData[2] to GWData[12] are written. Before version 51006 the
                        // loop also stops after index 9. Each value first passes through
                        // ProjectLayerSync.NormalizeFieldValue with its index and the version.
                        if (i == 13)
                        {
                            break;
                        }
                        string value = subcatch.GWData[i];
                        value = ProjectLayerSync.NormalizeFieldValue(value, i, this.swmmVersionNumber);
                        item = item + this.ColumnSeparator().ToString() + PadField(6, value, column, item.Length);
                        column += 7;
                        if ((this.swmmVersionNumber < 51006.0) && (i == 9))
                        {
                            break;
                        }
                    }
                    this.AddLine(item);
                    // Only subcatchments that got a row here can contribute flow equations, so a
                    // truncated section also limits which equations are written.
                    if (!string.IsNullOrEmpty(subcatch.GwLatFlowEqn) || !string.IsNullOrEmpty(subcatch.GwDeepFlowEqn))
                    {
                        list.Add(subcatch);
                    }
                    written++;
                    if (isLarge & truncate && (written > 9))
                    {
                        if (this.LineCount() < this.truncationLine)
                        {
                            this.truncationLine = this.LineCount();
                        }
                        this.AddLineWithTag("......", 9);
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                        this.outputTruncated = true;
                        break;
                    }
                }
            }
            // Flow equations are written only from version 51006, right after the groundwater
            // rows.
            if ((list.Count > 0) && (this.swmmVersionNumber >= 51006.0))
            {
                this.WriteGroundwaterFlows(list);
            }
        }
    }

    /// <summary>
    /// Writes the groundwater flow equations of the collected subcatchments. The header is
    /// [GW_FLOW] at exactly version 51006 and [GWF] otherwise.
    /// </summary>
    private void WriteGroundwaterFlows(List<PCSWMM.TSubcatch> subcatchments)
    {
        string item;
        if (this.swmmVersionNumber == 51006.0)
        {
            item = "[GW_FLOW]";
        }
        else
        {
            item = "[GWF]";
        }
        this.AddLine("");
        this.AddLine(item);
        this.tableWriter.WriteSizeDivider();
        this.sectionIndexes.Add(0x34);
        for (int i = 0; i < subcatchments.Count; i++)
        {
            PCSWMM.TSubcatch subcatch = subcatchments[i];
            if (!string.IsNullOrEmpty(subcatch.GwLatFlowEqn))
            {
                // After 51006 each lateral equation line carries a LATERAL keyword. At exactly
                // 51006 it is written without a keyword, and deep equations are not written at
                // all.
                if (this.swmmVersionNumber > 51006.0)
                {
                    item = PadField(0x10, subcatch.ID, 0, 0);
                    item = item + this.ColumnSeparator().ToString() + "LATERAL" + this.ColumnSeparator().ToString() + subcatch.GwLatFlowEqn;
                }
                else
                {
                    item = PadField(0x10, subcatch.ID, 0, 0);
                    item = item + this.ColumnSeparator().ToString() + subcatch.GwLatFlowEqn;
                }
                this.AddLine(item);
            }
            if (!string.IsNullOrEmpty(subcatch.GwDeepFlowEqn) && (this.swmmVersionNumber > 51006.0))
            {
                item = PadField(0x10, subcatch.ID, 0, 0);
                item = item + this.ColumnSeparator().ToString() + "DEEP   " + this.ColumnSeparator().ToString() + subcatch.GwDeepFlowEqn;
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes four rows per snowpack: PLOWABLE (six values plus the plowable fraction), IMPERVIOUS
    /// and PERVIOUS (seven values each), and REMOVAL (six padded values plus an unpadded seventh).
    /// </summary>
    private void WriteSnowpacks()
    {
        string header = "[SNOWPACKS]";
        if (this.project.Lists[0x1f].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteNameHeader();
            this.sectionIndexes.Add(0x2f);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1f])
            {
                PCSWMM.TSnowpack snowpack = (PCSWMM.TSnowpack)pair.Value;
                string item = PadField(0x10, snowpack.ID, 0, 0) + this.ColumnSeparator().ToString() + "PLOWABLE  ";
                for (int i = 0; i < 6; i++)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, snowpack.Data[0, i], 0, 0);
                }
                item = item + this.ColumnSeparator().ToString() + PadField(10, snowpack.FracPlowable, 0, 0);
                this.AddLine(item);
                item = PadField(0x10, snowpack.ID, 0, 0) + this.ColumnSeparator().ToString() + "IMPERVIOUS";
                for (int i = 0; i < 7; i++)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, snowpack.Data[1, i], 0, 0);
                }
                this.AddLine(item);
                item = PadField(0x10, snowpack.ID, 0, 0) + this.ColumnSeparator().ToString() + "PERVIOUS  ";
                for (int i = 0; i < 7; i++)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, snowpack.Data[2, i], 0, 0);
                }
                this.AddLine(item);
                item = PadField(0x10, snowpack.ID, 0, 0) + this.ColumnSeparator().ToString() + "REMOVAL   ";
                for (int i = 0; i < 6; i++)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(10, snowpack.Plowing[i], 0, 0);
                }
                item = item + this.ColumnSeparator().ToString() + snowpack.Plowing[6];
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Adds one to each counter for which this node has data. It is called for every node in the
    /// four node sections, including junctions skipped by truncation, so the counters reflect all
    /// nodes.
    /// </summary>
    private void CountNodeExtras(PCSWMM.TNode node)
    {
        if (node.DXInflow.Count > 0)
        {
            this.directInflowCount++;
        }
        if (node.DWInflow.Count > 0)
        {
            this.dryWeatherInflowCount++;
        }
        if (node.HasRDII)
        {
            this.rdiiCount++;
        }
        if (node.Treatment.Count > 0)
        {
            this.treatmentCount++;
        }
    }

    /// <summary>
    /// Writes [JUNCTIONS]. Unlike the other truncated sections it does not break out of the loop:
    /// after ten rows it writes the marker once and keeps going only to commit notes and count
    /// extras.
    /// </summary>
    private void WriteJunctions(bool truncate)
    {
        string header = "[JUNCTIONS]";
        if (this.project.Lists[4].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteDoubleRuleRow();
            this.sectionIndexes.Add(10);
            int total = this.project.Lists[4].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            bool firstSkipped = true;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[4])
            {
                PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                // firstSkipped ensures the marker and message appear once, on the first junction
                // beyond the tenth.
                if (isLarge & truncate && (written > 9))
                {
                    if (firstSkipped)
                    {
                        if (this.LineCount() < this.truncationLine)
                        {
                            this.truncationLine = this.LineCount();
                        }
                        firstSkipped = false;
                        this.AddLineWithTag("......", 10);
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2699"), total));
                        this.outputTruncated = true;
                    }
                    // Counting still happens for skipped junctions, so [INFLOWS], [DWF], [RDII]
                    // and [TREATMENT] are not dropped just because the junction list was
                    // shortened.
                    this.CountNodeExtras(node);
                }
                else
                {
                    this.WriteComment(node.Data[3]);
                    this.CountNodeExtras(node);
                    string item = PadField(0x10, node.ID, 0, 0);
                    item += this.ColumnSeparator().ToString() + FormatJunction(node.Data, this.ColumnSeparator(), item.Length - 0x10);
                    this.AddLine(item);
                    written++;
                }
            }
        }
    }

    /// <summary>
    /// Writes a column header row through tableWriter and records section index 50. It adds no
    /// bracketed header line itself.
    /// </summary>
    internal void WriteDiagnosticsStart()
    {
        this.tableWriter.WriteHeadlossHeader();
        this.sectionIndexes.Add(50);
    }

    /// <summary>
    /// Same pattern as WriteDiagnosticsStart, with section index 0x33.
    /// </summary>
    internal void WriteDiagnosticsEnd()
    {
        this.tableWriter.WriteCoeffHeader();
        this.sectionIndexes.Add(0x33);
    }

    /// <summary>
    /// Writes junction fields Data[7] to Data[10] with realignment, then an unaligned Data[11].
    /// </summary>
    internal static string FormatJunction(string[] data, char separator, int offset = 0)
    {
        string line = PadField(10, data[7], 0, offset);
        int column = 10 - offset;
        line = line + separator.ToString() + PadField(10, data[8], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[9], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[10], column, line.Length);
        return (line + separator.ToString() + PadField(10, data[11], 0, 0));
    }

    /// <summary>
    /// Route-to columns appear from version 51009. The same flag is passed to both the header row
    /// and each row so they match.
    /// </summary>
    private void WriteOutfalls()
    {
        string item = "[OUTFALLS]";
        bool includeRouteTo = this.swmmVersionNumber >= 51009.0;
        if (this.project.Lists[5].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteOptionalColumns(includeRouteTo);
            this.sectionIndexes.Add(11);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[5])
            {
                PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(node.Data[3]);
                this.CountNodeExtras(node);
                item = PadField(0x10, node.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatOutfall(node.Data, this.ColumnSeparator(), includeRouteTo, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Returns the index of the first entry that equals value exactly, case-sensitive, or -1 when
    /// none matches. Outfall, storage and divider formatting use it to pick their branches.
    /// </summary>
    internal static int IndexOfOption(string[] options, string value)
    {
        int i;
        int result = -1;
        for (i = 0; i < options.Length; i++)
        {
            if (value == options[i])
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Writes the outfall data columns. The outfall type in data[10] decides which stage field
    /// follows: types 2 to 5 take data[11] to data[14]. Any other type, including one not in the
    /// catalog (-1), gets 16 spaces so the later columns keep their place.
    /// </summary>
    internal static string FormatOutfall(string[] data, char separator, bool includeRouteTo, int offset = 0)
    {
        string line = PadField(10, data[7], 0, offset);

        int column = 10 - offset;
        line = line + separator.ToString() + PadField(10, data[10], column, line.Length);
        column += 11;
        int outfallType = IndexOfOption(FieldCatalog.OutfallTypeKeywords, data[10]);
        switch (outfallType)
        {
            case 2:
                line = line + separator.ToString() + PadField(0x10, data[11], column, line.Length);
                break;

            case 3:
                line = line + separator.ToString() + PadField(0x10, data[12], column, line.Length);
                break;

            case 4:
                line = line + separator.ToString() + PadField(0x10, data[13], column, line.Length);
                break;

            case 5:
                line = line + separator.ToString() + PadField(0x10, data[14], column, line.Length);
                break;
            default:
                line = line + separator.ToString() + "                ";
                break;
        }
        column += 0x11;
        line = line + separator.ToString() + PadField(8, data[8], column, line.Length);
        // The route-to node in data[9] is added only when includeRouteTo is set and the type is
        // not 5.
        if ((outfallType != 5) & includeRouteTo)
        {
            line = line + separator.ToString() + PadField(0x10, data[9], 0, 0);
        }
        return line;
    }

    /// <summary>
    /// Writes [STORAGE]. forceSeepage is false, so seepage fields appear only when the node's own
    /// value is positive.
    /// </summary>
    private void WriteStorage()
    {
        string item = "[STORAGE]";
        if (this.project.Lists[7].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteStatusHeader();
            this.sectionIndexes.Add(12);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[7])
            {
                PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(node.Data[3]);
                this.CountNodeExtras(node);
                item = PadField(0x10, node.ID, 0, 0);
                item = item + this.ColumnSeparator().ToString() + FormatStorage(node, this.ColumnSeparator(), this.swmmVersionNumber, false, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Builds the storage data columns. The shape keyword in Data[14] decides the three shape
    /// fields that follow, and version numbers decide the later fields. The column arithmetic keeps
    /// the fields aligned in every shape branch.
    /// </summary>
    internal static string FormatStorage(PCSWMM.TNode node, char separator, double versionNumber, bool forceSeepage, int offset = 0)
    {
        double seepage;
        string line = PadField(8, node.Data[7], 0, offset);
        int column = 8 - offset;
        line = line + separator.ToString() + PadField(10, node.Data[8], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, node.Data[9], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(11, node.Data[14], column, line.Length);
        column += 12;
        // Shape 1 writes one curve name and skips two columns. Shapes 2 to 5 write two values plus
        // a third: "0" for 2, Data[0x15] for 3 and 5, Data[0x16] for 4. Unknown shapes (-1) and 0
        // use Data[15] to Data[0x11].
        int shapeType = IndexOfOption(FieldCatalog.StorageShapeValues, node.Data[14]);
        if (shapeType == 1)
        {
            line = line + separator.ToString() + PadField(0x10, node.Data[0x12], column, line.Length);
            column += 0x1d;
            // Two separators and ten spaces fill the two empty coefficient columns, which is why
            // column advanced by 29 rather than 17.
            line = line + separator.ToString() + separator.ToString() + "          ";
        }
        else if (shapeType == 2)
        {
            line = line + separator.ToString() + PadField(8, node.Data[0x13], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[20], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, "0", column, line.Length);
            column += 9;
        }
        else if (shapeType == 3 || shapeType == 5)
        {
            line = line + separator.ToString() + PadField(8, node.Data[0x13], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[20], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[0x15], column, line.Length);
            column += 9;
        }
        else if (shapeType == 4)
        {
            line = line + separator.ToString() + PadField(8, node.Data[0x13], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[20], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[0x16], column, line.Length);
            column += 9;
        }
        else
        {
            line = line + separator.ToString() + PadField(8, node.Data[15], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[0x10], column, line.Length) + " ";
            column += 10;
            line = line + separator.ToString() + PadField(8, node.Data[0x11], column, line.Length);
            column += 9;
        }
        // From 51013 the field after the shape comes from Data[10]; before that, from Data[11].
        if (versionNumber >= 51013.0)
        {
            line = line + separator.ToString() + PadField(8, node.Data[10], column, line.Length);
        }
        else
        {
            line = line + separator.ToString() + PadField(8, node.Data[11], column, line.Length);
        }
        column += 9;
        line = line + separator.ToString() + PadField(8, node.Data[12], column, line.Length);
        // Exactly 51006 appends Data[13]. Every other version from 50015 may instead append three
        // seepage values, because the else-if never runs at 51006.
        if (versionNumber == 51006.0)
        {
            line = line + separator.ToString() + PadField(8, node.Data[13], 0, 0);
        }
        else if (versionNumber >= 50015.0)
        {
            // forceSeepage writes the triple whenever InfilData has more than two entries;
            // otherwise InfilData[1] must parse above zero. A blank or unreadable value gives 0
            // and no triple.
            if (forceSeepage)
            {
                seepage = 1.0;
            }
            else
            {
                seepage = AppHelpers.ParseDoubleOrZero(node.InfilData[1]);
            }
            if ((seepage > 0.0) && (node.InfilData.Length > 2))
            {
                line = line + separator.ToString() + PadField(8, node.InfilData[0], 0, 0);
                line = line + separator.ToString() + PadField(8, node.InfilData[1], 0, 0);
                line = line + separator.ToString() + PadField(8, node.InfilData[2], 0, 0);
            }
        }
        return line;
    }

    /// <summary>
    /// Writes [DIVIDERS], committing notes and counting node extras like the other node sections.
    /// </summary>
    private void WriteDividers()
    {
        string item = "[DIVIDERS]";
        if (this.project.Lists[6].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteRowSeparator();
            this.sectionIndexes.Add(13);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[6])
            {
                PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(node.Data[3]);
                this.CountNodeExtras(node);
                item = PadField(0x10, node.ID, 0, 0);
                item = item + this.ColumnSeparator().ToString() + FormatDivider(node.Data, this.ColumnSeparator());
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes the divider data columns. The divider type in data[13] decides the middle fields:
    /// type 0 writes data[14], type 1 writes data[15], type 2 writes data[0x10] to data[0x12], and
    /// any other type writes none. Data[8] to data[11] always close the row.
    /// </summary>
    internal static string FormatDivider(string[] data, char separator)
    {
        string line = PadField(10, data[7], 0, 0) + separator.ToString() + PadField(0x10, data[12], 0, 0) + separator.ToString() + PadField(10, data[13], 0, 0);
        int dividerType = IndexOfOption(FieldCatalog.DividerTypeKeywords, data[13]);
        switch (dividerType)
        {
            case 0:
                line = line + separator.ToString() + PadField(10, data[14], 0, 0);
                break;

            case 1:
                line = line + separator.ToString() + PadField(0x10, data[15], 0, 0);
                break;

            case 2:
                line = line + separator.ToString() + PadField(10, data[0x10], 0, 0);
                line = line + separator.ToString() + PadField(10, data[0x11], 0, 0);
                line = line + separator.ToString() + PadField(10, data[0x12], 0, 0);
                break;
        }
        for (int i = 8; i <= 0xb; i++)
        {
            line = line + separator.ToString() + PadField(10, data[i], 0, 0);
        }
        return line;
    }

    /// <summary>
    /// Writes [CONDUITS]. Notes are committed before WriteComment, and the ten-row truncation tags
    /// the marker with section 14.
    /// </summary>
    private void WriteConduits(bool truncate)
    {
        string header = "[CONDUITS]";
        if (this.project.Lists[8].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteWideDivider();
            this.sectionIndexes.Add(14);
            int total = this.project.Lists[8].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[8])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(link.Data[3]);
                string item = PadField(0x10, link.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatConduit(link.Node1, link.Node2, link.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 14);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2700"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the conduit data columns. An empty or null end node is written as "*" so the row
    /// keeps its field count. After the two 16-wide node columns come data[5] to data[10], each 10
    /// wide.
    /// </summary>
    internal static string FormatConduit(string fromNode, string toNode, string[] data, char separator, int offset = 0)
    {
        if (string.IsNullOrEmpty(fromNode))
        {
            fromNode = "*";
        }
        if (string.IsNullOrEmpty(toNode))
        {
            toNode = "*";
        }
        string item = PadField(0x10, fromNode, 0, offset);
        int column = 0x10 - offset;
        item = item + separator.ToString() + PadField(0x10, toNode, column, item.Length);
        column += 0x11;
        item = item + separator.ToString() + PadField(10, data[5], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[6], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[7], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[8], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[9], column, item.Length);
        return (item + separator.ToString() + PadField(10, data[10], 0, 0));
    }

    /// <summary>
    /// Writes [PUMPS] in full; this section has no truncation.
    /// </summary>
    private void WritePumps()
    {
        string header = "[PUMPS]";
        if (this.project.Lists[9].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteKindHeader();
            this.sectionIndexes.Add(15);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[9])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(link.Data[3]);
                string item = PadField(0x10, link.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatPump(link.Node1, link.Node2, link.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    internal static string FormatPump(string fromNode, string toNode, string[] data, char separator, int offset = 0)
    {
        string line = PadField(0x10, fromNode, 0, offset);
        int column = 0x10 - offset;
        line = line + separator.ToString() + PadField(0x10, toNode, column, line.Length);
        column += 0x11;
        // An empty pump curve in data[5] becomes "*" followed by padding to 16 characters.
        if (data[5].Length == 0)
        {
            line = line + separator.ToString() + "*               ";
        }
        else
        {
            line = line + separator.ToString() + PadField(0x10, data[5], column, line.Length);
        }
        column += 0x11;
        line = line + separator.ToString() + PadField(8, data[6], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[7], column, line.Length);
        return (line + separator.ToString() + PadField(8, data[8], 0, 0));
    }

    /// <summary>
    /// Writes [ORIFICES] with notes and realigned columns; no truncation.
    /// </summary>
    private void WriteOrifices()
    {
        string header = "[ORIFICES]";
        if (this.project.Lists[10].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteCodeHeader();
            this.sectionIndexes.Add(0x10);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[10])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(link.Data[3]);
                string item = PadField(0x10, link.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatOrifice(link.Node1, link.Node2, link.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Orifice fields are data[5], data[9], data[10], data[11] and data[12]. Data[6] to data[8] are
    /// written in [XSECTIONS] instead.
    /// </summary>
    internal static string FormatOrifice(string fromNode, string toNode, string[] data, char separator, int offset = 0)
    {
        string line = PadField(0x10, fromNode, 0, offset);
        int column = 0x10 - offset;
        line = line + separator.ToString() + PadField(0x10, toNode, column, line.Length);
        column += 0x11;
        line = line + separator.ToString() + PadField(12, data[5], column, line.Length);
        column += 13;
        line = line + separator.ToString() + PadField(10, data[9], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[10], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(8, data[11], column, line.Length) + separator.ToString() + PadField(10, data[12], 0, 0);
        return line;
    }

    /// <summary>
    /// Writes [WEIRS] with includeAll false, so version numbers alone decide the optional fields.
    /// </summary>
    private void WriteWeirs()
    {
        string header = "[WEIRS]";
        if (this.project.Lists[11].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteSurchargeHeader();
            this.sectionIndexes.Add(0x11);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[11])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(link.Data[3]);
                string item = PadField(0x10, link.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatWeir(link.Node1, link.Node2, link.Data, this.ColumnSeparator(), this.swmmVersionNumber, false, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Builds the weir data columns. The fixed fields run from data[5] to data[13]. Data[14]
    /// follows after version 51006. The two road fields follow from 51010 when the type is
    /// WeirTypeKeywords[4]. data[15] comes last from 51013. includeAll forces every optional part
    /// in.
    /// </summary>
    internal static string FormatWeir(string fromNode, string toNode, string[] data, char separator, double versionNumber, bool includeAll, int offset = 0)
    {
        string line;
        bool roadColumnsWritten = false;
        line = PadField(0x10, fromNode, 0, offset);
        int column = 0x10 - offset;
        line = line + separator.ToString() + PadField(0x10, toNode, column, line.Length);
        column += 0x11;
        line = line + separator.ToString() + PadField(12, data[5], column, line.Length);
        column += 13;
        line = line + separator.ToString() + PadField(10, data[9], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(10, data[10], column, line.Length);
        column += 11;
        line = line + separator.ToString() + PadField(8, data[11], column, line.Length);
        column += 9;
        line = line + separator.ToString() + PadField(8, data[12], column, line.Length) + separator.ToString() + PadField(10, data[13], 0, 0);
        if (includeAll || (versionNumber > 51006.0))
        {
            line = line + separator.ToString() + PadField(10, data[14], 0, 0);
        }
        bool isRoadway = (versionNumber >= 51010.0) && (data[5] == FieldCatalog.WeirTypeKeywords[4]);
        if (includeAll | isRoadway)
        {
            line = line + separator.ToString() + PadField(10, data[0x10], 0, 0) + separator.ToString() + PadField(10, data[0x11], 0, 0);
            roadColumnsWritten = true;
        }
        // data[15] is written only when non-empty and the weir is not of the roadway type. When
        // the road fields were not written, two "*" placeholders keep data[15] in its column
        // position.
        if (includeAll || (versionNumber >= 51013.0))
        {
            if (!string.IsNullOrEmpty(data[15]) && !isRoadway)
            {
                if (!roadColumnsWritten)
                {
                    line = line + separator.ToString() + "*         " + separator.ToString() + "*         ";
                }
                line = line + separator.ToString() + data[15];
            }
        }
        return line;
    }

    /// <summary>
    /// Writes [OUTLETS] with notes and realigned columns; no truncation.
    /// </summary>
    private void WriteOutlets()
    {
        string header = "[OUTLETS]";
        if (this.project.Lists[12].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteFlowHeader();
            this.sectionIndexes.Add(0x12);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[12])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                if (pair.Value.IsChanged)
                {
                    pair.Value.CommitNotes();
                }
                this.WriteComment(link.Data[3]);
                string item = PadField(0x10, link.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatOutlet(link.Node1, link.Node2, link.Data, this.ColumnSeparator(), this.swmmVersionNumber, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes the outlet data columns. The curve-type field data[7] decides whether the two
    /// functional coefficients (data[8], data[9]) or a curve name (data[10]) follow. data[6] always
    /// ends the row.
    /// </summary>
    internal static string FormatOutlet(string fromNode, string toNode, string[] data, char separator, double versionNumber, int offset = 0)
    {
        int index;
        string item = PadField(0x10, fromNode, 0, offset);
        int column = 0x10 - offset;
        item = item + separator.ToString() + PadField(0x10, toNode, column, item.Length);
        column += 0x11;
        item = item + separator.ToString() + PadField(10, data[5], column, item.Length);
        column += 11;
        string curveType = data[7];
        // Before version 50014 only the text before the first '/' is written. For example,
        // "ABC/DEF" becomes "ABC". A '/' at position 0 is left as is.
        if (versionNumber < 50014.0)
        {
            index = curveType.IndexOf('/');
            if (index > 0)
            {
                curveType = curveType.Substring(0, index);
            }
        }
        item = item + separator.ToString() + PadField(0x10, curveType, column, item.Length);
        column += 0x11;
        // Any curve type containing "FUNCTIONAL", case-insensitive, takes the coefficient branch.
        // The other branch pads ten spaces where the second coefficient would be.
        if (data[7].IndexOf("FUNCTIONAL", StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
            item = item + separator.ToString() + PadField(0x10, data[8], column, item.Length);
            column += 0x11;
            item = item + separator.ToString() + PadField(10, data[9], column, item.Length);
        }
        else
        {
            item = item + separator.ToString() + PadField(0x10, data[10], column, item.Length);
            item = item + separator.ToString() + "          ";
        }
        return (item + separator.ToString() + PadField(8, data[6], 0, 0));
    }

    /// <summary>
    /// Writes [XSECTIONS] for conduits, then orifices, then weirs, each with its own field layout.
    /// CrossSectionState carries the row being built so WriteCrossSectionGeometry can extend it by
    /// reference.
    /// </summary>
    private void WriteCrossSections(bool truncate)
    {
        CrossSectionState state = default(CrossSectionState);
        state.writer = this;
        string item = "[XSECTIONS]";
        // The section appears if any of the three link lists is non-empty, even when conduits are
        // empty.
        if ((this.project.Lists[8].Count + this.project.Lists[10].Count) + this.project.Lists[11].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteLinkRule();
            this.sectionIndexes.Add(0x13);
            int total = this.project.Lists[8].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[8])
            {
                state.link = (PCSWMM.TLink)pair.Value;
                state.line = PadField(0x10, state.link.ID, 0, 0);
                state.column = 0x10;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(12, state.link.Data[0x10], state.column, state.line.Length);
                state.column += 13;
                // An irregular shape writes the transect name from Data[0x16]; geometry values
                // follow only before version 52002. A street shape writes only Data[0x1a]. Any
                // other shape writes Data[0x11], then the geometry values.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(state.link.Data[0x10], "irregular"))
                {
                    state.line = state.line + this.ColumnSeparator().ToString() + PadField(0x10, state.link.Data[0x16], state.column, state.line.Length);
                    if (this.swmmVersionNumber < 52002.0)
                    {
                        this.WriteCrossSectionGeometry(ref state);
                    }
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(state.link.Data[0x10], "street"))
                {
                    state.line = state.line + this.ColumnSeparator().ToString() + PadField(0x10, state.link.Data[0x1a], state.column, state.line.Length);
                }
                else
                {
                    state.line = state.line + this.ColumnSeparator().ToString() + PadField(0x10, state.link.Data[0x11], state.column, state.line.Length);
                    this.WriteCrossSectionGeometry(ref state);
                }
                this.AddLine(state.line);
                written++;
                // Truncation counts only conduits. Orifice and weir rows below are still written
                // in full after the marker.
                if (isLarge & truncate && (written > 9))
                {
                    this.AddLineWithTag("......", 0x13);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2700"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
            foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[10])
            {
                state.link = (PCSWMM.TLink)pair2.Value;
                state.line = PadField(0x10, state.link.ID, 0, 0);
                state.column = 0x10;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(12, state.link.Data[6], state.column, state.line.Length);
                state.column += 13;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(0x10, state.link.Data[7], state.column, state.line.Length);
                state.column += 0x11;
                // For orifices, a CIRCULAR shape writes "0" in the second geometry column; other
                // shapes write Data[8]. Two literal zero columns close every orifice row.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(state.link.Data[6], "CIRCULAR"))
                {
                    state.line = state.line + this.ColumnSeparator().ToString() + "0         ";
                }
                else
                {
                    state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.link.Data[8], 0, 0);
                }
                state.line = state.line + this.ColumnSeparator().ToString() + "0         " + this.ColumnSeparator().ToString() + "0";
                this.AddLine(state.line);
            }
            // Weir rows take their shape from GetShapeName rather than Data, and write Data[8]
            // twice, once realigned and once plain.
            foreach (KeyValuePair<string, PCSWMM.TObject> pair3 in this.project.Lists[11])
            {
                state.link = (PCSWMM.TLink)pair3.Value;
                state.line = PadField(0x10, state.link.ID, 0, 0);
                state.column = 0x10;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(12, state.link.GetShapeName(), state.column, state.line.Length);
                state.column += 13;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(0x10, state.link.Data[6], state.column, state.line.Length);
                state.column += 0x11;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.link.Data[7], state.column, state.line.Length);
                state.column += 11;
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.link.Data[8], state.column, state.line.Length);
                state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.link.Data[8], 0, 0);
                this.AddLine(state.line);
            }
        }
    }

    /// <summary>
    /// From version 52002, writes [STREETS] with its own built-in header rows. Each street's row
    /// text comes from TStreet.BuildDataString. Objects in the list that are not TStreet are
    /// skipped.
    /// </summary>
    private void WriteStreets()
    {
        if (this.project.Lists[0x23].Count != 0)
        {
            this.AddLine("");
            this.lines.Add("[STREETS]");
            string item = ";;Name          " + this.ColumnSeparator() + "Tcrown  " + this.ColumnSeparator() + "Hcurb   ";
            item = item + this.ColumnSeparator() + "Sx      " + this.ColumnSeparator() + "nRoad   " + this.ColumnSeparator() + "a       ";
            item = item + this.ColumnSeparator() + "W       " + this.ColumnSeparator() + "Sides   " + this.ColumnSeparator() + "Tback   ";
            item = item + this.ColumnSeparator() + "Sback   " + this.ColumnSeparator() + "nBack   ";
            this.lines.Add(item);
            item = ";;--------------" + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------";
            item = item + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------";
            item = item + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------";
            item = item + this.ColumnSeparator() + "--------" + this.ColumnSeparator() + "--------";
            this.lines.Add(item);
            foreach (PCSWMM.TObject obj in this.project.Lists[0x23].Values)
            {
                PCSWMM.TStreet street = obj as PCSWMM.TStreet;
                if (street != null)
                {
                    this.WriteComment(street.Comment);
                    item = PadField(0x10, obj.ID, 0, 0) + street.BuildDataString(this.ColumnSeparator());
                    this.lines.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Writes [TRANSECTS]. When a transect has an Original, that one is written right after it as a
    /// second transect.
    /// </summary>
    private void WriteTransects()
    {
        string item = "[TRANSECTS]";
        if (this.project.Lists[0x18].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.AddLine(";;Transect Data in HEC-2 format");
            this.sectionIndexes.Add(20);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x18])
            {
                PCSWMM.TTransect transect = (PCSWMM.TTransect)pair.Value;
                this.WriteTransect(transect);
                if (transect.Original != null)
                {
                    this.WriteTransect(transect.Original);
                }
            }
        }
    }

    /// <summary>
    /// Writes one transect in HEC-2 style records. An NC line is followed by an X1 line with the
    /// station count and fields, then GR lines of at most five elevation-station pairs each. A
    /// transect with no X data writes nothing, not even its comment.
    /// </summary>
    private void WriteTransect(PCSWMM.TTransect transect)
    {
        int pointsInLine;
        int index;
        string iD = transect.ID;
        int count = transect.Xdata.Count;
        if (count != 0)
        {
            this.AddLine(";");
            this.WriteComment(transect.Comment);
            string item = "NC" + this.ColumnSeparator() + PadField(8, transect.Data[0], 0, 0) + this.ColumnSeparator() + PadField(8, transect.Data[1], 0, 0) + this.ColumnSeparator() + PadField(8, transect.Data[2], 0, 0);
            this.AddLine(item);
            item = "X1" + this.ColumnSeparator().ToString() + PadField(0x10, iD, 0, 0) + " " + this.ColumnSeparator() + PadField(8, count.ToString() ?? "", 0, 0) + this.ColumnSeparator() + PadField(8, transect.Data[3], 0, 0) + this.ColumnSeparator() + PadField(8, transect.Data[4], 0, 0) + this.ColumnSeparator();
            // Before 50015 the three X1 fields are all "0.0". From 50015 the third is Data[7].
            if (this.swmmVersionNumber < 50015.0)
            {
                item = item + "0.0     " + this.ColumnSeparator() + "0.0     " + this.ColumnSeparator() + "0.0     " + this.ColumnSeparator();
            }
            else
            {
                item = item + "0.0     " + this.ColumnSeparator() + "0.0     " + this.ColumnSeparator() + PadField(8, transect.Data[7], 0, 0) + this.ColumnSeparator();
            }
            item = item + PadField(8, transect.Data[5], 0, 0) + this.ColumnSeparator() + PadField(8, transect.Data[6], 0, 0);
            this.AddLine(item);
            item = "GR";
            pointsInLine = 0;
            // Each GR line is flushed after five pairs. With 12 points the lines hold 5, 5 and 2
            // pairs. With 10 points the last full line was already written, so the early return
            // skips an empty "GR" line.
            for (index = 0; index < count; index++)
            {
                item = item + this.ColumnSeparator() + PadField(8, transect.Ydata[index].ToString(), 0, 0) + this.ColumnSeparator() + PadField(8, transect.Xdata[index].ToString(), 0, 0);
                pointsInLine++;
                if (pointsInLine == 5)
                {
                    this.AddLine(item);
                    item = "GR";
                    pointsInLine = 0;
                }
            }
            if (pointsInLine <= 0)
            {
                return;
            }
            this.AddLine(item);
        }
    }

    /// <summary>
    /// Writes [LOSSES] only for conduits that have at least one non-default value. Truncation
    /// counts written rows, not conduits.
    /// </summary>
    private void WriteLosses(bool truncate)
    {
        string item = "[LOSSES]";
        if (this.project.Lists[8].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteAreaHeader();
            this.sectionIndexes.Add(0x15);
            int total = this.project.Lists[8].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[8])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair.Value;
                // A conduit is written if Data[11], Data[12] or Data[13] is not "0", if Data[15]
                // is not "NO", or (from 51006) if Data[14] is not "0". Comparisons are
                // case-insensitive and trimmed, so "0.0" counts as non-default.
                if ((!AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[11], "0") || !AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[12], "0")) || ((!AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[13], "0") || !AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[15], "NO")) || ((this.swmmVersionNumber >= 51006.0) && !AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[14], "0"))))
                {
                    item = PadField(0x10, link.ID, 0, 0);
                    item += this.ColumnSeparator().ToString() + FormatLoss(link.Data, this.ColumnSeparator(), this.swmmVersionNumber, item.Length - 0x10);
                    this.AddLine(item);
                    written++;
                    if (isLarge & truncate && (written > 9))
                    {
                        this.AddLineWithTag("......", 0x15);
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2700"), total));
                        this.outputTruncated = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds entry, exit and average losses plus the flap-gate field. From version 51006, data[14]
    /// is appended unpadded as the last column.
    /// </summary>
    internal static string FormatLoss(string[] data, char separator, double versionNumber, int offset = 0)
    {
        string result;
        string line = PadField(10, data[11], 0, offset);
        int column = 10 - offset;
        line = line + separator.ToString() + PadField(10, data[12], column, line.Length);
        column += 11;
        result = line + separator.ToString() + PadField(10, data[13], column, line.Length) + separator.ToString() + PadField(10, data[15], 0, 0);
        if (versionNumber >= 51006.0)
        {
            result = result + separator.ToString() + data[14];
        }
        return result;
    }

    /// <summary>
    /// Writes [POLLUTANTS] with one realigned row per pollutant.
    /// </summary>
    private void WritePollutants()
    {
        string item = "[POLLUTANTS]";
        if (this.project.Lists[0x1a].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteSlopeHeader();
            this.sectionIndexes.Add(0x17);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1a])
            {
                PCSWMM.TPollutant pollutant = (PCSWMM.TPollutant)pair.Value;
                item = PadField(0x10, pollutant.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatPollutant(pollutant.Data, this.ColumnSeparator(), this.swmmVersionNumber, item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Builds the pollutant data columns. The fixed fields are data[1] to data[4], data[7] and
    /// data[8]. A co-pollutant pair (data[9], data[10]) follows when data[9] is non-blank. data[5]
    /// follows from 50017 and data[6] from 51006.
    /// </summary>
    internal static string FormatPollutant(string[] data, char separator, double versionNumber, int offset = 0)
    {
        string item = PadField(6, data[1], 0, offset);
        int column = 6 - offset;
        item = item + separator.ToString() + PadField(10, data[2], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[3], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[4], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[7], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[8], column, item.Length);
        column += 11;
        if (data[9].Trim().Length > 0)
        {
            item = item + separator.ToString() + PadField(0x10, data[9], column, item.Length);
            column += 0x11;
            item = item + separator.ToString() + PadField(10, data[10], column, item.Length);
            column += 11;
        }
        else if (versionNumber >= 50017.0)
        {
            item = item + separator.ToString() + "*               " + separator.ToString() + "0.0       ";
            column += 0x1c;
        }
        if (versionNumber >= 50017.0)
        {
            item = item + separator.ToString() + PadField(10, data[5], column, item.Length);
        }
        if (versionNumber >= 51006.0)
        {
            item = item + separator.ToString() + PadField(10, data[6], 0, 0);
        }
        return item;
    }

    /// <summary>
    /// Writes [LANDUSES] with each land use's note above its row.
    /// </summary>
    private void WriteLanduses()
    {
        string item = "[LANDUSES]";
        if (this.project.Lists[0x1b].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteGroupRule();
            this.sectionIndexes.Add(0x18);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1b])
            {
                PCSWMM.TLanduse landuse = (PCSWMM.TLanduse)pair.Value;
                this.WriteComment(landuse.Data[3]);
                item = PadField(0x10, landuse.ID, 0, 0);
                item += this.ColumnSeparator().ToString() + FormatLanduse(landuse.Data, this.ColumnSeparator(), item.Length - 0x10);
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes three 10-wide land-use fields. Only the second field is realigned, using 10 - offset
    /// as its expected start.
    /// </summary>
    internal static string FormatLanduse(string[] data, char separator, int offset = 0)
    {
        string item = PadField(10, data[0], 0, offset);
        return (item + separator.ToString() + PadField(10, data[1], 10 - offset, item.Length) + separator.ToString() + PadField(10, data[2], 0, 0));
    }

    /// <summary>
    /// Writes [BUILDUP] only when both land uses and pollutants exist. It writes one row per
    /// nonpoint source of each land use, in list order.
    /// </summary>
    private void WriteBuildup()
    {
        string header = "[BUILDUP]";
        int index;
        string item;
        List<PCSWMM.TNonpointSource> nonpointSources;
        PCSWMM.TNonpointSource source;
        if (((this.project.Lists[0x1b].Count != 0) && (this.project.Lists[0x1a].Count != 0)))
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteTypeRule();
            this.sectionIndexes.Add(0x19);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1b])
            {
                PCSWMM.TLanduse landuse = (PCSWMM.TLanduse)pair.Value;
                string iD = landuse.ID;
                nonpointSources = landuse.NonpointSources;
                for (index = 0; index < nonpointSources.Count; index++)
                {
                    source = nonpointSources[index];
                    item = PadField(0x10, iD, 0, 0);
                    item = item + this.ColumnSeparator().ToString() + PadField(0x10, nonpointSources[index].ID, 0x10, item.Length);
                    // Two 16-wide columns plus a separator take 33 characters (0x21), so anything
                    // beyond 33 is overflow. If the land-use name were 18 characters, offset would
                    // be 2 and the first buildup field would shrink to 8.
                    item = item + this.ColumnSeparator().ToString() + FormatBuildup(source.BuildupData, this.ColumnSeparator(), item.Length - 0x21);
                    this.AddLine(item);
                }
            }
        }
    }

    /// <summary>
    /// Five buildup fields, each 10 wide. The first four are realigned against offset and the fifth
    /// is plain.
    /// </summary>
    internal static string FormatBuildup(string[] data, char separator, int offset = 0)
    {
        int column;
        string item = PadField(10, data[0], 0, offset);
        column = 10 - offset;
        item = item + separator.ToString() + PadField(10, data[1], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[2], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[3], column, item.Length) + separator.ToString() + PadField(10, data[4], 0, 0);
        return item;
    }

    /// <summary>
    /// Same structure as [BUILDUP], but writes each nonpoint source's WashoffData.
    /// </summary>
    private void WriteWashoff()
    {
        string header = "[WASHOFF]";
        int index;
        string item;
        List<PCSWMM.TNonpointSource> nonpointSources;
        PCSWMM.TNonpointSource source;
        if (((this.project.Lists[0x1b].Count != 0) && (this.project.Lists[0x1a].Count != 0)))
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteOutletHeader();
            this.sectionIndexes.Add(0x1a);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x1b])
            {
                PCSWMM.TLanduse landuse = (PCSWMM.TLanduse)pair.Value;
                string iD = landuse.ID;
                nonpointSources = landuse.NonpointSources;
                for (index = 0; index < nonpointSources.Count; index++)
                {
                    source = nonpointSources[index];
                    item = PadField(0x10, iD, 0, 0);
                    item = item + this.ColumnSeparator().ToString() + PadField(0x10, nonpointSources[index].ID, 0x10, item.Length);
                    item = item + this.ColumnSeparator().ToString() + FormatWashoff(source.WashoffData, this.ColumnSeparator(), item.Length - 0x21);
                    this.AddLine(item);
                }
            }
        }
    }

    /// <summary>
    /// Same column layout as FormatBuildup, applied to washoff data.
    /// </summary>
    internal static string FormatWashoff(string[] data, char separator, int offset = 0)
    {
        int column;
        string item = PadField(10, data[0], 0, offset);
        column = 10 - offset;
        item = item + separator.ToString() + PadField(10, data[1], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[2], column, item.Length);
        column += 11;
        item = item + separator.ToString() + PadField(10, data[3], column, item.Length) + separator.ToString() + PadField(10, data[4], 0, 0);
        return item;
    }

    /// <summary>
    /// Writes [COVERAGES] when subcatchments and land uses exist. A subcatchment can yield several
    /// rows, one per land use, yet truncation counts subcatchments, so ten subcatchments may give
    /// more than ten rows.
    /// </summary>
    private void WriteCoverages(bool truncate)
    {
        string header = "[COVERAGES]";
        if ((this.project.Lists[3].Count != 0) && (this.project.Lists[0x1b].Count != 0))
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteShortDivider();
            this.sectionIndexes.Add(0x1b);
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[3])
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)pair.Value;
                for (int i = 0; i < subcatch.LandUses.Count; i++)
                {
                    string item = PadField(0x10, subcatch.ID, 0, 0);
                    item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, subcatch.LandUses[i].landuseName, 0, 0), this.ColumnSeparator(), subcatch.LandUses[i].Percent });
                    this.AddLine(item);
                }
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    this.AddLineWithTag("......", 0x1b);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes [LOADINGS] when subcatchments and pollutants exist. One row is written per initial
    /// loading, and truncation again counts subcatchments.
    /// </summary>
    private void WriteLoadings(bool truncate)
    {
        string header = "[LOADINGS]";
        if ((this.project.Lists[3].Count != 0) && (this.project.Lists[0x1a].Count != 0))
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteInletRule();
            this.sectionIndexes.Add(0x20);
            int total = this.project.Lists[3].Count;
            bool isLarge = total > LargeListThreshold;
            int written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[3])
            {
                PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)pair.Value;
                for (int i = 0; i < subcatch.Loadings.Count; i++)
                {
                    string item = PadField(0x10, subcatch.ID, 0, 0);
                    item = string.Concat(new object[] { item, this.ColumnSeparator(), PadField(0x10, subcatch.Loadings[i].PollutName, 0, 0), this.ColumnSeparator(), PadField(10, subcatch.Loadings[i].Loadings, 0, 0) });
                    this.AddLine(item);
                }
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    this.AddLineWithTag("......", 0x20);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Written only when CountNodeExtras saw a node with treatment. It then walks all four node
    /// lists (indexes 4 to 7) and writes one row per non-empty treatment expression, keyed by
    /// pollutant.
    /// </summary>
    private void WriteTreatment()
    {
        string item = "[TREATMENT]";
        if (this.treatmentCount != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteCurveRule();
            this.sectionIndexes.Add(0x30);
            for (int j = 4; j <= 7; j++)
            {
                foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[j])
                {
                    PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                    foreach (KeyValuePair<string, string> treatment in node.Treatment)
                    {
                        string expression = treatment.Value.ToString();
                        if (expression.Length != 0)
                        {
                            string pollutant = treatment.Key;
                            string line = PadField(0x10, node.ID, 0, 0);
                            line = line + this.ColumnSeparator().ToString() + PadField(0x10, pollutant, 0, 0) + this.ColumnSeparator().ToString() + expression;
                            this.AddLine(line);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Written only when some node has direct inflows. Every node list is scanned and one row is
    /// written per inflow entry.
    /// </summary>
    private void WriteInflows()
    {
        string header = "[INFLOWS]";
        string item;
        PCSWMM.TInflow inflow;

        // Before version 50014 the row carries inflow fields 2 to 5; later versions add field 6.
        int columnCount = (this.swmmVersionNumber < 50014.0) ? 6 : 7;

        if (this.directInflowCount != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteTimeHeader();
            this.sectionIndexes.Add(28);
            for (int j = 4; j <= 7; j++)
            {
                foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[j])
                {
                    PCSWMM.TNode node = (PCSWMM.TNode)pair2.Value;
                    foreach (KeyValuePair<string, PCSWMM.TInflow> data in node.DXInflow)
                    {
                        inflow = data.Value;

                        string timeSeries = inflow.Data[1];
                        // An empty time-series name is written as a pair of double quotes so the
                        // column is still present and the fields after it keep their position.
                        if (string.IsNullOrEmpty(timeSeries))
                        {
                            timeSeries = "\"\"";
                        }
                        item = PadField(0x10, node.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, inflow.Data[0], 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, timeSeries, 0, 0);
                        for (int n = 2; n < columnCount; n++)
                        {
                            item = item + this.ColumnSeparator().ToString() + PadField(8, inflow.Data[n], 0, 0);
                        }
                        this.AddLine(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Written only when some node has dry-weather inflows. Each row ends with four pattern names
    /// taken from data[2] to data[5], each wrapped in quotes so an empty name still fills a field.
    /// </summary>
    private void WriteDryWeatherFlows()
    {
        string item = "[DWF]";
        if (this.dryWeatherInflowCount != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteRegimeHeader();
            this.sectionIndexes.Add(29);
            for (int j = 4; j <= 7; j++)
            {
                foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[j])
                {
                    PCSWMM.TNode node = (PCSWMM.TNode)pair2.Value;
                    foreach (KeyValuePair<string, PCSWMM.TInflow> pair in node.DWInflow)
                    {
                        PCSWMM.TInflow inflow = pair.Value;
                        item = PadField(0x10, node.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, inflow.Data[0], 0, 0) + this.ColumnSeparator().ToString() + PadField(10, inflow.Data[1], 0, 0);
                        for (int k = 2; k < 6; k++)
                        {
                            item = item + this.ColumnSeparator().ToString() + "\"" + inflow.Data[k] + "\"";
                        }
                        this.AddLine(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Written only when some node HasRDII. Each row gives the node, its IIGroup and its IIArea.
    /// </summary>
    private void WriteRdii()
    {
        string item = "[RDII]";
        if (this.rdiiCount != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteSimpleRule();
            this.sectionIndexes.Add(0x1f);
            for (int j = 4; j <= 7; j++)
            {
                foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[j])
                {
                    PCSWMM.TNode node = (PCSWMM.TNode)pair.Value;
                    if (node.HasRDII)
                    {
                        item = PadField(0x10, node.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, node.IIGroup, 0, 0) + this.ColumnSeparator().ToString() + PadField(10, node.IIArea.ToString() ?? "", 0, 0);
                        this.AddLine(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes [PATTERNS]. Each pattern's first row carries its type keyword, and its continuation
    /// rows leave that column blank. A lone ";" line separates consecutive patterns.
    /// </summary>
    private void WritePatterns()
    {
        string item = "[PATTERNS]";
        if (this.project.Lists[0x17].Count != 0)
        {
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteDetailRule();
            this.sectionIndexes.Add(30);
            int patternIndex = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x17])
            {
                PCSWMM.TPattern pattern = (PCSWMM.TPattern)pair.Value;
                this.WriteComment(pattern.Comment);
                item = PadField(0x10, pattern.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(10, FieldCatalog.PatternTypeKeywords[pattern.PatternType], 0, 0);
                // Type 1 patterns take seven values per row and all other types take six. The
                // first row always writes exactly that many values from pattern.Data.
                int valuesPerLine = (pattern.PatternType == 1) ? 7 : 6;
                int count = pattern.GetPeriodCount();
                // Count is raised to at least GetPeriodCount(), which changes the pattern object
                // itself.
                if (pattern.Count < count)
                {
                    pattern.Count = count;
                }
                int end = valuesPerLine;

                for (int k = 0; k < end; k++)
                {
                    item = item + this.ColumnSeparator().ToString() + PadField(5, pattern.Data[k], 0, 0);
                }
                this.AddLine(item);
                // Continuation rows cover the rest in steps. For example, type 0 with Count 24
                // gives a first row of values 0 to 5, then rows of 6 to 11, 12 to 17 and 18 to 23.
                // The last step is cut at Count.
                while (end < pattern.Count)
                {
                    int start = end;
                    end = start + valuesPerLine;
                    if (end > pattern.Count)
                    {
                        end = pattern.Count;
                    }
                    item = PadField(0x10, pattern.ID, 0, 0) + this.ColumnSeparator().ToString() + "          ";

                    for (int l = start; l < end; l++)
                    {
                        item = item + this.ColumnSeparator().ToString() + PadField(5, pattern.Data[l], 0, 0);
                    }
                    this.AddLine(item);
                }
                if (patternIndex < (this.project.Lists[0x17].Count - 1))
                {
                    this.AddLine(";");
                }
                patternIndex++;
            }
        }
    }

    /// <summary>
    /// Writes [TIMESERIES]. A series is either a FILE reference or rows of date, time and value,
    /// and blank lines separate the series. Truncation works at two levels: within a long series,
    /// and across many series.
    /// </summary>
    private void WriteTimeSeries(bool truncate)
    {
        string header = "[TIMESERIES]";
        int written;
        int rowCount;
        int row;
        string str;
        string fileName;
        bool truncated = false;

        if (this.project.Lists[0x16].Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteMiscRule();
            this.sectionIndexes.Add(0x22);
            written = 0;
            int total = this.project.Lists[0x16].Count;
            // The series count threshold is 100, not LargeListThreshold.
            bool isLarge = total > 100;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[0x16])
            {
                PCSWMM.TTimeseries timeseries = (PCSWMM.TTimeseries)pair.Value;
                string iD = timeseries.ID;
                this.WriteComment(timeseries.Comment);
                // From version 50014 a series with a file name is written as one FILE line with
                // the quoted name, and any inline rows it holds are not written.
                if (!string.IsNullOrEmpty(timeseries.Filename) && (this.swmmVersionNumber >= 50014.0))
                {
                    fileName = timeseries.Filename;
                    fileName = "\"" + fileName + "\"";
                    str = PadField(0x10, iD, 0, 0) + this.ColumnSeparator().ToString() + "FILE" + this.ColumnSeparator().ToString() + fileName;
                    this.AddLine(str);
                }
                else
                {
                    // Row count is the smaller of the Times and Values counts, so extra entries in
                    // either list are ignored.
                    rowCount = timeseries.Times.Count;
                    if (rowCount > timeseries.Values.Count)
                    {
                        rowCount = timeseries.Values.Count;
                    }
                    bool isLongSeries = rowCount > 500;
                    for (row = 0; row < rowCount; row++)
                    {
                        str = PadField(0x10, iD, 0, 0);
                        str = str + this.ColumnSeparator().ToString() + PadField(10, timeseries.Dates[row], 0, 0);
                        str = str + this.ColumnSeparator().ToString() + PadField(10, timeseries.Times[row], 0, 0);
                        str = str + this.ColumnSeparator().ToString() + PadField(10, timeseries.Values[row], 0, 0);
                        this.AddLine(str);
                        // A series with more than 500 rows stops after row index 10, that is after
                        // eleven rows. A "......" line and a localized message with the row count
                        // follow.
                        if (isLongSeries & truncate && (row > 9))
                        {
                            this.AddLine("......");
                            this.AddLine(string.Format(Localizer2.GetLocalizedString("2701"), rowCount));
                            this.outputTruncated = true;
                            truncated = true;
                            break;
                        }
                    }
                }
                written++;
                // The blank separator line is not added after the last series.
                if (written < this.project.Lists[0x16].Count)
                {
                    this.AddLine("");
                }
                // With more than 100 series, output stops after the tenth series.
                if (isLarge & truncate && (written > 9))
                {
                    this.AddLine("......");
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2702"), total));
                    this.outputTruncated = true;
                    truncated = true;
                    break;
                }
            }
            // On truncation, the section's index 0x22 is added to lineTags, when that list exists.
            if (truncated && (this.lineTags != null))
            {
                this.lineTags.Add(0x22);
            }
        }
    }

    /// <summary>
    /// Writes [CURVES] from every project list that IsCurveCategory accepts, across list indexes 0
    /// to 36. A blank line separates consecutive curves.
    /// </summary>
    private void WriteCurves()
    {
        string header = "[CURVES]";
        int listIndex;
        int count;
        string item;
        PCSWMM.TCurve curve;
        string blankType = "          ";
        int curveCount = this.project.CountCurves();
        if (curveCount != 0)
        {
            int started = 0;
            this.AddLine("");
            this.AddLine(header);
            this.tableWriter.WriteLossRule();
            this.sectionIndexes.Add(0x21);
            for (listIndex = 0; listIndex < 0x25; listIndex++)
            {
                if (this.project.IsCurveCategory(listIndex))
                {
                    foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[listIndex])
                    {
                        // started tracks whether any curve came before, so the first curve gets no
                        // leading blank line.
                        if (started > 0)
                        {
                            this.AddLine("");
                        }
                        else
                        {
                            started = 1;
                        }
                        curve = (PCSWMM.TCurve)pair.Value;
                        item = curve.ID;
                        this.WriteComment(curve.Comment);
                        count = curve.Xdata.Count;
                        // A curve writes only the points present in both lists. With no points it
                        // still gets its comment and separator, but no rows.
                        if (count > curve.Ydata.Count)
                        {
                            count = curve.Ydata.Count;
                        }
                        if (count > 0)
                        {
                            string line = PadField(0x10, item, 0, 0) + this.ColumnSeparator().ToString() + PadField(10, curve.CurveType, 0, 0);
                            line = line + this.ColumnSeparator().ToString() + PadField(10, curve.Xdata[0].ToString() ?? "", 0, 0) + this.ColumnSeparator().ToString() + PadField(10, curve.Ydata[0].ToString() ?? "", 0, 0);
                            this.AddLine(line);
                            for (int i = 1; i < count; i++)
                            {
                                this.AddLine(PadField(0x10, item, 0, 0) + this.ColumnSeparator().ToString() + blankType + this.ColumnSeparator().ToString() + PadField(10, curve.Xdata[i].ToString() ?? "", 0, 0) + this.ColumnSeparator().ToString() + PadField(10, curve.Ydata[i].ToString() ?? "", 0, 0));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Control rule lines are written exactly as stored; no column formatting applies.
    /// </summary>
    private void WriteControls()
    {
        string header = "[CONTROLS]";
        if (this.project.ControlRules.Count != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.sectionIndexes.Add(0x16);
            foreach (string rule in this.project.ControlRules)
            {
                this.AddLine(rule);
            }
        }
    }

    /// <summary>
    /// Writes [REPORT]. INPUT and CONTROLS come from option entries 0x19 and 0x18. AVERAGES YES is
    /// added from 51013 when ReportAverage is set, followed by the object selections.
    /// </summary>
    private void WriteReport()
    {
        string item = "[REPORT]";
        this.AddLine("");
        this.AddLine(item);
        this.AddLine(";;Reporting Options");
        this.AddLine("INPUT     " + this.ColumnSeparator() + this.project.Options.Data[0x19]);
        this.AddLine("CONTROLS  " + this.ColumnSeparator() + this.project.Options.Data[0x18]);
        if ((this.swmmVersionNumber >= 51013.0) && this.project.Options.ReportAverage)
        {
            this.AddLine("AVERAGES  " + this.ColumnSeparator() + "YES");
        }
        this.sectionIndexes.Add(0x23);
        this.WriteReportObjects();
    }

    /// <summary>
    /// For each of subcatchments, nodes and links, writes "ALL" when that flag is set, or else the
    /// explicit name list.
    /// </summary>
    private void WriteReportObjects()
    {
        if (this.project.ReportAllSub)
        {
            this.AddLine("SUBCATCHMENTS" + this.ColumnSeparator() + "ALL");
        }
        else
        {
            this.WriteNameList("SUBCATCHMENTS", this.project.SubNames);
        }
        if (this.project.ReportAllNodes)
        {
            this.AddLine("NODES" + this.ColumnSeparator() + "ALL");
        }
        else
        {
            this.WriteNameList("NODES", this.project.NodeNames);
        }
        if (this.project.ReportAllLinks)
        {
            this.AddLine("LINKS" + this.ColumnSeparator() + "ALL");
        }
        else
        {
            this.WriteNameList("LINKS", this.project.LinkNames);
        }
    }

    /// <summary>
    /// Writes [RESIDENCETIME] when any nodes are listed, four names per line. Each line starts with
    /// a separator instead of a keyword.
    /// </summary>
    private void WriteResidenceTime()
    {
        if (this.project.ResidenceTimeNodes.Count == 0)
        {
            return;
        }
        string line = string.Empty;
        string item = "[RESIDENCETIME]";
        this.AddLine("");
        this.AddLine(item);
        this.sectionIndexes.Add(59);
        int namesInLine = 0;
        for (int i = 0; i < this.project.ResidenceTimeNodes.Count; i++)
        {
            line = line + this.ColumnSeparator().ToString() + this.project.ResidenceTimeNodes[i];
            namesInLine++;
            if (namesInLine >= 4)
            {
                this.AddLine(line);
                line = string.Empty;
                namesInLine = 0;
            }
        }
        if (namesInLine > 0)
        {
            this.AddLine(line);
        }
    }

    /// <summary>
    /// An empty list writes keyword NONE. Otherwise names go four per line, each line starting with
    /// the keyword. For example, six names give one line of four and one of two.
    /// </summary>
    private void WriteNameList(string keyword, List<string> names)
    {
        int i;
        if (names.Count == 0)
        {
            this.AddLine(keyword + this.ColumnSeparator() + "NONE");
        }
        else
        {
            string item = keyword;
            int namesInLine = 0;
            for (i = 0; i < names.Count; i++)
            {
                item = item + this.ColumnSeparator() + names[i];
                namesInLine++;
                if (namesInLine >= 4)
                {
                    this.AddLine(item);
                    item = keyword;
                    namesInLine = 0;
                }
            }
            if (namesInLine > 0)
            {
                this.AddLine(item);
            }
        }
    }

    /// <summary>
    /// Writes [FILES] from the stored interface-file entries. Each entry is split with
    /// SplitQuotedFields and rewritten with its third field quoted.
    /// </summary>
    private void WriteFiles()
    {
        string header = "[FILES]";
        List<string> fields = new List<string>();
        int fieldCount = 0;
        int fileCount = this.project.IfaceFiles.Count;
        if (fileCount != 0)
        {
            this.AddLine("");
            this.AddLine(header);
            this.AddLine(";;Interfacing Files");
            this.sectionIndexes.Add(0x24);
            for (int i = 0; i < fileCount; i++)
            {
                AppHelpers.SplitQuotedFields(this.project.IfaceFiles[i], ref fields, ref fieldCount);
                // Entries that split into fewer than three fields are skipped. Fields after the
                // third are not written.
                if (fieldCount >= 3)
                {
                    string fileName = fields[2];
                    string item = fields[0] + this.ColumnSeparator() + fields[1] + this.ColumnSeparator() + "\"" + fileName + "\"";
                    this.AddLine(item);
                }
            }
        }
    }

    /// <summary>
    /// Writes [PROFILES] with only shared favorites when sharedOnly is true, and only non-shared
    /// ones otherwise. The header is written even if the filter leaves no favorites.
    /// </summary>
    private void WriteProfiles(bool sharedOnly)
    {
        if (this.project.Profiles.Count != 0)
        {
            string item = "[PROFILES]";
            this.AddLine("");
            this.AddLine(item);
            this.tableWriter.WriteStubRule();
            this.sectionIndexes.Add(0x2c);
            List<TProfileFavorite> list = new List<TProfileFavorite>();
            foreach (TProfileFavorite favorite in this.project.Profiles.Values)
            {
                if (sharedOnly)
                {
                    if (!favorite.IsShared)
                    {
                        continue;
                    }
                }
                else if (favorite.IsShared)
                {
                    continue;
                }
                list.Add(favorite);
            }
            this.WriteProfileLines(list);
        }
    }

    /// <summary>
    /// Writes one or more lines per favorite. Each starts with the quoted, padded favorite name and
    /// holds up to five links from its carriage-return-separated ProfileLinks text. Favorites with
    /// empty link text are skipped.
    /// </summary>
    private void WriteProfileLines(List<TProfileFavorite> favorites)
    {
        int linkCount;
        foreach (TProfileFavorite favorite in favorites)
        {
            string str;
            string link;
            string key = favorite.Name;
            string profileLinks = favorite.ProfileLinks;
            if (!string.IsNullOrEmpty(profileLinks))
            {
                int index = profileLinks.IndexOf("\r");
                bool isLast = false;
                linkCount = 0;
                // A link text with no carriage return is written whole on one line, and the loop
                // below does not run.
                if (index < 0)
                {
                    str = "\"" + PadField(0x10, key, 0, 0) + "\"";
                    str = str + this.ColumnSeparator() + profileLinks;
                }
                else
                {
                    str = "";
                }
                link = "";
                // Each pass takes the text before the next "\r". When none remains, isLast is set
                // so one more pass takes the tail. For example, "A\rB\rC" gives the line name A B
                // C. A leading "\r" is skipped; when only it remains, the loop ends.
                while (index >= 0)
                {
                    if (index > 0)
                    {
                        link = profileLinks.Substring(0, index);
                        profileLinks = profileLinks.Substring(index + 1);
                        index = profileLinks.IndexOf("\r");
                    }
                    else if ((index == 0) && !isLast)
                    {
                        if (profileLinks.Length <= 1)
                        {
                            break;
                        }
                        profileLinks = profileLinks.Substring(index + 1);
                        index = profileLinks.IndexOf("\r");
                        continue;
                    }
                    if (isLast)
                    {
                        link = profileLinks;
                    }
                    // A new line begins every five links, and the previous one is flushed first.
                    // Seven links give one line of five and one of two.
                    if ((linkCount % 5) == 0)
                    {
                        if (linkCount > 0)
                        {
                            this.AddLine(str);
                        }
                        str = "\"" + PadField(0x10, key, 0, 0) + "\"";
                    }
                    str = str + this.ColumnSeparator() + link;
                    linkCount++;
                    if (isLast)
                    {
                        break;
                    }
                    if (index < 0)
                    {
                        isLast = true;
                        index = 0;
                    }
                }
                this.AddLine(str);
            }
        }
    }

    /// <summary>
    /// Counts objects with a non-empty tag (Data[4]) among gages, subcatchments, nodes (lists 4 to
    /// 7) and links (lists 8 to 12). WriteTags uses it only to decide whether truncation applies.
    /// </summary>
    private int CountTags()
    {
        int listIndex;
        int count = 0;
        foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[2])
        {
            if (((PCSWMM.TRaingage)pair.Value).Data[4].Length > 0)
            {
                count++;
            }
        }
        foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[3])
        {
            PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)pair2.Value;
            if ((subcatch.Data[4] != null) && (subcatch.Data[4].Length > 0))
            {
                count++;
            }
        }
        for (listIndex = 4; listIndex <= 7; listIndex++)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair3 in this.project.Lists[listIndex])
            {
                PCSWMM.TNode node = (PCSWMM.TNode)pair3.Value;
                if ((node.Data[4] != null) && (node.Data[4].Length > 0))
                {
                    count++;
                }
            }
        }
        for (listIndex = 8; listIndex <= 12; listIndex++)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair4 in this.project.Lists[listIndex])
            {
                PCSWMM.TLink link = (PCSWMM.TLink)pair4.Value;
                if (link.Data[4].Length > 0)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Writes [TAGS] for gages, subcatchments, nodes and links, in that order, with one shared row
    /// counter. Once any group truncates, the remaining groups are skipped.
    /// </summary>
    private void WriteTags(bool truncate)
    {
        string header = "[TAGS]";
        int listIndex;
        int written;
        string item;
        PCSWMM.TRaingage raingage;
        PCSWMM.TSubcatch subcatch;
        PCSWMM.TNode node;
        PCSWMM.TLink link;
        int total = 0;
        bool truncated = false;
        written = 0;
        // The total is only computed in truncate mode; otherwise it stays 0, so isLarge is false
        // and every tag is written.
        if (truncate)
        {
            total = this.CountTags();
        }
        bool isLarge = total > LargeListThreshold;
        this.AddLine("");
        this.AddLine(header);
        this.sectionIndexes.Add(49);
        foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[2])
        {
            raingage = (PCSWMM.TRaingage)pair.Value;
            if (raingage.Data[4].Length > 0)
            {
                item = "Gage      " + this.ColumnSeparator().ToString() + PadField(0x10, raingage.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, raingage.Data[4], 0, 0);
                this.AddLine(item);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    this.AddLine("......");
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2703"), total));
                    this.outputTruncated = true;
                    truncated = true;
                    break;
                }
            }
        }
        // Only the gage group sets outputTruncated; the other groups set just the local truncated
        // flag.
        if (!truncated)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[3])
            {
                subcatch = (PCSWMM.TSubcatch)pair2.Value;
                if ((subcatch.Data[4] != null) && (subcatch.Data[4].Length > 0))
                {
                    item = "Subcatch  " + this.ColumnSeparator().ToString() + PadField(0x10, subcatch.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, subcatch.Data[4], 0, 0);
                    this.AddLine(item);
                    written++;
                    if (isLarge & truncate && (written > 9))
                    {
                        this.AddLine("......");
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2703"), total));
                        truncated = true;
                        break;
                    }
                }
            }
        }
        for (listIndex = 4; !truncated && listIndex <= 7; listIndex++)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair3 in this.project.Lists[listIndex])
            {
                node = (PCSWMM.TNode)pair3.Value;
                if ((node.Data[4] != null) && (node.Data[4].Length > 0))
                {
                    item = "Node      " + this.ColumnSeparator().ToString() + PadField(0x10, node.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, node.Data[4], 0, 0);
                    this.AddLine(item);
                    written++;
                    if (isLarge & truncate && (written > 9))
                    {
                        this.AddLine("......");
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2703"), total));
                        truncated = true;
                        break;
                    }
                }
            }
        }
        for (listIndex = 8; !truncated && listIndex <= 12; listIndex++)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair4 in this.project.Lists[listIndex])
            {
                link = (PCSWMM.TLink)pair4.Value;
                if (link.Data[4].Length > 0)
                {
                    item = "Link      " + this.ColumnSeparator().ToString() + PadField(0x10, link.ID, 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, link.Data[4], 0, 0);
                    this.AddLine(item);
                    written++;
                    if (isLarge & truncate && (written > 9))
                    {
                        this.AddLine("......");
                        this.AddLine(string.Format(Localizer2.GetLocalizedString("2703"), total));
                        truncated = true;
                        break;
                    }
                }
            }
        }
        // On truncation, the section index 0x31 is added to lineTags, when that list exists.
        if (truncated)
        {
            if (this.lineTags != null)
            {
                this.lineTags.Add(0x31);
            }
        }
    }

    /// <summary>
    /// Writes the map-related sections in order: [MAP], [COORDINATES], [VERTICES], [POLYGONS],
    /// optional storage polygons and [SYMBOLS], then labels and backdrop. Each has its own
    /// truncation rules.
    /// </summary>
    private void WriteMap(bool truncate)
    {
        string header = "[MAP]";
        int index;
        int vertexIndex;
        PCSWMM.Vertex vertex;
        PCSWMM.TRaingage raingage;
        PCSWMM.TNode node;
        PCSWMM.TLink link;
        // Vertex and gage coordinates are rounded to this many decimals. Node coordinates are
        // written without rounding.
        int decimals = this.project.GetCoordinateDigits();
        this.AddLine("");
        this.AddLine(header);
        this.AddLine("DIMENSIONS      " + this.ColumnSeparator().ToString() + PadField(0x10, this.project.MapDimension.LowerLeft.X.ToString() ?? "", 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, this.project.MapDimension.LowerLeft.Y.ToString() ?? "", 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, this.project.MapDimension.UpperRight.X.ToString() ?? "", 0, 0) + this.ColumnSeparator().ToString() + PadField(0x10, this.project.MapDimension.UpperRight.Y.ToString() ?? "", 0, 0));
        this.AddLine("UNITS           " + this.ColumnSeparator() + FieldCatalog.MapUnitKeywords[(int)this.project.MapDimension.Units]);
        this.sectionIndexes.Add(0x25);
        this.AddLine("");
        header = "[COORDINATES]";
        this.AddLine(header);
        int coordinateWidth;
        this.tableWriter.WriteLengthHeader(out coordinateWidth);
        this.sectionIndexes.Add(0x26);
        int total = this.project.Lists[4].Count;
        bool isLarge = total > LargeListThreshold;
        int written = 0;
        // mainForm.gclass27_0 is created on first use when it is still null.
        if (mainForm.gclass27_0 == null)
        {
            mainForm.gclass27_0 = new ProjectLayerSync(mainForm);
        }

        for (index = 4; index <= 7; index++)
        {
            // Node positions for each node list are synced from the project before writing, using
            // the type name at index - 3 in ObjectTypeNames.
            this.project.SyncNodePositions(AppConstants.ObjectTypeNames[index - 3], index);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[index])
            {
                node = (PCSWMM.TNode)pair.Value;
                // A node with X or Y equal to zero takes its position from its shape first.
                if ((node.X == 0.0) || (node.Y == 0.0))
                {
                    node.SyncPositionFromShape(node.GetShape());
                }
                this.AddLine(string.Concat(new object[] { PadField(0x10, node.ID, 0, 0), this.ColumnSeparator(), PadField(coordinateWidth, node.X.ToString() ?? "", 0, 0), this.ColumnSeparator(), PadField(coordinateWidth, node.Y.ToString() ?? "", 0, 0) }));
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 0x26);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2699"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
            // After a truncation inside one node list, this outer check stops the remaining node
            // lists as well.
            if (isLarge & truncate && (written > 9))
            {
                break;
            }
        }
        this.AddLine("");
        header = "[VERTICES]";
        this.AddLine(header);
        this.tableWriter.WriteSlopeRule();
        this.sectionIndexes.Add(0x27);
        // Truncation of [VERTICES] depends on the total vertex count of all links, while the
        // message reports the conduit count. written counts links, not vertex rows.
        if (truncate)
        {
            total = this.CountLinkVertices(this.project);
        }
        else
        {
            total = 0;
        }
        isLarge = total > LargeListThreshold;
        total = this.project.Lists[8].Count;
        written = 0;
        // The node index map is built once and shared by every link list's SyncLinkVertices call.
        Dictionary<string, int> nodeIndex = this.project.GetNodeIndex(false);
        for (index = 8; index <= 12; index++)
        {
            this.project.SyncLinkVertices(AppConstants.ObjectTypeNames[index - 3], index, nodeIndex);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[index])
            {
                link = (PCSWMM.TLink)pair.Value;
                // The link is counted before its vertices are written, so on truncation the tenth
                // link's vertices are not written.
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 0x27);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2700"), total));
                    this.outputTruncated = true;
                    break;
                }
                for (vertexIndex = 0; vertexIndex < link.VCount; vertexIndex++)
                {
                    vertex = link.GetVertex(vertexIndex);
                    this.AddLine(string.Concat(new object[] { PadField(0x10, link.ID, 0, 0), this.ColumnSeparator(), PadField(coordinateWidth, Math.Round(vertex.X, decimals).ToString() ?? "", 0, 0), this.ColumnSeparator(), PadField(coordinateWidth, Math.Round(vertex.Y, decimals).ToString() ?? "", 0, 0) }));
                }
            }
            if (isLarge & truncate && (written > 9))
            {
                break;
            }
        }
        this.AddLine("");
        header = "[POLYGONS]";
        this.AddLine(header);
        this.sectionIndexes.Add(40);
        // Subcatchment polygons need changed GIS geometry loaded first, so
        // RefreshChangedSubcatchGeometry runs before any vertices are exported.
        if (this.project.Lists[3].Count > 0)
        {
            this.RefreshChangedSubcatchGeometry();
            this.tableWriter.WriteDepthHeader();
            if (truncate)
            {
                total = this.CountSubcatchVertices(this.project);
            }
            else
            {
                total = 0;
            }
            isLarge = total > LargeListThreshold;
            total = this.project.Lists[3].Count;
            written = 0;
            foreach (KeyValuePair<string, PCSWMM.TObject> pair2 in this.project.Lists[3])
            {
                ((PCSWMM.TSubcatch)pair2.Value).ExportVertices(new Action<string>(this.AddLine), this.ColumnSeparator(), decimals, coordinateWidth);
                written++;
                if (isLarge & truncate && (written > 9))
                {
                    if (this.LineCount() < this.truncationLine)
                    {
                        this.truncationLine = this.LineCount();
                    }
                    this.AddLineWithTag("......", 40);
                    this.AddLine(string.Format(Localizer2.GetLocalizedString("2698"), total));
                    this.outputTruncated = true;
                    break;
                }
            }
        }
        // From version 52002, storage nodes marked IsPolygon add their outlines under their own
        // header rows inside [POLYGONS].
        if (this.swmmVersionNumber >= 52002.0)
        {
            if (this.project.Lists[7].Count > 0)
            {
                this.AddLine("");
                this.AddLine(";;Storage Node  " + this.ColumnSeparator() + "X-Coord           " + this.ColumnSeparator() + "Y-Coord           ");
                this.AddLine(";;--------------" + this.ColumnSeparator() + "------------------" + this.ColumnSeparator() + "------------------");
                foreach (KeyValuePair<string, PCSWMM.TObject> pair in this.project.Lists[7])
                {
                    PCSWMM.TNode storage = pair.Value as PCSWMM.TNode;
                    if (storage != null && storage.IsPolygon)
                    {
                        storage.ExportVertices(new Action<string>(this.AddLine), this.ColumnSeparator(), decimals, coordinateWidth);
                    }
                }
            }
        }
        if (this.project.Lists[2].Count > 0)
        {
            this.AddLine("");
            header = "[SYMBOLS]";
            this.AddLine(header);
            this.tableWriter.WriteVolumeHeader();
            this.sectionIndexes.Add(0x29);
            foreach (KeyValuePair<string, PCSWMM.TObject> pair3 in this.project.Lists[2])
            {
                raingage = (PCSWMM.TRaingage)pair3.Value;
                // A gage with X or Y equal to zero gets no [SYMBOLS] row.
                if ((raingage.X != 0.0) && (raingage.Y != 0.0))
                {
                    this.AddLine(PadField(0x10, raingage.ID, 0, 0) + this.ColumnSeparator() + PadField(0x10, Math.Round(raingage.X, decimals).ToString() ?? "", 0, 0) + this.ColumnSeparator() + PadField(0x10, Math.Round(raingage.Y, decimals).ToString() ?? "", 0, 0));
                }
            }
        }
        // Labels and backdrop are written by inherited methods, using section indexes 0x2a and
        // 0x2b.
        this.WriteLabelsSection(0x2a);
        this.WriteBackdropSection(0x2b);
    }

    /// <summary>
    /// Reads the subcatchment layer from the map viewer. Each shape whose geometry changed is
    /// copied into the matching subcatchment, found by shape name. Shapes with no matching
    /// subcatchment are only reset.
    /// </summary>
    private void RefreshChangedSubcatchGeometry()
    {
        TatukGIS.NDK.TGIS_Shape shape;
        Type type = typeof(TatukGIS.NDK.TGIS_Shape);
        TatukGIS.NDK.TGIS_LayerVector vector = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        List<long> list = AppHelpers.GetAllShapeIds(vector);
        for (int i = 0; i < list.Count; i++)
        {
            shape = vector.GetShape(list[i]);
            shape = shape.MakeEditable();
            if (shape.GeometryChanged)
            {
                string name = ShapeExtensions.GetName(shape);
                PCSWMM.TSubcatch subcatch = project.FindSubcatch(name);
                if (subcatch != null)
                {
                    subcatch.LoadGeometry(shape);
                }
                // The private FGeometryChanged field is cleared through reflection, so the same
                // edit is not reloaded on the next export.
                AppHelpers.SetPrivateFieldValue(shape, "FGeometryChanged", type, false);
            }
        }
    }

    /// <summary>
    /// Sums VCount over links in lists 8 to 12 for the [VERTICES] truncation check.
    /// </summary>
    private int CountLinkVertices(PCSWMM.TProject targetProject)
    {
        int count = 0;
        PCSWMM.TLink link = null;
        for (int i = 8; i <= 12; i++)
        {
            foreach (KeyValuePair<string, PCSWMM.TObject> pair in targetProject.Lists[i])
            {
                link = (PCSWMM.TLink)pair.Value;
                count += link.VCount;
            }
        }
        return count;
    }

    /// <summary>
    /// Sums NumVertices over subcatchments for the [POLYGONS] truncation check.
    /// </summary>
    private int CountSubcatchVertices(PCSWMM.TProject targetProject)
    {
        int count = 0;
        foreach (KeyValuePair<string, PCSWMM.TObject> pair in targetProject.Lists[3])
        {
            PCSWMM.TSubcatch subcatch = (PCSWMM.TSubcatch)pair.Value;
            count += subcatch.NumVertices;
        }
        return count;
    }

    /// <summary>
    /// Writes all data sections in fixed order. The counters are zeroed first because the node
    /// sections (junctions through storage) must fill them before [TREATMENT], [INFLOWS], [DWF] and
    /// [RDII] read them. Tags and map sections are written by the callers afterwards.
    /// </summary>
    private void WriteSections(bool truncate)
    {
        this.directInflowCount = 0;
        this.dryWeatherInflowCount = 0;
        this.rdiiCount = 0;
        this.treatmentCount = 0;
        // The map extent is synced and all lists processed before any section reads project data.
        this.SyncMapExtent();
        this.project.ProcessAllLists();
        this.WriteTitleSection(0);
        this.WriteOptions();
        this.WriteFiles();
        this.WriteEvaporation();
        this.WriteTemperature();
        this.WriteRaingages();
        this.WriteSubcatchments(truncate);
        this.WriteSubareas(truncate);
        this.WriteInfiltration(truncate);
        // LID controls and usage are written after version 50018, between infiltration and
        // aquifers.
        if (this.swmmVersionNumber > 50018.0)
        {
            LidSection.WriteLidControls(this);
            LidSection.WriteLidUsage(this);
        }
        this.WriteAquifers();
        this.WriteGroundwater(truncate);
        this.WriteSnowpacks();
        this.WriteJunctions(truncate);
        this.WriteOutfalls();
        this.WriteDividers();
        this.WriteStorage();
        this.WriteConduits(truncate);
        this.WritePumps();
        this.WriteOrifices();
        this.WriteWeirs();
        this.WriteOutlets();
        this.WriteCrossSections(truncate);
        // [STREETS], [INLETS] and [INLET_USAGE] are written only from version 52002, right after
        // cross sections.
        if (this.swmmVersionNumber >= 52002.0)
        {
            this.WriteStreets();
            this.WriteInlets();
            this.WriteInletUsage();
        }
        this.WriteTransects();
        this.WriteLosses(truncate);
        this.WriteControls();
        this.WritePollutants();
        this.WriteLanduses();
        this.WriteCoverages(truncate);
        this.WriteLoadings(truncate);
        this.WriteBuildup();
        this.WriteWashoff();
        this.WriteTreatment();
        this.WriteInflows();
        this.WriteDryWeatherFlows();
        this.WriteHydrographs();
        this.WriteRdii();
        this.WriteCurves();
        this.WriteTimeSeries(truncate);
        this.WritePatterns();
        if (this.swmmVersionNumber > 50022.0)
        {
            // After version 50022 the seasonal pattern section follows the patterns.
            SeasonalPatterns.WriteSection(this);
        }
        this.WriteResidenceTime();
        this.WriteReport();
        this.WriteAdjustments();
        this.WriteEvents();
    }

    /// <summary>
    /// Writes only the shared profile favorites to fileName. Any exception is shown in an error
    /// dialog instead of being thrown.
    /// </summary>
    public void ExportFavorites(string fileName)
    {
        try
        {
            this.ResetBuffers();
            this.WriteProfiles(true);
            this.SaveToFile(fileName, false, true);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Writes the given favorites and, only when that produced lines, adds the profiles header and
    /// appends to fileName. Exceptions are shown in an error dialog.
    /// </summary>
    internal void SaveProfilesToFile(List<TProfileFavorite> favorites, string fileName)
    {
        try
        {
            this.ResetBuffers();
            this.WriteProfileLines(favorites);
            if (this.LineCount() > 0)
            {
                this.AddProfilesHeader();
                this.AppendToFile(fileName);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Same as SaveProfilesToFile, but passes the lines to ExportProfiles with the given action
    /// instead of appending to a file.
    /// </summary>
    internal void ExportProfilesWithAction(List<TProfileFavorite> favorites, Action<string, string> action)
    {
        try
        {
            this.ResetBuffers();
            this.WriteProfileLines(favorites);
            if (this.LineCount() > 0)
            {
                this.ExportProfiles(action);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Builds the complete, untruncated output with progress and saves it to fileName. Returns true
    /// on success, or false after an error dialog.
    /// </summary>
    public override bool ShouldSkipLine(string fileName)
    {
        bool flag;
        try
        {
            this.WriteAllSectionsWithProgress(true);
            this.SaveToFile(fileName, true, true);
            flag = true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            flag = false;
        }
        return flag;
    }

    /// <summary>
    /// Builds every section with truncation off, in the same order as CreateExtraLines. When
    /// showProgress is set, it moves a five-step progress bar after each stage.
    /// </summary>
    internal void WriteAllSectionsWithProgress(bool showProgress = true)
    {
        this.ResetBuffers();
        if (showProgress)
        {
            this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("2704"), 5);
            this.mainForm.imethod_16(1);
        }
        this.WriteSections(false);
        if (showProgress)
        {
            this.mainForm.imethod_16(2);
        }
        this.WriteTags(false);
        if (showProgress)
        {
            this.mainForm.imethod_16(3);
        }
        this.WriteMap(false);
        if (showProgress)
        {
            this.mainForm.imethod_16(4);
        }
        this.WriteProfiles(false);
        if (showProgress)
        {
            this.mainForm.imethod_16(5);
        }
    }

    /// <summary>
    /// Resets the truncation state, rebuilds all sections with the given truncate flag, and returns
    /// the line buffer itself rather than a copy.
    /// </summary>
    public override List<string> CreateExtraLines(bool truncate)
    {
        this.truncationLine = 0x7fffffff;
        this.outputTruncated = false;
        this.ResetBuffers();
        this.WriteSections(truncate);
        this.WriteTags(truncate);
        this.WriteMap(truncate);
        this.WriteProfiles(false);
        return this.lines;
    }

    /// <summary>
    /// Appends the label's quoted font name, font size, and bold and italic flags as 1 or 0.
    /// </summary>
    protected override string GetLabelExtra(PCSWMM.TMapLabel label)
    {
        string item = this.ColumnSeparator().ToString() + "\"" + label.FontName + "\"" + this.ColumnSeparator().ToString() + PadField(1, label.FontSize.ToString() ?? "", 0, 0);
        int styleFlag = label.FontBold ? 1 : 0;
        item = item + this.ColumnSeparator().ToString() + Convert.ToString(styleFlag);
        styleFlag = label.FontItalic ? 1 : 0;
        return (item + this.ColumnSeparator().ToString() + Convert.ToString(styleFlag));
    }

    /// <summary>
    /// From version 52002, writes [INLETS]. Each inlet's FormatLine may also return an extra
    /// argument string, which becomes a second row under the same name.
    /// </summary>
    private void WriteInlets()
    {
        if (this.project.Lists[0x24].Count != 0)
        {
            this.AddLine("");
            this.lines.Add("[INLETS]");
            string item = ";;Name          " + this.ColumnSeparator() + "Type            " + this.ColumnSeparator() + "Parameters:";
            this.lines.Add(item);
            item = ";;--------------" + this.ColumnSeparator() + "----------------" + this.ColumnSeparator() + "-----------";
            this.lines.Add(item);
            foreach (PCSWMM.TObject obj in this.project.Lists[0x24].Values)
            {
                PCSWMM.TInlet inlet = (PCSWMM.TInlet)obj;
                string extraArgs;
                item = PadField(0x10, obj.ID, 0, 0) + inlet.FormatLine(this.ColumnSeparator(), out extraArgs);
                this.lines.Add(item);
                if (extraArgs != null)
                {
                    item = PadField(0x10, obj.ID, 0, 0) + extraArgs;
                    this.lines.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// The header appears whenever inlets exist, but rows come from conduits (list 8) whose Inlet
    /// usage is non-null and IsValid.
    /// </summary>
    private void WriteInletUsage()
    {
        if (this.project.Lists[0x24].Count != 0)
        {
            this.AddLine("");
            this.lines.Add("[INLET_USAGE]");
            string item = ";;Conduit       " + this.ColumnSeparator() + "Inlet           " + this.ColumnSeparator() + "Node            " + this.ColumnSeparator() + "Number   ";
            item = item + this.ColumnSeparator() + "%Clogged " + this.ColumnSeparator() + "Qmax     " + this.ColumnSeparator() + "aLocal   " + this.ColumnSeparator() + "wLocal   ";
            item = item + this.ColumnSeparator() + "Placement";
            this.lines.Add(item);
            item = ";;--------------" + this.ColumnSeparator() + "----------------" + this.ColumnSeparator() + "----------------" + this.ColumnSeparator() + "---------";
            item = item + this.ColumnSeparator() + "---------" + this.ColumnSeparator() + "---------" + this.ColumnSeparator() + "---------" + this.ColumnSeparator() + "---------";
            item = item + this.ColumnSeparator() + "---------" + this.ColumnSeparator() + "---------";
            this.lines.Add(item);
            foreach (PCSWMM.TObject obj in this.project.Lists[8].Values)
            {
                PCSWMM.TInletUsage inlet = ((PCSWMM.TLink)obj).Inlet;
                if ((inlet != null) && inlet.IsValid())
                {
                    item = PadField(0x10, obj.ID, 0, 0) + inlet.FormatRecord(this.ColumnSeparator());
                    this.lines.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Appends the four geometry values and, from 50014, the barrel field to state.line. The ref
    /// state keeps line and column changes for the caller.
    /// </summary>
    private void WriteCrossSectionGeometry(ref CrossSectionState state)
    {
        state.column += 0x11;
        state.isCustomShape = AppHelpers.EqualsIgnoreCaseTrimmed(state.link.Data[0x10], "CUSTOM");

        // Geometry slots Data[0x12] to Data[0x15] are written in turn. For a CUSTOM shape the
        // first slot takes Data[0x17] instead, and blanks become "0".
        for (state.index = 0x12; state.index <= 0x15; state.index += 1)
        {
            if (state.isCustomShape && (state.index == 0x12))
            {
                state.value = state.link.Data[0x17];
            }
            else
            {
                state.value = state.link.Data[state.index];
            }
            if (string.IsNullOrEmpty(state.value))
            {
                state.value = "0";
            }
            state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.value, state.column, state.line.Length);
            state.column += 11;
        }
        if (this.swmmVersionNumber >= 50014.0)
        {
            state.line = state.line + this.ColumnSeparator().ToString() + PadField(10, state.link.Data[0x18], 0, 0);
        }
    }

    /// <summary>
    /// Per-row working state for [XSECTIONS], passed by reference so helpers update the same line
    /// and column.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct CrossSectionState
    {
        public int column;
        public bool isCustomShape;
        public PCSWMM.TLink link;
        public int index;
        public string value;
        public string line;
        public SwmmInputWriter writer;
    }
}
