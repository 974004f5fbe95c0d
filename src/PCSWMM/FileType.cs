/*
 * Holds one time-series source file and turns it into a list of functions, each a category, type
 * and units triple that owns TimeSeriesType locations. Setting FilePath records the name and write
 * time and detects the format from the extension and the first lines, and LoadContents then
 * dispatches on that format to a reader that fills Fns. Text tables, station rainfall lines,
 * fixed-width and flagged NCDC records and the header of binary model output are parsed here,
 * while other formats are handed to store, importer and dialog classes. Detection must run before
 * loading, because IsDatFile also sets Interval and TimeOffset, which the NCDC readers use to
 * place zero points and spread accumulated totals. Parse problems go through ResetErrors,
 * AddErrors and ShowErrors, and further methods handle selection keys, write-protection checks,
 * save dialogs and rainfall export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

using TatukGIS.NDK;

namespace PCSWMM
{
    [Serializable]
    public class FileType
    {
        /// <summary>
        /// Upper bound used three ways: AddErrors stores messages only while the error count is
        /// below it, LoadFromInputFile divides the series count by it to get about this many
        /// progress updates, and LoadFromTSD converts sequentially only tables with at most this
        /// many columns.
        /// </summary>
        private const int MaxErr = 100;
        /// <summary>
        /// Expected number of subcatchment variables ahead of pollutants in binary output: SUBVARS1
        /// when the header version is below 51000, SUBVARS2 from 51000 on. LoadSwmmOutput rejects a
        /// file whose counts disagree, and GetSubcatchVariables returns name lists of exactly these
        /// lengths.
        /// </summary>
        internal const int SUBVARS1 = 6;
        internal const int SUBVARS2 = 8;
        /// <summary>
        /// Node and link variable counts checked the same way in LoadSwmmOutput; GetNodeVariables
        /// returns six names and GetLinkVariables five to match.
        /// </summary>
        internal const int NODEVARS = 6;
        internal const int LINKVARS = 5;
        /// <summary>
        /// Width in bytes of one Int32 word of the binary output; LoadSwmmOutput multiplies a word
        /// count by it to seek past the property block.
        /// </summary>
        internal const int RECORDSIZE = 4;

        public static readonly string[] SupportExt = { ".tsb", ".tsf", ".tsl", ".mdb" };

        //////////
        #region Fields
        //////////
        private string _path;
        /// <summary>
        /// Display name; the FilePath setter replaces it with the file name part of the path, and
        /// the constructor may replace it again with a localized label for the project's ARM file.
        /// </summary>
        private string _name;
        /// <summary>
        /// Last write time of the file, taken when FilePath is set to a path that exists.
        /// </summary>
        private DateTime _fileDate;
        /// <summary>
        /// Detected format, recomputed on every FilePath assignment through GetFormat;
        /// LoadContents, ReadOnly, IsOutput, CanBeLoaded and CheckWritable all branch on it.
        /// </summary>
        private FileFormat _format;

        /// <summary>
        /// Written by IsDatFile with the same number of seconds as Interval whenever a rainfall
        /// text layout is recognised.
        /// </summary>
        internal int TimeOffset;
        /// <summary>
        /// Written only by IsDatFile during format detection; the NCDC loaders read it to place
        /// closing zero points one step after rain and to split accumulated totals, so a loader run
        /// without a matching detection works with whatever the last detection left here.
        /// </summary>
        private int Interval;		//time interval in seconds
        /// <summary>
        /// Error state shared by ResetErrors, AddErrors and ShowErrors: hasError marks that
        /// anything was reported, TotalError counts every report, and ErrList keeps only the
        /// messages added while the count was below MaxErr.
        /// </summary>
        private bool hasError;
        private List<string> ErrList;
        private int TotalError;
        /// <summary>
        /// Flag state set by SetCondition from the first flag of each NCDC value; LoadNcdcSeries
        /// treats Option2 and Option3 as missing values.
        /// </summary>
        private RoleKind Condition;

        /// <summary>
        /// Filled by LoadNcdcSeries from the record prefix when it is still empty.
        /// </summary>
        public string Description;

        /// <summary>
        /// Set by MarkChanged and by RemoveFunction.
        /// </summary>
        public bool HasChanged;

        /// <summary>
        /// Functions of this file. AddFunction rejects, and the GetOrAdd methods reuse, a function
        /// whose category, type and units already exist, while AddFunctionGroup and the readers
        /// that build functions directly append without that check.
        /// </summary>
        public List<FunctionType> Fns;
        /// <summary>
        /// Times of the file; IsLoaded and PeriodCount read its length, and LoadSwmmOutput sets it
        /// to null before rebuilding the functions.
        /// </summary>
        public DateTime[] TimeArray;
        /// <summary>
        /// Cleared together with TimeArray by LoadSwmmOutput.
        /// </summary>
        public double[] TimeOA;

        /// <summary>
        /// Last write time of the database file, recorded after a successful realtime database
        /// load.
        /// </summary>
        public DateTime LastLoad;
        /// <summary>
        /// Set by LoadContents for the binary store formats from the mergeData argument and by
        /// ApplyScenarioName; a FileScenario file with this set counts as read-only.
        /// </summary>
        public bool IsScenario;

        /// <summary>
        /// Display name with a leading space, exactly as ApplyScenarioName appends it to every
        /// location ID.
        /// </summary>
        public string ScenarioName;

        /// <summary>
        /// Period count read from the trailer of binary output by LoadSwmmOutput.
        /// </summary>
        private int m_NumPoints;
        /// <summary>
        /// Sorted location ID lists built by LoadObjectNames and handed out by GetObjectNames; they
        /// stay null until LoadObjectNames has run.
        /// </summary>
        internal List<string> subNames;
        internal List<string> nodeNames;
        internal List<string> linkNames;
        /// <summary>
        /// Set from the same last write time as FileDate when FilePath points to an existing file.
        /// </summary>
        public DateTime LastCheckDate;
        public DateTime ForecastDate;
        public PCSWMM.Timeseries.TimeseriesLink TSL;

        /// <summary>
        /// NonSerialized keeps this field and MapLayer out of binary serialization of the class, so
        /// after deserialization MapLayer is null and AuditFile creates and loads its audit data
        /// again on first use.
        /// </summary>
        [NonSerialized]
        private LocationFile auditFile;
        [NonSerialized]
        internal TGIS_LayerVector MapLayer;

        /// <summary>The map layer of the file, see MapLayer.</summary>
        internal TGIS_LayerVector tgis_LayerVector_0
        {
            get { return MapLayer; }
            set { MapLayer = value; }
        }
        #endregion

        //////////
        #region Properties
        //////////
        public int NumPoints
        {
            get
            {
                return m_NumPoints;
            }
            internal set
            {
                m_NumPoints = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Assigning a value sets the name from the path, copies the write time of an existing file
        /// into FileDate and LastCheckDate, and then reruns format detection; a null or blank path
        /// skips the name and date steps but still resets the format, which GetFormat returns as
        /// FileUnknown. Exceptions are stored in the error list through OnProcessError instead of
        /// being thrown to the caller.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _path;
            }
            set
            {
                try
                {
                    _path = value;

                    if (!string.IsNullOrWhiteSpace(_path))
                    {
                        _name = Path.GetFileName(_path);

                        if (File.Exists(_path))
                        {
                            FileInfo info = new FileInfo(_path);
                            _fileDate = info.LastWriteTime;

                            LastCheckDate = info.LastWriteTime;
                        }
                    }
                    // Detection has to follow the assignment of _path, because GetFormat and the
                    // sniffing helpers read _path and FilePath.
                    _format = GetFormat();
                }
                catch (Exception ex) { OnProcessError(ex); }
            }
        }

        /// <summary>
        /// Returns false, showing an error when showMessage is set, if the file is tied to the open
        /// project or map. The checks run in a fixed order and the first match decides the message:
        /// project output, extra layer or ARM layer path; a map layer named "2D cells" while online
        /// 2D cell mapping is on under the SWMM engine; a known model layer or a layer being
        /// edited; or the radar manager's KML file.
        /// </summary>
        internal bool IsEditAllowed(bool showMessage)
        {
            FormMain formMain = AppContext.MainForm;
            ProjectFile project = formMain == null ? null : formMain.State;

            // Without a main form there is no project or map to protect, so editing is allowed.
            if (formMain == null) { return true; }

            //
            //file opened as simulation file
            //
            if (project != null && !string.IsNullOrEmpty(FilePath))
            {
                // All three project paths are compared through AppHelpers.EqualsIgnoreCaseTrimmed
                // or the project's own test; a file with no path skips this block.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(FilePath, project.OutputFilePath) || AppHelpers.EqualsIgnoreCaseTrimmed(FilePath, project.ExtraLayerPath) || project.IsArmLayerPath(FilePath))
                {
                    if (showMessage)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3627"), MessageBoxIcon.Error);
                    }

                    return false;
                }
            }

            if (formMain.IsSwmmEngine() && formMain.Project.IsCreateMapping4Online2Dcell && MapLayer != null && MapLayer.Name == "2D cells")
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3627"), MessageBoxIcon.Error);
                }

                return false;
            }

            // The layer test only applies under the SWMM or EPANET engine, and only when the file
            // has a map layer.
            if (MapLayer != null)
            {
                if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
                {
                    if (formMain.IsKnownLayerName(MapLayer.Name) || formMain.Map_Explorer.IsLayerBeingEditing(MapLayer))
                    {
                        if (showMessage)
                        {
                            string msg = Localizer2.GetLocalizedString("8222");

                            // Under EPANET the message text is passed through
                            // ModelConstants.ToLegacyTitle before it is shown.
                            if (formMain.IsEpanetEngine())
                            {
                                msg = ModelConstants.ToLegacyTitle(msg, false);
                            }

                            FormMessage.ShowTextWithIcon(msg, MessageBoxIcon.Error);
                        }

                        return false;
                    }
                }
            }

            // The radar check needs a radar manager with a shape file and a KML name before the
            // path is compared.
            if (formMain.RadarManager != null && formMain.RadarManager.HasShapeFile() && formMain.RadarManager.KmlFileName != null && AppHelpers.EqualsIgnoreCaseTrimmed(FilePath, formMain.RadarManager.KmlFileName))
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5195"), MessageBoxIcon.Error);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks only at the first location of each function: the file counts as non-empty as soon
        /// as one such location has a time array and at least one value. Null Fns, functions
        /// without locations and series with empty values all count as empty.
        /// </summary>
        internal bool IsEmpty()
        {
            if (Fns != null)
            {
                for (int i = 0; i < Fns.Count; i++)
                {
                    if (Fns[i].Locations != null && Fns[i].Locations.Count > 0)
                    {
                        TimeSeriesType tt = Fns[i].Locations[0];
                        if (tt != null && tt.Time != null && tt.Value != null && tt.Value.Length > 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A non-null regex takes precedence and may match anywhere in Name; without one, Name is
        /// compared with the filter through AppHelpers.EqualsIgnoreCaseTrimmed.
        /// </summary>
        internal bool MatchesName(Regex regex, string stringFilter)
        {
            if (regex != null)
            {
                return regex.Match(Name).Success;
            }

            return AppHelpers.EqualsIgnoreCaseTrimmed(Name, stringFilter);
        }

        public DateTime FileDate
        {
            get
            {
                return _fileDate;
            }
            set
            {
                _fileDate = value;
            }
        }

        public FileFormat Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }

        /// <summary>Only model results are drawn as result sets on the profile; other files are hidden there.</summary>
        public bool IsHidden
        {
            get { return !IsOutput; }
        }

        /// <summary>True once the file's times are read.</summary>
        public bool IsLoaded
        {
            get { return TimeArray != null && TimeArray.Length > 0; }
        }

        /// <summary>The number of reporting periods, one per time of the file.</summary>
        public int PeriodCount
        {
            get { return TimeArray == null ? 0 : TimeArray.Length; }
        }

        /// <summary>
        /// Only SWMM5 and EPANET results count as model output; IsHidden, ReadOnly,
        /// SupportScenario, CanOpenForRead and IsReadOnlyFile build on this test.
        /// </summary>
        public bool IsOutput
        {
            get
            {
                return (_format == FileFormat.FileSWMM5 || _format == FileFormat.FileEPANET);
            }
        }

        /// <summary>
        /// Model output, scenario and ARM files support scenarios; every other format does not.
        /// </summary>
        public bool SupportScenario
        {
            get
            {
                return (IsOutput || Format == FileFormat.FileScenario || Format == FileFormat.FileRainfallRunoffModel);
            }
        }

        /// <summary>
        /// Model output, ARM files and loaded scenarios are read-only whatever the project; any
        /// other format is read-only only when IsReadOnlyFile finds it tied to the current project.
        /// The fallback reads AppContext.MainForm.State, so it needs a main form.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (_format == FileFormat.FileRainfallRunoffModel || _format == FileFormat.FileSWMM5 || (_format == FileFormat.FileScenario && IsScenario) || _format == FileFormat.FileEPANET)
                {
                    return true;
                }
                return IsReadOnlyFile(AppContext.MainForm.State);
            }
        }

        /// <summary>
        /// The two Access database kinds that GetFormat tells apart by the isActiveDB result and
        /// that LoadContents reads through AccessDatabase.LoadTimeSeries.
        /// </summary>
        public bool IsRealtimeDB
        {
            get
            {
                return (_format == FileFormat.FileWaterdataWebCloud || _format == FileFormat.FileRiversData);
            }
        }

        /// <summary>
        /// Created, loaded and cached on first access; because the backing field is not serialized,
        /// the first access after deserialization builds it again.
        /// </summary>
        internal LocationFile AuditFile
        {
            get
            {
                if (auditFile == null)
                {
                    auditFile = new LocationFile(this);

                    auditFile.Load();
                }
                return auditFile;
            }
        }

        /// <summary>
        /// UpdateEpanetQuality does nothing while this is null.
        /// </summary>
        internal FileProlog Prolog { get; set; }

        /// <summary>
        /// Set to true by CheckWaterAge when the last pollutant of a binary output file is a water
        /// age or residence time entry; this class has no code that sets it back to false.
        /// </summary>
        internal bool HasWaterAge { get; private set; }
        #endregion

        //////////
        #region Constructors
        //////////
        protected FileType(string path)
        {
            // The lists are created before FilePath is assigned so that OnProcessError can record
            // failures from the setter. A non-empty path goes through the setter, which sets the
            // name, date and format that the ARM test below reads; a null or empty path leaves the
            // format at FileUnknown.
            ErrList = new List<string>();
            Fns = new List<FunctionType>();

            IsScenario = false;
            _format = FileFormat.FileUnknown;

            if (!string.IsNullOrEmpty(path))
            {
                FilePath = path;
            }

            ProjectFile project = AppContext.MainForm?.State;

            // Only the ARM file that is the project's own ArmFilePath gets the localized display
            // name in place of its file name.
            if (Format == FileFormat.FileRainfallRunoffModel && project != null && FilePath == project.ArmFilePath)
            {
                Name = Localizer2.GetLocalizedString("9763");
            }
        }

        /// <summary>A file of this path, see Create.</summary>
        public static FileType FromPath(string path)
        {
            return Create(path);
        }

        /// <summary>
        /// Paths ending in ".xml" in any case produce a ReadingsXmlFile; every other path,
        /// including null, produces a plain FileType.
        /// </summary>
        public static FileType Create(string path = null)
        {
            if (path != null && path.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                return new ReadingsXmlFile(path);
            }
            else
            {
                return new FileType(path);
            }
        }
        #endregion

        #region Save and Export
        /// <summary>
        /// Returns true only when the user confirms, with path set to the chosen name and index to
        /// the dialog's 1-based filter index; otherwise path is null and index -1. For an existing
        /// .out file asked for binary output only the binary filter is offered and outputFile is
        /// true; otherwise outputFile mirrors IsReadOnlyFile. Exceptions show an error dialog and
        /// return false.
        /// </summary>
        internal bool ShowSaveDialog(bool binaryOutput, out string path, out bool outputFile, out int index)
        {
            SaveFileDialog save = null;
            outputFile = false;
            path = null;
            index = -1;

            try
            {
                save = new SaveFileDialog();
                FormMain formMain = AppContext.MainForm;

                if (binaryOutput && AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(FilePath), ".out") && File.Exists(FilePath))
                {
                    outputFile = true; // .out file can only be saved as binary data file

                    save.Filter = Localizer2.GetLocalizedString("5212");
                }
                else
                {
                    outputFile = IsReadOnlyFile(formMain.State);

                    string ext = Path.GetExtension(FilePath);

                    // A locked .arm file asked for binary output gets a filter built from its own
                    // name and extension, e.g. "Run (*.arm)|*.arm" for a file named "Run".
                    if (binaryOutput && outputFile && AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".arm"))
                    {
                        save.Filter = Name + " (*" + ext + ")|*" + ext;
                    }
                    else
                    {
                        // Every other case uses the graph's currentGraphTitle as the filter
                        // string.
                        save.Filter = formMain.Graph.currentGraphTitle;
                    }
                }

                save.AddExtension = true;
                // Existing files are not confirmed by the dialog; VerifyImportData looks at an
                // existing target itself when filter index 2 is chosen.
                save.OverwritePrompt = false;
                // Default folder from the map control; it is replaced below by the file's own
                // folder when the file has a path that is not a .tmp file.
                save.InitialDirectory = formMain.GetMapControl().GetFolderPath(25);

                if (string.IsNullOrEmpty(FilePath))
                {
                    save.FileName = Path.GetFileNameWithoutExtension(Name);
                }
                else
                {
                    try
                    {
                        // For a .tmp path the folder stays at the default and the display name is
                        // offered instead of the temporary file name.
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(FilePath), ".tmp"))
                        {
                            save.InitialDirectory = Path.GetDirectoryName(FilePath);
                            save.FileName = Path.GetFileNameWithoutExtension(FilePath);
                        }
                        else
                        {
                            save.FileName = Path.GetFileNameWithoutExtension(Name);
                        }
                    }
                    catch { }
                }

                if (save.ShowDialog() == DialogResult.OK)
                {
                    path = save.FileName;
                    index = save.FilterIndex;

                    // Disposing here and clearing the reference keeps the finally block from
                    // disposing the dialog a second time.
                    save.Dispose();
                    save = null;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);

                return false;
            }
            finally
            {
                if (save != null)
                {
                    save.Dispose();
                    save = null;
                }
            }
        }

        /// <summary>
        /// Tests run in the order ARM, SWMM5, EPANET, then ReadOnly, each returning false with its
        /// own message when showInfo is set. The EPANET message is the SWMM5 message with the text
        /// "SWMM5" replaced by "EPANET2".
        /// </summary>
        public bool CheckWritable(bool showInfo)
        {
            if (Format == FileFormat.FileRainfallRunoffModel)
            {
                if (showInfo)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6321"), MessageBoxIcon.Error);
                }
                return false;
            }
            if (Format == FileFormat.FileSWMM5)
            {
                if (showInfo)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6322"), MessageBoxIcon.Error);
                }
                return false;
            }
            if (Format == FileFormat.FileEPANET)
            {
                string err = Localizer2.GetLocalizedString("6322");
                err = err.Replace("SWMM5", "EPANET2");
                if (showInfo)
                {
                    FormMessage.ShowTextWithIcon(err, MessageBoxIcon.Error);
                }
                return false;
            }

            if (ReadOnly)
            {
                if (showInfo)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8457"), Name), MessageBoxIcon.Error);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Silent form of CheckWritable that throws instead of showing a message, for callers about
        /// to change the series.
        /// </summary>
        internal void EnsureWritable()
        {
            if (!CheckWritable(false))
            {
                throw new Exception("Time series is read-only: " + Name);
            }
        }

        /// <summary>
        /// False for an empty path or a missing file. An .mdb file loads only as a realtime or
        /// water data database and not when it is the radar manager's KML file; any other extension
        /// is refused for the unknown, generic database, DSS, Excel, TSL, XML and DSC formats.
        /// Reads AppContext.MainForm.RadarManager, so it needs a main form.
        /// </summary>
        internal bool CanBeLoaded()
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (!File.Exists(path))
            {
                return false;
            }

            string ext = Path.GetExtension(path);

            RadarDataManager radar = AppContext.MainForm.RadarManager;

            if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".mdb"))
            {
                if (!IsRealtimeDB && Format != FileFormat.FileWaterdata)
                {
                    return false;
                }

                if (radar.HasShapeFile() && AppHelpers.EqualsIgnoreCaseTrimmed(path, radar.KmlFileName))
                {
                    return false;
                }
            }
            else
            {
                if (Format == FileFormat.FileUnknown ||
                    Format == FileFormat.FileDataBase ||
                    Format == FileFormat.FileDssData ||
                    Format == FileFormat.FileEXCEL ||
                    Format == FileFormat.FileTSL ||
                    Format == FileFormat.FileXML)
                {
                    return false;
                }
                if (Format == FileFormat.FileDscData)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Add and Remove Function
        /// <summary>
        /// flag the file as changed
        /// </summary>
        internal void MarkChanged()
        {
            // Only the first change calls GetTreeNodeForFile on the graph; while HasChanged stays
            // true, later calls do nothing.
            if (!HasChanged)
            {
                HasChanged = true;
                AppContext.MainForm.Graph.GetTreeNodeForFile(this);
            }
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Function
        /// <summary>
        /// Return total number of time series under this file
        /// </summary>
        /// <returns></returns>
        public int CountLocations()
        {
            // Adds up location counts over all functions, skipping any function whose location
            // list is null.
            FunctionType fn;
            int total = 0;

            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.Locations != null)
                {
                    total += fn.Locations.Count;
                }
            }

            return total;
        }

        /// <summary>
        /// Throws for a null function and for a function whose category, type and units already
        /// exist here; otherwise points its TSFile at this file and appends it. AppendLinkToTSL
        /// relies on this to move a function object from one file to another.
        /// </summary>
        public void AddFunction(FunctionType functionType)
        {
            if (functionType == null)
            {
                throw new Exception(Localizer2.GetLocalizedString("6317"));
            }

            if (ContainsFunction(functionType.Category, functionType.Type, functionType.DataUnits))
            {
                throw new Exception(Localizer2.GetLocalizedString("6318"));
            }

            functionType.TSFile = this;
            Fns.Add(functionType);
        }

        /// <summary>
        /// Returns the first function whose type matches, ignoring category and units; on false
        /// functionType is null.
        /// </summary>
        public bool FindFunction(string type, out FunctionType functionType)
        {
            functionType = null;

            FunctionType fn;
            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.TypeIs(type))
                {
                    functionType = fn;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// query a function by its type and unit
        /// </summary>
        /// <param name="category"></param>
        /// <param name="type">function type, optionally followed by " (unit)"</param>
        /// <param name="functionType"></param>
        /// <returns></returns>
        public bool TryFindFunction(string category, string type, out FunctionType functionType)
        {
            //
            //check if type contains unit info
            //
            if (type != null)
            {
                // Example: "Depth (ft)" splits into type "Depth" and unit "ft", which are searched
                // together with the category by TryGetFunction. Text with " (" but no closing
                // parenthesis falls through to the searches below using the part after " (" as the
                // type.
                int index = type.IndexOf(" (");
                if (index > 0)
                {
                    string type2 = type.Substring(0, index);
                    type = type.Substring(index + 2);
                    index = type.IndexOf(')');
                    if (index > 0)
                    {
                        type = type.Substring(0, index);
                        return TryGetFunction(category, type2, type, out functionType);
                    }
                }
            }

            // Without a unit the match is on category and type; if that fails and
            // LocalizedTerm.Translate gives a different text for the type, the search is repeated
            // with that text.
            functionType = FindFunctionByType(category, type);
            if (functionType != null) { return true; }

            string translatedType = LocalizedTerm.Translate(category, type);
            if (translatedType != type)
            {
                functionType = FindFunctionByType(category, translatedType);

                if (functionType != null) { return true; }
            }

            return false;
        }

        /// <summary>
        /// find time series by category and type
        /// </summary>
        private FunctionType FindFunctionByType(string category, string type)
        {
            // Linear search for the first function matching both category and type.
            FunctionType fn;
            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(category) && fn.TypeIs(type))
                {
                    return fn;
                }
            }

            // For EPANET files a type that begins with AppConstants.LastRunMessage matches any
            // function of the category whose type also begins with it, so the rest of the two
            // texts need not agree.
            if (Format == FileFormat.FileEPANET && type.StartsWith(AppConstants.LastRunMessage))
            {
                for (int i = 0; i < Fns.Count; i++)
                {
                    fn = Fns[i];
                    if (fn.CategoryIs(category) && fn.Type.StartsWith(AppConstants.LastRunMessage))
                    {
                        return fn;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// find time series function by type and data unit
        /// </summary>
        public bool TryGetFunction(string category, string type, string unit, out FunctionType functionType)
        {
            // On false, functionType is left at the last function inspected and is null only when
            // Fns is empty, so callers must test the return value rather than the out value.
            functionType = null;

            for (int i = 0; i < Fns.Count; i++)
            {
                functionType = Fns[i];

                if (functionType.CategoryIs(category) && functionType.TypeIs(type) && functionType.UnitsAre(unit))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same three-field test as TryGetFunction without returning the match; AddFunction and
        /// AppendLinkToTSL use it to keep each category, type and units triple in one function.
        /// </summary>
        public bool ContainsFunction(string category, string type, string unit)
        {
            FunctionType fn;
            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(category) && fn.TypeIs(type) && fn.UnitsAre(unit))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Trims type and unit, replaces a blank category with "General" and maps the listed cubic
        /// metre per second spellings to the form FieldCatalog.CubicMetersPerSecond returns, so
        /// "m3/s" and "m^3/s" end up in one function. A new function is appended with TSFile set to
        /// this file.
        /// </summary>
        public FunctionType GetOrAddFunction(string category, string type, string unit)
        {
            if (type != null)
            {
                type = type.Trim();
            }
            if (unit != null)
            {
                unit = unit.Trim();
            }

            if (string.IsNullOrWhiteSpace(category))
            {
                category = "General";
            }

            // The comparison runs after trimming, so " m3/s " is normalized as well.
            if (unit == "m3/s" || unit == "m^3/s" || unit == "mÂ" + FieldCatalog.CubedSymbol() + "/s")
            {
                unit = FieldCatalog.CubicMetersPerSecond();
            }

            FunctionType fn;
            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(category) && fn.TypeIs(type) && fn.UnitsAre(unit))
                {
                    return fn;
                }
            }

            fn = new FunctionType()
            {
                Type = type,
                DataUnits = unit,
                Category = category,
                TSFile = this
            };
            Fns.Add(fn);

            return fn;
        }
        #endregion

        #region Combine
        /// <summary>
        /// Only model output is tested, by opening it for reading and closing it again; any
        /// exception from the open gives false. Every other format returns true without touching
        /// the file.
        /// </summary>
        internal bool CanOpenForRead()
        {
            if (IsOutput)
            {
                FileStream file = null;

                try
                {
                    file = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps Category + Type + ID of each selected location to its index, comparing keys without
        /// regard to case; the first occurrence of a key wins. DSS files return an empty map, so
        /// RestoreSelection restores nothing for them.
        /// </summary>
        internal Dictionary<string, int> GetSelectedKeys()
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            if (Format != FileFormat.FileDssData)
            {
                for (int i = 0; i < Fns.Count; i++)
                {
                    FunctionType functionType = Fns[i];

                    if (functionType.Locations != null)
                    {
                        for (int j = 0; j < functionType.Locations.Count; j++)
                        {
                            TimeSeriesType timeSeriesType = functionType.Locations[j];
                            if (timeSeriesType.IsSelected)
                            {
                                // The three parts are joined without a separator, and
                                // RestoreSelection must build its keys the same way.
                                string ll = functionType.Category + functionType.Type + timeSeriesType.ID;

                                if (!dictionary.ContainsKey(ll))
                                {
                                    dictionary.Add(ll, j);
                                }
                            }
                        }
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Marks locations whose key is present as selected; it never clears a selection, and the
        /// stored index is not used, so the match is by name only.
        /// </summary>
        internal void RestoreSelection(Dictionary<string, int> selection)
        {
            if (selection == null || selection.Count == 0) { return; }

            for (int i = 0; i < Fns.Count; i++)
            {
                FunctionType functionType = Fns[i];

                if (functionType.Locations != null)
                {
                    for (int j = 0; j < functionType.Locations.Count; j++)
                    {
                        TimeSeriesType timeSeriesType = functionType.Locations[j];

                        string ll = functionType.Category + functionType.Type + timeSeriesType.ID;

                        if (selection.ContainsKey(ll))
                        {
                            timeSeriesType.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one entry keyed Category + Type for each function with at least one selected
        /// location; these keys are case-sensitive, unlike those of GetSelectedKeys.
        /// </summary>
        internal Dictionary<string, FunctionType> GetSelectedFunctions()
        {
            Dictionary<string, FunctionType> functionTypeDictionary = new Dictionary<string, FunctionType>();

            for (int i = 0; i < Fns.Count; ++i)
            {
                FunctionType functionType = Fns[i];

                if (functionType.Locations != null)
                {
                    for (int j = 0; j < functionType.Locations.Count; ++j)
                    {
                        if (functionType.Locations[j].IsSelected)
                        {
                            string key = functionType.Category + functionType.Type;
                            if (!functionTypeDictionary.ContainsKey(key))
                            {
                                functionTypeDictionary.Add(key, functionType);
                                // Stops scanning this function's locations once it has been
                                // recorded.
                                break;
                            }
                        }
                    }
                }
            }

            return functionTypeDictionary;
        }

        /// <summary>
        /// Same normalization and matching as GetOrAddFunction, and also reports the function's
        /// position in Fns. A new function gets Fns.Count as its index before it is appended; e.g.
        /// with three functions and no match, index is 3 and the new function is Fns[3].
        /// </summary>
        public FunctionType GetOrAddFunctionIndex(string category, string type, string unit, out int index)
        {
            if (type != null)
            {
                type = type.Trim();
            }
            if (unit != null)
            {
                unit = unit.Trim();
            }

            if (string.IsNullOrWhiteSpace(category))
            {
                category = "General";
            }

            if (unit == "m3/s" || unit == "m^3/s" || unit == "mÂ" + FieldCatalog.CubedSymbol() + "/s")
            {
                unit = FieldCatalog.CubicMetersPerSecond();
            }

            FunctionType fn;
            for (int i = 0; i < Fns.Count; ++i)
            {
                fn = Fns[i];

                if (fn.CategoryIs(category) && fn.TypeIs(type) && fn.UnitsAre(unit))
                {
                    index = i;
                    return fn;
                }
            }
            fn = new FunctionType()
            {
                Type = type,
                DataUnits = unit,
                Category = category,
                TSFile = this
            };
            index = Fns.Count;
            Fns.Add(fn);
            return fn;
        }

        /// <summary>
        /// Matches on category and type only and leaves DataUnits unset on a new function; type is
        /// trimmed and a blank category becomes "General", as in GetOrAddFunction.
        /// </summary>
        public FunctionType GetOrAddFunctionByCategory(string category, string type)
        {
            if (type != null)
            {
                type = type.Trim();
            }

            if (string.IsNullOrWhiteSpace(category))
            {
                category = "General";
            }

            FunctionType fn;
            for (int i = 0; i < Fns.Count; ++i)
            {
                fn = Fns[i];

                if (fn.CategoryIs(category) && fn.TypeIs(type))
                {
                    return fn;
                }
            }
            fn = new FunctionType()
            {
                Type = type,
                Category = category,
                TSFile = this
            };
            Fns.Add(fn);
            return fn;
        }

        /// <summary>
        /// Every function of the category, in Fns order; the result is a new list, so changing it
        /// does not change Fns.
        /// </summary>
        internal List<FunctionType> FindFunctionsByCategory(string category)
        {
            List<FunctionType> list = new List<FunctionType>();

            FunctionType functionType;
            for (int i = 0; i < Fns.Count; ++i)
            {
                functionType = Fns[i];
                if (functionType.CategoryIs(category))
                {
                    list.Add(functionType);
                }
            }

            return list;
        }

        /// <summary>
        /// Binary store formats are written by BinaryFileStore.SaveFile and the text data format by
        /// FileSaver; any other format writes nothing and returns false. Only a successful save
        /// calls GetTreeNodeForFile on the graph.
        /// </summary>
        public bool ImportData()
        {
            bool saved = false;

            if (Format == FileFormat.FileScenario || Format == FileFormat.FileTimeseries || Format == FileFormat.FileRainfallRunoffModel)
            {
                saved = BinaryFileStore.SaveFile(this);
            }
            else if (Format == FileFormat.FileTimeseriesData)
            {
                FileSaver saver = new FileSaver(this, AppContext.MainForm.Graph);
                saved = saver.SaveFile();
            }

            if (saved)
            {
                AppContext.MainForm.Graph.GetTreeNodeForFile(this);
            }
            return saved;
        }
        #endregion

        #region Load Time Series

        /// <summary>
        /// Dispatches on Format, which the FilePath setter already detected, to the reader for that
        /// format. A missing file returns false, and exceptions show an error dialog and return
        /// false. mergeData is passed to the binary output reader and becomes IsScenario for the
        /// binary store formats.
        /// </summary>
        public virtual bool LoadContents(bool mergeData)
        {
            FormMain formMain = AppContext.MainForm;
            MdbTimeSeriesStore store = new MdbTimeSeriesStore(formMain);

            try
            {
                string path = FilePath;
                if (!File.Exists(path)) { return false; }

                switch (Format)
                {
                    case FileFormat.FileTimeseriesData:
                        return LoadFromTSD(path, this);
                    case FileFormat.FileWaterdata:
                        return store.LoadFromDatabase(path, this);
                    case FileFormat.FileDscData:
                        // A DSC database is imported only when the store accepts it; otherwise the
                        // switch breaks and the method returns false.
                        if (store.IsImportableMdb(path))
                        {
                            return store.ImportFromMdb(path, this);
                        }
                        break;
                    case FileFormat.FileTSL:
                        PCSWMM.Timeseries.TimeseriesLink tsl = new PCSWMM.Timeseries.TimeseriesLink(true);
                        return tsl.LoadTimeseries(this);
                    case FileFormat.FileRiversData:
                    case FileFormat.FileWaterdataWebCloud:
                        // The realtime database kinds record the file's write time in LastLoad
                        // after a successful load.
                        if (AccessDatabase.LoadTimeSeries(path, this, formMain))
                        {
                            FileInfo fi = new FileInfo(path);
                            LastLoad = fi.LastWriteTime;  //record a time stamp
                            return true;
                        }
                        break;
                    case FileFormat.FileDataBase:
                        // Generic databases and spreadsheets both open the import dialog on the
                        // file path, followed by the save prompt.
                        return ShowDatabaseImportForFile(this);
                    case FileFormat.FileEXCEL:
                        return ShowDatabaseImportForFile(this);
                    case FileFormat.FileSwmmInput:
                        return LoadFromInputFile(path, this);
                    case FileFormat.FileSWMM5:
                        if (LoadSwmmOutput(mergeData))
                        {
                            // When Format reads FileEPANET after the output reader has run, the
                            // functions are reindexed by LayerFieldWriter and the map panel is
                            // given this file.
                            if (Format == FileFormat.FileEPANET)
                            {
                                LayerFieldWriter.ReindexFunctions(this);

                                formMain.MapPanel.LoadOutputFile(this);
                            }
                            return true;
                        }
                        break;
                    case FileFormat.FileRptCreatedByPCSWMM:
                        return ControlActionImporter.Import(this);
                    case FileFormat.FileSwmmTimeseries:
                        return LoadFromExternalFile(path, this);
                    case FileFormat.FileDssData:
                        DssImporter dss = new DssImporter(formMain);
                        return dss.OpenDssFile(path, this);
                    case FileFormat.FileLid:
                        return LidSection.LoadTimeSeriesFile(path, this);
                    case FileFormat.FileNcdcFixed:
                    case FileFormat.FileNcdcSpaced:
                    case FileFormat.FileNcdcComma:
                        return LoadNcdcSeries(path, this);
                    case FileFormat.FileNCDCLegacyHourly:
                    case FileFormat.FileNCDCHPD:
                    case FileFormat.FileNCDC15M:
                        return LoadFixedWidthRainfall(path, this);
                    case FileFormat.FileFreeFormat:
                        return LoadRainfallFile(path, this);
                    case FileFormat.FileTimeseries:
                    case FileFormat.FileRainfallRunoffModel:
                    case FileFormat.FileScenario:
                        // The binary stores read their index through BinaryFileStore.LoadIndex,
                        // and IsScenario is then set from mergeData whether or not the load
                        // succeeded.
                        bool loaded = BinaryFileStore.LoadIndex(path, this);
                        IsScenario = mergeData;
                        return loaded;
                    case FileFormat.FileSwmol:
                        RainfallLoader loader = new RainfallLoader();
                        return loader.LoadFile(this);
                    case FileFormat.FileUnknown:
                    default:
                        // Unknown formats read the whole file into memory and open the import
                        // dialog on that text without merging.
                        return ShowDatabaseImport(Path.GetFileName(path), File.ReadAllText(path), false);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }

            return false;
        }

        /// <summary>
        /// Extension tests run first, in the order .tsl, .inp, .out, .rpt (only with a model
        /// banner), .dss and .xml. Any other file that BinaryFileStore accepts becomes a scenario
        /// (.tsd), ARM (.arm) or plain binary time series. Spreadsheet and Access extensions
        /// follow, and everything else is sniffed by IsDatFile, then by IsSWMMFile, with .tsb as
        /// the last fallback. Exceptions are recorded and the format found so far is returned.
        /// </summary>
        private FileFormat GetFormat()
        {
            FileFormat format = FileFormat.FileUnknown;

            try
            {
                if (string.IsNullOrEmpty(_path))
                {
                    return FileFormat.FileUnknown;
                }

                string ext = Path.GetExtension(_path);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".tsl"))
                {
                    format = PCSWMM.Timeseries.TimeseriesLink.CheckFileType(FilePath);
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".inp"))
                {
                    format = FileFormat.FileSwmmInput;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".out"))
                {
                    format = FileFormat.FileSWMM5;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".rpt") && IsRptFile(_path))
                {
                    format = FileFormat.FileRptCreatedByPCSWMM;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".dss"))
                {
                    format = FileFormat.FileDssData;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".xml"))
                {
                    format = FileFormat.FileXML;
                }
                else if (BinaryFileStore.IsValidFile(_path))
                {
                    // This content test comes before the spreadsheet and database tests, so a
                    // valid binary store is recognised under any extension not handled above.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".tsd"))
                    {
                        format = FileFormat.FileScenario;
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".arm"))
                    {
                        format = FileFormat.FileRainfallRunoffModel;
                    }
                    else
                    {
                        format = FileFormat.FileTimeseries;
                    }
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".xls") || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".xlsx") || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".csv"))
                {
                    format = FileFormat.FileEXCEL;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".mdb") || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".accdb"))
                {
                    bool isActiveDB = false;

                    // Access files are probed from the most specific kind down: importable DSC
                    // database, water data database, then the two realtime kinds told apart by
                    // isActiveDB, and finally a generic database.
                    MdbTimeSeriesStore store = new MdbTimeSeriesStore(AppContext.MainForm);

                    if (store.IsImportableMdb(FilePath))
                    {
                        format = FileFormat.FileDscData;
                    }
                    else if (store.IsValidDatabase(FilePath))
                    {
                        format = FileFormat.FileWaterdata;
                    }
                    else if (AccessDatabase.IsSupportedDatabase(FilePath, AppContext.MainForm, false, out isActiveDB))
                    {
                        format = isActiveDB ? FileFormat.FileWaterdataWebCloud : FileFormat.FileRiversData;
                    }
                    else
                    {
                        format = FileFormat.FileDataBase;
                    }
                }
                else
                {
                    // IsDatFile also writes Interval and TimeOffset when it recognises an NCDC
                    // layout, and the NCDC loaders depend on those values later.
                    format = IsDatFile();

                    if (format == FileFormat.FileUnknown)
                    {
                        if (IsSWMMFile(_path))
                        {
                            format = FileFormat.FileSwmmTimeseries;
                        }
                        else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".tsb"))
                        {
                            format = FileFormat.FileTimeseries;
                        }
                    }
                }
            }
            catch (Exception ex) { OnProcessError(ex); }
            return format;
        }

        /// <summary>
        /// True when the first line begins with "SWMM5 " in any case; a missing or empty file and
        /// any read error give false.
        /// </summary>
        private bool IsSWMMFile(string path)
        {
            string tmp;
            StreamReader sreader = null;

            try
            {
                if (File.Exists(path))
                {
                    sreader = new StreamReader(path);
                    tmp = sreader.ReadLine();

                    if (tmp == null) { return false; }

                    if (tmp.StartsWith("SWMM5 ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                if (sreader != null)
                {
                    sreader.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Skips the first line and tests whether the second line, trimmed, begins with one of the
        /// two model banners; a file with fewer than two lines is not taken as a report.
        /// </summary>
        private bool IsRptFile(string path)
        {
            string line;
            string std1 = "EPA STORM WATER MANAGEMENT MODEL";
            string std2 = "OPEN STORM WATER MANAGEMENT MODEL";

            StreamReader sreader = null;

            try
            {
                if (File.Exists(path))
                {
                    sreader = new StreamReader(path);
                    line = sreader.ReadLine();
                    line = sreader.ReadLine();
                    if (line == null)
                    {
                        return false;
                    }

                    line = line.Trim();
                    if (line.StartsWith(std1))
                    {
                        return true;
                    }

                    if (line.StartsWith(std2))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                if (sreader != null)
                {
                    sreader.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Reads at most five lines and returns at the first line that fits a known layout, tested
        /// in this order: "IDs:" header, LID report, legacy curve header, space or comma separated
        /// NCDC line, fixed NCDC line, two fixed-width record layouts, and a seven-field
        /// free-format line. An NCDC match also sets Interval and TimeOffset. Nothing recognised,
        /// an empty file or a read error gives FileUnknown.
        /// </summary>
        private FileFormat IsDatFile()
        {
            string line;
            int lineToReady = 5;

            FileFormat format = FileFormat.FileUnknown;

            StreamReader sreader = null;

            try
            {
                if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                {
                    // Reset first, so a file that matches no rainfall layout leaves Interval at
                    // zero.
                    Interval = 0;

                    sreader = new StreamReader(FilePath);

                    for (int i = 0; i < lineToReady; ++i)
                    {
                        line = sreader.ReadLine();

                        if (line == null) { break; }

                        if (line.StartsWith("IDs:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return FileFormat.FileTimeseriesData;
                        }
                        if (line.StartsWith("SWMM5 LID Report File"))
                        {
                            return FileFormat.FileLid;
                        }
                        if (line.StartsWith("GROUP LEGACY Old VCRat 2.6 Legacy Curves"))
                        {
                            return FileFormat.FileSwmol;
                        }
                        // Example: "123456 07 HPCP" has spaces at positions 6 and 9, so Getparms
                        // returns three fields, and the element "HPCP" gives Interval 3600 and
                        // FileNcdcSpaced; the comma test below does the same with commas.
                        object[] parms = Getparms(line, ' ');
                        if (parms.Length == 3)
                        {
                            string st = parms[2].ToString();
                            Interval = DataLastInterval(st);
                            TimeOffset = Interval;
                            if (Interval > 0)
                            {
                                return FileFormat.FileNcdcSpaced;
                            }
                        }

                        parms = Getparms(line, ',');
                        if (parms.Length == 3)
                        {
                            string st = parms[2].ToString();
                            Interval = DataLastInterval(st);
                            TimeOffset = Interval;
                            if (Interval > 0)
                            {
                                return FileFormat.FileNcdcComma;
                            }
                        }

                        // The fixed layout has no separators: three characters, six digits, two
                        // digits, then the four-character element read at position 11.
                        parms = GetParmsInfo2(line);
                        if (parms.Length == 4)
                        {
                            string st = parms[3].ToString();
                            Interval = DataLastInterval(st);
                            TimeOffset = Interval;
                            if (Interval > 0)
                            {
                                return FileFormat.FileNcdcFixed;
                            }
                        }

                        // First fixed-width layout: a record count of 123 on a line of at least
                        // 185 characters means legacy hourly records at 3600 seconds.
                        parms = GetNCDC15MParms(line);
                        if (parms.Length == 5)
                        {
                            int count = Convert.ToInt32(parms[4]);
                            if (count == 123 && line.Length >= 185)
                            {
                                Interval = 3600;
                                TimeOffset = Interval;
                                return FileFormat.FileNCDCLegacyHourly;
                            }
                        }

                        // Second fixed-width layout: count 159 on a line of at least 690
                        // characters means 15-minute records at 900 seconds, and count 123 or 262
                        // on a line of at least 186 characters means hourly records at 3600. A
                        // count or length that fits neither keeps testing the same line as free
                        // format.
                        parms = GetNCDC15MParms2(line);
                        if (parms.Length == 5)
                        {
                            int count = Convert.ToInt32(parms[4]);
                            if (count == 159 && line.Length >= 690)
                            {
                                format = FileFormat.FileNCDC15M;
                                Interval = 900;
                            }
                            else if (count == 123 || count == 262)
                            {
                                if (line.Length >= 186)
                                {
                                    format = FileFormat.FileNCDCHPD;
                                    Interval = 3600;
                                }
                            }

                            if (format == FileFormat.FileNCDC15M || format == FileFormat.FileNCDCHPD)
                            {
                                TimeOffset = Interval;
                                return format;
                            }
                        }

                        // A seven-field numeric line means free-format rainfall, which
                        // LoadRainfallFile reads.
                        if (IsNumLine(line))
                        {
                            return FileFormat.FileFreeFormat;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                if (sreader != null)
                {
                    sreader.Close();
                    sreader = null;
                }
            }
            return format;
        }

        /// <summary>
        /// Needs the separator at positions 6 and 9 and returns the six-digit number at 0, the
        /// two-digit number at 7 and the four-character element at 10. A mismatch, a short line or
        /// a parse error returns a one-element array, which the caller's length test rejects.
        /// </summary>
        private object[] Getparms(string line, char separator)
        {
            object[] parms = new object[1];
            try
            {
                char[] chrs = line.ToCharArray();
                if (chrs[6] == separator)
                {
                    if (chrs[9] == separator)
                    {
                        List<object> para = new List<object>();

                        string st = line.Substring(0, 6); //get station ID
                        int num = Convert.ToInt32(st);
                        para.Add(num);

                        st = line.Substring(7, 2);
                        num = Convert.ToInt32(st);
                        para.Add(num);

                        st = line.Substring(10, 4);
                        para.Add(st);
                        parms = para.ToArray();
                    }
                }
            }
            catch { }

            return parms;
        }

        /// <summary>
        /// Maps the element code to seconds per value: "HPCP" gives 3600, "QPCP" and "QGAG" give
        /// 900, and any other code 0, which IsDatFile treats as no match.
        /// </summary>
        private int DataLastInterval(string element)
        {
            if (element.CompareTo("HPCP") == 0)
            {
                return 3600;
            }
            if (element.CompareTo("QPCP") == 0)
            {
                return 900;
            }
            if (element.CompareTo("QGAG") == 0)
            {
                return 900;
            }
            return 0;
        }

        /// <summary>
        /// Reads positions 0 to 2 as text, 3 to 8 and 9 to 10 as integers and 11 to 14 as text;
        /// four fields on success, a one-element array on any failure.
        /// </summary>
        private object[] GetParmsInfo2(string line)
        {
            object[] parms = new object[1];
            try
            {
                List<object> para = new List<object>();

                string st = line.Substring(0, 3);
                para.Add(st);

                st = line.Substring(3, 6);
                int num = Convert.ToInt32(st);
                para.Add(num);      //station ID

                st = line.Substring(9, 2);
                num = Convert.ToInt32(st);
                para.Add(num);

                st = line.Substring(11, 4);
                para.Add(st);

                parms = para.ToArray();
            }
            catch { }

            return parms;
        }

        /// <summary>
        /// Reads five integers at positions 0, 7, 10, 12 and 14 with widths 7, 3, 2, 2 and 3, the
        /// same widths ParseNcdcHeader reads for legacy hourly files; the last field is the record
        /// count IsDatFile tests. Any failure gives a one-element array.
        /// </summary>
        private object[] GetNCDC15MParms(string line)
        {
            object[] parms = new object[1];
            try
            {
                List<object> para = new List<object>();

                int num = Convert.ToInt32(line.Substring(0, 7));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(7, 3));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(10, 2));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(12, 2));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(14, 3));
                para.Add(num);

                parms = para.ToArray();
            }
            catch { }

            return parms;
        }

        /// <summary>
        /// Station text from positions 0 to 6, then integers at 7 (four digits), 11, 13 and 15, the
        /// widths ParseNcdcHeader reads for the other fixed-width formats; the last is the record
        /// count.
        /// </summary>
        private object[] GetNCDC15MParms2(string line)
        {
            object[] parms = new object[1];
            try
            {
                List<object> para = new List<object>();

                string st = line.Substring(0, 7);
                para.Add(st);       //station id

                st = line.Substring(7, 4);
                int num = Convert.ToInt32(st);
                para.Add(num);

                num = Convert.ToInt32(line.Substring(11, 2));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(13, 2));
                para.Add(num);

                num = Convert.ToInt32(line.Substring(15, 3));
                para.Add(num);

                parms = para.ToArray();
            }
            catch { }

            return parms;
        }

        /// <summary>
        /// Splits on tab, comma and space with empty entries removed and requires exactly seven
        /// fields: a non-empty first field, five integers and a number last. Example: "A 3 4 5 6 7
        /// 0.25" passes, while a line with an eighth field fails.
        /// </summary>
        private bool IsNumLine(string line)
        {
            string[] seps = { "\t", ",", " " };
            try
            {
                string[] strs = line.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length != 7)  //siteID, year, month, day, hour, minute, rain
                {
                    return false;
                }

                if (string.IsNullOrEmpty(strs[0]))
                {
                    return false;
                }

                for (int i = 1; i < 6; ++i)  //validate if it is a number
                {
                    Convert.ToInt32(strs[i]);
                }

                Convert.ToSingle(strs[6]);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the exception details as an error message instead of throwing, so setter and
        /// detection failures stay silent until ShowErrors runs.
        /// </summary>
        private void OnProcessError(Exception exception)
        {
            AddErrors(AppHelpers.GetExceptionDetails(exception));
        }

        /// <summary>
        /// delete function from the function list, note that this won't release the time series from memory
        /// </summary>
        /// <param name="functionType"></param>
        internal void RemoveFunction(FunctionType functionType)
        {
            // Compares by reference, so only this exact object is removed.
            for (int i = 0; i < Fns.Count; ++i)
            {
                if (Fns[i] == functionType)
                {
                    Fns.RemoveAt(i);

                    // HasChanged is set directly, so unlike MarkChanged the graph is not called.
                    HasChanged = true;
                }
            }
        }
        #endregion

        #region Model input file
        /// <summary>
        /// Uses the project already open in the main form when path is its input file, otherwise
        /// parses the file with ProjectInputReader. Each entry of the project list at index 22
        /// becomes a location of a General function whose type and units come from
        /// CollectSeriesUnits or from the entry's comment. PORStart, from the project options, is
        /// passed to LoadFromTTimeseries for every entry. A project without such entries shows a
        /// message and returns false.
        /// </summary>
        private bool LoadFromInputFile(string path, FileType target)
        {
            FormMain formMain = AppContext.MainForm;

            ProjectInputReader reader = new ProjectInputReader(formMain);

            TProject project;
            TTimeseries timeseries;

            Dictionary<string, RunFileNames> dictionary = new Dictionary<string, RunFileNames>(StringComparer.InvariantCultureIgnoreCase);

            if (formMain != null && formMain.State != null && AppHelpers.EqualsIgnoreCaseTrimmed(formMain.State.InputFilePath, path))
            {
                project = formMain.GetProject();
            }
            else
            {
                reader.LoadFile(path, null);
                project = reader.Project();
            }

            CollectSeriesUnits(project, dictionary);

            RunFileNames names;
            DateTime PORStart = project.Options.GetStartDateTime(true);
            if (project.Lists[22].Count > 0)
            {
                FunctionType functionType;
                TimeSeriesType timeSeriesType;
                string type;
                string units = "";

                int index, step, stepCount, lastTotalCount;
                // Progress step: e.g. 250 entries divided by MaxErr gives 2, so the bar moves
                // every third entry because stepCount must exceed step; fewer than 100 entries
                // give step 1.
                step = project.Lists[22].Count / MaxErr;
                if (step < 1) { step = 1; }

                stepCount = 0;
                lastTotalCount = 0;

                if (formMain != null)
                {
                    formMain.SetProgressBar(Localizer2.GetLocalizedString("950"), project.Lists[22].Count);
                }

                foreach (KeyValuePair<string, TObject> kvp in project.Lists[22])
                {
                    lastTotalCount++;
                    stepCount++;
                    if (stepCount > step && formMain != null)
                    {
                        formMain.Step(lastTotalCount);
                        stepCount = 0;
                    }

                    // Values of this list are cast to TTimeseries, so every entry must be of that
                    // type.
                    timeseries = (TTimeseries)kvp.Value;

                    // Entries used by the model get the type and units derived from that use; the
                    // rest fall back to their comment.
                    dictionary.TryGetValue(timeseries.ID, out names);

                    if (names == null)
                    {
                        // A comment such as "Flow (cfs)" gives type "Flow" and units "cfs"; a
                        // comment without "(" keeps the whole text as the type.
                        if (timeseries.Comment != null && timeseries.Comment != "")
                        {
                            type = timeseries.Comment;
                            index = type.IndexOf("(");
                            if (index > 0)
                            {
                                units = type.Substring(index + 1);
                                type = type.Substring(0, index);
                                type = type.Trim();
                                index = units.IndexOf(")");
                                if (index > 0)
                                {
                                    units = units.Substring(0, index);
                                }
                                units = units.Trim();
                            }
                        }
                        else
                        {
                            // An entry without a comment gets type "Unknown" and units "?".
                            type = "Unknown";
                            units = "?";
                        }
                        // RunFileNames is reused as a pair: outputFile carries the function type
                        // and reportFile the units.
                        names = new RunFileNames()
                        {
                            outputFile = type,
                            reportFile = units
                        };
                    }
                    // Entries with the same type and units share one function, each adding its own
                    // location.
                    functionType = target.GetOrAddFunction("General", names.outputFile, names.reportFile);

                    timeSeriesType = new TimeSeriesType();

                    timeSeriesType.ID = timeseries.ID;
                    timeSeriesType.Fn = functionType;
                    functionType.Locations.Add(timeSeriesType);

                    timeSeriesType.LoadFromTTimeseries(timeseries, PORStart);
                }

                if (formMain != null)
                {
                    formMain.CloseBar();
                }

                return true;
            }

            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6331"), MessageBoxIcon.Information);

            return false;
        }

        /// <summary>
        /// Builds a map from series name to the type and units implied by how the model uses the
        /// series: rain gages that read one, the evaporation and temperature series, and node
        /// inflows. The first use of a name fixes its entry and later uses are ignored. A null
        /// project or map returns without doing anything.
        /// </summary>
        private void CollectSeriesUnits(TProject project, Dictionary<string, RunFileNames> dictionary)
        {
            if (project == null || dictionary == null)
            {
                return;
            }

            string flowUnits;
            bool convert2Metric = false;
            // The flow unit option comes from Options.Data[0]; CMS, LPS and MLD switch depth, rate
            // and temperature units to metric, while a code other than the four listed keeps its
            // upper-cased text as the flow label and counts as non-metric.
            flowUnits = project.Options.Data[0];
            flowUnits = flowUnits.ToUpper();
            if (flowUnits == "CFS")
            {
                flowUnits = "cfs";
            }
            else if (flowUnits == "CMS")
            {
                flowUnits = FieldCatalog.CubicMetersPerSecond();
                convert2Metric = true;
            }
            else if (flowUnits == "LPS")
            {
                flowUnits = "L/s";
                convert2Metric = true;
            }
            else if (flowUnits == "MLD")
            {
                flowUnits = "ML/d";
                convert2Metric = true;
            }

            RunFileNames names;
            string type = "Rainfall";
            string value;
            string units;
            string seriesName;
            int index;
            TNode tnode;
            TInflow tinflow;
            TPollutant tpollutant;
            string concUnits;
            // Values of list 2 are cast to TRaingage; Data[8] equal to "TIMESERIES" makes Data[10]
            // the series name, and Data[5] chooses rate units for "INTENSITY" and depth units
            // otherwise.
            foreach (KeyValuePair<string, TObject> kVCollection in project.Lists[2])
            {
                TRaingage gage = (TRaingage)kVCollection.Value;
                value = gage.Data[8];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "TIMESERIES"))
                {
                    seriesName = gage.Data[10];
                    if (!string.IsNullOrEmpty(seriesName) && !dictionary.ContainsKey(seriesName))
                    {
                        value = gage.Data[5];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "INTENSITY"))
                        {
                            units = convert2Metric ? "mm/hr" : "in/hr";
                        }
                        else
                        {
                            units = convert2Metric ? "mm" : "in";
                        }
                        names = new RunFileNames()
                        {
                            outputFile = type,
                            reportFile = units
                        };
                        // When Data[5], upper-cased, equals FieldCatalog.RainFormats[2], the type
                        // becomes "Cumulative Rainfall" in place of "Rainfall".
                        if (value?.ToUpper() == FieldCatalog.RainFormats[2])
                        {
                            names.outputFile = "Cumulative Rainfall";
                        }
                        dictionary.Add(seriesName, names);
                    }
                }
            }
            type = "Evaporation";
            // The evaporation series is mapped only when EvapType is 1, with depth-per-day units.
            if (project.Climatology.EvapType == 1)
            {
                units = convert2Metric ? "mm/d" : "in/d";
                seriesName = project.Climatology.EvapTseries;
                if (!string.IsNullOrEmpty(seriesName) && !dictionary.ContainsKey(seriesName))
                {
                    names = new RunFileNames()
                    {
                        outputFile = type,
                        reportFile = units
                    };
                    dictionary.Add(seriesName, names);
                }
            }
            type = "Temperature";
            // The temperature series is mapped only when TempDataSource is 1.
            if (project.Climatology.TempDataSource == 1)
            {
                units = convert2Metric ? "°C" : "°F";
                seriesName = project.Climatology.TempTseries;
                if (!string.IsNullOrEmpty(seriesName) && !dictionary.ContainsKey(seriesName))
                {
                    names = new RunFileNames()
                    {
                        outputFile = type,
                        reportFile = units
                    };
                    dictionary.Add(seriesName, names);
                }
            }
            concUnits = "";
            // Lists 4 to 7 are each cast to TNode and their DXInflow entries walked; Data[1] of an
            // inflow names the series, and inflows without a series name are skipped.
            for (index = 4; index <= 7; ++index)
            {
                foreach (KeyValuePair<string, TObject> kVCollection in project.Lists[index])
                {
                    tnode = (TNode)kVCollection.Value;
                    if (tnode.DXInflow.Count > 0)
                    {
                        foreach (KeyValuePair<string, TInflow> pair2 in tnode.DXInflow)
                        {
                            tinflow = pair2.Value;
                            seriesName = tinflow.Data[1];
                            if (string.IsNullOrEmpty(seriesName))
                            {
                                continue;
                            }
                            value = pair2.Key;
                            type = value;
                            // The inflow key "FLOW" maps to the flow label; any other key is
                            // looked up in list 26 as a TPollutant, and an inflow with no such
                            // pollutant is skipped.
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "FLOW"))
                            {
                                units = flowUnits;
                                type = "Flow";
                            }
                            else
                            {
                                TObject pollutantObject;
                                project.Lists[26].TryGetValue(value, out pollutantObject);

                                tpollutant = (TPollutant)pollutantObject;
                                if (tpollutant == null)
                                {
                                    continue;
                                }
                                value = tpollutant.Data[1];
                                value = value.ToUpper();
                                // Pollutant units MG/L, UG/L and #/L give the concentration labels
                                // below; Data[2] equal to "MASS" joins flow and concentration,
                                // e.g. "cfs x mg/L", and anything else keeps the concentration
                                // alone.
                                if (value == "MG/L")
                                {
                                    concUnits = "mg/L";
                                }
                                else if (value == "UG/L")
                                {
                                    concUnits = "ug/L";
                                }
                                else if (value == "#/L")
                                {
                                    concUnits = "counts/L";
                                }
                                value = tinflow.Data[2];
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "MASS"))
                                {
                                    units = flowUnits + " x " + concUnits;
                                }
                                else
                                {
                                    units = concUnits;
                                }
                            }
                            if (!dictionary.ContainsKey(seriesName))
                            {
                                names = new RunFileNames()
                                {
                                    outputFile = type,
                                    reportFile = units
                                };
                                dictionary.Add(seriesName, names);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region "TS text file"
        /// <summary>
        /// Opens the import dialog on text that has already been read. OK with at least one
        /// function loaded returns true, and unless merging the user is then asked where to save;
        /// any other outcome returns false, and exceptions show an error dialog.
        /// </summary>
        public bool ShowDatabaseImport(string fileName, string content, bool mergeData)
        {
            try
            {
                FormOpenDatabase formOpenDatabase = new FormOpenDatabase(AppContext.MainForm, false);

                formOpenDatabase.fileText = content;
                formOpenDatabase.sourceKey = fileName;
                formOpenDatabase.targetFileType = this;
                DialogResult dialogResult = formOpenDatabase.ShowDialog();
                // The form is disposed right after closing, since only the DialogResult is used
                // afterwards.
                formOpenDatabase.Dispose();

                if (dialogResult == DialogResult.OK && Fns.Count > 0)
                {
                    if (!mergeData)
                    {
                        VerifyImportData(this);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }

            return false;
        }

        /// <summary>
        /// Same dialog given the file path instead of its text; on success the save prompt always
        /// follows, since there is no merge case here.
        /// </summary>
        public bool ShowDatabaseImportForFile(FileType tsb)
        {
            FormOpenDatabase formOpenDatabase = new FormOpenDatabase(AppContext.MainForm, false);

            formOpenDatabase.filePath = tsb.FilePath;
            formOpenDatabase.sourceKey = Path.GetFileName(tsb.FilePath);
            formOpenDatabase.targetFileType = tsb;

            if (formOpenDatabase.ShowDialog() == DialogResult.OK && tsb != null && tsb.Fns.Count > 0)
            {
                VerifyImportData(tsb);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for a save path and assigns it to FilePath, which reruns format detection. With
        /// filter index 2 and an existing file that loads as TSD text, the user may merge:
        /// AppendLinkToTSL folds the imported functions into the existing ones, which then replace
        /// target.Fns. The graph then writes the file in the chosen filter's format and the project
        /// is asked to refresh; a write error shows the path with the exception message.
        /// </summary>
        private void VerifyImportData(FileType target)
        {
            FormMain formMain = AppContext.MainForm;

            string path;
            int index;
            bool outputFile;
            if (target.ShowSaveDialog(false, out path, out outputFile, out index))
            {
                target.FilePath = path;

                if (index == 2 && File.Exists(path))
                {
                    // The existing file is read into a separate object, so declining the merge
                    // leaves target untouched.
                    FileType tsb2 = FileType.Create(null);

                    if (LoadFromTSD(path, tsb2))
                    {
                        FormMessage message5 = new FormMessage(
                            Localizer2.GetLocalizedString("6332"),
                            Localizer2.GetLocalizedString("6333"),
                            MessageButtons.YesNo,
                            MessageBoxIcon.Question);
                        message5.SetYesText(Localizer2.GetLocalizedString("6334"));
                        message5.SetCancelText(Localizer2.GetLocalizedString("6335"), true);
                        message5.ShowDialog();

                        // The answer is read from FormMessage.LastResult after the dialog has
                        // closed.
                        PCSWMM.Utility.DlgResult dialogResult = FormMessage.LastResult;

                        message5.Dispose();

                        if (dialogResult == PCSWMM.Utility.DlgResult.Yes && AppendLinkToTSL(tsb2, target))
                        {
                            target.Fns = tsb2.Fns;
                        }
                    }
                }

                try
                {
                    AppHelpers.ShowWaitCursor();

                    formMain.Graph.SaveFileByFormat(target, path, index);

                    if (formMain.State != null)
                    {
                        formMain.State.RequestRefresh();
                    }
                }
                catch (Exception ex)
                {
                    FormMessage.ShowText(string.Format(
                        Localizer2.GetLocalizedString("5213"),
                        path) + ex.Message);
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
            }
        }

        /// <summary>
        /// Merges source into tslfyl in place. For a source function whose triple already exists in
        /// tslfyl, each location replaces the one with the same ID or is added to it; any other
        /// function is handed to AddFunction, which repoints its TSFile. Source functions without
        /// locations are ignored, and errors show a dialog and return false.
        /// </summary>
        private bool AppendLinkToTSL(FileType tslfyl, FileType source)
        {
            try
            {
                if (tslfyl == null)
                {
                    return false;
                }
                if (source.Fns == null)
                {
                    return false;
                }

                int location;
                for (int i = 0; i < source.Fns.Count; i++)
                {
                    FunctionType ct = source.Fns[i];
                    if (ct.Locations != null && ct.Locations.Count != 0)
                    {
                        // An empty tslfyl goes straight to AddFunction, so its first functions are
                        // the source objects themselves.
                        if (tslfyl.Fns != null && tslfyl.Fns.Count != 0 && tslfyl.ContainsFunction(ct.Category, ct.Type, ct.DataUnits))
                        {
                            FunctionType ct2 = tslfyl.GetOrAddFunction(ct.Category, ct.Type, ct.DataUnits);
                            for (int locationIndex = 0; locationIndex < ct.Locations.Count; locationIndex++)
                            {
                                TimeSeriesType tt = ct.Locations[locationIndex];
                                location = 0;
                                // Linear search for a location with the same ID through
                                // AppHelpers.EqualsIgnoreCaseTrimmed; location ends at Count when
                                // none matches.
                                while (location < ct2.Locations.Count)
                                {
                                    if (AppHelpers.EqualsIgnoreCaseTrimmed(ct2.Locations[location].ID, tt.ID))
                                    {
                                        break;
                                    }
                                    location++;
                                }
                                if (location < ct2.Locations.Count)
                                {
                                    // The replacing series is the source object itself,
                                    // re-parented to the existing function.
                                    ct2.Locations[location] = tt;
                                    tt.Fn = ct2;
                                }
                                else
                                {
                                    ct2.AddLocation(tt);
                                }
                            }
                        }
                        else
                        {
                            tslfyl.AddFunction(ct);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return false;
        }

        /// <summary>
        /// read a text file made of blocks that start with an "IDs:" line followed by type and unit lines
        /// </summary>
        private bool LoadFromTSD(string path, FileType target)
        {
            // A file is read block by block: each block is an "IDs:" row, a type row, a unit row
            // whose first cell is the date pattern, then rows of a date and one value per series.
            // Blocks are collected as DataTables first and converted to functions afterwards.
            int lineNumber, i;
            string line, id;
            FileStream stream = null;
            StreamReader reader = null;
            List<DataTable> tables = new List<DataTable>();
            string[] parts;
            int columnCount = 0;
            DataTable table = null;
            bool hadConversionError;
            ProgressCounter progress;
            List<float>[] columns;
            FunctionType fn;
            TimeSeriesType tt;
            char tab = '\t';
            char comma = ',';
            char space = ' ';
            char[] separator = new char[1];

            if (!File.Exists(path))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), path), MessageBoxIcon.Error);
                return false;
            }

            try
            {
                FormMain formMain = AppContext.MainForm;
                // When formMain.GetBoolFlag() is set, the method returns true without reading the
                // file.
                if (formMain != null && formMain.GetBoolFlag())
                {
                    return true;
                }

                stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
                line = reader.ReadLine();
                // The separator is the first of tab, comma or space found after position 0 of the
                // first line and is then used for the whole file; e.g. "IDs:,A,B" selects comma. A
                // first line with none of them is rejected with a message.
                if (line.IndexOf(tab) > 0)
                {
                    separator[0] = tab;
                }
                else if (line.IndexOf(comma) > 0)
                {
                    separator[0] = comma;
                }
                else if (line.IndexOf(space) > 0)
                {
                    separator[0] = space;
                }
                else
                {
                    line = Localizer2.GetLocalizedString("6336");
                    line = line + path + Localizer2.GetLocalizedString("6337");
                    FormMessage.ShowTextWithIcon(line, MessageBoxIcon.Error);
                    return false;
                }

                StringBuilder errors = new StringBuilder();
                FileInfo info = new FileInfo(path);
                // Rough line count for the progress counter: the file length divided by the length
                // of the first line.
                int total = (int)(info.Length / line.Length);
                progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2791"), Path.GetFileName(path)), total, false);
                AppHelpers.ShowWaitCursor();
                lineNumber = 0;

                while (line != null)
                {
                    lineNumber++;
                    line = line.Trim();
                    if (line == "")
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    progress.Increment(0);

                    // Each "IDs:" row opens a new table whose column count is fixed by this row;
                    // the next two lines are taken as the type and unit rows.
                    if (line.StartsWith("IDs:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        table = new DataTable();
                        parts = line.Split(separator, StringSplitOptions.None);
                        // A header with fewer than two parts names no series, so it is logged and
                        // the block is not collected.
                        if (parts.Length < 2)
                        {
                            errors.AppendLine(Localizer2.GetLocalizedString("6338") + lineNumber.ToString());
                            line = reader.ReadLine();
                            continue;
                        }

                        for (i = 0; i < parts.Length; i++)
                        {
                            table.Columns.Add("Col" + i.ToString());
                        }
                        columnCount = table.Columns.Count;
                        table.Rows.Add(parts);

                        //type line
                        lineNumber++;
                        // The type row must have exactly the header's column count; otherwise it
                        // is logged and the block is not collected.
                        line = reader.ReadLine();
                        line = line.Trim();
                        parts = line.Split(separator, StringSplitOptions.None);
                        if (parts.Length != columnCount)
                        {
                            errors.AppendLine(Localizer2.GetLocalizedString("6338") + lineNumber.ToString());
                            line = reader.ReadLine();
                            continue;
                        }
                        table.Rows.Add(parts);

                        //unit line
                        lineNumber++;
                        line = reader.ReadLine();
                        parts = line.Split(separator, StringSplitOptions.None);
                        // Unit row length fix-up, e.g. with three columns: "cfs\tft" becomes
                        // ["MM/dd/yyyy","cfs","ft"], while "MM/dd/yyyy\tcfs" keeps its order and
                        // leaves the last cell null. Extra cells are dropped, and any other
                        // shortfall is logged and the block is not collected.
                        if (parts.Length != columnCount)
                        {
                            if (parts.Length == columnCount - 1)
                            {
                                string[] padded = new string[columnCount];
                                padded[0] = "MM/dd/yyyy";
                                if (parts[0] == padded[0])
                                {
                                    for (int k = 0; k < parts.Length; k++)
                                    {
                                        padded[k] = parts[k];
                                    }
                                }
                                else
                                {
                                    for (int k = 0; k < parts.Length; k++)
                                    {
                                        padded[k + 1] = parts[k];
                                    }
                                }
                                parts = padded;
                            }
                            else if (parts.Length > columnCount)
                            {
                                string[] trimmed = new string[columnCount];
                                Array.Copy(parts, trimmed, columnCount);
                                parts = trimmed;
                            }
                            else
                            {
                                errors.AppendLine(Localizer2.GetLocalizedString("6338") + lineNumber.ToString());
                                line = reader.ReadLine();
                                continue;
                            }
                        }
                        table.Rows.Add(parts);
                        // The table joins the list only once all three header rows are in place.
                        tables.Add(table);
                        line = reader.ReadLine();
                    }
                    else
                    {
                        // Data rows must have exactly the header's column count; other rows are
                        // logged and skipped.
                        parts = line.Split(separator, StringSplitOptions.None);
                        if (parts.Length != columnCount)
                        {
                            errors.AppendLine("Invalid file content: not enough columns at line : " + lineNumber.ToString());
                            line = reader.ReadLine();
                        }
                        else
                        {
                            table.Rows.Add(parts);
                            line = reader.ReadLine();
                        }
                    }
                }

                progress.Finish();
                // The log is written only when at least one problem line was appended.
                if (formMain != null && errors.Length > 1)
                {
                    formMain.WriteLogMessage(errors.ToString(), Localizer2.GetLocalizedString("6339"));
                }

                // Dates are parsed with an en-US culture whose date patterns are replaced, block
                // by block, with the block's own pattern.
                CultureInfo culture = new CultureInfo("en-US", true);
                string[] patterns = new string[1];
                hadConversionError = false;
                List<DateTime> dates = new List<DateTime>();

                for (int t = 0; t < tables.Count; t++)
                {
                    table = tables[t];
                    // A table needs at least one data row after its three header rows and at least
                    // one series column next to the dates.
                    if (table.Rows.Count <= 3 || table.Columns.Count < 2)
                    {
                        continue;
                    }

                    dates.Clear();
                    // Cell 0 of the unit row holds the date pattern; "Date" or an empty cell means
                    // "MM/dd/yyyy".
                    line = table.Rows[2].ItemArray[0].ToString();
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(line, "Date") || string.IsNullOrEmpty(line))
                    {
                        line = "MM/dd/yyyy";
                    }
                    patterns[0] = line;
                    culture.DateTimeFormat.SetAllDateTimePatterns(patterns, 'd');

                    for (i = 3; i < table.Rows.Count; i++)
                    {
                        try
                        {
                            // When the block pattern fails, the text is parsed again with the
                            // current culture; a failure there reaches the outer catch, shows an
                            // error dialog and ends the load with false.
                            dates.Add(DateTime.Parse(table.Rows[i].ItemArray[0].ToString(), culture.DateTimeFormat));
                        }
                        catch
                        {
                            dates.Add(DateTime.Parse(table.Rows[i].ItemArray[0].ToString()));
                        }
                    }

                    if (formMain != null)
                    {
                        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2791"), Path.GetFileName(path)), table.Rows.Count);
                    }

                    // cells and columns have one slot per series column, i.e. the column count
                    // minus the date column.
                    string[] cells = new string[table.Columns.Count - 1];
                    columns = new List<float>[cells.Length];
                    for (i = 0; i < columns.Length; i++)
                    {
                        columns[i] = new List<float>();
                    }

                    // Tables of up to 1000 rows and MaxErr columns are converted row by row;
                    // larger ones convert rows in parallel into a matrix, and the columns are then
                    // copied into the lists in row order.
                    if (table.Rows.Count <= 1000 && table.Columns.Count <= MaxErr)
                    {
                        for (int row = 3; row < table.Rows.Count; row++)
                        {
                            try
                            {
                                Array.Copy(table.Rows[row].ItemArray, 1, cells, 0, cells.Length);
                                // Fast path: all value cells of the row parse with float.Parse;
                                // otherwise each cell is converted on its own, and a cell that
                                // fails becomes 0 with hadConversionError set.
                                float[] values = Array.ConvertAll<string, float>(cells, float.Parse);
                                for (i = 0; i < values.Length; i++)
                                {
                                    columns[i].Add(values[i]);
                                }
                            }
                            catch
                            {
                                for (i = 1; i < table.Columns.Count; i++)
                                {
                                    float value;
                                    try
                                    {
                                        value = Convert.ToSingle(table.Rows[row].ItemArray[i]);
                                    }
                                    catch
                                    {
                                        value = 0f;
                                        hadConversionError = true;
                                    }
                                    columns[i - 1].Add(value);
                                }
                            }
                            progress.Increment(0);
                        }
                    }
                    else
                    {
                        DataTable source = table;
                        List<float>[] target2 = columns;
                        // The matrix is indexed [series column, row - 3], and each parallel
                        // iteration writes only the cells of its own row.
                        float[,] matrix = new float[cells.Length, source.Rows.Count - 3];

                        Parallel.For(3, source.Rows.Count, row =>
                        {
                            try
                            {
                                string[] rowCells = new string[source.Columns.Count - 1];
                                Array.Copy(source.Rows[row].ItemArray, 1, rowCells, 0, rowCells.Length);
                                float[] values = Array.ConvertAll<string, float>(rowCells, float.Parse);
                                for (int k = 0; k < values.Length; k++)
                                {
                                    matrix[k, row - 3] = values[k];
                                }
                            }
                            catch
                            {
                                for (int k = 1; k < source.Columns.Count; k++)
                                {
                                    float value;
                                    try
                                    {
                                        value = Convert.ToSingle(source.Rows[row].ItemArray[k]);
                                    }
                                    catch
                                    {
                                        value = 0f;
                                        hadConversionError = true;
                                    }
                                    matrix[k - 1, row - 3] = value;
                                }
                            }
                            progress.Increment(0);
                        });

                        int matrixColumns = matrix.GetLength(0);
                        int rowCount = matrix.GetLength(1);
                        // Each list in target2 is filled by exactly one iteration, in ascending
                        // row order.
                        Parallel.For(0, matrixColumns, column =>
                        {
                            for (int k = 0; k < rowCount; k++)
                            {
                                target2[column].Add(matrix[column, k]);
                            }
                        });
                    }

                    string[] types = Array.ConvertAll(table.Rows[1].ItemArray, o => o.ToString());
                    string[] units = Array.ConvertAll(table.Rows[2].ItemArray, o => o.ToString());
                    string[] ids = Array.ConvertAll(table.Rows[0].ItemArray, o => o.ToString());

                    // Column 0 holds dates, so series start at column 1: the function comes from
                    // types[i] and units[i], the location ID is ids[i] trimmed, and the values are
                    // columns[i - 1]. Example: "IDs:\tA\tB" gives locations A and B under the
                    // types in the second row.
                    for (i = 1; i < table.Columns.Count; i++)
                    {
                        fn = target.GetOrAddFunction("General", types[i], units[i]);
                        id = ids[i];
                        if (id != null)
                        {
                            id = id.Trim();
                            tt = new TimeSeriesType() { ID = id, Fn = fn };
                            fn.Locations.Add(tt);
                            tt.SetData(dates, columns[i - 1], false);
                        }
                    }

                    // Each block's table and column lists are released before the next block,
                    // which keeps memory use near one block at a time.
                    table.Rows.Clear();
                    table = null;
                    for (i = 0; i < columns.Length; i++)
                    {
                        columns[i].Clear();
                        columns[i] = null;
                    }
                    columns = null;

                    if (formMain != null)
                    {
                        formMain.CloseBar();
                    }
                }

                // A single message covers every cell that was replaced by 0 anywhere in the file.
                if (hadConversionError)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6320"), MessageBoxIcon.Information);
                }
                return true;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                // Closing the reader also closes the stream under it, so the stream reference is
                // cleared to skip a second close.
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                    stream = null;
                }
                if (stream != null)
                {
                    stream.Close();
                }
                AppHelpers.ResetCursor();
            }
            return false;
        }
        #endregion

        #region Rainfall text data
        /// <summary>
        /// read a rainfall file with lines of: station, year, month, day, hour, minute, value
        /// </summary>
        internal bool LoadRainfallFile(string path, FileType target)
        {
            // Functions and series are built in memory and joined to target only at the end, so a
            // failed load adds nothing to target.
            FunctionType fn;
            string[] parts;
            string line, id;
            int lineNumber, i, start, end;
            char[] separators = { '\t', ',', ' ' };
            float value;
            DateTime date;
            FileStream stream = null;
            StreamReader reader = null;
            int step, stepCount;
            List<SeriesBuffer> buffers;
            SeriesBuffer buffer = null;
            FormMain formMain = AppContext.MainForm;
            int fieldCount = 7;

            try
            {
                ResetErrors();

                stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
                FileInfo info = new FileInfo(path);
                // The progress total assumes about 50 bytes per line, and dividing it by 29 makes
                // the bar move roughly 29 times over the file.
                step = (int)(info.Length / 50L);
                if (formMain != null)
                {
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6340"), Path.GetFileName(path)), step);
                }
                step /= 29;
                stepCount = 0;
                id = "";
                buffers = new List<SeriesBuffer>();

                line = reader.ReadLine();
                line = line.Trim();
                bool hasUnits = false;
                lineNumber = 0;
                fn = new FunctionType();
                // A first line beginning with ";" may carry the units in parentheses, e.g.
                // ";Rainfall (mm)" sets DataUnits to "mm"; such a line is skipped as a header
                // either way.
                if (line.StartsWith(";"))
                {
                    line = line.Substring(1);
                    start = line.IndexOf("(");
                    end = line.IndexOf(")");
                    if (start > 0 && end > 0)
                    {
                        fn.DataUnits = line.Substring(start + 1, end - start - 1);
                        hasUnits = true;
                    }
                    line = reader.ReadLine();
                    lineNumber = 1;
                }

                // Without units the user is asked for them, and the file on disk is rewritten with
                // a ";Rainfall (units)" line in front of its old text, so the next load finds
                // them. The reader is closed first, and reading restarts at the new header, which
                // the loop skips as a comment.
                if (!hasUnits)
                {
                    FormInput input = new FormInput(formMain, Localizer2.GetLocalizedString("6341"), Localizer2.GetLocalizedString("6342") + "\r\n\r\n" + Path.GetFileName(path) + "\r\n\r\n" + Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator()) { AllowEmpty = false };
                    DialogResult answer = input.ShowDialog();
                    input.Dispose();
                    // A cancelled prompt leaves the file as it is and loads nothing.
                    if (answer != DialogResult.OK)
                    {
                        if (formMain != null)
                        {
                            formMain.CloseBar();
                        }
                        return false;
                    }
                    fn.DataUnits = input.InputText;

                    reader.Close();
                    reader = null;
                    stream = null;

                    line = File.ReadAllText(path, AppHelpers.DefaultEncoding());
                    File.WriteAllText(path, ";Rainfall (" + fn.DataUnits + ")\r\n", AppHelpers.DefaultEncoding());
                    File.AppendAllText(path, line, AppHelpers.DefaultEncoding());
                    line = null;

                    stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
                    line = reader.ReadLine();
                }

                while (line != null)
                {
                    stepCount++;
                    lineNumber++;
                    if (stepCount > step)
                    {
                        if (formMain != null)
                        {
                            formMain.Step(lineNumber);
                        }
                        stepCount = 0;
                    }

                    // Empty lines are skipped before trimming; lines that are blank after trimming
                    // or start with ";" are skipped below.
                    if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    line = line.Trim();
                    if (line.StartsWith(";") || line == "")
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    // Exactly seven fields are needed; any other line is logged with its line
                    // number and skipped.
                    parts = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != fieldCount)
                    {
                        AddErrors(string.Format(Localizer2.GetLocalizedString("6344"), lineNumber + 1, line));
                        line = reader.ReadLine();
                        continue;
                    }

                    // Consecutive lines of one station reuse the current buffer; a change of
                    // station searches the buffers through AppHelpers.EqualsIgnoreCaseTrimmed, so
                    // a station's lines need not be contiguous.
                    if (id == "" || id != parts[0])
                    {
                        id = parts[0];
                        for (i = 0; i < buffers.Count; i++)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(id, buffers[i].Key))
                            {
                                buffer = buffers[i];
                                break;
                            }
                        }
                        if (i >= buffers.Count)
                        {
                            buffer = new SeriesBuffer(id);
                            buffers.Add(buffer);
                        }
                    }

                    // An hour of "24" is moved to hour 0 of the next day, e.g. day 30 of a 30-day
                    // month at 24 becomes day 1 of the next month at 0; an invalid date leaves the
                    // parts unchanged for the check below.
                    if (parts[4] == "24")
                    {
                        try
                        {
                            date = new DateTime(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]), Convert.ToInt32(parts[3]));
                            date = date.AddDays(1d);
                            parts[1] = date.Year.ToString();
                            parts[2] = date.Month.ToString();
                            parts[3] = date.Day.ToString();
                            parts[4] = "0";
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // Fields 1 to 5 are year, month, day, hour and minute, with seconds fixed
                        // at zero.
                        date = new DateTime(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]), Convert.ToInt32(parts[3]), Convert.ToInt32(parts[4]), Convert.ToInt32(parts[5]), 0);
                        buffer.Dates.Add(date);
                    }
                    catch
                    {
                        // A date that does not form a valid DateTime is logged as month/day/year
                        // hour:minute.
                        line = parts[2] + "/" + parts[3] + "/" + parts[1] + " " + parts[4] + ":" + parts[5];
                        AddErrors(Localizer2.GetLocalizedString("6346") + line);
                        continue;
                    }

                    try
                    {
                        // An unparsable value is logged and stored as 0, so Dates and Values keep
                        // the same length.
                        value = Convert.ToSingle(parts[6]);
                    }
                    catch
                    {
                        AddErrors(Localizer2.GetLocalizedString("4474") + parts[6]);
                        value = 0f;
                    }
                    buffer.Values.Add(value);

                    line = reader.ReadLine();
                }

                if (formMain != null)
                {
                    formMain.CloseBar();
                }

                // Each station becomes one location of a single rainfall function, which
                // AddFunction appends; it throws when the file already holds a General function
                // with this label and units, and the catch below then shows the error.
                for (i = 0; i < buffers.Count; i++)
                {
                    buffer = buffers[i];
                    fn.GetOrAddLocation(buffer.Key).SetData(buffer.Dates, buffer.Values, true);
                }

                fn.Type = GigaChart.DefaultFileLabel();
                fn.IsRainfall = true;
                fn.Category = "General";
                target.AddFunction(fn);
                return true;
            }
            catch (Exception ex)
            {
                // Running out of memory gets its own message; other exceptions show the generic
                // error dialog.
                if (ex is OutOfMemoryException)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6347"), MessageBoxIcon.Error);
                }
                else
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
                if (formMain != null)
                {
                    formMain.CloseBar();
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                // Errors gathered by AddErrors are shown once, after the streams are closed.
                if (hasError)
                {
                    ShowErrors();
                }
            }
            return false;
        }
        #endregion

        #region NCDC data
        /// <summary>
        /// Reads legacy hourly, hourly and 15-minute fixed-width records, one station-day per line;
        /// records whose count field does not fit the format are skipped without an error. Raw
        /// integers are divided by 10, -99999 marks a missing value, and zero points are inserted
        /// so that rain is followed by a zero after a gap. All stations go into one General
        /// rainfall function in "mm"; no station data returns false.
        /// </summary>
        internal bool LoadFixedWidthRainfall(string path, FileType target)
        {
            FunctionType ct;
            int year, month, day, recordCount, hour, minute, seconds;
            Dictionary<string, int> dic = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            List<SeriesData> tsDatas = new List<SeriesData>();
            SeriesData series;
            int num3, valueCount, index, rawValue;
            DateTime dayStart, dateTime, previousDay;
            float value, previousValue;
            TimeSpan span;
            string lastKey;
            FileFormat format = target.Format;
            FormMain formMain = AppContext.MainForm;

            ResetErrors();

            string[] strArray = AppHelpers.ReadTextLines(path);
            formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6348"), path), strArray.Length);
            int stepCount;
            // Progress moves about 29 times over the file, and at least every line for files under
            // 29 lines.
            int count = strArray.Length / 29;
            if (count <= 0)
            {
                count = 1;
            }
            int GlobelTotal = 0;
            stepCount = 0;
            previousValue = 0f;
            lastKey = null;
            previousDay = DateTime.Now;
            foreach (string str4 in strArray)
            {
                stepCount++;
                GlobelTotal++;
                if (stepCount > count)
                {
                    formMain.Step(GlobelTotal);
                    stepCount = 0;
                }
                if (string.IsNullOrEmpty(str4))
                {
                    continue;
                }
                try
                {
                    recordCount = 0;
                    day = 0;
                    month = 0;
                    year = 0;
                    string station;

                    // ParseNcdcHeader returns 5 only when station, date and count all parsed;
                    // anything less is logged with the line number.
                    if (ParseNcdcHeader(str4, format, out station, ref year, ref month, ref day, ref recordCount) < 5)
                    {
                        AddErrors(string.Format(Localizer2.GetLocalizedString("6349"), GlobelTotal, str4));
                        continue;
                    }
                    if (format == FileFormat.FileNCDCLegacyHourly && recordCount != 123)
                    {
                        continue;
                    }
                    if (format == FileFormat.FileNCDC15M && recordCount != 159)
                    {
                        continue;
                    }
                    if (format == FileFormat.FileNCDCHPD && recordCount != 123 && recordCount != 262)
                    {
                        continue;
                    }
                    dayStart = new DateTime(year, month, day, 0, 0, 0);

                    // Station keys compare without regard to case; dic holds each station's index
                    // in tsDatas.
                    if (dic.ContainsKey(station))
                    {
                        dic.TryGetValue(station, out index);
                        // SeriesData is a struct, so this is a copy, but its Dates and Values
                        // lists are the same objects as in tsDatas, so points added through series
                        // are kept.
                        series = tsDatas[index];
                    }
                    else
                    {
                        index = tsDatas.Count;
                        series = new SeriesData()
                        {
                            Key = station.ToString(),
                            Dates = new List<DateTime>(),
                            Values = new List<float>()
                        };
                        dic.Add(station, index);
                        tsDatas.Add(series);
                    }
                    // When the same station continues after a gap of more than one day and the
                    // previous record ended on a positive value, a zero is placed one Interval
                    // after the last stored point.
                    if (lastKey == series.Key)
                    {
                        span = dayStart - previousDay;
                        if (span.TotalDays > 1.0 && previousValue > 0f)
                        {
                            dateTime = series.Dates[series.Dates.Count - 1];
                            dateTime = dateTime.AddSeconds((double)Interval);
                            series.Dates.Add(dateTime);
                            series.Values.Add(0f);
                        }
                    }
                    lastKey = series.Key;
                    previousDay = dayStart;
                    value = 0f;
                    hour = 0;
                    minute = 0;

                    valueCount = 24;
                    int position;
                    // Values start at position 17 in legacy hourly records and 18 otherwise, each
                    // six characters wide with a step of seven; e.g. the third hourly value is
                    // read at 18 + 2 × 7 = 32.
                    if (format == FileFormat.FileNCDCLegacyHourly)
                    {
                        position = 17;
                    }
                    else
                    {
                        position = 18;
                    }
                    // 15-minute records hold 96 values, the others 24.
                    if (format == FileFormat.FileNCDC15M)
                    {
                        valueCount = 96;
                    }
                    for (num3 = 1; num3 <= valueCount; num3++)
                    {
                        rawValue = Convert.ToInt32(str4.Substring(position, 6));
                        position += 7;
                        bool isMissing;
                        if (rawValue == -99999)
                        {
                            isMissing = true;
                        }
                        else
                        {
                            isMissing = false;
                        }
                        if (!isMissing)
                        {
                            // Example: a raw 25 is stored as 2.5 at the record day plus hour and
                            // minute.
                            value = rawValue / 10f;
                            seconds = 3600 * hour + 60 * minute;
                            dateTime = dayStart.AddSeconds((double)seconds);
                            series.Dates.Add(dateTime);
                            series.Values.Add(value);
                        }
                        else
                        {
                            // A missing value right after a positive point closes the rain with a
                            // zero at this time; missing values after a zero point add nothing.
                            if (series.Values.Count > 0)
                            {
                                value = series.Values[series.Values.Count - 1];
                            }
                            else
                            {
                                value = 0f;
                            }
                            if (value > 0f)
                            {
                                seconds = 3600 * hour + 60 * minute;
                                dateTime = dayStart.AddSeconds((double)seconds);
                                series.Dates.Add(dateTime);
                                series.Values.Add(0f);
                            }
                        }
                        // 15-minute values advance by a quarter hour, rolling 60 minutes into the
                        // next hour; the other formats advance one hour per value.
                        if (format == FileFormat.FileNCDC15M)
                        {
                            minute += 15;
                            if (minute == 60)
                            {
                                minute = 0;
                                hour++;
                            }
                        }
                        else
                        {
                            hour++;
                        }
                    }
                    // The record's final value, or the last stored value when it was missing,
                    // feeds the gap test on the next record.
                    previousValue = value;
                }
                catch
                {
                    AddErrors(string.Format(Localizer2.GetLocalizedString("6349"), GlobelTotal, str4));
                }
            }
            formMain.CloseBar();
            if (hasError)
            {
                ShowErrors();
            }
            if (tsDatas.Count == 0)
            {
                return false;
            }
            ct = target.GetOrAddFunction("General", GigaChart.DefaultFileLabel(), "mm");

            ct.IsRainfall = true;
            ct.TimeUnits = "min";
            // A series ending on a positive value gets a closing zero one Interval after its last
            // point.
            for (int k = 0; k < tsDatas.Count; k++)
            {
                if (tsDatas[k].Values.Count > 0)
                {
                    previousValue = tsDatas[k].Values[tsDatas[k].Values.Count - 1];
                    if (previousValue > 0f)
                    {
                        previousDay = tsDatas[k].Dates[tsDatas[k].Dates.Count - 1];
                        previousDay = previousDay.AddSeconds((double)Interval);
                        tsDatas[k].Dates.Add(previousDay);
                        tsDatas[k].Values.Add(0f);
                    }
                }

                TimeSeriesType timeSeriesType = ct.GetOrAddLocation(tsDatas[k].Key);
                timeSeriesType.IsLoaded = true;
                timeSeriesType.SetData(tsDatas[k].Dates, tsDatas[k].Values, true);
            }
            return true;
        }

        /// <summary>
        /// Clears the error state; each loader calls it before parsing, so ShowErrors reports only
        /// the current load.
        /// </summary>
        private void ResetErrors()
        {
            hasError = false;
            ErrList.Clear();
            TotalError = 0;
        }

        /// <summary>
        /// Every call counts the error and sets hasError, but the message is stored only while
        /// TotalError is below MaxErr, so at most 99 messages are kept; e.g. the 100th error is
        /// counted but its text is dropped.
        /// </summary>
        private void AddErrors(string message)
        {
            TotalError++;
            hasError = true;
            if (TotalError < MaxErr)
            {
                ErrList.Add(message);
            }
        }

        /// <summary>
        /// Shows the stored messages in a read-only text editor and appends a localized line with
        /// the count beyond MaxErr when the total exceeds it; nothing is shown when no message was
        /// stored.
        /// </summary>
        private void ShowErrors()
        {
            StringBuilder sb = new StringBuilder();
            if (ErrList.Count > 0)
            {
                for (int i = 0; i < ErrList.Count; i++)
                {
                    sb.AppendLine(ErrList[i]);
                }
                string report = sb.ToString();
                if (TotalError > MaxErr)
                {
                    report += string.Format(Localizer2.GetLocalizedString("6350"), TotalError - MaxErr);
                }
                FormTextEditor editor = new FormTextEditor(AppContext.MainForm, true, Localizer2.GetLocalizedString("6351"));
                editor.SetText(report);
                editor.AllowEdit = false;
                editor.ShowDialog();
            }
        }

        /// <summary>
        /// Reads NCDC lines in fixed, space or comma layout: each line starts with "15M" or "HPD",
        /// has an eight-character station at position 3, a date, and then repeated hour, minute,
        /// value and two flag fields. Values are divided by 100, only positive values that are not
        /// missing are stored, and FillMissingWithZero adds zeros around gaps. Flags 'a' and 'A'
        /// spread an accumulated total over the span between them. All stations go into one General
        /// rainfall function in "in".
        /// </summary>
        internal bool LoadNcdcSeries(string path, FileType target)
        {
            FunctionType fn;
            string stationId;
            int year, month, day, parsed;
            DateTime lastDate, date, accumulationStart;
            SeriesData series;
            List<SeriesData> seriesList = new List<SeriesData>();
            FileFormat format = target.Format;
            int index, position, hour, minute;
            char flag1, flag2;
            float value, rawValue;
            bool isMissing;
            string lastStationId = null;
            float lastValue = 0f;
            lastDate = DateTime.Now;
            FormMain formMain = AppContext.MainForm;

            // Other formats are refused before the file is read.
            if (format != FileFormat.FileNcdcFixed && format != FileFormat.FileNcdcSpaced && format != FileFormat.FileNcdcComma)
            {
                return false;
            }

            ResetErrors();
            accumulationStart = default(DateTime);
            string[] lines = AppHelpers.ReadTextLines(path);
            // The function is created before parsing, so it exists in target even if no line
            // yields data.
            fn = target.GetOrAddFunction("General", GigaChart.DefaultFileLabel(), "in");
            fn.IsRainfall = true;
            fn.TimeUnits = "min";
            if (formMain != null)
            {
                formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6348"), path), lines.Length);
            }
            int stepCount;
            int step = lines.Length / 29;
            if (step <= 0)
            {
                step = 1;
            }
            int lineNumber = 0;
            stepCount = 0;
            parsed = 0;
            day = 0;
            month = 0;
            year = 0;

            foreach (string line in lines)
            {
                stepCount++;
                lineNumber++;
                if (stepCount > step && formMain != null)
                {
                    formMain.Step(lineNumber);
                    stepCount = 0;
                }

                // The record prefix only fills an empty Description; a line with neither prefix is
                // logged and skipped.
                if (line.StartsWith("15M"))
                {
                    if (string.IsNullOrEmpty(target.Description))
                    {
                        target.Description = "NCDC 15 minute time series data.";
                    }
                }
                else if (line.StartsWith("HPD"))
                {
                    if (string.IsNullOrEmpty(target.Description))
                    {
                        target.Description = "NCDC one hour time series data.";
                    }
                }
                else
                {
                    AddErrors(string.Format(Localizer2.GetLocalizedString("6352"), lineNumber) + line);
                    continue;
                }

                stationId = line.Substring(3, 8);
                // A new station is appended and then found again to get its index; the copy shares
                // its lists with the stored element as in LoadFixedWidthRainfall.
                index = FindSeriesIndex(seriesList, stationId);
                if (index >= 0)
                {
                    series = seriesList[index];
                }
                else
                {
                    seriesList.Add(new SeriesData(stationId));
                    index = FindSeriesIndex(seriesList, stationId);
                    series = seriesList[index];
                }

                switch (format)
                {
                    case FileFormat.FileNcdcFixed:
                        // Fixed layout: year from position 17, month from 21, day from 23, a count
                        // from 27, and values from 30; the line must be longer than 30 characters.
                        position = 30;
                        if (line.Length <= 30)
                        {
                            AddErrors(string.Format(Localizer2.GetLocalizedString("6353"), lineNumber) + line);
                            continue;
                        }
                        if (ParseFixedDate(line, ref year, ref month, ref day, ref parsed) < 4)
                        {
                            continue;
                        }
                        break;
                    case FileFormat.FileNcdcSpaced:
                        // Delimited layouts: year from position 18, then separator-led month and
                        // day ending at position 27, and values from 28.
                        position = 28;
                        if (line.Length <= 28)
                        {
                            AddErrors(string.Format(Localizer2.GetLocalizedString("6353"), lineNumber) + line);
                            continue;
                        }
                        if (ParseDelimitedDate(line, ref year, ref month, ref day, ' ') < 3)
                        {
                            continue;
                        }
                        break;
                    case FileFormat.FileNcdcComma:
                        position = 28;
                        if (line.Length <= 28)
                        {
                            AddErrors(string.Format(Localizer2.GetLocalizedString("6353"), lineNumber) + line);
                            continue;
                        }
                        if (ParseDelimitedDate(line, ref year, ref month, ref day, ',') < 3)
                        {
                            continue;
                        }
                        break;
                    default:
                        continue;
                }

                // Each value group is 12 characters in the fixed layout (hour 2, minute 2, value
                // 6, two flags) and 16 in the delimited ones, where each field is led by the
                // separator. Parsing of a line stops at the first group that is incomplete or has
                // no hour below 25.
                while (position < line.Length)
                {
                    flag1 = '\0';
                    flag2 = '\0';
                    rawValue = 99999f;
                    // Defaults before each group: hour 25 marks that no hour was read, and 99999
                    // is the raw value for missing.
                    hour = 25;
                    minute = 0;

                    switch (format)
                    {
                        case FileFormat.FileNcdcFixed:
                            parsed = ParseFixedValue(line, position, ref hour, ref minute, ref rawValue, ref flag1, ref flag2);
                            position += 12;
                            break;
                        case FileFormat.FileNcdcSpaced:
                            parsed = ParseDelimitedValue(line, position, ref hour, ref minute, ref rawValue, ref flag1, ref flag2, ' ');
                            position += 16;
                            break;
                        case FileFormat.FileNcdcComma:
                            parsed = ParseDelimitedValue(line, position, ref hour, ref minute, ref rawValue, ref flag1, ref flag2, ',');
                            position += 16;
                            break;
                        default:
                            parsed = 0;
                            break;
                    }

                    if (parsed < 5 || hour >= 25)
                    {
                        break;
                    }

                    // Flags '{', '}', '[' and ']' make the value missing through Condition, as do
                    // 'M' and 'm'; otherwise only a raw 99999 counts as missing.
                    SetCondition(flag1);
                    if (Condition == RoleKind.Option2 || Condition == RoleKind.Option3 || flag1 == 'M' || flag1 == 'm')
                    {
                        isMissing = true;
                    }
                    else
                    {
                        isMissing = rawValue == 99999f;
                    }

                    try
                    {
                        // 24:00 becomes 00:00 of the next day, and year, month and day stay
                        // advanced for the remaining groups of the line.
                        if (hour == 24 && minute == 0)
                        {
                            date = new DateTime(year, month, day);
                            date = date.AddDays(1d);
                            year = date.Year;
                            month = date.Month;
                            day = date.Day;
                            hour = 0;
                        }
                        date = new DateTime(year, month, day, hour, minute, 0);
                        // 'a' opens an accumulation: zeros close any earlier rain and the start
                        // time is kept for the closing 'A'.
                        if (flag1 == 'a')
                        {
                            FillMissingWithZero(series, date, lastStationId, lastDate, lastValue);
                            accumulationStart = new DateTime(year, month, day, hour, minute, 0);
                        }
                        else if (flag1 == 'A')
                        {
                            // 'A' closes it: DistributeAccumulated spreads the raw total, and
                            // rawValue comes back as the amount per step, which becomes lastValue.
                            DistributeAccumulated(series, date, accumulationStart, ref rawValue);
                            lastStationId = series.Key;
                            lastDate = date;
                            lastValue = rawValue;
                        }
                        else
                        {
                            // Ordinary values, e.g. raw 35 gives 0.35; zero and missing values add
                            // no point.
                            value = rawValue / 100f;
                            if (value > 0f && !isMissing)
                            {
                                FillMissingWithZero(series, date, lastStationId, lastDate, lastValue);
                                lastStationId = series.Key;
                                lastDate = date;
                                lastValue = value;
                                series.Dates.Add(date);
                                series.Values.Add(value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.ToString());
                        AddErrors(string.Format(Localizer2.GetLocalizedString("6354"), lineNumber) + line);
                        break;
                    }

                    // Closing flags set Condition back to Option0 after the group.
                    if (flag1 == 'A' || flag1 == '}' || flag1 == ']')
                    {
                        Condition = RoleKind.Option0;
                    }
                }
            }

            if (formMain != null)
            {
                formMain.CloseBar();
            }
            if (hasError && formMain != null)
            {
                ShowErrors();
            }
            if (seriesList.Count == 0)
            {
                return false;
            }
            // Every station gets a location marked loaded; only stations with values receive data,
            // with a closing zero one Interval after a positive last value.
            for (int i = 0; i < seriesList.Count; i++)
            {
                TimeSeriesType tt = fn.GetOrAddLocation(seriesList[i].Key);
                tt.IsLoaded = true;
                if (seriesList[i].Values != null && seriesList[i].Values.Count > 0)
                {
                    lastValue = seriesList[i].Values[seriesList[i].Values.Count - 1];
                    if (lastValue > 0f)
                    {
                        lastDate = seriesList[i].Dates[seriesList[i].Dates.Count - 1];
                        lastDate = lastDate.AddSeconds((double)Interval);
                        seriesList[i].Dates.Add(lastDate);
                        seriesList[i].Values.Add(0f);
                    }
                    tt.SetData(seriesList[i].Dates, seriesList[i].Values, true);
                }
            }
            return true;
        }

        /// <summary>
        /// 'A' and 'a' give Option1, square brackets Option3, braces Option2, and every other flag
        /// Option0.
        /// </summary>
        private void SetCondition(char flag)
        {
            switch (flag)
            {
                case 'A':
                case 'a':
                    Condition = RoleKind.Option1;
                    break;
                case '[':
                case ']':
                    Condition = RoleKind.Option3;
                    break;
                case '{':
                case '}':
                    Condition = RoleKind.Option2;
                    break;
                default:
                    Condition = RoleKind.Option0;
                    break;
            }
        }

        /// <summary>
        /// distribute missing accumulated rainfall 
        /// </summary>
        /// <param name="series"></param>
        /// <param name="current">current date time</param>
        /// <param name="start">start time of missing point</param>
        /// <param name="amount"></param>
        private void DistributeAccumulated(SeriesData series, DateTime current, DateTime start, ref float amount)
        {
            int num;
            int num2;
            // A default start (year 1) means no 'a' flag has been seen, and -99999 is a missing
            // total; both return with the series and amount unchanged.
            if (start.Year == 1)
            {
                return;
            }
            if (amount == -99999f)
            {
                return;
            }
            if (series.Dates.Count > 0)
            {
                num2 = series.Dates.Count - 1;
                DateTime time = series.Dates[num2];
                // The start moves up to the last stored point when that point is later, so spread
                // values do not begin before existing data.
                if (start < time)
                {
                    start = time;
                }
            }
            TimeSpan span = current - start;
            // Example with Interval 3600: start 01:00 and current 04:00 give 3 + 1 = 4 steps, and
            // a raw total of 200 becomes 200 / 4 / 100 = 0.5 at 01:00, 02:00, 03:00 and 04:00.
            num = ((int)((span.TotalSeconds / ((double)Interval)) + 1.0));
            amount = (amount / ((float)num)) / 100f;
            // A total of zero adds no points but still returns 0 as the amount.
            if (amount > 0f)
            {
                DateTime dateTime = start.AddSeconds(0.0);
                num2 = 0;
                while (num2 < num)
                {
                    series.Dates.Add(dateTime);
                    series.Values.Add(amount);
                    dateTime = dateTime.AddSeconds((double)Interval);
                    num2++;
                }
            }
        }

        /// <summary>
        /// Returns how many of year, month, day and count parsed before the first failure; fields
        /// read before the failure keep their new values, and the caller needs all four.
        /// </summary>
        private int ParseFixedDate(string line, ref int year, ref int month, ref int day, ref int count)
        {
            int num2;
            num2 = 0;
            try
            {
                string s = line.Substring(0x11, 4);
                year = Convert.ToInt32(s);
                num2 = 1;
                s = line.Substring(0x15, 2);
                month = Convert.ToInt32(s);
                num2 = 2;
                s = line.Substring(0x17, 4);
                day = Convert.ToInt32(s);
                num2 = 3;
                s = line.Substring(0x1b, 3);
                count = Convert.ToInt32(s);
                num2 = 4;
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
            return num2;
        }

        /// <summary>
        /// Returns 1, 2 or 3 as year, month and day are read; a missing separator at position 22 or
        /// 25 stops early, and the caller needs 3.
        /// </summary>
        private int ParseDelimitedDate(string line, ref int year, ref int month, ref int day, char separator)
        {
            int num;
            num = 0;
            try
            {
                int num3 = 0x12;
                string s = line.Substring(num3, 4);
                year = Convert.ToInt32(s);
                num3 = 0x16;
                num = 1;
                if (line[num3] == separator)
                {
                    num3++;
                    s = line.Substring(num3, 2);
                    month = Convert.ToInt32(s);
                    num3 += 2;
                    num = 2;
                    if (line[num3] == separator)
                    {
                        num3++;
                        s = line.Substring(num3, 2);
                        day = Convert.ToInt32(s);
                        num = 3;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
            return num;
        }

        /// <summary>
        /// Reads a two-digit hour, a two-digit minute and a six-character value from position, then
        /// up to two flag characters; the return value counts fields read, so 5 means both flags
        /// were present. Fields read before a failure keep their new values.
        /// </summary>
        private int ParseFixedValue(string line, int position, ref int hour, ref int minute, ref float value, ref char flag1, ref char flag2)
        {
            int num;
            num = 0;
            try
            {
                string s;
                int startIndex = position;
                s = line.Substring(startIndex, 2);
                hour = Convert.ToInt32(s);
                startIndex += 2;
                num = 1;
                s = line.Substring(startIndex, 2);
                minute = Convert.ToInt32(s);
                startIndex += 2;
                num = 2;
                s = line.Substring(startIndex, 6);
                value = Convert.ToSingle(s);
                startIndex += 6;
                num = 3;
                if (startIndex < line.Length)
                {
                    flag1 = line[startIndex];
                    num = 4;
                    startIndex++;
                    if (startIndex >= line.Length)
                    {
                        return num;
                    }
                    flag2 = line[startIndex];
                    num = 5;
                }
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
            return num;
        }

        /// <summary>
        /// Same count as ParseFixedValue, but each field must be led by the separator; a missing
        /// separator returns the count reached so far.
        /// </summary>
        private int ParseDelimitedValue(string line, int position, ref int hour, ref int minute, ref float value, ref char flag1, ref char flag2, char separator)
        {
            int num;
            num = 0;
            try
            {
                string s;
                int startIndex = position;
                if (line[startIndex] != separator)
                {
                    return num;
                }
                startIndex++;
                s = line.Substring(startIndex, 2);
                hour = Convert.ToInt32(s);
                startIndex += 2;
                num = 1;
                s = line.Substring(startIndex, 2);
                minute = Convert.ToInt32(s);
                startIndex += 2;
                num = 2;
                if (line[startIndex] != separator)
                {
                    return num;
                }
                startIndex++;
                s = line.Substring(startIndex, 6);
                value = Convert.ToSingle(s);
                startIndex += 6;
                num = 3;
                if (line[startIndex] != separator)
                {
                    return num;
                }
                startIndex++;
                flag1 = line[startIndex];
                num = 4;
                startIndex++;
                if (line[startIndex] != separator)
                {
                    return num;
                }
                startIndex++;
                flag2 = line[startIndex];
                num = 5;
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
            return num;
        }

        /// <summary>
        /// fill the missing points with zero value
        /// </summary>
        private void FillMissingWithZero(SeriesData series, DateTime current, string lastKey, DateTime lastDate, float lastValue)
        {
            DateTime time;
            // The first point of a series is preceded by a zero one Interval earlier.
            if (series.Dates.Count == 0)
            {
                time = current.AddSeconds((double)-Interval);
                series.Dates.Add(time);
                series.Values.Add(0f);
            }
            else
            {
                // Gaps are filled only when the last stored value came from this station and was
                // positive. Example with Interval 3600: last 0.2 at 02:00 and current 06:00 give a
                // gap of 4 h, so a zero goes at 03:00 and, since the gap exceeds 2 h, another at
                // 05:00.
                if (lastKey == series.Key)
                {
                    TimeSpan span = current - lastDate;
                    if (span.TotalSeconds > (double)Interval && lastValue > 0f)
                    {
                        time = series.Dates[series.Dates.Count - 1];
                        time = time.AddSeconds((double)Interval);
                        series.Dates.Add(time);
                        series.Values.Add(0f);
                        if (span.TotalSeconds > (double)(Interval * 2))
                        {
                            time = current.AddSeconds((double)-Interval);
                            series.Dates.Add(time);
                            series.Values.Add(0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 5 when station (first seven characters), year, month, day and count all parse.
        /// Legacy hourly years are three digits: below 100 adds 2000, otherwise 1000, e.g. "005"
        /// gives 2005 and "987" gives 1987; the other formats read a four-digit year.
        /// </summary>
        private int ParseNcdcHeader(string line, FileFormat format, out string station, ref int year, ref int month, ref int day, ref int count)
        {
            int num;
            int startIndex;
            num = 0;
            station = null;
            startIndex = 0;
            try
            {
                string str = line.Substring(0, 7);
                station = str;
                startIndex += 7;
                num = 1;
                if (format == FileFormat.FileNCDCLegacyHourly)
                {
                    str = line.Substring(startIndex, 3);
                    year = Convert.ToInt32(str);
                    startIndex += 3;
                    if (year < 100)
                    {
                        year += 2000;
                    }
                    else
                    {
                        year += 1000;
                    }
                }
                else
                {
                    str = line.Substring(startIndex, 4);
                    year = Convert.ToInt32(str);
                    startIndex += 4;
                }
                num = 2;
                str = line.Substring(startIndex, 2);
                month = Convert.ToInt32(str);
                startIndex += 2;
                num = 3;
                str = line.Substring(startIndex, 2);
                day = Convert.ToInt32(str);
                startIndex += 2;
                num = 4;
                str = line.Substring(startIndex, 3);
                count = Convert.ToInt32(str);
                startIndex += 3;
                num = 5;
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
            return num;
        }

        /// <summary>
        /// Parsing is done by SwmmTimeSeriesFile, which reports through AddErrors; the collected
        /// messages are shown once after the import.
        /// </summary>
        internal bool LoadFromExternalFile(string path, FileType target)
        {
            ResetErrors();
            SwmmTimeSeriesFile file = new SwmmTimeSeriesFile(path, target);
            bool loaded = file.Import(new Action<string>(AddErrors));
            if (hasError)
            {
                ShowErrors();
            }
            return loaded;
        }

        /// <summary>
        /// Exact, case-sensitive key comparison, unlike the dictionary used in
        /// LoadFixedWidthRainfall; -1 when no series matches.
        /// </summary>
        private int FindSeriesIndex(List<SeriesData> list, string key)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region Simulation output
        /// <summary>
        /// Reads only the header of a binary results file and builds functions and locations from
        /// it; no result values are read here. A file whose first integer equals the magic number
        /// below is handed to BinaryFileLoader. Otherwise the trailer supplies offsets, period
        /// count, error code and a closing number, and the file is refused when the opening and
        /// closing numbers differ, the error code is nonzero, there are no periods, or the variable
        /// counts do not fit the expected lists.
        /// </summary>
        private bool LoadSwmmOutput(bool mergeData)
        {
            FileStream stream = null;
            BinaryReader reader = null;

            try
            {
                if (FilePath == null || !File.Exists(FilePath))
                {
                    return false;
                }

                stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                // Files shorter than 56 bytes are refused.
                if (stream.Length < 56L)
                {
                    return false;
                }

                reader = new BinaryReader(stream);
                if (reader.ReadInt32() == 516114521)
                {
                    return BinaryFileLoader.LoadFileHeader(reader, this, mergeData);
                }

                // The trailer is the last six 4-byte integers, 24 bytes; the third one is read and
                // discarded.
                reader.BaseStream.Seek(-24L, SeekOrigin.End);
                int idPosition = reader.ReadInt32();
                int propertyPosition = reader.ReadInt32();
                reader.ReadInt32();
                int periodCount = reader.ReadInt32();
                int errorCode = reader.ReadInt32();
                int magicEnd = reader.ReadInt32();

                reader.BaseStream.Seek(0L, SeekOrigin.Begin);
                // The first integer of the file must equal the last integer of the trailer.
                if (reader.ReadInt32() != magicEnd)
                {
                    return false;
                }
                if (errorCode != 0)
                {
                    return false;
                }
                if (periodCount == 0)
                {
                    return false;
                }

                int version = reader.ReadInt32();
                int flowUnits = reader.ReadInt32();
                int subcatchCount = reader.ReadInt32();
                int nodeCount = reader.ReadInt32();
                int linkCount = reader.ReadInt32();
                int pollutantCount = reader.ReadInt32();

                // Seeks past the property block using the coefficients in the formula, in
                // RECORDSIZE-byte words. Example: 2 subcatchments, 3 nodes and 1 link give (2 + 2
                // + 9 + 4 + 5 + 6) × 4 = 112 bytes past propertyPosition.
                int position = (subcatchCount + 2 + 3 * nodeCount + 4 + 5 * linkCount + 6) * RECORDSIZE + propertyPosition;
                reader.BaseStream.Seek((long)position, SeekOrigin.Begin);

                // Each variable count is followed by that many codes, which are skipped.
                int subcatchVarCount = reader.ReadInt32();
                for (int i = 0; i < subcatchVarCount; i++)
                {
                    reader.ReadInt32();
                }
                int nodeVarCount = reader.ReadInt32();
                for (int i = 0; i < nodeVarCount; i++)
                {
                    reader.ReadInt32();
                }
                int linkVarCount = reader.ReadInt32();
                for (int i = 0; i < linkVarCount; i++)
                {
                    reader.ReadInt32();
                }
                int systemVarCount = reader.ReadInt32();

                int subcatchVars = version >= 51000 ? SUBVARS2 : SUBVARS1;

                // Example at version 51000 with 2 pollutants: exactly 10 subcatchment, 8 node and
                // 7 link variables are required.
                if (subcatchVarCount != subcatchVars + pollutantCount || nodeVarCount != NODEVARS + pollutantCount || linkVarCount != LINKVARS + pollutantCount)
                {
                    return false;
                }

                List<string> subcatchIds = new List<string>();
                List<string> nodeIds = new List<string>();
                List<string> linkIds = new List<string>();
                List<string> pollutantNames = new List<string>();
                List<string> pollutantUnits = new List<string>();

                // Names start at idPosition, each read by ReadString, in the order subcatchments,
                // nodes, links and pollutants, followed by one unit code per pollutant.
                reader.BaseStream.Seek((long)idPosition, SeekOrigin.Begin);
                for (int i = 0; i < subcatchCount; i++)
                {
                    subcatchIds.Add(ReadString(reader));
                }
                for (int i = 0; i < nodeCount; i++)
                {
                    nodeIds.Add(ReadString(reader));
                }
                for (int i = 0; i < linkCount; i++)
                {
                    linkIds.Add(ReadString(reader));
                }
                for (int i = 0; i < pollutantCount; i++)
                {
                    pollutantNames.Add(ReadString(reader));
                }
                for (int i = 0; i < pollutantCount; i++)
                {
                    int code = reader.ReadInt32();
                    switch (code)
                    {
                        // Code -1 gets a localized unit only when CheckWaterAge recognises the
                        // last pollutant, and an empty unit otherwise.
                        case -1:
                            if (CheckWaterAge(pollutantNames))
                            {
                                pollutantUnits.Add(Localizer2.GetLocalizedString("4296"));
                            }
                            else
                            {
                                pollutantUnits.Add(string.Empty);
                            }
                            break;
                        case 0:
                            pollutantUnits.Add(Localizer2.GetLocalizedString("6359"));
                            break;
                        case 1:
                            pollutantUnits.Add(Localizer2.GetLocalizedString("6360"));
                            break;
                        case 2:
                            pollutantUnits.Add(Localizer2.GetLocalizedString("6361"));
                            break;
                    }
                }

                // Times are cleared, so IsLoaded is false until times are read elsewhere.
                m_NumPoints = periodCount;
                TimeArray = null;
                TimeOA = null;

                // The header has been read completely, so the file is closed before the functions
                // are built.
                reader.Close();
                reader = null;
                stream = null;

                string flowLabel = string.Empty;
                bool isMetric = false;
                // Flow unit codes 3, 4 and 5 set isMetric, which picks metric labels for every
                // group below.
                switch (flowUnits)
                {
                    case 0:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("6362", 0);
                        break;
                    case 1:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("6363", 1);
                        break;
                    case 2:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("6364", 2);
                        break;
                    case 3:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("8010", 3);
                        isMetric = true;
                        break;
                    case 4:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("6365", 4);
                        isMetric = true;
                        break;
                    case 5:
                        flowLabel = FieldCatalog.GetFlowUnitLabel("6366", 5);
                        isMetric = true;
                        break;
                }
                flowLabel = flowLabel.Trim();

                // Functions from any earlier load are discarded before the groups are rebuilt.
                Fns.Clear();

                List<string> names;
                // The same units list is refilled for each group by the Fill methods, which clear
                // it first.
                List<string> units = new List<string>();

                if (subcatchIds.Count > 0)
                {
                    names = GetSubcatchVariables(version);
                    FillSubcatchUnits(units, isMetric, version, flowLabel);
                    for (int i = 0; i < pollutantCount; i++)
                    {
                        // With water age present, the last pollutant keeps its plain name in the
                        // subcatchment group, while every other pollutant gets
                        // AppConstants.DefaultDirectoryLabel appended.
                        if (HasWaterAge && i == pollutantCount - 1)
                        {
                            names.Add(pollutantNames[i]);
                        }
                        else
                        {
                            names.Add(pollutantNames[i] + AppConstants.DefaultDirectoryLabel);
                        }
                        units.Add(pollutantUnits[i]);
                    }
                    AddFunctionGroup(Localizer2.GetLocalizedName("135"), subcatchIds, names, units);
                }

                if (nodeIds.Count > 0)
                {
                    names = GetNodeVariables();
                    FillNodeUnits(units, isMetric, flowLabel);
                    for (int i = 0; i < pollutantCount; i++)
                    {
                        names.Add(pollutantNames[i]);
                        units.Add(pollutantUnits[i]);
                    }
                    AddFunctionGroup(Localizer2.GetLocalizedName("276"), nodeIds, names, units);
                }

                if (linkIds.Count > 0)
                {
                    names = GetLinkVariables(version);
                    FillLinkUnits(units, isMetric, version, flowLabel);
                    for (int i = 0; i < pollutantCount; i++)
                    {
                        names.Add(pollutantNames[i]);
                        units.Add(pollutantUnits[i]);
                    }
                    AddFunctionGroup(Localizer2.GetLocalizedName("281"), linkIds, names, units);
                }

                names = new List<string>();
                // AddSystemVariables clears units and fills both lists, adding the 14th and 15th
                // variables only when the file reports that many.
                AddSystemVariables(names, units, isMetric, systemVarCount, flowLabel);

                string systemName = Localizer2.GetLocalizedName("5240");
                // The system group has a single location named like its category.
                AddFunctionGroup(systemName, new List<string>() { systemName }, names, units);

                // When merging, the file becomes a scenario and every location ID is tagged with
                // its name.
                if (mergeData)
                {
                    ApplyScenarioName();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Out-of-memory and I/O errors go through ShowErrorSafe; other errors show a
                // dialog only when called on the main form's thread, and otherwise the method just
                // returns false.
                if (ex is OutOfMemoryException)
                {
                    AppContext.MainForm.ShowErrorSafe("3. " + FormMain.ToolTipCaption());
                }
                else if (ex is IOException)
                {
                    AppContext.MainForm.ShowErrorSafe(ex.Message);
                }
                else if (AppContext.MainForm != null && !AppContext.MainForm.InvokeRequired)
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Adds 13 fixed names with matching units, a 14th when variableCount is at least 14, and
        /// "PET" when it is at least 15; a larger count adds nothing more.
        /// </summary>
        private void AddSystemVariables(List<string> names, List<string> units, bool isMetric, int variableCount, string flowLabel)
        {
            names.Clear();
            units.Clear();
            names.Add(Localizer2.GetLocalizedName("3751"));
            units.Add(isMetric ? Localizer2.GetLocalizedString("6369") : Localizer2.GetLocalizedString("6370"));
            names.Add(Localizer2.GetLocalizedName("2179"));
            units.Add(isMetric ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367"));
            names.Add(Localizer2.GetLocalizedName("2180"));
            units.Add(isMetric ? Localizer2.GetLocalizedString("1602") : Localizer2.GetLocalizedString("1605"));
            names.Add(Localizer2.GetLocalizedName("2178"));
            units.Add(isMetric ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367"));
            names.Add(GigaChart.RateLabel());
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("1542"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("1544"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("6371"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("6372"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("2194"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("468"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("3880"));
            units.Add(flowLabel);
            names.Add(Localizer2.GetLocalizedName("2785"));
            units.Add(FieldCatalog.GetVolumeUnitLabel(isMetric));
            if (variableCount >= 14)
            {
                names.Add(Localizer2.GetLocalizedName("3440"));
                units.Add(isMetric ? Localizer2.GetLocalizedString("3235") : Localizer2.GetLocalizedString("3234"));
            }
            if (variableCount >= 15)
            {
                names.Add("PET");
                units.Add(isMetric ? Localizer2.GetLocalizedString("3235") : Localizer2.GetLocalizedString("3234"));
            }
        }

        /// <summary>
        /// Returns 8 names from version 51000 on and 6 before it, matching SUBVARS2 and SUBVARS1;
        /// the integer header version is passed in as a double.
        /// </summary>
        internal static List<string> GetSubcatchVariables(double version)
        {
            List<string> list = new List<string>();
            list.Add(Localizer2.GetLocalizedName("2179"));
            list.Add(Localizer2.GetLocalizedName("2180"));
            if (version >= 51000d)
            {
                list.Add(Localizer2.GetLocalizedName("3440"));
                list.Add(AppConstants.ViewLabel);
            }
            else
            {
                list.Add(AppConstants.ToolsLabel);
            }
            list.Add(GigaChart.RateLabel());
            list.Add(Localizer2.GetLocalizedName("2177"));
            list.Add(Localizer2.GetLocalizedName("2176"));
            if (version >= 51000d)
            {
                list.Add(Localizer2.GetLocalizedName("632"));
            }
            return list;
        }

        /// <summary>
        /// Clears units and adds one label per name that GetSubcatchVariables returns for the same
        /// version, in the same order.
        /// </summary>
        private static void FillSubcatchUnits(List<string> units, bool isMetric, double version, string flowLabel)
        {
            units.Clear();
            units.Add(isMetric ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367"));
            units.Add(isMetric ? Localizer2.GetLocalizedString("1602") : Localizer2.GetLocalizedString("1605"));
            if (version >= 51000d)
            {
                units.Add(isMetric ? Localizer2.GetLocalizedString("3235") : Localizer2.GetLocalizedString("3234"));
                units.Add(isMetric ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367"));
            }
            else
            {
                units.Add(isMetric ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367"));
            }
            units.Add(flowLabel);
            units.Add(flowLabel);
            units.Add(FieldCatalog.GetDepthUnitLabel(isMetric));
            if (version >= 51000d)
            {
                units.Add(Localizer2.GetLocalizedString("6330"));
            }
        }

        /// <summary>
        /// Six names, matching NODEVARS; under French the first name comes from a different
        /// localized entry.
        /// </summary>
        internal static List<string> GetNodeVariables()
        {
            List<string> list = new List<string>();
            if (Localizer2.GetLanguage() == Localizer2.Languages.French)
            {
                list.Add(Localizer2.GetLocalizedName("3103"));
            }
            else
            {
                list.Add(AppConstants.ConnectionLabel);
            }
            list.Add(AppConstants.MessageTitleText);
            list.Add(Localizer2.GetLocalizedName("1828"));
            list.Add(Localizer2.GetLocalizedName("2193"));
            list.Add(Localizer2.GetLocalizedName("2194"));
            list.Add(Localizer2.GetLocalizedName("468"));
            return list;
        }

        /// <summary>
        /// Clears units and adds six labels in the order of GetNodeVariables.
        /// </summary>
        private static void FillNodeUnits(List<string> units, bool isMetric, string flowLabel)
        {
            units.Clear();
            units.Add(FieldCatalog.GetDepthUnitLabel(isMetric));
            units.Add(FieldCatalog.GetDepthUnitLabel(isMetric));
            units.Add(FieldCatalog.GetVolumeUnitLabel(isMetric));
            units.Add(flowLabel);
            units.Add(flowLabel);
            units.Add(flowLabel);
        }

        /// <summary>
        /// Five names, matching LINKVARS; the fourth depends on the version and the second on the
        /// language.
        /// </summary>
        internal static List<string> GetLinkVariables(double version)
        {
            List<string> list = new List<string>();
            list.Add(Localizer2.GetLocalizedName("905"));
            if (Localizer2.GetLanguage() == Localizer2.Languages.French)
            {
                list.Add(Localizer2.GetLocalizedName("3103"));
            }
            else
            {
                list.Add(AppConstants.ConnectionLabel);
            }
            list.Add(Localizer2.GetLocalizedName("906"));
            if (version >= 51000d)
            {
                list.Add(Localizer2.GetLocalizedName("1828"));
            }
            else
            {
                list.Add(Localizer2.GetLocalizedName("1452"));
            }
            list.Add(Localizer2.GetLocalizedName("2202"));
            return list;
        }

        /// <summary>
        /// Five labels for either version: from 51000 the fourth is a volume label and the fifth
        /// empty, while before it the fourth is empty and the fifth a localized label.
        /// </summary>
        private static void FillLinkUnits(List<string> units, bool isMetric, double version, string flowLabel)
        {
            units.Clear();
            units.Add(flowLabel);
            units.Add(FieldCatalog.GetDepthUnitLabel(isMetric));
            units.Add(FieldCatalog.GetVelocityUnitLabel(isMetric));
            if (version >= 51000d)
            {
                units.Add(FieldCatalog.GetVolumeUnitLabel(isMetric));
            }
            else
            {
                units.Add(string.Empty);
            }
            if (version >= 51000d)
            {
                units.Add(string.Empty);
                return;
            }
            units.Add(Localizer2.GetLocalizedString("6330"));
        }

        /// <summary>
        /// Looks only at the last pollutant name; "Water_Age" and "Residence_Time" are renamed in
        /// place to application labels and set HasWaterAge, and any other name returns false.
        /// </summary>
        private bool CheckWaterAge(List<string> pollutantNames)
        {
            if (pollutantNames != null && pollutantNames.Count != 0)
            {
                int last = pollutantNames.Count - 1;
                if (pollutantNames[last] == "Water_Age")
                {
                    HasWaterAge = true;
                    pollutantNames[last] = AppConstants.MapLabel;
                    return true;
                }
                if (pollutantNames[last] == "Residence_Time")
                {
                    HasWaterAge = true;
                    pollutantNames[last] = AppConstants.SimulationLabel;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Uses the scenario's display name when the project has one for the same path with an .inp
        /// extension, otherwise the file name without extension, and appends it with a leading
        /// space to every location ID. Example: location "N1" of "Run2.out" becomes "N1 Run2"; a
        /// second call appends the name again.
        /// </summary>
        internal void ApplyScenarioName()
        {
            IsScenario = true;
            FunctionType fn;
            string name = Path.GetFileNameWithoutExtension(FilePath);
            ProjectScenario scenario = null;
            AppContext.MainForm.State?.TryGetScenarioByPath(Path.ChangeExtension(FilePath, ".inp"), out scenario);
            if (scenario != null)
            {
                name = scenario.DisplayName;
            }
            ScenarioName = name = " " + name;
            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    fn.Locations[j].ID += name;
                }
            }
        }

        /// <summary>
        /// Reads a 4-byte length and then that many bytes; a length of 0 or less returns null and
        /// reads nothing more.
        /// </summary>
        private static string ReadString(BinaryReader reader)
        {
            string value = null;
            int length = reader.ReadInt32();
            if (length > 0)
            {
                value = ReadStringOfLength(reader, length);
            }
            return value;
        }

        /// <summary>
        /// Decodes the bytes with AppHelpers.DefaultEncoding.
        /// </summary>
        internal static string ReadStringOfLength(BinaryReader reader, int length)
        {
            byte[] bytes = reader.ReadBytes(length);
            return AppHelpers.DefaultEncoding().GetString(bytes);
        }

        /// <summary>
        /// Creates one function per name, with the unit at the same index, and gives each function
        /// one location per ID; units must have at least as many entries as names.
        /// </summary>
        private void AddFunctionGroup(string category, List<string> ids, List<string> names, List<string> units)
        {
            for (int i = 0; i < names.Count; i++)
            {
                FunctionType fn = new FunctionType()
                {
                    Category = category,
                    Type = names[i],
                    DataUnits = units[i],
                    TSFile = this
                };
                Fns.Add(fn);

                for (int j = 0; j < ids.Count; j++)
                {
                    TimeSeriesType tt = new TimeSeriesType() { ID = ids[j], Fn = fn };
                    fn.Locations.Add(tt);
                }
            }
        }
        #endregion

        #region Object names
        /// <summary>
        /// Only for SWMM5 results: takes the location IDs of the first function in each of three
        /// categories and sorts each list. A category that no function has leaves its list empty.
        /// </summary>
        internal bool LoadObjectNames()
        {
            FunctionType fn = null;
            if (Format != FileFormat.FileSWMM5)
            {
                return false;
            }
            subNames = new List<string>();
            nodeNames = new List<string>();
            linkNames = new List<string>();

            int i;
            for (i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(AppConstants.OpenMenuLabel))
                {
                    break;
                }
            }
            if (i < Fns.Count)
            {
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    subNames.Add(fn.Locations[j].ID);
                }
            }

            for (i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    break;
                }
            }
            if (i < Fns.Count)
            {
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    nodeNames.Add(fn.Locations[j].ID);
                }
            }

            for (i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.CategoryIs(AppConstants.PrintMenuTitle))
                {
                    break;
                }
            }
            if (i < Fns.Count)
            {
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    linkNames.Add(fn.Locations[j].ID);
                }
            }

            subNames.Sort();
            nodeNames.Sort();
            linkNames.Sort();
            return true;
        }

        /// <summary>
        /// Returns null for any other category, and also before LoadObjectNames has filled the
        /// lists.
        /// </summary>
        internal List<string> GetObjectNames(string category)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(category, AppConstants.OpenMenuLabel))
            {
                return subNames;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(category, AppConstants.SaveMenuLabel))
            {
                return nodeNames;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(category, AppConstants.PrintMenuTitle))
            {
                return linkNames;
            }
            return null;
        }

        /// <summary>
        /// For EPANET files with a Prolog, quality functions take a localized type when showResults
        /// and atStart are both set and their OrigType otherwise, and their tree node text is
        /// updated.
        /// </summary>
        internal void UpdateEpanetQuality(bool showResults, TreeNode rootNode, bool atStart)
        {
            if (Format == FileFormat.FileEPANET && Prolog != null)
            {
                foreach (FunctionType ct in Fns)
                {
                    if (ct.IsEPANETQuality)
                    {
                        if (showResults && atStart)
                        {
                            ct.Type = Localizer2.GetLocalizedString("9423");
                        }
                        else
                        {
                            ct.Type = ct.OrigType;
                        }

                        UpdateTreeNodeText(rootNode, ct);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the category node, then the child whose Tag is this function object, and sets its
        /// text to the function's Name; nothing happens when either is missing.
        /// </summary>
        private void UpdateTreeNodeText(TreeNode rootNode, FunctionType functionType)
        {
            TreeNode node = FindCategoryNode(rootNode, functionType);

            if (node == null) { return; }

            foreach (TreeNode nd in node.Nodes)
            {
                if (nd.Tag == functionType)
                {
                    nd.Text = functionType.Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first direct child of rootNode whose text matches the function's category;
        /// null when an argument is null or no child matches.
        /// </summary>
        private TreeNode FindCategoryNode(TreeNode rootNode, FunctionType functionType)
        {
            TreeNode result = null;

            if (rootNode != null && functionType != null)
            {
                foreach (TreeNode Node in rootNode.Nodes)
                {
                    if (functionType.CategoryIs(Node.Text))   //check  category
                    {
                        result = Node;
                        break;
                    }
                }
                return result;
            }
            return null;
        }
        #endregion

        #region EPANET
        /// <summary>
        /// Loads locations that are not yet loaded and turns those with data into patterns through
        /// FormENPattern.TryCreatePattern. Empty series, functions without locations and exceptions
        /// are noted in log when one is given and otherwise skipped, so one bad series does not
        /// stop the rest.
        /// </summary>
        internal List<TPattern> BuildPatterns(StringBuilder log)
        {
            List<TPattern> list = new List<TPattern>();
            if (Fns == null)
            {
                return list;
            }
            if (Fns.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < Fns.Count; i++)
            {
                FunctionType fn = Fns[i];
                if (fn.Locations == null)
                {
                    // Without a log, a function whose location list is null is skipped silently.
                    if (log == null)
                    {
                        continue;
                    }
                    log.AppendLine(string.Format(
                        Localizer2.GetLocalizedString("5273"),
                        fn.Type));
                }
                else
                {
                    for (int j = 0; j < fn.Locations.Count; j++)
                    {
                        try
                        {
                            TimeSeriesType tt = fn.Locations[j];
                            if (!tt.IsLoaded)
                            {
                                tt.EnsureLoaded();
                            }
                            if (tt.Time == null || tt.Value == null || tt.Time.Length == 0)
                            {
                                if (log != null)
                                {
                                    log.AppendLine(string.Format(
                                        Localizer2.GetLocalizedString("1947"),
                                        tt.ID));
                                }
                            }
                            else
                            {
                                TPattern tpattern;
                                if (FormENPattern.TryCreatePattern(tt, fn, out tpattern))
                                {
                                    list.Add(tpattern);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                            {
                                log.AppendLine(ex.Message);
                            }
                        }
                    }
                }
            }

            return list;
        }
        #endregion

        #region External Database
        /// <summary>
        /// Locks a file only under the SWMM or EPANET engine and only with a project: model output
        /// at the project's output path, a scenario at the extra layer path, or an ARM or binary
        /// series on an ARM layer path. Reads AppContext.MainForm, so it needs a main form.
        /// </summary>
        internal bool IsReadOnlyFile(ProjectFile project)
        {
            bool locked = false;
            FormMain formMain = AppContext.MainForm;

            if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
            {
                if (project != null)
                {
                    if (IsOutput && AppHelpers.EqualsIgnoreCaseTrimmed(FilePath, project.OutputFilePath))
                    {
                        locked = true;
                    }
                    else if (Format == FileFormat.FileScenario && AppHelpers.EqualsIgnoreCaseTrimmed(FilePath, project.ExtraLayerPath))
                    {
                        locked = true;
                    }
                    else if (Format == FileFormat.FileRainfallRunoffModel || Format == FileFormat.FileTimeseries)
                    {
                        if (project.IsArmLayerPath(FilePath))
                        {
                            locked = true;
                        }
                    }
                }
            }
            return locked;
        }

        /// <summary>
        /// Builds a field='value' filter on the layer's ID field with single quotes doubled, e.g.
        /// O'Neil becomes 'O''Neil'; a null name is treated as empty, and a layer without an ID
        /// field gives null.
        /// </summary>
        internal TGIS_Shape FindShapeByName(string name)
        {
            string field;
            if (RadarDataManager.TryFindIdField(MapLayer, out field))
            {
                string safeName = (name ?? string.Empty).Replace("'", "''");
                return MapLayer.FindFirst(TGIS_Utils.GisWholeWorld(), string.Format("{0}='{1}'", field, safeName));
            }
            return null;
        }

        /// <summary>
        /// Clears IsSelected on every location; each function must have a location list.
        /// </summary>
        internal void ClearSelection()
        {
            if (Fns == null) { return; }

            FunctionType fn;
            TimeSeriesType tt;

            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];

                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    tt = fn.Locations[j];

                    if (tt.IsSelected)
                    {
                        tt.IsSelected = false;
                    }
                }
            }
        }
        #endregion

        #region TS Editor
        /// <summary>
        /// Same loop as BuildPatterns, producing model time series through
        /// FormTSEditor.TryCreateTimeseries with the function's rainfall flag and name.
        /// </summary>
        internal List<TTimeseries> BuildTimeseriesList(StringBuilder log)
        {
            List<TTimeseries> list = new List<TTimeseries>();
            if (Fns == null)
            {
                return list;
            }
            if (Fns.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < Fns.Count; i++)
            {
                FunctionType fn = Fns[i];
                if (fn.Locations == null)
                {
                    if (log == null)
                    {
                        continue;
                    }

                    log.AppendLine(string.Format(
                        Localizer2.GetLocalizedString("5273"),
                        fn.Type));
                }
                else
                {
                    for (int j = 0; j < fn.Locations.Count; j++)
                    {
                        try
                        {
                            TimeSeriesType tt = fn.Locations[j];

                            if (!tt.IsLoaded)
                            {
                                tt.EnsureLoaded();
                            }

                            if (tt.Time == null || tt.Value == null || tt.Time.Length == 0)
                            {
                                if (log != null)
                                {
                                    log.AppendLine(string.Format(
                                        Localizer2.GetLocalizedString("1947"),
                                        tt.ID));
                                }
                            }
                            else
                            {
                                TTimeseries timeseries;
                                if (FormTSEditor.TryCreateTimeseries(tt, fn.IsRainfall, fn.Name, out timeseries))
                                {
                                    list.Add(timeseries);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                            {
                                log.AppendLine(ex.Message);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Calls EnsureLoaded on every location that is not loaded yet, skipping functions without
        /// a location list.
        /// </summary>
        internal void LoadAllSeries()
        {
            TimeSeriesType tt;
            for (int i = 0; i < Fns.Count; i++)
            {
                if (Fns[i].Locations != null)
                {
                    for (int j = 0; j < Fns[i].Locations.Count; j++)
                    {
                        tt = Fns[i].Locations[j];
                        if (!tt.IsLoaded)
                        {
                            tt.EnsureLoaded();
                        }
                    }
                }
            }
        }
        #endregion

        #region Rainfall export
        /// <summary>
        /// Writes one rainfall function to path in an hourly or 15-minute NCDC layout. The last
        /// rainfall function is chosen, the user confirms when other functions exist, and a dialog
        /// picks the output kind and cumulative handling. Units must be one of the accepted depth
        /// or intensity spellings, and station IDs must be eight-digit numbers or be renamed to
        /// such; the conversions then change the function's data in place before writing.
        /// </summary>
        internal bool ImportRainfallSeries(string path)
        {
            FunctionType fn;
            bool hasRainfall = false;
            bool hasOther = false;
            int rainIndex = 0;
            FormMain formMain;
            FormNCDCType dialog;
            int outputKind;
            bool convertCumulative;

            for (int i = 0; i < Fns.Count; i++)
            {
                fn = Fns[i];
                if (fn.IsRainfall)
                {
                    hasRainfall = true;
                    // Later rainfall functions overwrite the index, so the last one in Fns is
                    // used.
                    rainIndex = i;
                }
                else
                {
                    hasOther = true;
                }
            }
            if (!hasRainfall)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5228"), Localizer2.GetLocalizedString("5229"), MessageBoxIcon.Error);
                return false;
            }
            fn = Fns[rainIndex];
            if (hasOther && FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("5230"), Localizer2.GetLocalizedString("5229"), MessageButtons.YesNo, MessageBoxIcon.Error) == PCSWMM.Utility.DlgResult.No)
            {
                return false;
            }

            formMain = AppContext.MainForm;
            dialog = new FormNCDCType(formMain);
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            outputKind = dialog.OutputFormat;
            convertCumulative = dialog.IsCumulative;
            dialog.Dispose();

            if (!fn.IsRainfall)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5231"), Localizer2.GetLocalizedString("5229"), MessageBoxIcon.Error);
                return false;
            }
            if (!fn.UnitsAre("mm") && !fn.UnitsAre("in") && !fn.UnitsAre("in.") && !fn.UnitsAre("") && !fn.UnitsAre("in/hr") && !fn.UnitsAre("in./hr") && !fn.UnitsAre("inches/hr"))
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5232"), Localizer2.GetLocalizedString("5229"), MessageBoxIcon.Error);
                return false;
            }
            if (!ValidateStationIds(fn))
            {
                return false;
            }
            // Order of conversions: removing the first point for cumulative data, then intensity
            // to depth, then conversion of mm, each working on the series in place.
            if (convertCumulative)
            {
                ConvertCumulative(ref fn);
            }
            if (fn.UnitsAre("") || fn.UnitsAre("in/hr") || fn.UnitsAre("in./hr") || fn.UnitsAre("inches/hr"))
            {
                if (!ConvertIntensityToDepth(rainIndex))
                {
                    return false;
                }
            }
            if (fn.UnitsAre("mm"))
            {
                ConvertUnits(ref fn);
            }
            // Output kind 0 writes the hourly layout; any other value writes the 15-minute layout.
            if (outputKind == 0)
            {
                formMain.GetContext().WriteNcdcHourly(fn, path);
            }
            else
            {
                formMain.GetContext().WriteNcdcFifteenMinute(fn, path);
            }
            return true;
        }

        /// <summary>
        /// Converts only mm/hr and the three inch-per-hour spellings: each series that is or can be
        /// loaded and has values calls RateToVolume, and the units become mm or in. Other units
        /// show a message and leave the data unchanged.
        /// </summary>
        private bool ConvertIntensityToDepth(int index)
        {
            FunctionType fn = Fns[index];
            if (!fn.IsRainfall)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5197"), GigaChart.RainfallHeader(), MessageBoxIcon.Error);
                return false;
            }

            TimeSeriesType tt;
            string units;
            string dataUnits = fn.DataUnits;
            if (dataUnits == "mm/hr")
            {
                units = "mm";
            }
            else if (dataUnits == "in/hr" || dataUnits == "in./hr" || dataUnits == "inches/hr")
            {
                units = "in";
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4689"), MessageBoxIcon.Error);
                return false;
            }

            for (int i = 0; i < fn.Locations.Count; i++)
            {
                tt = fn.Locations[i];
                if (tt.IsLoaded || tt.EnsureLoaded())
                {
                    if (tt.Value != null)
                    {
                        tt.RateToVolume();
                    }
                }
            }
            fn.DataUnits = units;
            return true;
        }

        /// <summary>
        /// Trimmed IDs must be unique; when all are eight characters that parse as Int32 they are
        /// accepted unchanged. Otherwise FormNCDCName maps each ID to a replacement that must again
        /// be unique, eight characters and numeric, and is written to the location. Example:
        /// "01234567" passes as it is, while "GAUGE1" goes through the dialog.
        /// </summary>
        private bool ValidateStationIds(FunctionType fn)
        {
            string id;
            Dictionary<string, string> ids;
            bool allNumeric;

            try
            {
                ids = new Dictionary<string, string>();
                allNumeric = true;
                for (int i = 0; i < fn.Locations.Count; i++)
                {
                    id = fn.Locations[i].ID.Trim();
                    if (ids.ContainsKey(id))
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5235"), id), MessageBoxIcon.Error);
                        return false;
                    }
                    ids.Add(id, id);
                    if (allNumeric)
                    {
                        if (id.Length != 8)
                        {
                            allNumeric = false;
                        }
                        else
                        {
                            try
                            {
                                Convert.ToInt32(id);
                            }
                            catch
                            {
                                allNumeric = false;
                            }
                        }
                    }
                }

                if (!allNumeric)
                {
                    try
                    {
                        FormNCDCName dialog = new FormNCDCName(AppContext.MainForm, ids);
                        if (dialog.ShowDialog() != DialogResult.OK)
                        {
                            return false;
                        }
                        ids = new Dictionary<string, string>();
                        for (int i = 0; i < fn.Locations.Count; i++)
                        {
                            TimeSeriesType tt = fn.Locations[i];
                            id = tt.ID.Trim();
                            dialog.locations.TryGetValue(id, out id);
                            if (ids.ContainsKey(id))
                            {
                                return false;
                            }
                            ids.Add(id, id);
                            if (id.Length != 8)
                            {
                                return false;
                            }
                            Convert.ToInt32(id);
                            tt.ID = id;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppHelpers.ShowErrorDialog(ex, null);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return false;
            }
        }

        /// <summary>
        /// Acts only when the units equal the localized string "1602"; AppHelpers.ConvertUnit
        /// supplies the new units and factor, and each value is multiplied by the factor and
        /// rounded by StitchUtilities.RoundToSignificant before the units are replaced.
        /// </summary>
        private void ConvertUnits(ref FunctionType fn)
        {
            string units = null;
            float value;
            float factor = 0f;
            if (!fn.UnitsAre(Localizer2.GetLocalizedString("1602")))
            {
                return;
            }
            AppHelpers.ConvertUnit(fn.DataUnits, ref units, ref factor);
            if (units == "" && fn.DataUnits == "")
            {
                return;
            }

            TimeSeriesType tt;
            for (int i = 0; i < fn.Locations.Count; i++)
            {
                tt = fn.Locations[i];
                if (tt.Value != null)
                {
                    for (int k = 0; k < tt.Value.Length; k++)
                    {
                        value = tt.Value[k];
                        value *= factor;
                        value = StitchUtilities.RoundToSignificant(value);
                        tt.Value[k] = value;
                    }
                }
            }
            fn.DataUnits = units;
        }

        /// <summary>
        /// Removes the first point of every series with more than one point; a shorter series shows
        /// a message and the remaining series are still processed.
        /// </summary>
        private void ConvertCumulative(ref FunctionType fn)
        {
            if (!fn.IsRainfall)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5197"), MessageBoxIcon.Error);
                return;
            }

            TimeSeriesType tt;
            for (int i = 0; i < fn.Locations.Count; i++)
            {
                tt = fn.Locations[i];
                if (tt.NumPoints > 1)
                {
                    tt.RemoveFirstPoint();
                }
                else
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4687"), GigaChart.RainfallHeader(), MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes the graph's text export of this file with the default encoding, replacing any
        /// existing file; empty text or any exception returns false.
        /// </summary>
        internal bool ExportToFile(string path)
        {
            string content;
            FileStream stream = null;
            StreamWriter writer = null;
            try
            {
                content = AppContext.MainForm.Graph.ExportFileToText(this);
                if (content == "")
                {
                    return false;
                }
                stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                writer = new StreamWriter(stream, AppHelpers.DefaultEncoding());
                writer.Write(content);
                // Closing the writer also closes the stream, so both references are cleared to
                // keep the finally block from closing them again.
                writer.Close();
                writer = null;
                stream = null;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                    stream = null;
                }
                else if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// A class, so the buffer found in LoadRainfallFile is the stored object and points added
        /// to it stay in the list.
        /// </summary>
        private class SeriesBuffer
        {
            internal string Key;
            internal List<DateTime> Dates;
            internal List<float> Values;

            internal SeriesBuffer(string key)
            {
                Key = key;
                Dates = new List<DateTime>();
                Values = new List<float>();
            }
        }

        /// <summary>
        /// A struct whose copies share the Dates and Values lists with the stored element; build it
        /// with the constructor or an initializer that creates both lists, since a default value
        /// has null lists.
        /// </summary>
        private struct SeriesData
        {
            public string Key;
            public DateTime StartDate;
            public bool IsActive;
            public List<DateTime> Dates;
            public List<float> Values;

            public SeriesData(string key)
            {
                Key = key;
                StartDate = new DateTime(0L);
                IsActive = true;
                Dates = new List<DateTime>();
                Values = new List<float>();
            }
        }
        #endregion
    }
}
