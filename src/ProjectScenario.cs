/*
 * Extends ProjectItem with a model scenario: its ProjectFile and output path, a cached parsed
 * project, a description, references to UI labels, and a graph point type and tab colour that are
 * persisted in the registry. The path constructor creates the ProjectFile, reads the SWMM version,
 * compares the input with the main form's current input, and restores or assigns the tab colour
 * and point type. BuildFloatGrid finds this scenario's output among the main form's context list
 * and fills a node-by-time grid, together with TimeStamps and PointCount. LoadProject reparses the
 * input file only when it is newer than the cached load.
 */
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

public partial class ProjectScenario : ProjectItem {
    internal const string ScenarioSection = "Scenario";
    /// <summary>
    /// The constructor reads this same key through the literal "Scenario PT", so both must stay
    /// equal.
    /// </summary>
    private const string PointTypeKey = "Scenario PT";
    private bool isLocked;
    /// <summary>
    /// Filled by BuildFloatGrid. Slot 0 keeps its default value because column 0 of the grid holds
    /// each row's maximum rather than a time step.
    /// </summary>
    public DateTime[] TimeStamps;
    public int PointCount;
    private string description;
    internal bool isSameFile;
    /// <summary>
    /// This is null after the parameterless constructor, so ModelPath then returns an empty string
    /// and HasModelFile returns false.
    /// </summary>
    internal ProjectFile projectFile;
    internal double Offset;
    internal TBaseProject Project;
    private DateTime projectLoadTime;
    internal TOptions Options;
    internal NRichTextLabel DescriptionLabel;
    internal Label StatusLabel;
    internal Label PathLabel;
    internal Label CountLabel;
    internal Label TimeLabel;
    internal Label ValueLabel;
    internal NProgressBar ProgressBar;
    internal NExpander Expander;
    internal bool ShowHeader;
    internal bool ShowFooter;
    internal bool IsDirty;
    internal PointType GraphPointType;
    internal SwmmReportImporter reportImporter;
    private FunctionType functionKind;
    /// <summary>
    /// Maps a location ID to a position in FunctionKind.Locations; GetLocationValue depends on the
    /// two staying in step.
    /// </summary>
    internal Dictionary<string, int> LocationIndex;
    internal DateTime LastEditTime;
    internal double MissingValue;

    public string ModelPath 
    {
        get 
        {
            if (projectFile == null) 
            {
                return string.Empty;
            }
            return projectFile.OutputFilePath;
        }
    }

    public string InputPath 
    {
        get 
        {
            // Only a Value0 item returns its path. Any other kind returns this message text, which
            // then flows into LoadProject, BuildSummaryLine, IsSourceTracing and the copy
            // constructor.
            if (Kind == ReportSection.Value0) 
            {
                return FilePath;
            }
            return "Not SWMM5 project.";
        }
    }

    public bool IsLocked 
    {
        get 
        {
            return isLocked;
        }
        set 
        {
            isLocked = value;
        }
    }

    internal string Description 
    {
        get 
        {
            return description;
        }
        set 
        {
            description = CaptionTextBox.StripNoteTokens(value);
        }
    }

    internal TProject AsProject 
    {
        get 
        {
            return Project as TProject;
        }
    }

    internal TProject2 AsEpanetProject 
    {
        get 
        {
            return Project as TProject2;
        }
    }

    internal bool HasModelFile 
    {
        get 
        {
            if (projectFile == null) 
            {
                return false;
            }
            return File.Exists(projectFile.OutputFilePath);
        }
    }

    public FunctionType FunctionKind 
    {
        get 
        {
            return functionKind;
        }
        internal set 
        {
            functionKind = value;
        }
    }

    internal string BuildSummaryLine 
    {
        get 
        {
            // ValidateNewName rejects commas, so the display name cannot add a field. For example:
            // "C:\m\a.inp",True,False,Base.
            return "\"" + InputPath + "\"," + ShowHeader.ToString() + "," + ShowFooter.ToString() + "," + DisplayName;
        }
    }

    /// <summary>
    /// The base receives null, so Kind becomes Value5 and TabColor becomes the first default
    /// colour.
    /// </summary>
    internal ProjectScenario() : base(null) 
    {
    }

    /// <summary>
    /// The base is built from source.InputPath. For a source whose kind is not Value0, that is the
    /// message text, whose extension "." makes the copy's kind Value5.
    /// </summary>
    public ProjectScenario(ProjectScenario source) : base(source.InputPath) 
    {
        (projectFile, ShowHeader, ShowFooter) = (source.projectFile, source.ShowHeader, source.ShowFooter);
        // This runs after the base constructor. If the source never set a name, its DisplayName
        // getter returns its BaseName.
        DisplayName = source.DisplayName;
    }

