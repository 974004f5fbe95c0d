/*
 * Parses a SWMM text input file into a TProject. LoadFile reads the whole file, while ReadFile
 * gathers the lines of one section and hands them to LoadSnippet. Both loops trim each line and
 * split off its comment. ParseSectionHeader sets currentSection from bracketed headers, and every
 * other line is split into lineFields and lineFieldCount and sent through DispatchSection to one
 * Parse method per section. The parsers share the current line's fields and comment, the
 * subcatchments, nodesById and linksById lookups, and the last curve, time series and transect
 * seen, so later sections and continuation lines only find objects read earlier in the same load.
 * Each parser returns 0 or an AddError code; lines with positive codes are counted, and past 200
 * the remainder is summarized in one message.
 */
using PCSWMM;
using PCSWMM.User_Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;

public class ProjectInputReader : InpReaderBase
{
    /// <summary>
    /// The project every parser writes into. The constructor creates it and also hands it to the
    /// base class as inputProject, so the base-class readers for coordinates, vertices and labels
    /// fill the same object.
    /// </summary>
    private TProject project;
    /// <summary>
    /// Subcatchments read in the current load, keyed by ID without regard to case.
    /// ParseSubcatchment fills it. The subarea, infiltration, groundwater, groundwater-flow,
    /// coverage, loading and LID-usage parsers look IDs up here rather than in the project list, so
    /// those sections only match subcatchments read earlier in the same load. ResetState replaces
    /// it with an empty dictionary.
    /// </summary>
    private Dictionary<string, TSubcatch> subcatchments;
    /// <summary>
    /// The three values of the most recent NC line. ParseTransect copies them into Data[0..2] of
    /// every X1 transect that follows, until the next NC line. ResetState makes it a fresh array of
    /// three nulls.
    /// </summary>
    private string[] transectNcValues;
    /// <summary>
    /// Comment of the latest NC line, or of an X1 line that carries its own comment; each new
    /// transect gets it.
    /// </summary>
    private string transectComment;
    /// <summary>
    /// The series that continuation lines append to when their ID equals lastCurveId, so the
    /// project list is not searched again for each data line.
    /// </summary>
    private TTimeseries lastTimeseries;
    /// <summary>
    /// ID of the transect created by the latest X1 line; GR lines add their station/elevation pairs
    /// to it.
    /// </summary>
    private string lastTransectId;
    /// <summary>
    /// Chooses where ParseStorage puts the first field after the shape parameters. SetSwmmVersion
    /// sets it from the version number, and ParseOption forces it on when the keyword at index 42
    /// appears.
    /// </summary>
    private bool newerFormat;
    /// <summary>
    /// Built on the first cross-section line and kept for the life of the reader. It maps each
    /// shape's first value, without regard to case, to its position in FormXsect.GetShapes(); that
    /// position is the shape index tested in ParseCrossSection.
    /// </summary>
    private Dictionary<string, int> xsectShapes;
    /// <summary>
    /// Built on the first tag line; maps the object-kind word to a number from 0 to 3.
    /// </summary>
    private Dictionary<string, int> tagTypes;
    /// <summary>
    /// The subcatchment or storage node that received the latest polygon vertex, so following
    /// vertex lines with the same ID skip the dictionary lookups.
    /// </summary>
    private IPositioned lastPositioned;

    /// <summary>
    /// Returns the project being filled, the same instance the base class holds.
    /// </summary>
    internal TProject Project()
    {
        return this.project;
    }

    /// <summary>
    /// Sets the header table the base class matches section headers against, then creates the empty
    /// project that LoadFile, ReadFile and LoadSnippet fill.
    /// </summary>
    public ProjectInputReader(FormMain mainForm) : base(mainForm)
    {
        this.sectionHeaders = AppConstants.SectionHeaders;
        this.inputProject = (this.project = new TProject());
    }

    /// <summary>
    /// Only version numbers strictly greater than 51012.0 turn newerFormat on; 51012 itself gives
    /// false. The version is also passed to the project when one exists.
    /// </summary>
    internal void SetSwmmVersion(SwmmVersions.SwmmVersion version)
    {
        double versionNumber = SwmmVersions.GetNumber(version);
        this.newerFormat = (versionNumber > 51012.0);
        TProject tproject = this.project;
        if (tproject != null)
        {
            tproject.SetSWMMVersion(version);
        }
    }

