/*
 * Reads, writes and describes low-impact-development (LID) controls and their per-subcatchment
 * usage for a SWMM-style project. The parsers turn tokenized input lines into TLID and TLIDUnit
 * objects stored in the project's lists. The writers emit those same objects as the [LID_CONTROLS]
 * and [LID_USAGE] sections, choosing layers and trailing columns by process type and by the
 * writer's version number. LoadTimeSeriesFile reads a tab-separated LID report file into a
 * FileType's series, using ReadTitle, ReadHeaders and BuildTimes in that order. TLID also builds
 * the attribute label list that UI grids show for a process type, and keeps that list in static
 * fields shared by all instances.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using TatukGIS.NDK;
using System.Windows.Forms;
using System.Drawing;

using PCSWMM;
using PCSWMM.Scripts;

internal class LidSection
{
    internal const string LidKeyword = "LID";

    internal const int UnitNameIndex = 1;
    internal const int UnitKindIndex = 0;

    internal const int SurfaceIndex = 1;
    internal const int PavementIndex = 2;
    internal const int SoilIndex = 3;
    internal const int StorageIndex = 4;
    internal const int DrainIndex = 5;
    internal const int DrainMatIndex = 6;
    internal const int DownspoutIndex = 7;

    internal const int PavementFieldIndex0 = 0;
    internal const int PavementFieldIndex1 = 1;
    internal const int PavementFieldIndex2 = 2;
    internal const int PavementFieldIndex3 = 3;
    internal const int PavementFieldIndex4 = 4;
    internal const int PavementFieldIndex5 = 5;
    internal const int PavementFieldIndex6 = 6;

    internal const int StorageFieldIndex0 = 0;
    internal const int StorageFieldIndex1 = 1;
    internal const int StorageFieldIndex2 = 2;
    internal const int StorageFieldIndex3 = 3;
    internal const int StorageFieldIndex4 = 4;
    internal const int StorageFieldIndex5 = 5;
    internal const int StorageFieldIndex6 = 6;
    internal const int StorageFieldIndex7 = 7;
    internal const int UnitDataIndex8 = 8;
    internal const int UnitDataIndex9 = 9;
    internal const int UnitFieldCount = 10;

    /// <summary>
    /// Lazily filled by the Names getter and, with labelsCache, reset to null by ClearCaches so the
    /// next read fetches the strings from the localizer again.
    /// </summary>
    private static string[] namesCache;
    /// <summary>
    /// Ten entries, one per TLIDUnit.Data slot (UnitFieldCount); TLIDUnit's constructor copies them
    /// as each new unit's starting values.
    /// </summary>
    internal static readonly string[] UnitDefaultValues;
    private static string[] labelsCache;
    internal static readonly string[] ProcessCodes;
    internal static readonly string[] LayerKeywords;
    internal static readonly string[] SurfaceDefaults;

    internal const int Choice0 = 0;
    internal const int Choice1 = 1;
    internal const int Choice2 = 2;
    internal const int Choice3 = 3;
    internal const int Choice4 = 4;
    internal static readonly string[] PavementDefaults;

    internal const int Mode0 = 0;
    internal const int Mode1 = 1;
    internal const int Mode2 = 2;
    internal const int Mode3 = 3;
    internal const int Mode4 = 4;
    internal const int Mode5 = 5;
    internal const int Mode6 = 6;
    internal static readonly string[] SoilDefaults;

    internal const int Option0 = 0;
    internal const int Option1 = 1;
    internal const int Option2 = 2;
    internal const int Option3 = 3;
    internal const int Option4 = 4;
    internal const int Option5 = 5;
    internal const int Option6 = 6;
    internal static readonly string[] StorageDefaults;

    internal const int Level0 = 0;
    internal const int Level1 = 1;
    internal const int Level2 = 2;
    internal const int Level3 = 3;
    internal const int Level4 = 4;
    internal static readonly string[] DrainDefaults;

    internal const int Column0 = 0;
    internal const int Column1 = 1;
    internal const int Column2 = 2;
    internal const int Column3 = 3;
    internal const int Column4 = 4;
    internal const int Column5 = 5;
    internal const int Column6 = 6;
    internal static readonly string[] DrainMatDefaults;

    internal const int Tier0 = 0;
    internal const int Tier1 = 1;
    internal const int Tier2 = 2;

    static LidSection()
    {
        UnitDefaultValues = new string[] { "1", "0", "0", "0", "0", "0", "0", "", "", "" };
        // The position of each code is the ProcessType value: TryParseProcessType stores the
        // matching index, and WriteLidControls writes ProcessCodes[ProcessType]. So BC is 0, IT is
        // 1, PP is 2, RB is 3, VS is 4, RG is 5, GR is 6 and RD is 7, matching the switches in
        // TLID.
        ProcessCodes = new string[] { "BC", "IT", "PP", "RB", "VS", "RG", "GR", "RD" };
        // The order must match the switch cases in ParseLidLine, which dispatch on the index that
        // this keyword table yields.
        LayerKeywords = new string[] { "SURFACE", "PAVEMENT", "SOIL", "STORAGE", "DRAIN", "DRAINMAT", "REMOVALS" };
        // Each defaults array also fixes the length of the matching TLID layer array, and the
        // parsers and FormatLayer loop over these lengths.
        SurfaceDefaults = new string[] { "0.0", "0.0", "0.1", "1.0", "5" };
        PavementDefaults = new string[] { "0", "0.15", "0", "100", "0", "0", "0" };
        SoilDefaults = new string[] { "0", "0.5", "0.2", "0.1", "0.5", "10.0", "3.5" };
        // Index 4 holds the YES/NO flag that TLID.Covered reads and writes.
        StorageDefaults = new string[] { "0", "0.75", "0.5", "0", "NO" };
        DrainDefaults = new string[] { "0", "0.5", "6", "6", "0", "0", "" };
        DrainMatDefaults = new string[] { "3", "0.5", "0.1" };
        // Starts both caches empty so the first read of Names or Labels builds them.
        ClearCaches();
    }

    /// <summary>
    /// Drops the cached localized names and labels so that the next read of Names or Labels
    /// rebuilds them from Localizer2.
    /// </summary>
    public static void ClearCaches()
    {
        labelsCache = null;
        namesCache = null;
    }

    /// <summary>
    /// Builds the nine localized names on first use and returns the same array after that, until
    /// ClearCaches is called.
    /// </summary>
    internal static string[] Names
    {
        get
        {
            if (namesCache == null)
            {
                namesCache = new string[]
                    {
                        Localizer2.GetLocalizedName("4115"),
                        Localizer2.GetLocalizedName("4120"),
                        Localizer2.GetLocalizedName("1159"),
                        Localizer2.GetLocalizedName("4118"),
                        Localizer2.GetLocalizedName("4117"),
                        Localizer2.GetLocalizedName("9851"),
                        Localizer2.GetLocalizedName("4121"),
                        Localizer2.GetLocalizedName("4128"),
                        Localizer2.GetLocalizedName("8898")
                    };
                // For Chinese, the first entry comes from a different localized string with its
                // last character removed. A string of one character or fewer is used as it is.
                if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                {
                    string name = Localizer2.GetLocalizedString("1029");
                    if (name.Length > 1)
                    {
                        name = name.Substring(0, name.Length - 1);
                    }
                    namesCache[0] = name;
                }
            }
            return namesCache;
        }
    }

    /// <summary>
    /// Eight localized labels, built once and cached in the same way as Names.
    /// </summary>
    internal static string[] Labels
    {
        get
        {
            if (labelsCache == null)
            {
                labelsCache = new string[]
                    {
                        Localizer2.GetLocalizedString("2777"),
                        Localizer2.GetLocalizedString("2778"),
                        Localizer2.GetLocalizedString("2779"),
                        Localizer2.GetLocalizedString("2780"),
                        Localizer2.GetLocalizedString("2781"),
                        Localizer2.GetLocalizedString("4361"),
                        Localizer2.GetLocalizedString("4431"),
                        Localizer2.GetLocalizedString("8899")
                    };
            }
            return labelsCache;
        }
    }

    #region Input Parsing

    /// <summary>
    /// Handles one [LID_CONTROLS] line that is already split into tokens. Two tokens define a new
    /// LID with its process code. A longer line adds layer values to an LID that already exists,
    /// picking the parser from the keyword in tokens[1]. It returns 0 on success, or the code from
    /// reader.AddError.
    /// </summary>
    public static int ParseLidLine(List<string> tokens, int count, ProjectInputReader reader)
    {
        int err = 0;
        // Fewer than two tokens cannot hold an ID and a code, so the line is reported with error
        // 1.
        if (count < 2)
        {
            err = reader.AddError(1, string.Empty);
        }
        else if (count == 2)
        {
            // The new TLID starts with the default layer values. An unknown process code returns
            // error 2 before anything is added to the project.
            TLID lid = new TLID(tokens[0]);
            if (!lid.TryParseProcessType(tokens[1]))
            {
                return reader.AddError(2, tokens[1]);
            }
            try
            {
                // If Add throws, for example on an ID that is already listed, error 13 is
                // recorded. Its return value is not assigned to err, so this path returns 0.
                reader.Project().Lists[(int)ObjectType.LID].Add(tokens[0], lid);
            }
            catch
            {
                reader.AddError(13, lid.ID);
            }
        }
        else
        {
            // A layer line for an ID that has not been defined by an earlier two-token line gives
            // error 14.
            if (!reader.Project().Lists[(int)ObjectType.LID].ContainsKey(tokens[0]))
            {
                return reader.AddError(14, tokens[0]);
            }
            TObject lidObject;
            reader.Project().Lists[(int)ObjectType.LID].TryGetValue(tokens[0], out lidObject);
            TLID lid = (TLID)lidObject;

            // The keyword is compared in upper case, so "surface" and "SURFACE" both pick index 0.
            // A negative index means no keyword matched.
            int layer = SwmmInputWriter.IndexOfOption(LayerKeywords, tokens[1].ToUpper());
            if (layer < 0)
            {
                return reader.AddError(2, tokens[1]);
            }

            switch (layer)
            {
                case 0:
                    err = ParseSurface(tokens, count, lid, reader);
                    break;
                case 1:
                    err = ParsePavement(tokens, count, lid, reader);
                    break;
                case 2:
                    err = ParseSoil(tokens, count, lid, reader);
                    break;
                case 3:
                    err = ParseStorage(tokens, count, lid, reader);
                    break;
                case 4:
                    err = ParseDrain(tokens, count, lid, reader);
                    break;
                case 5:
                    err = ParseDrainMat(tokens, count, lid, reader);
                    break;
                case 6:
                    err = ParseRemovals(tokens, count, lid, reader);
                    break;
                default:
                    err = reader.AddError(2, tokens[1]);
                    break;
            }
        }
        return err;
    }

    /// <summary>
    /// Reads pollutant/value pairs that start at tokens[2] into DrainRemovals. With count 6 the
    /// loop takes tokens 2–3 and then 4–5, and stops at i = 6. An unpaired last token is ignored.
    /// </summary>
    private static int ParseRemovals(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        for (int i = 2; count > i + 1; i += 2)
        {
            string token = tokens[i + 1];
            float value;
            // A value that cannot be parsed stops the loop with error 8. Pairs read before it stay
            // in DrainRemovals.
            if (!AppHelpers.TryParseFloat(token, out value))
            {
                return reader.AddError(8, token);
            }
            // DrainRemovals compares keys without regard to case. A pollutant named twice on one
            // line, even in a different case, makes Add throw.
            lid.DrainRemovals.Add(tokens[i], value);
        }
        return 0;
    }

    /// <summary>
    /// Needs all five surface values after the ID and keyword (count ≥ 7). A shorter line records
    /// error 1 and leaves the layer unchanged.
    /// </summary>
    private static int ParseSurface(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        if (count - 2 < SurfaceDefaults.Length)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            for (int i = 0; i < SurfaceDefaults.Length; i++)
            {
                lid.SurfaceLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Needs at least one pavement value (count ≥ 3). Only the values given are copied, so trailing
    /// entries keep their earlier or default values.
    /// </summary>
    private static int ParsePavement(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        if (count < 3)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            // Caps the copy at seven values. For example, count 7 copies tokens 2–6 into
            // PavementLayer[0..4].
            int stop = Math.Min(PavementDefaults.Length, count - 2);
            for (int i = 0; i < stop; i++)
            {
                lid.PavementLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Needs all seven soil values (count ≥ 9). Fewer records error 1 and copies nothing.
    /// </summary>
    private static int ParseSoil(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        if (count - 2 < SoilDefaults.Length)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            for (int i = 0; i < SoilDefaults.Length; i++)
            {
                lid.SoilLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Needs at least four storage values (count ≥ 6), and takes a fifth, the covered flag, when it
    /// is present.
    /// </summary>
    private static int ParseStorage(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        if (count < 6)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            // last is the highest index to copy. With count 6 it is 3, so four values are copied.
            // With count 7 or more it is capped at 4, so five values are copied and
            // StorageLayer[4] is overwritten.
            int last = Math.Min(count - 3, 4);
            for (int i = 0; i <= last; i++)
            {
                lid.StorageLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Needs at least three drain values, and copies up to the seven slots of DrainLayer. Missing
    /// trailing values keep their previous contents.
    /// </summary>
    private static int ParseDrain(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        // stop is the number of values to copy. For example, count 5 gives 3 and count 12 gives 7.
        int stop = Math.Min(count - 2, DrainDefaults.Length);
        if (stop < 3)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            for (int i = 0; i < stop; i++)
            {
                lid.DrainLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Needs all three drain-mat values (count ≥ 5).
    /// </summary>
    private static int ParseDrainMat(List<string> tokens, int count, TLID lid, ProjectInputReader reader)
    {
        int err = 0;
        if (count - 2 < DrainMatDefaults.Length)
        {
            err = reader.AddError(1, string.Empty);
        }
        else
        {
            for (int i = 0; i < DrainMatDefaults.Length; i++)
            {
                lid.DrainMatLayer[i] = tokens[i + 2];
            }
        }
        return err;
    }

    /// <summary>
    /// Builds one TLIDUnit from a [LID_USAGE] line and appends it to sub.LIDs. tokens[1] is the LID
    /// ID. Tokens 2–6 fill Data[0..4] and token 7 fills Data[6]. The optional tokens 8, 9 and 10
    /// fill the report-file slots 7/8, Data[9] and Data[5]. Lines with fewer than eight tokens give
    /// error 1.
    /// </summary>
    public static int ParseLidUnit(TSubcatch sub, List<string> tokens, int count, ProjectInputReader reader)
    {
        if (count < 8)
        {
            return reader.AddError(1, string.Empty);
        }

        TLIDUnit unit = new TLIDUnit(tokens[1], sub);
        for (int i = 0; i < 5; i++)
        {
            unit.Data[i] = tokens[i + 2];
        }
        // Data[5] is skipped here because it takes tokens[10]. FormatUnitData writes Data[6] as
        // the sixth column, which keeps the output order the same as the input order.
        unit.Data[6] = tokens[7];

        if (count >= 9)
        {
            // "*" means no report file. A token of 260 characters or more is stored whole in
            // Data[7] with an empty directory. Any other token is split by SetFileName into a file
            // name and a directory.
            if (tokens[8] == "*")
            {
                unit.Data[7] = string.Empty;
            }
            else if (tokens[8].Length >= 260)
            {
                unit.Data[7] = tokens[8];
                unit.Data[8] = string.Empty;
            }
            else
            {
                // A bare file name with no directory takes the directory of the input file being
                // read.
                unit.SetFileName(tokens[8], reader.inputFilePath);
            }
        }

        // UnitFieldCount (10) works here as a token count, so tokens[9] exists. "*" leaves Data[9]
        // at its empty default.
        if (count >= UnitFieldCount && tokens[9] != "*")
        {
            unit.Data[9] = tokens[9];
        }

        // Data[5] is reset to "0" and replaced only when an eleventh token other than "*" is
        // present.
        unit.Data[5] = "0";
        if (count >= 11 && tokens[UnitFieldCount] != "*")
        {
            unit.Data[5] = tokens[UnitFieldCount];
        }

        sub.LIDs.Add(unit);
        return 0;
    }
    #endregion

    #region Input Writing

    /// <summary>
    /// Writes the [LID_CONTROLS] section: one header line with the process code for each LID, then
    /// only the layer lines its ProcessType uses, then any pollutant removals. A blank line
    /// separates LIDs. With no LIDs in the project nothing is written, not even the section header.
    /// </summary>
    public static void WriteLidControls(SwmmInputWriter writer)
    {
        if (writer.project.Lists[(int)ObjectType.LID].Count == 0)
        {
            return;
        }

        // Removal lines are written only when the version number is at least 51013 and the project
        // has at least one pollutant.
        bool writeRemovals = writer.swmmVersionNumber >= 51013d && writer.project.Lists[(int)ObjectType.Pollutant].Count > 0;
        char separator = writer.ColumnSeparator();
        string sep = separator.ToString();

        writer.AddLine("");
        writer.AddLine("[LID_CONTROLS]");
        writer.WriteDiagnosticsStart();

        // previous only tells the loop whether an LID has already been written, so the blank
        // separator goes between LIDs and not before the first.
        TLID previous = null;
        foreach (TObject obj in writer.project.Lists[(int)ObjectType.LID].Values)
        {
            if (previous != null)
            {
                writer.AddLine("");
            }
            TLID lid = (TLID)obj;
            previous = lid;

            // Every line of this LID starts with the ID padded to 16 and a separator. Each layer
            // keyword is then padded to ten characters.
            string prefix = SwmmInputWriter.PadField(16, lid.ID, 0, 0) + sep;
            string line = prefix + ProcessCodes[lid.ProcessType];
            writer.AddLine(line);

            // Every type except the rain barrel has a surface layer
            if (lid.ProcessType != 3)
            {
                line = prefix + "SURFACE   ";
                // line.Length - 27 is how far the heading runs past 27 characters. FormatLayer
                // gets it as the offset for the first value, so the columns stay aligned when the
                // ID is long.
                line = line + sep + FormatLayer(lid.SurfaceLayer, separator, line.Length - 27, 0);
                writer.AddLine(line);
            }

            // Permeable pavement
            if (lid.ProcessType == 2)
            {
                // PavementLayer has seven entries. Below version 51013 the last two are omitted,
                // so only values 0–4 are written.
                int omit = writer.swmmVersionNumber >= 51013d ? 0 : 2;
                line = prefix + "PAVEMENT  ";
                line = line + sep + FormatLayer(lid.PavementLayer, separator, line.Length - 27, omit);
                writer.AddLine(line);

                // The soil line of a permeable pavement is written only when its first soil value
                // parses to more than zero.
                if (AppHelpers.ParseDoubleOrZero(lid.SoilLayer[0]) > 0d)
                {
                    line = prefix + "SOIL      ";
                    line = line + sep + FormatLayer(lid.SoilLayer, separator, line.Length - 27, 0);
                    writer.AddLine(line);
                }
            }

            // Bio-retention cell, rain garden and green roof
            if (lid.ProcessType == 0 || lid.ProcessType == 5 || lid.ProcessType == 6)
            {
                line = prefix + "SOIL      ";
                line = line + sep + FormatLayer(lid.SoilLayer, separator, line.Length - 27, 0);
                writer.AddLine(line);
            }

            // Storage and drain lines are skipped for swales (4) and green roofs (6). Rooftop
            // disconnection (7) gets a drain line and no storage. Rain garden (5) gets storage and
            // no drain. Every other type gets both.
            if (lid.ProcessType != 4 && lid.ProcessType != 6)
            {
                if (lid.ProcessType != 7)
                {
                    line = prefix + "STORAGE   ";
                    line = line + sep + FormatLayer(lid.StorageLayer, separator, line.Length - 27, 0);
                    writer.AddLine(line);
                }
                if (lid.ProcessType != 5)
                {
                    line = prefix + "DRAIN     ";
                    line = line + sep + FormatLayer(lid.DrainLayer, separator, line.Length - 27, 0);
                    writer.AddLine(line);
                }
            }

            // Green roof
            if (lid.ProcessType == 6)
            {
                line = prefix + "DRAINMAT  ";
                line = line + sep + FormatLayer(lid.DrainMatLayer, separator, line.Length - 27, 0);
                writer.AddLine(line);
            }

            // Removals are packed four pollutant/value pairs per REMOVALS line. Six pairs, for
            // example, give one line of four and one of two.
            if (writeRemovals && lid.DrainRemovals.Count > 0)
            {
                int onLine = 0;
                foreach (KeyValuePair<string, float> kvp in lid.DrainRemovals)
                {
                    if (onLine == 0)
                    {
                        line = prefix + "REMOVALS  ";
                    }
                    line = line + sep + SwmmInputWriter.PadField(UnitFieldCount, kvp.Key, 0, 0)
                        + sep + SwmmInputWriter.PadField(UnitFieldCount, kvp.Value.ToString(CultureInfo.InvariantCulture), 0, 0);
                    onLine++;
                    if (onLine == 4)
                    {
                        writer.AddLine(line);
                        onLine = 0;
                    }
                }
                // Writes the partly filled last line. If the count is an exact multiple of four,
                // that line was already written inside the loop.
                if (onLine > 0)
                {
                    writer.AddLine(line);
                }
            }
        }
    }

    /// <summary>
    /// Joins a layer's values with the separator. Each value is padded to a field of ten. position
    /// tracks the running column, so PadField can make up for earlier fields that ran long. The
    /// last omit values are left out.
    /// </summary>
    internal static string FormatLayer(string[] values, char separator, int offset, int omit = 0)
    {
        string line = SwmmInputWriter.PadField(UnitFieldCount, values[0], 0, offset);
        // The first field starts offset characters late, so the next column starts at 10 - offset.
        // Each later field then moves it by 11: ten for the field and one for the separator.
        int position = UnitFieldCount - offset;
        for (int i = 1; i < values.Length - omit; i++)
        {
            line = line + separator + SwmmInputWriter.PadField(UnitFieldCount, values[i], position, line.Length);
            position += 11;
        }
        return line;
    }

    /// <summary>
    /// Writes the [LID_USAGE] section: one line for each LID unit of each subcatchment. The line
    /// holds the subcatchment ID, the unit ID, the six numeric fields, an optional quoted report
    /// path, and trailing columns that depend on the version. Nothing is written if the project has
    /// no subcatchments or no LIDs.
    /// </summary>
    public static void WriteLidUsage(SwmmInputWriter writer)
    {
        if (writer.project.Lists[(int)ObjectType.Subcatch].Count == 0 || writer.project.Lists[(int)ObjectType.LID].Count == 0)
        {
            return;
        }

        char separator = writer.ColumnSeparator();
        string sep = separator.ToString();

        writer.AddLine("");
        writer.AddLine("[LID_USAGE]");
        writer.WriteDiagnosticsEnd();

        foreach (TSubcatch sub in writer.project.Lists[(int)ObjectType.Subcatch].Values)
        {
            for (int i = 0; i < sub.LIDs.Count; i++)
            {
                TLIDUnit unit = sub.LIDs[i];
                string line = SwmmInputWriter.PadField(16, sub.ID, 0, 0) + sep + SwmmInputWriter.PadField(16, unit.ID, 0, 0);
                // Both IDs are padded to 16 and joined by a separator, so 33 is the width of the
                // heading when neither ID runs long. The overrun is passed on as the offset.
                line = line + sep + FormatUnitData(unit.Data, separator, line.Length - 33);

                // The subcatchment ID and writer.title go into BuildOutputPath. When the title is
                // not empty, the file name that is written becomes "<subcatchment> <unit><ext>".
                // Note that BuildOutputPath can also append a backslash to unit.Data[8].
                string reportPath = unit.BuildOutputPath(writer.title, sub.ID);
                if (!string.IsNullOrEmpty(reportPath))
                {
                    line = line + sep + "\"" + SwmmInputWriter.PadField(22, reportPath, 0, 0) + "\"";
                }

                if (writer.swmmVersionNumber >= 51009d)
                {
                    // At version 51013 or later, an empty Data[9] is stored back into the unit as
                    // "*". The unit keeps this change after writing ends.
                    if (writer.swmmVersionNumber >= 51013d && string.IsNullOrEmpty(unit.Data[9]))
                    {
                        unit.Data[9] = "*";
                    }
                    if (!string.IsNullOrEmpty(unit.Data[9]))
                    {
                        // A "*" placeholder fills the report-file column when there is no path, so
                        // that Data[9] still lands in its own column.
                        if (string.IsNullOrEmpty(reportPath))
                        {
                            line = line + sep + SwmmInputWriter.PadField(24, "*", 0, 0);
                        }
                        line = line + sep + SwmmInputWriter.PadField(16, unit.Data[9], 0, 0);
                    }
                    // At version 51013 or later, Data[5] is written last. ParseLidUnit reads it
                    // back from tokens[10].
                    if (writer.swmmVersionNumber >= 51013d)
                    {
                        line = line + sep + unit.Data[5];
                    }
                }
                writer.AddLine(line);
            }
        }
    }

    /// <summary>
    /// Writes Data[0] in a field of seven, then Data[1..4] and Data[6] in fields of ten. Data[5] is
    /// not written here. The same running-position scheme as FormatLayer keeps columns aligned
    /// after a long value.
    /// </summary>
    internal static string FormatUnitData(string[] values, char separator, int offset = 0)
    {
        string line = SwmmInputWriter.PadField(7, values[0], 0, offset);
        int position = 7 - offset;
        for (int i = 1; i < 5; i++)
        {
            line = line + separator + SwmmInputWriter.PadField(UnitFieldCount, values[i], position, line.Length);
            position += 11;
        }
        // Data[6] follows Data[4] directly, matching the token order that ParseLidUnit reads.
        line = line + separator + SwmmInputWriter.PadField(UnitFieldCount, values[6], position, line.Length);
        return line;
    }
    #endregion

    /// <summary>
    /// For each subcatchment that has at least one LID unit, calls UpdateLidFields. layer is only
    /// checked for null and is not used after that. Any exception is shown in an error dialog and
    /// not rethrown.
    /// </summary>
    public static void ClearSubcatchLids(TGIS_LayerVector layer, FormMain formMain)
    {
        if (layer == null || formMain == null)
        {
            return;
        }
        try
        {
            foreach (TSubcatch sub in formMain.GetProject().Lists[(int)ObjectType.Subcatch].Values)
            {
                if (sub.LIDs.Count > 0)
                {
                    sub.UpdateLidFields();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    #region Report File Loading

    /// <summary>
    /// Loads a tab-separated LID report file into fileType. It reads the title, then the headers,
    /// then the data rows. It registers one function per named column under the subcatchment, with
    /// the LID as its location, and fills each function's first location with times and values. It
    /// returns false on bad headers, bad dates or any exception, which is shown in a dialog. It
    /// returns true, without loading data, when there are fewer than two data rows.
    /// </summary>
    public static bool LoadTimeSeriesFile(string path, FileType fileType)
    {
        FileStream stream = null;
        StreamReader reader = null;
        char[] separators = new char[] { '\t' };
        try
        {
            bool inHours;
            // The start time and the hour/minute choice come from the main form before the file is
            // opened. They are only used when the rows hold elapsed time and not dates.
            DateTime start = GetStartTime(out inHours);

            stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            reader = new StreamReader(stream, AppHelpers.DefaultEncoding());

            string lidName;
            string subcatchName;
            // ReadTitle and ReadHeaders must run in this order, because each one takes a fixed
            // number of lines from the reader: five for the title and three for the headers.
            ReadTitle(reader, out lidName, out subcatchName);

            string[] names;
            string[] units;
            bool hasDate;
            if (!ReadHeaders(reader, out names, out units, out hasDate))
            {
                return false;
            }

            // With a date, the first two unit entries describe the date/time columns, so the unit
            // for names[i] is at i + 2. With elapsed time it is at i + 1.
            int firstValue = hasDate ? 2 : 1;
            for (int i = 0; i < names.Length; i++)
            {
                fileType.GetOrAddFunction(subcatchName, names[i], units[i + firstValue]).GetOrAddLocation(lidName);
            }

            // There is one column per unit entry. A date column is kept as text for BuildTimes,
            // and every other column is a float, which the DataTable converts from the split text.
            DataTable table = new DataTable();
            for (int i = 0; i < units.Length; i++)
            {
                if (hasDate && i == 0)
                {
                    table.Columns.Add("col" + i.ToString(), typeof(string));
                }
                else
                {
                    table.Columns.Add("col" + i.ToString(), typeof(float));
                }
            }

            // The first line read after the headers is thrown away, and data rows start with the
            // following line.
            string line = reader.ReadLine();
            line = reader.ReadLine();
            while (line != null)
            {
                line = line.Trim();
                string[] items = line.Split(separators);
                // Rows whose field count differs from the column count are skipped without notice.
                // A field that cannot be converted to float throws, and the whole load fails in
                // the catch.
                if (items.Length == table.Columns.Count)
                {
                    table.Rows.Add(items);
                }
                line = reader.ReadLine();
            }

            if (table.Rows.Count > 1)
            {
                List<DateTime> times = new List<DateTime>();
                if (!BuildTimes(times, table, start, hasDate, inHours))
                {
                    return false;
                }

                DateTime[] timeArray = times.ToArray();
                // Every function in fileType.Fns gets data, each taking column firstValue + i. The
                // code assumes Fns lines up with the column order registered above.
                for (int i = 0; i < fileType.Fns.Count; i++)
                {
                    TimeSeriesType series = fileType.Fns[i].Locations[0];
                    series.ResizeData(table.Rows.Count);
                    Array.Copy(timeArray, series.Time, times.Count);
                    for (int row = 0; row < table.Rows.Count; row++)
                    {
                        series.Value[row] = AppHelpers.ToFloatOrZero(table.Rows[row].ItemArray[firstValue + i]);
                    }
                    series.IsLoaded = true;
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            // Closing the reader also closes the stream it wraps, so the stream is closed directly
            // only when the reader was never created. The cursor is reset on every exit path.
            if (reader != null)
            {
                reader.Close();
            }
            else if (stream != null)
            {
                stream.Close();
            }
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Fills times with one DateTime per table row, from the date text in column 0 or from an
    /// elapsed-time offset added to start. A progress bar is shown for more than 100 rows. It
    /// returns false, after closing the bar and showing the bad text, on the first date that cannot
    /// be parsed.
    /// </summary>
    private static bool BuildTimes(List<DateTime> times, DataTable table, DateTime start, bool hasDate, bool inHours)
    {
        bool showProgress = table.Rows.Count > 100;
        FormMain fm = AppContext.MainForm;
        if (showProgress)
        {
            fm.SetProgressBar(Localizer2.GetLocalizedString("4525"), table.Rows.Count);
        }

        // The bar is updated each time counter goes past step. With 1,000 rows, step is 10, so the
        // bar moves about every 11th row.
        int step = table.Rows.Count / 100;
        int counter = 0;
        DateTimeFormatInfo format = AppHelpers.CreateUsDateFormat();
        for (int row = 0; row < table.Rows.Count; row++)
        {
            if (hasDate)
            {
                string dateText = table.Rows[row].ItemArray[0].ToString();
                // On success the parsed value replaces start through ref. start is only the row's
                // own date from then on.
                if (!AppHelpers.TryParseDateTimeWithFormat(dateText, format, ref start))
                {
                    if (showProgress)
                    {
                        fm.CloseBar();
                    }
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6346") + dateText, MessageBoxIcon.Hand);
                    return false;
                }
                times.Add(start);
            }
            else
            {
                // Column 0 is a float column here. Its value is read as an offset in hours or in
                // minutes from the simulation start, as GetStartTime decided.
                double offset = Convert.ToDouble(table.Rows[row].ItemArray[0]);
                if (inHours)
                {
                    times.Add(start.AddHours(offset));
                }
                else
                {
                    times.Add(start.AddMinutes(offset));
                }
            }

            if (showProgress)
            {
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    fm.SetRange(row + 1, 1);
                }
            }
        }

        if (showProgress)
        {
            fm.CloseBar();
        }
        return true;
    }

    /// <summary>
    /// Returns the active project's simulation start, or the current time when there is no active
    /// project. inHours is true unless fm.gclass1_0.tswmm_0 equals one of the two version values
    /// checked below, in which case offsets are in minutes.
    /// </summary>
    private static DateTime GetStartTime(out bool inHours)
    {
        FormMain fm = AppContext.MainForm;
        DateTime start;
        inHours = true;

        if (fm.GetActiveProject() != null)
        {
            start = fm.GetActiveProject().GetSimulationStart();
        }
        else
        {
            start = DateTime.Now;
        }

        if (fm.gclass1_0 != null)
        {
            if (fm.gclass1_0.tswmm_0 == SwmmVersions.SwmmVersion.SWMM5_1_007)
            {
                inHours = false;
            }
            else if (fm.gclass1_0.tswmm_0 == SwmmVersions.SwmmVersion.SWMM5_1_907)
            {
                inHours = false;
            }
        }
        return start;
    }

    /// <summary>
    /// Reads the three header lines. The first two are joined into column names and the third holds
    /// the units. It decides whether the rows start with a date, and relabels one column whose
    /// header is split over the lines. It returns false only when the rows have no date and no
    /// project is open.
    /// </summary>
    private static bool ReadHeaders(StreamReader reader, out string[] names, out string[] units, out bool hasDate)
    {
        char[] separators = new char[] { '\t' };
        names = null;

        string line = reader.ReadLine();
        string[] firstRow = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        line = reader.ReadLine();
        string[] secondRow = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        line = reader.ReadLine();
        units = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < units.Length; i++)
        {
            units[i] = units[i]?.Trim();
        }

        // Only an exact match of the first trimmed unit entry, with its inner spacing, counts as a
        // date-and-time header.
        hasDate = units[0] == "Date        Time";

        int column;
        int skip;
        // column is the units index of the column that needs relabelling. skip is how many leading
        // header entries are not data columns. So the name to change is at column - skip: 10 with
        // a date and 8 without.
        if (hasDate)
        {
            column = 12;
            skip = 2;
        }
        else
        {
            if (AppContext.MainForm.GetProject() == null)
            {
                FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
                return false;
            }
            column = 9;
            skip = 1;
        }

        // names keeps the first-row entries after the skipped ones, and each is then extended with
        // the second-row entry at the same position. For example, "Surface" and "Inflow" give
        // "Surface Inflow".
        names = new string[firstRow.Length - skip];
        Array.Copy(firstRow, skip, names, 0, names.Length);
        for (int i = skip; i < secondRow.Length; i++)
        {
            names[i - skip] = names[i - skip].Trim() + " " + secondRow[i].Trim();
        }

        // The unit word is moved into the name, and the unit is replaced by a localized string, so
        // the column's name and unit read correctly.
        if (hasDate)
        {
            if (units[column] == "Content")
            {
                names[column - skip] = names[column - skip] + " " + units[column];
                units[column] = Localizer2.GetLocalizedString("6330");
            }
        }
        else if (names[column - skip] == "Soil/ Pave")
        {
            names[column - skip] = "Soil/Pave " + units[column];
            units[column] = Localizer2.GetLocalizedString("6330");
        }
        return true;
    }

    /// <summary>
    /// Skips three lines and reads the fourth as "&lt;prefix&gt;:&lt;lid&gt; in Subcatchment
    /// &lt;subcatchment&gt;". For example, "x: BC1 in Subcatchment S1" gives lidName "BC1" and
    /// subcatchName "S1". It then skips one more line. If the marker is missing, Substring throws,
    /// and LoadTimeSeriesFile reports the error.
    /// </summary>
    private static void ReadTitle(StreamReader reader, out string lidName, out string subcatchName)
    {
        string marker = "in Subcatchment";

        reader.ReadLine();
        reader.ReadLine();
        reader.ReadLine();

        string line = reader.ReadLine();
        int index = line.IndexOf(':');
        line = line.Substring(index + 1);
        index = line.IndexOf(marker);
        lidName = line.Substring(0, index).Trim();
        subcatchName = line.Substring(index + marker.Length).Trim();

        reader.ReadLine();
    }
    #endregion

    /// <summary>
    /// One LID control: its process type, one string array per layer laid out as the matching
    /// defaults array, pollutant removals, and per-item uncertainty levels. The static Attr_ arrays
    /// are rebuilt by BuildLayerList on each call and shared by every instance.
    /// </summary>
    [Serializable]
    public class TLID : TObject
    {
        // Storage Seepage Index
        internal const int Storage_Seepage_Index = 2;

        // Number of data items for LIDs with LID-level uncertainty
        internal const int Max_Uncertainty = 27;

        // Process Type
        public int ProcessType;

        // Layer data
        public string[] SurfaceLayer;
        public string[] PavementLayer;
        public string[] SoilLayer;
        public string[] StorageLayer;
        public string[] DrainLayer;
        public string[] DrainMatLayer;

        // Attributes
        public static string[] Attr_SurfaceLayer;
        public static string[] Attr_PavementLayer;
        public static string[] Attr_SoilLayer;
        public static string[] Attr_StorageLayer;
        public static string[] Attr_DrainLayer;
        public static string[] Attr_DrainMatLayer;
        public static string[] Attr_DownspoutLayer;

        public int[] UncertainData;

        // Dictionaries
        public Dictionary<string, float> DrainRemovals;
        public Dictionary<string, int> UncertainRemovals;

        // Getters/Setters
        internal bool Covered
        {
            // Reads as covered only for a rain barrel (type 3) whose StorageLayer[4] is "YES" in
            // any case. The setter writes YES or NO whatever the type.
            get
            {
                if (ProcessType == 3)
                {
                    return StorageLayer[4]?.ToUpper() == "YES";
                }
                return false;
            }
            set
            {
                if (value)
                {
                    StorageLayer[4] = "YES";
                    return;
                }
                StorageLayer[4] = "NO";
            }
        }

        // Constructors
        public TLID()
        {
        }

        /// <summary>
        /// Sets type 0 and copies every defaults array into new arrays, so that no two LIDs share
        /// layer storage. Both dictionaries compare keys without regard to case. The parameterless
        /// constructor leaves all of these arrays and dictionaries null.
        /// </summary>
        public TLID(string id)
        {
            this.ObjType = ObjectType.LID;
            this.ID = id;
            this.ProcessType = 0;

            this.SurfaceLayer = new string[SurfaceDefaults.Length];
            this.PavementLayer = new string[PavementDefaults.Length];
            this.SoilLayer = new string[SoilDefaults.Length];
            this.StorageLayer = new string[StorageDefaults.Length];
            this.DrainLayer = new string[DrainDefaults.Length];
            this.DrainMatLayer = new string[DrainMatDefaults.Length];

            Array.Copy(SurfaceDefaults, this.SurfaceLayer, SurfaceDefaults.Length);
            Array.Copy(PavementDefaults, this.PavementLayer, PavementDefaults.Length);
            Array.Copy(SoilDefaults, this.SoilLayer, SoilDefaults.Length);
            Array.Copy(StorageDefaults, this.StorageLayer, StorageDefaults.Length);
            Array.Copy(DrainDefaults, this.DrainLayer, DrainDefaults.Length);
            Array.Copy(DrainMatDefaults, this.DrainMatLayer, DrainMatDefaults.Length);
            this.UncertainData = new int[Max_Uncertainty];

            this.DrainRemovals = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            this.UncertainRemovals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }
        #region Public Methods

        // Clone
        public override TObject CloneObject()
        {
            // Builds a new TLID with fresh arrays and copies the values in, so that edits to the
            // clone do not reach this object. Copy lengths come from the defaults arrays, so each
            // layer array here must be at least that long.
            TLID tl = new TLID(this.ID);

            tl.ProcessType = this.ProcessType;
            Array.Copy(this.SurfaceLayer, tl.SurfaceLayer, SurfaceDefaults.Length);
            Array.Copy(this.PavementLayer, tl.PavementLayer, PavementDefaults.Length);
            Array.Copy(this.SoilLayer, tl.SoilLayer, SoilDefaults.Length);
            Array.Copy(this.StorageLayer, tl.StorageLayer, StorageDefaults.Length);
            Array.Copy(this.DrainLayer, tl.DrainLayer, DrainDefaults.Length);
            Array.Copy(this.DrainMatLayer, tl.DrainMatLayer, DrainMatDefaults.Length);

            this.UncertainData.CopyTo(tl.UncertainData, 0);

            foreach (KeyValuePair<string, float> kvp in this.DrainRemovals)
            {
                tl.DrainRemovals.Add(kvp.Key, kvp.Value);
            }

            foreach (KeyValuePair<string, int> kvp in this.UncertainRemovals)
            {
                tl.UncertainRemovals.Add(kvp.Key, kvp.Value);
            }

            return tl;
        }

        // Has Uncertainty
        public bool HasUncertainty()
        {
            // True when any uncertainty level is above zero. A null array or all zeros gives
            // false.
            if (this.UncertainData != null)
            {
                for (int i = 0; i < this.UncertainData.Length; i++)
                {
                    if (this.UncertainData[i] > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the attribute labels a grid shows for a process type, in this order: surface,
        /// pavement, soil, storage, drain with drain mat, then one removal label per pollutant,
        /// then the downspout. numAttr[k] is the list position where group k starts. For a
        /// bio-retention cell (0) numAttr is [0,4,4,11,15,21] and storageIndex is 20. storageIndex
        /// is the index of the last drain label, or -1 when no drain labels are added.
        /// </summary>
        internal static List<string> BuildLayerList(int layerType, out int[] numAttr, out int storageIndex)
        {
            bool addSurface;
            bool addPave;
            bool addSoil;
            bool addStorage;
            bool addDrain;
            bool addDrainMat;
            bool includeDownspout;
            bool isRainBarrel;
            bool isSwale;

            FormMain fm = AppContext.MainForm;
            List<string> uStrings = new List<string>();

            addSurface = true;
            addPave = false;
            addSoil = false;
            addStorage = true;
            addDrainMat = false;
            includeDownspout = false;

            storageIndex = -1;

            switch (layerType)
            {
                case 0: // Bio-Retention Cell
                    addSoil = true;
                    break;
                case 2: // Permeable Pavement
                    addPave = true;
                    addSoil = true;
                    break;
                case 3: // Rain Barrel
                    addSurface = false;
                    break;
                case 4: // Vegetative Swale
                    addStorage = false;
                    break;
                case 5: // Rain Garden
                    addSoil = true;
                    break;
                case 6: // Green Roof
                    addSoil = true;
                    addStorage = false;
                    addDrainMat = true;
                    break;
                case 7: // Rooftop Disconnection
                    addStorage = false;
                    includeDownspout = true;
                    break;
            }

            // A rain garden has storage and no drain. For every other type the drain labels go
            // with storage. This matches which lines WriteLidControls writes.
            if (layerType == 5)
            {
                addDrain = false;
            }
            else
            {
                addDrain = addStorage;
            }

            isRainBarrel = layerType == 3;
            isSwale = layerType == 4;

            string unc;
            string rain;
            Units(out unc, out rain);

            // LID Surface Parameters
            Attr_SurfaceLayer = new string[]
                {
                    Localizer2.GetLocalizedName("4081"),
                    Localizer2.GetLocalizedName("7881"),
                    Localizer2.GetLocalizedName("4079"),
                    Localizer2.GetLocalizedName("4078"),
                    Localizer2.GetLocalizedName("4077")
                };

            // Pavement Layer Parameters
            Attr_PavementLayer = new string[]
                {
                    Localizer2.GetLocalizedName("7883"),
                    Localizer2.GetLocalizedName("7884"),
                    Localizer2.GetLocalizedName("4092"),
                    Localizer2.GetLocalizedName("4091"),
                    Localizer2.GetLocalizedName("7885"),
                    Localizer2.GetLocalizedName("9852"),
                    Localizer2.GetLocalizedName("9853")
                };

            // Soil Layer Parameters
            Attr_SoilLayer = new string[]
                {
                    Localizer2.GetLocalizedName("7886"),
                    Localizer2.GetLocalizedName("4087"),
                    Localizer2.GetLocalizedName("4086"),
                    Localizer2.GetLocalizedName("4085"),
                    Localizer2.GetLocalizedName("7887"),
                    Localizer2.GetLocalizedName("4084"),
                    Localizer2.GetLocalizedName("2897")
                };

            // Storage Layer Parameters
            Attr_StorageLayer = BuildStorageNames();

            // Drain Layer Parameters
            Attr_DrainLayer = new string[]
                {
                    Localizer2.GetLocalizedName("4100"),
                    Localizer2.GetLocalizedName("4099"),
                    Localizer2.GetLocalizedName("4098"),
                    Localizer2.GetLocalizedName("4097"),
                    Localizer2.GetLocalizedName("9854"),
                    Localizer2.GetLocalizedName("9855"),
                    Localizer2.GetLocalizedName("9866")
                };

            Attr_DrainMatLayer = new string[]
                {
                    Localizer2.GetLocalizedName("4088") + unc,
                    Localizer2.GetLocalizedName("824"),
                    Localizer2.GetLocalizedName("822")
                };

            Attr_DownspoutLayer = new string[]
            {
                Localizer2.GetLocalizedName("8900") + rain
            };

            // Every type except rooftop disconnection replaces the first surface label. Rooftop
            // disconnection keeps the original label and also drops surface label 1 further down.
            if (!includeDownspout)
            {
                Attr_SurfaceLayer[0] = Localizer2.GetLocalizedName("827");
            }

            // Check which ones get unit checking string appended
            Attr_SurfaceLayer[0] += unc;
            Attr_PavementLayer[0] += unc;
            Attr_SoilLayer[0] += unc;
            Attr_SoilLayer[6] += unc;
            Attr_DrainLayer[2] += unc;
            Attr_DrainLayer[4] += unc;
            Attr_DrainLayer[5] += unc;

            // Check which ones get rain depth or rainfall rate check string appended
            Attr_PavementLayer[3] += rain;
            Attr_SoilLayer[4] += rain;
            Attr_DrainLayer[0] += rain;


            // Six group starts: surface, pavement, soil, storage, drain (drain mat has no entry of
            // its own), and the end of the layer labels.
            numAttr = new int[6];

            int cntr = 0;
            numAttr[cntr++] = uStrings.Count;
            if (addSurface)
            {
                int stop = Attr_SurfaceLayer.Length;
                // The last surface label is shown only for vegetative swales.
                if (!isSwale)
                {
                    stop--;
                }
                for (int i = 0; i < stop; i++)
                {
                    if (includeDownspout && i == 1)
                        continue;
                    uStrings.Add(Attr_SurfaceLayer[i]);
                }
            }

            numAttr[cntr++] = uStrings.Count;
            if (addPave)
            {
                for (int i = 0; i < Attr_PavementLayer.Length; i++)
                {
                    uStrings.Add(Attr_PavementLayer[i]);
                }
            }

            numAttr[cntr++] = uStrings.Count;
            if (addSoil)
            {
                for (int i = 0; i < Attr_SoilLayer.Length; i++)
                {
                    uStrings.Add(Attr_SoilLayer[i]);
                }
            }

            numAttr[cntr++] = uStrings.Count;
            if (addStorage)
            {
                int stop = Attr_StorageLayer.Length;
                // A rain barrel shows only the first storage label.
                if (isRainBarrel)
                {
                    stop = 1;
                }

                for (int i = 0; i < stop; i++)
                {
                    uStrings.Add(Attr_StorageLayer[i]);
                }
            }

            numAttr[cntr++] = uStrings.Count;
            if (addDrain)
            {
                int stop = Attr_DrainLayer.Length;
                for (int i = 0; i < stop; i++)
                {
                    // Drain label 3 is shown only for rain barrels. A rain barrel (3) therefore
                    // gets numAttr [0,0,0,0,1,8] and storageIndex 7.
                    if (i == 3 && !isRainBarrel)
                        continue;
                    uStrings.Add(Attr_DrainLayer[i]);
                }
                storageIndex = uStrings.Count - 1;
            }

            if (addDrainMat)
            {
                int stop = Attr_DrainMatLayer.Length;
                for (int i = 0; i < stop; i++)
                {
                    uStrings.Add(Attr_DrainMatLayer[i]);
                }
            }

            numAttr[cntr++] = uStrings.Count;

            //Drain Removals
            if (addDrain)
            {
                // One removal label is added per project pollutant, in key order. GetFilePathFrn
                // later takes the pollutant name back out of the label.
                foreach (string key in fm.GetProject().Lists[(int)ObjectType.Pollutant].Keys)
                {
                    uStrings.Add(UncertaintyLabel(key));
                }
            }

            //Add Down Spout Unit
            if (includeDownspout)
            {
                uStrings.Add(Attr_DownspoutLayer[0]);
            }

            return uStrings;
        }

        /// <summary>
        /// True for process types 0 to 3: bio-retention cell, infiltration trench, permeable
        /// pavement and rain barrel.
        /// </summary>
        internal static bool IsStorageType(int lType)
        {
            return (lType == 0 || lType == 1 || lType == 2 || lType == 3);
        }

        /// <summary>
        /// The pollutant name comes first and is followed by a space. GetFilePathFrn relies on this
        /// to recover the name from a column header.
        /// </summary>
        internal static string UncertaintyLabel(string pname)
        {
            return pname + " " + Localizer2.GetLocalizedString("9856") + " (%)";
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the text before the first space, trimmed. For example, "TSS Removal (%)" gives
        /// "TSS". It returns false for null or empty text, text with no space, or text that starts
        /// with a space.
        /// </summary>
        private bool GetFilePathFrn(string val, out string frn)
        {
            frn = null;
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }
            int idx = val.IndexOf(' ');
            if (idx <= 0)
            {
                return false;
            }
            frn = val.Substring(0, idx).Trim();
            return true;
        }

        /// <summary>
        /// Wraps this LID in the script class for its process type. It returns null for any type
        /// outside 0–7.
        /// </summary>
        internal PyLIDControl CreateScript(TBaseProject baseProject)
        {
            switch (this.ProcessType)
            {
                case 0:
                    return new PyBioRetentionCell(this, baseProject);
                case 1:
                    return new PyInfiltrationTrench(this, baseProject);
                case 2:
                    return new PyPermeablePavement(this, baseProject);
                case 3:
                    return new PyRainBarrel(this, baseProject);
                case 4:
                    return new PyVegetativeSwale(this, baseProject);
                case 5:
                    return new PyRainGarden(this, baseProject);
                case 6:
                    return new PyGreenRoof(this, baseProject);
                case 7:
                    return new PyRooftopDisconneciton(this, baseProject);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the localized unit suffixes for SI projects. With no project, or any other unit
        /// system, the second pair is used.
        /// </summary>
        private static void Units(out string unc, out string rain)
        {
            FormMain fm = AppContext.MainForm;

            if (fm.GetProject() != null && fm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                unc = Localizer2.GetLocalizedString("2188");
                rain = Localizer2.GetLocalizedString("2186");
            }
            else
            {
                unc = Localizer2.GetLocalizedString("2187");
                rain = Localizer2.GetLocalizedString("2185");
            }
        }

        /// <summary>
        /// Builds the four storage labels and adds the unit suffixes to entries 0 and 2.
        /// BuildLayerList stores the result in Attr_StorageLayer.
        /// </summary>
        internal static string[] BuildStorageNames()
        {
            string[] attr = new string[]
                {
                    Localizer2.GetLocalizedName("7888"),
                    Localizer2.GetLocalizedName("7889"),
                    Localizer2.GetLocalizedName("466"),
                    Localizer2.GetLocalizedName("7891")
                };

            string unc;
            string rain;
            Units(out unc, out rain);

            attr[0] += unc;
            attr[2] += rain;

            return attr;
        }

        /// <summary>
        /// Sets ProcessType to the index of the first code that matches, ignoring case and
        /// surrounding spaces, and returns true. When nothing matches, it returns false and
        /// ProcessType keeps its value.
        /// </summary>
        internal bool TryParseProcessType(string lidType)
        {
            for (int i = 0; i < LidSection.ProcessCodes.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(lidType, LidSection.ProcessCodes[i]))
                {
                    ProcessType = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// English names in ProcessCodes order. An unknown type gives an empty string.
        /// </summary>
        internal string GetTypeName()
        {
            switch (ProcessType)
            {
                case 0:
                    return "Bio-Retention Cell";
                case 1:
                    return "Infiltration Trench";
                case 2:
                    return "Permeable Pavement";
                case 3:
                    return "Rain Barrel";
                case 4:
                    return "Vegetative Swale";
                case 5:
                    return "Rain Garden";
                case 6:
                    return "Green Roof";
                case 7:
                    return "Rooftop Disconnection";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Colours each cell whose uncertainty slot k is above zero and has a column in
        /// columnStyleDic. Each cell gets its own clone of cStyle with the palette colour for that
        /// level, and the level is kept in Tag.
        /// </summary>
        internal void ApplyUncertaintyStyles(DataGridViewRow gridRow, Dictionary<int, int> columnStyleDic, CellColorPalette styleObj, DataGridViewCellStyle cStyle)
        {
            DataGridViewCellStyle gridStyle;
            Color clr;
            for (int k = 0; k < this.UncertainData.Length; k++)
            {
                if (this.UncertainData[k] > 0 && columnStyleDic.ContainsKey(k))
                {
                    columnStyleDic.TryGetValue(k, out int column);
                    clr = styleObj.GetValueColor(this.UncertainData[k]);
                    gridStyle = cStyle.Clone();
                    gridStyle.BackColor = clr;
                    gridStyle.Tag = this.UncertainData[k];
                    gridRow.Cells[column].Style = gridStyle;
                }
            }
        }

        /// <summary>
        /// Records level iid under the pollutant name taken from a label such as UncertaintyLabel
        /// builds. It overwrites an existing entry, and ignores a label that GetFilePathFrn
        /// rejects.
        /// </summary>
        internal void SetUncertaintyRemoval(string pName, int iid)
        {
            if (this.GetFilePathFrn(pName, out string key))
            {
                if (this.UncertainRemovals.ContainsKey(key))
                {
                    this.UncertainRemovals[key] = iid;
                    return;
                }
                this.UncertainRemovals.Add(key, iid);
            }
        }

        /// <summary>
        /// Colours removal cells from column start onward. The pollutant name is taken from each
        /// column header in the same way as in SetUncertaintyRemoval, so the headers must follow
        /// the UncertaintyLabel pattern to match.
        /// </summary>
        internal void ApplyRemovalStyles(DataGridViewRow gridRow, CellColorPalette styleObj, DataGridViewCellStyle cStyle, int start)
        {
            if (this.UncertainRemovals.Count == 0)
            {
                return;
            }

            DataGridViewCellStyle gridStyle;
            Color clr;
            for (int k = start; k < gridRow.DataGridView.Columns.Count; k++)
            {
                if (this.GetFilePathFrn(gridRow.DataGridView.Columns[k].HeaderText, out string key))
                {
                    if (this.UncertainRemovals.ContainsKey(key))
                    {
                        this.UncertainRemovals.TryGetValue(key, out int level);
                        clr = styleObj.GetValueColor(level);
                        gridStyle = cStyle.Clone();
                        gridStyle.BackColor = clr;
                        gridStyle.Tag = level;
                        gridRow.Cells[k].Style = gridStyle;
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// One use of an LID inside a subcatchment. Data holds ten slots: 0–4 and 6 are the numeric
    /// fields written in order, 5 is the last column for newer versions, 7 and 8 are the report
    /// file name and its directory, and 9 is the extra column before Data[5].
    /// </summary>
    [Serializable]
    public class TLIDUnit : TObject
    {
        // Subcatch of LID Usage Unit
        public TSubcatch Sub;

        /// <summary>
        /// Six uncertainty levels. HasUncertainty treats any value above zero as set.
        /// </summary>
        public int[] UncertainData;

        // Constructors
        public TLIDUnit(string id, TSubcatch sub)
        {
            this.Sub = sub;
            this.ID = id;
            // Data always has UnitFieldCount slots, which are filled from UnitDefaultValues.
            this.Data = new string[LidSection.UnitFieldCount];
            Array.Copy(UnitDefaultValues, this.Data, UnitDefaultValues.Length);
            this.UncertainData = new int[6];
        }

        // Clone
        public override TObject CloneObject()
        {
            // Data and UncertainData are copied into new arrays, while Sub is shared, so the clone
            // still belongs to the same subcatchment.
            TLIDUnit clone = new TLIDUnit(this.ID, this.Sub);
            Array.Copy(this.Data, clone.Data, this.Data.Length);
            this.UncertainData.CopyTo(clone.UncertainData, 0);
            return clone;
        }

        // Has Uncertainty
        public bool HasUncertainty()
        {
            if (this.UncertainData != null)
            {
                for (int i = 0; i < this.UncertainData.Length; i++)
                {
                    if (this.UncertainData[i] > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // To String
        public override string ToString()
        {
            return this.ID;
        }

        /// <summary>
        /// Keeps the file name in Data[7] and its directory in Data[8]. A path with no directory
        /// part takes the directory of root, or an empty string when root has none.
        /// </summary>
        internal void SetFileName(string path, string root)
        {
            string direct = Path.GetDirectoryName(path);
            string frn = Path.GetFileName(path);
            if (string.IsNullOrEmpty(direct))
            {
                direct = Path.GetDirectoryName(root) ?? string.Empty;
            }
            this.Data[7] = frn;
            this.Data[8] = direct;
        }

        /// <summary>
        /// Joins Data[8], subPath and the file name when both Data[7] and Data[8] are set.
        /// Otherwise it returns Data[7] trimmed, which may be empty or null. With Data[7] "r.txt",
        /// Data[8] "C:\out", subPath "T", rootID "S1" and ID "U1", the result is "C:\out\TS1
        /// U1.txt".
        /// </summary>
        internal string BuildOutputPath(string subPath = null, string rootID = null)
        {
            string frn = this.Data[7];
            if (!string.IsNullOrEmpty(frn) && !string.IsNullOrEmpty(this.Data[8]))
            {
                // The trailing backslash is added to Data[8] itself, so the stored directory is
                // changed by this call.
                if (!this.Data[8].EndsWith("\\"))
                {
                    this.Data[8] += "\\";
                }
                // A non-empty subPath replaces the stored file name with "<rootID> <ID>" plus the
                // stored extension, and subPath is then put in front of that name.
                if (!string.IsNullOrEmpty(subPath))
                {
                    string ext = Path.GetExtension(frn);
                    frn = rootID + " " + this.ID + ext;
                }
                frn = this.Data[8] + subPath + frn;
            }
            return frn?.Trim();
        }
    }
}
