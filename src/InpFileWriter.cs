/*
 * Builds a network input file as text, one bracketed section after another, from a project's node
 * lists (0–2), link lists (3–5), patterns (6), curves (7), control text and the positional option
 * array Options.Data. ShouldSkipLine and CreateExtraLines both reset the base-class buffers and
 * then run the same three writers in the same order: network sections, tags, then coordinates with
 * labels and backdrop. Every writer appends through AddLine to the shared line buffer and then
 * records a section identifier in sectionIndexes, so both lists grow in write order. The engine
 * version code is computed at the start of WriteNetworkSections and later decides whether the tank
 * Overflow column and several newer options are written. The static Format* helpers build the data
 * columns of one record, so the same column layout can be produced outside a full export.
 */
using PCSWMM;
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Writes one project through the base exporter's buffer. Besides producing text, some writers
/// change the project as they go: tanks get a default level, the first demand entry is overwritten,
/// and node and vertex sync methods are called.
/// </summary>
internal class InpFileWriter : ProjectTextExporter {
    private const string SixDashes = "------";
    private const string TwelveDashes = "------------";
    private const string SixteenDashes = "----------------";
    private const string CommentDashes = ";---------------";
    /// <summary>
    /// The same project passed to the base constructor, kept here so the writers can read its
    /// lists, options and controls directly.
    /// </summary>
    internal TProject2 project;
    /// <summary>
    /// Set by WriteNetworkSections before any section is written. Tanks and options compare it
    /// against 20201.0, so it must be set before FormatTankData or WriteOptionsSections runs.
    /// </summary>
    private double versionCode;

    /// <summary>
    /// Gives the project both to the base exporter and to the local field. No lines are built until
    /// one of the two entry points is called.
    /// </summary>
    public InpFileWriter(TProject2 sourceProject) : base(sourceProject) {
        this.project = sourceProject;
    }

    /// <summary>
    /// Despite its name, this method writes the whole file. It builds every section into the buffer
    /// and saves it to fileName, returning true on success. If any step throws, it shows the
    /// exception in an error dialog and returns false, so callers get no exception.
    /// </summary>
    public override bool ShouldSkipLine(string fileName) {
        try {
            // Clears any earlier output, so calling this twice on the same writer does not produce
            // duplicate sections.
            this.ResetBuffers();
            this.WriteNetworkSections();
            this.WriteTags();
            this.WriteCoordinates();
            // The saved output holds only what the three writers above put into the buffer. Any
            // exception from this call is caught below like the others.
            this.SaveToFile(fileName, false, true);
            return true;
        }
        catch (Exception exception) {
            AppHelpers.ShowErrorDialog(exception, null);
            return false;
        }
    }

    /// <summary>
    /// Builds the same text as ShouldSkipLine in memory and returns the base buffer itself rather
    /// than a copy, so later resets or writes change the returned list. The flag argument is not
    /// read.
    /// </summary>
    public override List<string> CreateExtraLines(bool flag) {
        this.ResetBuffers();
        this.WriteNetworkSections();
        this.WriteTags();
        this.WriteCoordinates();
        return this.lines;
    }

    /// <summary>
    /// Writes all model sections in a fixed sequence. Options, report and times come last, after
    /// every object and data section.
    /// </summary>
    private void WriteNetworkSections() {
        // Resolved once per export. Every later version check in this run uses this value.
        this.versionCode = EngineWrapper.GetVersionCode(GetEpanetVersion(this.project));
        // The title section comes from the base class. The argument is passed through as an
        // identifier for that section.
        this.WriteTitleSection(0);
        this.WriteJunctions();
        this.WriteReservoirs();
        this.WriteTanks();
        this.WritePipes();
        this.WritePumps();
        this.WriteValves();
        this.WriteDemands();
        this.WriteStatus();
        this.WritePatterns();
        this.WriteCurves();
        this.WriteControls();
        this.WriteEnergy();
        this.WriteEmitters();
        this.WriteQuality();
        this.WriteSources();
        this.WriteReactions();
        this.WriteMixing();
        // Writes three sections in one call: options, report and times.
        this.WriteOptionsSections();
    }

    /// <summary>
    /// Picks the engine version for a project. A null project gives VEPANET.EPANET2_2. If the
    /// project is the main form's active project and that form's gclass1_0 is set,
    /// gclass1_0.vepanet_0 is used instead of the project's own Version. Every other project uses
    /// its own Version.
    /// </summary>
    internal static VEPANET GetEpanetVersion(TProject2 targetProject) {
        // The null check comes first, so the main-form comparison below never sees a null project.
        if (targetProject == null) {
            return VEPANET.EPANET2_2;
        }
        // Both conditions must hold. For the active project with gclass1_0 null, control falls
        // through to the project's Version.
        if ((targetProject == AppContext.MainForm.GetEpanetProject()) && (AppContext.MainForm.gclass1_0 != null)) {
            return AppContext.MainForm.gclass1_0.vepanet_0;
        }
        // Any project other than the main form's active one always gets its own stored version.
        return targetProject.Version;
    }

