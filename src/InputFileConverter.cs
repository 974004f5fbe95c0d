/*
 * Loads a binary project tagged "<EPANET2>" into a new TProject2. LoadFile checks the header and a
 * version from 20005 to 20201, skips ten header integers, then calls the Read methods in a fixed
 * order. That order must match the stream, because every value is read in sequence through one
 * EpanetReader. Nodes, links, curves and patterns go into project.Lists by index, and any
 * exception from Add is swallowed. LoadFile returns 0 on success, 1 when reading fails and 2 when
 * the file cannot be opened, showing the exception text in a message box on either failure.
 */
using PCSWMM;
using System;
using System.IO;
using PCSWMM.EPANET;
using System.Collections.Generic;

using System.Windows.Forms;

internal class InputFileConverter
{
    public const string ReadingInputMessage = "Reading input file...";
    public const string InvalidFormatMessage = "Invalid file format.";
    public const int JunctionListIndex = 0;
    public const int ReservoirListIndex = 1;
    public const int TankListIndex = 2;
    public const int MinVersion = 20005;
    public const int VersionThreshold = 20008;
    public const int MaxVersion = 20201;
    public const int ReservedHeaderIndex = 9;
    private const int OldNodeFieldCount = 26;
    private const int NodeFieldCountCurrent = 27;
    private const int LinkFieldCount = 26;
    private const int DataOffset = 3;
    private TProject2 project;
    /// <summary>
    /// Set by LoadFile before any section is read; NodeFieldCount depends on it.
    /// </summary>
    private int fileVersion;



    [System.Runtime.CompilerServices.SpecialName]
    internal TProject2 GetProject()
    {
        return this.project;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetProject(TProject2 value)
    {
        this.project = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private int NodeFieldCount()
    {
        // For example, version 20008 expects 26 node fields and 20200 expects 27.
        return (this.fileVersion <= 20008 ? 26 : 27);
    }

    internal int LoadFile(string fileName)
    {
   

        FileStream fileStream;
        try
        {
            // If opening fails, 2 is returned before a new project is set, so GetProject keeps its
            // previous value.
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            return 2;
        }
        int result;
        try
        {
            // The new project is set before parsing, so a failed read leaves it partly filled.
            this.SetProject(new TProject2());
            using (EpanetReader reader = new EpanetReader(fileStream, AppHelpers.DefaultEncoding()))
            {
                if (reader.ReadString().Trim() != "<EPANET2>")
                {
                    throw new Exception("Invalid file format.");
                }
                this.fileVersion = reader.ReadInteger();
                if (this.fileVersion >= 20005 && this.fileVersion <= 20201)
                {
                    // Ten integers, i from 0 to 9, follow the version and are read only to advance
                    // the stream.
                    for (int i = 0; i <= 9; i++)
                    {
                        int num = reader.ReadInteger();
                    }
                }
                else
                {
                    throw new Exception("Invalid file format.");
                }
                // Swapping any two calls would read values into the wrong sections. Lists 1 and 2
                // are the reservoir and tank lists, and list 5 links get ShiftValveData.
                this.ReadNotes(reader);
                this.ReadOptions(reader);
                this.ReadPatterns(reader);
                this.ReadCurves(reader);
                this.ReadJunctions(reader);
                this.ReadNodes(reader, 1);
                this.ReadNodes(reader, 2);
                this.ReadLinks(reader, 3);
                this.ReadLinks(reader, 4);
                this.ReadLinks(reader, 5);
                this.GetProject().SimpleControls = reader.ReadStringList();
                this.GetProject().ControlRules = reader.ReadStringList();
                this.ReadLabels(reader);
                this.ReadMapDimensions(reader);
                this.ReadBackdrop(reader);
            }
            result = 0;
        }
        catch (Exception ex2)
        {
            FormMessage.ShowTextWithIcon(ex2.Message, MessageBoxIcon.Hand);
            result = 1;
        }
        finally
        {
            // Disposing the reader already closes the stream, since it was built with leaveOpen
            // false. This Close also runs when an exception came before the reader existed.
            fileStream.Close();
        }
        return result;


    }

    private void ReadOptions(EpanetReader reader)
    {
        // Options fill Data from index 0 with no minimum count; the trailing boolean is read and
        // dropped.
        reader.ReadStringArray(0, 0, ref this.GetProject().Options.Data);
        bool flag = reader.ReadBoolean();
    }

    private void ReadNotes(EpanetReader reader)
    {
        // The first string is added even when empty, then any list lines follow.
        string item = reader.ReadString();
        this.GetProject().NotesObj.Lines.Add(item);
        List<string> lines = reader.ReadStringList();
        if (lines.Count > 0)
        {
            this.GetProject().NotesObj.Lines.AddRange(lines);
        }
        this.GetProject().NotesObj.IsParsed = false;
    }

    private void ReadBackdrop(EpanetReader reader)
    {
        this.GetProject().Backdrop.Filename = reader.ReadString();
        double x = reader.ReadReal();
        double y = reader.ReadReal();
        this.GetProject().Backdrop.LowerLeft = new Vertex(x, y);
    }

    private void ReadMapDimensions(EpanetReader reader)
    {
        double x = reader.ReadReal();
        double y = reader.ReadReal();
        this.GetProject().MapDimension.LowerLeft = new Vertex(x, y);
        x = reader.ReadReal();
        y = reader.ReadReal();
        this.GetProject().MapDimension.UpperRight = new Vertex(x, y);
        // The units integer is cast straight to MapUnitKind.
        int units = reader.ReadInteger();
        this.GetProject().MapDimension.SetMapUnits((FieldCatalog.MapUnitKind)units);
    }

    private void ReadLabels(EpanetReader reader)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            TMapLabel tMapLabel = new TMapLabel
            {
                Text = reader.ReadString(),
                X = reader.ReadReal(),
                Y = reader.ReadReal(),
                AnchorNode = reader.ReadString(),
                FontName = reader.ReadString(),
                FontSize = reader.ReadInteger(),
                FontBold = reader.ReadBoolean(),
                FontItalic = reader.ReadBoolean()
            };
            // Each label record ends with an integer and a string that are read only to keep the
            // stream aligned.
            reader.ReadInteger();
            reader.ReadString();
            this.GetProject().Labels.Add(tMapLabel);
        }
    }