    internal ProjectScenario(string path, bool readTitle) : base(path) 
    {
        MissingValue = -999;
        projectFile = new ProjectFile(path, false);
        projectFile.TryReadSwmmVersion();
        FormMain formMain = AppContext.MainForm;
        if (formMain.gclass1_0 != null) 
        {
            // True when this input path equals the main form's current input path, ignoring case
            // and surrounding whitespace; it stays false when gclass1_0 is null.
            isSameFile = AppHelpers.EqualsIgnoreCaseTrimmed(InputPath, formMain.gclass1_0.InputFilePath);
        }
        if (readTitle) 
        {
            Description = ProjectInputReader.ReadTitleLines(path, 1);
        }
        // The stored value is a decimal ARGB integer. When it is absent or unparsable, the next
        // palette colour is used and written back, so the scenario gets the same colour next time.
        string value = AppHelpers.ReadRegistryString("Profile", "Scenario", BaseName, "");
        bool val = false;
        if (!string.IsNullOrEmpty(value)) 
        {
            try 
            {
                TabColor = Color.FromArgb(Convert.ToInt32(value));
                val = true;
            }
            catch 
            {
            }
        }
        if (!val) 
        {
            TabColor = AppHelpers.NextPaletteColor();
            value = TabColor.ToArgb().ToString();
            AppHelpers.WriteRegistryString("Profile", "Scenario", BaseName, value);
        }
        GraphPointType = PointType.DotSolid;
        // Missing or unknown point type names leave DotSolid.
        value = AppHelpers.ReadRegistryString("Graph", "Scenario PT", BaseName, "");
        if (!string.IsNullOrEmpty(value)) 
        {
            try 
            {
                GraphPointType = (PointType)Enum.Parse(typeof(PointType), value);
            }
            catch 
            {
                GraphPointType = PointType.DotSolid;
            }
        }
    }

    public void SetGraphPointType(PointType pointType) 
    {
        GraphPointType = pointType;
        string value = GraphPointType.ToString();
        AppHelpers.WriteRegistryString("Graph", PointTypeKey, BaseName, value);
    }

    internal void SetDescriptionFirstLine(string text) 
    {
        if (string.IsNullOrEmpty(text)) 
        {
            return;
        }
        // Keeps only the text before the first CRLF. For example, "Main run\r\nsecond" becomes
        // "Main run". A lone "\n" does not split the text.
        text = text.Trim();
        int lineEnd = text.IndexOf("\r\n");
        if (lineEnd > 0) 
        {
            text = text.Substring(0, lineEnd);
        }
        Description = text;
    }

    /// <summary>
    /// Returns the value at the given time index, rounded to two decimals (3.14159 becomes 3.14).
    /// It returns 0 when there is no function or index map, the ID is unknown, or the index is out
    /// of range.
    /// </summary>
    internal double GetLocationValue(int index, string locationId) 
    {
        if (FunctionKind == null || LocationIndex == null) 
        {
            return 0d;
        }
        double result = 0d;
        if (LocationIndex.ContainsKey(locationId)) 
        {
            int position;
            LocationIndex.TryGetValue(locationId, out position);
            TimeSeriesType series = FunctionKind.Locations[position];
            if (index >= 0 && index < series.Value.Length) 
            {
                result = Math.Round((double)series.Value[index], 2);
            }
        }
        return result;
    }

