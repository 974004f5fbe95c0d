/*
 * Reads a LandXML file in one forward pass into parcel, structure and pipe records, then converts
 * them into a new project handed to the ProjectMerger base as sourceProject. LoadTargetProject
 * fixes the order: ReadFile fills the lists, AssignPipeOffsets copies invert elevations onto
 * referenced pipes, OrientPipes reverses pipes that run backwards, and BuildProject creates
 * project objects. Unit factors read from the Units element are kept in fields and applied to
 * values parsed after it. Parcels under a Parcels group named "ARM Subcatchments" are kept apart
 * and pushed into a runoff layer after the import completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PCSWMM;
using TatukGIS.NDK;

class LandXmlImporter : ProjectMerger
{
    private List<StructItem> structs;

    private List<PipeItem> pipes;

    /// <summary>
    /// Parcels outside an ARM Subcatchments group; these become subcatchments in the import
    /// project.
    /// </summary>
    private List<IIdentified> parcels;

    /// <summary>
    /// Parcels from the ARM Subcatchments group. They are imported into a runoff layer in
    /// OnImportCompleted, not into the project.
    /// </summary>
    private List<IIdentified> armParcels;

    /// <summary>
    /// Shared cursor: every Read helper advances this one reader, so each must leave it where the
    /// caller's loop expects.
    /// </summary>
    private XmlReader reader;

    /// <summary>
    /// When true, pipe offsets are written as depths above the structure sump, and the import
    /// project gets the matching offset keyword.
    /// </summary>
    private bool useDepthOffsets;

    /// <summary>
    /// True when the current project uses US units. It decides which factor each unit name maps to
    /// and the import project's flow units.
    /// </summary>
    private bool usUnits;

    /// <summary>
    /// Set for each Parcels element by ReadParcelsAttributes and read by AddParcel to route each
    /// parcel.
    /// </summary>
    private bool inArmParcels;

    private TProject importProject;

    /// <summary>
    /// Multipliers chosen by ReadUnits. They stay 1.0 if the file names no recognized unit, and
    /// they affect only values parsed after the Units element.
    /// </summary>
    private double areaFactor;

    private double linearFactor;

    private double diameterFactor;

    /// <summary>
    /// A null project from imethod_0 counts as not US.
    /// </summary>
    internal LandXmlImporter(FormImport formImport)
        : base(formImport)
    {
        structs = new List<StructItem>();
        pipes = new List<PipeItem>();
        parcels = new List<IIdentified>();
        armParcels = new List<IIdentified>();
        useDepthOffsets = AppContext.MainForm.HasValidConduits();
        TProject tProject = AppContext.MainForm.imethod_0();
        if (tProject != null && tProject.UnitSystem == FieldCatalog.TUnitSystem.US)
        {
            usUnits = true;
        }
        else
        {
            usUnits = false;
        }
        inArmParcels = false;
        diameterFactor = linearFactor = areaFactor = 1.0;
    }

    protected override string GetReportHeader()
    {
        return Localizer2.GetLocalizedString("9690") + "\r\n";
    }

    protected override string GetReportTitle()
    {
        return Localizer2.GetLocalizedString("9697");
    }

    protected override void LoadTargetProject()
    {
        // The order matters: offsets and orientation need every structure and pipe already read,
        // and BuildProject needs the final pipe data.
        ReadFile();
        AssignPipeOffsets();
        OrientPipes();
        BuildProject();
    }

    private void OrientPipes()
    {
        // Lookups ignore case and keep the first structure for a repeated name. Pipes whose end
        // names match no structure are left unchanged.
        Dictionary<string, int> structIndex = BuildStructIndex();
        for (int i = 0; i < pipes.Count; i++)
        {
            PipeItem pipe = pipes[i];
            if (!structIndex.ContainsKey(pipe.FromNodeName) || !structIndex.ContainsKey(pipe.ToNodeName))
            {
                continue;
            }

            structIndex.TryGetValue(pipe.FromNodeName, out var startIndex);
            structIndex.TryGetValue(pipe.ToNodeName, out var endIndex);
            StructItem startStruct = structs[startIndex];
            StructItem endStruct = structs[endIndex];
            // A pipe is reconsidered only when both end structures list an invert that references
            // it by exact, case-sensitive ID.
            if (startStruct.TryGetInvert(pipe.ID, out var startInvert) && endStruct.TryGetInvert(pipe.ID, out var endInvert))
            {
                // Explicit flow directions win: an "in" invert at the start and an "out" at the
                // end reverses the pipe. These ID comparisons are case-sensitive, so a name that
                // matched the index only by ignoring case falls through to the slope test.
                if (startInvert.Name == "in" && endInvert.Name == "out" &&
                    pipe.FromNodeName == startStruct.ID &&
                    pipe.ToNodeName == endStruct.ID)
                {
                    pipe.ReverseDirection();
                }
                else if (pipe.ExtraValue > 0.0)
                {
                    if (startInvert.Value < endInvert.Value)
                    {
                        pipe.ReverseDirection();
                    }
                }
                else if (pipe.ExtraValue < 0.0 && startInvert.Value > endInvert.Value)
                {
                    pipe.ReverseDirection();
                }
            }
        }
    }

    /// <summary>
    /// For every invert of every structure, writes its elevation onto the referenced pipe. An "out"
    /// invert fills ShapeKey and any other flowDir fills ShapeKeyAlt, and the last write for a
    /// field wins.
    /// </summary>
    private void AssignPipeOffsets()
    {
        Dictionary<string, int> pipeIndex = BuildPipeIndex();
        for (int i = 0; i < structs.Count; i++)
        {
            StructItem structItem = structs[i];
            for (int j = 0; j < structItem.inverts.Count; j++)
            {
                ApplyInvertOffset(structItem.inverts[j], structItem, pipeIndex);
            }
        }
    }

    private void ApplyInvertOffset(InvertEntry invert, StructItem structItem, Dictionary<string, int> pipeIndex)
    {
        double sumpElevation = structItem.sumpElevation;
        // Inverts that name no known pipe are ignored.
        if (pipeIndex.ContainsKey(invert.Label))
        {
            pipeIndex.TryGetValue(invert.Label, out var index);
            PipeItem pipe = pipes[index];
            if (invert.Name == "out")
            {
                pipe.ShapeKey = FormatOffset(sumpElevation, invert.Value);
            }
            else
            {
                pipe.ShapeKeyAlt = FormatOffset(sumpElevation, invert.Value);
            }
        }
    }

    /// <summary>
    /// In depth mode the elevation is measured from the structure's sump. The result is rounded to
    /// three decimals and formatted with the current culture: sump 100 and invert 101.25 give
    /// "1.25" in depth mode and "101.25" otherwise.
    /// </summary>
    private string FormatOffset(double sumpElevation, double elevation)
    {
        if (useDepthOffsets)
        {
            elevation -= sumpElevation;
        }

        return Math.Round(elevation, 3).ToString();
    }

    private Dictionary<string, int> BuildPipeIndex()
    {
        // Lookups ignore case and the first occurrence wins. Pipes with null or empty IDs get no
        // entry, so they can't receive offsets.
        Dictionary<string, int> pipeIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < pipes.Count; i++)
        {
            if (!string.IsNullOrEmpty(pipes[i].ID) && !pipeIndexes.ContainsKey(pipes[i].ID))
            {
                pipeIndexes.Add(pipes[i].ID, i);
            }
        }

        return pipeIndexes;
    }

    private Dictionary<string, int> BuildStructIndex()
    {
        Dictionary<string, int> structIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < structs.Count; i++)
        {
            if (!string.IsNullOrEmpty(structs[i].ID) && !structIndexes.ContainsKey(structs[i].ID))
            {
                structIndexes.Add(structs[i].ID, i);
            }
        }

        return structIndexes;
    }

    private void ReadFile()
    {
        // A missing or nonexistent path leaves every list empty and reports nothing.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return;
        }

        using FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        // Comments and whitespace nodes are skipped, so the element and end-element checks below
        // see only markup.
        XmlReaderSettings settings = new XmlReaderSettings
        {
            IgnoreComments = true,
            IgnoreWhitespace = true
        };
        mainForm.SetProgressBar(Localizer2.GetLocalizedString("959"), 100);

        int lastPercent = 0;
        int percent = 0;
        reader = XmlReader.Create(fileStream, settings);
        // The checks are independent ifs. After a helper returns, the reader sits on a node whose
        // type or name no longer matches the later tests in the same pass.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Units")
            {
                ReadUnits();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Parcels")
            {
                ReadParcelsAttributes();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Parcel")
            {
                ReadParcel();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Struct")
            {
                ReadStruct();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Pipe")
            {
                ReadPipe();
            }

            // Progress comes from the stream position, and imethod_16 is called only when the
            // whole percentage rises.
            percent = (int)(fileStream.Position * 100.0 / fileStream.Length);
            if (percent > lastPercent)
            {
                lastPercent = percent;
                mainForm.imethod_16(percent);
            }
        }

        mainForm.CloseBar();
    }

    /// <summary>
    /// Resets the ARM flag for each Parcels group and sets it only when the name attribute equals
    /// "ARM Subcatchments". Scanning stops at the first name attribute either way.
    /// </summary>
    private void ReadParcelsAttributes()
    {
        inArmParcels = false;
        if (!reader.HasAttributes)
        {
            return;
        }

        while (reader.MoveToNextAttribute())
        {
            if (reader.Name == "name")
            {
                if (reader.Value == "ARM Subcatchments")
                {
                    inArmParcels = true;
                    break;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Consumes the Units element through its end tag. Metric and Imperial children each overwrite
    /// the factors for the attributes they carry, so the later child wins.
    /// </summary>
    private void ReadUnits()
    {
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Metric")
            {
                ReadMetricUnits();
            }
            else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Imperial")
            {
                ReadImperialUnits();
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Units")
            {
                break;
            }
        }
    }

    private void ReadMetricUnits()
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "areaUnit")
                {
                    areaFactor = MetricAreaFactor(reader.Value);
                }
                else if (reader.Name == "linearUnit")
                {
                    linearFactor = MetricLengthFactor(reader.Value);
                }
                else if (reader.Name == "diameterUnit")
                {
                    diameterFactor = MetricLengthFactor(reader.Value);
                }
            }
        }
    }

    /// <summary>
    /// Unknown names keep 1.0. 5000 squareMeter becomes 5000 × 0.0001 = 0.5 in a metric project and
    /// 5000 × 0.0002471 = 1.2355 in a US project. A hectare value passes through unchanged in a
    /// metric project.
    /// </summary>
    private double MetricAreaFactor(string unit)
    {
        double factor = 1.0;
        switch (unit)
        {
            case "hectare":
                if (usUnits)
                {
                    factor = 2.471051630152760263;
                }

                break;
            case "squareMeter":
                if (usUnits)
                {
                    factor = 0.0002471;
                }
                else
                {
                    factor = 0.0001;
                }

                break;
            case "squareMillimeter":
                if (usUnits)
                {
                    factor = 2.4711E-10;
                }
                else
                {
                    factor = 1E-10;
                }

                break;
            case "squareCentimeter":
                if (usUnits)
                {
                    factor = 2.4711E-08;
                }
                else
                {
                    factor = 1E-08;
                }

                break;
        }

        return factor;
    }

    /// <summary>
    /// Same scheme for lengths. meter in a metric project and unknown names keep 1.0, while 250
    /// millimeter in a US project becomes 250 × 0.00328084 = 0.82021.
    /// </summary>
    private double MetricLengthFactor(string unit)
    {
        double factor = 1.0;
        switch (unit)
        {
            case "millimeter":
                if (usUnits)
                {
                    factor = 0.00328084;
                }
                else
                {
                    factor = 0.001;
                }

                break;
            case "centimeter":
                if (usUnits)
                {
                    factor = 0.0328084;
                }
                else
                {
                    factor = 0.01;
                }

                break;
            case "meter":
                if (usUnits)
                {
                    factor = 3.28084;
                }

                break;
            case "kilometer":
                if (usUnits)
                {
                    factor = 3280.84;
                }
                else
                {
                    factor = 1000.0;
                }

                break;
        }

        return factor;
    }

    private void ReadImperialUnits()
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "areaUnit")
                {
                    areaFactor = ImperialAreaFactor(reader.Value);
                }
                else if (reader.Name == "linearUnit")
                {
                    linearFactor = ImperialLengthFactor(reader.Value);
                }
                else if (reader.Name == "diameterUnit")
                {
                    diameterFactor = ImperialDiameterFactor(reader.Value);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of MetricAreaFactor for imperial names. acre keeps 1.0 in a US project, and the name
    /// must be spelled exactly squareMiles to match.
    /// </summary>
    private double ImperialAreaFactor(string unit)
    {
        double factor = 1.0;
        switch (unit)
        {
            case "acre":
                if (usUnits)
                {
                    factor = 1.0;
                }
                else
                {
                    factor = 0.404686;
                }

                break;
            case "squareFoot":
                if (usUnits)
                {
                    factor = 2.2957E-05;
                }
                else
                {
                    factor = 9.2903E-06;
                }

                break;
            case "squareInch":
                if (usUnits)
                {
                    factor = 1.5942E-07;
                }
                else
                {
                    factor = 6.4516E-08;
                }

                break;
            case "squareMiles":
                if (usUnits)
                {
                    factor = 640.0;
                }
                else
                {
                    factor = 259.0;
                }

                break;
        }

        return factor;
    }

    /// <summary>
    /// foot and USSurveyFoot both give 1.0 in a US project, so the two are not told apart there;
    /// inch gives one twelfth.
    /// </summary>
    private double ImperialLengthFactor(string unit)
    {
        double factor = 1.0;
        switch (unit)
        {
            case "foot":
                if (usUnits)
                {
                    factor = 1.0;
                }
                else
                {
                    factor = 0.3048;
                }

                break;
            case "USSurveyFoot":
                if (usUnits)
                {
                    factor = 1.0;
                }
                else
                {
                    factor = 0.3048006096012192;
                }

                break;
            case "inch":
                if (usUnits)
                {
                    factor = 0.08333333333333333;
                }
                else
                {
                    factor = 0.0254;
                }

                break;
            case "mile":
                if (usUnits)
                {
                    factor = 5280.0;
                }
                else
                {
                    factor = 1609.344;
                }

                break;
        }

        return factor;
    }

    /// <summary>
    /// Like ImperialLengthFactor but without mile, which falls to 1.0 here.
    /// </summary>
    private double ImperialDiameterFactor(string unit)
    {
        double factor = 1.0;
        switch (unit)
        {
            case "foot":
                factor = ((!usUnits) ? 0.3048 : 1.0);
                break;
            case "USSurveyFoot":
                factor = ((!usUnits) ? 0.3048006096012192 : 1.0);
                break;
            case "inch":
                factor = ((!usUnits) ? 0.0254 : 0.08333333333333333);
                break;
        }

        return factor;
    }

    /// <summary>
    /// The parcel joins its list before its attributes and geometry are read, so it is kept even
    /// with no name or points. Reading stops at the matching Parcel end tag.
    /// </summary>
    private void ReadParcel()
    {
        ParcelItem parcel = new ParcelItem();
        AddParcel(parcel);
        ReadParcelAttributes(parcel);
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "PntList2D")
            {
                ReadPointList(parcel.Vertices);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Line")
            {
                ReadParcelLine(parcel);
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Parcel")
            {
                break;
            }
        }
    }

    private void AddParcel(ParcelItem parcel)
    {
        if (inArmParcels)
        {
            armParcels.Add(parcel);
        }
        else
        {
            parcels.Add(parcel);
        }
    }

    /// <summary>
    /// A segment is added only when Start and End each held exactly two numbers; otherwise the line
    /// contributes nothing.
    /// </summary>
    private void ReadParcelLine(ParcelItem parcel)
    {
        Vertex start = default(Vertex);
        Vertex end = default(Vertex);
        bool hasStart = false;
        bool hasEnd = false;
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Start")
            {
                start = ReadPoint(out hasStart);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "End")
            {
                end = ReadPoint(out hasEnd);
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Line")
            {
                break;
            }
        }

        if (hasStart && hasEnd)
        {
            parcel.AddSegment(start, end);
        }
    }

    /// <summary>
    /// Coordinates come Y first, then X. Any other count than two values leaves found false and
    /// returns a default vertex.
    /// </summary>
    private Vertex ReadPoint(out bool found)
    {
        string[] values = ReadValues();
        found = false;
        if (values != null && values.Length == 2)
        {
            Vertex result = default(Vertex);
            result.Y = AppHelpers.ParseDoubleOrZero(values[0]);
            result.X = AppHelpers.ParseDoubleOrZero(values[1]);
            found = true;
            return result;
        }

        return default(Vertex);
    }

    /// <summary>
    /// Values are consumed in pairs, Y then X, and a trailing unpaired value is dropped. "10 20 30
    /// 40 50" adds (x 20, y 10) and (x 40, y 30).
    /// </summary>
    private void ReadPointList(List<Vertex> points)
    {
        string[] values = ReadValues();
        if (values == null || values.Length == 0)
        {
            return;
        }

        for (int i = 0; i < values.Length; i++)
        {
            double y = AppHelpers.ParseDoubleOrZero(values[i]);
            i++;
            if (i >= values.Length)
            {
                break;
            }

            double x = AppHelpers.ParseDoubleOrZero(values[i]);
            points.Add(new Vertex(x, y));
        }
    }

    /// <summary>
    /// Values are split on spaces, tabs and line breaks, and empty entries from repeated
    /// separators are dropped.
    /// </summary>
    private string[] ReadValues()
    {
        // ReadElementContentAsString moves the reader past the element's end tag, so the caller's
        // next Read starts after it.
        string content = reader.ReadElementContentAsString();
        char[] separator = new char[4] { ' ', '\t', '\r', '\n' };
        return content?.Split(separator, StringSplitOptions.RemoveEmptyEntries);
    }

    private void ReadParcelAttributes(ParcelItem parcel)
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "name")
                {
                    parcel.ID = reader.Value;
                }
                else if (reader.Name == "desc")
                {
                    parcel.SetKey(reader.Value);
                }
                else if (reader.Name == "area")
                {
                    parcel.Area = ConvertArea(reader.Value);
                }
            }
        }
    }

    private string ConvertArea(string value)
    {
        if (areaFactor != 1.0)
        {
            try
            {
                double area = Convert.ToDouble(value);
                area *= areaFactor;
                value = area.ToString();
            }
            catch
            {
            }
        }

        return value;
    }

    /// <summary>
    /// The structure is stored before parsing, so an element without a name still yields an entry.
    /// Any OutletStruct or InletStruct child marks it inlet/outlet, which changes its node type in
    /// FindObject.
    /// </summary>
    private void ReadStruct()
    {
        StructItem structItem = new StructItem();
        structs.Add(structItem);
        ReadStructAttributes(structItem);
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Center")
            {
                ReadCenter(structItem);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Invert")
            {
                ReadInvert(structItem);
            }

            if (reader.NodeType == XmlNodeType.Element &&
                (reader.Name == "OutletStruct" || reader.Name == "InletStruct"))
            {
                structItem.isInletOrOutlet = true;
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Struct")
            {
                break;
            }
        }
    }

    private void ReadStructAttributes(StructItem structItem)
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "name")
                {
                    structItem.ID = reader.Value;
                }
                else if (reader.Name == "desc")
                {
                    structItem.SetKey(reader.Value);
                }
                else if (reader.Name == "elevSump")
                {
                    // Elevations go through ConvertLength, so they use the linear factor read
                    // before this element.
                    structItem.sumpElevation = ConvertLength(reader.Value);
                }
                else if (reader.Name == "elevRim")
                {
                    structItem.rimElevation = ConvertLength(reader.Value);
                }
            }
        }
    }

    private void ReadCenter(StructItem structItem)
    {
        string[] values = ReadValues();
        if (values != null && values.Length == 2)
        {
            structItem.centerY = AppHelpers.ParseDoubleOrZero(values[0]);
            structItem.centerX = AppHelpers.ParseDoubleOrZero(values[1]);
        }
    }

    private void ReadInvert(StructItem structItem)
    {
        // An InvertEntry is added only when the element has attributes. A missing refPipe, flowDir
        // or elev leaves that field at its default.
        if (reader.HasAttributes)
        {
            InvertEntry invert = new InvertEntry();
            structItem.inverts.Add(invert);
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "refPipe")
                {
                    invert.Label = reader.Value;
                }
                else if (reader.Name == "flowDir")
                {
                    invert.Name = reader.Value;
                }
                else if (reader.Name == "elev")
                {
                    invert.Value = ConvertLength(reader.Value);
                }
            }
        }
    }

    /// <summary>
    /// Both conversions parse with AppHelpers.ParseDoubleOrZero and multiply by the current factor.
    /// </summary>
    private double ConvertLength(string value)
    {
        return AppHelpers.ParseDoubleOrZero(value) * linearFactor;
    }

    private double ConvertDiameter(string value)
    {
        return AppHelpers.ParseDoubleOrZero(value) * diameterFactor;
    }

    /// <summary>
    /// Shape children set Layout and size fields, PipeFlow sets Offset and PntList2D adds vertices.
    /// If several shape elements appear, the later one overwrites the fields they share.
    /// </summary>
    private void ReadPipe()
    {
        PipeItem pipe = new PipeItem();
        pipes.Add(pipe);
        ReadPipeAttributes(pipe);
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "CircPipe")
            {
                ReadCircPipe(pipe);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "RectPipe")
            {
                ReadRectPipe(pipe);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "ElliPipe")
            {
                ReadElliPipe(pipe);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Channel")
            {
                ReadChannel(pipe);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "PipeFlow")
            {
                ReadPipeFlow(pipe);
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "PntList2D")
            {
                ReadPointList(pipe.Vertices);
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Pipe")
            {
                break;
            }
        }
    }

    /// <summary>
    /// Takes only flowIn, parsed without unit conversion, and stops scanning there.
    /// </summary>
    private void ReadPipeFlow(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "flowIn")
                {
                    pipe.Offset = AppHelpers.ParseDoubleOrZero(reader.Value);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// length uses the linear factor while slope goes into ExtraValue unscaled. refStart and refEnd
    /// are the structure names OrientPipes looks up.
    /// </summary>
    private void ReadPipeAttributes(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "name")
                {
                    pipe.ID = reader.Value;
                }
                else if (reader.Name == "desc")
                {
                    pipe.SetKey(reader.Value);
                }
                else if (reader.Name == "length")
                {
                    pipe.Length = ConvertLength(reader.Value);
                }
                else if (reader.Name == "slope")
                {
                    pipe.ExtraValue = AppHelpers.ParseDoubleOrZero(reader.Value);
                }
                else if (reader.Name == "refStart")
                {
                    pipe.FromNodeName = reader.Value;
                }
                else if (reader.Name == "refEnd")
                {
                    pipe.ToNodeName = reader.Value;
                }
            }
        }
    }

    private void ReadCircPipe(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            // Each shape reader sets Layout only when the element has attributes, and keeps
            // mannings as raw text in Description.
            pipe.Layout = PipeLayoutKind.Option0;
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "diameter")
                {
                    pipe.Height = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "mannings")
                {
                    pipe.Description = reader.Value;
                }
            }
        }
    }

    private void ReadRectPipe(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            pipe.Layout = PipeLayoutKind.Option1;
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "height")
                {
                    pipe.Height = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "width")
                {
                    // width goes into MaxDepth, as span does for ElliPipe and widthBottom for
                    // Channel.
                    pipe.MaxDepth = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "mannings")
                {
                    pipe.Description = reader.Value;
                }
            }
        }
    }

    private void ReadElliPipe(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            pipe.Layout = PipeLayoutKind.Option2;
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "height")
                {
                    pipe.Height = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "span")
                {
                    pipe.MaxDepth = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "mannings")
                {
                    pipe.Description = reader.Value;
                }
            }
        }
    }

    private void ReadChannel(PipeItem pipe)
    {
        if (reader.HasAttributes)
        {
            pipe.Layout = PipeLayoutKind.Option3;
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "height")
                {
                    pipe.Height = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "widthBottom")
                {
                    pipe.MaxDepth = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "widthTop")
                {
                    // widthTop is stored in FullDepth.
                    pipe.FullDepth = ConvertDiameter(reader.Value);
                }
                else if (reader.Name == "mannings")
                {
                    pipe.Description = reader.Value;
                }
            }
        }
    }

    private void BuildProject()
    {
        // Without the SWMM engine, no import project is created and sourceProject is not set here.
        if (mainForm.IsSwmmEngine())
        {
            CreateImportProject();
            AddSubcatchments();
            AddNodes();
            AddLinks();
            selectedItems = new List<string>();
            selectedItems.AddRange(AppConstants.ToolbarLabels());
        }
    }

    private void CreateImportProject()
    {
        importProject = new TProject();
        // The offset keyword must agree with useDepthOffsets, because FormatOffset wrote depths or
        // elevations to match.
        if (useDepthOffsets)
        {
            importProject.Options.Data[27] = FieldCatalog.LinkOffsetKeywords[0];
        }
        else
        {
            importProject.Options.Data[27] = FieldCatalog.LinkOffsetKeywords[1];
        }

        if (usUnits)
        {
            importProject.Options.Data[0] = FieldCatalog.FlowUnitValues[0];
        }
        else
        {
            importProject.Options.Data[0] = FieldCatalog.FlowUnitValues[3];
        }

        // UpdateUnitSystem runs after the flow unit is set. The project then becomes
        // sourceProject, so the Add methods insert into the same project that FindObject receives.
        importProject.UpdateUnitSystem();
        sourceProject = importProject;
    }

    private void AddSubcatchments()
    {
        for (int i = 0; i < parcels.Count; i++)
        {
            // Only IEntity parcels whose FindObject returns a TSubcatch are added, and a repeated
            // ID keeps the first object.
            if (parcels[i] is IEntity { } entity)
            {
                if (entity.FindObject(importProject) is TSubcatch { } tsubcatch &&
                    !sourceProject.Lists[3].ContainsKey(tsubcatch.ID))
                {
                    sourceProject.Lists[3].Add(tsubcatch.ID, tsubcatch);
                }
            }
        }
    }

    private void AddNodes()
    {
        for (int i = 0; i < structs.Count; i++)
        {
            // The target list comes from the node's ObjType, so inlet/outlet structures land in a
            // different list from ordinary ones; a duplicate ID keeps the first.
            if (!(structs[i].FindObject(importProject) is TNode tnode))
            {
                continue;
            }

            if (!sourceProject.Lists[tnode.ObjType].ContainsKey(tnode.ID))
            {
                sourceProject.Lists[tnode.ObjType].Add(tnode.ID, tnode);
            }
        }
    }

    private void AddLinks()
    {
        for (int i = 0; i < pipes.Count; i++)
        {
            // Links follow the same rule: each goes into the list for its ObjType unless that ID
            // is already there.
            if (!(pipes[i].FindObject(importProject) is TLink tlink) ||
                sourceProject.Lists[tlink.ObjType].ContainsKey(tlink.ID))
            {
                continue;
            }

            sourceProject.Lists[tlink.ObjType].Add(tlink.ID, tlink);
        }
    }

    protected override void OnImportCompleted()
    {
        // ARM parcels are handled only after the main import finishes, and only when at least one
        // was read.
        if (armParcels.Count > 0)
        {
            ImportArmSubcatchments();
        }
    }

    private void ImportArmSubcatchments()
    {
        mainForm.GetRunoffSettings().SetEnabled(true);
        mainForm.GetRunoffSettings().RefreshLayer();
        // If imethod_10 supplies no layer, the ARM parcels stay unimported and no change is
        // recorded.
        if (!mainForm.GetRunoffSettings().imethod_10(out var layer))
        {
            return;
        }

        // The sync writes the parcels into the layer named by ArmLayerController.savedLayerName
        // and is then passed to RecordChange.
        VectorLayerSync sync = new VectorLayerSync(layer, ArmLayerController.savedLayerName, this);
        sync.ImportObjects(armParcels);
        RecordChange(sync);
    }
}
