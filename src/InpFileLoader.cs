/*
 * Reads a sectioned text input file line by line into a TProject2. LoadInpFile opens the file and
 * strips ';' comments from each line. Lines starting with '[' go to ReadSectionHeader, and every
 * other line goes, by the current section number, to a parser that fills node, link, curve,
 * pattern and option slots. Parsers share base-reader state: lineFields/lineFieldCount hold the
 * split line, nodesById and linksById resolve IDs, lineComment and previousComment carry comments,
 * and AddError records problems. Lookups happen as each line is read, so a reference finds only
 * objects from earlier lines; demand lines instead create missing junctions. After the last line,
 * demands are finalized, curve types are assigned from the objects using them, errors may be
 * shown, and the unit system and a matching .ini file are applied.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using PCSWMM;
using PCSWMM.EPANET;

/// <summary>
/// Loader over InpReaderBase; the line buffers, ID dictionaries, section header table, error list
/// and current-section state used here are not declared in this class, so they come from the base.
/// </summary>
internal class InpFileLoader : InpReaderBase
{
    #region Constants

    internal const int DefaultSectionIndex = 5;
    /// <summary>
    /// Options.Data slot written by the fourth ParseReaction keyword; IsRelativeErrorIndex reports
    /// only this index as relative.
    /// </summary>
    private const int RoughnessCorrelationIndex = 22;
    /// <summary>
    /// Options.Data slot written by the third ParseReaction keyword (match index 2).
    /// </summary>
    internal const int AccuracyIndex = 21;

    #endregion

    #region Fields

    /// <summary>
    /// Same object as the base inputProject, kept with its concrete type so the parsers can use
    /// TProject2 members such as Lists, DefProp and CreateNewId.
    /// </summary>
    private TProject2 epanetProject;
    /// <summary>
    /// Comment of the preceding non-blank line, copied before each new line is split. Data lines
    /// parsed through ParseSection clear lineComment, so this is empty after a data line and holds
    /// text only after a comment-only, header or title line. New patterns and curves take it as
    /// their description.
    /// </summary>
    private string previousComment;

    #endregion
    #region Properties

    /// <summary>
    /// Accessor used by every parser; returns the project created in the constructor, which
    /// LoadInpFile fills in place.
    /// </summary>
    internal TProject2 Project()
    {
        return epanetProject;
    }

    #endregion

    #region Constructor
    /// <summary>
    /// Creates one empty project and stores it in both the base inputProject and epanetProject, so
    /// base-class code and these parsers write to the same object.
    /// </summary>
    public InpFileLoader(FormMain mainForm)
        : base(mainForm)
    {
        sectionHeaders = ModelConstants.SectionHeaders;
        inputProject = epanetProject = new TProject2();
    }


    #endregion

    #region Methods

    #region Override Methods

    /// <summary>
    /// Entry point that always passes reportErrors true, so collected parse errors are shown
    /// through ShowErrors.
    /// </summary>
    public override bool Load(string fileName, StringBuilder errors)
    {
        return this.LoadInpFile(fileName, errors, true);
    }

    /// <summary>
    /// Returns true only when the stream was opened and at least one section header was read with
    /// result 0; per-line parse errors do not make it false. With errors null, problems appear as
    /// message dialogs; otherwise they are appended to errors.
    /// </summary>
    internal bool LoadInpFile(string fileName, StringBuilder errors, bool reportErrors)
    {
        bool loaded = false;
        // Lines before any header are treated as section 0 (title lines).
        this.currentSection = 0;
        this.inputFilePath = fileName;
        this.Project().FilePath = fileName;
        int result;
        string text;
        int nextProgress;
        bool sectionFound = false;
        FileStream fileStream = null;
        try
        {
            // This early return still runs the finally block (curve types, cursor reset) but skips
            // the unit-system update, .ini loading and progress-bar closing below.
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
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            // Integer division comes before the cast: a 12,345-byte file gives 123 bytes per
            // progress step, and files under 100 bytes give 0, raised to 1 below.
            double bytesPerStep = (double)(fileStream.Length / 100L);
            if (bytesPerStep < 1.0)
            {
                bytesPerStep = 1.0;
            }
            int step = (int)bytesPerStep;
            // Set once the stream is open, so an exception after this point still counts as loaded
            // and the collected errors are still shown in the finally block.
            loaded = true;
            this.errorLineCount = 0L;
            this.lineCount = 0L;
            this.lineComment = string.Empty;
            this.ClearState();
            if (this.formMain != null)
            {
                this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2776") + "...", 100);
            }
            nextProgress = step;
            result = 0;
            long bytesRead = 0L;
            using (StreamReader streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding()))
            {
                while (!streamReader.EndOfStream)
                {
                    this.currentLine = streamReader.ReadLine();
                    // Progress counts the characters of each line without its terminator and
                    // compares them with the byte-based step. With 123 per step, 1,000 characters
                    // read gives Step(8). The threshold moves up by one step per line at most.
                    bytesRead += (long)this.currentLine.Length;
                    if (bytesRead > (long)nextProgress)
                    {
                        nextProgress += step;
                        if (this.formMain != null)
                        {
                            this.formMain.Step((int)((double)bytesRead / bytesPerStep));
                        }
                    }
                    this.lineCount += 1L;
                    // Trimming lets indented headers still start with '['; empty lines are skipped
                    // and never counted as errors.
                    this.currentLine = this.currentLine.Trim();
                    if (!string.IsNullOrEmpty(this.currentLine))
                    {
                        // Saves the comment left by the previous line before SplitComment replaces
                        // lineComment.
                        this.previousComment = this.lineComment;
                        this.SplitComment(this.currentLine, out text);
                        // Header detection uses the comment-stripped text; only a 0 result from
                        // ReadSectionHeader marks the file as containing a section.
                        if (text.IndexOf("[") == 0)
                        {
                            result = this.ReadSectionHeader(text);
                            if (result == 0)
                            {
                                sectionFound = true;
                            }
                        }
                        else if (this.currentSection == 0)
                        {
                            // Section 0 text is split only to test for content; ReadTitleLine
                            // receives the whole trimmed line, comment included.
                            AppHelpers.SplitQuotedFields(text, ref this.lineFields, ref this.lineFieldCount);
                            if (this.lineFieldCount > 0)
                            {
                                result = this.ReadTitleLine(this.currentLine);
                            }
                        }
                        else if (this.currentSection == 7)
                        {
                            // Section 7 lines and vertices-section lines are passed whole, comment
                            // included, without field splitting.
                            result = this.ParseControl(this.currentLine);
                        }
                        else if (this.IsVerticesSection())
                        {
                            result = this.AddControlRuleLine(this.currentLine);
                        }
                        else if (this.currentSection > 0)
                        {
                            // Lines that have no fields once the comment is removed are skipped
                            // here and keep their lineComment, which becomes previousComment for
                            // the next line.
                            AppHelpers.SplitQuotedFields(text, ref this.lineFields, ref this.lineFieldCount);
                            if (this.lineFieldCount > 0)
                            {
                                result = this.ParseSection(text);
                                // Clearing here is what leaves previousComment empty after a data
                                // line.
                                this.lineComment = string.Empty;
                            }
                        }
                        // A positive result counts the line once toward errorLineCount.
                        if (result > 0)
                        {
                            this.errorLineCount += 1L;
                        }
                    }
                }
            }
            fileStream.Close();
            fileStream = null;
            // Runs once after all lines, so junctions created by demand lines also get
            // EnsureDemandCount.
            this.FinalizeDemands();
            // Beyond 200 error lines, one summary entry is added: 250 error lines add "50"
            // followed by the localized suffix.
            if (this.errorLineCount > 200L)
            {
                this.errorMessages.Add(string.Empty + (this.errorLineCount - 200L).ToString() + InpReaderBase.GetMoreErrorsSuffix());
            }
        }
        catch (Exception ex)
        {
            // Exceptions are reported, not rethrown; the finally block and the steps after it
            // still run.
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
            if (fileStream != null)
            {
                fileStream.Close();
            }
            // Curve types are assigned even after a failure, using whatever objects were parsed so
            // far.
            this.AssignCurveTypes();
            AppHelpers.ResetCursor();
            // The localized header, formatted with the title and the file name, is inserted first
            // so it precedes the per-line messages.
            if (loaded & reportErrors && this.errorMessages.Count > 0)
            {
                text = Localizer2.GetLocalizedString("5722") + "\r\n";
                text = string.Format(text, ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("875"), false), fileName);
                this.errorMessages.Insert(0, text);
                this.ShowErrors();
            }
        }

        // Runs on every path except the missing-file return, including after a caught exception.
        this.Project().UpdateUnitSystem();
        // Settings come from a file with the same path and an .ini extension, e.g. net.inp gives
        // net.ini, read after parsing is complete.
        string iniFile = Path.ChangeExtension(fileName, ".ini");
        if (File.Exists(iniFile))
        {
            this.Project().LoadSettings(iniFile, false);
        }
        if (this.formMain != null)
        {
            this.formMain.CloseBar();
        }
        // A file in which no section header was read successfully is rejected, even if lines were
        // read.
        if (!sectionFound)
        {
            string message = Localizer2.GetLocalizedString("2773");
            if (errors == null)
            {
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            }
            else
            {
                errors.AppendLine(message);
            }
            loaded = false;
        }
        return loaded;
    }



    /// <summary>
    /// Only the index held in RoughnessCorrelationIndex (22) is reported as relative.
    /// </summary>
    protected override bool IsRelativeErrorIndex(int index)
    {
        return index == RoughnessCorrelationIndex;
    }

    /// <summary>
    /// Section 8 is the section whose lines LoadInpFile passes whole to AddControlRuleLine.
    /// </summary>
    protected override bool IsVerticesSection()
    {
        return this.currentSection == 8;
    }

    #endregion

    #region Assign Fields Tidy up

    /// <summary>
    /// Runs pump, tank, then valve assignment, so a curve referenced by several kinds ends with the
    /// type set last. These run after all lines and overwrite types set in ParseCurve. An exception
    /// silently skips the remaining steps.
    /// </summary>
    private void AssignCurveTypes()
    {
        try
        {
            this.AssignPumpEfficiencyCurves();
            this.AssignTankVolumeCurves();
            this.AssignValveHeadlossCurves();
        }
        catch
        {
        }
    }

    private void AssignPumpEfficiencyCurves()
    {
        // Data[10] of each object in Lists[4] names the curve typed EFFICIENCY.
        foreach (TObject tobject in Project().Lists[4].Values)
        {
            this.AssignCurveType(tobject.Data[10], "EFFICIENCY");
        }
    }

    private void AssignTankVolumeCurves()
    {
        // Data[11] of each object in Lists[2] names the curve typed VOLUME.
        foreach (TObject tobject in Project().Lists[2].Values)
        {
            this.AssignCurveType(tobject.Data[11], "VOLUME");
        }
    }

    private void AssignValveHeadlossCurves()
    {
        foreach (TObject tobject in Project().Lists[5].Values)
        {
            // Only entries whose Data[6] is exactly "GPV" (case-sensitive) have their Data[8]
            // curve typed HEADLOSS.
            if (tobject.Data[6] == "GPV")
            {
                this.AssignCurveType(tobject.Data[8], "HEADLOSS");
            }
        }
    }

    private void AssignCurveType(string curveId, string curveType)
    {
        // An empty or null ID means no curve is referenced.
        if (string.IsNullOrEmpty(curveId))
        {
            return;
        }
        if (Project().Lists[7].ContainsKey(curveId))
        {
            TObject tobject;
            Project().Lists[7].TryGetValue(curveId, out tobject);
            // IDs missing from Lists[7] and entries that are not TCurve are left unchanged.
            TCurve tcurve = tobject as TCurve;
            if (tcurve != null)
            {
                tcurve.CurveType = curveType;
            }
        }
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Stores the raw line, comment included, in SimpleControls and never reports an error.
    /// </summary>
    private int ParseControl(string line)
    {
        this.Project().SimpleControls.Add(line);
        return 0;
    }

    /// <summary>
    /// Splits at the first ';': "J1 100 ;main" gives data "J1 100 " and lineComment "main". Without
    /// ';', data is the whole line and lineComment becomes empty, so callers must read lineComment
    /// before the next split.
    /// </summary>
    internal override void SplitComment(string line, out string data)
    {
        this.lineComment = string.Empty;
        data = line;
        int index = data.IndexOf(";");
        if (index >= 0)
        {
            this.lineComment = data.Substring(index + 1);
            data = data.Substring(0, index);
        }
    }

    /// <summary>
    /// Dispatches on currentSection after lineFields has been filled. Sections 2 and 3 share one
    /// parser, and section numbers with no case, such as 23 and 28, are accepted with result 0.
    /// </summary>
    protected override int ParseSection(string line)
    {
        int result;
        switch (this.currentSection)
        {
            case 1:
                result = this.ParseJunction();
                break;
            case 2:
            case 3:
                result = this.ParseReservoirOrTank();
                break;
            case 4:
                result = this.ParsePipe();
                break;
            case 5:
                result = this.ParsePump();
                break;
            case 6:
                result = this.ParseValve();
                break;
            case 9:
                result = this.ParseDemand();
                break;
            case 10:
                result = this.ParseRoughness();
                break;
            case 11:
                result = this.ParseEnergy();
                break;
            case 12:
                result = this.ParseEmitter();
                break;
            case 13:
                result = this.ParseSource();
                break;
            case 14:
                result = this.ParsePattern();
                break;
            case 15:
                result = this.ParseCurve();
                break;
            case 16:
                result = this.ParseQuality();
                break;
            case 17:
                result = this.ParseStatus();
                break;
            case 18:
                result = this.ParseReaction();
                break;
            case 19:
                result = this.ParseMixing();
                break;
            case 20:
                result = this.ParseReport();
                break;
            case 21:
                result = this.ParseTime();
                break;
            case 22:
                result = this.ParseOption();
                break;
            case 24:
                result = this.ReadCoordinates();
                break;
            case 25:
                result = this.ReadVertices();
                break;
            case 26:
                result = this.ReadLabel();
                break;
            case 27:
                result = this.ReadBackdrop();
                break;
            case 29:
                result = this.ParseTag();
                break;
            default:
                result = 0;
                break;
        }
        return result;
    }

    /// <summary>
    /// Defaults from DefProp[0] are copied first, so fields the line omits keep their default
    /// values. Fields after the ID go to Data[5] onward; e.g. "J1 120 5 P1" sets Data[5..7] to 120,
    /// 5 and P1.
    /// </summary>
    private int ParseJunction()
    {
        if (this.lineFieldCount < 1)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        int index;
        TNode2 tnode;
        try
        {
            tnode = this.AddJunction(id);
            AppHelpers.CopyStringArray(this.Project().DefProp[0].Data, tnode.Data);
            tnode.Data[3] = this.lineComment;
            index = 5;
            for (int i = 1; i < this.lineFieldCount; i++)
            {
                tnode.Data[index] = this.lineFields[i];
                index++;
            }
        }
        catch
        {
            // Any exception from adding the junction or writing Data is reported as error 13 for
            // this ID.
            return this.AddError(13, id);
        }
        return 0;
    }

    /// <summary>
    /// Junctions start at (0,0) and are registered in both Lists[0] and nodesById so later sections
    /// can find them; ParseDemand also uses this for unknown IDs.
    /// </summary>
    private TNode2 AddJunction(string id)
    {
        TNode2 tnode = new TJunc(0)
        {
            ID = id,
            X = 0.0,
            Y = 0.0
        };
        this.Project().Lists[0].Add(id, tnode);
        this.nodesById.Add(id, tnode);
        return tnode;
    }

    /// <summary>
    /// The node kind comes from the field count, not the section. Up to 3 fields builds a TNode2(1)
    /// stored in Lists[1], and more builds a TNode2(2) stored in Lists[2]. Each starts from its own
    /// DefProp defaults.
    /// </summary>
    private int ParseReservoirOrTank()
    {
        if (this.lineFieldCount < 1)
        {
            return this.AddError(1, "");
        }
        string id = this.lineFields[0];
        TNode2 tnode;
        if (this.lineFieldCount <= 3)
        {
            tnode = new TNode2(1);
            AppHelpers.CopyStringArray(this.Project().DefProp[1].Data, tnode.Data);
        }
        else
        {
            tnode = new TNode2(2);
            AppHelpers.CopyStringArray(this.Project().DefProp[2].Data, tnode.Data);
        }
        tnode.ID = id;
        tnode.X = 0.0;
        tnode.Y = 0.0;
        tnode.Data[3] = this.lineComment;
        int index = 5;
        // Fields 1 to 7 fill Data[5] to Data[11]; only field 8 is read beyond that.
        for (int i = 1; i < Math.Min(this.lineFieldCount, 8); i++)
        {
            tnode.Data[index] = this.lineFields[i];
            index++;
        }
        // A '*' in field 7 is stored as empty.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(tnode.Data[11], "*"))
        {
            tnode.Data[11] = string.Empty;
        }
        // Field 8 sets Data[19] to "Yes" only for a case-insensitive yes, otherwise "No". E.g. "T1
        // 100 10 0 20 50 0 * yes" has 9 fields, so it is stored as a TNode2(2). It gives
        // Data[5..10] = 100, 10, 0, 20, 50, 0, an empty Data[11] and Data[19] "Yes".
        if (this.lineFieldCount > 8)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[8], "Yes"))
            {
                tnode.Data[19] = "Yes";
            }
            else
            {
                tnode.Data[19] = "No";
            }
        }
        // The node is registered only after its Data is filled; an exception from either Add is
        // error 13.
        try
        {
            if (this.lineFieldCount <= 3)
            {
                this.Project().Lists[1].Add(id, tnode);
            }
            else
            {
                this.Project().Lists[2].Add(id, tnode);
            }
            this.nodesById.Add(id, tnode);
        }
        catch
        {
            return this.AddError(13, id);
        }
        return 0;
    }

    /// <summary>
    /// Needs an ID and two end nodes. The returned result comes from AddLink, and the remaining
    /// fields are copied whatever it returns.
    /// </summary>
    private int ParsePipe()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        TLink2 tlink = new TLink2(3);
        int result = this.AddLink(3, tlink);
        tlink.Data[3] = this.lineComment;
        if (this.lineFieldCount > 3)
        {
            // Copies fields 3 to 5 into Data[5..7], stopping at the last field present: a 4-field
            // line fills only Data[5].
            int lastField = 5;
            if (5 >= this.lineFieldCount)
            {
                lastField = this.lineFieldCount - 1;
            }
            int index = 5;
            int i = 3;
            while (i <= lastField)
            {
                tlink.Data[index] = this.lineFields[i];
                index++;
                i++;
            }
            // With 7 fields, field 6 is a status when it matches PipeStatusValues (stored in
            // canonical form in Data[9]) and otherwise goes to Data[8]. With 8 fields, field 6
            // goes to Data[8] and field 7 is tested as a status.
            if (this.lineFieldCount == 7)
            {
                i = AppHelpers.FindPrefixIndex(this.lineFields[6], ModelConstants.PipeStatusValues, 4);
                if (i >= 0)
                {
                    tlink.Data[9] = ModelConstants.PipeStatusValues[i];
                }
                else
                {
                    tlink.Data[8] = this.lineFields[6];
                }
            }
            else if (this.lineFieldCount == 8)
            {
                tlink.Data[8] = this.lineFields[6];
                i = AppHelpers.FindPrefixIndex(this.lineFields[7], ModelConstants.PipeStatusValues, 4);
                if (i >= 0)
                {
                    tlink.Data[9] = ModelConstants.PipeStatusValues[i];
                }
            }
        }
        return result;
    }

    private int ParsePump()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        TLink2 tlink = new TLink2(4);
        int result = this.AddLink(4, tlink);
        tlink.Data[3] = this.lineComment;
        // A numeric field 3 selects the positional curve format; anything else is read as
        // keyword/value pairs.
        if (this.lineFieldCount > 3)
        {
            float value;
            if (AppHelpers.TryParseFloat(this.lineFields[3], out value))
            {
                this.ParseLegacyPumpCurve(tlink);
            }
            else
            {
                this.ParsePumpKeywords(tlink);
            }
        }
        return result;
    }

    /// <summary>
    /// Four fields store the single number in Data[6]. Five or more build a curve with a generated
    /// ID in Lists[7] and link it through Data[5].
    /// </summary>
    private void ParseLegacyPumpCurve(TLink2 pump)
    {
        if (this.lineFieldCount == 4)
        {
            pump.Data[6] = this.lineFields[3];
            return;
        }
        if (this.lineFieldCount >= 5)
        {
            TCurve value = new TCurve();
            string key = this.epanetProject.CreateNewId(7, false);
            value.ID = key;
            value.Comment = "Pump curve for Pump " + this.lineFields[0];
            value.CurveType = "PUMP";
            // Five fields give one point, with x from field 4 and y from field 3.
            if (this.lineFieldCount == 5)
            {
                value.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[3]));
                value.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[4]));
            }
            else if (this.lineFieldCount >= 8)
            {
                value.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[3]));
                value.Xdata.Add(0.0);
                value.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[4]));
                value.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[5]));
                value.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[6]));
                value.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[7]));
                if (this.lineFieldCount > 8 && this.lineFields[7] != this.lineFields[8])
                {
                    value.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[8]));
                    value.Ydata.Add(0.0);
                }
            }
            this.epanetProject.Lists[7].Add(key, value);
            pump.Data[5] = key;
        }
    }

    /// <summary>
    /// Reads pairs with the keyword before the value: fields 3/4, then 5/6, and so on. Keywords
    /// that TryGetLinkFieldIndex does not recognize are skipped.
    /// </summary>
    private void ParsePumpKeywords(TLink pump)
    {
        for (int i = 4; i < this.lineFields.Count; i += 2)
        {
            int fieldIndex;
            if (TryGetLinkFieldIndex(this.lineFields[i - 1], out fieldIndex))
            {
                pump.Data[fieldIndex] = this.lineFields[i];
            }
        }
    }

    /// <summary>
    /// Maps PumpKeywords match index 0, 1, 2, 3 to Data slot 6, 8, 5, 7; any other index leaves -1
    /// and returns false.
    /// </summary>
    internal static bool TryGetLinkFieldIndex(string keyword, out int fieldIndex)
    {
        fieldIndex = -1;
        int keywordIndex = AppHelpers.FindPrefixIndex(keyword, ModelConstants.PumpKeywords, 4);
        switch (keywordIndex)
        {
            case 0:
                fieldIndex = 6;
                break;
            case 1:
                fieldIndex = 8;
                break;
            case 2:
                fieldIndex = 5;
                break;
            case 3:
                fieldIndex = 7;
                break;
        }
        return fieldIndex > 0;
    }

    /// <summary>
    /// Positional fields 3, 4 and 6 go to Data[5], Data[6] and Data[9]; field 5 is placed by
    /// SetValveSetting.
    /// </summary>
    private int ParseValve()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        TLink2 tlink = new TLink2(5);
        int result = this.AddLink(5, tlink);
        tlink.Data[3] = this.lineComment;
        if (this.lineFieldCount > 3)
        {
            tlink.Data[5] = this.lineFields[3];
        }
        if (this.lineFieldCount > 4)
        {
            tlink.Data[6] = this.lineFields[4];
        }
        if (this.lineFieldCount > 5)
        {
            // Runs after Data[5] and Data[6] are filled, so HasStatusKeyword sees this line's
            // earlier values.
            this.SetValveSetting(tlink, this.lineFields[5]);
        }
        if (this.lineFieldCount > 6)
        {
            tlink.Data[9] = this.lineFields[6];
        }
        return result;
    }

    /// <summary>
    /// Puts the setting in Data[8] when HasStatusKeyword reports true for the valve's Data,
    /// otherwise in Data[7].
    /// </summary>
    private void SetValveSetting(TLink2 valve, string setting)
    {
        if (TLink2.HasStatusKeyword(valve.Data))
        {
            valve.Data[8] = setting;
            return;
        }
        valve.Data[7] = setting;
    }

    /// <summary>
    /// An unknown node ID creates a junction here, so demand lines may come before the junction's
    /// own line. An ID present in Lists[0] but absent from nodesById is error 4.
    /// </summary>
    private int ParseDemand()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        if (!this.nodesById.ContainsKey(this.lineFields[0]))
        {
            if (!this.Project().Lists[0].ContainsKey(this.lineFields[0]))
            {
                this.AddJunction(this.lineFields[0]);
            }
            else
            {
                int result = this.AddError(4, this.lineFields[0]);
                return result;
            }
        }
        TBaseNode tbaseNode;
        this.nodesById.TryGetValue(this.lineFields[0], out tbaseNode);
        // Demand lines for nodes that are not ObjType 0 are accepted and ignored.
        if (tbaseNode.ObjType == 0)
        {
            ((TJunc)tbaseNode).AddDemandFromLine(this.lineFields, this.lineComment);
        }
        return 0;
    }

    /// <summary>
    /// Casts every Lists[0] entry to TJunc, so that list must hold only junctions when this runs.
    /// </summary>
    private void FinalizeDemands()
    {
        foreach (TObject tobject in this.Project().Lists[0].Values)
        {
            ((TJunc)tobject).EnsureDemandCount();
        }
    }

    /// <summary>
    /// Three shapes: "ID value" sets one pipe; "first last value" sets numbered IDs first..last
    /// (e.g. "5 8 0.01" sets 5, 6, 7 and 8); longer lines use field 0 alone. The value is always
    /// the last field.
    /// </summary>
    private int ParseRoughness()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        if (this.lineFieldCount == 2)
        {
            this.SetPipeRoughness(this.lineFields[0]);
            return 0;
        }
        int first = AppHelpers.ToIntOrZero(this.lineFields[0]);
        int last;
        if (this.lineFieldCount == 3)
        {
            last = AppHelpers.ToIntOrZero(this.lineFields[1]);
        }
        else
        {
            last = first;
        }
        // When first is not positive, each pass of the loop uses field 0 as the ID.
        for (int i = first; i <= last; i++)
        {
            string id;
            if (first > 0)
            {
                id = i.ToString();
            }
            else
            {
                id = this.lineFields[0];
            }
            this.SetPipeRoughness(id);
        }
        return 0;
    }

    private void SetPipeRoughness(string id)
    {
        if (this.linksById.ContainsKey(id))
        {
            TLink tlink;
            this.linksById.TryGetValue(id, out tlink);
            // Only ObjType 3 links receive the value in Data[7]; unknown IDs are ignored.
            if (tlink.ObjType == 3)
            {
                tlink.Data[7] = this.lineFields[this.lineFieldCount - 1];
            }
        }
    }

    private int ParseEnergy()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        // Field 0's TimeKeywordsGroup index selects the target: 5 stores field 2 in
        // Options.Data[35], 1 is a per-pump line, 0 is a global quality option, and other indices
        // are ignored.
        int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[0], ModelConstants.TimeKeywordsGroup, 4);
        if (keywordIndex == 5)
        {
            this.Project().Options.Data[35] = this.lineFields[2];
        }
        else if (keywordIndex == 1)
        {
            int result = this.ParsePumpEnergy();
            return result;
        }
        else if (keywordIndex == 0 && !TryParseQualityOption(this.Project(), this.lineFields))
        {
            int result = this.AddError(2, this.lineFields[1]);
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Expects a keyword, link ID, parameter keyword and value. A missing link is error 5, and an
    /// unknown parameter is error 2. The value is written only for ObjType 4 links.
    /// </summary>
    private int ParsePumpEnergy()
    {
        if (this.lineFieldCount < 4)
        {
            return this.AddError(1, "");
        }
        if (!this.linksById.ContainsKey(this.lineFields[1]))
        {
            return this.AddError(5, this.lineFields[1]);
        }
        int fieldIndex = GetReactionIndex(this.lineFields);
        if (fieldIndex < 0)
        {
            return this.AddError(2, this.lineFields[2]);
        }
        TLink tlink;
        this.linksById.TryGetValue(this.lineFields[1], out tlink);
        if (tlink.ObjType == 4)
        {
            tlink.Data[fieldIndex] = this.lineFields[3];
        }
        return 0;
    }

    /// <summary>
    /// Maps the TimeKeywordsGroup index of fields[2] (2, 3, 4) to Data slot 10, 11, 12. Returns -1
    /// for null, fewer than four fields, or any other keyword.
    /// </summary>
    internal static int GetReactionIndex(List<string> fields)
    {
        int result = -1;
        if (fields == null || fields.Count < 4)
        {
            return result;
        }
        int keywordIndex = AppHelpers.FindPrefixIndex(fields[2], ModelConstants.TimeKeywordsGroup, 4);
        if (keywordIndex == 2)
        {
            result = 10;
        }
        else if (keywordIndex == 3)
        {
            result = 11;
        }
        else if (keywordIndex == 4)
        {
            result = 12;
        }
        return result;
    }

    /// <summary>
    /// Stores fields[2] in Options.Data[32], [33] or [34] for fields[1] index 2, 3 or 4. Returns
    /// false for other keywords or fewer than three fields.
    /// </summary>
    internal static bool TryParseQualityOption(TBaseProject project, List<string> fields)
    {
        if (fields == null || fields.Count < 3)
        {
            return false;
        }
        int keywordIndex = AppHelpers.FindPrefixIndex(fields[1], ModelConstants.TimeKeywordsGroup, 4);
        if (keywordIndex == 2)
        {
            project.Options.Data[32] = fields[2];
        }
        else if (keywordIndex == 3)
        {
            project.Options.Data[33] = fields[2];
        }
        else
        {
            if (keywordIndex != 4)
            {
                return false;
            }
            project.Options.Data[34] = fields[2];
        }
        return true;
    }

    /// <summary>
    /// A missing node is error 4; only ObjType 0 nodes get field 1 in Data[9], and other node kinds
    /// are accepted unchanged.
    /// </summary>
    private int ParseEmitter()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        TBaseNode tbaseNode;
        this.nodesById.TryGetValue(this.lineFields[0], out tbaseNode);
        if (tbaseNode == null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        if (tbaseNode.ObjType == 0)
        {
            tbaseNode.Data[9] = this.lineFields[1];
        }
        return 0;
    }

    private int ParseSource()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        TBaseNode tbaseNode;
        this.nodesById.TryGetValue(this.lineFields[0], out tbaseNode);
        if (tbaseNode == null)
        {
            return this.AddError(4, this.lineFields[0]);
        }
        // Field 1 is optional type text. If it matches SourceTypeNames, the value is field 2 and
        // the type is the QualityParamNames entry at the same index. Otherwise the value is field
        // 1 and the type is QualityParamNames[0].
        int valueIndex = 2;
        string sourceType = ModelConstants.QualityParamNames[0];
        int typeIndex = AppHelpers.FindPrefixIndex(this.lineFields[1], ModelConstants.SourceTypeNames, 4);
        if (typeIndex >= 0)
        {
            sourceType = ModelConstants.QualityParamNames[typeIndex];
        }
        else
        {
            valueIndex = 1;
        }
        float value;
        // The value must parse as a number (error 8 otherwise), but the original text is what gets
        // stored.
        if (!AppHelpers.TryParseFloat(this.lineFields[valueIndex], out value))
        {
            return this.AddError(8, this.lineFields[valueIndex]);
        }
        // GetSecondaryIndex gives the first of three consecutive slots: the value, the following
        // field if present, and the type name. A non-positive index stores nothing.
        int dataIndex = tbaseNode.GetSecondaryIndex();
        if (dataIndex > 0)
        {
            tbaseNode.Data[dataIndex] = this.lineFields[valueIndex];
            if (this.lineFieldCount > valueIndex + 1)
            {
                tbaseNode.Data[dataIndex + 1] = this.lineFields[valueIndex + 1];
            }
            tbaseNode.Data[dataIndex + 2] = sourceType;
        }
        return 0;
    }

    /// <summary>
    /// Lines accumulate: each line for an ID appends its remaining fields as multiplier strings, so
    /// one pattern can span several lines.
    /// </summary>
    private int ParsePattern()
    {
        string id = this.lineFields[0];
        TPattern tpattern = this.Project().GetPattern(id);
        // New patterns take previousComment as their comment. A failed Add is recorded as error
        // 13, but multipliers are still collected on this object.
        if (tpattern == null)
        {
            tpattern = new TPattern(6)
            {
                ID = id,
                Comment = this.previousComment
            };
            try
            {
                this.Project().Lists[6].Add(id, tpattern);
            }
            catch
            {
                this.AddError(13, id);
            }
            tpattern.PatternType = 2;
        }
        for (int i = 1; i < this.lineFields.Count; i++)
        {
            tpattern.Multipliers.Add(this.lineFields[i]);
        }
        return 0;
    }

    /// <summary>
    /// Each line adds one point (field 1, field 2) to the curve named by field 0, creating the
    /// curve on its first line.
    /// </summary>
    private int ParseCurve()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, string.Empty);
        }
        string id = this.lineFields[0];
        TCurve tcurve = this.Project().GetCurve(7, id);
        if (tcurve == null)
        {
            tcurve = new TCurve(7)
            {
                ID = id,
                Comment = this.previousComment
            };
            try
            {
                this.Project().Lists[7].Add(id, tcurve);
            }
            catch
            {
                this.AddError(13, id);
            }
            // The type defaults to PUMP. A preceding comment "NAME: text", where NAME matches a
            // LossTypeNames entry, sets that type and keeps only the text after the colon as the
            // comment. colon > 0 requires a non-empty name.
            tcurve.CurveType = "PUMP";
            int colon = this.previousComment.IndexOf(':');
            if (colon > 0)
            {
                int typeIndex = AppHelpers.FindPrefixIndex(this.previousComment.Substring(0, colon), ModelConstants.LossTypeNames, 10);
                if (typeIndex >= 0)
                {
                    tcurve.CurveType = ModelConstants.LossTypeNames[typeIndex];
                    tcurve.Comment = this.previousComment.Substring(colon + 1);
                }
            }
        }
        tcurve.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[1]));
        tcurve.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.lineFields[2]));
        return 0;
    }

    /// <summary>
    /// Uses the same ID and numeric-range shapes as ParseRoughness, applied to nodes, with the last
    /// field as the value.
    /// </summary>
    private int ParseQuality()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, string.Empty);
        }
        if (this.lineFieldCount == 2)
        {
            this.SetInitialQuality(this.lineFields[0]);
            return 0;
        }
        int first = AppHelpers.ToIntOrZero(this.lineFields[0]);
        int last;
        if (this.lineFieldCount == 3)
        {
            last = AppHelpers.ToIntOrZero(this.lineFields[1]);
        }
        else
        {
            last = first;
        }
        for (int i = first; i <= last; i++)
        {
            string id;
            if (first > 0)
            {
                id = i.ToString();
            }
            else
            {
                id = this.lineFields[0];
            }
            this.SetInitialQuality(id);
        }
        return 0;
    }

    private void SetInitialQuality(string id)
    {
        if (this.nodesById.ContainsKey(id))
        {
            TBaseNode tbaseNode;
            this.nodesById.TryGetValue(id, out tbaseNode);
            // The target slot comes from GetPrimaryIndex; a non-positive index leaves the node
            // unchanged.
            int dataIndex = tbaseNode.GetPrimaryIndex();
            if (dataIndex > 0)
            {
                tbaseNode.Data[dataIndex] = this.lineFields[this.lineFieldCount - 1];
            }
        }
    }

    /// <summary>
    /// The last field must match PipeStatusValues or parse as a number, else error 2. Two fields
    /// name one link, three give a numeric range, and longer lines use field 0 alone.
    /// </summary>
    private int ParseStatus()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, string.Empty);
        }
        int statusIndex = AppHelpers.FindPrefixIndex(this.lineFields[this.lineFieldCount - 1], ModelConstants.PipeStatusValues, 4);
        bool isNumber = false;
        if (statusIndex < 0)
        {
            float value;
            isNumber = AppHelpers.TryParseFloat(this.lineFields[this.lineFieldCount - 1], out value);
            if (!isNumber)
            {
                return this.AddError(2, this.lineFields[this.lineFieldCount - 1]);
            }
        }
        int first;
        int last;
        if (this.lineFieldCount == 2)
        {
            // first = last = 0 makes the loop run once, with field 0 as the ID.
            first = 0;
            last = 0;
        }
        else
        {
            first = AppHelpers.ToIntOrZero(this.lineFields[0]);
            if (this.lineFieldCount == 3)
            {
                last = AppHelpers.ToIntOrZero(this.lineFields[1]);
            }
            else
            {
                last = first;
            }
        }
        for (int i = first; i <= last; i++)
        {
            string text;
            if (first > 0)
            {
                text = i.ToString();
            }
            else
            {
                text = this.lineFields[0];
            }
            if (this.linksById.ContainsKey(text))
            {
                TLink tlink;
                this.linksById.TryGetValue(text, out tlink);
                // ObjType 3 stores Closed, CV or Open in Data[9], with numbers counted as Open.
                // ObjType 4 stores a number in Data[7] or Closed/Open in Data[9]. ObjType 5
                // continues below the switch. Other kinds hit continue, which moves to the next
                // ID.
                switch (tlink.ObjType)
                {
                    case 3:
                        if (statusIndex == 1)
                        {
                            tlink.Data[9] = "Closed";
                            continue;
                        }
                        if (statusIndex == 2)
                        {
                            tlink.Data[9] = "CV";
                            continue;
                        }
                        tlink.Data[9] = "Open";
                        continue;
                    case 4:
                        if (isNumber)
                        {
                            tlink.Data[7] = this.lineFields[this.lineFieldCount - 1];
                            continue;
                        }
                        if (statusIndex == 1)
                        {
                            tlink.Data[9] = "Closed";
                            continue;
                        }
                        tlink.Data[9] = "Open";
                        continue;
                    case 5:
                        break;
                    default:
                        continue;
                }
                // ObjType 5: a number goes to Data[7]; a status goes to Data[10], with every match
                // other than index 1 stored as Open.
                if (isNumber)
                {
                    tlink.Data[7] = this.lineFields[this.lineFieldCount - 1];
                }
                else if (statusIndex == 1)
                {
                    tlink.Data[10] = "Closed";
                }
                else
                {
                    tlink.Data[10] = "Open";
                }
            }
        }
        return 0;
    }

    private int ParseReaction()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, string.Empty);
        }
        // Field 0 selects the QualityKeywords entry, and the value is always the last field, which
        // must parse as a number. Field 1 is then compared by exact uppercase text with
        // QualityKeywords entries 4 to 6, not by prefix.
        int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[0], ModelConstants.QualityKeywords, 4);
        if (keywordIndex == -1)
        {
            return this.AddError(2, this.lineFields[0]);
        }
        string valueText = this.lineFields[this.lineFieldCount - 1];
        float value;
        if (!AppHelpers.TryParseFloat(valueText, out value))
        {
            return this.AddError(8, valueText);
        }
        switch (keywordIndex)
        {
            case 0:
                if (this.lineFields[1].ToUpper() == ModelConstants.QualityKeywords[4])
                {
                    this.Project().Options.Data[17] = valueText;
                    return 0;
                }
                // Entry 5 accepts only 0 or 1, stored as ReactionOrderNames[0] or [1]; e.g. 1.0
                // stores ReactionOrderNames[1].
                if (this.lineFields[1].ToUpper() == ModelConstants.QualityKeywords[5])
                {
                    if (value == 0f)
                    {
                        this.Project().Options.Data[18] = ModelConstants.ReactionOrderNames[0];
                        return 0;
                    }
                    if (value == 1f)
                    {
                        this.Project().Options.Data[18] = ModelConstants.ReactionOrderNames[1];
                        return 0;
                    }
                    return this.AddError(2, this.lineFields[1]);
                }
                else
                {
                    // Entry 6 is accepted with no effect; any other word is error 2.
                    if (this.lineFields[1].ToUpper() != ModelConstants.QualityKeywords[6])
                    {
                        return this.AddError(2, this.lineFields[1]);
                    }
                }
                break;
            case 1:
                if (this.lineFields[1].ToUpper() == ModelConstants.QualityKeywords[4])
                {
                    this.Project().Options.Data[19] = valueText;
                }
                else
                {
                    if (!(this.lineFields[1].ToUpper() == ModelConstants.QualityKeywords[5]))
                    {
                        return this.AddError(2, this.lineFields[1]);
                    }
                    this.Project().Options.Data[20] = valueText;
                }
                break;
            case 2:
                this.Project().Options.Data[AccuracyIndex] = valueText;
                break;
            case 3:
                this.Project().Options.Data[RoughnessCorrelationIndex] = valueText;
                break;
            // Indices 4 and 5 write pipe Data slots 10 and 11, and index 6 writes tanks. ID fields
            // start at field 1 because field 0 is the keyword.
            case 4:
                this.ParsePipeReactions(10);
                break;
            case 5:
                this.ParsePipeReactions(11);
                break;
            case 6:
                this.ParseTankReactions();
                break;
        }
        return 0;
    }

    /// <summary>
    /// Three fields name one tank, and four give a numeric range in fields 1 and 2 (e.g. "K 3 5
    /// 0.2" sets 3, 4 and 5). Longer lines use field 1 alone.
    /// </summary>
    private void ParseTankReactions()
    {
        if (this.lineFieldCount == 3)
        {
            this.SetTankReaction(this.lineFields[1]);
            return;
        }
        int first = AppHelpers.ToIntOrZero(this.lineFields[1]);
        int last;
        if (this.lineFieldCount == 4)
        {
            last = AppHelpers.ToIntOrZero(this.lineFields[2]);
        }
        else
        {
            last = first;
        }
        for (int i = first; i <= last; i++)
        {
            string id;
            if (first > 0)
            {
                id = i.ToString();
            }
            else
            {
                id = this.lineFields[1];
            }
            this.SetTankReaction(id);
        }
    }

    private void SetTankReaction(string id)
    {
        if (this.nodesById.ContainsKey(id))
        {
            TBaseNode tbaseNode;
            this.nodesById.TryGetValue(id, out tbaseNode);
            // Only ObjType 2 nodes receive the value, in Data[14].
            if (tbaseNode.ObjType == 2)
            {
                tbaseNode.Data[14] = this.lineFields[this.lineFieldCount - 1];
            }
        }
    }

    /// <summary>
    /// Uses the same ID shapes as ParseTankReactions, writing the last field into the given slot of
    /// ObjType 3 links.
    /// </summary>
    private void ParsePipeReactions(int fieldIndex)
    {
        if (this.lineFieldCount == 3)
        {
            this.SetPipeReaction(fieldIndex, this.lineFields[1]);
            return;
        }
        int first = AppHelpers.ToIntOrZero(this.lineFields[1]);
        int last;
        if (this.lineFieldCount == 4)
        {
            last = AppHelpers.ToIntOrZero(this.lineFields[2]);
        }
        else
        {
            last = first;
        }
        for (int i = first; i <= last; i++)
        {
            string id;
            if (first > 0)
            {
                id = i.ToString();
            }
            else
            {
                id = this.lineFields[1];
            }
            this.SetPipeReaction(fieldIndex, id);
        }
    }

    private void SetPipeReaction(int fieldIndex, string id)
    {
        if (this.linksById.ContainsKey(id))
        {
            TLink tlink;
            this.linksById.TryGetValue(id, out tlink);
            if (tlink.ObjType == 3)
            {
                tlink.Data[fieldIndex] = this.lineFields[this.lineFieldCount - 1];
            }
        }
    }

    /// <summary>
    /// A missing node is error 4, and only ObjType 2 nodes are changed. Field 1 must match
    /// MixingModelNames (error 2 otherwise) and is stored as written in Data[12]. A numeric field 2
    /// goes to Data[13], and non-numeric text there is dropped without error.
    /// </summary>
    private int ParseMixing()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        if (!this.nodesById.ContainsKey(this.lineFields[0]))
        {
            return this.AddError(4, this.lineFields[0]);
        }
        TBaseNode tbaseNode;
        this.nodesById.TryGetValue(this.lineFields[0], out tbaseNode);
        if (tbaseNode.ObjType == 2)
        {
            if (AppHelpers.FindPrefixIndex(this.lineFields[1], ModelConstants.MixingModelNames, 4) < 0)
            {
                return this.AddError(2, this.lineFields[1]);
            }
            tbaseNode.Data[12] = this.lineFields[1];
            float value;
            if (this.lineFieldCount >= 3 && AppHelpers.TryParseFloat(this.lineFields[2], out value))
            {
                tbaseNode.Data[13] = this.lineFields[2];
            }
        }
        return 0;
    }

    /// <summary>
    /// Only STATUS lines are read: YES and FULL (any case) store Yes or Full in Options.Data[10],
    /// and every other value stores No. Other keywords are ignored.
    /// </summary>
    private int ParseReport()
    {
        if (this.lineFields[0].ToUpper() == "STATUS")
        {
            if (this.lineFields[1].ToUpper() == "YES")
            {
                this.Project().Options.Data[10] = "Yes";
            }
            else if (this.lineFields[1].ToUpper() == "FULL")
            {
                this.Project().Options.Data[10] = "Full";
            }
            else
            {
                this.Project().Options.Data[10] = "No";
            }
        }
        return 0;
    }

    private int ParseTime()
    {
        // Lines with at most one field are ignored.
        if (this.lineFieldCount <= 1)
        {
            return 0;
        }
        // STATISTIC stores the canonical StatisticKeywords entry in Options.Data[31]; unmatched
        // values leave it unchanged.
        if (this.lineFields[0].ToUpper() == "STATISTIC")
        {
            int statisticIndex = AppHelpers.FindPrefixIndex(this.lineFields[1], ModelConstants.StatisticKeywords, 4);
            if (statisticIndex >= 0)
            {
                this.Project().Options.Data[31] = ModelConstants.StatisticKeywords[statisticIndex];
            }
            return 0;
        }
        // TimeKeywords index 5 keeps text: field 2, plus a space and field 3 when present, goes to
        // Options.Data[30].
        if (AppHelpers.FindPrefixIndex(this.lineFields[0], ModelConstants.TimeKeywords, 4) == 5)
        {
            if (this.lineFieldCount >= 3)
            {
                this.Project().Options.Data[30] = this.lineFields[2];
                if (this.lineFieldCount >= 4)
                {
                    this.Project().Options.Data[30] = this.Project().Options.Data[30] + " " + this.lineFields[3];
                }
            }
        }
        else
        {
            // A negative result means the last field is not a time value, so it is read as a unit
            // following a number in the field before it.
            double hours = AppHelpers.ParseDegreesMinutesSeconds(this.lineFields[this.lineFieldCount - 1]);
            if (hours < 0.0)
            {
                hours = AppHelpers.ParseDegreesMinutesSeconds(this.lineFields[this.lineFieldCount - 2]);
                int unitIndex = AppHelpers.FindPrefixIndex(this.lineFields[this.lineFieldCount - 1], ModelConstants.TimeUnitKeywords, 4);
                if (unitIndex >= 0 && hours >= 0.0)
                {
                    // Values written with ':' are not scaled. Plain numbers are scaled by unit
                    // index 0 (x24), 3 (/60) or 4 (/3600), and other matched units are left as
                    // they are. E.g. "90" with unit index 3 gives 1.5 hours.
                    if (this.lineFields[this.lineFieldCount - 2].IndexOf(':') < 0)
                    {
                        if (unitIndex == 0)
                        {
                            hours *= 24.0;
                        }
                        else if (unitIndex == 3)
                        {
                            hours /= 60.0;
                        }
                        else if (unitIndex == 4)
                        {
                            hours /= 3600.0;
                        }
                    }
                }
                else
                {
                    // An unknown unit or a negative value returns 201 directly, without AddError.
                    return 201;
                }
            }
            // Hours are rounded to whole seconds before formatting: 1.5 hours gives 5400.
            string text = AppHelpers.FormatSecondsAsShortClock((int)Math.Round(hours * 3600.0));
            int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[0], ModelConstants.TimeKeywords, 4);
            // Indices 0, 1 and 2 write Options.Data[23], [24] and [25]. Indices 3 and 4 need a
            // middle field, writing [27]/[29] when it contains START and [26]/[28] otherwise.
            // Other keywords are ignored.
            switch (keywordIndex)
            {
                case 0:
                    this.Project().Options.Data[23] = text;
                    return 0;
                case 1:
                    this.Project().Options.Data[24] = text;
                    return 0;
                case 2:
                    this.Project().Options.Data[23 + keywordIndex] = text;
                    return 0;
                case 3:
                    if (this.lineFieldCount > 2)
                    {
                        if (this.lineFields[1].ToUpper().Contains("START"))
                        {
                            this.Project().Options.Data[27] = text;
                            return 0;
                        }
                        this.Project().Options.Data[26] = text;
                        return 0;
                    }
                    return 0;
                case 4:
                    if (this.lineFieldCount > 2)
                    {
                        if (this.lineFields[1].ToUpper().Contains("START"))
                        {
                            this.Project().Options.Data[29] = text;
                            return 0;
                        }
                        this.Project().Options.Data[28] = text;
                        return 0;
                    }
                    return 0;
            }
        }
        return 0;
    }

    private int ParseOption()
    {
        if (this.lineFieldCount < 2)
        {
            return this.AddError(1, "");
        }
        // Field 0 selects the OptionKeywords entry. Keywords whose value is in field 2 are skipped
        // when the line is too short, and unmatched indices are ignored.
        int keywordIndex = AppHelpers.FindPrefixIndex(this.lineFields[0], ModelConstants.OptionKeywords, 4);
        switch (keywordIndex)
        {
            case 0:
                // SI is stored as LPS; other values are uppercased.
                if (this.lineFields[1].ToUpper() == "SI")
                {
                    this.Project().Options.Data[0] = "LPS";
                }
                else
                {
                    this.Project().Options.Data[0] = this.lineFields[1].ToUpper();
                }
                break;
            case 1:
                // Keywords matching index 1 share this case; only the word HEADERROR (any case)
                // goes to slot 39.
                if (this.lineFields[0].ToUpper() == "HEADERROR")
                {
                    this.Project().Options.Data[39] = this.lineFields[1];
                }
                else
                {
                    this.Project().Options.Data[1] = this.lineFields[1].ToUpper();
                }
                break;
            case 2:
                if (this.lineFieldCount >= 3)
                {
                    this.Project().Options.Data[2] = this.lineFields[2];
                }
                break;
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 13:
            case 15:
            case 16:
                // For these indices the Options.Data slot equals the keyword index.
                this.Project().Options.Data[keywordIndex] = this.lineFields[1];
                break;
            case 8:
                if (this.lineFieldCount >= 3)
                {
                    // A middle word MODEL sends field 2 to slot 41; any other word sends it to
                    // slot 8.
                    if (this.lineFields[1].ToUpper() == "MODEL")
                    {
                        this.Project().Options.Data[41] = this.lineFields[2];
                    }
                    else
                    {
                        this.Project().Options.Data[8] = this.lineFields[2];
                    }
                }
                break;
            case 9:
                if (this.lineFieldCount >= 3)
                {
                    this.Project().Options.Data[9] = this.lineFields[2];
                }
                break;
            case 11:
                InpFileLoader.TryParseHydraulicFlag(this.Project(), this.lineFields, this.lineFieldCount);
                break;
            case 12:
                // Only the EXPONENT sub-keyword is stored, in slot 44.
                if (this.lineFieldCount >= 3 && this.lineFields[1].ToUpper() == "EXPONENT")
                {
                    this.Project().Options.Data[44] = this.lineFields[2];
                }
                break;
            case 18:
                this.Project().Options.Data[40] = this.lineFields[1];
                break;
            case 19:
                if (this.lineFieldCount >= 3)
                {
                    this.Project().Options.Data[42] = this.lineFields[2];
                }
                break;
            case 20:
                if (this.lineFieldCount >= 3)
                {
                    this.Project().Options.Data[43] = this.lineFields[2];
                }
                break;
            case 21:
                this.Project().Options.Data[36] = this.lineFields[1];
                break;
            case 22:
                this.Project().Options.Data[37] = this.lineFields[1];
                break;
            case 23:
                this.Project().Options.Data[38] = this.lineFields[1];
                break;
        }
        return 0;
    }

    /// <summary>
    /// Stores fields[1] in Options.Data[11]. A third field goes to slot 14 when fields[1] is TRACE
    /// (any case) and to slot 12 otherwise. The count is passed separately from the list.
    /// </summary>
    internal static bool TryParseHydraulicFlag(TBaseProject project, List<string> fields, int fieldCount)
    {
        if (fieldCount < 2)
        {
            return false;
        }
        project.Options.Data[11] = fields[1];
        if (fieldCount >= 3)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fields[1], "TRACE"))
            {
                project.Options.Data[14] = fields[2];
            }
            else
            {
                project.Options.Data[12] = fields[2];
            }
        }
        return true;
    }

    /// <summary>
    /// Field 0 chooses NODE or LINK (any case), and field 2 goes into Data[4] of an existing
    /// object. Unknown IDs or kinds are ignored without error.
    /// </summary>
    private int ParseTag()
    {
        if (this.lineFieldCount < 3)
        {
            return this.AddError(1, "");
        }
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "NODE"))
        {
            if (this.nodesById.ContainsKey(this.lineFields[1]))
            {
                TBaseNode tbaseNode;
                this.nodesById.TryGetValue(this.lineFields[1], out tbaseNode);
                tbaseNode.Data[4] = this.lineFields[2];
            }
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lineFields[0], "LINK") && this.linksById.ContainsKey(this.lineFields[1]))
        {
            TLink tlink;
            this.linksById.TryGetValue(this.lineFields[1], out tlink);
            tlink.Data[4] = this.lineFields[2];
        }
        return 0;
    }
    #endregion

    #endregion
}
