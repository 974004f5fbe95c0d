/*
 * Stores the derived-series settings for one project and reads and writes them as bracket-headed
 * text. The settings cover four built-in derivers plus any number of custom entity derivers.
 * LoadFromLines resets state, then walks the lines: ParseHeader and TryGetSection pick the current
 * section, comma lists go to the Add* methods, and key lines go to ParseSettingLine. BuildReport
 * writes the same layout back. RunChecks resolves the output file through OutputFile and asks each
 * enabled section to append results. It then imports the data and writes or deletes the project's
 * time series report, depending on whether any messages were collected.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Enums;

internal class DeriveSettings : IDisposable
{
    /// <summary>
    /// Suffix words used in headers such as "[Custom Nodes]". ParseHeader compares against the same
    /// literal text, so these values must match those literals.
    /// </summary>
    internal const string SubcatchmentsSection = "Subcatchments";

    internal const string NodesSection = "Nodes";

    internal const string LinksSection = "Links";

    /// <summary>
    /// Keys include the trailing '=', so StartsWith plus Substring(key.Length) yields the raw
    /// value; for example, "DstUnits=mg/L" gives "mg/L".
    /// </summary>
    internal const string CreateAfterRunKey = "CreateAfterRun=";

    private const string DstFunctionKey = "DstFunction=";

    private const string DstUnitsKey = "DstUnits=";

    private const string ExpressionKey = "Expression=";

    private const string EntityTypeKey = "EntityType=";

    /// <summary>
    /// Cached output file. Reset and RunChecks clear it so the next OutputFile call resolves it
    /// again.
    /// </summary>
    private FileType outputFile;

    /// <summary>
    /// Cached results file, resolved lazily by InputFile and cleared by Reset and RunChecks.
    /// </summary>
    private FileType inputFile;

    /// <summary>
    /// Set by LoadFromLines, or by RunChecks from the main form's current project if still null.
    /// OutputFile, InputFile and Title return null or empty while it is unset.
    /// </summary>
    private ProjectFile project;

    internal PollutantLoadingDerive pollutantLoading;

    internal ErosionIndexDeriver erosionIndex;

    internal ShearStressDeriver shearStress;

    internal ResidenceTimeSection residenceTime;

    /// <summary>
    /// Ordered list that starts with the four built-in derivers set by ResetSectionList;
    /// TryGetSection appends custom derivers after them. BuildReport starts its loop at index 4
    /// because of this layout.
    /// </summary>
    internal List<DeriveBase> sections;

    internal Derive parentDerive;

    /// <summary>
    /// Lazily resolves the file that receives derived series. When the SWMM or EPANET engine is
    /// active and the context holds a file for the project's extra layer path, that file is reused
    /// so both see the same object; otherwise a fresh file is created from the extra layer path and
    /// marked as a derived-series file. Returns null until a project is set.
    /// </summary>
    internal FileType OutputFile()
    {
        if (project == null)
        {
            return null;
        }
        if (outputFile == null)
        {
            FormMain mainForm = AppContext.MainForm;
            if (mainForm != null)
            {
                if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())
                {
                    // Found by the path: after a reopen the settings still hold the closed
                    // project's object, and the context holds the reopened project's file.
                    outputFile = mainForm.GetContext().GetFileByPath(project.ExtraLayerPath);
                }
            }
            if (outputFile == null)
            {
                outputFile = FileType.Create(project.ExtraLayerPath);
                outputFile.Format = FileFormat.FileScenario;
            }
        }
        return outputFile;
    }

    /// <summary>
    /// Lazily resolves the results file the derivers read. If the SWMM engine is active and the
    /// main form's current project is this very project, the context's output file is reused.
    /// Otherwise a file is created from OutputFilePath and loaded. Returns null until a project is
    /// set.
    /// </summary>
    internal FileType InputFile()
    {
        if (project == null)
        {
            return null;
        }
        if (inputFile == null)
        {
            FormMain mainForm = AppContext.MainForm;
            if (mainForm != null && mainForm.IsSwmmEngine() && mainForm.CurrentProject == project)
            {
                inputFile = mainForm.GetContext().GetOutputFile();
            }
            // Only a newly created file is loaded here; a file taken from the context is returned
            // as it is.
            if (inputFile == null)
            {
                inputFile = FileType.Create(project.OutputFilePath);
                inputFile.LoadContents(false);
            }
        }
        return inputFile;
    }

    internal string Title()
    {
        if (project == null)
        {
            return string.Empty;
        }
        return project.ProjectName;
    }

    /// <summary>
    /// Creates the four built-in derivers, each bound to this settings object, and then builds the
    /// section list. ApplyDefaults runs last because it sets labels on those instances.
    /// </summary>
    internal DeriveSettings(Derive derive)
    {
        parentDerive = derive;
        sections = new List<DeriveBase>();
        pollutantLoading = new PollutantLoadingDerive(this);
        erosionIndex = new ErosionIndexDeriver(this);
        shearStress = new ShearStressDeriver(this);
        residenceTime = new ResidenceTimeSection(this);
        ResetSectionList();
        ApplyDefaults();
    }

    /// <summary>
    /// Rebuilding from the four fields drops any custom derivers that TryGetSection appended during
    /// a load.
    /// </summary>
    private void ResetSectionList()
    {
        sections.Clear();
        sections.AddRange(new DeriveBase[4] { pollutantLoading, erosionIndex, shearStress, residenceTime });
    }

    /// <summary>
    /// With disposing true, disposes the pollutant loading, erosion index and shear stress derivers
    /// when they are non-null; with false it does nothing.
    /// </summary>
    protected virtual void DisposeSections(bool disposing)
    {
        if (disposing)
        {
            if (pollutantLoading != null)
            {
                pollutantLoading.Dispose();
            }
            if (erosionIndex != null)
            {
                erosionIndex.Dispose();
            }
            if (shearStress != null)
            {
                shearStress.Dispose();
            }
        }
    }

    public void Dispose()
    {
        DisposeSections(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sets only display labels and shear stress series names from localized resources. Reset does
    /// not call it, so labels survive a reload.
    /// </summary>
    internal void ApplyDefaults()
    {
        pollutantLoading.SetLabel(Localizer2.GetLocalizedString("8447"));
        erosionIndex.SetLabel(Localizer2.GetLocalizedName("8448"));
        shearStress.SetLabel(Localizer2.GetLocalizedString("8449"));
        shearStress.OriginalLabel = Localizer2.GetLocalizedString("8450");
        shearStress.BedSeriesName = Localizer2.GetLocalizedName("8459");
        shearStress.BankSeriesName = Localizer2.GetLocalizedName("8460");
        shearStress.Work1SeriesName = Localizer2.GetLocalizedName("8463");
        shearStress.Work2SeriesName = Localizer2.GetLocalizedName("8464");
        residenceTime.SetLabel(Localizer2.GetLocalizedName("9517"));
    }

    /// <summary>
    /// Items and CreateAfterRun are cleared on every section, custom ones included, before
    /// ResetSectionList runs, because after that the custom derivers are no longer reachable. The
    /// method then restores shear stress to zero critical values, bed coefficient 0.97, bank
    /// coefficient 0.75 and all series flags off, and drops the cached files.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < sections.Count; i++)
        {
            sections[i].ClearItems();
            sections[i].CreateAfterRun = false;
        }
        ResetSectionList();
        pollutantLoading.Pollutants.Clear();
        erosionIndex.CriticalVelocity = 0.0;
        shearStress.CriticalS1 = 0f;
        shearStress.CriticalS2 = 0f;
        shearStress.BedCoef = 0.97f;
        shearStress.BankCoef = 0.75f;
        shearStress.CreateBed = false;
        shearStress.CreateBank = false;
        shearStress.CreateWork2 = false;
        shearStress.CreateWork1 = false;
        outputFile = null;
        inputFile = null;
    }

    /// <summary>
    /// Each section with CreateAfterRun set appends its results. A custom deriver whose key repeats
    /// an earlier one is skipped and noted as a message instead. The data is imported only if some
    /// section contributed. Any messages, including exception details, are written to the report
    /// file; otherwise an existing report is deleted. outputFileType is null when no file could be
    /// resolved.
    /// </summary>
    public void RunChecks(out FileType outputFileType, out bool hasMessages)
    {
        int i;
        System.Text.StringBuilder messages = new System.Text.StringBuilder();
        outputFileType = null;
        hasMessages = false;
        EntityDeriver entityDeriver;
        // Keys are compared case-insensitively, so EntityName "J1", OriginalLabel "Depth" and
        // Qualifier "ft" give "J1Depthft", which also collides with "j1DEPTHft".
        Dictionary<string, int> seenKeys = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        try
        {
            if (project == null)
            {
                project = AppContext.MainForm.CurrentProject;
            }
            // Both caches are cleared so OutputFile and a later InputFile resolve against the
            // current project and context.
            inputFile = null;
            outputFile = null;
            outputFileType = OutputFile();
            if (outputFileType == null)
            {
                return;
            }
            string key;
            // The function is obtained before Fns is cleared and then re-added on its own, so the
            // output file ends up with this single function, or with none if the call returned
            // null.
            FunctionType functionType = outputFileType.GetOrAddFunction(AppConstants.OpenMenuLabel, ErosionLabels.DefaultUnits(), Localizer2.GetLocalizedString("8554"));
            outputFileType.Fns.Clear();
            if (functionType != null)
            {
                outputFileType.Fns.Add(functionType);
                functionType.TSFile = outputFileType;
            }
            bool added = false;
            for (i = 0; i < sections.Count; i++)
            {
                if (!sections[i].CreateAfterRun)
                {
                    continue;
                }
                if (sections[i] is EntityDeriver)
                {
                    entityDeriver = (EntityDeriver)sections[i];
                    key = entityDeriver.EntityName + entityDeriver.OriginalLabel + entityDeriver.Qualifier;
                    if (seenKeys.ContainsKey(key))
                    {
                        messages.AppendLine(entityDeriver.EntityName + " " + GigaChart.FormatLabel(entityDeriver.OriginalLabel, entityDeriver.Qualifier) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("5038").ToLower());
                        continue;
                    }
                    // The stored index is not read again; only the presence of the key matters.
                    seenKeys.Add(key, i);
                }
                sections[i].AppendResults(messages);
                added = true;
            }
            // ImportData and the check date run only when at least one section appended results.
            if (added)
            {
                outputFileType.ImportData();
                outputFileType.LastCheckDate = DateTime.Now;
            }
        }
        catch (Exception ex)
        {
            // Exceptions become report text instead of propagating, which sets hasMessages.
            messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            // This block also runs after the early return above when no output file exists.
            if (messages.Length > 0)
            {
                hasMessages = true;
                System.IO.File.WriteAllText(project.TimeSeriesReportPath, messages.ToString());
            }
            else
            {
                // Failures while deleting a stale report are swallowed so they cannot fail the
                // run.
                try
                {
                    if (System.IO.File.Exists(project.TimeSeriesReportPath))
                    {
                        System.IO.File.Delete(project.TimeSeriesReportPath);
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Produces the text LoadFromLines reads back. The four built-ins write their own blocks. Each
    /// custom deriver then gets a "[Kind]" header, a CreateAfterRun line and, when it has an
    /// expression, its setting lines followed by an item header and list for its entity kind.
    /// </summary>
    public string BuildReport()
    {
        EntityDeriver entityDeriver;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        // The first template is a plain header, the second is a header with a suffix such as
        // "[Custom Links]", and the third is a key/value line such as "CreateAfterRun=True".
        string value = "[{0}]\r\n";
        string value2 = "[{0} {1}]\r\n";
        string value3 = "{0}{1}\r\n";
        pollutantLoading.WriteDefinition(stringBuilder);
        erosionIndex.WriteDefinition(stringBuilder);
        shearStress.WriteDefinition(stringBuilder);
        residenceTime.WriteDefinition(stringBuilder);
        for (int i = 4; i < sections.Count; i++)
        {
            if (!(sections[i] is EntityDeriver))
            {
                continue;
            }
            entityDeriver = (EntityDeriver)sections[i];
            string value4 = entityDeriver.DeriveKind.ToString();
            stringBuilder.AppendFormat(value, value4);
            stringBuilder.AppendFormat(value3, CreateAfterRunKey, entityDeriver.CreateAfterRun);
            // A custom deriver without an expression writes only its header and CreateAfterRun
            // line, so its items are not saved.
            if (entityDeriver.Expression != null)
            {
                // A multi-line expression becomes one Expression= line per line; ParseSettingLine
                // joins them back with CRLF. For example, "a\r\nb" is written as "Expression=a"
                // and "Expression=b".
                string[] array = entityDeriver.Expression.Split(new string[1] { "\r\n" }, StringSplitOptions.None);
                foreach (string text in array)
                {
                    stringBuilder.AppendFormat(value3, ExpressionKey, text);
                }
                stringBuilder.AppendFormat(value3, EntityTypeKey, entityDeriver.EntityKind.ToString());
                stringBuilder.AppendFormat(value3, DstFunctionKey, entityDeriver.OriginalLabel);
                stringBuilder.AppendFormat(value3, DstUnitsKey, entityDeriver.Qualifier);
                // Only the item list that matches EntityKind is written; items in the other two
                // lists are not saved.
                switch (entityDeriver.EntityKind)
                {
                    case EntityType.Nodes:
                        stringBuilder.AppendFormat(value2, value4, NodesSection);
                        entityDeriver.AppendItems(stringBuilder, entityDeriver.NodeItems);
                        stringBuilder.AppendLine();
                        break;
                    case EntityType.Links:
                        stringBuilder.AppendFormat(value2, value4, LinksSection);
                        entityDeriver.AppendItems(stringBuilder, entityDeriver.LinkItems);
                        stringBuilder.AppendLine();
                        break;
                    case EntityType.Subcatchments:
                        stringBuilder.AppendFormat(value2, value4, SubcatchmentsSection);
                        entityDeriver.AppendItems(stringBuilder, entityDeriver.SubcatchmentItems);
                        stringBuilder.AppendLine();
                        break;
                }
            }
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The project is assigned even when lines is null. State is reset and parsed only when both
    /// arguments are present. Empty lines are skipped, as are lines before any header or under an
    /// unrecognised header. Comma lists go to the Add* methods, and lines under a plain header go
    /// to ParseSettingLine.
    /// </summary>
    internal void LoadFromLines(ProjectFile projectFile, string[] lines)
    {
        DeriveBase section = null;
        EntityDeriver entityDeriver = null;
        SectionKind sectionKind = SectionKind.Invalid;
        project = projectFile;
        if (lines != null && projectFile != null)
        {
            Reset();
            section = null;
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i]))
                {
                    continue;
                }
                string text2 = lines[i];
                if (text2.StartsWith("[") && text2.EndsWith("]"))
                {
                    // For a custom item header such as "[Custom Nodes]", ParseHeader returns a
                    // null section, so the cases below attach those items to the most recent
                    // custom deriver.
                    ParseHeader(text2, out sectionKind, out section);
                    // Remembers the latest custom deriver created by a "[Custom]" header so that
                    // its following item header can reach it.
                    if (section != null && section is EntityDeriver)
                    {
                        entityDeriver = (EntityDeriver)section;
                    }
                    continue;
                }
                if (sectionKind == SectionKind.Invalid)
                {
                    continue;
                }
                switch (sectionKind)
                {
                    default:
                        continue;
                    case SectionKind.Subcatchments:
                        {
                            // Switches to the last custom deriver and builds its display label
                            // from OriginalLabel and Qualifier, which its setting lines above have
                            // already set.
                            if (section == null)
                            {
                                section = entityDeriver;
                                entityDeriver.Label = GigaChart.FormatLabel(entityDeriver.OriginalLabel, entityDeriver.Qualifier);
                            }
                            AddSubcatchments(section, text2);
                            continue;
                        }
                    case SectionKind.Nodes:
                        {
                            if (section == null)
                            {
                                section = entityDeriver;
                                entityDeriver.Label = GigaChart.FormatLabel(entityDeriver.OriginalLabel, entityDeriver.Qualifier);
                            }
                            AddNodes(section, text2);
                            continue;
                        }
                    case SectionKind.Links:
                        {
                            if (section == null)
                            {
                                section = entityDeriver;
                                entityDeriver.Label = GigaChart.FormatLabel(entityDeriver.OriginalLabel, entityDeriver.Qualifier);
                            }
                            // Residence time link lines use that section's own parser rather than
                            // plain comma lists.
                            if (section.DeriveKind == DeriveType.ResidenceTime)
                            {
                                residenceTime.ParseLinks(text2);
                            }
                            else
                            {
                                AddLinks(section, text2);
                            }
                            continue;
                        }
                    // Unknown marks a header without an item suffix, so its lines are settings.
                    case SectionKind.Unknown:
                        break;
                }
                ParseSettingLine(section, text2);
            }
        }
    }

    /// <summary>
    /// CreateAfterRun is handled for every kind. Built-in kinds pass other lines to their own
    /// ParseSetting. Custom derivers take Expression, DstFunction, DstUnits and EntityType lines,
    /// and other lines are ignored.
    /// </summary>
    private void ParseSettingLine(DeriveBase section, string line)
    {
        if (line.StartsWith(CreateAfterRunKey))
        {
            // The literal has the same length as CreateAfterRunKey.
            section.CreateAfterRun = AppHelpers.ToBoolOrFalse(line.Substring("CreateAfterRun=".Length));
            return;
        }
        switch (section.DeriveKind)
        {
            case DeriveType.PollutantLoading:
                pollutantLoading.ParseSetting(line);
                return;
            case DeriveType.ErosionIndex:
                erosionIndex.ParseSetting(line);
                return;
            case DeriveType.ShearStress:
                shearStress.ParseSetting(line);
                return;
            case DeriveType.ResidenceTime:
                residenceTime.ParseSetting(line);
                return;
            case DeriveType.Custom:
                break;
            default:
                return;
        }
        EntityDeriver obj = section as EntityDeriver;
        if (obj != null)
        {
            if (line.StartsWith(ExpressionKey))
            {
                line = line.Substring(ExpressionKey.Length);
                // Repeated Expression= lines build a multi-line expression joined with CRLF, the
                // inverse of BuildReport's split.
                if (obj.Expression == null)
                {
                    obj.Expression = line;
                }
                else
                {
                    obj.Expression = obj.Expression + "\r\n" + line;
                }
                return;
            }
            if (line.StartsWith(DstFunctionKey))
            {
                obj.OriginalLabel = line.Substring(DstFunctionKey.Length);
                return;
            }
            if (line.StartsWith(DstUnitsKey))
            {
                obj.Qualifier = line.Substring(DstUnitsKey.Length);
                return;
            }
            if (line.StartsWith(EntityTypeKey))
            {
                // Enum.Parse throws ArgumentException for a name that is not an EntityType member,
                // and nothing on this path catches it.
                obj.EntityKind = (EntityType)Enum.Parse(typeof(EntityType), line.Substring(EntityTypeKey.Length));
            }
        }
    }

    /// <summary>
    /// Splits a comma list with empty entries dropped, so "S1,,S2," gives two items. Entries are
    /// not trimmed, so " S2" keeps its space. A null section adds nothing.
    /// </summary>
    private void AddSubcatchments(DeriveBase section, string line)
    {
        char[] separator = new char[1] { ',' };
        if (section == null)
        {
            return;
        }
        string[] array = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        LocationEntry item;
        foreach (string value in array)
        {
            item = new LocationEntry(value, 3);
            section.SubcatchmentItems.Add(item);
        }
    }

    /// <summary>
    /// Same splitting rules as AddSubcatchments, adding to the node list.
    /// </summary>
    private void AddNodes(DeriveBase section, string line)
    {
        char[] separator = new char[1] { ',' };
        if (section == null)
        {
            return;
        }
        string[] array = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        LocationEntry item;
        foreach (string value in array)
        {
            item = new LocationEntry(value, 4);
            section.NodeItems.Add(item);
        }
    }

    /// <summary>
    /// Same splitting rules as AddSubcatchments, adding to the link list.
    /// </summary>
    private void AddLinks(DeriveBase section, string line)
    {
        char[] separator = new char[1] { ',' };
        if (section == null)
        {
            return;
        }
        string[] array = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        LocationEntry item;
        foreach (string value in array)
        {
            item = new LocationEntry(value, 8);
            section.LinkItems.Add(item);
        }
    }

    /// <summary>
    /// Strips the brackets and splits off the last word. "[ShearStress]" has no space, stays
    /// Unknown and resolves to the shear stress section. "[Custom Links]" becomes Links with a null
    /// section. "[Foo]" fails TryGetSection and becomes Invalid. "[ResidenceTime Links]" becomes
    /// Links with the residence time section.
    /// </summary>
    private void ParseHeader(string header, out SectionKind sectionKind, out DeriveBase section)
    {
        section = null;
        sectionKind = SectionKind.Unknown;
        header = header.Substring(1, header.Length - 2);
        int num = header.LastIndexOf(' ');
        if (num > 0)
        {
            string text = header.Substring(num + 1);
            header = header.Substring(0, num);
            if (text == "Subcatchments")
            {
                sectionKind = SectionKind.Subcatchments;
            }
            else if (text == "Nodes")
            {
                sectionKind = SectionKind.Nodes;
            }
            else if (text == "Links")
            {
                sectionKind = SectionKind.Links;
            }
            // This parse is outside a try, so an unrecognised name before a space, as in "[Foo
            // Nodes]", throws ArgumentException.
            if ((DeriveType)Enum.Parse(typeof(DeriveType), header) == DeriveType.Custom)
            {
                return;
            }
        }
        if (!TryGetSection(header, out section))
        {
            sectionKind = SectionKind.Invalid;
        }
    }

    /// <summary>
    /// Maps a derive kind name to its built-in instance. Each "Custom" name creates a new
    /// EntityDeriver and appends it to sections, so every "[Custom]" header starts a separate
    /// deriver. Names that fail to parse return false.
    /// </summary>
    private bool TryGetSection(string name, out DeriveBase section)
    {
        section = null;
        try
        {
            switch ((DeriveType)Enum.Parse(typeof(DeriveType), name))
            {
                case DeriveType.PollutantLoading:
                    section = pollutantLoading;
                    break;
                case DeriveType.ErosionIndex:
                    section = erosionIndex;
                    break;
                case DeriveType.ShearStress:
                    section = shearStress;
                    break;
                case DeriveType.ResidenceTime:
                    section = residenceTime;
                    break;
                case DeriveType.Custom:
                    section = new EntityDeriver(this);
                    sections.Add(section);
                    break;
            }
            return section != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Unknown means lines under the current header are settings, and Invalid means they are
    /// skipped until the next header.
    /// </summary>
    private enum SectionKind
    {
        Subcatchments = 0,
        Nodes = 1,
        Links = 2,
        Unknown = 3,
        Invalid = 4
    }
}