    /// <summary>
    /// Matches ModelPath against each context file path, ignoring case and surrounding whitespace.
    /// When nothing matches, it sets index to -1 and returns null.
    /// </summary>
    private FileType FindOutputFile(FormMain formMain, ref int index) 
    {
        for (int i = 0; i < formMain.GetContext().list_0.Count; i++) 
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(ModelPath, formMain.GetContext().list_0[i].FilePath)) 
            {
                index = i;
                return formMain.GetContext().list_0[i];
            }
        }
        index = -1;
        return null;
    }

    /// <summary>
    /// Rows follow renderer.Nodes in order. Column 0 holds the row's maximum, and columns 1 onward
    /// hold the value at each time step. The method returns null with success false when the
    /// renderer, the nodes, the output file, the function or a loaded series is missing, or when
    /// any node has no series. Exceptions are written to the console and also give null.
    /// </summary>
    public float[,] BuildFloatGrid(FormMain formMain, ProfileRenderer renderer, out bool success) 
    {
        success = false;
        int fileIndex = -1;
        try 
        {
            if (renderer == null) 
            {
                return null;
            }
            List<NodeElevationData> nodes = renderer.Nodes;
            if (nodes == null || nodes.Count == 0) 
            {
                return null;
            }
            FileType fileType = FindOutputFile(formMain, ref fileIndex);
            TimeStamps = null;
            if (fileType == null) 
            {
                return null;
            }
            PointCount = fileType.NumPoints;
            FunctionType function = new FunctionType();
            if (!fileType.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText, out function)) 
            {
                return null;
            }
            if (function.Locations.Count == 0) 
            {
                return null;
            }
            TimeSeriesType series = function.Locations[0];
            // The first series must be loadable before the grid is sized.
            if (!series.IsLoaded && (!series.EnsureLoaded() || !series.IsLoaded)) 
            {
                return null;
            }
            float[,] grid = new float[nodes.Count, PointCount + 1];
            TimeStamps = new DateTime[PointCount + 1];
            // Holds node IDs not yet matched to a series; for a duplicate node ID only the first
            // index is added.
            Dictionary<string, int> pending = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < nodes.Count; i++) 
            {
                if (!pending.ContainsKey(nodes[i].string_0)) 
                {
                    pending.Add(nodes[i].string_0, i);
                }
            }
            for (int i = 0; i < function.Locations.Count; i++) 
            {
                series = function.Locations[i];
                string id = series.ID;
                // The series ID is cut at its first space, so "J12 depth" matches node "J12". An
                // ID that starts with a space is kept whole.
                int space = id.IndexOf(' ');
                if (space > 0) 
                {
                    id = id.Substring(0, space);
                }
                if (!pending.ContainsKey(id)) 
                {
                    continue;
                }
                int row = -1;
                for (int j = 0; j < nodes.Count; j++) 
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(id, nodes[j].string_0)) 
                    {
                        row = j;
                        break;
                    }
                }
                if (row < 0) 
                {
                    continue;
                }
                // Removing the ID makes any later series with the same ID skip at the ContainsKey
                // test, so the first series wins.
                pending.Remove(id);
                if (!series.IsLoaded) 
                {
                    series.EnsureLoaded();
                }
                if (!series.IsLoaded) 
                {
                    return null;
                }
                // -10000 is the starting maximum. Values 1.2, 3.4 and 2.0 give column 0 = 3.4; if
                // every value is below -10000, column 0 stays -10000.
                grid[row, 0] = -10000f;
                for (int k = 0; k < series.Value.Length; k++) 
                {
                    // Each matched series overwrites TimeStamps, so the last matched series' times
                    // remain. A series longer than PointCount throws here, which the catch turns
                    // into null.
                    TimeStamps[k + 1] = series.Time[k];
                    grid[row, k + 1] = series.Value[k];
                    if (grid[row, k + 1] > grid[row, 0]) 
                    {
                        grid[row, 0] = grid[row, k + 1];
                    }
                }
            }
            // Any unmatched node makes the whole result null, even though the grid is already
            // filled.
            if (pending.Count > 0) 
            {
                return null;
            }
            success = true;
            return grid;
        }
        catch (Exception ex) 
        {
            Console.Write(ex.ToString());
        }
        return null;
    }

    internal TBaseProject LoadProject(StringBuilder log) 
    {
        TBaseProject result = Project;
        // The cached project is discarded when the input file was written after the last load.
        if (result != null && projectLoadTime < File.GetLastWriteTime(InputPath)) 
        {
            result = null;
        }
        if (result == null) 
        {
            InpReaderBase reader = TBaseProject.CreateInputReader();
            reader.LoadFile(InputPath, log);
            Project = reader.inputProject;
            result = Project;
            // The load time is recorded so the next call can detect later edits. A parsed SWMM
            // project then receives the version read from the ProjectFile.
            projectLoadTime = File.GetLastWriteTime(InputPath);
            TProject swmmProject = result as TProject;
            if (swmmProject != null && projectFile != null) 
            {
                swmmProject.SetSWMMVersion(projectFile.swmmVersion);
            }
        }
        return result;
    }

    internal void RefreshModel(bool reread) 
    {
        FormMain formMain = AppContext.MainForm;
        // Each engine either rereads its version from the file or copies the version from
        // gclass1_0.
        if (formMain.IsEpanetEngine()) 
        {
            if (reread) 
            {
                projectFile.ReadEpanetVersion();
                return;
            }
            projectFile.epanetVersion = formMain.gclass1_0.epanetVersion;
            return;
        }
        if (reread) 
        {
            projectFile.TryReadSwmmVersion();
            return;
        }
        projectFile.swmmVersion = formMain.gclass1_0.swmmVersion;
    }

    internal bool TryRenameScenario(string newName) 
    {
        if (!ValidateNewName(ref newName)) 
        {
            return false;
        }
        FormMain formMain = AppContext.MainForm;
        // The main form is given the old DisplayName before it is replaced, so it can locate the
        // item by input path and old name.
        formMain.RenameScenarioItem(projectFile.InputFilePath, DisplayName, newName);
        DisplayName = newName;
        // Linked scenarios are refreshed only after DisplayName holds the new name.
        formMain.gclass1_0.RefreshLinkedScenarios();
        return true;
    }

    private bool ValidateNewName(ref string newName) 
    {
        // The name is trimmed through ref, so the caller also receives the trimmed text. Empty or
        // unchanged names fail without a message.
        newName = newName?.Trim();
        if (string.IsNullOrEmpty(newName) || DisplayName == newName) 
        {
            return false;
        }
        // A comma would add a field to BuildSummaryLine, so it is refused and message 9823 is
        // shown.
        if (newName.IndexOf(',') >= 0) 
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9823"), MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    internal bool IsSourceTracing() 
    {
        // "Base, Source Tracing, N1" splits into three parts, and the second-to-last one, trimmed,
        // equals "Source Tracing", so the result is true. Names with fewer than three parts give
        // false.
        string[] parts = Path.GetFileNameWithoutExtension(InputPath)?.Split(new char[] { ',' });
        if (parts != null && parts.Length > 2) 
        {
            return parts[parts.Length - 2]?.Trim() == "Source Tracing";
        }
        return false;
    }
}
