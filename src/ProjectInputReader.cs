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
    private TProject project;
    private Dictionary<string, TSubcatch> subcatchments;
    private string[] transectNcValues;
    private string transectComment;
    private TTimeseries lastTimeseries;
    private string lastTransectId;
    private bool newerFormat;
    private Dictionary<string, int> xsectShapes;
    private Dictionary<string, int> tagTypes;
    private IPositioned lastPositioned;

    internal TProject Project()
    {
        return this.project;
    }

    public ProjectInputReader(FormMain mainForm) : base(mainForm)
    {
        this.string_11 = AppConstants.SectionHeaders;
        this.tbaseProject_0 = (this.project = new TProject());
    }

    internal void SetSwmmVersion(SwmmVersions.SwmmVersion version)
    {
        double num = SwmmVersions.smethod_4(version);
        // Versions above 51012 use the newer field layout; this decides where the storage value
        // after the shape data goes.
        this.newerFormat = (num > 51012.0);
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
        string header = AppConstants.SectionHeaders[sectionIndex];
        StringBuilder text = new StringBuilder();
        bool inSection = false;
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
        this.Project().FilePath = fileName;
        this.method_1(Path.GetDirectoryName(fileName));
        return this.LoadSnippet(text.ToString(), header);
    }

    /// <summary>Reads one section of an input file, see ReadFile.</summary>
    internal bool method_11(string fileName, int sectionIndex, bool bool_4)
    {
        return this.ReadFile(fileName, sectionIndex, bool_4);
    }

    public static string ReadTitleLines(string fileName, int maxLines)
    {
        FileStream fileStream = null;
        StreamReader streamReader = null;
        List<string> list = new List<string>();
        bool flag = false;
        string result = string.Empty;
        try
        {
            // A missing file or empty name returns an empty string without opening anything.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                streamReader = AppHelpers.CreateStreamReader(fileStream);
                while (!streamReader.EndOfStream)
                {
                    string text = streamReader.ReadLine();
                    if (text != null && (text = text.Trim()) != null)
                    {
                        if (!flag)
                        {
                            if (text.StartsWith("[TITLE]", StringComparison.InvariantCultureIgnoreCase))
                            {
                                flag = true;
                                continue;
                            }
                            // Reaching OPTIONS before TITLE means there is no title section.
                            if (text.StartsWith("[OPTIONS]", StringComparison.InvariantCultureIgnoreCase))
                            {
                                break;
                            }
                            continue;
                        }
                        else
                        {
                            if (text.StartsWith("["))
                            {
                                break;
                            }
                            // The editor's own header comment is not part of the title.
                            if (!(text == ";;Project Title/Notes"))
                            {
                                list.Add(text);
                            }
                        }
                    }
                }
                string text2 = "";
                for (int i = 0; i < list.Count; i++)
                {
                    // At most maxLines lines are joined with CRLF; maxLines 2 on a four-line title
                    // keeps the first two.
                    if (i == maxLines)
                    {
                        break;
                    }
                    if (i == 0)
                    {
                        text2 = list[i];
                    }
                    else
                    {
                        text2 = text2 + "\r\n" + list[i];
                    }
                }
                result = text2;
            }
            else
            {
                result = string.Empty;
            }
        }
        catch (Exception ex)
        {
            // Read errors are only written to the console; the lines joined so far are not
            // returned.
            Console.Write(ex.ToString());
        }
        finally
        {
            if (streamReader != null)
            {
                streamReader.Close();
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
        return result;
    }

    internal override void ResetState()
    {
        base.ResetState();
        this.subcatchments = new Dictionary<string, TSubcatch>(StringComparer.InvariantCultureIgnoreCase);
        this.transectComment = "";
        this.transectNcValues = new string[3];
        this.lastTimeseries = null;
        this.lastTransectId = null;
    }

    private void ApplyRaingageSource(int sourceIndex, TRaingage raingage)
    {
        if (sourceIndex == 0)
        {
            raingage.Data[8] = TRaingage.RaingageDataSource[0];
            if (this.int_25 > 2)
            {
                raingage.Data[10] = this.list_1[2];
            }
            if (this.int_25 > 3)
            {
                raingage.Data[5] = this.list_1[3];
            }
            if (this.int_25 > 4)
            {
                raingage.Data[6] = this.list_1[4];
                return;
            }
        }
        else if (sourceIndex == 1)
        {
            raingage.Data[8] = TRaingage.RaingageDataSource[1];
            if (this.int_25 > 2)
            {
                raingage.Data[12] = this.list_1[2];
            }
            if (this.int_25 > 3)
            {
                raingage.Data[13] = this.list_1[3];
            }
        }
    }

    private void ApplyLegacyRaingage(TRaingage raingage)
    {
        if (this.int_25 > 1)
        {
            raingage.Data[5] = this.list_1[1];
        }
        if (this.int_25 > 2)
        {
            raingage.Data[6] = this.list_1[2];
        }
        if (this.int_25 > 3)
        {
            raingage.Data[7] = this.list_1[3];
        }
        if (this.int_25 > 4)
        {
            int num = AppHelpers.FindPrefixIndex(this.list_1[4], TRaingage.RaingageDataSource, 4);
            if (num == 0)
            {
                raingage.Data[8] = TRaingage.RaingageDataSource[0];
                if (this.int_25 > 5)
                {
                    raingage.Data[10] = this.list_1[5];
                    return;
                }
            }
            else if (num == 1)
            {
                raingage.Data[8] = TRaingage.RaingageDataSource[1];
                if (this.int_25 > 5)
                {
                    string fileName = this.list_1[5];
                    this.MakePathAbsolute(ref fileName);
                    raingage.Data[12] = fileName;
                }
                if (this.int_25 > 6)
                {
                    raingage.Data[13] = this.list_1[6];
                }
                if (this.int_25 > 7)
                {
                    raingage.Data[14] = this.list_1[7];
                }
            }
        }
    }

    private int ParseRaingage()
    {
        if (this.int_25 < 2)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TRaingage traingage = new TRaingage();
        // Defaults are copied first, so fields missing from the line keep their default values.
        AppHelpers.CopyStringArray(this.Project().DefProp[2].Data, traingage.Data);
        traingage.X = 0.0;
        traingage.Y = 0.0;
        traingage.Data[3] = this.string_6;
        traingage.ID = text;
        // Duplicate gage IDs are reported and the first gage is kept.
        if (this.Project().Lists[2].ContainsKey(text))
        {
            return this.method_4(13, text);
        }
        try
        {
            this.Project().Lists[2].Add(traingage.ID, traingage);
        }
        catch
        {
            this.method_4(13, text);
        }
        // A source keyword in the second field selects the current layout. Otherwise the older
        // layout is assumed, with the source keyword in the fifth field.
        int num = AppHelpers.FindPrefixIndex(this.list_1[1], TRaingage.RaingageDataSource, 4);
        if (num >= 0)
        {
            this.ApplyRaingageSource(num, traingage);
        }
        else
        {
            this.ApplyLegacyRaingage(traingage);
        }
        return 0;
    }

    private int FillHydrographParams(int month, THydrograph hydrograph)
    {
        int result = 0;
        if (this.int_25 < 2)
        {
            result = this.method_4(1, "");
        }
        else
        {
            int num = 2;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Nine values starting at field 2 fill the month's parameters three at a time:
                    // fields 2–4 go to j = 0..2 with i = 0, fields 5–7 with i = 1, and fields 8–10
                    // with i = 2.
                    hydrograph.Params[month, j, i] = this.list_1[num];
                    num++;
                }
            }
            // Each of the three initial-abstraction values is copied to all three i slots. A
            // missing value leaves all three empty.
            for (int k = 0; k < 3; k++)
            {
                hydrograph.InitAbs[month, k, 0] = "";
                if (this.int_25 > num)
                {
                    hydrograph.InitAbs[month, k, 0] = this.list_1[num];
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

    private int ParseHydrograph()
    {
        int result = 0;
        if (this.int_25 < 2)
        {
            result = this.method_4(1, "");
        }
        else
        {
            string text = this.list_1[0];

            if (this.Project().Lists[25].TryGetValue(text, out var hydrobj))
                _ = (THydrograph)hydrobj;
            if (hydrobj == null)
            {
                hydrobj = new THydrograph
                {
                    ID = text
                };
                try
                {
                    this.Project().Lists[25].Add(text, hydrobj);
                }
                catch
                {
                    this.method_4(13, text);
                }
                this.string_7 = text;
            }
            THydrograph thydrograph = (THydrograph)hydrobj;

            // A two-field line names only the gage for the hydrograph.
            if (this.int_25 == 2)
            {
                thydrograph.Raingage = this.list_1[1];
            }
            else if (this.int_25 < 6)
            {
                result = this.method_4(1, "");
            }
            else
            {
                int num = AppHelpers.FindPrefixIndex(this.list_1[1], FieldCatalog.string_90, 3);
                if (num < 0)
                {
                    return this.method_4(2, this.list_1[1]);
                }
                int num2 = AppHelpers.FindPrefixIndex(this.list_1[2], FieldCatalog.string_28, 3);
                // Without a recognized response keyword, the line is read as holding all three
                // responses for the month.
                if (num2 < 0)
                {
                    result = this.FillHydrographParams(num, thydrograph);
                }
                else
                {
                    // With a response keyword, three parameters and up to three
                    // initial-abstraction values are stored for that response only.
                    for (int i = 3; i < 6; i++)
                    {
                        thydrograph.Params[num, i - 3, num2] = this.list_1[i];
                    }
                    for (int j = 6; j < 9; j++)
                    {
                        if (j >= this.int_25)
                        {
                            break;
                        }
                        thydrograph.InitAbs[num, j - 6, num2] = this.list_1[j];
                    }
                }
            }
        }
        return result;
    }

    private int ParseTemperature()
    {
        int num = 0;
        if (this.int_25 < 2)
        {
            num = this.method_4(1, "");
        }
        else
        {
            int num2 = AppHelpers.FindPrefixIndex(this.list_1[0], FieldCatalog.string_70, 10);
            if (num2 < 0)
            {
                num = this.method_4(2, this.list_1[0]);
            }
            else
            {
                switch (num2)
                {
                    case 0:
                        this.Project().Climatology.TempDataSource = 1;
                        this.Project().Climatology.TempTseries = this.list_1[1];
                        break;
                    case 1:
                        {
                            this.Project().Climatology.TempDataSource = 2;
                            string fileName = this.list_1[1];
                            this.MakePathAbsolute(ref fileName);
                            this.Project().Climatology.TempFile = fileName;
                            if (this.int_25 >= 3)
                            {
                                this.Project().Climatology.TempStartDate = this.list_1[2];
                            }
                            if (this.int_25 >= 4)
                            {
                                this.Project().Climatology.TempUnitsType = AppHelpers.FindPrefixIndex(this.list_1[3], FieldCatalog.string_71, 3);
                                break;
                            }
                            break;
                        }
                    case 2:
                        {
                            bool flag = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "MONTHLY");
                            if (flag)
                            {
                                if (this.int_25 < 14)
                                {
                                    num = this.method_4(1, "");
                                    break;
                                }
                                this.Project().Climatology.WindType = 1;
                                for (int i = 2; i < this.list_1.Count; i++)
                                {
                                    this.Project().Climatology.WindSpeed[i - 2] = this.list_1[i];
                                }
                                break;
                            }
                            else
                            {
                                bool flag2 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "FILE");
                                if (flag2)
                                {
                                    this.Project().Climatology.WindType = 0;
                                    break;
                                }
                                num = this.method_4(2, this.list_1[1]);
                                break;
                            }
                        }
                    case 3:
                        if (this.int_25 < 7)
                        {
                            num = this.method_4(1, "");
                            break;
                        }
                        for (int i = 1; i < this.list_1.Count; i++)
                        {
                            this.Project().Climatology.SnowMelt[i - 1] = this.list_1[i];
                        }
                        break;
                    case 4:
                        if (this.int_25 < 12)
                        {
                            num = this.method_4(1, "");
                            break;
                        }
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "IMPERVIOUS"))
                        {
                            for (int i = 2; i < this.list_1.Count; i++)
                            {
                                this.Project().Climatology.ADCurve[0, i - 2] = this.list_1[i];
                            }
                            break;
                        }
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "PERVIOUS"))
                        {
                            for (int i = 2; i < this.list_1.Count; i++)
                            {
                                this.Project().Climatology.ADCurve[1, i - 2] = this.list_1[i];
                            }
                            break;
                        }
                        num = this.method_4(2, this.list_1[1]);
                        break;
                }
            }
        }
        return num;
    }

    private int ParseEvaporation()
    {
        int num = 0;
        int num2 = AppHelpers.FindPrefixIndex(this.list_1[0], FieldCatalog.string_72, 4);
        if (num2 < 0)
        {
            num = this.method_4(2, this.list_1[0]);
        }
        else if (num2 != 5 && this.int_25 < 2)
        {
            num = this.method_4(1, "");
        }
        else
        {
            switch (num2)
            {
                case 0:
                    {
                        this.Project().Climatology.EvapType = num2;
                        for (int i = 0; i < this.Project().Climatology.EvapData.Length; i++)
                        {
                            this.Project().Climatology.EvapData[i] = this.list_1[1];
                        }
                        break;
                    }
                case 1:
                    this.Project().Climatology.EvapType = num2;
                    this.Project().Climatology.EvapTseries = this.list_1[1];
                    break;
                case 2:
                    {
                        this.Project().Climatology.EvapType = num2;
                        for (int i = 1; i < this.list_1.Count; i++)
                        {
                            if (i >= this.int_25)
                            {
                                break;
                            }
                            this.Project().Climatology.PanData[i - 1] = this.list_1[i];
                        }
                        break;
                    }
                case 3:
                    {
                        this.Project().Climatology.EvapType = num2;
                        for (int i = 1; i < this.list_1.Count; i++)
                        {
                            if (i >= this.int_25)
                            {
                                break;
                            }
                            this.Project().Climatology.EvapData[i - 1] = this.list_1[i];
                        }
                        break;
                    }
                case 4:
                    this.Project().Climatology.RecoveryPat = this.list_1[1];
                    break;
                case 5:
                    this.Project().Climatology.EvapType = num2;
                    break;
                case 6:
                    {
                        bool flag = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NO");
                        if (flag)
                        {
                            this.Project().Climatology.EvapDryOnly = false;
                        }
                        else
                        {
                            bool flag2 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "YES");
                            if (flag2)
                            {
                                this.Project().Climatology.EvapDryOnly = true;
                            }
                            else
                            {
                                num = this.method_4(2, this.list_1[0]);
                            }
                        }
                        break;
                    }
            }
        }
        return num;
    }

    private int ParseSubcatchment()
    {
        if (this.int_25 < 8)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TSubcatch tsubcatch = new TSubcatch(this.Project())
        {
            ID = text
        };
        try
        {
            // The subcatchment is indexed here first so later sections can find it by name, even
            // when the project list rejects it as a duplicate.
            this.subcatchments.Add(text, tsubcatch);
        }
        catch
        {
        }
        tsubcatch.X = 0.0;
        tsubcatch.Y = 0.0;
        tsubcatch.Data[5] = this.list_1[1];
        tsubcatch.Data[6] = this.list_1[2];
        tsubcatch.Data[7] = this.list_1[3];
        tsubcatch.Data[10] = this.list_1[4];
        tsubcatch.Data[8] = this.list_1[5];
        tsubcatch.Data[9] = this.list_1[6];
        tsubcatch.Data[18] = this.list_1[7];
        if (this.int_25 >= 9)
        {
            tsubcatch.Data[22] = this.list_1[8];
        }
        tsubcatch.Data[3] = this.string_6;
        try
        {
            this.Project().Lists[3].Add(text, tsubcatch);
        }
        catch
        {
            int result = this.method_4(13, text);
            return result;
        }
        return 0;
    }

    private int ParseSubarea()
    {
        if (this.int_25 < 7)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        this.subcatchments.TryGetValue(text, out var subcatch);
        if (subcatch == null)
        {
            return this.method_4(3, text);
        }
        subcatch.Data[11] = this.list_1[1];
        subcatch.Data[12] = this.list_1[2];
        subcatch.Data[13] = this.list_1[3];
        subcatch.Data[14] = this.list_1[4];
        subcatch.Data[15] = this.list_1[5];
        subcatch.Data[16] = this.list_1[6];
        if (this.int_25 >= 8)
        {
            subcatch.Data[17] = this.list_1[7];
        }
        return 0;
    }

    private int ParseInfiltration()
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (subcatch == null)
        {
            return this.method_4(3, this.list_1[0]);
        }
        // The last field is tried as the model keyword; if it does not match, the project's
        // default infiltration model is used.
        int num = this.int_25 - 1;
        int num2 = AppHelpers.FindPrefixIndex(this.list_1[num], FieldCatalog.string_68, 10);
        if (num2 >= 0)
        {
            subcatch.InfilModel = FieldCatalog.string_68[num2];
        }
        else
        {
            subcatch.InfilModel = this.Project().Options.Data[1];
        }
        int[] array = subcatch.GetInfilParams(this.Project());
        for (int i = 0; i < array.Length; i++)
        {
            if (i + 1 >= this.list_1.Count)
            {
                break;
            }
            // Values fill the model's parameter slots in order until the fields run out.
            subcatch.InfilData[array[i]] = this.list_1[i + 1];
        }
        return 0;
    }

    private int ParseAquifer()
    {
        if (this.int_25 < 13)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TAquifer taquifer = new TAquifer
        {
            ID = text
        };
        if (this.Project().Lists[28].ContainsKey(text))
        {
            return this.method_4(13, text);
        }
        try
        {
            this.Project().Lists[28].Add(text, taquifer);
        }
        catch
        {
            int result = this.method_4(13, text);
            return result;
        }
        // At most 14 fields, the ID included, are copied, and never more than Data holds.
        for (int i = 0; i < 14; i++)
        {
            if (i >= this.list_1.Count || i >= taquifer.Data.Length)
            {
                break;
            }
            taquifer.Data[i] = this.list_1[i];
        }
        return 0;
    }

    private int ParseGroundwater()
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (subcatch == null)
        {
            return this.method_4(3, this.list_1[0]);
        }
        if (this.int_25 < 10)
        {
            return this.method_4(1, string.Empty);
        }
        subcatch.HasGroundWater = true;
        // All fields after the ID are copied, so a long line can write past GWData's length.
        for (int i = 1; i < this.int_25; i++)
        {
            subcatch.GWData[i - 1] = this.list_1[i];
        }
        return 0;
    }

    private int ParseGroundwaterFlow(string line)
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (subcatch == null)
        {
            return this.method_4(3, this.list_1[0]);
        }
        int num = 0;
        bool flag = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "LATERAL");
        if (flag)
        {
            // The ID and the keyword are stripped in turn from the raw line, so the rest of the
            // line, spaces included, becomes the equation. One field after the keyword gives a
            // null equation.
            line = line.Substring(this.list_1[num].Length).Trim();
            num++;
            bool flag2 = this.list_1.Count > 2;
            if (flag2)
            {
                subcatch.GwLatFlowEqn = line.Substring(this.list_1[num].Length).Trim();
            }
            else
            {
                subcatch.GwLatFlowEqn = null;
            }
        }
        else
        {
            bool flag3 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "DEEP");
            if (flag3)
            {
                line = line.Substring(this.list_1[num].Length).Trim();
                num++;
                bool flag4 = this.list_1.Count > 2;
                if (flag4)
                {
                    subcatch.GwDeepFlowEqn = line.Substring(this.list_1[num].Length).Trim();
                }
                else
                {
                    subcatch.GwDeepFlowEqn = null;
                }
            }
            else
            {
                // Without LATERAL or DEEP, everything after the ID is taken as the lateral
                // equation.
                bool flag5 = this.list_1.Count > 1;
                if (flag5)
                {
                    subcatch.GwLatFlowEqn = line.Substring(this.list_1[num].Length).Trim();
                }
                else
                {
                    subcatch.GwLatFlowEqn = null;
                }
            }
        }
        return 0;
    }

    private int ParseSnowpack()
    {
        int num = 0;
        TSnowpack tsnowpack = null;
        if (this.int_25 < 8)
        {
            num = this.method_4(1, "");
        }
        else
        {
            int num2 = AppHelpers.FindPrefixIndex(this.list_1[1], FieldCatalog.string_73, 7);
            if (num2 < 0)
            {
                num = this.method_4(2, this.list_1[1]);
            }
            else
            {
                string text = this.list_1[0];

                // Snowpack parameters span several lines under one ID; only the first line creates
                // the object.
                if (this.Project().Lists[31].TryGetValue(text, out var snowobj))
                    tsnowpack = (TSnowpack)snowobj;
                if (tsnowpack == null)
                {
                    tsnowpack = new TSnowpack(this.Project().UnitSystem == FieldCatalog.TUnitSystem.usUS)
                    {
                        ID = text
                    };
                    try
                    {
                        this.Project().Lists[31].Add(text, tsnowpack);
                    }
                    catch
                    {
                        this.method_4(13, text);
                    }
                    this.string_7 = text;
                }
                switch (num2)
                {
                    case 0:
                        {
                            if (this.int_25 < 9)
                            {
                                num = this.method_4(1, "");
                                break;
                            }
                            for (int i = 0; i < 6; i++)
                            {
                                tsnowpack.Data[0, i] = this.list_1[i + 2];
                            }
                            // This check repeats the one above, so FracPlowable is always set when
                            // this point is reached.
                            if (this.int_25 < 9)
                            {
                                break;
                            }
                            tsnowpack.FracPlowable = this.list_1[8];
                            break;
                        }
                    case 1:
                    case 2:
                        {
                            if (this.int_25 < 9)
                            {
                                num = this.method_4(1, "");
                                break;
                            }
                            for (int i = 0; i < 7; i++)
                            {
                                tsnowpack.Data[num2, i] = this.list_1[i + 2];
                            }
                            break;
                        }
                    case 3:
                        for (int i = 0; i < 6; i++)
                        {
                            tsnowpack.Plowing[i] = this.list_1[i + 2];
                        }
                        // The seventh plowing value is optional.
                        if (this.int_25 >= 9)
                        {
                            tsnowpack.Plowing[6] = this.list_1[8];
                        }
                        break;
                }
            }
        }
        return num;
    }

    private int ParseJunction()
    {
        if (this.int_25 < 2)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TNode tnode = new TNode(4)
        {
            ID = text
        };
        try
        {
            // The node is indexed by name before the project list accepts it, so later sections
            // can find it even when it is a duplicate.
            this.dictionary_0.Add(text, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().method_9(tnode);
        tnode.Data[7] = this.list_1[1];
        if (this.int_25 > 2)
        {
            tnode.Data[8] = this.list_1[2];
        }
        if (this.int_25 > 3)
        {
            tnode.Data[9] = this.list_1[3];
        }
        if (this.int_25 > 4)
        {
            tnode.Data[10] = this.list_1[4];
        }
        if (this.int_25 > 5)
        {
            tnode.Data[11] = this.list_1[5];
        }
        tnode.Data[3] = this.string_6;
        try
        {
            this.Project().Lists[4].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.method_4(13, text);
            return result;
        }
        return 0;
    }

    private int ParseOutfall()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        int num = 4;
        string text = this.list_1[0];
        TNode tnode = new TNode(5)
        {
            ID = text
        };
        try
        {
            this.dictionary_0.Add(text, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().method_9(tnode);
        tnode.Data[7] = this.list_1[1];
        // An unrecognized outfall type falls back to the first type.
        int num2 = AppHelpers.FindPrefixIndex(this.list_1[2], FieldCatalog.string_86, 4);
        if (num2 < 0)
        {
            num2 = 0;
        }
        // Only the types at index 2 and above carry an extra value in field 3. That moves the next
        // field to 4 and the last optional field to 5.
        if (num2 > 1 && this.int_25 >= 4)
        {
            switch (num2)
            {
                case 2:
                    tnode.Data[11] = this.list_1[3];
                    break;
                case 3:
                    tnode.Data[12] = this.list_1[3];
                    break;
                case 4:
                    tnode.Data[13] = this.list_1[3];
                    break;
                case 5:
                    tnode.Data[14] = this.list_1[3];
                    break;
            }
            num = 5;
            if (this.int_25 >= 5)
            {
                tnode.Data[8] = this.list_1[4];
            }
        }
        else if (this.int_25 >= 4)
        {
            tnode.Data[8] = this.list_1[3];
        }
        if (this.int_25 > num)
        {
            tnode.Data[9] = this.list_1[num];
        }
        // The type is stored as its catalog spelling, not as written in the file.
        tnode.Data[10] = FieldCatalog.string_86[num2];
        tnode.Data[3] = this.string_6;
        try
        {
            this.Project().Lists[5].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.method_4(13, text);
            return result;
        }
        return 0;
    }

    private int ParseStorage()
    {
        // Storage needs at least six fields; shape-specific checks below may require seven or
        // eight.
        int num = 6;
        if (this.int_25 < 6)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TNode tnode = new TNode(7)
        {
            ID = text
        };
        try
        {
            this.dictionary_0.Add(text, tnode);
        }
        catch
        {
        }
        tnode.X = 0.0;
        tnode.Y = 0.0;
        this.Project().method_9(tnode);
        // The node is added before its fields are checked, so a later field-count error leaves a
        // partly filled storage unit in the list.
        try
        {
            this.Project().Lists[7].Add(tnode.ID, tnode);
        }
        catch
        {
            int result = this.method_4(13, text);
            return result;
        }
        tnode.Data[7] = this.list_1[1];
        tnode.Data[8] = this.list_1[2];
        tnode.Data[9] = this.list_1[3];
        tnode.Data[14] = this.list_1[4];
        // The shape keyword decides how many fields follow. num ends at 6 for the one-field shape
        // and at 8 for the others, where the optional fields start. An unrecognized shape leaves
        // num at 6.
        int num2 = SwmmInputWriter.IndexOfOption(FieldCatalog.string_40, this.list_1[4]);
        if (num2 == 1)
        {
            tnode.Data[18] = this.list_1[5];
        }
        else if (num2 == 0)
        {
            if (this.int_25 < 7)
            {
                return this.method_4(1, "");
            }
            tnode.Data[15] = this.list_1[5];
            tnode.Data[16] = this.list_1[6];
            if (this.int_25 >= 8)
            {
                tnode.Data[17] = this.list_1[7];
            }
            num = 8;
        }
        else if (num2 == 2)
        {
            if (this.int_25 < 7)
            {
                return this.method_4(1, "");
            }
            tnode.Data[19] = this.list_1[5];
            tnode.Data[20] = this.list_1[6];
            num = 8;
        }
        else if (num2 == 3 || num2 == 5)
        {
            if (this.int_25 < 8)
            {
                return this.method_4(1, "");
            }
            tnode.Data[19] = this.list_1[5];
            tnode.Data[20] = this.list_1[6];
            tnode.Data[21] = this.list_1[7];
            num = 8;
        }
        else if (num2 == 4)
        {
            if (this.int_25 < 8)
            {
                return this.method_4(1, "");
            }
            tnode.Data[19] = this.list_1[5];
            tnode.Data[20] = this.list_1[6];
            tnode.Data[22] = this.list_1[7];
            num = 8;
        }
        if (this.int_25 > num)
        {
            // In the newer layout, the field after the shape data goes to Data[10]; in the older
            // layout it goes to Data[11].
            if (this.newerFormat)
            {
                tnode.Data[10] = this.list_1[num];
            }
            else
            {
                tnode.Data[11] = this.list_1[num];
            }
            if (this.int_25 > num + 1)
            {
                tnode.Data[12] = this.list_1[num + 1];
            }
            // With three more fields, all three seepage values are kept and the middle one is also
            // copied to Data[13]. With only one more field, that single value fills both Data[13]
            // and InfilData[1].
            if (this.int_25 > num + 4)
            {
                tnode.InfilData[0] = this.list_1[num + 2];
                tnode.InfilData[1] = this.list_1[num + 3];
                tnode.InfilData[2] = this.list_1[num + 4];
                tnode.Data[13] = this.list_1[num + 3];
            }
            else if (this.int_25 > num + 2)
            {
                tnode.Data[13] = this.list_1[num + 2];
                tnode.InfilData[1] = this.list_1[num + 2];
            }
        }
        tnode.Data[3] = this.string_6;
        return 0;
    }

    private int ParseDivider()
    {
        int num;
        if (this.int_25 < 4)
        {
            num = this.method_4(1, "");
        }
        else
        {
            num = 0;
            string text = this.list_1[0];
            TNode tnode = new TNode(6)
            {
                ID = text
            };
            try
            {
                this.dictionary_0.Add(text, tnode);
            }
            catch
            {
            }
            tnode.X = 0.0;
            tnode.Y = 0.0;
            this.Project().method_9(tnode);
            try
            {
                this.Project().Lists[6].Add(tnode.ID, tnode);
            }
            catch
            {
                num = this.method_4(13, text);
            }
            string text2 = this.list_1[3].ToUpper();
            tnode.Data[3] = this.string_6;
            tnode.Data[7] = this.list_1[1];
            tnode.Data[12] = this.list_1[2];
            tnode.Data[13] = text2;
            int i = 5;
            if (text2 == "OVERFLOW")
            {
                i = 4;
            }
            else if (text2 == "CUTOFF")
            {
                tnode.Data[14] = this.list_1[4];
            }
            else if (text2 == "TABULAR")
            {
                tnode.Data[15] = this.list_1[4];
            }
            else if (text2 == "WEIR" && this.int_25 >= 7)
            {
                tnode.Data[16] = this.list_1[4];
                tnode.Data[17] = this.list_1[5];
                tnode.Data[18] = this.list_1[6];
                i = 7;
            }
            else
            {
                num = this.method_4(2, this.list_1[3]);
            }
            // Trailing fields are skipped once any problem, including a duplicate ID, has been
            // reported.
            if (num == 0 && this.int_25 > i)
            {
                for (int j = i; j < this.int_25; j++)
                {
                    // Fields after the type-specific ones fill Data[8] onward. For WEIR, i = 7, so
                    // field 7 goes to Data[8] and field 8 to Data[9]. OVERFLOW starts one field
                    // earlier, at field 4.
                    tnode.Data[8 + j - i] = this.list_1[j];
                }
            }
        }
        return num;
    }

    private int ParseConduit()
    {
        if (this.int_25 < 7)
        {
            return this.method_4(1, "");
        }
        TLink tlink = new TLink(8);
        int num = this.method_2(8, tlink);
        tlink.Data[5] = this.list_1[3];
        tlink.Data[6] = this.list_1[4];
        tlink.Data[7] = this.list_1[5];
        tlink.Data[8] = this.list_1[6];
        if (this.int_25 > 7)
        {
            tlink.Data[9] = this.list_1[7];
        }
        if (this.int_25 > 8)
        {
            tlink.Data[10] = this.list_1[8];
        }
        tlink.Data[3] = this.string_6;
        return num;
    }

    private int ParsePump()
    {
        if (this.int_25 < 4)
        {
            return this.method_4(1, "");
        }
        TLink tlink = new TLink(9);
        int result = this.method_2(9, tlink);
        int num;
        // An optional keyword in field 3 shifts the remaining pump fields one place to the right.
        if (AppHelpers.FindPrefixIndex(this.list_1[3], FieldCatalog.string_79, 5) >= 0)
        {
            num = 4;
        }
        else
        {
            num = 3;
        }
        tlink.Data[5] = this.list_1[num];
        if (this.int_25 > num + 1)
        {
            tlink.Data[6] = this.list_1[num + 1];
        }
        if (this.int_25 > num + 2)
        {
            tlink.Data[7] = this.list_1[num + 2];
        }
        if (this.int_25 > num + 3)
        {
            tlink.Data[8] = this.list_1[num + 3];
        }
        tlink.Data[3] = this.string_6;
        return result;
    }

    private int ParseOrifice()
    {
        if (this.int_25 < 6)
        {
            return this.method_4(1, "");
        }
        TLink tlink = new TLink(10);
        int result = this.method_2(10, tlink);
        tlink.Data[5] = this.list_1[3];
        tlink.Data[9] = this.list_1[4];
        tlink.Data[10] = this.list_1[5];
        if (this.int_25 >= 7)
        {
            tlink.Data[11] = this.list_1[6];
        }
        if (this.int_25 >= 8)
        {
            tlink.Data[12] = this.list_1[7];
        }
        tlink.Data[3] = this.string_6;
        return result;
    }

    private int ParseWeir()
    {
        if (this.int_25 < 6)
        {
            return this.method_4(1, "");
        }
        TLink tlink = new TLink(11);
        int result = this.method_2(11, tlink);
        tlink.Data[5] = this.list_1[3].ToUpper();
        tlink.Data[9] = this.list_1[4];
        tlink.Data[10] = this.list_1[5];
        if (this.int_25 >= 7)
        {
            tlink.Data[11] = this.list_1[6];
        }
        if (this.int_25 >= 8)
        {
            tlink.Data[12] = this.list_1[7];
        }
        if (this.int_25 >= 9)
        {
            tlink.Data[13] = this.list_1[8];
        }
        if (this.int_25 >= 10)
        {
            // "*" marks a field left at its default and is not stored.
            bool flag = !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[9], "*");
            if (flag)
            {
                tlink.Data[14] = this.list_1[9];
            }
        }
        if (this.int_25 >= 12)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[10], "*"))
            {
                tlink.Data[16] = this.list_1[10];
            }
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[11], "*"))
            {
                tlink.Data[17] = this.list_1[11];
            }
        }
        if (this.int_25 >= 13 && !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[12], "*"))
        {
            tlink.Data[15] = this.list_1[12];
        }
        tlink.Data[3] = this.string_6;
        return result;
    }

    private int ParseOutlet()
    {
        if (this.int_25 < 6)
        {
            return this.method_4(1, "");
        }
        TLink tlink = new TLink(12);
        int num = this.method_2(12, tlink);
        tlink.Data[5] = this.list_1[3];
        // The bare TABULAR and FUNCTIONAL keywords are rewritten to the /DEPTH forms before
        // storage.
        bool flag = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[4], "TABULAR");
        if (flag)
        {
            this.Project().method_20(false);
            this.list_1[4] = "TABULAR/DEPTH";
        }
        bool flag2 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[4], "FUNCTIONAL");
        if (flag2)
        {
            this.Project().method_20(false);
            this.list_1[4] = "FUNCTIONAL/DEPTH";
        }
        tlink.Data[7] = this.list_1[4];
        int num2;
        // Tabular outlets need one field after the type; other outlets need two.
        if (this.list_1[4].IndexOf("TABULAR", StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
            tlink.Data[10] = this.list_1[5];
            num2 = 6;
        }
        else
        {
            if (this.int_25 < 7)
            {
                num = this.method_4(1, "");
                return num;
            }
            tlink.Data[8] = this.list_1[5];
            tlink.Data[9] = this.list_1[6];
            num2 = 7;
        }
        if (this.int_25 > num2)
        {
            tlink.Data[6] = this.list_1[num2];
        }
        tlink.Data[3] = this.string_6;
        return num;
    }

    private bool SameKeyword(string first, string second)
    {
        first = first.Trim().ToUpper();
        second = second.Trim().ToUpper();
        return first == second;
    }

    private int ParseCrossSection()
    {
        // The shape table is built once per reader and matched without regard to case.
        if (this.xsectShapes == null)
        {
            this.xsectShapes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < FormXsect.smethod_6().Length; i++)
            {
                this.xsectShapes.Add(FormXsect.smethod_6()[i].values[0], i);
            }
        }
        int num;
        if (this.int_25 < 3)
        {
            num = this.method_4(1, "");
        }
        else
        {
            string text = this.list_1[0];
            dictionary_1.TryGetValue(text, out var tlink);
            if (tlink == null)
            {
                num = this.method_4(5, this.list_1[0]);
            }
            else if (!this.xsectShapes.ContainsKey(this.list_1[1]))
            {
                num = this.method_4(2, this.list_1[1]);
            }
            else
            {
                this.xsectShapes.TryGetValue(this.list_1[1], out var b);
                switch (tlink.ObjType)
                {
                    case 8:
                        tlink.Data[16] = this.list_1[1];
                        // Shapes 5 and 6 take a single name field, stored in Data[22] or Data[26]
                        // instead of the geometry fields.
                        if (b == 5)
                        {
                            tlink.Data[22] = this.list_1[2];
                            tlink.Data[17] = "0";
                            num = 0;
                        }
                        else
                        {
                            if (b == 6)
                            {
                                tlink.Data[26] = this.list_1[2];
                                tlink.Data[17] = "0";
                                num = 0;
                            }
                            else
                            {
                                if (this.int_25 < 6)
                                {
                                    num = this.method_4(1, "");
                                }
                                else
                                {
                                    tlink.Data[17] = this.list_1[2];
                                    tlink.Data[18] = this.list_1[3];
                                    tlink.Data[19] = this.list_1[4];
                                    tlink.Data[20] = this.list_1[5];
                                    if (this.int_25 > 6)
                                    {
                                        tlink.Data[21] = this.list_1[6];
                                    }
                                    if (this.int_25 > 7)
                                    {
                                        tlink.Data[24] = this.list_1[7];
                                    }
                                    // For shape 24, the second geometry value moves to Data[23]
                                    // and Data[18] is set to "0".
                                    if (b == 24)
                                    {
                                        tlink.Data[23] = this.list_1[3];
                                        tlink.Data[18] = "0";
                                    }
                                    num = 0;
                                }
                            }
                        }
                        break;
                    case 10:
                        // Orifices accept only shapes 7 and 10; weirs accept only shapes 0–2.
                        // Other shapes are reported.
                        switch (b)
                        {
                            case 7:
                            case 10:
                                tlink.Data[6] = this.list_1[1];
                                tlink.Data[7] = this.list_1[2];
                                tlink.Data[8] = this.list_1[3];
                                num = 0;
                                break;
                            default:
                                num = this.method_4(9, this.list_1[0]);
                                break;
                        }
                        break;
                    case 11:
                        {
                            if (b == 0 || b == 1 || b == 2)
                            {
                                tlink.Data[6] = this.list_1[2];
                                tlink.Data[7] = this.list_1[3];
                                tlink.Data[8] = this.list_1[4];
                                num = 0;
                            }
                            else
                            {
                                num = this.method_4(9, this.list_1[0]);
                            }
                            break;
                        }
                    // Cross sections for other link types are accepted and ignored.
                    default:
                        num = 0;
                        break;
                }
            }
        }
        return num;
    }

    private int ParseStreet()
    {
        if (this.int_25 < 8)
        {
            return this.method_4(1, string.Empty);
        }
        string text = this.list_1[0];
        TStreet tstreet;
        if (this.Project().Lists[35].ContainsKey(text))
        {
            this.Project().Lists[35].TryGetValue(text, out var tObj);
            tstreet = (TStreet)tObj;
        }
        else
        {
            tstreet = new TStreet();
            tstreet.ID = text;
            tstreet.Comment = this.string_6;
            // A repeated street ID updates the existing street instead of being reported.
            this.Project().Lists[35].Add(text, tstreet);
        }
        for (int i = 1; i < 7; i++)
        {
            tstreet.Data[i] = this.list_1[i];
        }
        // Field 7 goes to Data[0]; fields 8–10, where given, go to Data[7]–Data[9].
        tstreet.Data[0] = this.list_1[7];
        for (int i = 7; i < 10 && i + 1 < this.int_25; i++)
        {
            tstreet.Data[i] = this.list_1[i + 1];
        }
        return 0;
    }

    private int ParseTransect()
    {
        int num = 0;
        if (this.SameKeyword(this.list_1[0], "NC"))
        {
            if (this.int_25 < 4)
            {
                num = this.method_4(1, "");
            }
            else
            {
                // NC values are kept and copied into every following X1 transect until another NC
                // line replaces them.
                for (int i = 1; i < 4; i++)
                {
                    this.transectNcValues[i - 1] = this.list_1[i];
                }
            }
            // An NC line's comment becomes the default comment for following transects; an X1 line
            // with its own comment overrides it.
            this.transectComment = this.string_6;
            return num;
        }
        if (this.SameKeyword(this.list_1[0], "X1"))
        {
            if (this.int_25 < 2)
            {
                return num;
            }
            string text = this.list_1[1];
            TTransect ttransect = new TTransect();
            ttransect.ID = text;
            this.lastTransectId = text;
            if (this.string_6.Length > 0)
            {
                this.transectComment = this.string_6;
            }
            ttransect.Comment = this.transectComment;
            if (this.Project().Lists[24].ContainsKey(text))
            {
                num = this.method_4(13, text);
                return num;
            }
            try
            {
                this.Project().Lists[24].Add(text, ttransect);
            }
            catch
            {
                this.method_4(13, text);
            }
            ttransect.Data[0] = this.transectNcValues[0];
            ttransect.Data[1] = this.transectNcValues[1];
            ttransect.Data[2] = this.transectNcValues[2];
            // The transect is added, with its NC values, before the field-count check, so a short
            // X1 line still leaves the transect in place.
            if (this.int_25 < 10)
            {
                num = this.method_4(1, "");
            }
            else
            {
                // X1 fields are stored out of order: fields 3 and 4 go to Data[3] and Data[4],
                // field 7 to Data[7], and fields 8 and 9 to Data[5] and Data[6]. Fields 2, 5 and 6
                // are not kept.
                ttransect.Data[3] = this.list_1[3];
                ttransect.Data[4] = this.list_1[4];
                ttransect.Data[7] = this.list_1[7];
                ttransect.Data[5] = this.list_1[8];
                ttransect.Data[6] = this.list_1[9];
            }
            return num;
        }
        else
        {
            if (this.SameKeyword(this.list_1[0], "GR"))
            {
                // GR data before any X1 line is reported, because there is no transect to attach
                // it to.
                if (this.Project().Lists[24].Count == 0)
                {
                    num = this.method_4(10, "");
                }
                else
                {
                    // GR lines attach to the transect named by the most recent X1 line.
                    if (this.Project().Lists[24].TryGetValue(this.lastTransectId, out var hydrobj) && hydrobj != null)
                    {
                        TTransect ttransect = (TTransect)hydrobj;
                        // Fields after GR come in pairs, elevation then station. The first of each
                        // pair goes to Ydata and the second to Xdata. A trailing unpaired field is
                        // ignored.
                        for (int i = 1; i + 1 < this.int_25; i += 2)
                        {
                            double y;
                            double x;
                            if (AppHelpers.TryParseDouble(this.list_1[i], out y) && AppHelpers.TryParseDouble(this.list_1[i + 1], out x))
                            {
                                ttransect.Ydata.Add(y);
                                ttransect.Xdata.Add(x);
                            }
                            else
                            {
                                this.method_4(10, "Invalid staion/elevation pair for transect " + this.lastTransectId);
                            }
                        }
                    }
                    else
                    {
                        num = this.method_4(10, Localizer2.GetLocalizedString("2770") + this.lastTransectId);
                    }
                }
                return num;
            }

            return num;
        }
    }

    private int ParseLoss()
    {
        int num;
        if (this.int_25 < 4)
        {
            num = this.method_4(1, "");
        }
        else
        {
            string text = this.list_1[0];
            this.dictionary_1.TryGetValue(text, out var tlink);
            if (tlink == null)
            {
                num = this.method_4(5, text);
            }
            else if (tlink.ObjType != 8)
            {
                num = 0;
            }
            else
            {
                tlink.Data[11] = this.list_1[1];
                tlink.Data[12] = this.list_1[2];
                tlink.Data[13] = this.list_1[3];
                if (this.int_25 >= 5)
                {
                    tlink.Data[15] = this.list_1[4];
                }
                if (this.int_25 >= 6)
                {
                    tlink.Data[14] = this.list_1[5];
                }
                num = 0;
            }
        }
        return num;
    }

    private int ParsePollutant()
    {
        if (this.int_25 < 5)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TPollutant Pollutant = new TPollutant
        {
            ID = text
        };
        if (this.Project().Lists[26].ContainsKey(text))
        {
            return this.method_4(13, text);
        }
        AppHelpers.CopyStringArray(this.Project().DefProp[26].Data, Pollutant.Data);
        try
        {
            this.Project().Lists[26].Add(text, Pollutant);
        }
        catch
        {
            this.method_4(13, text);
        }
        Pollutant.Data[1] = this.list_1[1];
        Pollutant.Data[2] = this.list_1[2];
        Pollutant.Data[3] = this.list_1[3];
        // A five-field line, or a seven-field line whose last field is a number, is read in the
        // short layout below. Every other length uses the full layout.
        if (this.int_25 != 5)
        {
            double num;
            if (this.int_25 != 7 || !AppHelpers.TryParseDouble(this.list_1[6], out num))
            {
                Pollutant.Data[4] = this.list_1[4];
                if (this.int_25 >= 6)
                {
                    Pollutant.Data[7] = this.list_1[5];
                }
                if (this.int_25 >= 7)
                {
                    Pollutant.Data[8] = this.list_1[6];
                }
                if (this.int_25 >= 9)
                {
                    Pollutant.Data[9] = this.list_1[7];
                    Pollutant.Data[10] = this.list_1[8];
                }
                if (this.int_25 >= 10)
                {
                    Pollutant.Data[5] = this.list_1[9];
                }
                if (this.int_25 >= 11)
                {
                    Pollutant.Data[6] = this.list_1[10];
                }
                return 0;
            }
        }

        // In the short layout, field 4 goes to Data[7] and fields 5 and 6 to Data[9] and Data[10].
        Pollutant.Data[7] = this.list_1[4];
        if (this.int_25 >= 7)
        {
            Pollutant.Data[9] = this.list_1[5];
            Pollutant.Data[10] = this.list_1[6];
        }
        return 0;
    }

    private int ParseLanduse()
    {
        string text = this.list_1[0];
        TLanduse lu = new TLanduse
        {
            ID = text
        };
        if (this.Project().Lists[27].ContainsKey(text))
        {
            return this.method_4(13, text);
        }
        // Every land use gets an entry for each pollutant already read, so pollutants must come
        // before land uses.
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
            this.Project().Lists[27].Add(text, lu);
        }
        catch
        {
            this.method_4(13, text);
        }
        if (this.int_25 > 1)
        {
            lu.Data[0] = this.list_1[1];
        }
        if (this.int_25 > 2)
        {
            lu.Data[1] = this.list_1[2];
        }
        if (this.int_25 > 3)
        {
            lu.Data[2] = this.list_1[3];
        }
        lu.Data[3] = this.string_6;
        return 0;
    }

    private int ParseBuildup()
    {
        int num;
        if (this.int_25 < 7)
        {
            num = this.method_4(1, "");
        }
        else
        {
            TLanduse landUse = this.Project().FindLanduse(this.list_1[0]);
            TPollutant basePollutant = this.Project().FindPollutant(this.list_1[1]);
            if (landUse == null)
            {
                num = this.method_4(6, this.list_1[0]);
            }
            else if (basePollutant == null)
            {
                num = this.method_4(7, this.list_1[1]);
            }
            else
            {
                TNonpointSource npsinfo = landUse.GetOrAddNonpointSource(basePollutant.ID);
                for (int i = 2; i < 7; i++)
                {
                    npsinfo.BuildupData[i - 2] = this.list_1[i];
                }
                num = 0;
            }
        }
        return num;
    }

    private int ParseWashoff()
    {
        int num;
        if (this.int_25 < 7)
        {
            num = this.method_4(1, "");
        }
        else
        {
            TLanduse landUse = this.Project().FindLanduse(this.list_1[0]);
            TPollutant basePollutant = this.Project().FindPollutant(this.list_1[1]);
            if (landUse == null)
            {
                num = this.method_4(6, this.list_1[0]);
            }
            else if (basePollutant == null)
            {
                num = this.method_4(7, this.list_1[1]);
            }
            else
            {
                // Washoff looks up the entry by the name as written, while buildup uses the stored
                // pollutant ID.
                TNonpointSource npsinfo = landUse.GetOrAddNonpointSource(this.list_1[1]);
                for (int i = 2; i < 7; i++)
                {
                    npsinfo.WashoffData[i - 2] = this.list_1[i];
                }
                num = 0;
            }
        }
        return num;
    }

    private int ParseCoverage()
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (ReferenceEquals(subcatch, null))
        {
            return this.method_4(3, this.list_1[0]);
        }
        // Fields after the ID are land-use/percent pairs. "S1 Res 40 Com 60" adds (Res, 40) and
        // (Com, 60). A percent that is not a number stops at that pair; pairs before it are
        // already added.
        for (int i = 3; i <= this.int_25; i += 2)
        {
            double key;
            if (!AppHelpers.TryParseDouble(this.list_1[i - 1], out key))
            {
                return this.method_4(8, this.list_1[i - 1]);
            }
            TSubcatch.TCoverage cov = new TSubcatch.TCoverage(this.list_1[i - 2], this.list_1[i - 1]);
            subcatch.LandUses.Add(cov);
        }
        return 0;
    }

    private int ParseTreatment(string line)
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        this.dictionary_0.TryGetValue(this.list_1[0], out var basenode);
        if (basenode is null)
        {
            return this.method_4(4, this.list_1[0]);
        }
        if (!this.Project().Lists[26].ContainsKey(this.list_1[1]))
        {
            return this.method_4(7, this.list_1[1]);
        }
        TNode tnode = (TNode)basenode;
        // A later treatment for the same pollutant replaces the earlier one.
        if (tnode.Treatment.ContainsKey(this.list_1[1]))
        {
            tnode.Treatment.Remove(this.list_1[1]);
        }
        // The treatment text is everything after the first occurrence of the pollutant name in the
        // raw line. This assumes the name does not appear earlier in the line.
        string text = line.Substring(line.IndexOf(this.list_1[1]) + this.list_1[1].Length).Trim();
        try
        {
            tnode.Treatment.Add(this.list_1[1], text);
        }
        catch
        {
            this.method_4(13, this.list_1[1]);
        }
        basenode.Data[6] = "YES";
        return 0;
    }

    private int ParseInflow()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        this.dictionary_0.TryGetValue(this.list_1[0], out var basenode);
        if (basenode is null)
        {
            return this.method_4(4, this.list_1[0]);
        }
        TInflow tinflow = new TInflow(true);
        tinflow.Data[0] = this.list_1[1];
        tinflow.Data[1] = this.list_1[2];
        tinflow.Data[2] = "FLOW";
        tinflow.Data[3] = "1.0";
        // FLOW inflows always use type FLOW and factor 1.0. Other constituents default to CONCEN
        // and 1.0 when those fields are missing.
        if (!this.SameKeyword(tinflow.Data[0], "FLOW"))
        {
            if (this.int_25 >= 4)
            {
                tinflow.Data[2] = this.list_1[3];
            }
            else
            {
                tinflow.Data[2] = "CONCEN";
            }
            if (this.int_25 >= 5)
            {
                tinflow.Data[3] = this.list_1[4];
            }
            else
            {
                tinflow.Data[3] = "1.0";
            }
        }
        if (this.int_25 >= 6)
        {
            tinflow.Data[4] = this.list_1[5];
        }
        else
        {
            tinflow.Data[4] = "1.0";
        }
        if (this.int_25 >= 7)
        {
            tinflow.Data[5] = this.list_1[6];
        }
        else
        {
            tinflow.Data[5] = "";
        }
        if (this.int_25 >= 8)
        {
            tinflow.Data[6] = this.list_1[7];
        }
        else
        {
            tinflow.Data[6] = "";
        }
        TNode tnode = basenode as TNode;
        if (tnode != null)
        {
            // A later direct inflow for the same constituent replaces the earlier one on that
            // node.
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
                this.method_4(13, tinflow.Data[0]);
            }
        }
        basenode.Data[5] = "YES";
        return 0;
    }

    private int ParseDryWeatherFlow()
    {
        // At most six fields after the node ID are copied; extra fields are ignored.
        int num = 7;
        if (7 > this.int_25)
        {
            num = this.int_25;
        }
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        this.dictionary_0.TryGetValue(this.list_1[0], out var basenode);
        if (basenode == null)
        {
            return this.method_4(4, this.list_1[0]);
        }
        TInflow tinflow = new TInflow(false)
        {
            project = this.Project()
        };
        try
        {
            for (int i = 1; i < num; i++)
            {
                tinflow.Data[i - 1] = this.list_1[i];
            }
        }
        catch
        {
        }
        string text = this.list_1[1];
        TNode tnode = (TNode)basenode;
        // A second dry-weather line for the same constituent does not replace the first. The
        // earlier entry is chained behind the new one, so both are kept.
        if (tnode.DWInflow.ContainsKey(text))
        {
            tnode.DWInflow.TryGetValue(text, out var inflow);
            tnode.DWInflow.Remove(text);
            tinflow.chainedInflow = inflow;
        }
        try
        {
            tnode.DWInflow.Add(text, tinflow);
        }
        catch
        {
            this.method_4(13, text);
        }
        basenode.Data[5] = "YES";
        return 0;
    }

    private int ParsePattern()
    {
        if (this.int_25 < 2)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        TPattern pattern = this.Project().FindPattern(text);
        if (pattern == null)
        {
            pattern = new TPattern(23)
            {
                ID = text
            };
            if (this.string_6.Length > 0)
            {
                pattern.Comment = this.string_6;
            }
            try
            {
                this.Project().Lists[23].Add(text, pattern);
            }
            catch
            {
                this.method_4(13, text);
            }
            // An invalid pattern type is reported after the pattern has already been added.
            int num = AppHelpers.FindPrefixIndex(this.list_1[1], FieldCatalog.string_82, 7);
            if (num < 0)
            {
                return this.method_4(2, this.list_1[1]);
            }
            pattern.PatternType = num;
            // Values beyond the pattern's capacity are dropped silently.
            for (int i = 2; i < this.int_25; i++)
            {
                if (pattern.Count >= pattern.Data.Length)
                {
                    break;
                }
                pattern.Data[pattern.Count] = this.list_1[i];
                pattern.Count++;
            }
        }
        else
        {
            for (int i = 1; i < this.int_25; i++)
            {
                if (pattern.Count >= pattern.Data.Length)
                {
                    break;
                }
                pattern.Data[pattern.Count] = this.list_1[i];
                pattern.Count++;
            }
        }
        return 0;
    }

    private int ParseRdii()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        this.dictionary_0.TryGetValue(this.list_1[0], out var basenode);
        if (basenode == null)
        {
            return this.method_4(4, this.list_1[0]);
        }
        // An RDII area that is not a number is stored as 0.
        TNode tnode = (TNode)basenode;
        tnode.IIGroup = this.list_1[1];
        tnode.IIArea = AppHelpers.ParseDoubleOrZero(this.list_1[2]);
        basenode.Data[5] = "YES";
        return 0;
    }

    private int ParseLoading()
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (ReferenceEquals(subcatch, null))
        {
            return this.method_4(3, this.list_1[0]);
        }
        if (this.Project().FindPollutant(this.list_1[1]) == null)
        {
            return this.method_4(7, this.list_1[1]);
        }
        double num;
        if (!AppHelpers.TryParseDouble(this.list_1[2], out num))
        {
            return this.method_4(8, this.list_1[2]);
        }
        TSubcatch.TLoadings cov = new TSubcatch.TLoadings(this.list_1[1], this.list_1[2]);
        subcatch.Loadings.Add(cov);
        return 0;
    }

    private int ParseCurve()
    {
        int result;
        int num = 0;
        if (this.int_25 < 2)
        {
            result = this.method_4(1, "");
        }
        else
        {
            string tokenName = this.list_1[0];
            // A continuation line repeats the previous curve ID, so it reuses that curve's list
            // number. Otherwise num stays 0 for the lookup.
            if (tokenName == this.string_7)
            {
                num = this.int_27;
            }
            TCurve baseCurve = this.Project().FindCurve(num, tokenName);
            int num2 = 2;
            if (baseCurve == null)
            {
                int num3 = -1;
                for (int i = 0; i < FieldCatalog.string_88.Length; i++)
                {
                    if (this.SameKeyword(this.list_1[1], FieldCatalog.string_88[i]))
                    {
                        num3 = i;
                        break;
                    }
                }
                if (num3 < 0)
                {
                    return this.method_4(2, this.list_1[1]);
                }
                // The keyword position maps to a project list number. Positions 2 to 6 share list
                // 16 and are told apart by CurveCode, 0 to 4.
                switch (num3)
                {
                    case 0:
                        num = 14;
                        break;
                    case 1:
                        num = 15;
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        num = 16;
                        break;
                    case 7:
                        num = 17;
                        break;
                    case 8:
                        num = 18;
                        break;
                    case 9:
                        num = 19;
                        break;
                    case 10:
                        num = 20;
                        break;
                    case 11:
                        num = 21;
                        break;
                }
                baseCurve = new TCurve(num)
                {
                    ID = tokenName,
                    Comment = this.string_6,
                    CurveType = this.list_1[1]
                };
                if (num == 16)
                {
                    baseCurve.CurveCode = num3 - 2;
                }
                else
                {
                    baseCurve.CurveCode = 0;
                }
                // A new curve whose ID is already in that list is reported as a duplicate, and its
                // points are not added.
                if (this.Project().Lists[num].ContainsKey(tokenName))
                {
                    return this.method_4(13, tokenName);
                }
                try
                {
                    this.Project().Lists[num].Add(tokenName, baseCurve);
                }
                catch
                {
                    this.method_4(13, tokenName);
                }
                // Remembering the ID and list lets the following lines of the same curve be found.
                this.string_7 = tokenName;
                this.int_27 = num;
                num2 = 3;
            }
            if (baseCurve != null)
            {
                while (num2 <= this.int_25 - 1)
                {
                    // Each point takes the token before num2 as X and the token at num2 as Y. Text
                    // that is not a number becomes 0. On a new curve's first line, "C1 STORAGE 0
                    // 10 1 20" starts at num2 = 3 and yields (0,10) and (1,20). Continuation lines
                    // start at 2 because they have no type keyword.
                    baseCurve.Xdata.Add(AppHelpers.ParseDoubleOrZero(this.list_1[num2 - 1]));
                    baseCurve.Ydata.Add(AppHelpers.ParseDoubleOrZero(this.list_1[num2]));
                    num2 += 2;
                }
                result = 0;
            }
            else
            {
                result = this.method_4(-1, tokenName);
            }
        }
        return result;
    }

    private int ParseTimeseries()
    {
        int num = -1;
        if (this.int_25 < 3)
        {
            num = this.method_4(1, "");
            return num;
        }
        string text4 = this.list_1[0];
        TTimeseries ttimeseries;
        // Consecutive lines with the same ID extend the series created by the first of them. The
        // same ID appearing again after another series starts a new object, and adding it is
        // reported as a duplicate.
        if (text4 == this.string_7)
        {
            ttimeseries = this.lastTimeseries;
        }
        else
        {
            ttimeseries = new TTimeseries
            {
                ID = text4,
                Comment = this.string_6
            };
            try
            {
                this.Project().Lists[22].Add(text4, ttimeseries);
            }
            catch
            {
                this.method_4(13, text4);
            }
            this.string_7 = text4;
            this.lastTimeseries = ttimeseries;
        }
        // A FILE entry only records the path and reads no data points.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "FILE"))
        {
            string fName = this.list_1[2];
            this.MakePathAbsolute(ref fName);
            ttimeseries.Filename = fName;
            num = 0;
            return 0;
        }
        int num2 = 1;
        int num3 = 1;
        string text = "";
        string text2 = text;
        string text3 = text;
        // Fields are read in a cycle of date, time, value. With exactly three fields there is no
        // date: the line is ID, time, value. Only the last triple read on a line is added.
        while (num3 < this.int_25)
        {
            switch (num2)
            {
                case 1:
                    {
                        try
                        {
                            // The date slot is filled only from the first field positions; later
                            // cycles keep the earlier date.
                            if (this.list_1.Count != 3 && num3 <= 3)
                            {
                                text = this.list_1[num3];
                                num3++;
                                if (num3 >= this.int_25)
                                {
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                        num2 = 2;
                        break;
                    }
                case 2:
                    text2 = this.list_1[num3];
                    num3++;
                    if (num3 < this.int_25)
                    {
                        num2 = 3;
                    }
                    break;
                case 3:
                    // A value that is not a number rejects the whole line; nothing from it is
                    // added.
                    if (!AppHelpers.TryParseDouble(this.list_1[num3], out double num4))
                    {
                        return this.method_4(1, "");
                    }
                    text3 = this.list_1[num3];
                    num = 0;
                    num2 = 1;
                    num3++;
                    break;
            }
        }
        // num stays -1 until a value is parsed, so a line ending before its value is reported.
        if (num == -1)
        {
            num = this.method_4(1, "");
        }
        else
        {
            ttimeseries.Dates.Add(text);
            ttimeseries.Times.Add(text2);
            ttimeseries.Values.Add(text3);
        }
        return num;
    }

    private void SetYesNoOption(int optionIndex)
    {
        // Anything other than YES, including a missing value, stores NO.
        bool flag = this.int_25 >= 2 && this.SameKeyword(this.list_1[1], "YES");
        if (flag)
        {
            this.Project().Options.Data[optionIndex] = "YES";
        }
        else
        {
            this.Project().Options.Data[optionIndex] = "NO";
        }
    }

    private int ParseReport()
    {
        if (this.SameKeyword(this.list_1[0], "CONTROLS"))
        {
            this.SetYesNoOption(24);
        }
        else if (this.SameKeyword(this.list_1[0], "INPUT"))
        {
            this.SetYesNoOption(25);
        }
        else if (this.SameKeyword(this.list_1[0], "AVERAGES"))
        {
            this.Project().Options.ReportAverage = (this.list_1.Count == 2 ? AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "YES") : false);
        }
        else
        {
            this.ParseReportObjects();
        }
        return 0;
    }

    private void ParseReportObjects()
    {
        string[] array = new string[]
        {
            "SUBCATCH",
            "NODE",
            "LINK"
        };
        string key = this.list_1[0];
        int num = -1;
        int i = 0;
        while (i < array.Length)
        {
            bool flag4 = key.IndexOf(array[i], StringComparison.InvariantCultureIgnoreCase) >= 0;
            if (flag4)
            {
                num = i;
                break;
            }
            i++;
        }
        // Unrecognized report keywords are kept as the whole raw line.
        if (num < 0)
        {
            this.Project().Options.Report.Add(this.string_5);
        }
        else if (this.list_1.Count < 2)
        {
            this.method_4(1, "");
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "ALL"))
        {
            if (num == 0)
            {
                this.Project().ReportAllSub = true;
            }
            else if (num == 1)
            {
                this.Project().ReportAllNodes = true;
            }
            else if (num == 2)
            {
                this.Project().ReportAllLinks = true;
            }
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NONE"))
        {
            if (num == 0)
            {
                this.Project().ReportAllSub = false;
            }
            else if (num == 1)
            {
                this.Project().ReportAllNodes = false;
            }
            else if (num == 2)
            {
                this.Project().ReportAllLinks = false;
            }
        }
        else if (num == 0)
        {
            for (i = 1; i < this.list_1.Count; i++)
            {
                this.Project().SubNames.Add(this.list_1[i]);
            }
            // Naming specific objects turns off "report all" for that object type.
            if (this.Project().SubNames.Count > 0)
            {
                this.Project().ReportAllSub = false;
            }
        }
        else if (num == 1)
        {
            for (i = 1; i < this.list_1.Count; i++)
            {
                this.Project().NodeNames.Add(this.list_1[i]);
            }
            if (this.Project().NodeNames.Count > 0)
            {
                this.Project().ReportAllNodes = false;
            }
        }
        else if (num == 2)
        {
            for (i = 1; i < this.list_1.Count; i++)
            {
                this.Project().LinkNames.Add(this.list_1[i]);
            }
            if (this.Project().LinkNames.Count > 0)
            {
                this.Project().ReportAllLinks = false;
            }
        }
    }

    private int ParseResidenceTimeNodes()
    {
        int result;
        for (int i = 0; i < this.list_1.Count; i++)
        {
            this.Project().ResidenceTimeNodes.Add(this.list_1[i]);
        }
        result = 0;
        return result;
    }

    private int ParseInterfaceFile()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[2];
        this.MakePathAbsolute(ref text);
        this.Project().IfaceFiles.Add(this.list_1[0] + " " + this.list_1[1] + " \"" + text + "\"");
        return 0;
    }

    private int ParseOption()
    {
        int result = 0;
        // Lines with fewer than two fields are ignored without a message.
        if (this.int_25 < 2)
        {
            return 0;
        }
        string text = this.list_1[0];
        // TEMPDIR is accepted but never stored.
        if (this.SameKeyword(text, "TEMPDIR"))
        {
            return 0;
        }
        int num = AppHelpers.FindPrefixIndex(text, FieldCatalog.string_102, 17);
        // Seeing option 42 switches the reader to the newer layout for storage lines that follow
        // it.
        if (num == 42)
        {
            this.newerFormat = true;
        }
        string text2;
        string text3;
        int index;
        double value;
        switch (num)
        {
            case -1:
                result = this.method_4(2, text);
                break;
            case 2:
                // Option 2 set to NONE also sets option 32 to YES and stores the catalog's second
                // value instead of NONE.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NONE"))
                {
                    this.Project().Options.Data[32] = "YES";
                    this.Project().Options.Data[num] = FieldCatalog.string_74[1];
                    return result;
                }
                index = AppHelpers.FindPrefixIndex(this.list_1[1], FieldCatalog.string_76, 3);
                if (index >= 0)
                {
                    this.list_1[1] = FieldCatalog.string_74[index];
                }
                break;
            case 3:
            case 5:
            case 7:
                text2 = AppHelpers.NormalizeDateSeparators(this.list_1[1]);
                try
                {
                    // Parsing only validates the value; the parsed date is discarded and the
                    // normalized text is stored.
                    DateTime.Parse(text2, this.cultureInfo_0.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.list_1[1] = text2;
                }
                catch
                {
                    result = this.method_4(12, "");
                }
                break;
            case 4:
            case 6:
            case 8:
                text2 = this.list_1[1];
                // Options 4, 6 and 8 are validated as written, without separator normalization.
                try
                {
                    DateTime.Parse(text2, this.cultureInfo_0.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.list_1[1] = text2;
                }
                catch
                {
                    result = this.method_4(12, "");
                }
                break;
            case 9:
            case 10:
                text2 = AppHelpers.NormalizeDateSeparators(this.list_1[1]);
                // Options 9 and 10 hold a month/day value. A year is appended only for the parse
                // test, and only the normalized month/day is stored. "3/15" is tested as
                // "3/15/1947", which is not a leap year, so "2/29" is rejected.
                text3 = text2 + "/1947";
                try
                {
                    DateTime.Parse(text3, this.cultureInfo_0.DateTimeFormat, DateTimeStyles.NoCurrentDateDefault);
                    this.list_1[1] = text2;
                }
                catch (Exception)
                {
                    result = this.method_4(12, "");
                }
                break;
            case 15:
                text2 = this.list_1[1];
                // A plain number is stored as given. Anything else is read as a fraction of a day
                // and stored as whole seconds: 0.25 becomes "21600".
                if (!AppHelpers.TryParseDouble(text2, out value))
                {
                    value = AppHelpers.ParseDayFraction(text2) * 86400.0;
                    // A zero or negative duration is reported and the option is not stored.
                    if (value <= 0.0)
                    {
                        result = this.method_4(11, "");
                    }
                    else
                    {
                        this.list_1[1] = Math.Round(value, 0).ToString();
                    }
                }
                break;
            case 17:
                text2 = this.list_1[1];
                if (string.IsNullOrEmpty(text2))
                {
                    this.list_1[1] = "NONE";
                }
                else if (text2.Length < 4 && AppHelpers.TryParseDouble(this.list_1[1], out value))
                {
                    if (value == 0.0)
                    {
                        this.list_1[1] = "NONE";
                    }
                    else
                    {
                        this.list_1[1] = "PARTIAL";
                    }
                }
                break;
            case 18:
                if (AppHelpers.TryParseDouble(this.list_1[1], out value))
                {
                    // A fraction is stored as a whole percentage: 0.25 becomes "25". Text that is
                    // not a number becomes "0".
                    this.list_1[1] = Convert.ToString(Math.Round(100.0 * value));
                }
                else
                {
                    this.list_1[1] = "0";
                }
                break;
            case 21:
                {
                    bool isNo = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NO");
                    bool isYes = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "YES");
                    // YES and FROUDE both become FROUDE, NO and NONE both become NONE, SLOPE and
                    // BOTH stay. Anything else is reported.
                    if (!isNo && !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NONE"))
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "SLOPE"))
                        {
                            this.list_1[1] = "SLOPE";
                        }
                        else if (!isYes && !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "FROUDE"))
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "BOTH"))
                            {
                                this.list_1[1] = "BOTH";
                            }
                            else
                            {
                                result = this.method_4(2, this.list_1[1]);
                            }
                        }
                        else
                        {
                            this.list_1[1] = "FROUDE";
                        }
                    }
                    else
                    {
                        this.list_1[1] = "NONE";
                    }
                    // Only the older YES/NO spellings trigger method_20(false).
                    if (isYes || isNo)
                    {
                        this.Project().method_20(false);
                    }
                    break;
                }
            case 23:
                // Option 23 is always stored as "4", whatever the file holds.
                this.list_1[1] = "4";
                break;
            case 26:
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "H-W") && !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "D-W"))
                {
                    result = this.method_4(2, this.list_1[1]);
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
                // Zero, negative or unparseable values for these options are stored as "0".
                value = AppHelpers.ParseDoubleOrZero(this.list_1[1]);
                if (value <= 0.0)
                {
                    this.list_1[1] = "0";
                }
                break;
            case 40:
                // A negative count becomes 1; zero becomes the number of processors reported by
                // the options editor.
                index = AppHelpers.ToIntOrZero(this.list_1[1]);
                if (index < 0)
                {
                    this.list_1[1] = "1";
                }
                if (index == 0)
                {
                    this.list_1[1] = FormOptionsEditor.GetProcessorCount().ToString();
                }
                break;
            case 41:
                index = AppHelpers.FindPrefixIndex(this.list_1[1], FieldCatalog.string_92, 4);
                if (index < 0)
                {
                    result = this.method_4(2, this.list_1[1]);
                }
                else
                {
                    this.list_1[1] = FieldCatalog.string_92[index];
                }
                break;
            case 12:
            case 13:
            case 14:
            case 42:
                text2 = this.list_1[1];
                // These options must parse as a day fraction; -1 from the parser means the value
                // is invalid.
                if (AppHelpers.ParseDayFraction(text2) == -1.0)
                {
                    result = this.method_4(11, "");
                }
                break;
            case 29:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
            case 43:
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "YES") && !AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[1], "NO"))
                {
                    result = this.method_4(2, this.list_1[1]);
                }
                break;
        }
        // The value, possibly rewritten above, is stored only when no problem was found. Index -1
        // never reaches here with a zero result.
        if (result == 0)
        {
            this.Project().Options.Data[num] = this.list_1[1];
        }
        return result;
    }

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
        int num = 0;
        if (this.int_25 < 3)
        {
            num = this.method_4(1, "");
        }
        else
        {
            int num2;
            if (!this.tagTypes.ContainsKey(this.list_1[0]))
            {
                num2 = -1;
                num = this.method_4(2, this.list_1[0]);
            }
            else
            {
                this.tagTypes.TryGetValue(this.list_1[0], out num2);
                if (num2 != -1)
                {
                    switch (num2)
                    {
                        case 0:
                            {
                                TObject tobject;
                                this.Project().Lists[2].TryGetValue(this.list_1[1], out tobject);
                                TRaingage raingage = null;
                                if (tobject != null)
                                {
                                    raingage = (TRaingage)tobject;
                                }
                                if (raingage != null)
                                {
                                    raingage.Data[4] = this.list_1[2];
                                    break;
                                }
                                break;
                            }
                        case 1:
                            {
                                TObject tobject;
                                this.Project().Lists[3].TryGetValue(this.list_1[1], out tobject);
                                TSubcatch subcatch = null;
                                if (tobject != null)
                                {
                                    subcatch = (TSubcatch)tobject;
                                }
                                if (subcatch != null)
                                {
                                    subcatch.Data[4] = this.list_1[2];
                                    break;
                                }
                                break;
                            }
                        case 2:
                            {
                                this.dictionary_0.TryGetValue(this.list_1[1], out var basenode);
                                if (basenode != null)
                                {
                                    basenode.Data[4] = this.list_1[2];
                                    break;
                                }
                                break;
                            }
                        case 3:
                            {
                                this.dictionary_1.TryGetValue(this.list_1[1], out var tlink);
                                if (tlink != null)
                                {
                                    tlink.Data[4] = this.list_1[2];
                                    break;
                                }
                                break;
                            }
                    }
                }
                else
                {
                    num2 = -1;
                    num = this.method_4(2, this.list_1[0]);
                }
            }
        }
        return num;
    }

    private int ParseSymbol()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        this.Project().Lists[2].TryGetValue(this.list_1[0], out var tobject);
        TRaingage raingage = null;
        if (tobject != null)
        {
            raingage = (TRaingage)tobject;
        }
        if (raingage != null)
        {
            double x;
            if (!AppHelpers.TryParseDouble(this.list_1[1], out x))
            {
                return this.method_4(8, this.list_1[1]);
            }
            double y;
            if (!AppHelpers.TryParseDouble(this.list_1[2], out y))
            {
                return this.method_4(8, this.list_1[2]);
            }
            raingage.X = x;
            raingage.Y = y;
            raingage.Data[1] = this.list_1[1];
            raingage.Data[2] = this.list_1[2];
        }
        return 0;
    }

    private int ParseMap()
    {
        int num = 0;
        double[] array = new double[4];
        string a = this.list_1[0];
        int num2 = AppHelpers.FindPrefixIndex(a, FieldCatalog.string_83, 4);
        switch (num2)
        {
            case 0:
                {
                    bool flag3 = this.int_25 < 5;
                    if (flag3)
                    {
                        num = this.method_4(1, "");
                    }
                    else
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            bool flag4 = !AppHelpers.TryParseDouble(this.list_1[i + 1], out array[i]);
                            if (flag4)
                            {
                                num = this.method_4(8, this.list_1[i]);
                            }
                        }
                        // Map dimensions are kept only when all four numbers parse and lower-left
                        // is below and left of upper-right.
                        bool flag5 = num == 0 && array[0] < array[2] && array[1] < array[3];
                        if (flag5)
                        {
                            this.Project().MapDimension.LowerLeft.X = array[0];
                            this.Project().MapDimension.LowerLeft.Y = array[1];
                            this.Project().MapDimension.UpperRight.X = array[2];
                            this.Project().MapDimension.UpperRight.Y = array[3];
                            this.Project().MapDimension.HasDimension = true;
                        }
                    }
                    break;
                }
            case 1:
                {
                    bool flag = this.int_25 > 1;
                    if (flag)
                    {
                        // Units are matched on the first letter only.
                        int num3 = AppHelpers.FindPrefixIndex(this.list_1[1].Substring(0, 1), FieldCatalog.string_54, 1);
                        bool flag2 = num3 < 0;
                        if (flag2)
                        {
                            num = this.method_4(2, this.list_1[1]);
                        }
                        else
                        {
                            this.Project().MapDimension.method_0((FieldCatalog.MapUnitKind)num3);
                        }
                    }
                    break;
                }
            default:
                num = this.method_4(2, a);
                break;
        }
        return num;
    }

    private int ParsePolygon()
    {
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        // Consecutive coordinates for the same object skip the lookup.
        if (this.lastPositioned != null && this.lastPositioned.ID == this.list_1[0])
        {
            return this.ApplyCoordinates(this.lastPositioned);
        }
        this.Project().Lists[3].TryGetValue(this.list_1[0], out var tobject);
        TSubcatch subcatch = tobject as TSubcatch;
        if (subcatch != null)
        {
            this.lastPositioned = subcatch;
            return this.ApplyCoordinates(subcatch);
        }
        // Storage nodes take polygon points only in 5.2 or later projects.
        if (this.Project().IsSWMM52OrLater())
        {
            this.Project().Lists[7].TryGetValue(this.list_1[0], out tobject);
            TNode tnode = tobject as TNode;
            if (tnode != null)
            {
                this.lastPositioned = tnode;
                return this.ApplyCoordinates(tnode);
            }
        }
        return 0;
    }

    private int ApplyCoordinates(IPositioned target)
    {
        double x;
        if (!AppHelpers.TryParseDouble(this.list_1[1], out x))
        {
            return this.method_4(8, this.list_1[1]);
        }
        double y;
        if (!AppHelpers.TryParseDouble(this.list_1[2], out y))
        {
            return this.method_4(8, this.list_1[2]);
        }
        target.MoveTo(x, y);
        return 0;
    }

    private int ParseProfile()
    {
        int num = 0;
        if (this.int_25 < 2)
        {
            return 0;
        }
        string text = this.list_1[0].Trim();
        TProfileFavorite profileFavorite;
        if (!this.Project().Profiles.ContainsKey(text))
        {
            profileFavorite = new TProfileFavorite(text);
            this.Project().Profiles.Add(profileFavorite.Name, profileFavorite);
            text = string.Empty;
        }
        else
        {
            this.Project().Profiles.TryGetValue(text, out profileFavorite);
            // Later lines for the same profile append their links to the earlier ones, separated
            // by "\r".
            text = profileFavorite.ProfileLinks + "\r";
        }
        for (int i = 1; i < this.int_25; i++)
        {
            if (i == 1)
            {
                text += this.list_1[i];
            }
            else
            {
                text = text + "\r" + this.list_1[i];
            }
        }
        profileFavorite.ProfileLinks = text;
        return num;
    }

    protected override int DispatchSection(string line)
    {
        int result;
        switch (this.int_26)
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
                result = this.method_7();
                break;
            case 39:
                result = this.method_8();
                break;
            case 40:
                result = this.ParsePolygon();
                break;
            case 41:
                result = this.ParseSymbol();
                break;
            case 42:
                result = this.method_9();
                break;
            case 43:
                this.method_10();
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
                // LID definitions and LID usage are parsed by the LID section helper with the
                // current fields.
                result = LidSection.ParseLidLine(this.list_1, this.int_25, this);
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
            // Unknown section numbers, including 22 and 54 which are handled earlier, are ignored
            // here.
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
                result = SeasonalPatterns.ApplyImportedValue(this.list_1, this.int_25, this);
                break;
            case 59:
                result = this.ParseResidenceTimeNodes();
                break;
        }
        return result;
    }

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
        // Rooted paths and empty names come back unchanged; others are combined with the reader's
        // base directory.
        return Path.Combine(this.method_0(), fileName);
    }

    protected override int SkipTitleNote(string line)
    {
        // The editor's title header comment is skipped with no problem counted.
        if (line == ";;Project Title/Notes")
        {
            return 0;
        }
        return base.SkipTitleNote(line);
    }

    private int ParseAdjustment()
    {
        int result = 0;
        // Lines with fewer than two fields are ignored without a message.
        if (this.int_25 < 2)
        {
            return result;
        }
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], "Temperature"))
        {
            if (this.int_25 < 13)
            {
                result = this.method_4(1, string.Empty);
            }
            else
            {
                for (int i = 0; i < 12; i++)
                {
                    // A zero temperature or evaporation adjustment is stored as empty. A 1.0
                    // rainfall or conductivity factor is stored as empty, so an empty entry stands
                    // for no change.
                    bool flag = AppHelpers.ParseDoubleOrZero(this.list_1[i + 1]) == 0.0;
                    if (flag)
                    {
                        this.Project().Climatology.TempAdjust[i] = string.Empty;
                    }
                    else
                    {
                        this.Project().Climatology.TempAdjust[i] = this.list_1[i + 1];
                    }
                }
            }
        }
        else
        {
            bool flag2 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], "Evaporation");
            if (flag2)
            {
                if (this.int_25 < 13)
                {
                    result = this.method_4(1, string.Empty);
                }
                else
                {
                    for (int i = 0; i < 12; i++)
                    {
                        bool flag3 = AppHelpers.ParseDoubleOrZero(this.list_1[i + 1]) == 0.0;
                        if (flag3)
                        {
                            this.Project().Climatology.EvapAdjust[i] = string.Empty;
                        }
                        else
                        {
                            this.Project().Climatology.EvapAdjust[i] = this.list_1[i + 1];
                        }
                    }
                }
            }
            else
            {
                bool flag4 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], "Rainfall");
                if (flag4)
                {
                    if (this.int_25 < 13)
                    {
                        result = this.method_4(1, string.Empty);
                    }
                    else
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            bool flag5 = AppHelpers.ParseDoubleOrZero(this.list_1[i + 1]) == 1.0;
                            if (flag5)
                            {
                                this.Project().Climatology.RainAdjust[i] = string.Empty;
                            }
                            else
                            {
                                this.Project().Climatology.RainAdjust[i] = this.list_1[i + 1];
                            }
                        }
                    }
                }
                else
                {
                    bool flag6 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], "Conductivity");
                    if (flag6)
                    {
                        if (this.int_25 < 13)
                        {
                            result = this.method_4(1, string.Empty);
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                bool flag7 = AppHelpers.ParseDoubleOrZero(this.list_1[i + 1]) == 1.0;
                                if (flag7)
                                {
                                    this.Project().Climatology.CondAdjust[i] = string.Empty;
                                }
                                else
                                {
                                    this.Project().Climatology.CondAdjust[i] = this.list_1[i + 1];
                                }
                            }
                        }
                    }
                    else
                    {
                        bool flag8 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], FieldCatalog.string_106[0]) && this.int_25 > 2;
                        if (flag8)
                        {
                            TSubcatch vobject = this.Project().FindSubcatch(this.list_1[1]);
                            if (vobject is null)
                            {
                                result = this.method_4(3, this.list_1[1]);
                            }
                            else
                            {
                                vobject.Data[19] = this.list_1[2];
                            }
                        }
                        else
                        {
                            bool flag9 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], FieldCatalog.string_106[1]) && this.int_25 > 2;
                            if (flag9)
                            {
                                TSubcatch vobject = this.Project().FindSubcatch(this.list_1[1]);
                                if (vobject is null)
                                {
                                    result = this.method_4(3, this.list_1[1]);
                                }
                                else
                                {
                                    vobject.Data[20] = this.list_1[2];
                                }
                            }
                            else
                            {
                                bool flag10 = AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[0], FieldCatalog.string_106[2]) && this.int_25 > 2;
                                if (flag10)
                                {
                                    TSubcatch vobject = this.Project().FindSubcatch(this.list_1[1]);
                                    if (vobject is null)
                                    {
                                        result = this.method_4(3, this.list_1[1]);
                                    }
                                    else
                                    {
                                        vobject.Data[21] = this.list_1[2];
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

    protected override int ParseSectionHeader(string line)
    {
        // The [GWF] header is handled here and stored as section 52; all other headers go to the
        // base class.
        line = line.ToUpper().Trim();
        if (line == "[GWF]")
        {
            this.int_26 = 52;
            this.string_7 = string.Empty;
            return 0;
        }
        return base.ParseSectionHeader(line);
    }

    public override bool LoadFile(string fileName, StringBuilder errors)
    {
        // flag becomes true only after the file is opened, so a missing file returns false before
        // any state is reset.
        bool flag = false;
        this.int_26 = 0;
        this.string_8 = fileName;
        this.Project().FilePath = fileName;
        bool flag2 = false;
        // The base directory is set from the file's folder before reading, so relative names in
        // the file resolve against it.
        this.method_1(Path.GetDirectoryName(fileName));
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
            long num;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // One progress step per hundredth of the file length, at least 1. A 25,000-byte
                // file gives 250 per step; a file under 100 bytes gives 1.
                double num2 = (double)(fileStream.Length / 100L);
                if (num2 < 1.0)
                {
                    num2 = 1.0;
                }
                int num3 = (int)num2;
                flag = true;
                this.long_1 = 0L;
                this.long_0 = 0L;
                this.string_6 = string.Empty;
                this.ResetState();
                if (this.formMain != null)
                {
                    this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2776") + "...", 100);
                }
                int num4 = num3;
                int num5 = 0;
                num = 0L;
                using (StreamReader streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding()))
                {
                    while (!streamReader.EndOfStream)
                    {
                        this.string_5 = streamReader.ReadLine();
                        // Progress counts characters per line, without line terminators, against a
                        // byte-based step size. The bar can therefore finish short of full.
                        num += (long)this.string_5.Length;
                        if (num > num4)
                        {
                            num4 += num3;
                            if (this.formMain != null)
                            {
                                // The bar position is the characters read divided by the step
                                // size: 12,500 characters / 250 = step 50.
                                this.formMain.Step((int)((double)num / num2));
                            }
                        }
                        this.long_0 += 1L;
                        this.string_5 = this.string_5.Trim();
                        if (!(this.string_5 == ""))
                        {
                            // The line is passed through vmethod_2 before the section or field
                            // checks; the raw trimmed line stays in string_5.
                            this.vmethod_2(this.string_5, out text);
                            // A line is a section header only when '[' is its first character
                            // after that pass.
                            if (text.IndexOf("[") == 0)
                            {
                                num5 = this.ParseSectionHeader(text);
                                if (num5 == 0)
                                {
                                    flag2 = true;
                                }
                            }
                            else if (this.int_26 == 0)
                            {
                                AppHelpers.SplitQuotedFields(text, ref this.list_1, ref this.int_25);
                                if (this.int_25 > 0)
                                {
                                    num5 = this.SkipTitleNote(this.string_5);
                                }
                            }
                            else if (this.IsInGwfSection())
                            {
                                num5 = this.method_6(this.string_5);
                            }
                            else if (this.int_26 == 54)
                            {
                                num5 = this.ParseEvent(this.string_5);
                            }
                            else if (this.int_26 >= 0)
                            {
                                AppHelpers.SplitQuotedFields(text, ref this.list_1, ref this.int_25);
                                if (this.int_25 > 0)
                                {
                                    // A pending "Part" comment is applied before the line is
                                    // dispatched, so the new part exists when the coordinate is
                                    // added.
                                    this.ApplyPendingPart();
                                    num5 = this.DispatchSection(text);
                                    // The inline comment belongs only to the line just dispatched;
                                    // it is cleared so it does not attach to the next object.
                                    this.string_6 = "";
                                }
                            }
                            // Only positive results count as problems; zero means the line was
                            // accepted.
                            if (num5 > 0)
                            {
                                this.long_1 += 1L;
                            }
                        }
                    }
                }
            }
            // These project-wide updates run only after every section is read, because later
            // sections can refer to objects from earlier ones.
            this.Project().ConfirmDwfChange();
            this.Project().UpdateTransects();
            this.Project().UpdateStreets();
            this.Project().ClearInletReferences();
            // Only the count of problems beyond the first 200 is added as one summary line. 215
            // problems add "15" plus the summary text.
            if (this.long_1 > 200L)
            {
                this.list_0.Add((this.long_1 - 200L).ToString() + InpReaderBase.smethod_4());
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
            // This runs in the finally block, so it also runs after a read error.
            FormTransect.smethod_18(this.Project());
            AppHelpers.ResetCursor();
            // Collected messages are shown only if reading began, the load was not cancelled, and
            // there is something to show.
            if (flag && !this.Project().IsCanceled && this.list_0.Count > 0)
            {
                string text = Localizer2.GetLocalizedString("5722") + "\r\n";
                text = string.Format(text, Localizer2.GetLocalizedString("875"), fileName);
                this.list_0.Insert(0, text);
                method_3();
            }
        }
        this.Project().method_3();
        // Option 27 gets the first catalog value when the file left it unset.
        if (this.Project().Options.Data[27] == null)
        {
            this.Project().Options.Data[27] = FieldCatalog.string_104[0];
        }
        if (this.formMain != null)
        {
            this.formMain.CloseBar();
        }
        // A file with no recognized section header is reported as a failure, even if reading
        // raised no exception.
        if (!flag2)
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

    protected override bool IsInGwfSection()
    {
        bool flag = this.int_26 == 22;
        if (flag)
        {
            bool result = true;
            return result;
        }
        bool result2 = false;
        return result2;
    }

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
            bool flag = this.int_26 == 40 && this.string_6.Length > 0;
            if (flag)
            {
                string part = this.string_6.Substring(this.string_6.LastIndexOf('\n') + 1);
                int num = part.IndexOf(':');
                bool flag2 = num > 0 && part.StartsWith("Part");
                if (flag2)
                {
                    string key = part.Substring(num + 1);
                    key = key.Trim();
                    this.Project().FindSubcatch(key).StartNewPart();
                }
            }
        }
        catch
        {
        }
    }

    public bool LoadSnippet(string text, string sectionName)
    {
        bool result = false;
        this.int_26 = 0;
        bool inSection = false;
        try
        {
            this.ResetState();
            string value = text;
            result = true;
            this.long_1 = 0L;
            this.long_0 = 0L;
            this.string_6 = "";
            this.formMain?.SetProgressBar(Localizer2.GetLocalizedString("2774"), value.Length + 1);
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            value = value.Trim();
            int num4 = value.IndexOf("\r\n");
            if (num4 > 0)
            {
                bool flag = false;
                bool flag2 = false;
                while (!flag)
                {
                    int num5 = 0;
                    if (flag2)
                    {
                        // After the last CRLF, the rest of the text is taken as the final line.
                        // Text with no CRLF at all is not read.
                        this.string_5 = value.Substring(num2 + 2);
                        flag = true;
                    }
                    else
                    {
                        this.string_5 = value.Substring(num2, num4 - num2);
                    }
                    num2 = num4;
                    num4 = value.IndexOf("\r\n", num2 + 2);
                    if (num4 < 0)
                    {
                        flag2 = true;
                    }
                    num += this.string_5.Length;
                    num3++;
                    // Progress is stepped every 400 lines, with the character count so far.
                    if (num3 > 400)
                    {
                        this.formMain?.Step(num);
                        num3 = 0;
                    }
                    this.long_0 += 1L;
                    this.string_5 = this.string_5.Trim();
                    if (!(this.string_5 == ""))
                    {
                        string line;
                        this.vmethod_2(this.string_5, out line);
                        if (line.IndexOf("[") == 0)
                        {
                            num5 = this.ParseSectionHeader(line);
                            // Reading starts at the first header that begins with sectionName and
                            // stays on through any later sections.
                            if (this.string_5.StartsWith(sectionName))
                            {
                                inSection = true;
                            }
                        }
                        else if (inSection)
                        {
                            AppHelpers.SplitQuotedFields(line, ref this.list_1, ref this.int_25);
                            if (this.int_26 == 0 && this.int_25 > 0)
                            {
                                num5 = this.SkipTitleNote(this.string_5);
                            }
                            else if (this.IsInGwfSection())
                            {
                                num5 = this.method_6(this.string_5);
                            }
                            else if (this.int_25 > 0 && this.int_26 >= 0)
                            {
                                this.ApplyPendingPart();
                                num5 = this.DispatchSection(line);
                                this.string_6 = "";
                            }
                            else if (this.int_25 > 0)
                            {
                                result = false;
                                return false;
                            }
                        }
                        if (num5 > 0)
                        {
                            this.long_1 += 1L;
                        }
                    }
                }
            }
            if (!inSection)
            {
                // Substring(1) drops the leading bracket from the section name in the message.
                this.list_0.Add(string.Format(Localizer2.GetLocalizedString("2775"), sectionName.Substring(1)));
            }
            if (this.long_1 > 200L)
            {
                this.list_0.Add((this.long_1 - 200L).ToString() + InpReaderBase.smethod_4());
            }
        }
        finally
        {
            Cursor.Current = Cursors.Default;
            if (result && this.list_0.Count > 0)
            {
                this.method_3();
            }
        }
        this.Project().method_3();
        this.formMain?.CloseBar();
        return result;
    }

    private void MakePathAbsolute(ref string fileName)
    {
        try
        {
            // Only bare file names are joined to the project folder; names with any directory part
            // are kept as given.
            if (!string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                string text = Path.GetDirectoryName(this.Project().FilePath);
                if (!text.EndsWith("\\"))
                {
                    text += "\\";
                }
                fileName = text + fileName;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private int ParseLidUsage()
    {
        this.subcatchments.TryGetValue(this.list_1[0], out var subcatch);
        if (subcatch is null)
        {
            return this.method_4(14, this.list_1[0]);
        }

        return LidSection.ParseLidUnit(subcatch, this.list_1, this.int_25, this);
    }

    private int ParseInlet()
    {
        int result = 0;
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        string text = this.list_1[0];
        int num = AppHelpers.FindPrefixIndex(this.list_1[1], FormInlet.InletTypeCodes, 8);
        if (num < 0)
        {
            return this.method_4(2, this.list_1[1]);
        }
        TInlet tinlet;
        if (this.Project().Lists[36].ContainsKey(text))
        {
            this.Project().Lists[36].TryGetValue(text, out var tObj);
            tinlet = tObj as TInlet;
        }
        else
        {
            tinlet = new TInlet();
            tinlet.ID = text;
            // A new inlet starts at type -1 until a type-specific parser sets it.
            tinlet.InletType = -1;
            this.Project().Lists[36].Add(text, tinlet);
        }
        switch (num)
        {
            case 0:
            case 4:
                result = this.ParseGrateInlet(tinlet, num);
                break;
            case 1:
            case 5:
                result = this.ParseCurbInlet(tinlet, num);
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

    private int ParseGrateInlet(TInlet inlet, int inletType)
    {
        if (this.int_25 < 5)
        {
            return this.method_4(1, "");
        }
        inlet.Data[0] = this.list_1[4];
        inlet.Data[1] = this.list_1[2];
        inlet.Data[2] = this.list_1[3];
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.list_1[4], "GENERIC"))
        {
            if (this.int_25 > 5)
            {
                inlet.Data[3] = this.list_1[5];
            }
            if (this.int_25 > 6)
            {
                inlet.Data[4] = this.list_1[6];
            }
        }
        // A grate entry after a curb entry on the same inlet, or a curb entry after a grate entry,
        // makes it the combined type 2.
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

    private int ParseCurbInlet(TInlet inlet, int inletType)
    {
        if (this.int_25 < 4)
        {
            return this.method_4(1, "");
        }
        inlet.Data[5] = this.list_1[2];
        inlet.Data[6] = this.list_1[3];
        if (this.int_25 > 4)
        {
            inlet.Data[7] = this.list_1[4];
        }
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

    private int ParseSlottedInlet(TInlet inlet)
    {
        if (this.int_25 < 4)
        {
            return this.method_4(1, "");
        }
        inlet.Data[8] = this.list_1[2];
        inlet.Data[9] = this.list_1[3];
        inlet.InletType = 3;
        return 0;
    }

    private int ParseCustomInlet(TInlet inlet)
    {
        // The same field is stored in both Data[10] and Data[11].
        inlet.Data[10] = this.list_1[2];
        inlet.Data[11] = this.list_1[2];
        inlet.InletType = 6;
        return 0;
    }

    private int ParseInletUsage()
    {
        int num = 0;
        if (this.int_25 < 3)
        {
            return this.method_4(1, "");
        }
        TLink tlink = null;
        TNode tnode = null;
        TInlet tinlet = null;
        if (!this.Project().Lists[8].ContainsKey(this.list_1[0]))
        {
            num = this.method_4(5, this.list_1[0]);
        }
        else
        {
            this.Project().Lists[8].TryGetValue(this.list_1[0], out var tObj);
            tlink = tObj as TLink;
        }
        if (num == 0)
        {
            if (!this.Project().Lists[36].ContainsKey(this.list_1[1]))
            {
                num = this.method_4(16, this.list_1[1]);
            }
            else
            {
                this.Project().Lists[36].TryGetValue(this.list_1[1], out var tObj);
                tinlet = tObj as TInlet;
            }
            if (num == 0)
            {
                tnode = this.Project().FindNodeById(this.list_1[2]);
                if (tnode is null)
                {
                    num = this.method_4(4, this.list_1[2]);
                }
            }
            if (num != 0)
            {
                return num;
            }
            string[] array = new string[8];
            // Defaults fill any usage fields the line leaves out.
            Array.Copy(FormInletUsage.DefaultValues, array, array.Length);
            if (num == 0 && this.int_25 > 3)
            {
                float num2;
                // The count must be positive; the other numeric fields may be zero.
                if (AppHelpers.TryParseFloat(this.list_1[3], out num2) && num2 > 0f)
                {
                    array[2] = this.list_1[3];
                }
                else
                {
                    num = this.method_4(8, this.list_1[3]);
                }
            }
            if (num == 0 && this.int_25 > 4)
            {
                float num3;
                if (AppHelpers.TryParseFloat(this.list_1[4], out num3) && num3 >= 0f)
                {
                    array[3] = this.list_1[4];
                }
                else
                {
                    num = this.method_4(8, this.list_1[4]);
                }
            }
            if (num == 0 && this.int_25 > 5)
            {
                float num4;
                if (AppHelpers.TryParseFloat(this.list_1[5], out num4) && num4 >= 0f)
                {
                    array[4] = this.list_1[5];
                }
                else
                {
                    num = this.method_4(8, this.list_1[5]);
                }
            }
            if (num == 0 && this.int_25 > 6)
            {
                // These two fields must come together; a line with seven fields is reported.
                if (this.int_25 < 8)
                {
                    num = this.method_4(1, "");
                }
                else
                {
                    float num5;
                    if (AppHelpers.TryParseFloat(this.list_1[6], out num5) && num5 >= 0f)
                    {
                        array[5] = this.list_1[6];
                    }
                    else
                    {
                        num = this.method_4(8, this.list_1[6]);
                    }
                    if (num == 0)
                    {
                        if (AppHelpers.TryParseFloat(this.list_1[7], out num5) && num5 >= 0f)
                        {
                            array[6] = this.list_1[7];
                        }
                        else
                        {
                            num = this.method_4(8, this.list_1[7]);
                        }
                    }
                }
            }
            if (num == 0 && this.int_25 > 8)
            {
                if (AppHelpers.FindPrefixIndex(this.list_1[8], FormInletUsage.ModeNames, 6) < 0)
                {
                    num = this.method_4(2, this.list_1[8]);
                }
                else
                {
                    array[7] = this.list_1[8];
                }
            }
            if (num != 0)
            {
                return num;
            }
            // The usage is created on the conduit the first time and reused afterwards, so a later
            // line overwrites the earlier one.
            TInletUsage tinletUsage = tlink.Inlet;
            if (tinletUsage is null)
            {
                tinletUsage = new TInletUsage();
                tlink.Inlet = tinletUsage;
            }
            tinletUsage.ID = tinlet.ID;
            array[0] = tinlet.ID;
            array[1] = tnode.ID;
            for (int i = 0; i < 8; i++)
            {
                tinletUsage.Data[i] = array[i];
            }
        }
        return num;
    }
}