    private void ReadLinks(EpanetReader reader, int listIndex)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            TLink2 tlink = new TLink2(listIndex)
            {
                ID = reader.ReadString(),
                Node1 = reader.ReadString(),
                Node2 = reader.ReadString()
            };
            this.ReadVertices(reader, tlink);
            // Link fields fill Data from index 3, and at least 26 strings are read.
            reader.ReadStringArray(3, 26, ref tlink.Data);
            try
            {
                // The whole record was already read, so a swallowed failure leaves later records
                // still lined up.
                this.GetProject().Lists[listIndex].Add(tlink.ID, tlink);
            }
            catch
            {
            }
            // List 5 records are reshuffled even when Add failed.
            if (listIndex == 5)
            {
                this.ShiftValveData(tlink);
            }
        }
    }

    private void ShiftValveData(TLink2 link)
    {
        // Copies run from high index to low so that each value moves before its slot is
        // overwritten. 9 goes to 10 and 8 goes to 9. Then, if HasStatusKeyword holds, 7 goes to 8
        // and 7 becomes "0"; otherwise 8 is emptied.
        link.Data[10] = link.Data[9];
        link.Data[9] = link.Data[8];
        if (TLink2.HasStatusKeyword(link.Data))
        {
            link.Data[8] = link.Data[7];
            link.Data[7] = "0";
            return;
        }
        link.Data[8] = string.Empty;
    }

    private void ReadVertices(EpanetReader reader, TLink2 link)
    {
        // A vertex count comes first, then X and Y real pairs.
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            double x = reader.ReadReal();
            double y = reader.ReadReal();
            link.AddVertex(x, y);
        }
    }

    private void ReadNodes(EpanetReader reader, int listIndex)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            TNode2 tnode = new TNode2(listIndex)
            {
                ID = reader.ReadString(),
                X = reader.ReadReal(),
                Y = reader.ReadReal()
            };
            // Node fields fill Data from index 3, with the version-dependent minimum.
            reader.ReadStringArray(3, this.NodeFieldCount(), ref tnode.Data);
            try
            {
                this.GetProject().Lists[listIndex].Add(tnode.ID, tnode);
            }
            catch
            {
            }
        }
    }

    private void ReadJunctions(EpanetReader reader)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            TJunc tjunc = new TJunc
            {
                ID = reader.ReadString(),
                X = reader.ReadReal(),
                Y = reader.ReadReal()
            };
            reader.ReadStringArray(3, this.NodeFieldCount(), ref tjunc.Data);
            // Junction records carry an extra string list after their fields, which is passed to
            // ParseDemandLines.
            List<string> demandLines = reader.ReadStringList();
            tjunc.ParseDemandLines(demandLines);
            try
            {
                this.GetProject().Lists[0].Add(tjunc.ID, tjunc);
            }
            catch
            {
            }
        }
    }

    private void ReadCurves(EpanetReader reader)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            // The curve is added to list 7 before its X and Y lists are read, so a failed Add
            // still consumes both lists.
            TCurve tcurve = new TCurve(7);
            tcurve.ID = reader.ReadString();
            tcurve.Comment = reader.ReadString();
            tcurve.CurveType = reader.ReadString();
            try
            {
                this.GetProject().Lists[7].Add(tcurve.ID, tcurve);
            }
            catch
            {
            }
            // Each string is converted by AppHelpers.ParseDoubleOrZero.
            tcurve.Xdata = this.ToDoubles(reader.ReadStringList());
            tcurve.Ydata = this.ToDoubles(reader.ReadStringList());
        }
    }

    private List<double> ToDoubles(List<string> values)
    {
        List<double> numbers = new List<double>();
        for (int i = 0; i < values.Count; i++)
        {
            numbers.Add(AppHelpers.ParseDoubleOrZero(values[i]));
        }
        return numbers;
    }

    private void ReadPatterns(EpanetReader reader)
    {
        int count = reader.ReadInteger();
        for (int i = 0; i < count; i++)
        {
            TPattern tpattern = new TPattern(6);
            tpattern.ID = reader.ReadString();
            tpattern.Comment = reader.ReadString();
            try
            {
                this.GetProject().Lists[6].Add(tpattern.ID, tpattern);
            }
            catch
            {
            }
            // Every pattern gets PatternType 2, and its multipliers stay strings.
            tpattern.PatternType = 2;
            tpattern.Multipliers = reader.ReadStringList();
        }
    }
}