    /// <summary>
    /// Reads one section of an input file (sectionIndex in AppConstants.SectionHeaders, e.g. 1
    /// for the options, 44 for the profiles) into the project, through LoadSnippet. A missing
    /// file is reported in a message only when showErrors is set.
    /// </summary>
    internal bool ReadFile(string fileName, int sectionIndex, bool showErrors)
    {
        if (!File.Exists(fileName))
        {
            if (showErrors)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2771") + "\r\n" + fileName, MessageBoxIcon.Hand);
            }
            return false;
        }
        // The header string for the requested index. Lines are compared against it after trimming
        // and upper-casing, so header case in the file does not matter.
        string header = AppConstants.SectionHeaders[sectionIndex];
        StringBuilder text = new StringBuilder();
        bool inSection = false;
        // A line starting with "[" turns collection on when it begins with the wanted header and
        // off at any other header. Only the wanted section, its header line included, is gathered,
        // and several blocks with the same header are all gathered. Lines are trimmed and joined
        // with CRLF, the separator LoadSnippet splits on.
        foreach (string line in File.ReadLines(fileName, AppHelpers.DefaultEncoding()))
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith("["))
            {
                inSection = trimmed.ToUpperInvariant().StartsWith(header);
            }
            if (inSection)
            {
                text.Append(trimmed).Append("\r\n");
            }
        }
        // FilePath and the folder are set before parsing because MakePathAbsolute builds on
        // FilePath and ResolveFilePath builds on the folder. LoadSnippet then parses the gathered
        // text, and its result is returned.
        this.Project().FilePath = fileName;
        this.SetFolder(Path.GetDirectoryName(fileName));
        return this.LoadSnippet(text.ToString(), header);
    }

    /// <summary>Reads one section of an input file, see ReadFile.</summary>
    internal bool method_11(string fileName, int sectionIndex, bool bool_4)
    {
        return this.ReadFile(fileName, sectionIndex, bool_4);
    }

    /// <summary>
    /// Returns up to maxLines lines of the [TITLE] section joined by CRLF, without loading the
    /// project. Lines before [TITLE] are skipped, an [OPTIONS] header met first ends the search
    /// with an empty result, and after [TITLE] the next header ends it. The ";;Project Title/Notes"
    /// marker is dropped. Example: title lines A, B, C with maxLines 2 give "A\r\nB". maxLines 0
    /// gives "", a negative value takes every line, and a missing file or empty name gives "".
    /// Exceptions are written to the console and the result stays empty.
    /// </summary>
    public static string ReadTitleLines(string fileName, int maxLines)
    {
        FileStream fileStream = null;
        StreamReader reader = null;
        List<string> titleLines = new List<string>();
        bool inTitle = false;
        string result = string.Empty;
        try
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                reader = AppHelpers.CreateStreamReader(fileStream);
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    // The comparison only trims the line in place. A trimmed string is never null,
                    // so blank lines inside the title are kept.
                    if (line != null && (line = line.Trim()) != null)
                    {
                        if (!inTitle)
                        {
                            if (line.StartsWith("[TITLE]", StringComparison.InvariantCultureIgnoreCase))
                            {
                                inTitle = true;
                                continue;
                            }
                            if (line.StartsWith("[OPTIONS]", StringComparison.InvariantCultureIgnoreCase))
                            {
                                break;
                            }
                            continue;
                        }
                        else
                        {
                            if (line.StartsWith("["))
                            {
                                break;
                            }
                            if (!(line == ";;Project Title/Notes"))
                            {
                                titleLines.Add(line);
                            }
                        }
                    }
                }
                string title = "";
                for (int i = 0; i < titleLines.Count; i++)
                {
                    if (i == maxLines)
                    {
                        break;
                    }
                    if (i == 0)
                    {
                        title = titleLines[i];
                    }
                    else
                    {
                        title = title + "\r\n" + titleLines[i];
                    }
                }
                result = title;
            }
            else
            {
                result = string.Empty;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            // The reader and the stream are both closed here, whether or not reading failed.
            if (reader != null)
            {
                reader.Close();
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Clears the state that belongs to one load. LoadFile and LoadSnippet call it before reading,
    /// so subcatchment lookups, NC values and the last transect and time series never carry over
    /// from an earlier load. The NC array holds three nulls, so an X1 line with no NC line before
    /// it gives a transect whose Data[0..2] are null.
    /// </summary>
    internal override void ResetState()
    {
        base.ResetState();
        this.subcatchments = new Dictionary<string, TSubcatch>(StringComparer.InvariantCultureIgnoreCase);
        this.transectComment = "";
        this.transectNcValues = new string[3];
        this.lastTimeseries = null;
        this.lastTransectId = null;
    }

    /// <summary>
    /// Applies the layout where field 1 is already the source keyword. Source index 0 stores field
    /// 2 in Data[10] and fields 3 and 4 in Data[5] and Data[6]. Index 1 stores fields 2 and 3 in
    /// Data[12] and Data[13]. Missing trailing fields keep the defaults copied in ParseRaingage,
    /// and other indices change nothing.
    /// </summary>
    private void ApplyRaingageSource(int sourceIndex, TRaingage raingage)
    {
        if (sourceIndex == 0)
        {
            // Data[8] receives the keyword text from RaingageDataSource, not the text as written
            // in the file, so its spelling and case are the canonical ones.
            raingage.Data[8] = TRaingage.RaingageDataSource[0];
            if (this.lineFieldCount > 2)
            {
                raingage.Data[10] = this.lineFields[2];
            }
            if (this.lineFieldCount > 3)
            {
                raingage.Data[5] = this.lineFields[3];
            }
            if (this.lineFieldCount > 4)
            {
                raingage.Data[6] = this.lineFields[4];
                return;
            }
        }
        else if (sourceIndex == 1)
        {
            raingage.Data[8] = TRaingage.RaingageDataSource[1];
            if (this.lineFieldCount > 2)
            {
                raingage.Data[12] = this.lineFields[2];
            }
            if (this.lineFieldCount > 3)
            {
                raingage.Data[13] = this.lineFields[3];
            }
        }
    }

    /// <summary>
    /// Applies the layout where field 1 is not a source keyword: fields 1 to 3 go to Data[5..7] and
    /// field 4 names the source. Source 0 takes field 5 into Data[10]. Source 1 takes a file name
    /// from field 5, made absolute against the project file's folder, plus fields 6 and 7 into
    /// Data[13] and Data[14]. An unmatched source keyword leaves Data[8] at its default.
    /// </summary>
    private void ApplyLegacyRaingage(TRaingage raingage)
    {
        if (this.lineFieldCount > 1)
        {
            raingage.Data[5] = this.lineFields[1];
        }
        if (this.lineFieldCount > 2)
        {
            raingage.Data[6] = this.lineFields[2];
        }
        if (this.lineFieldCount > 3)
        {
            raingage.Data[7] = this.lineFields[3];
        }
        if (this.lineFieldCount > 4)
        {
            int sourceIndex = AppHelpers.FindPrefixIndex(this.lineFields[4], TRaingage.RaingageDataSource, 4);
            if (sourceIndex == 0)
            {
                raingage.Data[8] = TRaingage.RaingageDataSource[0];
                if (this.lineFieldCount > 5)
                {
                    raingage.Data[10] = this.lineFields[5];
                    return;
                }
            }
            else if (sourceIndex == 1)
            {
                raingage.Data[8] = TRaingage.RaingageDataSource[1];
                if (this.lineFieldCount > 5)
                {
                    string fileName = this.lineFields[5];
                    this.MakePathAbsolute(ref fileName);
                    raingage.Data[12] = fileName;
                }
                if (this.lineFieldCount > 6)
                {
                    raingage.Data[13] = this.lineFields[6];
                }
                if (this.lineFieldCount > 7)
                {
                    raingage.Data[14] = this.lineFields[7];
                }
            }
        }
    }

    /// <summary>
    /// Needs an ID and one more field, otherwise error 1. A new gage starts from the default
    /// properties in DefProp[2], so fields the line omits keep those defaults, and it sits at (0,
    /// 0) until a symbol line supplies coordinates. An ID already in the project list returns error
    /// 13 before anything changes. Whether field 1 matches a RaingageDataSource keyword picks the
    /// layout: a match goes to ApplyRaingageSource, anything else to ApplyLegacyRaingage.
    /// </summary>
    private int ParseRaingage()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TRaingage traingage = new TRaingage();
        AppHelpers.CopyStringArray(this.Project().DefProp[2].Data, traingage.Data);
        traingage.X = 0.0;
        traingage.Y = 0.0;
        traingage.Data[3] = this.lineComment;
        traingage.ID = id;
        // The duplicate check runs before Add, so the catch below is reached only if Add fails for
        // another reason, and the fields are still applied in that case.
        if (this.Project().Lists[2].ContainsKey(id))
        {
            return this.AddError(13, id);
        }
        try
        {
            this.Project().Lists[2].Add(traingage.ID, traingage);
        }
        catch
        {
            this.AddError(13, id);
        }
        int sourceIndex = AppHelpers.FindPrefixIndex(this.lineFields[1], TRaingage.RaingageDataSource, 4);
        if (sourceIndex >= 0)
        {
            this.ApplyRaingageSource(sourceIndex, traingage);
        }
        else
        {
            this.ApplyLegacyRaingage(traingage);
        }
        return 0;
    }

    /// <summary>
    /// Handles a hydrograph month line whose field 2 is not a response keyword, so all three
    /// responses appear on one line. Fields 2 to 10 fill Params[month, j, i], with response i in
    /// the outer loop and parameter j in the inner one: fields 2 to 4 are response 0, fields 5 to 7
    /// response 1 and fields 8 to 10 response 2. The next three fields, where present, give InitAbs
    /// for parameters 0 to 2, and each value is copied to all three responses; missing ones become
    /// "".
    /// </summary>
    private int FillHydrographParams(int month, THydrograph hydrograph)
    {
        int result = 0;
        if (this.lineFieldCount < 2)
        {
            result = this.AddError(1, "");
        }
        else
        {
            // num walks the field index across both loops; it leaves the first loop at 11, where
            // the initial abstraction values begin.
            int num = 2;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    hydrograph.Params[month, j, i] = this.lineFields[num];
                    num++;
                }
            }
            for (int k = 0; k < 3; k++)
            {
                hydrograph.InitAbs[month, k, 0] = "";
                if (this.lineFieldCount > num)
                {
                    hydrograph.InitAbs[month, k, 0] = this.lineFields[num];
                }
                num++;
                for (int i = 1; i < 3; i++)
                {
                    hydrograph.InitAbs[month, k, i] = hydrograph.InitAbs[month, k, 0];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads a unit-hydrograph line. A new ID creates the hydrograph and makes it lastCurveId. A
    /// two-field line names its rain gage, and three to five fields give error 1. Longer lines name
    /// a month in field 1 (error 2 if unknown). Field 2 may be a response keyword, followed by
    /// three parameters in fields 3 to 5 and up to three initial-abstraction values in fields 6 to
    /// 8. Otherwise FillHydrographParams reads all three responses from the line at once.
    /// </summary>
    private int ParseHydrograph()
    {
        int result = 0;
        if (this.lineFieldCount < 2)
        {
            result = this.AddError(1, "");
        }
        else
        {
            string id = this.lineFields[0];

            // hydrobj is null when the ID is not yet in list 25, and that sends control into the
            // creation branch.
            if (this.Project().Lists[25].TryGetValue(id, out var hydrobj))
                _ = (THydrograph)hydrobj;
            if (hydrobj == null)
            {
                hydrobj = new THydrograph
                {
                    ID = id
                };
                try
                {
                    this.Project().Lists[25].Add(id, hydrobj);
                }
                catch
                {
                    this.AddError(13, id);
                }
                this.lastCurveId = id;
            }
            THydrograph thydrograph = (THydrograph)hydrobj;

            if (this.lineFieldCount == 2)
            {
                thydrograph.Raingage = this.lineFields[1];
            }
            else if (this.lineFieldCount < 6)
            {
                result = this.AddError(1, "");
            }
            else
            {
                int num = AppHelpers.FindPrefixIndex(this.lineFields[1], FieldCatalog.HydrographMonths, 3);
                if (num < 0)
                {
                    return this.AddError(2, this.lineFields[1]);
                }
                int responseIndex = AppHelpers.FindPrefixIndex(this.lineFields[2], FieldCatalog.HydrographResponses, 3);
                if (responseIndex < 0)
                {
                    result = this.FillHydrographParams(num, thydrograph);
                }
                else
                {
                    // Example: with month index m and response index r, fields 3, 4 and 5 go to
                    // Params[m, 0..2, r], and fields 6 to 8, where present, go to InitAbs[m, 0..2,
                    // r]. A line that ends after field 5 keeps the existing InitAbs values.
                    for (int i = 3; i < 6; i++)
                    {
                        thydrograph.Params[num, i - 3, responseIndex] = this.lineFields[i];
                    }
                    for (int j = 6; j < 9; j++)
                    {
                        if (j >= this.lineFieldCount)
                        {
                            break;
                        }
                        thydrograph.InitAbs[num, j - 6, responseIndex] = this.lineFields[j];
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads one climatology line. FindPrefixIndex matches the keyword in field 0 against
    /// TemperatureKeywords, and an unmatched keyword is error 2. Index 0 names a time series
    /// (TempDataSource 1). Index 1 names a file (TempDataSource 2, path made absolute) with an
    /// optional start date and a units keyword index. Index 2 is wind speed, index 3 snowmelt and
    /// index 4 an areal-depletion row. Matched indices above 4 fall through the switch and return 0
    /// without a change.
    /// </summary>
    private int ParseTemperature()
    {
        int errorCode = 0;
        if (this.lineFieldCount < 2)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[0], FieldCatalog.TemperatureKeywords, 10);
            if (keywordIndex < 0)
            {
                errorCode = this.AddError(2, this.lineFields[0]);
            }
            else
            {
                switch (keywordIndex)
                {
                    case 0:
                        this.Project().Climatology.TempDataSource = 1;
                        this.Project().Climatology.TempTseries = this.lineFields[1];
                        break;
                    case 1:
                        {
                            this.Project().Climatology.TempDataSource = 2;
                            string fileName = this.lineFields[1];
                            this.MakePathAbsolute(ref fileName);
                            this.Project().Climatology.TempFile = fileName;
                            if (this.lineFieldCount >= 3)
                            {
                                this.Project().Climatology.TempStartDate = this.lineFields[2];
                            }
                            if (this.lineFieldCount >= 4)
                            {
                                // FindPrefixIndex returns a negative index for an unknown units
                                // word, and that value is stored as it is.
                                this.Project().Climatology.TempUnitsType = AppHelpers.FindPrefixIndex(this.lineFields[3], FieldCatalog.TemperatureUnitKeywords, 3);
                                break;
                            }
                            break;
                        }
                    case 2:
                        {
                            // A MONTHLY wind line needs 14 fields: the keyword, MONTHLY and twelve
                            // values. The values from field 2 on fill WindSpeed starting at slot
                            // 0. FILE sets WindType 0 and takes no values; any other word is error
                            // 2.
                            bool isMonthly = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "MONTHLY");
                            if (isMonthly)
                            {
                                if (this.lineFieldCount < 14)
                                {
                                    errorCode = this.AddError(1, "");
                                    break;
                                }
                                this.Project().Climatology.WindType = 1;
                                for (int i = 2; i < this.lineFields.Count; i++)
                                {
                                    this.Project().Climatology.WindSpeed[i - 2] = this.lineFields[i];
                                }
                                break;
                            }
                            else
                            {
                                bool isFile = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "FILE");
                                if (isFile)
                                {
                                    this.Project().Climatology.WindType = 0;
                                    break;
                                }
                                errorCode = this.AddError(2, this.lineFields[1]);
                                break;
                            }
                        }
                    case 3:
                        // A snowmelt line needs 7 fields, and every field after the keyword is
                        // copied into SnowMelt starting at slot 0.
                        if (this.lineFieldCount < 7)
                        {
                            errorCode = this.AddError(1, "");
                            break;
                        }
                        for (int i = 1; i < this.lineFields.Count; i++)
                        {
                            this.Project().Climatology.SnowMelt[i - 1] = this.lineFields[i];
                        }
                        break;
                    case 4:
                        // An areal-depletion line needs 12 fields. IMPERVIOUS fills row 0 and
                        // PERVIOUS fills row 1 of ADCurve from field 2 on; any other word is error
                        // 2.
                        if (this.lineFieldCount < 12)
                        {
                            errorCode = this.AddError(1, "");
                            break;
                        }
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "IMPERVIOUS"))
                        {
                            for (int i = 2; i < this.lineFields.Count; i++)
                            {
                                this.Project().Climatology.ADCurve[0, i - 2] = this.lineFields[i];
                            }
                            break;
                        }
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "PERVIOUS"))
                        {
                            for (int i = 2; i < this.lineFields.Count; i++)
                            {
                                this.Project().Climatology.ADCurve[1, i - 2] = this.lineFields[i];
                            }
                            break;
                        }
                        errorCode = this.AddError(2, this.lineFields[1]);
                        break;
                }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Reads one evaporation line. The keyword index from EvaporationKeywords selects the source,
    /// and an unmatched keyword is error 2. Every index except 5 needs a value in field 1,
    /// otherwise error 1. Indices 0, 1, 2, 3 and 5 set EvapType to that index. Index 4 only sets
    /// the recovery pattern and index 6 only the dry-only flag, so both leave EvapType as it was.
    /// </summary>
    private int ParseEvaporation()
    {
        int errorCode = 0;
        int evapType = AppHelpers.FindPrefixIndex(this.lineFields[0], FieldCatalog.EvaporationKeywords, 4);
        if (evapType < 0)
        {
            errorCode = this.AddError(2, this.lineFields[0]);
        }
        else if (evapType != 5 && this.lineFieldCount < 2)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            switch (evapType)
            {
                case 0:
                    {
                        this.Project().Climatology.EvapType = evapType;
                        for (int i = 0; i < this.Project().Climatology.EvapData.Length; i++)
                        {
                            // A constant rate is stored in every EvapData slot, so it reads like a
                            // monthly table whose months are all equal.
                            this.Project().Climatology.EvapData[i] = this.lineFields[1];
                        }
                        break;
                    }
                case 1:
                    this.Project().Climatology.EvapType = evapType;
                    this.Project().Climatology.EvapTseries = this.lineFields[1];
                    break;
                case 2:
                    {
                        this.Project().Climatology.EvapType = evapType;
                        // Values are copied from field 1 on, slot by slot, stopping at the last
                        // field read; slots beyond the line keep their earlier values.
                        for (int i = 1; i < this.lineFields.Count; i++)
                        {
                            if (i >= this.lineFieldCount)
                            {
                                break;
                            }
                            this.Project().Climatology.PanData[i - 1] = this.lineFields[i];
                        }
                        break;
                    }
                case 3:
                    {
                        this.Project().Climatology.EvapType = evapType;
                        for (int i = 1; i < this.lineFields.Count; i++)
                        {
                            if (i >= this.lineFieldCount)
                            {
                                break;
                            }
                            this.Project().Climatology.EvapData[i - 1] = this.lineFields[i];
                        }
                        break;
                    }
                case 4:
                    this.Project().Climatology.RecoveryPat = this.lineFields[1];
                    break;
                case 5:
                    this.Project().Climatology.EvapType = evapType;
                    break;
                case 6:
                    {
                        // Only NO and YES, in any case, are accepted; other text is error 2,
                        // reported with the keyword in field 0.
                        bool isNo = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NO");
                        if (isNo)
                        {
                            this.Project().Climatology.EvapDryOnly = false;
                        }
                        else
                        {
                            bool isYes = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "YES");
                            if (isYes)
                            {
                                this.Project().Climatology.EvapDryOnly = true;
                            }
                            else
                            {
                                errorCode = this.AddError(2, this.lineFields[0]);
                            }
                        }
                        break;
                    }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Needs 8 fields, otherwise error 1. The subcatchment goes into the local subcatchments lookup
    /// first. When that ID is already there the failed add is swallowed, so later sections keep
    /// finding the first one. The subcatchment sits at (0, 0) until polygon lines move it. A
    /// duplicate in project list 3 returns error 13 after the fields have been written to the new
    /// object.
    /// </summary>
    private int ParseSubcatchment()
    {
        if (this.lineFieldCount < 8)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TSubcatch tsubcatch = new TSubcatch(this.Project())
        {
            ID = id
        };
        try
        {
            this.subcatchments.Add(id, tsubcatch);
        }
        catch
        {
        }
        tsubcatch.X = 0.0;
        tsubcatch.Y = 0.0;
        // Fields do not map in order: fields 1 to 3 go to Data[5..7], field 4 to Data[10], fields
        // 5 and 6 to Data[8] and Data[9], field 7 to Data[18], and the optional field 8 to
        // Data[22].
        tsubcatch.Data[5] = this.lineFields[1];
        tsubcatch.Data[6] = this.lineFields[2];
        tsubcatch.Data[7] = this.lineFields[3];
        tsubcatch.Data[10] = this.lineFields[4];
        tsubcatch.Data[8] = this.lineFields[5];
        tsubcatch.Data[9] = this.lineFields[6];
        tsubcatch.Data[18] = this.lineFields[7];
        if (this.lineFieldCount >= 9)
        {
            tsubcatch.Data[22] = this.lineFields[8];
        }
        tsubcatch.Data[3] = this.lineComment;
        try
        {
            this.Project().Lists[3].Add(id, tsubcatch);
        }
        catch
        {
            int result = this.AddError(13, id);
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Needs 7 fields and a subcatchment read earlier in this load (error 3 otherwise). Fields 1 to
    /// 6 go to Data[11..16] and the optional field 7 to Data[17].
    /// </summary>
    private int ParseSubarea()
    {
        if (this.lineFieldCount < 7)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        this.subcatchments.TryGetValue(id, out var subcatch);
        if (subcatch == null)
        {
            return this.AddError(3, id);
        }
        subcatch.Data[11] = this.lineFields[1];
        subcatch.Data[12] = this.lineFields[2];
        subcatch.Data[13] = this.lineFields[3];
        subcatch.Data[14] = this.lineFields[4];
        subcatch.Data[15] = this.lineFields[5];
        subcatch.Data[16] = this.lineFields[6];
        if (this.lineFieldCount >= 8)
        {
            subcatch.Data[17] = this.lineFields[7];
        }
        return 0;
    }

    /// <summary>
    /// The subcatchment must have been read in this load, otherwise error 3. If the last field
    /// matches an InfiltrationModelKeywords entry, that model is stored; otherwise the project's
    /// default model from Options.Data[1] applies. GetInfilParams then gives, for that model, the
    /// InfilData slot of each value in order. Field i + 1 goes to slot array[i] until either the
    /// slots or the fields run out.
    /// </summary>
    private int ParseInfiltration()
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (subcatch == null)
        {
            return this.AddError(3, this.lineFields[0]);
        }
        int lastField = this.lineFieldCount - 1;
        int modelIndex = AppHelpers.FindPrefixIndex(this.lineFields[lastField], FieldCatalog.InfiltrationModelKeywords, 10);
        if (modelIndex >= 0)
        {
            subcatch.InfilModel = FieldCatalog.InfiltrationModelKeywords[modelIndex];
        }
        else
        {
            subcatch.InfilModel = this.Project().Options.Data[1];
        }
        int[] array = subcatch.GetInfilParams(this.Project());
        for (int i = 0; i < array.Length; i++)
        {
            if (i + 1 >= this.lineFields.Count)
            {
                break;
            }
            subcatch.InfilData[array[i]] = this.lineFields[i + 1];
        }
        return 0;
    }

    /// <summary>
    /// Needs 13 fields, and an ID already in list 28 is error 13. Field 0, the ID, is copied too,
    /// so field i lands in Data[i], up to 14 fields and never past the end of Data.
    /// </summary>
    private int ParseAquifer()
    {
        if (this.lineFieldCount < 13)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TAquifer taquifer = new TAquifer
        {
            ID = id
        };
        if (this.Project().Lists[28].ContainsKey(id))
        {
            return this.AddError(13, id);
        }
        try
        {
            this.Project().Lists[28].Add(id, taquifer);
        }
        catch
        {
            int result = this.AddError(13, id);
            return result;
        }
        for (int i = 0; i < 14; i++)
        {
            if (i >= this.lineFields.Count || i >= taquifer.Data.Length)
            {
                break;
            }
            taquifer.Data[i] = this.lineFields[i];
        }
        return 0;
    }

    /// <summary>
    /// Needs a subcatchment from this load (error 3) and 10 fields (error 1), checked in that
    /// order. It marks the subcatchment as having groundwater and copies fields 1 on into GWData
    /// from slot 0.
    /// </summary>
    private int ParseGroundwater()
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (subcatch == null)
        {
            return this.AddError(3, this.lineFields[0]);
        }
        if (this.lineFieldCount < 10)
        {
            return this.AddError(1, string.Empty);
        }
        subcatch.HasGroundWater = true;
        for (int i = 1; i < this.lineFieldCount; i++)
        {
            subcatch.GWData[i - 1] = this.lineFields[i];
        }
        return 0;
    }

    /// <summary>
    /// Reads a groundwater-flow expression and keeps its spacing by cutting it from the raw text
    /// instead of joining fields; each step drops the length of the leading token and trims. With
    /// LATERAL or DEEP in field 1, the text after that word is the lateral or deep expression.
    /// Without a keyword, the text after the ID is the lateral one. Example: "S1 LATERAL
    /// 0.001*(Hgw-5)" becomes "LATERAL 0.001*(Hgw-5)", then GwLatFlowEqn is "0.001*(Hgw-5)". A line
    /// with nothing after the keyword sets the expression to null.
    /// </summary>
    private int ParseGroundwaterFlow(string line)
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (subcatch == null)
        {
            return this.AddError(3, this.lineFields[0]);
        }
        int fieldIndex = 0;
        bool isLateral = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "LATERAL");
        if (isLateral)
        {
            line = line.Substring(this.lineFields[fieldIndex].Length).Trim();
            fieldIndex++;
            bool hasLateralEquation = this.lineFields.Count > 2;
            if (hasLateralEquation)
            {
                subcatch.GwLatFlowEqn = line.Substring(this.lineFields[fieldIndex].Length).Trim();
            }
            else
            {
                subcatch.GwLatFlowEqn = null;
            }
        }
        else
        {
            bool isDeep = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "DEEP");
            if (isDeep)
            {
                line = line.Substring(this.lineFields[fieldIndex].Length).Trim();
                fieldIndex++;
                bool hasDeepEquation = this.lineFields.Count > 2;
                if (hasDeepEquation)
                {
                    subcatch.GwDeepFlowEqn = line.Substring(this.lineFields[fieldIndex].Length).Trim();
                }
                else
                {
                    subcatch.GwDeepFlowEqn = null;
                }
            }
            else
            {
                bool hasEquation = this.lineFields.Count > 1;
                if (hasEquation)
                {
                    subcatch.GwLatFlowEqn = line.Substring(this.lineFields[fieldIndex].Length).Trim();
                }
                else
                {
                    subcatch.GwLatFlowEqn = null;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Reads one snowpack line; needs 8 fields and a surface keyword in field 1 (error 2 if
    /// unmatched). The first line for an ID creates the pack, tells it whether the project uses US
    /// units, and makes it lastCurveId. Keyword 0 fills Data[0, 0..5] from fields 2 to 7 and
    /// FracPlowable from field 8. Keywords 1 and 2 fill Data[k, 0..6] from fields 2 to 8. These
    /// three need 9 fields. Keyword 3 fills Plowing[0..5] from fields 2 to 7 and Plowing[6] from an
    /// optional field 8. Other keyword indices change nothing.
    /// </summary>
    private int ParseSnowpack()
    {
        int errorCode = 0;
        TSnowpack tsnowpack = null;
        if (this.lineFieldCount < 8)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[1], FieldCatalog.SnowPackSurfaceKeywords, 7);
            if (keywordIndex < 0)
            {
                errorCode = this.AddError(2, this.lineFields[1]);
            }
            else
            {
                string id = this.lineFields[0];

                // An existing pack with this ID is reused, so the several surface lines of one
                // pack all land in the same object.
                if (this.Project().Lists[31].TryGetValue(id, out var snowobj))
                    tsnowpack = (TSnowpack)snowobj;
                if (tsnowpack == null)
                {
                    tsnowpack = new TSnowpack(this.Project().UnitSystem == FieldCatalog.TUnitSystem.usUS)
                    {
                        ID = id
                    };
                    try
                    {
                        this.Project().Lists[31].Add(id, tsnowpack);
                    }
                    catch
                    {
                        this.AddError(13, id);
                    }
                    this.lastCurveId = id;
                }
                switch (keywordIndex)
                {
                    case 0:
                        {
                            if (this.lineFieldCount < 9)
                            {
                                errorCode = this.AddError(1, "");
                                break;
                            }
                            for (int i = 0; i < 6; i++)
                            {
                                tsnowpack.Data[0, i] = this.lineFields[i + 2];
                            }
                            if (this.lineFieldCount < 9)
                            {
                                break;
                            }
                            tsnowpack.FracPlowable = this.lineFields[8];
                            break;
                        }
                    case 1:
                    case 2:
                        {
                            if (this.lineFieldCount < 9)
                            {
                                errorCode = this.AddError(1, "");
                                break;
                            }
                            for (int i = 0; i < 7; i++)
                            {
                                tsnowpack.Data[keywordIndex, i] = this.lineFields[i + 2];
                            }
                            break;
                        }
                    case 3:
                        for (int i = 0; i < 6; i++)
                        {
                            tsnowpack.Plowing[i] = this.lineFields[i + 2];
                        }
                        if (this.lineFieldCount >= 9)
                        {
                            tsnowpack.Plowing[6] = this.lineFields[8];
                        }
                        break;
                }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Needs 2 fields. The node is registered in nodesById, where a repeated ID leaves the first
    /// entry. Only then does ApplyNodeDefaults give it defaults, so the fields written afterwards
    /// override them and any field the line omits keeps its default. Field 1 goes to Data[7] and
    /// fields 2 to 5 go to Data[8..11]. A duplicate in list 4 is error 13.
    /// </summary>
    private int ParseJunction()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TNode tnode = new TNode(4)
        {
            ID = id
        };
        try
        {
            this.nodesById.Add(id, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().ApplyNodeDefaults(tnode);
        tnode.Data[7] = this.lineFields[1];
        if (this.lineFieldCount > 2)
        {
            tnode.Data[8] = this.lineFields[2];
        }
        if (this.lineFieldCount > 3)
        {
            tnode.Data[9] = this.lineFields[3];
        }
        if (this.lineFieldCount > 4)
        {
            tnode.Data[10] = this.lineFields[4];
        }
        if (this.lineFieldCount > 5)
        {
            tnode.Data[11] = this.lineFields[5];
        }
        tnode.Data[3] = this.lineComment;
        try
        {
            this.Project().Lists[4].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.AddError(13, id);
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Needs 3 fields. Field 2 is the outfall type, matched against OutfallTypeKeywords, and an
    /// unmatched word counts as type 0. Types 2 to 5 carry one parameter in field 3, stored in
    /// Data[11..14] by type, which moves the gate flag to field 4 and the route-to field to field
    /// 5. Types 0 and 1 have the gate at field 3 and route-to at field 4. Example: with type 3, "O1
    /// 10 T P G R" gives Data[12] = P, Data[8] = G and Data[9] = R.
    /// </summary>
    private int ParseOutfall()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        int num = 4;
        string id = this.lineFields[0];
        TNode tnode = new TNode(5)
        {
            ID = id
        };
        try
        {
            this.nodesById.Add(id, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().ApplyNodeDefaults(tnode);
        tnode.Data[7] = this.lineFields[1];
        int outfallType = AppHelpers.FindPrefixIndex(this.lineFields[2], FieldCatalog.OutfallTypeKeywords, 4);
        if (outfallType < 0)
        {
            outfallType = 0;
        }
        if (outfallType > 1 && this.lineFieldCount >= 4)
        {
            switch (outfallType)
            {
                case 2:
                    tnode.Data[11] = this.lineFields[3];
                    break;
                case 3:
                    tnode.Data[12] = this.lineFields[3];
                    break;
                case 4:
                    tnode.Data[13] = this.lineFields[3];
                    break;
                case 5:
                    tnode.Data[14] = this.lineFields[3];
                    break;
            }
            num = 5;
            if (this.lineFieldCount >= 5)
            {
                tnode.Data[8] = this.lineFields[4];
            }
        }
        else if (this.lineFieldCount >= 4)
        {
            tnode.Data[8] = this.lineFields[3];
        }
        if (this.lineFieldCount > num)
        {
            tnode.Data[9] = this.lineFields[num];
        }
        // The canonical keyword is stored, not the text from the file, so an unmatched type is
        // saved as the first keyword.
        tnode.Data[10] = FieldCatalog.OutfallTypeKeywords[outfallType];
        tnode.Data[3] = this.lineComment;
        try
        {
            this.Project().Lists[5].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.AddError(13, id);
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Needs 6 fields. The node is added to list 7 before its fields are read. An error 1 from a
    /// shape with too few parameters therefore leaves a node holding defaults and the fields
    /// written so far. Fields 1 to 3 go to Data[7..9] and the shape word in field 4 to Data[14].
    /// Its index in StorageShapeValues decides how many parameters follow and where they go, and
    /// nextField then points at the first field after them.
    /// </summary>
    private int ParseStorage()
    {
        int nextField = 6;
        if (this.lineFieldCount < 6)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TNode tnode = new TNode(7)
        {
            ID = id
        };
        try
        {
            this.nodesById.Add(id, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().ApplyNodeDefaults(tnode);
        try
        {
            this.Project().Lists[7].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.AddError(13, id);
            return result;
        }
        tnode.Data[7] = this.lineFields[1];
        tnode.Data[8] = this.lineFields[2];
        tnode.Data[9] = this.lineFields[3];
        tnode.Data[14] = this.lineFields[4];
        int shapeIndex = SwmmInputWriter.IndexOfOption(FieldCatalog.StorageShapeValues, this.lineFields[4]);
        // Shape index 1 takes one parameter into Data[18] and leaves nextField at 6. Index 0 needs
        // 7 fields and takes two or three values into Data[15..17]. Indices 2 to 5 put their first
        // two values into Data[19] and Data[20]; 3 and 5 add a third into Data[21], and 4 adds one
        // into Data[22]. Shapes 0 and 2 to 5 all resume at field 8, so for shape 2 field 7 is not
        // read. An unknown shape stores no parameter and resumes at field 6.
        if (shapeIndex == 1)
        {
            tnode.Data[18] = this.lineFields[5];
        }
        else if (shapeIndex == 0)
        {
            if (this.lineFieldCount < 7)
            {
                return this.AddError(1, "");
            }
            tnode.Data[15] = this.lineFields[5];
            tnode.Data[16] = this.lineFields[6];
            if (this.lineFieldCount >= 8)
            {
                tnode.Data[17] = this.lineFields[7];
            }
            nextField = 8;
        }
        else if (shapeIndex == 2)
        {
            if (this.lineFieldCount < 7)
            {
                return this.AddError(1, "");
            }
            tnode.Data[19] = this.lineFields[5];
            tnode.Data[20] = this.lineFields[6];
            nextField = 8;
        }
        else if (shapeIndex == 3 || shapeIndex == 5)
        {
            if (this.lineFieldCount < 8)
            {
                return this.AddError(1, "");
            }
            tnode.Data[19] = this.lineFields[5];
            tnode.Data[20] = this.lineFields[6];
            tnode.Data[21] = this.lineFields[7];
            nextField = 8;
        }
        else if (shapeIndex == 4)
        {
            if (this.lineFieldCount < 8)
            {
                return this.AddError(1, "");
            }
            tnode.Data[19] = this.lineFields[5];
            tnode.Data[20] = this.lineFields[6];
            tnode.Data[22] = this.lineFields[7];
            nextField = 8;
        }
        // The first remaining field goes to Data[10] in the newer format and to Data[11]
        // otherwise, and the next goes to Data[12]. Three or more further fields are a seepage
        // triple copied into InfilData[0..2], with the middle one also in Data[13]. One or two
        // further fields give a single value stored in Data[13] and InfilData[1]. Example with
        // nextField 6: with 11 fields, fields 8, 9 and 10 fill InfilData and Data[13] is field 9;
        // with 9 fields, field 8 fills Data[13] and InfilData[1].
        if (this.lineFieldCount > nextField)
        {
            if (this.newerFormat)
            {
                tnode.Data[10] = this.lineFields[nextField];
            }
            else
            {
                tnode.Data[11] = this.lineFields[nextField];
            }
            if (this.lineFieldCount > nextField + 1)
            {
                tnode.Data[12] = this.lineFields[nextField + 1];
            }
            if (this.lineFieldCount > nextField + 4)
            {
                tnode.InfilData[0] = this.lineFields[nextField + 2];
                tnode.InfilData[1] = this.lineFields[nextField + 3];
                tnode.InfilData[2] = this.lineFields[nextField + 4];
                tnode.Data[13] = this.lineFields[nextField + 3];
            }
            else if (this.lineFieldCount > nextField + 2)
            {
                tnode.Data[13] = this.lineFields[nextField + 2];
                tnode.InfilData[1] = this.lineFields[nextField + 2];
            }
        }
        tnode.Data[3] = this.lineComment;
        return 0;
    }

    /// <summary>
    /// Needs 4 fields. Field 1 goes to Data[7], field 2 to Data[12] and the upper-cased type in
    /// field 3 to Data[13]. OVERFLOW has no parameter. CUTOFF and TABULAR have one in field 4
    /// (Data[14] or Data[15]). WEIR has three in fields 4 to 6 (Data[16..18]) and needs 7 fields.
    /// Any other type, or WEIR with fewer fields, is error 2. The fields after the parameters are
    /// copied in order to Data[8] on, but only when no error occurred, and that includes error 13
    /// for a duplicate ID.
    /// </summary>
    private int ParseDivider()
    {
        int errorCode;
        if (this.lineFieldCount < 4)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            errorCode = 0;
            string id = this.lineFields[0];
            TNode tnode = new TNode(6)
            {
                ID = id
            };
            try
            {
                this.nodesById.Add(id, tnode);
            }
            catch
            {
            }
            tnode.X = 0.0;
            tnode.Y = 0.0;
            this.Project().ApplyNodeDefaults(tnode);
            try
            {
                this.Project().Lists[6].Add(tnode.ID, tnode);
            }
            catch
            {
                errorCode = this.AddError(13, id);
            }
            string dividerType = this.lineFields[3].ToUpper();
            tnode.Data[3] = this.lineComment;
            tnode.Data[7] = this.lineFields[1];
            tnode.Data[12] = this.lineFields[2];
            tnode.Data[13] = dividerType;
            // i is the index of the first trailing field: 4 for OVERFLOW, 7 for WEIR and 5
            // otherwise. Example: "D1 10 C1 CUTOFF 5 12 0 0" sets Data[14] = 5 and Data[8..10] =
            // 12, 0, 0.
            int i = 5;
            if (dividerType == "OVERFLOW")
            {
                i = 4;
            }
            else if (dividerType == "CUTOFF")
            {
                tnode.Data[14] = this.lineFields[4];
            }
            else if (dividerType == "TABULAR")
            {
                tnode.Data[15] = this.lineFields[4];
            }
            else if (dividerType == "WEIR" && this.lineFieldCount >= 7)
            {
                tnode.Data[16] = this.lineFields[4];
                tnode.Data[17] = this.lineFields[5];
                tnode.Data[18] = this.lineFields[6];
                i = 7;
            }
            else
            {
                errorCode = this.AddError(2, this.lineFields[3]);
            }
            if (errorCode == 0 && this.lineFieldCount > i)
            {
                for (int j = i; j < this.lineFieldCount; j++)
                {
                    tnode.Data[8 + j - i] = this.lineFields[j];
                }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Needs 7 fields. AddLink registers the link and its result is returned. Fields 3 to 6 go to
    /// Data[5..8], and the optional fields 7 and 8 go to Data[9] and Data[10], whatever AddLink
    /// returned.
    /// </summary>
    private int ParseConduit()
    {
        if (this.lineFieldCount < 7)
        {
            return this.AddError(1, "");
        }
        TLink tlink = new TLink(8);
        int errorCode = this.AddLink(8, tlink);
        tlink.Data[5] = this.lineFields[3];
        tlink.Data[6] = this.lineFields[4];
        tlink.Data[7] = this.lineFields[5];
        tlink.Data[8] = this.lineFields[6];
        if (this.lineFieldCount > 7)
        {
            tlink.Data[9] = this.lineFields[7];
        }
        if (this.lineFieldCount > 8)
        {
            tlink.Data[10] = this.lineFields[8];
        }
        tlink.Data[3] = this.lineComment;
        return errorCode;
    }

    /// <summary>
    /// Needs 4 fields. When field 3 matches a PumpTypeKeywords entry the values start at field 4,
    /// otherwise at field 3, so both line forms read the same. The first value goes to Data[5] and
    /// up to three more to Data[6..8]. Example: in a line with no type word, field 3 goes to
    /// Data[5] and fields 4, 5 and 6, where present, go to Data[6..8].
    /// </summary>
    private int ParsePump()
    {
        if (this.lineFieldCount < 4)
        {
            return this.AddError(1, "");
        }
        TLink tlink = new TLink(9);
        int result = this.AddLink(9, tlink);
        int num;
        if (AppHelpers.FindPrefixIndex(this.lineFields[3], FieldCatalog.PumpTypeKeywords, 5) >= 0)
        {
            num = 4;
        }
        else
        {
            num = 3;
        }
        tlink.Data[5] = this.lineFields[num];
        if (this.lineFieldCount > num + 1)
        {
            tlink.Data[6] = this.lineFields[num + 1];
        }
        if (this.lineFieldCount > num + 2)
        {
            tlink.Data[7] = this.lineFields[num + 2];
        }
        if (this.lineFieldCount > num + 3)
        {
            tlink.Data[8] = this.lineFields[num + 3];
        }
        tlink.Data[3] = this.lineComment;
        return result;
    }

    /// <summary>
    /// Needs 6 fields. Fields 3, 4 and 5 go to Data[5], Data[9] and Data[10], and the optional
    /// fields 6 and 7 go to Data[11] and Data[12]. AddLink's result is returned.
    /// </summary>
    private int ParseOrifice()
    {
        if (this.lineFieldCount < 6)
        {
            return this.AddError(1, "");
        }
        TLink tlink = new TLink(10);
        int result = this.AddLink(10, tlink);
        tlink.Data[5] = this.lineFields[3];
        tlink.Data[9] = this.lineFields[4];
        tlink.Data[10] = this.lineFields[5];
        if (this.lineFieldCount >= 7)
        {
            tlink.Data[11] = this.lineFields[6];
        }
        if (this.lineFieldCount >= 8)
        {
            tlink.Data[12] = this.lineFields[7];
        }
        tlink.Data[3] = this.lineComment;
        return result;
    }

    /// <summary>
    /// Needs 6 fields. Field 3, upper-cased, goes to Data[5], fields 4 and 5 to Data[9] and
    /// Data[10], and the optional fields 6 to 8 to Data[11..13]. Fields 9 to 12 are optional too,
    /// and a "*" in any of them leaves the value already there. They map out of order: field 9 to
    /// Data[14], fields 10 and 11 to Data[16] and Data[17], and field 12 to Data[15].
    /// </summary>
    private int ParseWeir()
    {
        if (this.lineFieldCount < 6)
        {
            return this.AddError(1, "");
        }
        TLink tlink = new TLink(11);
        int result = this.AddLink(11, tlink);
        tlink.Data[5] = this.lineFields[3].ToUpper();
        tlink.Data[9] = this.lineFields[4];
        tlink.Data[10] = this.lineFields[5];
        if (this.lineFieldCount >= 7)
        {
            tlink.Data[11] = this.lineFields[6];
        }
        if (this.lineFieldCount >= 8)
        {
            tlink.Data[12] = this.lineFields[7];
        }
        if (this.lineFieldCount >= 9)
        {
            tlink.Data[13] = this.lineFields[8];
        }
        if (this.lineFieldCount >= 10)
        {
            bool hasValue = !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[9], "*");
            if (hasValue)
            {
                tlink.Data[14] = this.lineFields[9];
            }
        }
        // Fields 10 and 11 are read only as a pair, so a line with exactly 11 fields ignores field
        // 10.
        if (this.lineFieldCount >= 12)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[10], "*"))
            {
                tlink.Data[16] = this.lineFields[10];
            }
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[11], "*"))
            {
                tlink.Data[17] = this.lineFields[11];
            }
        }
        if (this.lineFieldCount >= 13 && !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[12], "*"))
        {
            tlink.Data[15] = this.lineFields[12];
        }
        tlink.Data[3] = this.lineComment;
        return result;
    }

    /// <summary>
    /// Needs 6 fields. The value in field 3 goes to Data[5] and the rating type in field 4 to
    /// Data[7]. A bare TABULAR or FUNCTIONAL is rewritten to its "/DEPTH" form and
    /// SetHasChanged(false) is called on the project. A type containing TABULAR takes one name from
    /// field 5. Other types need 7 fields for two coefficients in fields 5 and 6. The next field,
    /// where present, goes to Data[6].
    /// </summary>
    private int ParseOutlet()
    {
        if (this.lineFieldCount < 6)
        {
            return this.AddError(1, "");
        }
        TLink tlink = new TLink(12);
        int errorCode = this.AddLink(12, tlink);
        tlink.Data[5] = this.lineFields[3];
        bool isTabular = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[4], "TABULAR");
        if (isTabular)
        {
            this.Project().SetHasChanged(false);
            this.lineFields[4] = "TABULAR/DEPTH";
        }
        bool isFunctional = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[4], "FUNCTIONAL");
        if (isFunctional)
        {
            this.Project().SetHasChanged(false);
            this.lineFields[4] = "FUNCTIONAL/DEPTH";
        }
        tlink.Data[7] = this.lineFields[4];
        int nextField;
        if (this.lineFields[4].IndexOf("TABULAR", StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
            tlink.Data[10] = this.lineFields[5];
            nextField = 6;
        }
        else
        {
            if (this.lineFieldCount < 7)
            {
                errorCode = this.AddError(1, "");
                return errorCode;
            }
            tlink.Data[8] = this.lineFields[5];
            tlink.Data[9] = this.lineFields[6];
            nextField = 7;
        }
        if (this.lineFieldCount > nextField)
        {
            tlink.Data[6] = this.lineFields[nextField];
        }
        tlink.Data[3] = this.lineComment;
        return errorCode;
    }

    /// <summary>
    /// Compares two words after trimming them and upper-casing them with the current culture; both
    /// must be non-null.
    /// </summary>
    private bool SameKeyword(string first, string second)
    {
        first = first.Trim().ToUpper();
        second = second.Trim().ToUpper();
        return first == second;
    }

    /// <summary>
    /// Sets a link's cross-section. The link must be in linksById (error 5) and the shape word must
    /// be a known shape (error 2). The shape index then decides which fields are read for conduits
    /// (ObjType 8), orifices (10) and weirs (11). Other link types accept the line and change
    /// nothing.
    /// </summary>
    private int ParseCrossSection()
    {
        if (this.xsectShapes == null)
        {
            this.xsectShapes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < FormXsect.GetShapes().Length; i++)
            {
                this.xsectShapes.Add(FormXsect.GetShapes()[i].values[0], i);
            }
        }
        int errorCode;
        if (this.lineFieldCount < 3)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            string id = this.lineFields[0];
            linksById.TryGetValue(id, out var tlink);
            if (tlink == null)
            {
                errorCode = this.AddError(5, this.lineFields[0]);
            }
            else if (!this.xsectShapes.ContainsKey(this.lineFields[1]))
            {
                errorCode = this.AddError(2, this.lineFields[1]);
            }
            else
            {
                this.xsectShapes.TryGetValue(this.lineFields[1], out var b);
                switch (tlink.ObjType)
                {
                    // For conduits the shape word goes to Data[16]. Shapes 5 and 6 take one name
                    // from field 2, into Data[22] or Data[26], and set Data[17] to "0". Other
                    // shapes need 6 fields: fields 2 to 5 go to Data[17..20], and the optional
                    // fields 6 and 7 go to Data[21] and Data[24]. For shape 24, field 3 is also
                    // put in Data[23] and Data[18] becomes "0".
                    case 8:
                        tlink.Data[16] = this.lineFields[1];
                        if (b == 5)
                        {
                            tlink.Data[22] = this.lineFields[2];
                            tlink.Data[17] = "0";
                            errorCode = 0;
                        }
                        else
                        {
                            if (b == 6)
                            {
                                tlink.Data[26] = this.lineFields[2];
                                tlink.Data[17] = "0";
                                errorCode = 0;
                            }
                            else
                            {
                                if (this.lineFieldCount < 6)
                                {
                                    errorCode = this.AddError(1, "");
                                }
                                else
                                {
                                    tlink.Data[17] = this.lineFields[2];
                                    tlink.Data[18] = this.lineFields[3];
                                    tlink.Data[19] = this.lineFields[4];
                                    tlink.Data[20] = this.lineFields[5];
                                    if (this.lineFieldCount > 6)
                                    {
                                        tlink.Data[21] = this.lineFields[6];
                                    }
                                    if (this.lineFieldCount > 7)
                                    {
                                        tlink.Data[24] = this.lineFields[7];
                                    }
                                    if (b == 24)
                                    {
                                        tlink.Data[23] = this.lineFields[3];
                                        tlink.Data[18] = "0";
                                    }
                                    errorCode = 0;
                                }
                            }
                        }
                        break;
                    case 10:
                        // Orifices accept only shapes 7 and 10 and store the shape word and fields
                        // 2 and 3. Weirs accept only shapes 0 to 2 and store fields 2 to 4. Any
                        // other shape is error 9.
                        switch (b)
                        {
                            case 7:
                            case 10:
                                tlink.Data[6] = this.lineFields[1];
                                tlink.Data[7] = this.lineFields[2];
                                tlink.Data[8] = this.lineFields[3];
                                errorCode = 0;
                                break;
                            default:
                                errorCode = this.AddError(9, this.lineFields[0]);
                                break;
                        }
                        break;
                    case 11:
                        {
                            if (b == 0 || b == 1 || b == 2)
                            {
                                tlink.Data[6] = this.lineFields[2];
                                tlink.Data[7] = this.lineFields[3];
                                tlink.Data[8] = this.lineFields[4];
                                errorCode = 0;
                            }
                            else
                            {
                                errorCode = this.AddError(9, this.lineFields[0]);
                            }
                            break;
                        }
                    default:
                        errorCode = 0;
                        break;
                }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Needs 8 fields. An existing street with the same ID is updated in place, and the line's
    /// comment is kept only when the street is created. Fields 1 to 6 go to Data[1..6].
    /// </summary>
    private int ParseStreet()
    {
        if (this.lineFieldCount < 8)
        {
            return this.AddError(1, string.Empty);
        }
        string id = this.lineFields[0];
        TStreet tstreet;
        if (this.Project().Lists[35].ContainsKey(id))
        {
            this.Project().Lists[35].TryGetValue(id, out var tObj);
            tstreet = (TStreet)tObj;
        }
        else
        {
            tstreet = new TStreet();
            tstreet.ID = id;
            tstreet.Comment = this.lineComment;
            this.Project().Lists[35].Add(id, tstreet);
        }
        for (int i = 1; i < 7; i++)
        {
            tstreet.Data[i] = this.lineFields[i];
        }
        // Field 7 goes to Data[0]; fields 8–10, where given, go to Data[7]–Data[9].
        tstreet.Data[0] = this.lineFields[7];
        for (int i = 7; i < 10 && i + 1 < this.lineFieldCount; i++)
        {
            tstreet.Data[i] = this.lineFields[i + 1];
        }
        return 0;
    }

    /// <summary>
    /// Reads one transect record, chosen by the keyword in field 0. NC stores three values for the
    /// transects that follow, X1 starts a new transect, and GR adds station/elevation points to the
    /// latest one. Other keywords are ignored and return 0.
    /// </summary>
    private int ParseTransect()
    {
        int errorCode = 0;
        if (this.SameKeyword(this.lineFields[0], "NC"))
        {
            // An NC line with fewer than 4 fields is error 1 and keeps the previous NC values; its
            // comment is kept in either case.
            if (this.lineFieldCount < 4)
            {
                errorCode = this.AddError(1, "");
            }
            else
            {
                for (int i = 1; i < 4; i++)
                {
                    this.transectNcValues[i - 1] = this.lineFields[i];
                }
            }
            this.transectComment = this.lineComment;
            return errorCode;
        }
        // An X1 line with no ID is skipped without error. A duplicate ID is error 13 but leaves
        // lastTransectId set to that ID, so the following GR lines go to the existing transect
        // with that ID.
        if (this.SameKeyword(this.lineFields[0], "X1"))
        {
            if (this.lineFieldCount < 2)
            {
                return errorCode;
            }
            string transectId = this.lineFields[1];
            TTransect ttransect = new TTransect();
            ttransect.ID = transectId;
            this.lastTransectId = transectId;
            if (this.lineComment.Length > 0)
            {
                this.transectComment = this.lineComment;
            }
            ttransect.Comment = this.transectComment;
            if (this.Project().Lists[24].ContainsKey(transectId))
            {
                errorCode = this.AddError(13, transectId);
                return errorCode;
            }
            try
            {
                this.Project().Lists[24].Add(transectId, ttransect);
            }
            catch
            {
                this.AddError(13, transectId);
            }
            ttransect.Data[0] = this.transectNcValues[0];
            ttransect.Data[1] = this.transectNcValues[1];
            ttransect.Data[2] = this.transectNcValues[2];
            // X1 needs 10 fields for its data. Fields 3 and 4 go to Data[3] and Data[4], field 7
            // to Data[7], and fields 8 and 9 to Data[5] and Data[6]; fields 2, 5 and 6 are not
            // stored. With fewer fields the transect keeps only the NC values and error 1 is
            // returned.
            if (this.lineFieldCount < 10)
            {
                errorCode = this.AddError(1, "");
            }
            else
            {
                ttransect.Data[3] = this.lineFields[3];
                ttransect.Data[4] = this.lineFields[4];
                ttransect.Data[7] = this.lineFields[7];
                ttransect.Data[5] = this.lineFields[8];
                ttransect.Data[6] = this.lineFields[9];
            }
            return errorCode;
        }
        else
        {
            // GR fields after the keyword are read as pairs, the first of each pair into Ydata and
            // the second into Xdata. Example: "GR 100 0 98 10" adds Y 100 and 98 and X 0 and 10. A
            // lone trailing field is ignored. A pair that is not numeric logs error 10, but the
            // loop goes on and the line still returns 0. With no transects at all, or when the
            // latest ID is not found, the line is error 10.
            if (this.SameKeyword(this.lineFields[0], "GR"))
            {
                if (this.Project().Lists[24].Count == 0)
                {
                    errorCode = this.AddError(10, "");
                }
                else
                {
                    if (this.Project().Lists[24].TryGetValue(this.lastTransectId, out var hydrobj) && hydrobj != null)
                    {
                        TTransect ttransect = (TTransect)hydrobj;
                        for (int i = 1; i + 1 < this.lineFieldCount; i += 2)
                        {
                            double y;
                            double x;
                            if (AppHelpers.TryParseDouble(this.lineFields[i], out y) && AppHelpers.TryParseDouble(this.lineFields[i + 1], out x))
                            {
                                ttransect.Ydata.Add(y);
                                ttransect.Xdata.Add(x);
                            }
                            else
                            {
                                this.AddError(10, "Invalid staion/elevation pair for transect " + this.lastTransectId);
                            }
                        }
                    }
                    else
                    {
                        errorCode = this.AddError(10, Localizer2.GetLocalizedString("2770") + this.lastTransectId);
                    }
                }
                return errorCode;
            }

            return errorCode;
        }
    }

    /// <summary>
    /// Needs 4 fields and a link from linksById (error 5). Lines for links that are not conduits
    /// are accepted and ignored. For conduits, fields 1 to 3 go to Data[11..13], the optional field
    /// 4 to Data[15] and field 5 to Data[14].
    /// </summary>
    private int ParseLoss()
    {
        int errorCode;
        if (this.lineFieldCount < 4)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            string id = this.lineFields[0];
            this.linksById.TryGetValue(id, out var tlink);
            if (tlink == null)
            {
                errorCode = this.AddError(5, id);
            }
            else if (tlink.ObjType != 8)
            {
                errorCode = 0;
            }
            else
            {
                tlink.Data[11] = this.lineFields[1];
                tlink.Data[12] = this.lineFields[2];
                tlink.Data[13] = this.lineFields[3];
                if (this.lineFieldCount >= 5)
                {
                    tlink.Data[15] = this.lineFields[4];
                }
                if (this.lineFieldCount >= 6)
                {
                    tlink.Data[14] = this.lineFields[5];
                }
                errorCode = 0;
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Needs 5 fields, and an ID already in list 26 is error 13 before anything is stored. The
    /// pollutant starts from the defaults in DefProp[26], then fields 1 to 3 go to Data[1..3]. Two
    /// layouts follow. A line of exactly 5 fields, or of exactly 7 fields whose field 6 is a
    /// number, uses the short layout; every other line uses the long one.
    /// </summary>
    private int ParsePollutant()
    {
        if (this.lineFieldCount < 5)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TPollutant Pollutant = new TPollutant
        {
            ID = id
        };
        if (this.Project().Lists[26].ContainsKey(id))
        {
            return this.AddError(13, id);
        }
        AppHelpers.CopyStringArray(this.Project().DefProp[26].Data, Pollutant.Data);
        try
        {
            this.Project().Lists[26].Add(id, Pollutant);
        }
        catch
        {
            this.AddError(13, id);
        }
        Pollutant.Data[1] = this.lineFields[1];
        Pollutant.Data[2] = this.lineFields[2];
        Pollutant.Data[3] = this.lineFields[3];
        // Long layout: field 4 to Data[4], field 5 to Data[7], field 6 to Data[8], fields 7 and 8
        // to Data[9] and Data[10] when there are at least 9 fields, field 9 to Data[5] and field
        // 10 to Data[6]. Example: 7 fields ending in NO take the long layout and give Data[8] =
        // NO.
        if (this.lineFieldCount != 5)
        {
            double value;
            if (this.lineFieldCount != 7 || !AppHelpers.TryParseDouble(this.lineFields[6], out value))
            {
                Pollutant.Data[4] = this.lineFields[4];
                if (this.lineFieldCount >= 6)
                {
                    Pollutant.Data[7] = this.lineFields[5];
                }
                if (this.lineFieldCount >= 7)
                {
                    Pollutant.Data[8] = this.lineFields[6];
                }
                if (this.lineFieldCount >= 9)
                {
                    Pollutant.Data[9] = this.lineFields[7];
                    Pollutant.Data[10] = this.lineFields[8];
                }
                if (this.lineFieldCount >= 10)
                {
                    Pollutant.Data[5] = this.lineFields[9];
                }
                if (this.lineFieldCount >= 11)
                {
                    Pollutant.Data[6] = this.lineFields[10];
                }
                return 0;
            }
        }

        // Short layout: field 4 goes to Data[7] and, with 7 fields, fields 5 and 6 go to Data[9]
        // and Data[10]. Example: "P1 U a b c d 0.5" gives Data[7] = c, Data[9] = d and Data[10] =
        // 0.5.
        Pollutant.Data[7] = this.lineFields[4];
        if (this.lineFieldCount >= 7)
        {
            Pollutant.Data[9] = this.lineFields[5];
            Pollutant.Data[10] = this.lineFields[6];
        }
        return 0;
    }

    /// <summary>
    /// Creates a land use; an ID already in list 27 is error 13. It gets one empty nonpoint-source
    /// entry per pollutant already in list 26, in that list's order, so only pollutants read before
    /// the land use get an entry here. Buildup and washoff lines add missing ones through
    /// GetOrAddNonpointSource. Fields 1 to 3 go to Data[0..2] and the line comment to Data[3].
    /// </summary>
    private int ParseLanduse()
    {
        string id = this.lineFields[0];
        TLanduse lu = new TLanduse
        {
            ID = id
        };
        if (this.Project().Lists[27].ContainsKey(id))
        {
            return this.AddError(13, id);
        }
        foreach (var kvp in this.Project().Lists[26])
        {
            var nps = new TNonpointSource
            {
                ID = kvp.Value.ID
            };
            lu.NonpointSources.Add(nps);
        }
        try
        {
            this.Project().Lists[27].Add(id, lu);
        }
        catch
        {
            this.AddError(13, id);
        }
        if (this.lineFieldCount > 1)
        {
            lu.Data[0] = this.lineFields[1];
        }
        if (this.lineFieldCount > 2)
        {
            lu.Data[1] = this.lineFields[2];
        }
        if (this.lineFieldCount > 3)
        {
            lu.Data[2] = this.lineFields[3];
        }
        lu.Data[3] = this.lineComment;
        return 0;
    }

    /// <summary>
    /// Needs 7 fields. The land use (error 6) and then the pollutant (error 7) must exist in the
    /// project. The five values in fields 2 to 6 fill BuildupData[0..4] of the land use's entry for
    /// that pollutant, created if missing.
    /// </summary>
    private int ParseBuildup()
    {
        int errorCode;
        if (this.lineFieldCount < 7)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            TLanduse landUse = this.Project().FindLanduse(this.lineFields[0]);
            TPollutant basePollutant = this.Project().FindPollutant(this.lineFields[1]);
            if (landUse == null)
            {
                errorCode = this.AddError(6, this.lineFields[0]);
            }
            else if (basePollutant == null)
            {
                errorCode = this.AddError(7, this.lineFields[1]);
            }
            else
            {
                // The entry is keyed by the ID of the pollutant that FindPollutant returned.
                TNonpointSource npsinfo = landUse.GetOrAddNonpointSource(basePollutant.ID);
                for (int i = 2; i < 7; i++)
                {
                    npsinfo.BuildupData[i - 2] = this.lineFields[i];
                }
                errorCode = 0;
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Same checks and field positions as ParseBuildup, but fills WashoffData[0..4].
    /// </summary>
    private int ParseWashoff()
    {
        int errorCode;
        if (this.lineFieldCount < 7)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            TLanduse landUse = this.Project().FindLanduse(this.lineFields[0]);
            TPollutant basePollutant = this.Project().FindPollutant(this.lineFields[1]);
            if (landUse == null)
            {
                errorCode = this.AddError(6, this.lineFields[0]);
            }
            else if (basePollutant == null)
            {
                errorCode = this.AddError(7, this.lineFields[1]);
            }
            else
            {
                // Here the entry is keyed by field 1 as written in the file.
                TNonpointSource npsinfo = landUse.GetOrAddNonpointSource(this.lineFields[1]);
                for (int i = 2; i < 7; i++)
                {
                    npsinfo.WashoffData[i - 2] = this.lineFields[i];
                }
                errorCode = 0;
            }
        }
        return errorCode;
    }

    /// <summary>
    /// The subcatchment must have been read in this load, otherwise error 3. The rest of the line
    /// is land-use/percent pairs: i runs 3, 5, 7 while it does not exceed lineFieldCount, taking
    /// fields i - 2 and i - 1. Example: "S1 LU1 60 LU2 40" has 5 fields and adds (LU1, 60) then
    /// (LU2, 40); a lone trailing field is ignored. A percent that is not a number returns error 8
    /// and keeps the pairs added before it. Land-use names are not checked, and pairs are appended,
    /// so repeated lines add more.
    /// </summary>
    private int ParseCoverage()
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (ReferenceEquals(subcatch, null))
        {
            return this.AddError(3, this.lineFields[0]);
        }
        for (int i = 3; i <= this.lineFieldCount; i += 2)
        {
            double key;
            if (!AppHelpers.TryParseDouble(this.lineFields[i - 1], out key))
            {
                return this.AddError(8, this.lineFields[i - 1]);
            }
            TSubcatch.TCoverage cov = new TSubcatch.TCoverage(this.lineFields[i - 2], this.lineFields[i - 1]);
            subcatch.LandUses.Add(cov);
        }
        return 0;
    }

    /// <summary>
    /// Needs 3 fields, a node from nodesById (error 4) and a pollutant in list 26 (error 7). A new
    /// line for the same pollutant replaces the node's earlier expression. The expression is the
    /// raw text after the first occurrence of the pollutant name, trimmed, so its spacing is kept:
    /// "N1 TSS R = 0.5*TSS" stores "R = 0.5*TSS". The node's Data[6] is set to YES.
    /// </summary>
    private int ParseTreatment(string line)
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        this.nodesById.TryGetValue(this.lineFields[0], out var basenode);
        if (basenode is null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        if (!this.Project().Lists[26].ContainsKey(this.lineFields[1]))
        {
            return this.AddError(7, this.lineFields[1]);
        }
        TNode tnode = (TNode)basenode;
        if (tnode.Treatment.ContainsKey(this.lineFields[1]))
        {
            tnode.Treatment.Remove(this.lineFields[1]);
        }
        string text = line.Substring(line.IndexOf(this.lineFields[1]) + this.lineFields[1].Length).Trim();
        try
        {
            tnode.Treatment.Add(this.lineFields[1], text);
        }
        catch
        {
            this.AddError(13, this.lineFields[1]);
        }
        basenode.Data[6] = "YES";
        return 0;
    }

    /// <summary>
    /// Reads a direct inflow; needs 3 fields and a node from nodesById (error 4). Field 1 is the
    /// constituent and field 2 the time series. For FLOW, in any case, the type is FLOW and the
    /// factor 1.0, whatever fields 3 and 4 hold. For other constituents, field 3 gives the type
    /// (default CONCEN) and field 4 the factor (default 1.0). Fields 5 to 7 fill Data[4..6], with
    /// defaults 1.0, "" and "". An earlier inflow of the same constituent is replaced, and the
    /// node's Data[5] is set to YES.
    /// </summary>
    private int ParseInflow()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        this.nodesById.TryGetValue(this.lineFields[0], out var basenode);
        if (basenode is null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        TInflow tinflow = new TInflow(true);
        tinflow.Data[0] = this.lineFields[1];
        tinflow.Data[1] = this.lineFields[2];
        tinflow.Data[2] = "FLOW";
        tinflow.Data[3] = "1.0";
        if (!this.SameKeyword(tinflow.Data[0], "FLOW"))
        {
            if (this.lineFieldCount >= 4)
            {
                tinflow.Data[2] = this.lineFields[3];
            }
            else
            {
                tinflow.Data[2] = "CONCEN";
            }
            if (this.lineFieldCount >= 5)
            {
                tinflow.Data[3] = this.lineFields[4];
            }
            else
            {
                tinflow.Data[3] = "1.0";
            }
        }
        if (this.lineFieldCount >= 6)
        {
            tinflow.Data[4] = this.lineFields[5];
        }
        else
        {
            tinflow.Data[4] = "1.0";
        }
        if (this.lineFieldCount >= 7)
        {
            tinflow.Data[5] = this.lineFields[6];
        }
        else
        {
            tinflow.Data[5] = "";
        }
        if (this.lineFieldCount >= 8)
        {
            tinflow.Data[6] = this.lineFields[7];
        }
        else
        {
            tinflow.Data[6] = "";
        }
        TNode tnode = basenode as TNode;
        if (tnode != null)
        {
            if (tnode.DXInflow.ContainsKey(tinflow.Data[0]))
            {
                tnode.DXInflow.Remove(tinflow.Data[0]);
            }
            try
            {
                tnode.DXInflow.Add(tinflow.Data[0], tinflow);
            }
            catch
            {
                this.AddError(13, tinflow.Data[0]);
            }
        }
        basenode.Data[5] = "YES";
        return 0;
    }

    /// <summary>
    /// Reads a dry-weather inflow; needs 3 fields and a node (error 4). At most fields 1 to 6 go to
    /// Data[0..5], because fieldLimit is the smaller of 7 and lineFieldCount. Exceptions while
    /// copying are swallowed and keep the fields copied so far. The node's Data[5] is set to YES.
    /// </summary>
    private int ParseDryWeatherFlow()
    {
        int fieldLimit = 7;
        if (7 > this.lineFieldCount)
        {
            fieldLimit = this.lineFieldCount;
        }
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        this.nodesById.TryGetValue(this.lineFields[0], out var basenode);
        if (basenode == null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        TInflow tinflow = new TInflow(false)
        {
            project = this.Project()
        };
        try
        {
            for (int i = 1; i < fieldLimit; i++)
            {
                tinflow.Data[i - 1] = this.lineFields[i];
            }
        }
        catch
        {
        }
        string constituent = this.lineFields[1];
        TNode tnode = (TNode)basenode;
        // A repeated constituent does not discard the earlier inflow: the new one takes its place
        // in DWInflow and holds it in chainedInflow. Example: two FLOW lines leave the second in
        // the dictionary, with the first chained behind it.
        if (tnode.DWInflow.ContainsKey(constituent))
        {
            tnode.DWInflow.TryGetValue(constituent, out var inflow);
            tnode.DWInflow.Remove(constituent);
            tinflow.chainedInflow = inflow;
        }
        try
        {
            tnode.DWInflow.Add(constituent, tinflow);
        }
        catch
        {
            this.AddError(13, constituent);
        }
        basenode.Data[5] = "YES";
        return 0;
    }

    /// <summary>
    /// Needs 2 fields. FindPattern searches the project, so lines for a known ID are continuation
    /// lines whose values start at field 1. The first line for an ID creates the pattern, reads its
    /// type keyword in field 1 and its values from field 2. Values are appended at pattern.Count
    /// and dropped once Data is full. Example: "P1 T a b" then "P1 c d" gives Data a, b, c, d and
    /// Count 4. An unknown type is error 2 after the pattern was added, so it stays in the list
    /// without values.
    /// </summary>
    private int ParsePattern()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TPattern pattern = this.Project().FindPattern(id);
        if (pattern == null)
        {
            pattern = new TPattern(23)
            {
                ID = id
            };
            if (this.lineComment.Length > 0)
            {
                pattern.Comment = this.lineComment;
            }
            try
            {
                this.Project().Lists[23].Add(id, pattern);
            }
            catch
            {
                this.AddError(13, id);
            }
            int patternType = AppHelpers.FindPrefixIndex(this.lineFields[1], FieldCatalog.PatternTypeKeywords, 7);
            if (patternType < 0)
            {
                return this.AddError(2, this.lineFields[1]);
            }
            pattern.PatternType = patternType;
            for (int i = 2; i < this.lineFieldCount; i++)
            {
                if (pattern.Count >= pattern.Data.Length)
                {
                    break;
                }
                pattern.Data[pattern.Count] = this.lineFields[i];
                pattern.Count++;
            }
        }
        else
        {
            for (int i = 1; i < this.lineFieldCount; i++)
            {
                if (pattern.Count >= pattern.Data.Length)
                {
                    break;
                }
                pattern.Data[pattern.Count] = this.lineFields[i];
                pattern.Count++;
            }
        }
        return 0;
    }

    /// <summary>
    /// Needs 3 fields and a node (error 4). Field 1 goes to IIGroup, and field 2, parsed as 0 when
    /// it is not a number, goes to IIArea. Data[5] becomes YES, and a repeated line overwrites both
    /// values.
    /// </summary>
    private int ParseRdii()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        this.nodesById.TryGetValue(this.lineFields[0], out var basenode);
        if (basenode == null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        TNode tnode = (TNode)basenode;
        tnode.IIGroup = this.lineFields[1];
        tnode.IIArea = AppHelpers.ParseDoubleOrZero(this.lineFields[2]);
        basenode.Data[5] = "YES";
        return 0;
    }

    /// <summary>
    /// The subcatchment must have been read in this load (error 3), the pollutant in field 1 must
    /// exist (error 7) and field 2 must be a number (error 8). Only the first pair on the line is
    /// read. It is appended to Loadings with the load kept as text, so a repeated pollutant gives a
    /// second entry.
    /// </summary>
    private int ParseLoading()
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (ReferenceEquals(subcatch, null))
        {
            return this.AddError(3, this.lineFields[0]);
        }
        if (this.Project().FindPollutant(this.lineFields[1]) == null)
        {
            return this.AddError(7, this.lineFields[1]);
        }
        double load;
        if (!AppHelpers.TryParseDouble(this.lineFields[2], out load))
        {
            return this.AddError(8, this.lineFields[2]);
        }
        TSubcatch.TLoadings cov = new TSubcatch.TLoadings(this.lineFields[1], this.lineFields[2]);
        subcatch.Loadings.Add(cov);
        return 0;
    }

    /// <summary>
    /// Reads curve lines for both sections 33 and 45. The first line of a curve has its type name
    /// in field 1 and its first X at field 2. Continuation lines start their points at field 1.
    /// FindCurve gets curveIndex when the ID equals lastCurveId and 0 otherwise. lastCurveId is
    /// shared with the hydrograph, snowpack and time-series parsers.
    /// </summary>
    private int ParseCurve()
    {
        int result;
        int listIndex = 0;
        if (this.lineFieldCount < 2)
        {
            result = this.AddError(1, "");
        }
        else
        {
            string tokenName = this.lineFields[0];
            if (tokenName == this.lastCurveId)
            {
                listIndex = this.curveIndex;
            }
            TCurve baseCurve = this.Project().FindCurve(listIndex, tokenName);
            int yField = 2;
            if (baseCurve == null)
            {
                int curveType = -1;
                // The type name must match a CurveTypeNames entry exactly, ignoring case and
                // surrounding spaces; there is no prefix matching here, and an unknown name is
                // error 2.
                for (int i = 0; i < FieldCatalog.CurveTypeNames.Length; i++)
                {
                    if (this.SameKeyword(this.lineFields[1], FieldCatalog.CurveTypeNames[i]))
                    {
                        curveType = i;
                        break;
                    }
                }
                if (curveType < 0)
                {
                    return this.AddError(2, this.lineFields[1]);
                }
                // Type index to project list: 0 goes to 14, 1 to 15, 2 to 6 share 16, and 7 to 11
                // go to 17 to 21. For list 16, CurveCode is the type index minus 2, so the five
                // types sharing that list get codes 0 to 4; every other list uses 0.
                switch (curveType)
                {
                    case 0:
                        listIndex = 14;
                        break;
                    case 1:
                        listIndex = 15;
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        listIndex = 16;
                        break;
                    case 7:
                        listIndex = 17;
                        break;
                    case 8:
                        listIndex = 18;
                        break;
                    case 9:
                        listIndex = 19;
                        break;
                    case 10:
                        listIndex = 20;
                        break;
                    case 11:
                        listIndex = 21;
                        break;
                }
                baseCurve = new TCurve(listIndex)
                {
                    ID = tokenName,
                    Comment = this.lineComment,
                    CurveType = this.lineFields[1]
                };
                if (listIndex == 16)
                {
                    baseCurve.CurveCode = curveType - 2;
                }
                else
                {
                    baseCurve.CurveCode = 0;
                }
                // A name already in the chosen list is error 13 and nothing is added. Otherwise
                // the new curve becomes the target of continuation lines through lastCurveId and
                // curveIndex.
                if (this.Project().Lists[listIndex].ContainsKey(tokenName))
                {
                    return this.AddError(13, tokenName);
                }
                try
                {
                    this.Project().Lists[listIndex].Add(tokenName, baseCurve);
                }
                catch
                {
                    this.AddError(13, tokenName);
                }
                this.lastCurveId = tokenName;
                this.curveIndex = listIndex;
                yField = 3;
            }
            if (baseCurve != null)
            {
                while (yField <= this.lineFieldCount - 1)
                {
                    // Each point takes the token before yField as X and the token at yField as Y. Text
                    // that is not a number becomes 0. On a new curve's first line, "C1 STORAGE 0
                    // 10 1 20" starts at yField = 3 and yields (0,10) and (1,20). Continuation lines
                    // start at 2 because they have no type keyword.
                    baseCurve.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[yField - 1]));
                    baseCurve.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[yField]));
                    yField += 2;
                }
                result = 0;
            }
            else
            {
                result = this.AddError(-1, tokenName);
            }
        }
        return result;
    }

    /// <summary>
    /// Needs 3 fields. A line whose ID equals lastCurveId continues lastTimeseries. Any other ID
    /// creates a series and adds it to list 22; a failed add is logged as error 13, but the new
    /// series still receives the line's values. A FILE keyword in field 1 stores the file named in
    /// field 2, made absolute, and returns 0.
    /// </summary>
    private int ParseTimeseries()
    {
        int num = -1;
        if (this.lineFieldCount < 3)
        {
            num = this.AddError(1, "");
            return num;
        }
        string seriesId = this.lineFields[0];
        TTimeseries ttimeseries;
        if (seriesId == this.lastCurveId)
        {
            ttimeseries = this.lastTimeseries;
        }
        else
        {
            ttimeseries = new TTimeseries
            {
                ID = seriesId,
                Comment = this.lineComment
            };
            try
            {
                this.Project().Lists[22].Add(seriesId, ttimeseries);
            }
            catch
            {
                this.AddError(13, seriesId);
            }
            this.lastCurveId = seriesId;
            this.lastTimeseries = ttimeseries;
        }
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "FILE"))
        {
            string fName = this.lineFields[2];
            this.MakePathAbsolute(ref fName);
            ttimeseries.Filename = fName;
            num = 0;
            return 0;
        }
        int slot = 1;
        int field = 1;
        string date = "";
        string time = date;
        string value = date;
        // Fields are read in a cycle of date, time, value, and each triple read is added. Only a
        // line with an odd number of fields after the ID starts with a date: ID, time, value (and
        // more time, value pairs) has none.
        while (field < this.lineFieldCount)
        {
            switch (slot)
            {
                case 1:
                    {
                        try
                        {
                            // lineFields.Count includes the ID, so an even count means an odd
                            // number of fields after it. Example: "TS 01/01/2000 00:00 1.0 01:00
                            // 2.0" has 6 fields: the date, 00:00 and 1.0 form the first point, and
                            // 01:00 and 2.0 reuse the same date. "TS 0:00 1 1:00 2" has 5 fields,
                            // so no date is read and each point's date is "".
                            if (this.lineFields.Count % 2 == 0 && field <= 3)
                            {
                                date = this.lineFields[field];
                                field++;
                                if (field >= this.lineFieldCount)
                                {
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                        slot = 2;
                        break;
                    }
                case 2:
                    time = this.lineFields[field];
                    field++;
                    if (field < this.lineFieldCount)
                    {
                        slot = 3;
                    }
                    break;
                case 3:
                    // A value that is not a number rejects the rest of the line.
                    if (!AppHelpers.TryParseDouble(this.lineFields[field], out double number))
                    {
                        return this.AddError(1, "");
                    }
                    value = this.lineFields[field];
                    ttimeseries.Dates.Add(date);
                    ttimeseries.Times.Add(time);
                    ttimeseries.Values.Add(value);
                    num = 0;
                    slot = 1;
                    field++;
                    break;
            }
        }
        // A line that added no point, for example because it ended before a value, is error 1.
        if (num == -1)
        {
            num = this.AddError(1, "");
        }
        return num;
    }

    /// <summary>
    /// Stores YES only when field 1 is YES in any case; a missing value or any other word stores
    /// NO.
    /// </summary>
    private void SetYesNoOption(int optionIndex)
    {
        bool isYes = this.lineFieldCount >= 2 && this.SameKeyword(this.lineFields[1], "YES");
        if (isYes)
        {
            this.Project().Options.Data[optionIndex] = "YES";
        }
        else
        {
            this.Project().Options.Data[optionIndex] = "NO";
        }
    }

    /// <summary>
    /// Handles report options. CONTROLS and INPUT set options 24 and 25. AVERAGES sets
    /// ReportAverage only for exactly two fields with YES. Everything else goes to
    /// ParseReportObjects. The line always returns 0, so an error that ParseReportObjects logs does
    /// not add to errorLineCount.
    /// </summary>
    private int ParseReport()
    {
        if (this.SameKeyword(this.lineFields[0], "CONTROLS"))
        {
            this.SetYesNoOption(24);
        }
        else if (this.SameKeyword(this.lineFields[0], "INPUT"))
        {
            this.SetYesNoOption(25);
        }
        else if (this.SameKeyword(this.lineFields[0], "AVERAGES"))
        {
            this.Project().Options.ReportAverage = (this.lineFields.Count == 2 ? AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "YES") : false);
        }
        else
        {
            this.ParseReportObjects();
        }
        return 0;
    }

    /// <summary>
    /// The key in field 0 is matched by containment, without regard to case, against SUBCATCH, NODE
    /// and LINK in that order, so SUBCATCHMENTS, NODES and LINKS all match. A key with none of them
    /// is kept verbatim by appending the whole current line, comment included, to Options.Report. A
    /// matching key needs a second field (error 1). ALL and NONE set or clear the matching
    /// report-all flag; any other list of names is appended to the name list and clears that flag.
    /// </summary>
    private void ParseReportObjects()
    {
        string[] kinds = new string[]
        {
            "SUBCATCH",
            "NODE",
            "LINK"
        };
        string key = this.lineFields[0];
        int kindIndex = -1;
        int i = 0;
        while (i < kinds.Length)
        {
            bool matches = key.IndexOf(kinds[i], StringComparison.InvariantCultureIgnoreCase) >= 0;
            if (matches)
            {
                kindIndex = i;
                break;
            }
            i++;
        }
        if (kindIndex < 0)
        {
            this.Project().Options.Report.Add(this.currentLine);
        }
        else if (this.lineFields.Count < 2)
        {
            this.AddError(1, "");
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "ALL"))
        {
            if (kindIndex == 0)
            {
                this.Project().ReportAllSub = true;
            }
            else if (kindIndex == 1)
            {
                this.Project().ReportAllNodes = true;
            }
            else if (kindIndex == 2)
            {
                this.Project().ReportAllLinks = true;
            }
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NONE"))
        {
            if (kindIndex == 0)
            {
                this.Project().ReportAllSub = false;
            }
            else if (kindIndex == 1)
            {
                this.Project().ReportAllNodes = false;
            }
            else if (kindIndex == 2)
            {
                this.Project().ReportAllLinks = false;
            }
        }
        else if (kindIndex == 0)
        {
            for (i = 1; i < this.lineFields.Count; i++)
            {
                this.Project().SubNames.Add(this.lineFields[i]);
            }
            // The flag is cleared only when the list holds names, and names accumulate over
            // successive lines.
            if (this.Project().SubNames.Count > 0)
            {
                this.Project().ReportAllSub = false;
            }
        }
        else if (kindIndex == 1)
        {
            for (i = 1; i < this.lineFields.Count; i++)
            {
                this.Project().NodeNames.Add(this.lineFields[i]);
            }
            if (this.Project().NodeNames.Count > 0)
            {
                this.Project().ReportAllNodes = false;
            }
        }
        else if (kindIndex == 2)
        {
            for (i = 1; i < this.lineFields.Count; i++)
            {
                this.Project().LinkNames.Add(this.lineFields[i]);
            }
            if (this.Project().LinkNames.Count > 0)
            {
                this.Project().ReportAllLinks = false;
            }
        }
    }

    /// <summary>
    /// Every field of the line, the first one included, is added to ResidenceTimeNodes without
    /// checks, and the line always returns 0.
    /// </summary>
    private int ParseResidenceTimeNodes()
    {
        int result;
        for (int i = 0; i < this.lineFields.Count; i++)
        {
            this.Project().ResidenceTimeNodes.Add(this.lineFields[i]);
        }
        result = 0;
        return result;
    }

    /// <summary>
    /// Needs 3 fields. The file name in field 2 is made absolute, and the entry is kept as one
    /// string: field 0, field 1 and the quoted path. So "SAVE HOTSTART hot.hsf" is stored as SAVE
    /// HOTSTART followed by the quoted path of hot.hsf in the project file's folder.
    /// </summary>
    private int ParseInterfaceFile()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        string fileName = this.lineFields[2];
        this.MakePathAbsolute(ref fileName);
        this.Project().IfaceFiles.Add(this.lineFields[0] + " " + this.lineFields[1] + " \"" + fileName + "\"");
        return 0;
    }

    /// <summary>
    /// Reads one option line. Lines with fewer than 2 fields and TEMPDIR lines are ignored. The
    /// keyword index from OptionKeywordList selects a check that may rewrite the value in
    /// lineFields[1]. Only when the check leaves result at 0 is that value stored in Options.Data
    /// at the keyword's index. An unknown keyword is error 2 and stores nothing.
    /// </summary>
    private int ParseOption()
    {
        int result = 0;
        if (this.lineFieldCount < 2)
        {
            return 0;
        }
        string text = this.lineFields[0];
        if (this.SameKeyword(text, "TEMPDIR"))
        {
            return 0;
        }
        int optionIndex = AppHelpers.FindPrefixIndex(text, FieldCatalog.OptionKeywordList, 17);
        // Index 42 turns newerFormat on, so storage lines read afterwards use the newer field
        // placement.
        if (optionIndex == 42)
        {
            this.newerFormat = true;
        }
        string dateText;
        string text3;
        int index;
        double value;
        switch (optionIndex)
        {
            case -1:
                result = this.AddError(2, text);
                break;
            case 2:
                // A value of NONE stores YES in Options.Data[32] and the second routing keyword as
                // the routing model, then returns at once without the final store. Older routing
                // names are translated by position in OldRoutingModelKeywords into the current
                // names.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NONE"))
                {
                    this.Project().Options.Data[32] = "YES";
                    this.Project().Options.Data[optionIndex] = FieldCatalog.RoutingModelKeywords[1];
                    return result;
                }
                index = AppHelpers.FindPrefixIndex(this.lineFields[1], FieldCatalog.OldRoutingModelKeywords, 3);
                if (index >= 0)
                {
                    this.lineFields[1] = FieldCatalog.RoutingModelKeywords[index];
                }
                break;
            case 3:
            case 5:
            case 7:
                // For 3, 5 and 7 the value is parsed as a date after NormalizeDateSeparators, and
                // the normalized text is stored. For 4, 6 and 8 the text is parsed as it is. A
                // value that does not parse under numberCulture's date format is error 12.
                dateText = AppHelpers.NormalizeDateSeparators(this.lineFields[1]);
                try
                {
                    DateTime.Parse(dateText, this.numberCulture.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.lineFields[1] = dateText;
                }
                catch
                {
                    result = this.AddError(12, "");
                }
                break;
            case 4:
            case 6:
            case 8:
                dateText = this.lineFields[1];
                try
                {
                    DateTime.Parse(dateText, this.numberCulture.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.lineFields[1] = dateText;
                }
                catch
                {
                    result = this.AddError(12, "");
                }
                break;
            case 9:
            case 10:
                // These values carry no year. A fixed year is appended only for the parse check,
                // and the value is stored without it. Example: "03/15" is checked as "03/15/1947".
                dateText = AppHelpers.NormalizeDateSeparators(this.lineFields[1]);
                text3 = dateText + "/1947";
                try
                {
                    DateTime.Parse(text3, this.numberCulture.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.lineFields[1] = dateText;
                }
                catch (Exception)
                {
                    result = this.AddError(12, "");
                }
                break;
            case 15:
                dateText = this.lineFields[1];
                // A plain number is stored unchanged. Any other text is read by ParseDayFraction
                // and turned into whole seconds, so a fraction of 0.25 gives 21600. A result of
                // zero or less is error 11.
                if (!AppHelpers.TryParseDouble(dateText, out value))
                {
                    value = AppHelpers.ParseDayFraction(dateText) * 86400.0;
                    if (value <= 0.0)
                    {
                        result = this.AddError(11, "");
                    }
                    else
                    {
                        this.lineFields[1] = Math.Round(value, 0).ToString();
                    }
                }
                break;
            case 17:
                // Empty text becomes NONE. A number shorter than 4 characters becomes NONE when it
                // is 0 and PARTIAL otherwise, so "1" gives PARTIAL. Longer text is stored
                // unchanged.
                dateText = this.lineFields[1];
                if (string.IsNullOrEmpty(dateText))
                {
                    this.lineFields[1] = "NONE";
                }
                else if (dateText.Length < 4 && AppHelpers.TryParseDouble(this.lineFields[1], out value))
                {
                    if (value == 0.0)
                    {
                        this.lineFields[1] = "NONE";
                    }
                    else
                    {
                        this.lineFields[1] = "PARTIAL";
                    }
                }
                break;
            case 18:
                // The value is multiplied by 100 and rounded with Math.Round's default
                // round-to-even rule: 0.25 gives "25" and 0.125 gives "12". Text that is not a
                // number becomes "0".
                if (AppHelpers.TryParseDouble(this.lineFields[1], out value))
                {
                    this.lineFields[1] = Convert.ToString(Math.Round(100.0 * value));
                }
                else
                {
                    this.lineFields[1] = "0";
                }
                break;
            case 21:
                {
                    // NO and NONE give NONE, SLOPE gives SLOPE, YES and FROUDE give FROUDE, and
                    // BOTH gives BOTH. All are matched in any case and stored in canonical upper
                    // case; anything else is error 2. For YES or NO, SetHasChanged(false) is also
                    // called.
                    bool isNo = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NO");
                    bool isYes = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "YES");
                    if (!isNo && !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NONE"))
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "SLOPE"))
                        {
                            this.lineFields[1] = "SLOPE";
                        }
                        else if (!isYes && !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "FROUDE"))
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "BOTH"))
                            {
                                this.lineFields[1] = "BOTH";
                            }
                            else
                            {
                                result = this.AddError(2, this.lineFields[1]);
                            }
                        }
                        else
                        {
                            this.lineFields[1] = "FROUDE";
                        }
                    }
                    else
                    {
                        this.lineFields[1] = "NONE";
                    }
                    if (isYes || isNo)
                    {
                        this.Project().SetHasChanged(false);
                    }
                    break;
                }
            case 23:
                // This option is stored as "4" whatever the file says.
                this.lineFields[1] = "4";
                break;
            case 26:
                // Only H-W or D-W, in any case, are accepted, and the value is stored as written.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "H-W") && !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "D-W"))
                {
                    result = this.AddError(2, this.lineFields[1]);
                }
                break;
            case 19:
            case 20:
            case 28:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
                // Zero, a negative value, or text that ParseDoubleOrZero reads as 0 is stored as
                // "0"; positive values are kept as written.
                value = AppHelpers.ParseDoubleOrZero(this.lineFields[1]);
                if (value <= 0.0)
                {
                    this.lineFields[1] = "0";
                }
                break;
            case 40:
                // A negative count becomes "1" and 0 becomes the processor count from
                // FormOptionsEditor; positive values are kept.
                index = AppHelpers.ToIntOrZero(this.lineFields[1]);
                if (index < 0)
                {
                    this.lineFields[1] = "1";
                }
                if (index == 0)
                {
                    this.lineFields[1] = FormOptionsEditor.GetProcessorCount().ToString();
                }
                break;
            case 41:
                // The surcharge method is stored as its canonical keyword, so a case variant or
                // prefix is normalized; an unmatched word is error 2.
                index = AppHelpers.FindPrefixIndex(this.lineFields[1], FieldCatalog.SurchargeMethodKeywords, 4);
                if (index < 0)
                {
                    result = this.AddError(2, this.lineFields[1]);
                }
                else
                {
                    this.lineFields[1] = FieldCatalog.SurchargeMethodKeywords[index];
                }
                break;
            case 12:
            case 13:
            case 14:
            case 42:
                // These values must be readable by ParseDayFraction. A return of -1 is error 11;
                // otherwise the text is stored unchanged.
                dateText = this.lineFields[1];
                if (AppHelpers.ParseDayFraction(dateText) == -1.0)
                {
                    result = this.AddError(11, "");
                }
                break;
            case 29:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
            case 43:
                // Only YES or NO, in any case, are accepted, and they are stored as written.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "YES") && !AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[1], "NO"))
                {
                    result = this.AddError(2, this.lineFields[1]);
                }
                break;
        }
        // Each check above that rejects a value sets result, and that keeps the rejected value out
        // of Options.Data.
        if (result == 0)
        {
            this.Project().Options.Data[optionIndex] = this.lineFields[1];
        }
        return result;
    }

    /// <summary>
    /// Reads a tag line; needs 3 fields. Field 0 is Gage, Subcatch, Node or Link in any case (error
    /// 2 otherwise), field 1 the object ID and field 2 the tag, which is stored in Data[4]. Gages
    /// and subcatchments are looked up in project lists 2 and 3, nodes and links in nodesById and
    /// linksById. An ID that is not found is ignored, and the line returns 0.
    /// </summary>
    private int ParseTag()
    {
        if (this.tagTypes == null)
        {
            this.tagTypes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "Gage", 0 },
                { "Subcatch", 1 },
                { "Node", 2 },
                { "Link", 3 }
            };
        }
        int errorCode = 0;
        if (this.lineFieldCount < 3)
        {
            errorCode = this.AddError(1, "");
        }
        else
        {
            int tagType;
            if (!this.tagTypes.ContainsKey(this.lineFields[0]))
            {
                tagType = -1;
                errorCode = this.AddError(2, this.lineFields[0]);
            }
            else
            {
                this.tagTypes.TryGetValue(this.lineFields[0], out tagType);
                if (tagType != -1)
                {
                    switch (tagType)
                    {
                        case 0:
                            {
                                TObject tobject;
                                this.Project().Lists[2].TryGetValue(this.lineFields[1], out tobject);
                                TRaingage raingage = null;
                                if (tobject != null)
                                {
                                    raingage = (TRaingage)tobject;
                                }
                                if (raingage != null)
                                {
                                    raingage.Data[4] = this.lineFields[2];
                                    break;
                                }
                                break;
                            }
                        case 1:
                            {
                                TObject tobject;
                                this.Project().Lists[3].TryGetValue(this.lineFields[1], out tobject);
                                TSubcatch subcatch = null;
                                if (tobject != null)
                                {
                                    subcatch = (TSubcatch)tobject;
                                }
                                if (subcatch != null)
                                {
                                    subcatch.Data[4] = this.lineFields[2];
                                    break;
                                }
                                break;
                            }
                        case 2:
                            {
                                this.nodesById.TryGetValue(this.lineFields[1], out var basenode);
                                if (basenode != null)
                                {
                                    basenode.Data[4] = this.lineFields[2];
                                    break;
                                }
                                break;
                            }
                        case 3:
                            {
                                this.linksById.TryGetValue(this.lineFields[1], out var tlink);
                                if (tlink != null)
                                {
                                    tlink.Data[4] = this.lineFields[2];
                                    break;
                                }
                                break;
                            }
                    }
                }
                else
                {
                    tagType = -1;
                    errorCode = this.AddError(2, this.lineFields[0]);
                }
            }
        }
        return errorCode;
    }

    /// <summary>
    /// Sets a rain gage's map position; needs 3 fields. An unknown gage ID is ignored and returns
    /// 0. Both coordinates must be numbers, and the first that is not gives error 8. The numbers go
    /// to X and Y, and the original text goes to Data[1] and Data[2].
    /// </summary>
    private int ParseSymbol()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        this.Project().Lists[2].TryGetValue(this.lineFields[0], out var tobject);
        TRaingage raingage = null;
        if (tobject != null)
        {
            raingage = (TRaingage)tobject;
        }
        if (raingage != null)
        {
            double x;
            if (!AppHelpers.TryParseDouble(this.lineFields[1], out x))
            {
                return this.AddError(8, this.lineFields[1]);
            }
            double y;
            if (!AppHelpers.TryParseDouble(this.lineFields[2], out y))
            {
                return this.AddError(8, this.lineFields[2]);
            }
            raingage.X = x;
            raingage.Y = y;
            raingage.Data[1] = this.lineFields[1];
            raingage.Data[2] = this.lineFields[2];
        }
        return 0;
    }

    /// <summary>
    /// Reads map settings. Keyword 0 needs four numbers in fields 1 to 4, for lower-left X and Y
    /// and then upper-right X and Y. They are applied only when all four parse and each lower-left
    /// value is strictly less than its upper-right value; a flat or inverted extent is dropped
    /// without error. Keyword 1 sets the map units. Any other keyword is error 2.
    /// </summary>
    private int ParseMap()
    {
        int errorCode = 0;
        double[] corners = new double[4];
        string a = this.lineFields[0];
        int keywordIndex = AppHelpers.FindPrefixIndex(a, FieldCatalog.MapKeywords, 4);
        switch (keywordIndex)
        {
            case 0:
                {
                    bool tooFewFields = this.lineFieldCount < 5;
                    if (tooFewFields)
                    {
                        errorCode = this.AddError(1, "");
                    }
                    else
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            bool invalidNumber = !AppHelpers.TryParseDouble(this.lineFields[i + 1], out corners[i]);
                            if (invalidNumber)
                            {
                                errorCode = this.AddError(8, this.lineFields[i]);
                            }
                        }
                        bool validExtent = errorCode == 0 && corners[0] < corners[2] && corners[1] < corners[3];
                        if (validExtent)
                        {
                            this.Project().MapDimension.LowerLeft.X = corners[0];
                            this.Project().MapDimension.LowerLeft.Y = corners[1];
                            this.Project().MapDimension.UpperRight.X = corners[2];
                            this.Project().MapDimension.UpperRight.Y = corners[3];
                            this.Project().MapDimension.HasDimension = true;
                        }
                    }
                    break;
                }
            case 1:
                {
                    bool hasUnits = this.lineFieldCount > 1;
                    if (hasUnits)
                    {
                        // Only the first character of field 1 is compared with MapUnitKeywords, so
                        // any word starting with the same letter selects the same unit. An
                        // unmatched letter is error 2, and a line without field 1 changes nothing.
                        int unitIndex = AppHelpers.FindPrefixIndex(this.lineFields[1].Substring(0, 1), FieldCatalog.MapUnitKeywords, 1);
                        bool unknownUnit = unitIndex < 0;
                        if (unknownUnit)
                        {
                            errorCode = this.AddError(2, this.lineFields[1]);
                        }
                        else
                        {
                            this.Project().MapDimension.SetMapUnits((FieldCatalog.MapUnitKind)unitIndex);
                        }
                    }
                    break;
                }
            default:
                errorCode = this.AddError(2, a);
                break;
        }
        return errorCode;
    }

    /// <summary>
    /// Reads a polygon vertex; needs 3 fields. Consecutive lines with the ID of lastPositioned skip
    /// the lookups. Otherwise the ID is looked up as a subcatchment in list 3 and, when
    /// IsSWMM52OrLater holds, as a storage node in list 7, and the object found becomes
    /// lastPositioned. An ID that matches neither is ignored and returns 0.
    /// </summary>
    private int ParsePolygon()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        if (this.lastPositioned != null && this.lastPositioned.ID == this.lineFields[0])
        {
            return this.ApplyCoordinates(this.lastPositioned);
        }
        this.Project().Lists[3].TryGetValue(this.lineFields[0], out var tobject);
        TSubcatch subcatch = tobject as TSubcatch;
        if (subcatch != null)
        {
            this.lastPositioned = subcatch;
            return this.ApplyCoordinates(subcatch);
        }
        if (this.Project().IsSWMM52OrLater())
        {
            this.Project().Lists[7].TryGetValue(this.lineFields[0], out tobject);
            TNode tnode = tobject as TNode;
            if (tnode != null)
            {
                this.lastPositioned = tnode;
                return this.ApplyCoordinates(tnode);
            }
        }
        return 0;
    }

    /// <summary>
    /// Parses X from field 1 and Y from field 2 and moves the target only when both are numbers.
    /// The first bad value is error 8, and nothing moves.
    /// </summary>
    private int ApplyCoordinates(IPositioned target)
    {
        double x;
        if (!AppHelpers.TryParseDouble(this.lineFields[1], out x))
        {
            return this.AddError(8, this.lineFields[1]);
        }
        double y;
        if (!AppHelpers.TryParseDouble(this.lineFields[2], out y))
        {
            return this.AddError(8, this.lineFields[2]);
        }
        target.MoveTo(x, y);
        return 0;
    }

    /// <summary>
    /// Reads one profile line: field 0 is the profile name, and the link IDs after it are joined
    /// with "\r" into ProfileLinks. A name seen before appends to its existing links. Example: "P1
    /// C1 C2" then "P1 C3" give "C1\rC2\rC3". Lines with fewer than 2 fields are ignored, and the
    /// method always returns 0.
    /// </summary>
    private int ParseProfile()
    {
        int errorCode = 0;
        if (this.lineFieldCount < 2)
        {
            return 0;
        }
        string profileName = this.lineFields[0].Trim();
        TProfileFavorite profileFavorite;
        if (!this.Project().Profiles.ContainsKey(profileName))
        {
            profileFavorite = new TProfileFavorite(profileName);
            this.Project().Profiles.Add(profileFavorite.Name, profileFavorite);
            // From here on profileName holds the link text being built: empty for a new profile,
            // or the old links plus "\r" for an existing one.
            profileName = string.Empty;
        }
        else
        {
            this.Project().Profiles.TryGetValue(profileName, out profileFavorite);
            profileName = profileFavorite.ProfileLinks + "\r";
        }
        for (int i = 1; i < this.lineFieldCount; i++)
        {
            if (i == 1)
            {
                profileName += this.lineFields[i];
            }
            else
            {
                profileName = profileName + "\r" + this.lineFields[i];
            }
        }
        profileFavorite.ProfileLinks = profileName;
        return errorCode;
    }

    /// <summary>
    /// Sends a data line to the parser for the current section and returns its code. Most parsers
    /// read lineFields; the groundwater-flow and treatment parsers also get the raw text so
    /// expressions keep their spacing. Sections 38, 39, 42 and 43 use base-class readers, 50 and 58
    /// use static helpers that receive this reader, and 33 and 45 share ParseCurve. Section numbers
    /// without a case, such as 22 and 54, return 0; LoadFile handles those two before dispatch.
    /// </summary>
    protected override int DispatchSection(string line)
    {
        int result;
        switch (this.currentSection)
        {
            case 1:
                result = this.ParseOption();
                break;
            case 2:
                result = this.ParseRaingage();
                break;
            case 3:
                result = this.ParseHydrograph();
                break;
            case 4:
                result = this.ParseEvaporation();
                break;
            case 5:
                result = this.ParseSubcatchment();
                break;
            case 6:
                result = this.ParseSubarea();
                break;
            case 7:
                result = this.ParseInfiltration();
                break;
            case 8:
                result = this.ParseAquifer();
                break;
            case 9:
                result = this.ParseGroundwater();
                break;
            case 10:
                result = this.ParseJunction();
                break;
            case 11:
                result = this.ParseOutfall();
                break;
            case 12:
                result = this.ParseStorage();
                break;
            case 13:
                result = this.ParseDivider();
                break;
            case 14:
                result = this.ParseConduit();
                break;
            case 15:
                result = this.ParsePump();
                break;
            case 16:
                result = this.ParseOrifice();
                break;
            case 17:
                result = this.ParseWeir();
                break;
            case 18:
                result = this.ParseOutlet();
                break;
            case 19:
                result = this.ParseCrossSection();
                break;
            case 20:
                result = this.ParseTransect();
                break;
            case 21:
                {
                    result = this.ParseLoss();
                    break;
                }
            case 23:
                result = this.ParsePollutant();
                break;
            case 24:
                result = this.ParseLanduse();
                break;
            case 25:
                result = this.ParseBuildup();
                break;
            case 26:
                result = this.ParseWashoff();
                break;
            case 27:
                result = this.ParseCoverage();
                break;
            case 28:
                result = this.ParseInflow();
                break;
            case 29:
                result = this.ParseDryWeatherFlow();
                break;
            case 30:
                result = this.ParsePattern();
                break;
            case 31:
                result = this.ParseRdii();
                break;
            case 32:
                result = this.ParseLoading();
                break;
            case 33:
                result = this.ParseCurve();
                break;
            case 34:
                result = this.ParseTimeseries();
                break;
            case 35:
                result = this.ParseReport();
                break;
            case 36:
                result = this.ParseInterfaceFile();
                break;
            case 37:
                result = this.ParseMap();
                break;
            case 38:
                result = this.ReadCoordinates();
                break;
            case 39:
                result = this.ReadVertices();
                break;
            case 40:
                result = this.ParsePolygon();
                break;
            case 41:
                result = this.ParseSymbol();
                break;
            case 42:
                result = this.ReadLabel();
                break;
            case 43:
                // The backdrop reader's result is not used, so its lines always count as
                // successful.
                this.ReadBackdrop();
                result = 0;
                break;
            case 44:
                result = this.ParseProfile();
                break;
            case 45:
                result = this.ParseCurve();
                break;
            case 46:
                result = this.ParseTemperature();
                break;
            case 47:
                result = this.ParseSnowpack();
                break;
            case 48:
                result = this.ParseTreatment(line);
                break;
            case 49:
                result = this.ParseTag();
                break;
            case 50:
                result = LidSection.ParseLidLine(this.lineFields, this.lineFieldCount, this);
                break;
            case 51:
                result = this.ParseLidUsage();
                break;
            case 52:
                result = this.ParseGroundwaterFlow(line);
                break;
            case 53:
                result = this.ParseAdjustment();
                break;
            default:
                result = 0;
                break;
            case 55:
                result = this.ParseStreet();
                break;
            case 56:
                result = this.ParseInletUsage();
                break;
            case 57:
                result = this.ParseInlet();
                break;
            case 58:
                result = SeasonalPatterns.ApplyImportedValue(this.lineFields, this.lineFieldCount, this);
                break;
            case 59:
                result = this.ParseResidenceTimeNodes();
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns empty, null and rooted paths unchanged and joins any relative path to the folder set
    /// by LoadFile or ReadFile. Unlike MakePathAbsolute, it also resolves relative paths that
    /// contain directories.
    /// </summary>
    internal string ResolveFilePath(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return fileName;
        }
        if (Path.IsPathRooted(fileName))
        {
            return fileName;
        }
        return Path.Combine(this.GetFolder(), fileName);
    }

    /// <summary>
    /// The title-notes marker line is accepted with 0; other lines before the first section go to
    /// the base handler.
    /// </summary>
    protected override int SkipTitleNote(string line)
    {
        if (line == ";;Project Title/Notes")
        {
            return 0;
        }
        return base.SkipTitleNote(line);
    }

    /// <summary>
    /// Reads an adjustment line; lines with fewer than 2 fields are ignored. Temperature,
    /// Evaporation, Rainfall and Conductivity need 13 fields, the keyword plus twelve monthly
    /// values, otherwise error 1. The three subcatchment keywords take a subcatchment in field 1,
    /// found through FindSubcatch (error 3), and a name in field 2, stored in Data[19], Data[20] or
    /// Data[21]. Any other keyword, or a subcatchment keyword with only 2 fields, is ignored and
    /// returns 0.
    /// </summary>
    private int ParseAdjustment()
    {
        int result = 0;
        if (this.lineFieldCount < 2)
        {
            return result;
        }
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "Temperature"))
        {
            if (this.lineFieldCount < 13)
            {
                result = this.AddError(1, string.Empty);
            }
            else
            {
                for (int i = 0; i < 12; i++)
                {
                    // A value of 0, or text that ParseDoubleOrZero reads as 0, is stored as an
                    // empty string, so only non-zero temperature offsets are kept; evaporation
                    // below uses the same rule.
                    bool isZero = AppHelpers.ParseDoubleOrZero(this.lineFields[i + 1]) == 0.0;
                    if (isZero)
                    {
                        this.Project().Climatology.TempAdjust[i] = string.Empty;
                    }
                    else
                    {
                        this.Project().Climatology.TempAdjust[i] = this.lineFields[i + 1];
                    }
                }
            }
        }
        else
        {
            bool isEvaporation = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "Evaporation");
            if (isEvaporation)
            {
                if (this.lineFieldCount < 13)
                {
                    result = this.AddError(1, string.Empty);
                }
                else
                {
                    for (int i = 0; i < 12; i++)
                    {
                        bool evapIsZero = AppHelpers.ParseDoubleOrZero(this.lineFields[i + 1]) == 0.0;
                        if (evapIsZero)
                        {
                            this.Project().Climatology.EvapAdjust[i] = string.Empty;
                        }
                        else
                        {
                            this.Project().Climatology.EvapAdjust[i] = this.lineFields[i + 1];
                        }
                    }
                }
            }
            else
            {
                bool isRainfall = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "Rainfall");
                if (isRainfall)
                {
                    if (this.lineFieldCount < 13)
                    {
                        result = this.AddError(1, string.Empty);
                    }
                    else
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            // For rainfall the neutral value is 1, so a factor of 1 is stored as
                            // an empty string: "Rainfall 1 1 1.1 ..." leaves slots 0 and 1 empty
                            // and stores "1.1" in slot 2. Conductivity below uses the same rule.
                            bool rainIsOne = AppHelpers.ParseDoubleOrZero(this.lineFields[i + 1]) == 1.0;
                            if (rainIsOne)
                            {
                                this.Project().Climatology.RainAdjust[i] = string.Empty;
                            }
                            else
                            {
                                this.Project().Climatology.RainAdjust[i] = this.lineFields[i + 1];
                            }
                        }
                    }
                }
                else
                {
                    bool isConductivity = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "Conductivity");
                    if (isConductivity)
                    {
                        if (this.lineFieldCount < 13)
                        {
                            result = this.AddError(1, string.Empty);
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                bool conductivityIsOne = AppHelpers.ParseDoubleOrZero(this.lineFields[i + 1]) == 1.0;
                                if (conductivityIsOne)
                                {
                                    this.Project().Climatology.CondAdjust[i] = string.Empty;
                                }
                                else
                                {
                                    this.Project().Climatology.CondAdjust[i] = this.lineFields[i + 1];
                                }
                            }
                        }
                    }
                    else
                    {
                        bool flag8 = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], FieldCatalog.SubcatchAdjustmentKeywords[0]) && this.lineFieldCount > 2;
                        if (flag8)
                        {
                            TSubcatch vobject = this.Project().FindSubcatch(this.lineFields[1]);
                            if (vobject is null)
                            {
                                result = this.AddError(3, this.lineFields[1]);
                            }
                            else
                            {
                                vobject.Data[19] = this.lineFields[2];
                            }
                        }
                        else
                        {
                            bool flag9 = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], FieldCatalog.SubcatchAdjustmentKeywords[1]) && this.lineFieldCount > 2;
                            if (flag9)
                            {
                                TSubcatch vobject = this.Project().FindSubcatch(this.lineFields[1]);
                                if (vobject is null)
                                {
                                    result = this.AddError(3, this.lineFields[1]);
                                }
                                else
                                {
                                    vobject.Data[20] = this.lineFields[2];
                                }
                            }
                            else
                            {
                                bool flag10 = AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], FieldCatalog.SubcatchAdjustmentKeywords[2]) && this.lineFieldCount > 2;
                                if (flag10)
                                {
                                    TSubcatch vobject = this.Project().FindSubcatch(this.lineFields[1]);
                                    if (vobject is null)
                                    {
                                        result = this.AddError(3, this.lineFields[1]);
                                    }
                                    else
                                    {
                                        vobject.Data[21] = this.lineFields[2];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Keeps a section-54 line verbatim in Events. Empty lines and lines starting with ";;" are
    /// skipped, and the method always returns 0.
    /// </summary>
    private int ParseEvent(string line)
    {
        int result = 0;
        if (string.IsNullOrEmpty(line))
        {
            return 0;
        }
        if (line.StartsWith(";;"))
        {
            return 0;
        }
        this.Project().Events.Add(line);
        return result;
    }

    /// <summary>
    /// The header is upper-cased and trimmed. An exact "[GWF]" selects section 52 and clears
    /// lastCurveId; every other header, already upper-cased, goes to the base handler.
    /// </summary>
    protected override int ParseSectionHeader(string line)
    {
        line = line.ToUpper().Trim();
        if (line == "[GWF]")
        {
            this.currentSection = 52;
            this.lastCurveId = string.Empty;
            return 0;
        }
        return base.ParseSectionHeader(line);
    }

    /// <summary>
    /// Reads a whole input file into the project. Returns false when the file is missing or no
    /// header was accepted; otherwise it returns true, even when lines had errors or an exception
    /// stopped the read. Messages go to the errors builder when one is given and to message boxes
    /// when it is null.
    /// </summary>
    public override bool LoadFile(string fileName, StringBuilder errors)
    {
        bool flag = false;
        this.currentSection = 0;
        this.inputFilePath = fileName;
        this.Project().FilePath = fileName;
        bool sectionFound = false;
        this.SetFolder(Path.GetDirectoryName(fileName));
        try
        {
            string text;
            if (!File.Exists(fileName))
            {
                text = Localizer2.GetLocalizedString("2771") + "\r\n" + fileName;
                if (errors == null)
                {
                    FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                }
                else
                {
                    errors.AppendLine(text);
                }
                return false;
            }
            AppHelpers.ShowWaitCursor();
            long charsRead;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // The progress bar runs to 100. stepSize is the file length in bytes divided by
                // 100, at least 1, and Step receives the characters read so far divided by it.
                // Example: a 50,000-byte file gives stepSize 500, so after 1,000 characters the
                // bar is at 2. Step is called only when the count passes the next multiple of
                // step.
                double stepSize = (double)(fileStream.Length / 100L);
                if (stepSize < 1.0)
                {
                    stepSize = 1.0;
                }
                int step = (int)stepSize;
                flag = true;
                this.errorLineCount = 0L;
                this.lineCount = 0L;
                this.lineComment = string.Empty;
                // Counters, the pending comment and per-load state are cleared before the first
                // line, so ID lookups here never match objects from an earlier load.
                this.ResetState();
                if (this.formMain != null)
                {
                    this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2776") + "...", 100);
                }
                int nextStep = step;
                int headerResult = 0;
                charsRead = 0L;
                using (StreamReader reader = new StreamReader(fileStream, AppHelpers.DefaultEncoding()))
                {
                    while (!reader.EndOfStream)
                    {
                        this.currentLine = reader.ReadLine();
                        charsRead += (long)this.currentLine.Length;
                        if (charsRead > nextStep)
                        {
                            nextStep += step;
                            if (this.formMain != null)
                            {
                                this.formMain.Step((int)((double)charsRead / stepSize));
                            }
                        }
                        this.lineCount += 1L;
                        this.currentLine = this.currentLine.Trim();
                        if (!(this.currentLine == ""))
                        {
                            // SplitLineComment separates the comment from the line, and text is
                            // what remains. A line starting with "[" is a header, and sectionFound
                            // records that at least one header was accepted.
                            this.SplitLineComment(this.currentLine, out text);
                            if (text.IndexOf("[") == 0)
                            {
                                headerResult = this.ParseSectionHeader(text);
                                if (headerResult == 0)
                                {
                                    sectionFound = true;
                                }
                            }
                            else if (this.currentSection == 0)
                            {
                                // Before the first header the whole line goes to SkipTitleNote;
                                // splitting the fields only decides whether the line has any.
                                AppHelpers.SplitQuotedFields(text, ref this.lineFields, ref this.lineFieldCount);
                                if (this.lineFieldCount > 0)
                                {
                                    headerResult = this.SkipTitleNote(this.currentLine);
                                }
                            }
                            else if (this.IsInGwfSection())
                            {
                                // Section-22 lines go whole to AddControlRuleLine and section-54
                                // lines to ParseEvent, without field splitting. While
                                // currentSection is negative, data lines are skipped.
                                headerResult = this.AddControlRuleLine(this.currentLine);
                            }
                            else if (this.currentSection == 54)
                            {
                                headerResult = this.ParseEvent(this.currentLine);
                            }
                            else if (this.currentSection >= 0)
                            {
                                AppHelpers.SplitQuotedFields(text, ref this.lineFields, ref this.lineFieldCount);
                                if (this.lineFieldCount > 0)
                                {
                                    // ApplyPendingPart runs first, so a Part comment above a
                                    // polygon line starts the new part before the vertex is added.
                                    // The comment is cleared after dispatch, so it attaches to one
                                    // data line only.
                                    this.ApplyPendingPart();
                                    headerResult = this.DispatchSection(text);
                                    this.lineComment = "";
                                }
                            }
                            // A positive result counts the line as an error line; zero and
                            // negative results do not.
                            if (headerResult > 0)
                            {
                                this.errorLineCount += 1L;
                            }
                        }
                    }
                }
            }
            // ConfirmDwfChange, UpdateTransects, UpdateStreets and ClearInletReferences run only
            // after a complete read, not after an exception.
            this.Project().ConfirmDwfChange();
            this.Project().UpdateTransects();
            this.Project().UpdateStreets();
            this.Project().ClearInletReferences();
            // Beyond 200 error lines, one summary message gives the surplus: 250 error lines add
            // "50" followed by the GetMoreErrorsSuffix text.
            if (this.errorLineCount > 200L)
            {
                this.errorMessages.Add((this.errorLineCount - 200L).ToString() + InpReaderBase.GetMoreErrorsSuffix());
            }
        }
        catch (Exception ex)
        {
            if (errors == null)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            else
            {
                errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
            }
        }
        finally
        {
            // Runs even after an exception. Transect depths are updated, the cursor is restored,
            // and collected error messages are shown under a heading naming the file, unless
            // loading never started or the project was canceled.
            FormTransect.UpdateTransectDepths(this.Project());
            AppHelpers.ResetCursor();
            if (flag && !this.Project().IsCanceled && this.errorMessages.Count > 0)
            {
                string text = Localizer2.GetLocalizedString("5722") + "\r\n";
                text = string.Format(text, Localizer2.GetLocalizedString("875"), fileName);
                this.errorMessages.Insert(0, text);
                ShowErrors();
            }
        }
        this.Project().UpdateUnitSystem();
        // A project with no link offset option gets the first LinkOffsetKeywords entry.
        if (this.Project().Options.Data[27] == null)
        {
            this.Project().Options.Data[27] = FieldCatalog.LinkOffsetKeywords[0];
        }
        if (this.formMain != null)
        {
            this.formMain.CloseBar();
        }
        // A file with no accepted header at all is reported and returns false, even if nothing
        // else failed.
        if (!sectionFound)
        {
            string text = Localizer2.GetLocalizedString("2773");
            if (errors == null)
            {
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            }
            else
            {
                errors.AppendLine(text);
            }
            flag = false;
        }
        return flag;
    }

    /// <summary>
    /// True only when currentSection is 22; lines of that section skip field splitting and
    /// DispatchSection in both load loops.
    /// </summary>
    protected override bool IsInGwfSection()
    {
        bool flag = this.currentSection == 22;
        if (flag)
        {
            bool result = true;
            return result;
        }
        bool result2 = false;
        return result2;
    }

    /// <summary>
    /// Returns true only for section number 1.
    /// </summary>
    protected override bool IsSectionOne(int section)
    {
        return section == 1;
    }

    protected override void ApplyPendingPart()
    {
        try
        {
            // In the polygon section, a "Part: name" comment (the last of the pending comment
            // lines) starts a new part on the named subcatchment. An unknown name is ignored
            // through the empty catch.
            bool hasComment = this.currentSection == 40 && this.lineComment.Length > 0;
            if (hasComment)
            {
                // Example: a pending comment "notes\nPart: S1" gives the part line "Part: S1". The
                // text after the colon, trimmed to "S1", names the subcatchment whose StartNewPart
                // is called. Only the last comment line is examined.
                string part = this.lineComment.Substring(this.lineComment.LastIndexOf('\n') + 1);
                int colonIndex = part.IndexOf(':');
                bool isPart = colonIndex > 0 && part.StartsWith("Part");
                if (isPart)
                {
                    string key = part.Substring(colonIndex + 1);
                    key = key.Trim();
                    this.Project().FindSubcatch(key).StartNewPart();
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Parses CRLF-separated text such as ReadFile builds. Lines before the first header whose text
    /// starts with sectionName are skipped, and once that header is met inSection stays on for the
    /// rest of the text. Unlike LoadFile, it has no events handling, no post-processing step and no
    /// catch, so exceptions reach the caller after the cursor is reset.
    /// </summary>
    public bool LoadSnippet(string text, string sectionName)
    {
        bool result = false;
        this.currentSection = 0;
        bool inSection = false;
        try
        {
            this.ResetState();
            string value = text;
            result = true;
            this.errorLineCount = 0L;
            this.lineCount = 0L;
            this.lineComment = "";
            // The progress bar maximum is the text length plus 1. Step receives the characters
            // read so far and is called after every 401 lines.
            this.formMain?.SetProgressBar(Localizer2.GetLocalizedString("2774"), value.Length + 1);
            int charsRead = 0;
            int lineStart = 0;
            int linesSinceStep = 0;
            value = value.Trim();
            // Text with no CRLF after trimming is not read at all, so a section consisting only of
            // its header leaves inSection false and adds the missing-section message.
            int lineEnd = value.IndexOf("\r\n");
            if (lineEnd > 0)
            {
                bool flag = false;
                bool lastLine = false;
                while (!flag)
                {
                    int lineResult = 0;
                    // Lines are cut by hand. The first is the text before the first CRLF. Later
                    // ones include the CRLF before them, which Trim removes, and the last is
                    // everything after the final CRLF. Example: "A\r\nB\r\nC" gives "A", then
                    // "\r\nB" trimmed to "B", then "C".
                    if (lastLine)
                    {
                        this.currentLine = value.Substring(lineStart + 2);
                        flag = true;
                    }
                    else
                    {
                        this.currentLine = value.Substring(lineStart, lineEnd - lineStart);
                    }
                    lineStart = lineEnd;
                    lineEnd = value.IndexOf("\r\n", lineStart + 2);
                    if (lineEnd < 0)
                    {
                        lastLine = true;
                    }
                    charsRead += this.currentLine.Length;
                    linesSinceStep++;
                    if (linesSinceStep > 400)
                    {
                        this.formMain?.Step(charsRead);
                        linesSinceStep = 0;
                    }
                    this.lineCount += 1L;
                    this.currentLine = this.currentLine.Trim();
                    if (!(this.currentLine == ""))
                    {
                        string line;
                        this.SplitLineComment(this.currentLine, out line);
                        if (line.IndexOf("[") == 0)
                        {
                            lineResult = this.ParseSectionHeader(line);
                            // inSection is set by comparing the trimmed raw line, not the
                            // upper-cased one, with sectionName.
                            if (this.currentLine.StartsWith(sectionName))
                            {
                                inSection = true;
                            }
                        }
                        else if (inSection)
                        {
                            AppHelpers.SplitQuotedFields(line, ref this.lineFields, ref this.lineFieldCount);
                            // Lines before any header in the text go to SkipTitleNote, section-22
                            // lines to AddControlRuleLine and the rest to DispatchSection. A line
                            // with fields while currentSection is negative stops the whole read
                            // with false. No error messages are shown then, and the unit-system
                            // update and bar closing are skipped.
                            if (this.currentSection == 0 && this.lineFieldCount > 0)
                            {
                                lineResult = this.SkipTitleNote(this.currentLine);
                            }
                            else if (this.IsInGwfSection())
                            {
                                lineResult = this.AddControlRuleLine(this.currentLine);
                            }
                            else if (this.lineFieldCount > 0 && this.currentSection >= 0)
                            {
                                this.ApplyPendingPart();
                                lineResult = this.DispatchSection(line);
                                this.lineComment = "";
                            }
                            else if (this.lineFieldCount > 0)
                            {
                                result = false;
                                return false;
                            }
                        }
                        if (lineResult > 0)
                        {
                            this.errorLineCount += 1L;
                        }
                    }
                }
            }
            // The missing-section message names sectionName without its first character.
            if (!inSection)
            {
                this.errorMessages.Add(string.Format(Localizer2.GetLocalizedString("2775"), sectionName.Substring(1)));
            }
            if (this.errorLineCount > 200L)
            {
                this.errorMessages.Add((this.errorLineCount - 200L).ToString() + InpReaderBase.GetMoreErrorsSuffix());
            }
        }
        finally
        {
            Cursor.Current = Cursors.Default;
            if (result && this.errorMessages.Count > 0)
            {
                this.ShowErrors();
            }
        }
        this.Project().UpdateUnitSystem();
        this.formMain?.CloseBar();
        return result;
    }

    /// <summary>
    /// Only a bare file name, one with no directory part, is prefixed with the folder of the
    /// project's FilePath and a backslash. Names that already contain a folder, even a relative
    /// one, are left as written. Any exception, such as when the project has no FilePath, is
    /// written to the console and leaves the name unchanged.
    /// </summary>
    private void MakePathAbsolute(ref string fileName)
    {
        try
        {
            if (!string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                string folder = Path.GetDirectoryName(this.Project().FilePath);
                if (!folder.EndsWith("\\"))
                {
                    folder += "\\";
                }
                fileName = folder + fileName;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// The subcatchment must have been read in this load, otherwise error 14;
    /// LidSection.ParseLidUnit parses the rest of the line.
    /// </summary>
    private int ParseLidUsage()
    {
        this.subcatchments.TryGetValue(this.lineFields[0], out var subcatch);
        if (subcatch is null)
        {
            return this.AddError(14, this.lineFields[0]);
        }

        return LidSection.ParseLidUnit(subcatch, this.lineFields, this.lineFieldCount, this);
    }

    /// <summary>
    /// Needs 3 fields and an inlet type in field 1 that matches InletTypeCodes (error 2). Lines for
    /// an existing ID update the same inlet, so a grate line and a curb line with one ID combine. A
    /// new inlet starts with InletType -1. Indices 0 and 4 are grate lines, 1 and 5 curb lines, 3
    /// slotted and 6 custom; other matched indices create the inlet but store nothing.
    /// </summary>
    private int ParseInlet()
    {
        int result = 0;
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        int inletType = AppHelpers.FindPrefixIndex(this.lineFields[1], FormInlet.InletTypeCodes, 8);
        if (inletType < 0)
        {
            return this.AddError(2, this.lineFields[1]);
        }
        TInlet tinlet;
        if (this.Project().Lists[36].ContainsKey(id))
        {
            this.Project().Lists[36].TryGetValue(id, out var tObj);
            tinlet = tObj as TInlet;
        }
        else
        {
            tinlet = new TInlet();
            tinlet.ID = id;
            tinlet.InletType = -1;
            this.Project().Lists[36].Add(id, tinlet);
        }
        switch (inletType)
        {
            case 0:
            case 4:
                result = this.ParseGrateInlet(tinlet, inletType);
                break;
            case 1:
            case 5:
                result = this.ParseCurbInlet(tinlet, inletType);
                break;
            case 3:
                result = this.ParseSlottedInlet(tinlet);
                break;
            case 6:
                result = this.ParseCustomInlet(tinlet);
                break;
        }
        return result;
    }

    /// <summary>
    /// Needs 5 fields. Field 4 is the grate kind, stored in Data[0], and fields 2 and 3 go to
    /// Data[1] and Data[2]. A GENERIC grate also takes fields 5 and 6 into Data[3] and Data[4].
    /// </summary>
    private int ParseGrateInlet(TInlet inlet, int inletType)
    {
        if (this.lineFieldCount < 5)
        {
            return this.AddError(1, "");
        }
        inlet.Data[0] = this.lineFields[4];
        inlet.Data[1] = this.lineFields[2];
        inlet.Data[2] = this.lineFields[3];
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[4], "GENERIC"))
        {
            if (this.lineFieldCount > 5)
            {
                inlet.Data[3] = this.lineFields[5];
            }
            if (this.lineFieldCount > 6)
            {
                inlet.Data[4] = this.lineFields[6];
            }
        }
        // A grate line on an inlet that a curb line set to 1 turns it into type 2; otherwise the
        // grate's own index is kept. Example: curb then grate gives 2, and a grate alone gives 0.
        if (inlet.InletType == 1)
        {
            inlet.InletType = 2;
        }
        else
        {
            inlet.InletType = inletType;
        }
        return 0;
    }

    /// <summary>
    /// Needs 4 fields. Fields 2 and 3 go to Data[5] and Data[6], and an optional field 4 goes to
    /// Data[7].
    /// </summary>
    private int ParseCurbInlet(TInlet inlet, int inletType)
    {
        if (this.lineFieldCount < 4)
        {
            return this.AddError(1, "");
        }
        inlet.Data[5] = this.lineFields[2];
        inlet.Data[6] = this.lineFields[3];
        if (this.lineFieldCount > 4)
        {
            inlet.Data[7] = this.lineFields[4];
        }
        // Mirrors the grate rule: a curb line on an inlet already of type 0 makes it type 2, so
        // either order of one grate line and one curb line (indices 0 and 1) gives 2.
        if (inlet.InletType == 0)
        {
            inlet.InletType = 2;
        }
        else
        {
            inlet.InletType = inletType;
        }
        return 0;
    }

    /// <summary>
    /// Needs 4 fields. Stores fields 2 and 3 in Data[8] and Data[9] and sets type 3, replacing any
    /// earlier type.
    /// </summary>
    private int ParseSlottedInlet(TInlet inlet)
    {
        if (this.lineFieldCount < 4)
        {
            return this.AddError(1, "");
        }
        inlet.Data[8] = this.lineFields[2];
        inlet.Data[9] = this.lineFields[3];
        inlet.InletType = 3;
        return 0;
    }

    /// <summary>
    /// Field 2 is stored in both Data[10] and Data[11]. ParseInlet's check that the line has at
    /// least 3 fields means the field exists.
    /// </summary>
    private int ParseCustomInlet(TInlet inlet)
    {
        inlet.Data[10] = this.lineFields[2];
        inlet.Data[11] = this.lineFields[2];
        inlet.InletType = 6;
        return 0;
    }

    /// <summary>
    /// Assigns an inlet to a conduit. Field 0 must be a link in project list 8 (error 5), field 1
    /// an inlet in list 36 (error 16) and field 2 a node found by FindNodeById (error 4), so inlets
    /// must be read before their usage lines. The eight stored values start from
    /// FormInletUsage.DefaultValues. Optional fields are checked in order, and the first bad one
    /// returns its error with nothing stored.
    /// </summary>
    private int ParseInletUsage()
    {
        int num = 0;
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        TLink tlink = null;
        TNode tnode = null;
        TInlet tinlet = null;
        if (!this.Project().Lists[8].ContainsKey(this.lineFields[0]))
        {
            num = this.AddError(5, this.lineFields[0]);
        }
        else
        {
            this.Project().Lists[8].TryGetValue(this.lineFields[0], out var tObj);
            tlink = tObj as TLink;
        }
        if (num == 0)
        {
            if (!this.Project().Lists[36].ContainsKey(this.lineFields[1]))
            {
                num = this.AddError(16, this.lineFields[1]);
            }
            else
            {
                this.Project().Lists[36].TryGetValue(this.lineFields[1], out var tObj);
                tinlet = tObj as TInlet;
            }
            if (num == 0)
            {
                tnode = this.Project().FindNodeById(this.lineFields[2]);
                if (tnode is null)
                {
                    num = this.AddError(4, this.lineFields[2]);
                }
            }
            if (num != 0)
            {
                return num;
            }
            string[] usageFields = new string[8];
            Array.Copy(FormInletUsage.DefaultValues, usageFields, usageFields.Length);
            // Field 3 must be a number greater than 0 and goes to slot 2. Fields 4 and 5 must be
            // numbers of 0 or more and go to slots 3 and 4.
            if (num == 0 && this.lineFieldCount > 3)
            {
                float count;
                if (AppHelpers.TryParseFloat(this.lineFields[3], out count) && count > 0f)
                {
                    usageFields[2] = this.lineFields[3];
                }
                else
                {
                    num = this.AddError(8, this.lineFields[3]);
                }
            }
            if (num == 0 && this.lineFieldCount > 4)
            {
                float num3;
                if (AppHelpers.TryParseFloat(this.lineFields[4], out num3) && num3 >= 0f)
                {
                    usageFields[3] = this.lineFields[4];
                }
                else
                {
                    num = this.AddError(8, this.lineFields[4]);
                }
            }
            if (num == 0 && this.lineFieldCount > 5)
            {
                float num4;
                if (AppHelpers.TryParseFloat(this.lineFields[5], out num4) && num4 >= 0f)
                {
                    usageFields[4] = this.lineFields[5];
                }
                else
                {
                    num = this.AddError(8, this.lineFields[5]);
                }
            }
            // Fields 6 and 7 come as a pair, so a line of exactly 7 fields is error 1. Both must
            // be numbers of 0 or more and go to slots 5 and 6.
            if (num == 0 && this.lineFieldCount > 6)
            {
                if (this.lineFieldCount < 8)
                {
                    num = this.AddError(1, "");
                }
                else
                {
                    float num5;
                    if (AppHelpers.TryParseFloat(this.lineFields[6], out num5) && num5 >= 0f)
                    {
                        usageFields[5] = this.lineFields[6];
                    }
                    else
                    {
                        num = this.AddError(8, this.lineFields[6]);
                    }
                    if (num == 0)
                    {
                        if (AppHelpers.TryParseFloat(this.lineFields[7], out num5) && num5 >= 0f)
                        {
                            usageFields[6] = this.lineFields[7];
                        }
                        else
                        {
                            num = this.AddError(8, this.lineFields[7]);
                        }
                    }
                }
            }
            // Field 8 must match a FormInletUsage.ModeNames entry and is stored as written in slot
            // 7.
            if (num == 0 && this.lineFieldCount > 8)
            {
                if (AppHelpers.FindPrefixIndex(this.lineFields[8], FormInletUsage.ModeNames, 6) < 0)
                {
                    num = this.AddError(2, this.lineFields[8]);
                }
                else
                {
                    usageFields[7] = this.lineFields[8];
                }
            }
            if (num != 0)
            {
                return num;
            }
            // The conduit's existing usage object is reused when it has one, so a second usage
            // line for the same conduit overwrites it. Slots 0 and 1 get the inlet and node IDs,
            // and all eight slots are copied.
            TInletUsage tinletUsage = tlink.Inlet;
            if (tinletUsage is null)
            {
                tinletUsage = new TInletUsage();
                tlink.Inlet = tinletUsage;
            }
            tinletUsage.ID = tinlet.ID;
            usageFields[0] = tinlet.ID;
            usageFields[1] = tnode.ID;
            for (int i = 0; i < 8; i++)
            {
                tinletUsage.Data[i] = usageFields[i];
            }
        }
        return num;
    }
}