    /// <summary>
    /// Writes each option as a padded label, a column separator and the raw string from
    /// Options.Data at a fixed index. Most values are copied as stored, with no checks. The
    /// exceptions are HEADERROR, FLOWCHANGE, Unbalanced, Pattern, the demand-model lines and
    /// Quality, which are conditional or rewritten.
    /// </summary>
    private void WriteOptionsSections() {
        this.AddLine("[OPTIONS]");
        // Unlike most writers, this one records the section identifier right after the header
        // rather than after the blank line.
        this.sectionIndexes.Add(0x16);
        this.AddLine("Units              " + this.ColumnSeparator().ToString() + this.project.Options.Data[0]);
        this.AddLine("Headloss           " + this.ColumnSeparator().ToString() + this.project.Options.Data[1]);
        this.AddLine("Specific Gravity   " + this.ColumnSeparator().ToString() + this.project.Options.Data[2]);
        this.AddLine("Viscosity          " + this.ColumnSeparator().ToString() + this.project.Options.Data[3]);
        this.AddLine("Trials             " + this.ColumnSeparator().ToString() + this.project.Options.Data[4]);
        this.AddLine("Accuracy           " + this.ColumnSeparator().ToString() + this.project.Options.Data[5]);
        // HEADERROR and FLOWCHANGE are written only at version code 20201.0 or above. Below that,
        // both lines are left out, whatever is stored.
        if (this.versionCode >= 20201.0) {
            float headError;
            // A stored value is written only if it parses as a float greater than zero. For
            // example, "0", "-1" or text that does not parse leaves HEADERROR out, while "0.5"
            // writes it as stored.
            if (AppHelpers.TryParseFloat(this.project.Options.Data[0x27], out headError) && (headError > 0f)) {
                this.AddLine("HEADERROR          " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x27]);
            }
            // Reuses the headError variable for the FLOWCHANGE value at index 40, with the same
            // parse-and-positive rule.
            if (AppHelpers.TryParseFloat(this.project.Options.Data[40], out headError) && (headError > 0f)) {
                this.AddLine("FLOWCHANGE         " + this.ColumnSeparator().ToString() + this.project.Options.Data[40]);
            }
        }
        this.AddLine("CHECKFREQ          " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x24]);
        this.AddLine("MAXCHECK           " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x25]);
        this.AddLine("DAMPLIMIT          " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x26]);
        // Only a stored "Stop" (case and surrounding spaces ignored) is written as stored. Any
        // other value, including empty, becomes the fixed text "Continue 10".
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.project.Options.Data[6], "Stop")) {
            this.AddLine("Unbalanced         " + this.ColumnSeparator().ToString() + this.project.Options.Data[6]);
        }
        else {
            // The number 10 is fixed here and does not come from Options.Data.
            this.AddLine("Unbalanced         " + this.ColumnSeparator().ToString() + "Continue 10");
        }
        // The default pattern line is left out when index 7 is null or empty, rather than written
        // with no value.
        if (!string.IsNullOrEmpty(this.project.Options.Data[7])) {
            this.AddLine("Pattern            " + this.ColumnSeparator().ToString() + this.project.Options.Data[7]);
        }
        this.AddLine("Demand Multiplier  " + this.ColumnSeparator().ToString() + this.project.Options.Data[8]);
        // The four pressure-demand lines are written only when the version code is at least
        // 20201.0 and index 0x29 equals "PDA". In every other case, no Demand Model line is
        // written at all.
        if ((this.versionCode >= 20201.0) && AppHelpers.EqualsIgnoreCaseTrimmed(this.project.Options.Data[0x29], "PDA")) {
            this.AddLine("Demand Model       " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x29]);
            this.AddLine("Minimum Pressure   " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x2a]);
            this.AddLine("Required Pressure  " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x2b]);
            this.AddLine("Pressure Exponent  " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x2c]);
        }
        this.AddLine("Emitter Exponent   " + this.ColumnSeparator().ToString() + this.project.Options.Data[9]);
        // A Quality value of "TRACE" in any case writes "Trace" followed by the node in index 14.
        // Any other value writes index 11 and index 12 separated by a space.
        if (this.project.Options.Data[11].ToUpper() == "TRACE") {
            this.AddLine("Quality            " + this.ColumnSeparator().ToString() + "Trace " + this.project.Options.Data[14]);
        }
        else {
            // Uses string.Concat over an object array because ColumnSeparator returns a char,
            // which Concat turns into its text.
            this.AddLine(string.Concat(new object[] { "Quality            ", this.ColumnSeparator(), this.project.Options.Data[11], " ", this.project.Options.Data[12] }));
        }
        this.AddLine("Diffusivity        " + this.ColumnSeparator().ToString() + this.project.Options.Data[13]);
        this.AddLine("Tolerance          " + this.ColumnSeparator().ToString() + this.project.Options.Data[15]);
        this.AddLine(string.Empty);
        // The report section takes only its Status from options. Summary and Page are fixed to
        // "No" and "0" in every export.
        this.AddLine("[REPORT]");
        this.sectionIndexes.Add(20);
        this.AddLine("Status             " + this.ColumnSeparator().ToString() + this.project.Options.Data[10]);
        // Always "No", whatever the project holds.
        this.AddLine("Summary            " + this.ColumnSeparator().ToString() + "No");
        this.AddLine("Page               " + this.ColumnSeparator().ToString() + "0");
        this.AddLine(string.Empty);
        // The times section copies indices 0x17 through 0x1f in order, one line per key, with no
        // checks.
        this.AddLine("[TIMES]");
        this.sectionIndexes.Add(0x15);
        this.AddLine("Duration           " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x17]);
        this.AddLine("Hydraulic Timestep " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x18]);
        this.AddLine("Quality Timestep   " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x19]);
        this.AddLine("Pattern Timestep   " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x1a]);
        this.AddLine("Pattern Start      " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x1b]);
        this.AddLine("Report Timestep    " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x1c]);
        this.AddLine("Report Start       " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x1d]);
        this.AddLine("Start ClockTime    " + this.ColumnSeparator().ToString() + this.project.Options.Data[30]);
        this.AddLine("Statistic          " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x1f]);
        this.AddLine(string.Empty);
    }

    /// <summary>
    /// One line per junction in list 0. Each line has the ID padded to 16 characters, the
    /// elevation, demand and pattern columns from FormatJunctionData, and the object's Comments
    /// text as the last field.
    /// </summary>
    private void WriteJunctions() {
        this.AddLine("[JUNCTIONS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Elev        " + this.ColumnSeparator().ToString() + "Demand      " + this.ColumnSeparator().ToString() + "Pattern         ");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----------------");
        // Records come out in the order the list's Values enumerate them. The same order is used
        // again in the later junction-based sections.
        foreach (TNode2 node2 in this.project.Lists[0].Values) {
            // For changed objects, CommitNotes runs before Comments is read into the line below.
            // Moving it after the line is built would change which comment text is written.
            if (node2.IsChanged) {
                node2.CommitNotes();
            }
            // The padded ID starts every record line in all the object sections. The tag, energy
            // and reaction lines pad the ID the same way, after a keyword.
            string line = SwmmInputWriter.PadField(0x10, node2.ID, 0, 0);
            // The value line.Length - 16 is how far the padded ID runs past its 16-character
            // column. It is 0 for an exact fit and, for example, 4 if the result is 20 characters
            // long. The helper takes it as its offset.
            line = line + this.ColumnSeparator().ToString() + FormatJunctionData(node2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + node2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(1);
    }

    /// <summary>
    /// Builds the three junction data columns: elevation (data[5]), demand (data[6]) and pattern
    /// (data[7]), each separated by the given character. The offset is the overrun carried in from
    /// the ID column.
    /// </summary>
    internal static string FormatJunctionData(string[] data, char separator, int offset = 0) {
        // The first column gets the incoming offset, so it can take account of how far the ID
        // already ran past its width.
        string columns = SwmmInputWriter.PadField(12, data[5], 0, offset);
        // Sets the column position expected after the first 12-wide field, shifted back by the
        // offset. With offset 0 it is 12, and with offset 4 it is 8.
        int position = 12 - offset;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[6], position, columns.Length);
        // The pattern column is padded to 16 with no position or length, so it does not depend on
        // the earlier columns.
        return (columns + separator.ToString() + SwmmInputWriter.PadField(0x10, data[7], 0, 0));
    }

    /// <summary>
    /// One line per reservoir in list 1, with the same ID, comment and CommitNotes handling as
    /// junctions. Only head and pattern columns are written.
    /// </summary>
    private void WriteReservoirs() {
        this.AddLine("[RESERVOIRS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Head        " + this.ColumnSeparator().ToString() + "Pattern         ");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----------------");
        foreach (TNode2 node2 in this.project.Lists[1].Values) {
            if (node2.IsChanged) {
                node2.CommitNotes();
            }
            string line = SwmmInputWriter.PadField(0x10, node2.ID, 0, 0);
            line = line + this.ColumnSeparator().ToString() + FormatReservoirData(node2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + node2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(2);
    }

    /// <summary>
    /// Builds the head (data[5]) and pattern (data[6]) columns of a reservoir. The pattern column
    /// gets position 12 - offset and the length built so far, the same way the junction demand
    /// column does.
    /// </summary>
    internal static string FormatReservoirData(string[] data, char separator, int offset = 0) {
        string columns = SwmmInputWriter.PadField(12, data[5], 0, offset);
        int position = 12 - offset;
        // The last column here is 16 wide, against 12 for the junction demand in the same
        // position, because it holds a pattern name.
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(0x10, data[6], position, columns.Length);
        return columns;
    }

    /// <summary>
    /// One line per tank in list 2. Before formatting, an empty value at index 10 is filled in, and
    /// the current version code is passed down so the Overflow column can appear.
    /// </summary>
    private void WriteTanks() {
        this.AddLine("[TANKS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Elevation   " + this.ColumnSeparator().ToString() + "InitLevel   " + this.ColumnSeparator().ToString() + "MinLevel    " + this.ColumnSeparator().ToString() + "MaxLevel    " + this.ColumnSeparator().ToString() + "Diameter    " + this.ColumnSeparator().ToString() + "MinVol      " + this.ColumnSeparator().ToString() + "VolCurve        " + this.ColumnSeparator().ToString() + "Overflow");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "--------");
        foreach (TNode2 node2 in this.project.Lists[2].Values) {
            if (node2.IsChanged) {
                node2.CommitNotes();
            }
            // Writes "0" back into the tank's own Data array when index 10 is null or empty. The
            // project stays changed after the export, not just the text.
            if (string.IsNullOrEmpty(node2.Data[10])) {
                node2.Data[10] = "0";
            }
            string line = SwmmInputWriter.PadField(0x10, node2.ID, 0, 0);
            // Passes the version code stored at the start of WriteNetworkSections. Calling this
            // writer before that method would test against the default of zero.
            line = line + this.ColumnSeparator().ToString() + FormatTankData(this.versionCode, node2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + node2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(3);
    }

    /// <summary>
    /// Builds six 12-wide numeric columns from data[5] to data[10], then the volume curve from
    /// data[11]. When data[0x13] is "Yes" and engineVersion is at least 20201.0, an Overflow field
    /// "Yes" is added at the end.
    /// </summary>
    internal static string FormatTankData(double engineVersion, string[] data, char separator, int offset = 0) {
        string columns = SwmmInputWriter.PadField(12, data[5], 0, offset);
        int position = 12 - offset;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[6], position, columns.Length);
        // Each step adds 13: the 12-wide column plus one separator character. With offset 0, the
        // expected starts are 12, 25, 38, 51 and 64.
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[7], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[8], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[9], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[10], position, columns.Length);
        // Both conditions are needed. A tank marked "Yes" under an older version code falls
        // through to the plain curve column and gets no Overflow field.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(data[0x13], "Yes") && (engineVersion >= 20201.0)) {
            // With no volume curve, "*" fills the curve field so that "Yes" remains the field
            // after it. Without it, the padding alone would leave Yes as the next token, read as
            // the curve.
            if (data[11].Trim().Length == 0) {
                columns = columns + separator.ToString() + "*               ";
            }
            else {
                columns = columns + separator.ToString() + SwmmInputWriter.PadField(0x10, data[11], 0, 0);
            }
            return (columns + separator.ToString() + "Yes");
        }
        // Without Overflow, the curve column is written even when data[11] is empty, padded to 16.
        return (columns + separator.ToString() + SwmmInputWriter.PadField(0x10, data[11], 0, 0));
    }

    /// <summary>
    /// One line per pipe in list 3. Each line has the ID, both end node IDs from the link, the data
    /// columns and the link's Comments text.
    /// </summary>
    private void WritePipes() {
        this.AddLine("[PIPES]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Node1           " + this.ColumnSeparator().ToString() + "Node2           " + this.ColumnSeparator().ToString() + "Length      " + this.ColumnSeparator().ToString() + "Diameter    " + this.ColumnSeparator().ToString() + "Roughness   " + this.ColumnSeparator().ToString() + "MinorLoss   " + this.ColumnSeparator().ToString() + "Status");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------");
        foreach (TLink2 link2 in this.project.Lists[3].Values) {
            if (link2.IsChanged) {
                link2.CommitNotes();
            }
            string line = SwmmInputWriter.PadField(0x10, link2.ID, 0, 0);
            line = line + this.ColumnSeparator().ToString() + FormatPipeData(link2.Node1, link2.Node2, link2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + link2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(4);
    }

    /// <summary>
    /// Builds both 16-wide node columns, four 12-wide numeric columns (data[5] to data[8]) and a
    /// 6-wide status from data[9]. Positions advance by 17 after a 16-wide field and by 13 after a
    /// 12-wide field.
    /// </summary>
    internal static string FormatPipeData(string node1, string node2, string[] data, char separator, int offset = 0) {
        string columns = SwmmInputWriter.PadField(0x10, node1, 0, offset);
        // After the first node column the expected position is 16 - offset. With offset 0, the
        // later starts are 33, 46, 59 and 72.
        int position = 0x10 - offset;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(0x10, node2, position, columns.Length);
        // 17 is the second 16-wide node column plus its separator.
        position += 17;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[5], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[6], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[7], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[8], position, columns.Length);
        // The status column is padded on its own and comes last, so the Comments text follows
        // right after it in WritePipes.
        return (columns + separator.ToString() + SwmmInputWriter.PadField(6, data[9], 0, 0));
    }

    /// <summary>
    /// One line per pump in list 4. After the two node columns, the rest of the line is
    /// keyword-and-value pairs rather than fixed columns.
    /// </summary>
    private void WritePumps() {
        this.AddLine("[PUMPS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Node1           " + this.ColumnSeparator().ToString() + "Node2           " + this.ColumnSeparator().ToString() + "Parameters");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "------------");
        foreach (TLink2 link2 in this.project.Lists[4].Values) {
            if (link2.IsChanged) {
                link2.CommitNotes();
            }
            string line = SwmmInputWriter.PadField(0x10, link2.ID, 0, 0);
            line = line + this.ColumnSeparator().ToString() + FormatPumpData(link2.Node1, link2.Node2, link2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + link2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(5);
    }

    /// <summary>
    /// Builds the node columns, then either "HEAD" with data[5] or, when that is null or empty,
    /// "POWER" with data[6]. After that come the optional "SPEED" (data[7]) and "PATTERN" (data[8])
    /// pairs. Exactly one of HEAD or POWER is always written.
    /// </summary>
    internal static string FormatPumpData(string node1, string node2, string[] data, char separator, int offset = 0) {
        string columns = SwmmInputWriter.PadField(0x10, node1, 0, offset);
        int position = 0x10 - offset;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(0x10, node2, position, columns.Length);
        // A non-empty head curve wins even if a power value is also stored. For example,
        // data[5]="C1" and data[6]="50" gives "HEAD C1" and the power is dropped.
        if (!string.IsNullOrEmpty(data[5])) {
            columns = columns + separator.ToString() + "HEAD " + data[5];
        }
        else {
            columns = columns + separator.ToString() + "POWER " + data[6];
        }
        // Empty speed or pattern values leave their keywords out completely, so the number of
        // fields on a pump line varies.
        if (!string.IsNullOrEmpty(data[7])) {
            columns = columns + separator.ToString() + "SPEED " + data[7];
        }
        if (!string.IsNullOrEmpty(data[8])) {
            columns = columns + separator.ToString() + "PATTERN " + data[8];
        }
        return columns;
    }

    /// <summary>
    /// One line per valve in list 5. The columns are diameter, type, setting and minor loss, and
    /// the setting comes through GetValveSetting.
    /// </summary>
    private void WriteValves() {
        this.AddLine("[VALVES]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Node1           " + this.ColumnSeparator().ToString() + "Node2           " + this.ColumnSeparator().ToString() + "Diameter    " + this.ColumnSeparator().ToString() + "Type" + this.ColumnSeparator().ToString() + "Setting     " + this.ColumnSeparator().ToString() + "MinorLoss   ");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString());
        foreach (TLink2 link2 in this.project.Lists[5].Values) {
            if (link2.IsChanged) {
                link2.CommitNotes();
            }
            string line = SwmmInputWriter.PadField(0x10, link2.ID, 0, 0);
            line = line + this.ColumnSeparator().ToString() + FormatValveData(link2.Node1, link2.Node2, link2.Data, this.ColumnSeparator(), line.Length - 0x10) + this.ColumnSeparator().ToString() + link2.Comments;
            this.AddLine(line);
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(6);
    }

    /// <summary>
    /// Builds the node columns, diameter (data[5]), a 4-wide type (data[6]), the setting chosen by
    /// GetValveSetting, and minor loss from data[9]. The positions follow the same running total as
    /// the other helpers.
    /// </summary>
    internal static string FormatValveData(string node1, string node2, string[] data, char separator, int offset = 0) {
        string columns = SwmmInputWriter.PadField(0x10, node1, 0, offset);
        int position = 0x10 - offset;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(0x10, node2, position, columns.Length);
        // 17 covers the second node column and separator. The later steps add 13 for the 12-wide
        // diameter and 5 for the 4-wide type.
        position += 17;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, data[5], position, columns.Length);
        position += 13;
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(4, data[6], position, columns.Length);
        // 5 is the 4-wide type column plus one separator, so with offset 0 the setting is expected
        // at 51 (16 + 17 + 13 + 5).
        position += 5;
        // The value written here can come from either of two indices, depending on the link data.
        columns = columns + separator.ToString() + SwmmInputWriter.PadField(12, GetValveSetting(data), position, columns.Length);
        return (columns + separator.ToString() + SwmmInputWriter.PadField(12, data[9], 0, 0));
    }

    /// <summary>
    /// Returns data[8] when TLink2.HasStatusKeyword reports true for this data array, and data[7]
    /// otherwise. The valve line gets a single setting column either way.
    /// </summary>
    private static string GetValveSetting(string[] data) {
        if (TLink2.HasStatusKeyword(data)) {
            return data[8];
        }
        return data[7];
    }

    /// <summary>
    /// Writes the demand section only for junctions with two or more demand entries. Junctions with
    /// zero or one entry rely on the demand and pattern already written in the junction section.
    /// </summary>
    private void WriteDemands() {
        this.AddLine("[DEMANDS]");
        this.AddLine(";Junction       " + this.ColumnSeparator().ToString() + "Demand      " + this.ColumnSeparator().ToString() + "Pattern         " + this.ColumnSeparator().ToString() + "Category");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------");
        foreach (TJunc junction in this.project.Lists[0].Values) {
            // A junction with exactly one demand entry is skipped here, so its single demand
            // appears only once in the file.
            if (junction.Demands.Count >= 2) {
                this.WriteJunctionDemands(junction);
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(9);
    }

    /// <summary>
    /// Writes one line per demand entry: the padded junction ID followed by that entry's own
    /// ToLineString output.
    /// </summary>
    private void WriteJunctionDemands(TJunc junction) {
        for (int i = 0; i < junction.Demands.Count; i++) {
            // Before the first entry is written, it is overwritten from the junction's Data[6] and
            // Data[7], the same demand and pattern values FormatJunctionData writes. This keeps
            // the first category in step with the junction line, and the change stays on the
            // junction's demand list after export.
            if (i == 0) {
                junction.Demands[i].Demand = junction.Data[6];
                junction.Demands[i].Pattern = junction.Data[7];
            }
            // Each entry formats its own columns using the same separator as the rest of the file.
            string line = SwmmInputWriter.PadField(0x10, junction.ID, 0, 0) + this.ColumnSeparator().ToString() + junction.Demands[i].ToLineString(this.ColumnSeparator());
            this.AddLine(line);
        }
    }

    /// <summary>
    /// Writes initial pump speed and closed pump status from list 4, then valve status from list 5.
    /// A pump can give up to two lines, one for speed and one for a closed status.
    /// </summary>
    private void WriteStatus() {
        TLink2 link;
        this.AddLine("[STATUS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Status/Setting");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------");
        foreach (TObject pumpObject in this.project.Lists[4].Values) {
            link = (TLink2) pumpObject;
            float speed = 0f;
            // A speed that parses and is not exactly 1 is written as stored. For example, "0.8"
            // gives a line and "1" gives none. A value that does not parse is skipped.
            if (AppHelpers.TryParseFloat(link.Data[7], out speed) && (speed != 1.0)) {
                string speedId = SwmmInputWriter.PadField(0x10, link.ID, 0, 0);
                this.AddLine(speedId + this.ColumnSeparator().ToString() + link.Data[7]);
            }
            // Only a stored "Closed" (case and surrounding spaces ignored) is written. Any other
            // pump status gives no line.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[9], "Closed")) {
                string statusId = SwmmInputWriter.PadField(0x10, link.ID, 0, 0);
                this.AddLine(statusId + this.ColumnSeparator().ToString() + link.Data[9]);
            }
        }
        foreach (TObject valveObject in this.project.Lists[5].Values) {
            link = (TLink2) valveObject;
            // Every valve whose index 10 is anything other than "None" gets a line with that
            // value, including an empty value, since "" is not "None".
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[10], "None")) {
                string valveId = SwmmInputWriter.PadField(0x10, link.ID, 0, 0);
                this.AddLine(valveId + this.ColumnSeparator().ToString() + link.Data[10]);
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x11);
    }

    /// <summary>
    /// Writes each pattern with at least one multiplier. It puts the pattern's comment on its own
    /// line, then the multipliers six per line, each line starting with the pattern ID.
    /// </summary>
    private void WritePatterns() {
        this.AddLine("[PATTERNS]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "Multipliers");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------");
        foreach (TPattern pattern in this.project.Lists[6].Values) {
            // Patterns with no multipliers are skipped completely, so neither the comment nor the
            // ID appears.
            if (pattern.Multipliers.Count != 0) {
                // The comment line is written even when pattern.Comment is empty, giving a bare
                // ";".
                this.AddLine(";" + pattern.Comment);
                string values = string.Empty;
                for (int i = 0; i < pattern.Multipliers.Count; i++) {
                    // When the index reaches a multiple of six, the six values collected so far
                    // are written out. For 14 multipliers, lines are written at i=6 and i=12, and
                    // the last two values are written after the loop, giving 6, 6 and 2 values.
                    if (((i > 0) && ((i % 6) == 0)) && !string.IsNullOrEmpty(values)) {
                        this.AddLine(SwmmInputWriter.PadField(0x10, pattern.ID, 0, 0) + this.ColumnSeparator().ToString() + values);
                        values = string.Empty;
                    }
                    // The first value on each line has no leading separator. Later values are each
                    // joined with one.
                    if (string.IsNullOrEmpty(values)) {
                        values = SwmmInputWriter.PadField(12, pattern.Multipliers[i], 0, 0);
                    }
                    else {
                        values = values + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(12, pattern.Multipliers[i], 0, 0);
                    }
                }
                // Writes any values left over. When the count is an exact multiple of six, this
                // line is still needed, because the last group is only flushed here.
                if (!string.IsNullOrEmpty(values)) {
                    this.AddLine(SwmmInputWriter.PadField(0x10, pattern.ID, 0, 0) + this.ColumnSeparator().ToString() + values);
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(14);
    }

    /// <summary>
    /// Writes each curve with data as one line per point. A comment line with the curve type and
    /// comment comes first.
    /// </summary>
    private void WriteCurves() {
        this.AddLine("[CURVES]");
        this.AddLine(";ID             " + this.ColumnSeparator().ToString() + "X-Value     " + this.ColumnSeparator().ToString() + "Y-Value");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------");
        foreach (TCurve curve in this.project.Lists[7].Values) {
            // Curves with a null or empty X list are skipped. The Y list is indexed by the same
            // counter and is assumed to be at least as long as the X list.
            if ((curve.Xdata != null) && (curve.Xdata.Count != 0)) {
                // The comment combines the curve type and comment text in the form "type:
                // comment".
                this.AddLine(";" + curve.CurveType + ": " + curve.Comment);
                for (int i = 0; i < curve.Xdata.Count; i++) {
                    // X is padded to 12 and Y is written unpadded as the last field, both using
                    // their default ToString.
                    this.AddLine(SwmmInputWriter.PadField(0x10, curve.ID, 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(12, curve.Xdata[i].ToString(), 0, 0) + this.ColumnSeparator().ToString() + curve.Ydata[i].ToString());
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(15);
    }

    /// <summary>
    /// Writes the simple-control and rule text lines exactly as stored. Each section is written,
    /// and its identifier recorded, only when its list is non-null and non-empty.
    /// </summary>
    private void WriteControls() {
        int index;
        // With no simple controls there is no header, no blank line and no entry in
        // sectionIndexes. Later code that walks sectionIndexes will simply not find this section.
        if ((this.project.SimpleControls != null) && (this.project.SimpleControls.Count > 0)) {
            this.AddLine("[CONTROLS]");
            for (index = 0; index < this.project.SimpleControls.Count; index++) {
                this.AddLine(this.project.SimpleControls[index]);
            }
            this.AddLine(string.Empty);
            this.sectionIndexes.Add(7);
        }
        // Rules are checked on their own, so a file can have rules without controls or controls
        // without rules.
        if ((this.project.ControlRules != null) && (this.project.ControlRules.Count > 0)) {
            this.AddLine("[RULES]");
            for (index = 0; index < this.project.ControlRules.Count; index++) {
                this.AddLine(this.project.ControlRules[index]);
            }
            this.AddLine(string.Empty);
            this.sectionIndexes.Add(8);
        }
    }

    /// <summary>
    /// Writes the global energy options, then up to three lines per pump in list 4 for efficiency,
    /// price and pattern. A pump value is written only when it passes the check for that line.
    /// </summary>
    private void WriteEnergy() {
        this.AddLine("[ENERGY]");
        this.AddLine("Global Efficiency  " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x20]);
        this.AddLine("Global Price       " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x21]);
        // A global pattern line is written only when index 0x22 is non-empty. Efficiency, price
        // and demand charge are always written.
        if (!string.IsNullOrEmpty(this.project.Options.Data[0x22])) {
            this.AddLine("Global Pattern     " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x22]);
        }
        this.AddLine("Demand Charge      " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x23]);
        foreach (TLink2 link2 in this.project.Lists[4].Values) {
            // An efficiency value at index 10 is written whenever it is non-empty.
            if (link2.Data[10].Length > 0) {
                this.AddLine("Pump " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + "Efficiency" + this.ColumnSeparator().ToString() + link2.Data[10]);
            }
            // A price is left out when it is empty or the exact string "0". A text such as "0.0"
            // does not match and is still written.
            if ((link2.Data[11].Length > 0) && (link2.Data[11] != "0")) {
                this.AddLine("Pump " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + "Price     " + this.ColumnSeparator().ToString() + link2.Data[11]);
            }
            if (link2.Data[12].Length > 0) {
                this.AddLine("Pump " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + "Pattern   " + this.ColumnSeparator().ToString() + link2.Data[12]);
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(11);
    }

    /// <summary>
    /// Writes one emitter line per junction whose coefficient at index 9 passes
    /// ProjectTextExporter.IsNonZeroValue. The coefficient is written exactly as stored.
    /// </summary>
    private void WriteEmitters() {
        this.AddLine("[EMITTERS]");
        this.AddLine(";Junction       " + this.ColumnSeparator().ToString() + "Coefficient");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------");
        foreach (TJunc junction in this.project.Lists[0].Values) {
            // Only junctions are checked. Reservoirs and tanks never appear in this section.
            if (ProjectTextExporter.IsNonZeroValue(junction.Data[9])) {
                this.AddLine(SwmmInputWriter.PadField(0x10, junction.ID, 0, 0) + this.ColumnSeparator().ToString() + junction.Data[9]);
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(12);
    }

    /// <summary>
    /// Writes initial quality for all three node lists in one section. The index of the quality
    /// value differs by list: 10 for junctions, 7 for reservoirs and 15 for tanks.
    /// </summary>
    private void WriteQuality() {
        this.AddLine("[QUALITY]");
        this.AddLine(";Node           " + this.ColumnSeparator().ToString() + "InitQual");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------");
        // The loop counter is both the list number (0 junctions, 1 reservoirs, 2 tanks) and the
        // key for the index switch below.
        for (int i = 0; i <= 2; i++) {
            int index;
            // The default branch covers list 0. For example, a tank's value is read from Data[15]
            // and a junction's from Data[10].
            switch (i) {
                case 1:
                    index = 7;
                    break;

                case 2:
                    index = 15;
                    break;

                default:
                    index = 10;
                    break;
            }
            foreach (TNode2 node2 in this.project.Lists[i].Values) {
                if (ProjectTextExporter.IsNonZeroValue(node2.Data[index])) {
                    this.AddLine(SwmmInputWriter.PadField(0x10, node2.ID, 0, 0) + this.ColumnSeparator().ToString() + node2.Data[index]);
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x10);
    }

    /// <summary>
    /// Writes quality sources for all three node lists. Each list has a base index: 11 for
    /// junctions, 8 for reservoirs and 16 for tanks. The strength is read from the base index, the
    /// pattern from base+1 and the type from base+2.
    /// </summary>
    private void WriteSources() {
        this.AddLine("[SOURCES]");
        this.AddLine(";Node           " + this.ColumnSeparator().ToString() + "Type        " + this.ColumnSeparator().ToString() + "Quality     " + this.ColumnSeparator().ToString() + "Pattern");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "------------" + this.ColumnSeparator().ToString() + "----------------");
        // Uses the same list-number loop as WriteQuality, but with different base indices.
        for (int i = 0; i <= 2; i++) {
            int index;
            switch (i) {
                case 1:
                    index = 8;
                    break;

                case 2:
                    index = 0x10;
                    break;

                default:
                    index = 11;
                    break;
            }
            foreach (TNode2 node2 in this.project.Lists[i].Values) {
                float strength;
                // A source is written only when its strength parses as a float greater than zero.
                // Zero, negative or text that does not parse gives no line.
                if (AppHelpers.TryParseFloat(node2.Data[index], out strength) && (strength > 0f)) {
                    // The fields are written as type, then strength, then pattern, which is not
                    // the order they are stored in. For a junction that means Data[13], then
                    // Data[11], then Data[12].
                    this.AddLine(SwmmInputWriter.PadField(0x10, node2.ID, 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(12, node2.Data[index + 2], 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(12, node2.Data[index], 0, 0) + this.ColumnSeparator().ToString() + node2.Data[index + 1]);
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(13);
    }

    /// <summary>
    /// Writes two sections, both with the header "[REACTIONS]". The first holds the global reaction
    /// options. The second holds per-pipe bulk and wall coefficients and per-tank coefficients.
    /// Only the first records a section identifier.
    /// </summary>
    private void WriteReactions() {
        this.AddLine("[REACTIONS]");
        // The same order value at index 0x11 is written for both bulk and tank. This is why
        // GetReactionOptionIndex maps both labels back to 0x11.
        if (!string.IsNullOrEmpty(this.project.Options.Data[0x11])) {
            this.AddLine("Order Bulk            " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x11]);
            this.AddLine("Order Tank            " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x11]);
        }
        // Only "ZERO" in any case gives a wall order of 0. Every other stored value, including
        // empty, is written as 1.
        if (this.project.Options.Data[0x12].ToUpper() == "ZERO") {
            this.AddLine("Order Wall            " + this.ColumnSeparator().ToString() + "0");
        }
        else {
            this.AddLine("Order Wall            " + this.ColumnSeparator().ToString() + "1");
        }
        this.AddLine("Global Bulk           " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x13]);
        this.AddLine("Global Wall           " + this.ColumnSeparator().ToString() + this.project.Options.Data[20]);
        this.AddLine("Limiting Potential    " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x15]);
        this.AddLine("Roughness Correlation " + this.ColumnSeparator().ToString() + this.project.Options.Data[0x16]);
        this.AddLine(string.Empty);
        // The identifier is recorded after the first block. The second block below adds nothing to
        // sectionIndexes.
        this.sectionIndexes.Add(0x12);
        // Starts the second block, which lists reaction values for individual pipes and tanks.
        this.AddLine("[REACTIONS]");
        this.AddLine(";Type    " + this.ColumnSeparator().ToString() + "Pipe/Tank       " + this.ColumnSeparator().ToString() + "Coefficient");
        this.AddLine(";--------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------");
        // Pipes from list 3 can give a Bulk line from Data[10] and a Wall line from Data[11]. Each
        // is checked on its own by HasReactionValue.
        foreach (TLink2 link2 in this.project.Lists[3].Values) {
            if (this.HasReactionValue(link2.Data[10])) {
                this.AddLine("Bulk     " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + link2.Data[10]);
            }
            if (this.HasReactionValue(link2.Data[11])) {
                this.AddLine("Wall     " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + link2.Data[11]);
            }
        }
        // Tanks from list 2 give a Tank line from Data[14] under the same check.
        foreach (TNode2 node2 in this.project.Lists[2].Values) {
            if (this.HasReactionValue(node2.Data[14])) {
                this.AddLine("Tank     " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, node2.ID, 0, 0) + this.ColumnSeparator().ToString() + node2.Data[14]);
            }
        }
        this.AddLine(string.Empty);
    }

    /// <summary>
    /// True when the value is non-empty and AppHelpers.ParseDoubleOrZero does not give -99.0. A
    /// stored "-99" is skipped like an empty value, while "0" is written.
    /// </summary>
    private bool HasReactionValue(string value) {
        return (!string.IsNullOrEmpty(value) && (AppHelpers.ParseDoubleOrZero(value) != -99.0));
    }

    /// <summary>
    /// Maps a reaction option line back to its Options.Data index. The prefixes are the labels
    /// WriteReactions writes, including their trailing spaces. Returns -1 for null, empty or
    /// unmatched lines.
    /// </summary>
    internal static int GetReactionOptionIndex(string line) {
        StringComparison invariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
        if (string.IsNullOrEmpty(line)) {
            return -1;
        }
        // A match needs the full padded label, compared with invariant culture and case ignored. A
        // line with the same key but fewer spaces before the value returns -1.
        if (line.StartsWith("Order Bulk            ", invariantCultureIgnoreCase)) {
            return 0x11;
        }
        // Bulk and tank order share index 0x11, the same value WriteReactions writes for both.
        if (line.StartsWith("Order Tank            ", invariantCultureIgnoreCase)) {
            return 0x11;
        }
        if (line.StartsWith("Order Wall            ", invariantCultureIgnoreCase)) {
            return 0x12;
        }
        if (line.StartsWith("Global Bulk           ", invariantCultureIgnoreCase)) {
            return 0x13;
        }
        if (line.StartsWith("Global Wall           ", invariantCultureIgnoreCase)) {
            return 20;
        }
        if (line.StartsWith("Limiting Potential    ", invariantCultureIgnoreCase)) {
            return 0x15;
        }
        if (line.StartsWith("Roughness Correlation ", invariantCultureIgnoreCase)) {
            return 0x16;
        }
        // Any other line, such as a per-pipe Bulk or Wall line from the second block, gives -1.
        return -1;
    }

    /// <summary>
    /// Writes a mixing line for each tank in list 2 whose model at Data[12] is not "MIXED". The
    /// line has the model padded to 12, followed by Data[13].
    /// </summary>
    private void WriteMixing() {
        this.AddLine("[MIXING]");
        this.AddLine(";Tank           " + this.ColumnSeparator().ToString() + "Model");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "------------");
        foreach (TNode2 node2 in this.project.Lists[2].Values) {
            // Tanks using "MIXED", in any case and with surrounding spaces ignored, are left out.
            // Any other value, including empty, is written.
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(node2.Data[12], "MIXED")) {
                this.AddLine(SwmmInputWriter.PadField(0x10, node2.ID, 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(12, node2.Data[12], 0, 0) + this.ColumnSeparator().ToString() + node2.Data[13]);
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x13);
    }

    /// <summary>
    /// Writes a NODE line for every node in lists 0–2 and a LINK line for every link in lists 3–5
    /// whose tag at Data[4] is non-empty.
    /// </summary>
    private void WriteTags() {
        int listIndex;
        this.AddLine("[TAGS]");
        // Node lists are handled first, so all NODE lines come before any LINK line.
        for (listIndex = 0; listIndex <= 2; listIndex++) {
            foreach (TNode2 node in this.project.Lists[listIndex].Values) {
                if (!string.IsNullOrEmpty(node.Data[4])) {
                    this.AddLine("NODE " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, node.ID, 0, 0) + this.ColumnSeparator().ToString() + node.Data[4]);
                }
            }
        }
        // Links use the same Data[4] position for their tag as nodes do.
        for (listIndex = 3; listIndex <= 5; listIndex++) {
            foreach (TLink2 link in this.project.Lists[listIndex].Values) {
                if (!string.IsNullOrEmpty(link.Data[4])) {
                    this.AddLine("LINK " + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, link.ID, 0, 0) + this.ColumnSeparator().ToString() + link.Data[4]);
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x1d);
    }

    /// <summary>
    /// Writes node coordinates and link vertices, then hands off to the base class for the labels
    /// and backdrop sections. The coordinate and vertex sections each record their own identifier.
    /// </summary>
    private void WriteCoordinates() {
        Vertex vertex;
        this.AddLine("[COORDINATES]");
        this.AddLine(";Node           " + this.ColumnSeparator().ToString() + "X-Coord         " + this.ColumnSeparator().ToString() + "Y-Coord");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------");
        for (int i = 0; i <= 2; i++) {
            // SyncNodePositions is called for each node group, passing the group's name from
            // ModelConstants.ObjectGroupNames and its list number, before that group's X and Y are
            // read.
            this.project.SyncNodePositions(ModelConstants.ObjectGroupNames[i], i);
            foreach (TNode2 node2 in this.project.Lists[i].Values) {
                // A node at exactly (0, 0) gets no coordinate line. Any other position, including
                // one with just one axis at zero, is written.
                if ((node2.X != 0.0) || (node2.Y != 0.0)) {
                    // Invariant culture fixes the decimal point as ".", whatever the machine's
                    // regional settings, so the file reads the same everywhere.
                    this.AddLine(SwmmInputWriter.PadField(0x10, node2.ID, 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, node2.X.ToString(CultureInfo.InvariantCulture), 0, 0) + this.ColumnSeparator().ToString() + node2.Y.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x18);
        this.AddLine("[VERTICES]");
        this.AddLine(";Link           " + this.ColumnSeparator().ToString() + "X-Coord         " + this.ColumnSeparator().ToString() + "Y-Coord");
        this.AddLine(";---------------" + this.ColumnSeparator().ToString() + "----------------" + this.ColumnSeparator().ToString() + "----------------");
        // The node index map is built once and shared by the three SyncLinkVertices calls below,
        // one for each link list.
        Dictionary<string, int> nodeIndexes = this.project.GetNodeIndexMap(false);
        for (int j = 3; j <= 5; j++) {
            // SyncLinkVertices runs for each link group before its vertex counts and positions are
            // read.
            this.project.SyncLinkVertices(ModelConstants.ObjectGroupNames[j], j, nodeIndexes);
            foreach (TLink2 link2 in this.project.Lists[j].Values) {
                // One line per vertex, in index order. Links with no vertices give no lines.
                for (int k = 0; k < link2.VCount; k++) {
                    vertex = link2.GetVertex(k);
                    this.AddLine(SwmmInputWriter.PadField(0x10, link2.ID, 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(0x10, vertex.X.ToString(CultureInfo.InvariantCulture), 0, 0) + this.ColumnSeparator().ToString() + vertex.Y.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        this.AddLine(string.Empty);
        this.sectionIndexes.Add(0x19);
        // Labels and backdrop come from the base class and get their section identifiers passed
        // in, so they are written last, after the vertices.
        this.WriteLabelsSection(0x1a);
        this.WriteBackdropSection(0x1b);
    }
}
