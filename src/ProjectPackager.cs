using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;

#nullable disable
/// <summary>
/// Holds the package options both as fields the caller sets before saving and as values read back
/// from Config.ini. Subclasses extend it through IsSaveAllowed, the On... hooks and
/// ParseConfigPart.
/// </summary>
internal class ProjectPackager
{
  /// <summary>
  /// Used as a folder suffix when naming lookup parts on save, and matched with EndsWith on a
  /// part's directory on import to route it to the lookup handler.
  /// </summary>
  private const string LookupFolderSuffix = "_lookup";
  /// <summary>
  /// Same role as the lookup suffix, for IDF curve files; ImportRelationship checks the lookup
  /// suffix before this one.
  /// </summary>
  private const string IdfFolderSuffix = "_IDF";
  /// <summary>
  /// Written into the General section of a project ini by StampPackageInfo, together with the date
  /// and notify keys below.
  /// </summary>
  internal const string PackagePathKey = "Package Path";
  internal const string PackageDateKey = "Package Date";
  internal const string NotifyUpdatesKey = "Notify Updates";
  /// <summary>
  /// Every part is registered under this relationship type, and all readers in this class enumerate
  /// parts only through it. A part created without this relationship would be neither counted nor
  /// extracted.
  /// </summary>
  internal const string DocumentRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/document";
  /// <summary>
  /// The ini section that UpdateProjectPaths turns into location styles on the graph and then
  /// deletes from the ini.
  /// </summary>
  internal const string SavedLocationsSection = "Tmp saved locations";
  /// <summary>
  /// Root-level part name for extent lines; ImportRelationship recognises it by the exact original
  /// string "/map_extents.txt".
  /// </summary>
  internal const string MapExtentsFileName = "map_extents.txt";
  private const string ScenarioPrefix = "Scenario";
  protected FormMain mainForm;
  private StringBuilder log;
  /// <summary>
  /// Set by the Yes-to-all answer in ConfirmOverwrite or by the caller of LoadProjectPackage. Once
  /// set, every later existing file is overwritten without asking.
  /// </summary>
  private bool overwriteAll;
  /// <summary>
  /// Set by the No-to-all answer; once set, every later existing file is skipped without asking. It
  /// is reset at the start of each import.
  /// </summary>
  private bool skipAll;
  internal string filePath;
  internal bool includeScenarios;
  internal bool includeBgLayers;
  internal bool visibleBgLayersOnly;
  internal bool includeFiles;
  internal bool includeResults;
  internal bool includePoi;
  internal bool includeTimeseries;
  internal bool includeLookup;
  internal bool includeEvents;
  internal bool includeExtents;
  internal bool includePages;
  internal bool includeIdf;
  /// <summary>
  /// Events file name written to Config.ini only when includeEvents is set. UpdateProjectFile
  /// rebases a project's Event File setting only when that setting equals this value.
  /// </summary>
  internal string eventsFile;
  internal bool isLocked;
  internal string reasonText;
  internal bool notifyMe;
  internal string author;
  /// <summary>
  /// Read by WriteMapExtentsPart, so it must be populated before saving with includeExtents set.
  /// </summary>
  internal List<ExtentThumbnail> mapExtents;
  /// <summary>
  /// Maps a package entry name ("prefix\file") to the source path that claimed it, ignoring case.
  /// It is used to reject a second file that would produce the same part name. ResetLog does not
  /// clear it.
  /// </summary>
  private Dictionary<string, string> packagedFiles;
  private const string GeneralSectionHeader = "[General]";
  private const string ReasonSectionHeader = "[Reason]";
  private const string ScenariosSectionHeader = "[Scenarios]";
  internal const string CheckLogSectionHeader = "[Check Log]";
  /// <summary>
  /// Keys are matched with case-sensitive StartsWith in ParseConfigLine and written with the same
  /// spelling by WriteConfig. Because each key ends with '=', no key is a prefix of another.
  /// </summary>
  private const string ProjectNameKey = "ProjectName=";
  private const string AuthorKey = "Author=";
  private const string IncludeScenariosKey = "IncludeScenarios=";
  private const string IncludeBgLayersKey = "IncludeBGLayers=";
  private const string VisibleBgLayersKey = "VisibleBGLayers=";
  private const string IncludeFilesKey = "IncludeFiles=";
  private const string IncludeResultsKey = "IncludeResults=";
  private const string IncludePoiKey = "IncludePOI=";
  private const string IncludeTimeseriesKey = "IncludeTimeseries=";
  private const string IncludeLookupKey = "IncludeLookup=";
  private const string IncludeIdfKey = "IncludeIDF=";
  private const string NotifyMeKey = "NotifyMe=";
  private const string IsLockedKey = "IsLocked=";
  private const string IncludeEventsKey = "IncludeEvents=";
  private const string IncludeExtentsKey = "IncludeExtents=";
  private const string IncludePagesKey = "Includepages=";
  private const string EventsFileKey = "EventsFile=";
  protected const string EnableCheckInKey = "EnableCheckIn=";
  private const string ConfigFileName = "Config.ini";
  /// <summary>
  /// Set by SaveWithScenarios and read by WriteConfig to emit one ScenarioN line per job.
  /// </summary>
  private List<ExportJob> scenarioJobs;
  /// <summary>
  /// Raw lines of the [Scenarios] section from the last parsed config. The list is recreated on
  /// every ParseConfigPart call and consumed by WriteScenarios during import.
  /// </summary>
  private List<string> scenarioLines;
  /// <summary>
  /// Shared-path counters passed to each job's CollectSharedPaths during scenario preparation. They
  /// are recreated on every SaveWithScenarios call.
  /// </summary>
  internal Dictionary<string, int> CommonFileCounts;
  internal Dictionary<string, int> CommonDocCounts;
  /// <summary>
  /// Set by AddPackageFile on any exception and by the SaveWithScenarios catch blocks. When set,
  /// the temporary package is deleted instead of being moved into place.
  /// </summary>
  private bool hasFailed;
  /// <summary>
  /// Records that a packaging failure was an OutOfMemoryException, so GetFailureHeader can append
  /// an extra hint.
  /// </summary>
  private bool outOfMemory;
  /// <summary>
  /// Destination folder of the current import, always ending in a backslash. Scenario, event, layer
  /// and common-folder paths are rebased onto it.
  /// </summary>
  private string destinationFolder;
  /// <summary>
  /// "&lt;BaseDirectory&gt;&lt;ProjectName&gt;_common_files\" for the imported project, used when
  /// relocating model data and erosion cover files and when rebasing layer paths.
  /// </summary>
  private string commonFilesPath;
  /// <summary>
  /// Directory name of commonFilesPath, set only when that folder exists after extraction. While it
  /// is null, ResolvePath ignores the common-folder case.
  /// </summary>
  private string commonFilesFolderName;
  private string commonDocsPath;
  /// <summary>
  /// Unset until the user answers the lookup dialog. The answer stays on the instance, so the part
  /// handlers reuse one answer for every lookup part of an import.
  /// </summary>
  private ProjectPackager.MergeChoice lookupChoice = ProjectPackager.MergeChoice.Unset;
  private ProjectPackager.MergeChoice idfChoice = ProjectPackager.MergeChoice.Unset;

  /// <summary>
  /// Any text in the log makes ImportPackage, LoadProjectPackage and the save methods treat the run
  /// as having problems and show the log.
  /// </summary>
  internal void AppendLog(string message) => this.log.AppendLine(message);

  /// <summary>
  /// Clears the failure flags along with the text, so a previous run's failure does not block the
  /// next save.
  /// </summary>
  internal void ResetLog()
  {
    this.hasFailed = false;
    this.outOfMemory = false;
    this.log.Clear();
  }

  internal string ProjectName { get; set; }

  /// <summary>
  /// Reads the timestamp from disk on every access and reflects whatever file filePath currently
  /// names.
  /// </summary>
  internal DateTime FileWriteTime => File.GetLastWriteTime(this.filePath);

  /// <summary>
  /// This constructor is used to load project package from an existing file.
  /// </summary>
  public ProjectPackager(FormMain form, string path)
  {
    // Only the path and form are stored here. Options keep their defaults until a config is parsed
    // or the caller sets them; files and background layers default to included, with all layers
    // rather than only visible ones.
    this.filePath = path;
    this.mainForm = form;
    this.log = new StringBuilder();
    // Case-insensitive so that "A.dat" and "a.dat" under the same prefix count as one entry name.
    this.packagedFiles = new Dictionary<string, string>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    this.includeFiles = true;
    this.includeBgLayers = true;
    this.visibleBgLayersOnly = false;
  }

  /// <summary>
  /// Saves the points of interest and the files they reference as a package.
  /// </summary>
  /// <param name="path">Path to the save file location.</param>
  public void SavePackage(string path)
  {
    StringBuilder report = new StringBuilder();
    // The package is built at workPath and copied to path at the end only when the target is not
    // on a fixed drive.
    string workPath = path;
    bool copyWhenDone = false;
    try
    {
      if (!AppHelpers.IsOnFixedDrive(path))
      {
        // Example: saving to a removable drive as "E:\share\Pois.pcz" builds "<temp>\Pois.pcz"
        // first, then copies it over and deletes the temp file.
        workPath = AppHelpers.GetTempDirectory();
        if (!workPath.EndsWith("\\"))
          workPath += "\\";
        workPath += Path.GetFileName(path);
        copyWhenDone = true;
      }
      // Referenced files go into a folder named after the package, for example "Pois\", which
      // ImportPackage later uses to recognise and rebase POI paths.
      string folderPrefix = Path.GetFileNameWithoutExtension(workPath) + "\\";
      // Absolute paths of existing files referenced by file-sourced POIs, plus every file in the
      // same folder that shares a POI file's base name.
      List<string> relPaths = this.GetReferencedFiles();
      // One progress slot per referenced file plus one for the catalog.
      int capacity = relPaths.Count + 1;
      int progressStep = 0;
      this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2807"), (object) Path.GetFileNameWithoutExtension(path)), capacity);
      report.AppendLine(Localizer2.GetLocalizedString("2808"));
      // FileMode.Create replaces any existing package at workPath.
      using (Package package = Package.Open(workPath, FileMode.Create))
      {
        report.AppendLine(Localizer2.GetLocalizedString("2809"));
        if (File.Exists(this.mainForm.GetNotes()))
        {
          string catalogPath = AppHelpers.GetTempDirectory();
          if (!catalogPath.EndsWith("\\"))
            catalogPath += "\\";
          catalogPath = catalogPath + Path.GetFileNameWithoutExtension(workPath) + ".doccat";
          // The catalog is written to the temp folder with folderPrefix, so its POI file paths
          // point into the package folder rather than at their original locations.
          PoiLayerManager.SavePoiFile(catalogPath, true, folderPrefix, null, null);
          // The catalog goes to the package root with no prefix, under "<package name>.doccat",
          // which is the exact name ImportPackage searches for.
          if (ProjectPackager.AddFileToPackage(package, catalogPath, new Action<string>(this.AppendLog)))
            report.AppendLine(string.Format("\t{0} ({1})", (object) Path.GetFileName(catalogPath), (object) this.mainForm.GetNotes()));
          ++progressStep;
        }
        if (relPaths.Count > 0)
        {
          for (int index = 0; index < relPaths.Count; ++index)
          {
            // Passing true selects the duplicate-name message for referenced files. A rejected or
            // failed file is left out of the report but still advances the progress bar.
            if (this.AddPackageFile(package, relPaths[index], folderPrefix, true))
              report.AppendLine("\t" + relPaths[index]);
            ++progressStep;
            this.mainForm.SetRange(progressStep, 1);
          }
        }
      }
      // Runs after the using block has disposed the package, so the file is complete before it is
      // copied from the temp location.
      this.mainForm.CloseBar();
      if (copyWhenDone)
      {
        File.Copy(workPath, path, true);
        File.Delete(workPath);
      }
    }
    catch (Exception ex)
    {
      // Any exception, including one from the copy step, is logged; the completion dialog still
      // appears if a file exists at path.
      this.AppendLog(Localizer2.GetLocalizedString("2810") + AppHelpers.GetExceptionDetails(ex));
    }
    if (this.log.Length > 0)
      this.mainForm.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
    // The completion dialog appears only when a file exists at the target path. An older file left
    // there by a failed copy would also pass this check.
    if (!File.Exists(path))
      return;
    this.ShowSaveCompleted(path, report, false);
  }

  public bool ImportPackage(string folder, string packagePath, ref string catalogName)
  {
    // Number of document relationships, used as the progress bar range for the extraction pass.
    int partCount = 0;
    string caption = Localizer2.GetLocalizedString("2811");
    bool deleteTemp = false;
    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
    {
      if (!string.IsNullOrEmpty(packagePath) && File.Exists(packagePath))
      {
        // The catalog part is expected to share the package's base name, for example "Survey.pcz"
        // expects a part named "Survey.doccat".
        catalogName = Path.ChangeExtension(packagePath, ".doccat");
        catalogName = Path.GetFileName(catalogName);
        StringBuilder report = new StringBuilder();
        this.log.Clear();
        this.overwriteAll = false;
        this.skipAll = false;
        // Saved so the finally block can restore it after extraction runs with the destination as
        // current directory.
        string currentDirectory = Environment.CurrentDirectory;
        try
        {
          if (!AppHelpers.IsOnFixedDrive(packagePath))
          {
            // A package on a non-fixed drive is read from a local temporary copy, which is deleted
            // after a successful import.
            string tempFileName = Path.GetTempFileName();
            File.Copy(packagePath, tempFileName, true);
            packagePath = tempFileName;
            deleteTemp = true;
          }
          if (!folder.EndsWith("\\"))
            folder += "\\";
          Environment.CurrentDirectory = folder;
          string catalogPath = null;
          using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
          {
            // First pass: find the catalog part by comparing decoded part names, ignoring case and
            // surrounding spaces.
            foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
            {
              // Resolving against "/" yields the absolute part URI, and the leading slash is
              // removed so the name can be compared with a plain file name.
              string uriString = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri).ToString().TrimStart('/');
              // Part URIs keep characters such as spaces percent-escaped, so names are decoded
              // before comparison.
              string partName = HttpUtility.UrlDecode(uriString);
              if (AppHelpers.EqualsIgnoreCaseTrimmed(partName, catalogName))
              {
                catalogPath = folder + partName;
                break;
              }
            }
            // The relationships are enumerated again only to count them, because the first loop
            // may stop early at the catalog.
            foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
              ++partCount;
          }
          // Without a catalog part the import stops before anything is extracted.
          if (catalogPath == null)
          {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2814"), caption, MessageBoxIcon.Hand);
            return false;
          }
          catalogName = catalogPath;
          // POI paths inside the catalog start with this prefix because SavePackage wrote them
          // relative to "<name>\".
          string folderPrefix = Path.GetFileNameWithoutExtension(catalogName) + "\\";
          using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
          {
            this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2815"), (object) Path.GetFileNameWithoutExtension(packagePath)), partCount);
            int step = 0;
            // Second pass extracts every part, the catalog included. A failing part is logged and
            // skipped, and the loop continues with the next one.
            foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
            {
              try
              {
                Uri partUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                PackagePart part = package.GetPart(partUri);
                this.ExtractPart(part, folder, report);
                ++step;
                this.mainForm.Step(step);
              }
              catch
              {
                this.AppendLog(string.Format(Localizer2.GetLocalizedString("2816"), (object) relationship.TargetUri.ToString()));
              }
            }
            // The extracted catalog replaces the form's POI list, which the following loop edits
            // in place.
            PoiLayerManager.LoadPoiCsvFile(catalogName);
            bool changed = false;
            // Makes package-relative POI paths absolute. Example: folder "C:\Data\" and prefix
            // "Survey\" turn "Survey\photo.jpg" into "C:\Data\Survey\photo.jpg"; paths without the
            // prefix are left unchanged.
            for (int index = 0; index < this.mainForm.GetPOIs().Count; ++index)
            {
              PoiEntry poi = this.mainForm.GetPOIs()[index];
              if (poi.Source == PCSWMM.PoiEntry.PoiSource.File && poi.FilePath.StartsWith(folderPrefix))
              {
                poi.FilePath = folder + poi.FilePath;
                changed = true;
              }
            }
            // The catalog is rewritten only when at least one path was rebased.
            if (changed)
              PoiLayerManager.SavePoiFile(catalogName, false, null, null, null);
            this.mainForm.CloseBar();
          }
          if (deleteTemp)
            File.Delete(packagePath);
        }
        catch (Exception ex)
        {
          this.AppendLog(Localizer2.GetLocalizedString("2817") + AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
          Environment.CurrentDirectory = currentDirectory;
        }
        // Any logged message, even a single part failure, makes the import return false and skips
        // the completion dialog.
        if (this.log.Length > 0)
        {
          this.mainForm.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
          return false;
        }
        this.ShowImportCompleted(catalogName, report, false);
        return true;
      }
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2813"), caption, MessageBoxIcon.Hand);
      return false;
    }
    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2812"), caption, MessageBoxIcon.Hand);
    return false;
  }

  /// <summary>
  /// Hook for subclasses that can forbid saving; the base class always allows it.
  /// </summary>
  internal virtual bool IsSaveAllowed() => true;

  /// <summary>
  /// Sets a default title for the zip package, based on currently loaded project.
  /// </summary>
  internal void InitializeProjectName()
  {
    // With the model engine active and a project loaded, the loaded project's name always wins
    // over any existing value.
    if (this.mainForm.IsSwmmEngine() && this.mainForm.gclass1_0 != null)
    {
      this.ProjectName = this.mainForm.gclass1_0.ProjectName;
      return;
    }
    // Otherwise an existing name is kept, and the package file's base name is used only as a
    // fallback.
    if (string.IsNullOrEmpty(this.ProjectName))
      this.ProjectName = Path.GetFileNameWithoutExtension(this.filePath);
  }

  /// <summary>
  /// Returns false when the package file is missing or has no Config.ini part, and when an
  /// exception occurs; exceptions are logged.
  /// </summary>
  public bool LoadConfigFromPackage()
  {
    bool parsed = false;
    try
    {
      if (File.Exists(this.filePath))
      {
        using (Package package = Package.Open(this.filePath, FileMode.Open, FileAccess.Read))
        {
          Uri uri = new Uri(ProjectPackager.ConfigFileName, UriKind.Relative);
          Uri partUri = PackUriHelper.CreatePartUri(uri);
          if (package.PartExists(partUri))
          {
            PackagePart packagePart = package.GetPart(partUri);
            parsed = this.ParseConfigPart(packagePart);
          }
        }
      }
    }
    catch (Exception ex)
    {
      this.AppendLog(AppHelpers.GetExceptionDetails(ex));
    }
    return parsed;
  }

  /// <summary>
  /// Reads Config.ini line by line, tracking the current section. Header lines switch the section,
  /// and every other line goes to ParseConfigLine. Returns true whenever a part was supplied, even
  /// if it held no recognised lines.
  /// </summary>
  protected virtual bool ParseConfigPart(PackagePart part)
  {
    bool parsed = false;
    ProjectPackager.ConfigSection section = ProjectPackager.ConfigSection.None;
    StringBuilder reason = new StringBuilder();
    // Reset before parsing so scenario lines from an earlier package never leak into this one.
    this.scenarioLines = new List<string>();
    if (part != null)
    {
      using (MemoryStream memoryStream = new MemoryStream())
      {
        // The part stream is copied into memory first, and the reader is rewound to the start
        // because the copy leaves the position at the end.
        ProjectPackager.CopyStream(part.GetStream(), (Stream) memoryStream, new Action<string>(this.AppendLog));
        // UTF-16 must match the Encoding.Unicode bytes that WriteConfig and WriteMapExtentsPart
        // produce.
        StreamReader reader = new StreamReader((Stream) memoryStream, Encoding.Unicode);
        reader.BaseStream.Position = 0L;
        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
          // Headers are compared exactly, with no trimming or case folding. Lines before the first
          // header fall into ConfigSection.None and are ignored.
          if (line == ProjectPackager.GeneralSectionHeader)
            section = ProjectPackager.ConfigSection.GeneralSection;
          else if (line == ProjectPackager.ReasonSectionHeader)
            section = ProjectPackager.ConfigSection.ReasonSection;
          else if (line == ProjectPackager.ScenariosSectionHeader)
            section = ProjectPackager.ConfigSection.ScenariosSection;
          else if (line == ProjectPackager.CheckLogSectionHeader)
            section = ProjectPackager.ConfigSection.CheckLogSection;
          else
            this.ParseConfigLine(line, section, reason);
        }
        // Reason text is kept only when the section had lines, so an earlier reasonText survives a
        // config without one.
        if (reason.Length > 0)
          this.reasonText = reason.ToString();
      }
      parsed = true;
    }
    // Falls back to the loaded project's name when the config had no ProjectName line; the result
    // is null if no project is loaded.
    if (string.IsNullOrEmpty(this.ProjectName))
      this.ProjectName = this.mainForm.gclass1_0?.ProjectName;
    return parsed;
  }

  /// <summary>
  /// Reason, check-log and scenario lines are taken whole. In the General section the first
  /// matching key prefix wins and the rest of the line after the key becomes the value. Unknown
  /// keys are ignored.
  /// </summary>
  private void ParseConfigLine(string line, ProjectPackager.ConfigSection section, StringBuilder reason)
  {
    if (section == ProjectPackager.ConfigSection.ReasonSection)
    {
      // Each reason line is appended with a line break, so multi-line reasons survive the round
      // trip through WriteConfig.
      reason.AppendLine(line);
      return;
    }
    if (section == ProjectPackager.ConfigSection.CheckLogSection)
    {
      // The base class ignores check-log lines; a subclass can capture them through this hook.
      this.OnCheckLogLineLoaded(line);
      return;
    }
    if (section == ProjectPackager.ConfigSection.ScenariosSection)
    {
      this.scenarioLines.Add(line);
      return;
    }
    if (section != ProjectPackager.ConfigSection.GeneralSection)
      return;
    if (line.StartsWith(ProjectPackager.ProjectNameKey))
    {
      this.ProjectName = line.Substring(ProjectPackager.ProjectNameKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.AuthorKey))
    {
      this.author = line.Substring(ProjectPackager.AuthorKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeScenariosKey))
    {
      this.includeScenarios = this.ParseBool(line, ProjectPackager.IncludeScenariosKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeBgLayersKey))
    {
      this.includeBgLayers = this.ParseBool(line, ProjectPackager.IncludeBgLayersKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.VisibleBgLayersKey))
    {
      this.visibleBgLayersOnly = this.ParseBool(line, ProjectPackager.VisibleBgLayersKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeFilesKey))
    {
      this.includeFiles = this.ParseBool(line, ProjectPackager.IncludeFilesKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeResultsKey))
    {
      this.includeResults = this.ParseBool(line, ProjectPackager.IncludeResultsKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludePoiKey))
    {
      this.includePoi = this.ParseBool(line, ProjectPackager.IncludePoiKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeTimeseriesKey))
    {
      this.includeTimeseries = this.ParseBool(line, ProjectPackager.IncludeTimeseriesKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeLookupKey))
    {
      this.includeLookup = this.ParseBool(line, ProjectPackager.IncludeLookupKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeIdfKey))
    {
      this.includeIdf = this.ParseBool(line, ProjectPackager.IncludeIdfKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeEventsKey))
    {
      this.includeEvents = this.ParseBool(line, ProjectPackager.IncludeEventsKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.EventsFileKey))
    {
      this.eventsFile = line.Substring(ProjectPackager.EventsFileKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludeExtentsKey))
    {
      this.includeExtents = this.ParseBool(line, ProjectPackager.IncludeExtentsKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IncludePagesKey))
    {
      this.includePages = this.ParseBool(line, ProjectPackager.IncludePagesKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.NotifyMeKey))
    {
      this.notifyMe = this.ParseBool(line, ProjectPackager.NotifyMeKey.Length);
      return;
    }
    if (line.StartsWith(ProjectPackager.IsLockedKey))
    {
      this.isLocked = this.ParseBool(line, ProjectPackager.IsLockedKey.Length);
      return;
    }
    // The value is handed to a virtual hook instead of a field, because only subclasses keep
    // check-in state.
    if (line.StartsWith(ProjectPackager.EnableCheckInKey))
      this.OnCheckInEnabledLoaded(this.ParseBool(line, ProjectPackager.EnableCheckInKey.Length));
  }

  protected virtual void OnCheckInEnabledLoaded(bool enabled)
  {
  }

  protected virtual void OnCheckLogLineLoaded(string line)
  {
  }

  /// <summary>
  /// Convert.ToBoolean accepts "True" or "False" in any case with surrounding whitespace. Any other
  /// text, such as "IsLocked=yes" or an empty value, yields false instead of throwing.
  /// </summary>
  private bool ParseBool(string line, int start)
  {
    try
    {
      line = line.Substring(start);
      return Convert.ToBoolean(line);
    }
    catch
    {
    }
    return false;
  }

  /// <summary>
  /// Rebuilds the Config.ini part from the current option fields and the scenario jobs, then lets a
  /// subclass append lines. Write failures are logged rather than thrown.
  /// </summary>
  internal void WriteConfig(Package package, ExportJob mainJob)
  {
    StringBuilder stringBuilder = new StringBuilder();
    try
    {
      Uri uri = new Uri(ProjectPackager.ConfigFileName, UriKind.Relative);
      Uri partUri = PackUriHelper.CreatePartUri(uri);
      // An existing config part is removed first, so the package holds a single up-to-date copy.
      if (package.PartExists(partUri))
        package.DeletePart(partUri);
      PackagePart part = package.CreatePart(partUri, ProjectPackager.GetMimeType(".ini"), CompressionOption.Normal);
      stringBuilder.AppendLine(ProjectPackager.GeneralSectionHeader);
      // The author written is always the current user's display name, not the author field read
      // from a loaded config.
      stringBuilder.AppendLine(ProjectPackager.AuthorKey + FormMain.userDisplayName);
      stringBuilder.AppendLine(ProjectPackager.ProjectNameKey + this.ProjectName);
      stringBuilder.AppendLine(ProjectPackager.IncludeScenariosKey + this.includeScenarios.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeBgLayersKey + this.includeBgLayers.ToString());
      stringBuilder.AppendLine(ProjectPackager.VisibleBgLayersKey + this.visibleBgLayersOnly.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeFilesKey + this.includeFiles.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeResultsKey + this.includeResults.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludePoiKey + this.includePoi.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeTimeseriesKey + this.includeTimeseries.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeLookupKey + this.includeLookup.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeIdfKey + this.includeIdf.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeEventsKey + this.includeEvents.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludeExtentsKey + this.includeExtents.ToString());
      stringBuilder.AppendLine(ProjectPackager.IncludePagesKey + this.includePages.ToString());
      // The events file line is written only when events are included, matching the condition
      // UpdateProjectFile relies on.
      if (this.includeEvents)
        stringBuilder.AppendLine(ProjectPackager.EventsFileKey + this.eventsFile);
      stringBuilder.AppendLine(ProjectPackager.NotifyMeKey + this.notifyMe.ToString());
      stringBuilder.AppendLine(ProjectPackager.IsLockedKey + this.isLocked.ToString());
      // The reason section is written only for locked packages. It follows the General lines so
      // ParseConfigPart switches sections correctly.
      if (this.isLocked)
      {
        stringBuilder.AppendLine(ProjectPackager.ReasonSectionHeader);
        stringBuilder.AppendLine(this.reasonText);
      }
      // Scenario0 is always the main job, followed by Scenario1..N for the extra jobs. With two
      // scenario jobs the section has three lines; WriteScenarios renumbers them from 0 on import.
      if (this.includeScenarios && this.scenarioJobs != null && this.scenarioJobs.Count > 0)
      {
        stringBuilder.AppendLine(ProjectPackager.ScenariosSectionHeader);
        stringBuilder.AppendLine("Scenario0=" + mainJob.scenario.BuildSummaryLine);
        for (int index = 0; index < this.scenarioJobs.Count; ++index)
          stringBuilder.AppendLine(ProjectPackager.ScenarioPrefix + (index + 1).ToString() + "=" + this.scenarioJobs[index].scenario.BuildSummaryLine);
      }
      // Called after all base lines so a subclass's extra sections, such as a check log, follow
      // the base content.
      this.OnWritingConfig(stringBuilder);
      // Encoding.Unicode.GetBytes emits no byte-order mark; the reader side also names UTF-16
      // explicitly, so both sides agree.
      using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(stringBuilder.ToString().ToCharArray())))
        ProjectPackager.CopyStream((Stream) memoryStream, part.GetStream(), new Action<string>(this.AppendLog));
      package.CreateRelationship(part.Uri, TargetMode.Internal, ProjectPackager.DocumentRelationshipType);
    }
    catch (Exception ex)
    {
      this.AppendLog(string.Format(Localizer2.GetLocalizedString("2838"), (object) ProjectPackager.ConfigFileName) + AppHelpers.GetExceptionDetails(ex));
    }
  }

  protected virtual void OnWritingConfig(StringBuilder config)
  {
  }

  internal string CommonFilesFolder { get; private set; }

  internal string CommonDocsFolder { get; private set; }

  /// <summary>
  /// Exports the main job and, when scenarios are included, each scenario job into one package. The
  /// package is written to a temporary path first and moved or copied to the target only if nothing
  /// failed. The form's model state, project, legend and POIs are restored afterwards.
  /// </summary>
  public void SaveWithScenarios(ExportJob mainJob, List<ExportJob> scenarios)
  {
    string currentDirectory = Environment.CurrentDirectory;
    string targetPath = this.filePath;
    bool copyFromTemp = false;
    bool moveFromTemp = false;
    ExportWorker worker = new ExportWorker(this);
    // Snapshots of the form state, because scenario preparation and export swap the model state
    // and project. The finally block puts these back when scenarios are included.
    AnalysisState savedState = this.mainForm.ModelBridge;
    TProject savedProject = this.mainForm.GetProject();
    List<PoiEntry> savedPois = this.mainForm.ModelBridge.PointsOfInterest;
    List<LayerLegendItem> savedLegend = null;
    if (this.includeScenarios)
      savedLegend = this.mainForm.MapPanel.method_204();
    try
    {
      string tempFolder = AppHelpers.GetTempDirectory();
      if (!tempFolder.EndsWith("\\"))
        tempFolder += "\\";
      // A non-fixed target is built in the temp folder and copied later. A fixed-drive target is
      // built next to it with a ".temppcz" extension and moved later, so an existing package
      // survives until the new one is complete.
      if (!AppHelpers.IsOnFixedDrive(this.filePath))
      {
        this.filePath = tempFolder + Path.GetFileName(this.filePath);
        copyFromTemp = true;
      }
      else
      {
        this.filePath = Path.ChangeExtension(this.filePath, ".temppcz");
        moveFromTemp = true;
      }
      // Clears the failure flags and log so only this save's problems decide whether the result is
      // kept.
      this.ResetLog();
      this.CommonDocsFolder = mainJob.projectFile.ProjectName + "_common_files\\";
      this.CommonFilesFolder = mainJob.projectFile.ProjectName + "_common_docs\\";
      this.CommonFileCounts = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
      this.CommonDocCounts = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
      // The main job is prepared with an empty subfolder, so its files sit at the package root,
      // while scenarios use "ScenarioN" folders.
      mainJob.Prepare(string.Empty, tempFolder);
      // Stored before export so WriteConfig can list the scenario jobs.
      this.scenarioJobs = scenarios;
      // When scenarios are skipped, only the main job's settings are saved; otherwise
      // PrepareScenarios saves settings for all jobs.
      if (this.includeScenarios)
        this.PrepareScenarios(scenarios, mainJob, tempFolder);
      else
        mainJob.SaveSettings();
      worker.Export(mainJob);
      if (this.includeScenarios)
      {
        for (int index = 0; index < scenarios.Count; ++index)
          worker.Export(scenarios[index]);
      }
      // A failed packaging run deletes the partial temporary package, and the original target file
      // is left as it was.
      if (this.hasFailed)
      {
        File.Delete(this.filePath);
      }
      else
      {
        try
        {
          if (copyFromTemp)
          {
            File.Copy(this.filePath, targetPath, true);
            File.Delete(this.filePath);
          }
          else if (moveFromTemp)
          {
            // The existing target is deleted first because File.Move does not overwrite.
            File.Delete(targetPath);
            File.Move(this.filePath, targetPath);
          }
        }
        catch (Exception ex)
        {
          this.hasFailed = true;
          // A copy failure, or any IO error on move, adds an extra hint to the log. The rethrow
          // then reaches the outer catch, which logs the exception details again.
          if (copyFromTemp || ex is IOException)
            this.AppendLog(Localizer2.GetLocalizedString("10533"));
          throw;
        }
      }
      if (!this.hasFailed)
      {
        this.filePath = targetPath;
        // Package path, date and notify flag are stamped into the project ini, and into each
        // scenario's ini when scenarios were packaged, unless the project keeps temp files.
        if (!this.mainForm.gclass1_0.KeepTempFiles)
        {
          this.StampPackageInfo(this.mainForm.gclass1_0);
          if (this.includeScenarios)
          {
            for (int index = 0; index < scenarios.Count; ++index)
              this.StampPackageInfo(scenarios[index].projectFile);
          }
        }
        // Adds the new package to the user's Recent folder.
        ShortcutHelper.CreateShortcut(Environment.SpecialFolder.Recent, Path.GetFileName(this.filePath), this.filePath, null);
      }
    }
    catch (Exception ex)
    {
      this.AppendLog(Localizer2.GetLocalizedString("2810") + AppHelpers.GetExceptionDetails(ex));
      this.hasFailed = true;
    }
    finally
    {
      // Runs even after failure: restores the working directory and reopens layer connections that
      // GetLayerFileList closed.
      Environment.CurrentDirectory = currentDirectory;
      this.ReopenLayerConnections();
      if (this.includeScenarios)
      {
        this.mainForm.ModelBridge = savedState;
        this.mainForm.SetProjectAndNotifyLayers(savedProject);
        this.mainForm.MapPanel.SetLegendItems(savedLegend);
        this.mainForm.ModelBridge.PointsOfInterest = savedPois;
      }
    }
    if (this.log.Length > 0)
      this.mainForm.WriteLogMessage(this.GetFailureHeader() + this.log.ToString(), AppConstants.ApplicationTitle);
    // The completion dialog is shown only on success. filePath equals targetPath only after the
    // copy or move step has completed.
    if (this.hasFailed || !(this.filePath == targetPath) || !File.Exists(this.filePath))
      return;
    this.ShowSaveCompleted(this.filePath, worker.report, true);
  }

  /// <summary>
  /// Returns an empty string on success. After a failure the header adds a memory hint only for an
  /// out-of-memory error while the filled option is disabled, and always ends with a blank line.
  /// </summary>
  private string GetFailureHeader()
  {
    if (!this.hasFailed)
      return string.Empty;
    string header = Localizer2.GetLocalizedString("10534");
    if (this.outOfMemory && !FormMain.FilledOptionEnabled)
      header = header + "\r\n\r\n" + Localizer2.GetLocalizedString("10535");
    return header + "\r\n\r\n";
  }

  /// <summary>
  /// Prepares each scenario under its own "ScenarioN" folder. The shared-path dictionaries are
  /// filled across all jobs so files common to several jobs can be counted, and each scenario's
  /// path is set relative to the package root.
  /// </summary>
  private void PrepareScenarios(List<ExportJob> scenarios, ExportJob mainJob, string tempFolder)
  {
    List<ProjectScenario> scenarioList = new List<ProjectScenario>();
    // Returns before touching the form state when there is nothing to prepare; the caller still
    // saves the main job's settings only when scenarios are excluded.
    if (scenarios == null || scenarios.Count == 0)
      return;
    AnalysisState savedState = this.mainForm.ModelBridge;
    AnalysisState scratchState = new AnalysisState(this.mainForm);
    // These dictionaries live only for this call, while the count dictionaries are instance fields
    // that later export steps can read.
    Dictionary<string, int> sharedFiles = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    Dictionary<string, int> sharedDocs = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    mainJob.CollectSharedPaths(sharedFiles, this.CommonFileCounts);
    mainJob.CollectPoiSharedPaths(sharedDocs, this.CommonDocCounts);
    scenarioList.Add(mainJob.scenario);
    // The main scenario's path is just the input file name, because its files sit at the package
    // root.
    mainJob.scenario.SetFilePathOnly(Path.GetFileName(mainJob.projectFile.InputFilePath));
    // Scenario data is copied with a scratch model state installed, so the form's live state is
    // not modified while each scenario loads.
    this.mainForm.ModelBridge = scratchState;
    for (int index = 0; index < scenarios.Count; ++index)
    {
      int number = index + 1;
      string scenarioFolder = ProjectPackager.ScenarioPrefix + number.ToString();
      scenarios[index].CopyProjectData();
      scenarios[index].Prepare(scenarioFolder, tempFolder);
      scenarios[index].CollectSharedPaths(sharedFiles, this.CommonFileCounts);
      scenarios[index].CollectPoiSharedPaths(sharedDocs, this.CommonDocCounts);
      ProjectScenario scenario = scenarios[index].scenario;
      scenarioList.Add(scenario);
      // Example: the first scenario with input "C:\Models\alt.inp" gets "Scenario1\alt.inp".
      scenario.SetFilePathOnly(scenarioFolder + "\\" + Path.GetFileName(scenarios[index].projectFile.InputFilePath));
    }
    // The live model state is restored before settings are saved, so SaveSettings runs against the
    // original state.
    this.mainForm.ModelBridge = savedState;
    mainJob.SaveSettings();
    for (int index = 0; index < scenarios.Count; ++index)
      scenarios[index].SaveSettings();
  }

  /// <summary>
  /// Adds every IDF curve file under "&lt;ProjectName&gt;_IDF\" so import can route these parts by
  /// folder suffix. Name clashes and failures are handled inside AddPackageFile and leave the file
  /// out of the report.
  /// </summary>
  internal void AddIdfFiles(Package package, StringBuilder report)
  {
    if (!this.includeIdf)
      return;
    List<string> idfFiles = IdfCurve.ListFiles();
    if (idfFiles == null || idfFiles.Count <= 0)
      return;
    // Requires a loaded project, because the prefix is built from the current project's name.
    string folderPrefix = this.mainForm.gclass1_0.ProjectName + ProjectPackager.IdfFolderSuffix + "\\";
    report.AppendLine("\r\n" + Localizer2.GetLocalizedString("9630") + AppConstants.ColonSeparator());
    for (int index = 0; index < idfFiles.Count; ++index)
    {
      if (this.AddPackageFile(package, idfFiles[index], folderPrefix, false))
        report.AppendLine("\t" + Path.GetFileNameWithoutExtension(idfFiles[index]));
    }
  }

  /// <summary>
  /// Same scheme as AddIdfFiles, for lookup table files, under "&lt;ProjectName&gt;_lookup\".
  /// </summary>
  internal void AddLookupFiles(Package package, StringBuilder report)
  {
    if (!this.includeLookup)
      return;
    string[] lookupFiles = LookupTables.GetTableFiles();
    if (lookupFiles == null || lookupFiles.Length == 0)
      return;
    string folderPrefix = this.mainForm.gclass1_0.ProjectName + ProjectPackager.LookupFolderSuffix + "\\";
    report.AppendLine(Localizer2.GetLocalizedString("2824"));
    for (int index = 0; index < lookupFiles.Length; ++index)
    {
      if (this.AddPackageFile(package, lookupFiles[index], folderPrefix, false))
        report.AppendLine("\t" + Path.GetFileNameWithoutExtension(lookupFiles[index]));
    }
  }

  /// <summary>
  /// The step counter is passed by value, so its increment advances the progress bar here but is
  /// not seen by the caller.
  /// </summary>
  internal void AddMapExtents(Package package, StringBuilder report, int step)
  {
    if (!this.includeExtents)
      return;
    this.WriteMapExtentsPart(package);
    report.AppendLine("\r\n" + Localizer2.GetLocalizedString("8266") + AppConstants.ColonSeparator() + "\r\n");
    report.AppendLine("\tmap_extents.txt");
    ++step;
    this.mainForm.Step(step);
  }

  internal virtual void OnSaveCompleted()
  {
  }

  /// <summary>
  /// Writes one line per saved extent as UTF-16 text, the format ImportMapExtents reads back line
  /// by line.
  /// </summary>
  private void WriteMapExtentsPart(Package package)
  {
    StringBuilder stringBuilder = new StringBuilder();
    try
    {
      Uri uri = new Uri(ProjectPackager.MapExtentsFileName, UriKind.Relative);
      Uri partUri = PackUriHelper.CreatePartUri(uri);
      PackagePart part = package.CreatePart(partUri, "text/plain", CompressionOption.Normal);
      for (int index = 0; index < this.mapExtents.Count; ++index)
        stringBuilder.AppendLine(this.mapExtents[index].ToLineString());
      using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(stringBuilder.ToString().ToCharArray())))
        ProjectPackager.CopyStream((Stream) memoryStream, part.GetStream(), new Action<string>(this.AppendLog));
      package.CreateRelationship(part.Uri, TargetMode.Internal, ProjectPackager.DocumentRelationshipType);
    }
    catch (Exception ex)
    {
      this.AppendLog(string.Format(Localizer2.GetLocalizedString("2838"), (object) ProjectPackager.MapExtentsFileName) + AppHelpers.GetExceptionDetails(ex));
    }
  }

  /// <summary>
  /// Divides by 1024 while the value is strictly greater than 1024, up to three times, and formats
  /// with the string for that level, rounded to one decimal. Example: 3,000,000 bytes becomes
  /// 2929.7 and then 2.86, which is not above 1024, so the second-level format gets 2.9. Exactly
  /// 1024 bytes stays unscaled.
  /// </summary>
  private string FormatFileSize(string path)
  {
    int unit = 1024;
    FileInfo fileInfo = new FileInfo(path);
    double size = (double) fileInfo.Length;
    string sizeText;
    if (size > 1024.0)
    {
      size /= (double) unit;
      if (size > (double) unit)
      {
        size /= (double) unit;
        if (size > (double) unit)
        {
          size /= (double) unit;
          sizeText = string.Format(Localizer2.GetLocalizedString("2825"), (object) Math.Round(size, 1));
        }
        else
          sizeText = string.Format(Localizer2.GetLocalizedString("2826"), (object) Math.Round(size, 1));
      }
      else
        sizeText = string.Format(Localizer2.GetLocalizedString("2827"), (object) Math.Round(size, 1));
    }
    else
      sizeText = string.Format(Localizer2.GetLocalizedString("2828"), (object) size);
    return sizeText;
  }

  /// <summary>
  /// Shows file name, size and folder with three buttons. Yes opens the package location in
  /// Explorer, the cancel-labelled button writes the packing report to the log window, and No does
  /// nothing more.
  /// </summary>
  private void ShowSaveCompleted(string path, StringBuilder report, bool fromExport)
  {
    string message;
    string caption;
    if (fromExport)
    {
      caption = FormMain.MessageCaption();
      message = Localizer2.GetLocalizedString("2829");
    }
    else
    {
      caption = Localizer2.GetLocalizedString("2830");
      message = Localizer2.GetLocalizedString("2831");
    }
    string size = this.FormatFileSize(path);
    message = message + "\r\n\r\n" + string.Format("{0} ({1})", (object) Path.GetFileName(path), (object) size);
    message = message + "\r\n" + Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator() + Path.GetDirectoryName(path);
    FormMessage formMessage = new FormMessage(message, caption, MessageButtons.const_3, MessageBoxIcon.Hand);
    formMessage.SetImage(PCSWMM.Properties.Resources._32_package);
    formMessage.SetYesText(Localizer2.GetLocalizedString("2483"));
    formMessage.SetNoText(Localizer2.GetLocalizedString("66"));
    formMessage.SetCancelText(Localizer2.GetLocalizedString("1291"), true);
    formMessage.ShowDialog();
    PCSWMM.Utility.DlgResult result = FormMessage.LastResult;
    formMessage.Dispose();
    if (result == PCSWMM.Utility.DlgResult.Cancel)
    {
      // Requires a loaded project, because the report header uses the current project's name.
      message = AppHelpers.BuildCopyrightLine(caption, this.mainForm.gclass1_0.ProjectName) + "\r\n" + report.ToString();
      this.mainForm.WriteLogMessage(message, caption);
    }
    else
    {
      if (result != PCSWMM.Utility.DlgResult.Yes)
        return;
      AppHelpers.OpenInExplorer(path);
    }
  }

  /// <summary>
  /// Only the No result writes the import report to the log window; Yes or Cancel just close the
  /// dialog.
  /// </summary>
  private void ShowImportCompleted(string path, StringBuilder report, bool fromExport)
  {
    string message;
    string caption;
    if (fromExport)
    {
      caption = Localizer2.GetLocalizedString("2832");
      message = Localizer2.GetLocalizedString("2833") + "\r\n\r\n" + Path.GetFileNameWithoutExtension(path);
    }
    else
    {
      caption = Localizer2.GetLocalizedString("2811");
      message = Localizer2.GetLocalizedString("2834") + "\r\n\r\n" + Path.GetFileName(path);
    }
    FormMessage formMessage = new FormMessage(message, caption, MessageButtons.YesNo, MessageBoxIcon.Hand);
    formMessage.SetImage(PCSWMM.Properties.Resources._32_package);
    formMessage.SetYesText(Localizer2.GetLocalizedString("66"));
    formMessage.SetCancelText(Localizer2.GetLocalizedString("1291"), true);
    formMessage.ShowDialog();
    PCSWMM.Utility.DlgResult result = FormMessage.LastResult;
    formMessage.Dispose();
    if (result != PCSWMM.Utility.DlgResult.No)
      return;
    message = AppHelpers.BuildCopyrightLine(caption, Path.GetFileNameWithoutExtension(path)) + "\r\n" + report.ToString();
    this.mainForm.WriteLogMessage(message, caption);
  }

  /// <summary>
  /// Copies in 4096-byte chunks until Read returns 0. With onError set, an exception is reported
  /// and swallowed, leaving the target partly written. With null it propagates, which is how
  /// AddPackageFile learns of failures.
  /// </summary>
  internal static void CopyStream(Stream source, Stream target, Action<string> onError)
  {
    try
    {
      byte[] buffer = new byte[4096];
      int count;
      while ((count = source.Read(buffer, 0, 4096)) > 0)
        target.Write(buffer, 0, count);
    }
    catch (Exception ex)
    {
      if (onError == null)
        throw;
      onError(AppHelpers.GetExceptionDetails(ex));
    }
  }

  /// <summary>
  /// Returns bare file names, not paths. A null project gives an empty list, and a project that
  /// keeps temp files contributes only its project file.
  /// </summary>
  internal List<string> GetPackageFileList(ProjectFile project, bool includeOutputs)
  {
    List<string> relPaths = new List<string>();
    if (project == null)
      return relPaths;
    if (project.KeepTempFiles)
      this.AddExistingFileName(relPaths, project.GetProjectFilePath());
    else
      this.AddProjectFiles(project, relPaths, includeOutputs);
    return relPaths;
  }

  private void AddProjectFiles(ProjectFile project, List<string> fileNames, bool includeOutputs)
  {
    List<string> files = project.GetFilesToCopy(includeOutputs);
    for (int index = 0; index < files.Count; ++index)
      this.AddExistingFileName(fileNames, files[index]);
  }

  /// <summary>
  /// Missing files are logged and left out. Because the log is then non-empty, callers that check
  /// the log treat the run as having problems.
  /// </summary>
  private void AddExistingFileName(List<string> fileNames, string path)
  {
    if (!File.Exists(path))
    {
      this.AppendLog(string.Format(Localizer2.GetLocalizedString("376"), (object) path));
    }
    else
    {
      string fileName = Path.GetFileName(path);
      fileNames.Add(fileName);
    }
  }

  /// <summary>
  /// Collects files for map layers that can be packaged, optionally only active ones.
  /// GeoPackage/SQLite layers have their connections closed even when filtered out;
  /// ReopenLayerConnections reopens them after the save.
  /// </summary>
  internal List<string> GetLayerFileList()
  {
    List<TGIS_Layer> layers = new List<TGIS_Layer>();
    for (int index = 0; index < this.mainForm.tgis_ViewerWnd_0.Items.Count; ++index)
    {
      TGIS_Layer layer = (TGIS_Layer) this.mainForm.tgis_ViewerWnd_0.Items[index];
      if (ProjectPackager.IsPackageableLayer(layer))
      {
        if (layer is TGIS_LayerSqlGpkgSqlite sqlGpkgSqlite)
          sqlGpkgSqlite.CloseConnection();
        if (!this.visibleBgLayersOnly || layer.Active)
          layers.Add(layer);
      }
    }
    return this.GetLayerFileNames(layers);
  }

  /// <summary>
  /// The case-insensitive dictionary merges files shared by several layers; the list order follows
  /// the dictionary's enumeration.
  /// </summary>
  internal List<string> GetLayerFileNames(List<TGIS_Layer> layers)
  {
    Dictionary<string, int> files = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    foreach (TGIS_Layer layer in layers)
      this.CollectLayerFiles(layer, files);
    return files.Keys.ToList<string>();
  }

  private void ReopenLayerConnections()
  {
    for (int index = 0; index < this.mainForm.tgis_ViewerWnd_0.Items.Count; ++index)
    {
      TGIS_Layer layer = (TGIS_Layer) this.mainForm.tgis_ViewerWnd_0.Items[index];
      if (ProjectPackager.IsPackageableLayer(layer) && layer is TGIS_LayerSqlGpkgSqlite sqlGpkgSqlite)
        sqlGpkgSqlite.OpenConnection();
    }
  }

  /// <summary>
  /// Excludes null layers, cell layers, layers without a path, web tile and web service layers, and
  /// geodatabase layers. Only layers backed by local files remain.
  /// </summary>
  internal static bool IsPackageableLayer(TGIS_Layer layer)
  {
    if (layer == null || VectorLayerExtensions.IsCellLayerType(layer))
      return false;
    if (string.IsNullOrEmpty(layer.Path))
      return false;
    if (VectorLayerExtensions.IsWebTileLayer(layer))
      return false;
    if (VectorLayerExtensions.IsWebServiceLayer(layer))
      return false;
    return !VectorLayerExtensions.IsGeodatabaseLayer(layer);
  }

  /// <summary>
  /// Adds every file that shares the layer source's base name except ".rtree" index files. Example:
  /// "roads.shp" also brings "roads.shx", "roads.dbf" and "roads.prj". ADF grid companions are then
  /// added from the same folder.
  /// </summary>
  private void CollectLayerFiles(TGIS_Layer layer, Dictionary<string, int> files)
  {
    string sourcePath = VectorLayerExtensions.GetLayerSourcePath(layer, true);
    foreach (string file in ProjectPackager.GetShapefileSiblings(sourcePath))
    {
      string extension = Path.GetExtension(file);
      if (extension.IndexOf('~') != 1 && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".rtree") && !files.ContainsKey(file))
        files.Add(file, 8);
    }
    this.AddAdfFiles(layer, files, Path.GetDirectoryName(sourcePath));
  }

  /// <summary>
  /// Matches "&lt;base&gt;.*" in the file's folder, so the file itself is included. Only the first
  /// ".rtree" match is removed; if none is found, the original array is returned.
  /// </summary>
  internal static string[] GetShapefileSiblings(string path)
  {
    string[] files = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".*");
    List<string> fileList = new List<string>();
    fileList.AddRange((IEnumerable<string>) files);
    for (int index = 0; index < fileList.Count; ++index)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(fileList[index]), ".rtree"))
      {
        fileList.RemoveAt(index);
        files = fileList.ToArray();
        break;
      }
    }
    return files;
  }

  /// <summary>
  /// Only ADF grid layers take part. Four fixed companion files in the layer's folder are added
  /// when present, and names already collected are skipped.
  /// </summary>
  private void AddAdfFiles(TGIS_Layer layer, Dictionary<string, int> files, string folder)
  {
    ProjectPackager.SeenFileSet seen;
    seen.SeenFiles = files;
    if (!(layer is TGIS_LayerADF))
      return;
    if (!folder.EndsWith("\\"))
      folder += "\\";
    string path = folder + "dblbnd.adf";
    if (File.Exists(path))
      ProjectPackager.AddSeenFile(path, ref seen);
    path = folder + "hdr.adf";
    if (File.Exists(path))
      ProjectPackager.AddSeenFile(path, ref seen);
    path = folder + "sta.adf";
    if (File.Exists(path))
      ProjectPackager.AddSeenFile(path, ref seen);
    path = folder + "w001001x.adf";
    if (File.Exists(path))
      ProjectPackager.AddSeenFile(path, ref seen);
  }

  /// <summary>
  /// Gathers each distinct existing file referenced by a file-sourced POI, plus same-base-name
  /// siblings, ignoring case. Example: a POI on "photo.jpg" also pulls in "photo.txt" if it sits in
  /// the same folder.
  /// </summary>
  internal List<string> GetReferencedFiles()
  {
    Dictionary<string, int> files = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    List<string> stringList = new List<string>();
    for (int index = 0; index < this.mainForm.GetPOIs().Count; ++index)
    {
      if (this.mainForm.GetPOIs()[index] != null && this.mainForm.GetPOIs()[index].Source == PCSWMM.PoiEntry.PoiSource.File)
      {
        string filePath = this.mainForm.GetPOIs()[index].FilePath;
        if (!files.ContainsKey(filePath) && File.Exists(filePath))
        {
          // The stored value is the index of the first POI that referenced the path; only the keys
          // are returned.
          files.Add(filePath, index);
          foreach (string sibling in ProjectPackager.GetShapefileSiblings(filePath))
          {
            filePath = sibling;
            if (!files.ContainsKey(filePath) && File.Exists(filePath))
              files.Add(filePath, index);
          }
        }
      }
    }
    foreach (string key in files.Keys)
      stringList.Add(key);
    return stringList;
  }

  /// <summary>
  /// Adds a file at the package root under its bare file name. Any failure, including an existing
  /// part with the same name, goes to onError and yields false.
  /// </summary>
  internal static bool AddFileToPackage(Package package, string path, Action<string> onError)
  {
    try
    {
      string extension = Path.GetExtension(path);
      Uri uri = new Uri(Path.GetFileName(path), UriKind.Relative);
      Uri partUri = PackUriHelper.CreatePartUri(uri);
      PackagePart part = package.CreatePart(partUri, ProjectPackager.GetMimeType(extension), CompressionOption.Normal);
      using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        ProjectPackager.CopyStream((Stream) fileStream, part.GetStream(), onError);
      package.CreateRelationship(part.Uri, TargetMode.Internal, ProjectPackager.DocumentRelationshipType);
      return true;
    }
    catch (Exception ex)
    {
      onError(string.Format(Localizer2.GetLocalizedString("2838"), (object) path) + AppHelpers.GetExceptionDetails(ex));
    }
    return false;
  }

  internal bool AddPackageFile(Package package, string path, string folderPrefix, bool isReferencedFile = false)
  {
    try
    {
      string extension = Path.GetExtension(path);
      string entryName = folderPrefix + Path.GetFileName(path);
      if (entryName.Contains("#"))
      {
        this.AppendLog(string.Format(Localizer2.GetLocalizedString("2838"), (object) path) + " cannot package file with '#' in the file name.");
        return false;
      }
      if (this.packagedFiles.ContainsKey(entryName))
      {
        if (isReferencedFile)
          this.AppendLog(Localizer2.GetLocalizedString("2835") + "\r\n\t" + path);
        else
          this.AppendLog(Localizer2.GetLocalizedString("2837") + "\r\n\t" + path);
        string existingPath;
        this.packagedFiles.TryGetValue(entryName, out existingPath);
        this.AppendLog("\t" + Localizer2.GetLocalizedString("2836") + "\r\n\t" + existingPath);
        return false;
      }
      // The name is reserved before writing, so a later file with the same name is rejected even
      // if this write fails.
      this.packagedFiles.Add(entryName, path);
      Uri uri = new Uri(entryName, UriKind.Relative);
      Uri partUri = PackUriHelper.CreatePartUri(uri);
      PackagePart part = package.CreatePart(partUri, ProjectPackager.GetMimeType(extension), CompressionOption.Normal);
      using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        ProjectPackager.CopyStream((Stream) fileStream, part.GetStream(), (Action<string>) null);
      package.CreateRelationship(part.Uri, TargetMode.Internal, ProjectPackager.DocumentRelationshipType);
      return true;
    }
    catch (Exception ex)
    {
      // Recorded separately so GetFailureHeader can add a hint for out-of-memory failures.
      if (ex is OutOfMemoryException)
        this.outOfMemory = true;
      this.hasFailed = true;
      this.AppendLog(string.Format(Localizer2.GetLocalizedString("2838"), (object) path) + AppHelpers.GetExceptionDetails(ex));
    }
    return false;
  }

  /// <summary>
  /// Maps a file extension to the content type stored with the part. The comparison is lower-cased
  /// and trimmed, and null or unlisted extensions get "text/plain". The import code here does not
  /// read these types back.
  /// </summary>
  internal static string GetMimeType(string extension)
  {
    string contentType = "text/plain";
    if (extension != null)
      extension = extension.ToLower().Trim();
    switch (extension)
    {
      case ".tif":
      case ".tiff":
        contentType = "image/TIF";
        break;
      case ".jpeg":
        contentType = "image/JEPG";
        break;
      case ".wld":
      case ".blw":
      case ".bpw":
      case ".jfw":
      case ".tfw":
      case ".jgw":
      case ".pgw":
        contentType = "text/Goereference";
        break;
      case ".kmz":
        contentType = "text/KML";
        break;
      case ".bmp":
        contentType = "image/BMP";
        break;
      case ".inp":
        contentType = "text/SWMM5-Input";
        break;
      case ".ini":
        contentType = "text/Config";
        break;
      case ".png":
        contentType = "image/PNG";
        break;
      case ".poi":
        contentType = "text/PCSWMM-POI";
        break;
      case ".rpt":
        contentType = "text/SWMM5-Report";
        break;
      case ".tsp":
      case ".chi":
        contentType = "text/PCSWMM-Project";
        break;
      case ".out":
        contentType = "binary/SWMM5-Output";
        break;
      case ".dxf":
        contentType = "AutoCAD/DXF";
        break;
      case ".dbf":
        contentType = "arcView/DBF";
        break;
      case ".thm":
        contentType = "image/thumbnail";
        break;
      case ".shp":
      case ".shx":
        contentType = "arcView/Shape";
        break;
    }
    return contentType;
  }

  /// <summary>
  /// Finds the model file at the package root: the first .inp or .tsp part that lands directly in
  /// the folder, in relationship order. It sets modelPath to that file's decoded path and returns
  /// true only when ActivateExistingInstance returns false for it.
  /// </summary>
  public bool TryFindModelFile(string folder, string packagePath, out string modelPath)
  {
    string caption = Localizer2.GetLocalizedString("2832");
    modelPath = (string) null;
    bool isTsp = false;
    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
    {
      if (!string.IsNullOrEmpty(packagePath) && File.Exists(packagePath))
      {
        string currentDirectory = Environment.CurrentDirectory;
        try
        {
          if (!folder.EndsWith("\\"))
            folder += "\\";
          Environment.CurrentDirectory = folder;
          string modelName = null;
          using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
          {
            foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
            {
              string uriString = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri).ToString().TrimStart('/');
              Uri relativeUri = new Uri(uriString, UriKind.Relative);
              // Resolves the part name against the destination folder, so "Scenario1/alt.inp"
              // becomes a path inside the "Scenario1" subfolder.
              string localPath = new Uri(new Uri(folder, UriKind.Absolute), relativeUri).LocalPath;
              string extension = Path.GetExtension(localPath);
              if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp"))
              {
                string directoryName = Path.GetDirectoryName(localPath);
                if (!directoryName.EndsWith("\\"))
                  directoryName += "\\";
                // Only files sitting directly in the folder count; scenario inputs in subfolders
                // are skipped.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(directoryName, folder))
                {
                  modelName = Path.GetFileNameWithoutExtension(localPath);
                  break;
                }
                continue;
              }
              if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tsp"))
              {
                string directoryName = Path.GetDirectoryName(localPath);
                if (!directoryName.EndsWith("\\"))
                  directoryName += "\\";
                if (AppHelpers.EqualsIgnoreCaseTrimmed(directoryName, folder))
                {
                  modelName = Path.GetFileNameWithoutExtension(localPath);
                  isTsp = true;
                  break;
                }
              }
            }
          }
          if (modelName == null)
          {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2814"), caption, MessageBoxIcon.Hand);
            return false;
          }
          // The name came from an escaped part URI, so it is decoded before it becomes a file
          // path.
          modelName = HttpUtility.UrlDecode(modelName);
          modelPath = folder + modelName;
          modelPath = !isTsp ? modelPath + ".inp" : modelPath + ".tsp";
          return !Startup2.ActivateExistingInstance(modelPath);
        }
        catch (Exception ex)
        {
          this.AppendLog(Localizer2.GetLocalizedString("2817") + AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
          Environment.CurrentDirectory = currentDirectory;
        }
        // Reached only after an exception, whose details are shown in the log window.
        if (this.log.Length > 0)
          this.mainForm.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
        return false;
      }
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2813"), caption, MessageBoxIcon.Hand);
      return false;
    }
    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2812"), caption, MessageBoxIcon.Hand);
    return false;
  }

  /// <summary>
  /// Extracts an exercise zip into the target folder, overwriting files, then deletes the zip. Any
  /// exception is written only to the console.
  /// </summary>
  private void ExtractExerciseZip(string zipPath, string targetFolder)
  {
    try
    {
      if (string.IsNullOrEmpty(zipPath) || string.IsNullOrEmpty(targetFolder))
        return;
      string targetRoot = Path.GetFullPath(targetFolder);
      if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
        targetRoot += Path.DirectorySeparatorChar.ToString();
      using (ZipArchive zipArchive = ZipFile.OpenRead(zipPath))
      {
        foreach (ZipArchiveEntry entry in zipArchive.Entries)
        {
          // Entries with an empty Name are directory entries and are not extracted.
          if (!string.IsNullOrEmpty(entry.Name))
          {
            string destinationFileName = Path.GetFullPath(Path.Combine(targetRoot, entry.FullName));
            // Each entry's full path is resolved first; entries whose path lands outside the
            // target folder, for example through "..\" segments, are skipped.
            if (!destinationFileName.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
              continue;
            string directoryName = Path.GetDirectoryName(destinationFileName);
            if (!Directory.Exists(directoryName))
              Directory.CreateDirectory(directoryName);
            entry.ExtractToFile(destinationFileName, true);
          }
        }
      }
      File.Delete(zipPath);
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex.Message);
    }
  }

  /// <summary>
  /// Tries "&lt;name&gt;_1.tpl", "&lt;name&gt;_2.tpl" and so on in the pages folder. Returns the
  /// first free name, or null as soon as an existing candidate has identical content, meaning the
  /// template is already present.
  /// </summary>
  private string GetUniqueTemplatePath(string path)
  {
    int suffix = 1;
    string content = File.ReadAllText(path);
    string baseName = Path.GetFileNameWithoutExtension(path);
    path = PrintPage.GetPagesFolder() + baseName + "_" + suffix.ToString() + ".tpl";
    while (File.Exists(path))
    {
      if (content == File.ReadAllText(path))
        return (string) null;
      ++suffix;
      path = PrintPage.GetPagesFolder() + baseName + "_" + suffix.ToString() + ".tpl";
    }
    return path;
  }

  private bool FilesHaveSameContent(string firstPath, string secondPath)
  {
    string first = File.ReadAllText(firstPath);
    string second = File.ReadAllText(secondPath);
    return first == second;
  }

  /// <summary>
  /// Moves a template together with its ".thm" thumbnail, replacing any thumbnail already at the
  /// target. The template move itself requires the target not to exist, which callers ensure.
  /// </summary>
  private void MoveTemplate(string sourcePath, string targetPath)
  {
    File.Move(sourcePath, targetPath);
    sourcePath = Path.ChangeExtension(sourcePath, ".thm");
    targetPath = Path.ChangeExtension(targetPath, ".thm");
    if (!File.Exists(sourcePath))
      return;
    if (File.Exists(targetPath))
      File.Delete(targetPath);
    File.Move(sourcePath, targetPath);
  }

  /// <summary>
  /// Merges saved map extents from the package into the local thumbnail cache. Each line is parsed
  /// into a new thumbnail, only extents the cache lacks are added, and the cache is saved only if
  /// something changed.
  /// </summary>
  private void ImportMapExtents(PackagePart part)
  {
    TGIS_Extent extent = new TGIS_Extent();
    ExtentThumbnailCache cache = new ExtentThumbnailCache();
    cache.Load();
    using (MemoryStream memoryStream = new MemoryStream())
    {
      ProjectPackager.CopyStream(part.GetStream(), (Stream) memoryStream, new Action<string>(this.AppendLog));
      using (StreamReader reader = new StreamReader((Stream) memoryStream, Encoding.Unicode))
      {
        reader.BaseStream.Position = 0L;
        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
          ExtentThumbnail thumbnail = new ExtentThumbnail(extent, 0, cache);
          if (thumbnail.ParseLine(line) && !cache.ContainsExtent(thumbnail))
            cache.AddThumbnail(thumbnail);
        }
      }
    }
    if (!cache.IsDirty())
      return;
    cache.Save();
  }

  /// <summary>
  /// Rewrites package-relative paths in the imported project's ini to absolute ones. The affected
  /// places are the output path, Graph entries, numbered layer values, Saved Locations and the
  /// erosion cover file. Location styles carried in the temporary section are applied to the graph
  /// and then removed.
  /// </summary>
  private void UpdateProjectPaths(string projectPath, bool isTspProject)
  {
    ProjectPackager.ResolvedPathContext paths = new ProjectPackager.ResolvedPathContext();
    ProjectPackager.ProjectContext context;
    context.Owner = this;
    context.Project = new ProjectFile(projectPath, isTspProject);
    if (!File.Exists(context.Project.IniFilePath))
      return;
    IniFile ini = new IniFile(context.Project.IniFilePath);
    char[] separator = new char[1] { '=' };
    // Package-relative data paths start with "<ProjectName>_files\"; ResolvePath uses this prefix
    // to decide which values to rebase.
    paths.FilesFolderPrefix = context.Project.ProjectName + "_files\\";
    paths.ResolvedPaths = new Dictionary<string, string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    if (context.Project.KeepTempFiles)
    {
      // For projects that keep temp files, the output path is pointed into the local files folder
      // under its original file name.
      paths.CurrentPath = ini.ReadSetting("General", "Project Output", context.Project.OutputFilePath);
      if (!string.IsNullOrEmpty(paths.CurrentPath))
      {
        paths.CurrentPath = context.Project.BaseDirectory + paths.FilesFolderPrefix + Path.GetFileName(paths.CurrentPath);
        ini.WriteSetting("General", "Project Output", paths.CurrentPath);
      }
    }
    // Each "key=path" line with exactly one '=' is passed to ResolvePath and rewritten when it
    // resolves. Example: base "C:\Proj\" turns "Model_files\flow.dat" into
    // "C:\Proj\Model_files\flow.dat".
    List<string> graphLines = ini.ReadSectionLines("Graph", 327670L);
    if (graphLines != null)
    {
      for (int index = 0; index < graphLines.Count; ++index)
      {
        string[] parts = graphLines[index].Split(separator);
        if (parts.Length == 2)
        {
          paths.CurrentPath = parts[1];
          paths.CurrentPath = this.ResolvePath(ref context, ref paths);
          if (paths.CurrentPath != null)
            ini.WriteSetting("Graph", parts[0], paths.CurrentPath);
        }
      }
      // Reuses the mappings collected from the Graph lines to update the numbered layer paths.
      this.RemapNumberedValues(context.Project, ini, paths.ResolvedPaths);
    }
    // Support files of background layers are resolved only to record their mappings for the Saved
    // Locations pass; the returned paths are not written here.
    if (this.includeBgLayers)
    {
      List<string> supportFiles = this.GetSupportFiles(context.Project.GetLayerList(out bool _));
      for (int index = 0; index < supportFiles.Count; ++index)
      {
        if (supportFiles[index].StartsWith(context.Project.BaseDirectory))
        {
          paths.CurrentPath = supportFiles[index].Substring(context.Project.BaseDirectory.Length);
          this.ResolvePath(ref context, ref paths);
        }
        else if (supportFiles[index].StartsWith(this.destinationFolder))
        {
          paths.CurrentPath = supportFiles[index].Substring(this.destinationFolder.Length);
          this.ResolvePath(ref context, ref paths);
        }
      }
    }
    // In each Saved Locations value, the first recorded relative path it contains is replaced by
    // its absolute form, and the rest of the value is kept.
    if (paths.ResolvedPaths.Count > 0)
    {
      List<string> savedLines = ini.ReadSectionLines("Saved Locations", 327670L);
      for (int index = 0; index < savedLines.Count; ++index)
      {
        string[] parts = savedLines[index].Split(separator);
        if (parts.Length == 2)
        {
          paths.CurrentPath = parts[1];
          foreach (KeyValuePair<string, string> resolved in paths.ResolvedPaths)
          {
            if (paths.CurrentPath.Contains(resolved.Key))
            {
              paths.CurrentPath = paths.CurrentPath.Replace(resolved.Key, resolved.Value);
              ini.WriteSetting("Saved Locations", parts[0], paths.CurrentPath);
              break;
            }
          }
        }
      }
    }
    List<string> styleLines = ini.ReadSectionLines(ProjectPackager.SavedLocationsSection, 327670L);
    if (styleLines.Count > 0)
    {
      char[] valueSeparator = new char[1] { ',' };
      for (int index = 0; index < styleLines.Count; ++index)
      {
        // Lines look like "key=argb,LineType,PointType". Lines with any other shape are skipped,
        // but a malformed number or enum name throws.
        string[] parts = styleLines[index].Split(separator);
        if (parts.Length == 2)
        {
          LocationStyle style = new LocationStyle() { Key = parts[0] };
          parts = parts[1].Split(valueSeparator);
          if (parts.Length == 3)
          {
            int argb = Convert.ToInt32(parts[0]);
            style.Color = Color.FromArgb(argb);
            style.LineType = (Gigasoft.ProEssentials.Enums.LineType) Enum.Parse(typeof (Gigasoft.ProEssentials.Enums.LineType), parts[1]);
            style.PointType = (Gigasoft.ProEssentials.Enums.PointType) Enum.Parse(typeof (Gigasoft.ProEssentials.Enums.PointType), parts[2]);
            if (!string.IsNullOrEmpty(style.Key))
            {
              // An imported style replaces any existing style with the same key, and is then
              // saved.
              if (this.mainForm.Graph.gclass69_0.LocationStyles.ContainsKey(style.Key))
                this.mainForm.Graph.gclass69_0.LocationStyles.Remove(style.Key);
              this.mainForm.Graph.gclass69_0.LocationStyles.Add(style.Key, style);
              style.SaveStyle();
            }
          }
        }
      }
      // The section is deleted after its styles are applied, so they are not applied again.
      ini.DeleteSection(ProjectPackager.SavedLocationsSection);
    }
    // The cover file relocation is used only when the network feature is loaded. It is first tried
    // against the project files folder, and retried against the common files folder only when that
    // attempt returns null.
    if (!FormMain.IsNetworkLoaded || ErosionLabels.RelocateCoverFile(ini, context.Project.BaseDirectory, paths.FilesFolderPrefix) != null)
      return;
    ErosionLabels.RelocateCoverFile(ini, context.Project.BaseDirectory, this.commonFilesPath);
  }

  /// <summary>
  /// Opens each existing layer file as a vector layer just to ask for its support file. Missing
  /// files, non-vector layers and layers without a support file are left out.
  /// </summary>
  private List<string> GetSupportFiles(List<LayerSource> sources)
  {
    List<string> files = new List<string>();
    for (int index = 0; index < sources.Count; ++index)
    {
      if (File.Exists(sources[index].FilePath))
      {
        TGIS_LayerVector layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(sources[index].FilePath), sources[index].FilePath) as TGIS_LayerVector;
        string path;
        if (layer != null && VectorLayerExtensions.TryFindSupportFile(layer, out path))
          files.Add(path);
      }
    }
    return files;
  }

  /// <summary>
  /// Loads the project's numbered layer paths from the ini, replaces those with a recorded mapping,
  /// and writes them back only if at least one changed.
  /// </summary>
  private void RemapNumberedValues(ProjectFile project, IniFile ini, Dictionary<string, string> resolvedPaths)
  {
    bool changed = false;
    project.ReadNumberedValues(ini);
    if (project.layerPaths == null || project.layerPaths.Count == 0)
      return;
    for (int index = 0; index < project.layerPaths.Count; ++index)
    {
      if (resolvedPaths.ContainsKey(project.layerPaths[index]))
      {
        changed = true;
        string resolved;
        resolvedPaths.TryGetValue(project.layerPaths[index], out resolved);
        project.layerPaths[index] = resolved;
      }
    }
    if (!changed)
      return;
    project.WriteNumberedValues(ini);
  }

  /// <summary>
  /// Maps a part to "&lt;folder&gt;&lt;decoded part name&gt;", asks about overwriting, and writes
  /// the file. Returns the local path, or null when the file was skipped. Example:
  /// "/Model_files/a%20b.dat" becomes "&lt;folder&gt;Model_files\a b.dat".
  /// </summary>
  private string ExtractPart(PackagePart part, string folder, StringBuilder report)
  {
    Uri relativeUri = new Uri(HttpUtility.UrlDecode(part.Uri.ToString().TrimStart('/')), UriKind.Relative);
    string localPath = new Uri(new Uri(folder, UriKind.Absolute), relativeUri).LocalPath;
    // The directory is created before the overwrite question, so it exists even when the file is
    // skipped.
    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
    if (!this.ConfirmOverwrite(localPath, report))
      return (string) null;
    this.WritePartToFile(part, localPath);
    // An extracted "lookup.mdb" is also handed to the lookup import, which can append or merge it.
    if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetFileName(localPath), "lookup.mdb"))
      this.ImportLookupDatabase(localPath);
    return localPath;
  }

  /// <summary>
  /// Asks for a lookup choice, then starts an external run with "-append" for Add or "-merge" for
  /// Merge; Cancel or an unanswered dialog does nothing.
  /// </summary>
  private void ImportLookupDatabase(string path)
  {
    if (string.IsNullOrEmpty(path) || !File.Exists(path))
      return;
    this.AskLookupChoice();
    if (this.lookupChoice == ProjectPackager.MergeChoice.Add)
      FormRunSWMM5.StartRunner(string.Format("-lookup -append \"{0}\"", (object) path), null);
    else if (this.lookupChoice == ProjectPackager.MergeChoice.Merge)
      FormRunSWMM5.StartRunner(string.Format("-lookup -merge \"{0}\"", (object) path), null);
  }

  /// <summary>
  /// The dialog appears only while the choice is unset, so one answer covers every IDF part of the
  /// package. Cancel skips them all.
  /// </summary>
  private void ImportIdfPart(PackagePart part)
  {
    if (this.idfChoice == ProjectPackager.MergeChoice.Unset)
      this.AskIdfChoice();
    if (this.idfChoice == ProjectPackager.MergeChoice.Add)
      this.AddIdfPart(part);
    else if (this.idfChoice == ProjectPackager.MergeChoice.Merge)
      this.ReplaceIdfPart(part);
  }

  /// <summary>
  /// The add choice keeps existing local curves: a part is written only when no file exists at its
  /// target.
  /// </summary>
  private void AddIdfPart(PackagePart part)
  {
    string path = this.GetIdfTargetPath(part);
    if (path == null || File.Exists(path))
      return;
    this.WritePartToFile(part, path);
  }

  /// <summary>
  /// The merge choice overwrites any local curve with the same name.
  /// </summary>
  private void ReplaceIdfPart(PackagePart part)
  {
    string path = this.GetIdfTargetPath(part);
    if (path == null)
      return;
    this.WritePartToFile(part, path);
  }

  /// <summary>
  /// The curve name is the part's file name without extension, decoded. An empty name gives null,
  /// which the callers skip.
  /// </summary>
  private string GetIdfTargetPath(PackagePart part)
  {
    string input = Path.GetFileNameWithoutExtension(part.Uri.OriginalString);
    string name = HttpUtility.UrlDecode(input);
    return string.IsNullOrEmpty(name) ? (string) null : IdfCurve.GetFilePathFor(name);
  }

  private void ImportLookupPart(PackagePart part)
  {
    if (this.lookupChoice == ProjectPackager.MergeChoice.Unset)
      this.AskLookupChoice();
    if (this.lookupChoice == ProjectPackager.MergeChoice.Add)
      this.AddLookupPart(part);
    else if (this.lookupChoice == ProjectPackager.MergeChoice.Merge)
      this.ReplaceLookupPart(part);
  }

  private void AddLookupPart(PackagePart part)
  {
    string path = this.GetLookupTargetPath(part);
    if (path == null || File.Exists(path))
      return;
    this.WritePartToFile(part, path);
  }

  private void ReplaceLookupPart(PackagePart part)
  {
    string path = this.GetLookupTargetPath(part);
    if (path == null)
      return;
    this.WritePartToFile(part, path);
  }

  /// <summary>
  /// Same naming rule as for IDF parts, resolved through the lookup table folder.
  /// </summary>
  private string GetLookupTargetPath(PackagePart part)
  {
    string input = Path.GetFileNameWithoutExtension(part.Uri.OriginalString);
    if (string.IsNullOrEmpty(input))
      return (string) null;
    return LookupTables.GetTableFilePath(HttpUtility.UrlDecode(input));
  }

  /// <summary>
  /// FileMode.Create truncates any existing file. Copy errors are logged rather than thrown, which
  /// can leave a partial file.
  /// </summary>
  private void WritePartToFile(PackagePart part, string path)
  {
    using (FileStream fileStream = new FileStream(path, FileMode.Create))
      ProjectPackager.CopyStream(part.GetStream(), (Stream) fileStream, new Action<string>(this.AppendLog));
  }

  /// <summary>
  /// Button 0 maps to Merge, 1 to Add and 2 to Cancel. Any other dialog result leaves the current
  /// choice unchanged.
  /// </summary>
  private void AskLookupChoice()
  {
    TaskDialog dialog = new TaskDialog(this.mainForm);
    dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.mergeTable48, Localizer2.GetLocalizedString("2844"), Localizer2.GetLocalizedString("2845"));
    dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.addTable48, Localizer2.GetLocalizedString("2846"), Localizer2.GetLocalizedString("2847"));
    dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("2848"), Localizer2.GetLocalizedString("2849"));
    dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2832"), Localizer2.GetLocalizedString("2850"), (string) null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 1);
    int choice = dialog.ShowDialog();
    if (choice == 0)
      this.lookupChoice = ProjectPackager.MergeChoice.Merge;
    else if (choice == 1)
      this.lookupChoice = ProjectPackager.MergeChoice.Add;
    else if (choice == 2)
      this.lookupChoice = ProjectPackager.MergeChoice.Cancel;
  }

  private void AskIdfChoice()
  {
    TaskDialog dialog = new TaskDialog(this.mainForm);
    dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.mergeTable48, Localizer2.GetLocalizedString("9835"), Localizer2.GetLocalizedString("9836"));
    dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.addTable48, Localizer2.GetLocalizedString("9837"), Localizer2.GetLocalizedString("9838"));
    dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("2848"), Localizer2.GetLocalizedString("9839"));
    dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2832"), Localizer2.GetLocalizedString("9840"), (string) null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 1);
    int choice = dialog.ShowDialog();
    if (choice == 0)
      this.idfChoice = ProjectPackager.MergeChoice.Merge;
    else if (choice == 1)
      this.idfChoice = ProjectPackager.MergeChoice.Add;
    else if (choice == 2)
      this.idfChoice = ProjectPackager.MergeChoice.Cancel;
  }

  /// <summary>
  /// Returns whether a file may be written and records the outcome in the report. New files are
  /// always allowed. Existing files are overwritten under overwrite-all, skipped under skip-all,
  /// and otherwise decided by a Yes / Yes to all / No / No to all prompt.
  /// </summary>
  private bool ConfirmOverwrite(string path, StringBuilder report)
  {
    if (!this.overwriteAll)
    {
      if (File.Exists(path))
      {
        if (this.skipAll)
        {
          report.AppendLine(path + Localizer2.GetLocalizedString("2841"));
          return false;
        }
        // Yes to all sets overwriteAll and No to all sets skipAll, so later files are handled
        // without prompting.
        PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(path), MessageButtons.const_8, MessageBoxIcon.Question);
        if (dlgResult == PCSWMM.Utility.DlgResult.Yes2All)
        {
          this.overwriteAll = true;
          report.AppendLine(path + Localizer2.GetLocalizedString("2842"));
        }
        else if (dlgResult == PCSWMM.Utility.DlgResult.Yes)
        {
          report.AppendLine(path + Localizer2.GetLocalizedString("2842"));
        }
        else
        {
          if (dlgResult == PCSWMM.Utility.DlgResult.No2All)
          {
            this.skipAll = true;
            report.AppendLine(path + Localizer2.GetLocalizedString("2841"));
            return false;
          }
          report.AppendLine(path + Localizer2.GetLocalizedString("2841"));
          return false;
        }
      }
      else
        report.AppendLine(path + Localizer2.GetLocalizedString("2843"));
    }
    else if (File.Exists(path))
      report.AppendLine(path + Localizer2.GetLocalizedString("2842"));
    else
      report.AppendLine(path + Localizer2.GetLocalizedString("2843"));
    return true;
  }

  /// <summary>
  /// Imports a full project package. Config.ini is parsed in a first pass, then the other parts are
  /// extracted and routed, and page templates are moved. The project ini is updated and, for
  /// non-.tsp projects, package and scenario information is applied. Returns false on any logged
  /// problem.
  /// </summary>
  public bool LoadProjectPackage(string folder, string packagePath, string projectPath, bool overwriteAll)
  {
    ProjectPackager.PackageReadContext context = new ProjectPackager.PackageReadContext();
    context.Owner = this;
    context.DestinationFolder = folder;
    int partCount = 0;
    int step;
    bool deleteTemp = false;
    string workPath = packagePath;
    context.Log = new StringBuilder();
    // The extension of projectPath picks the .tsp branch, which skips the output cleanup and the
    // final project update.
    context.Extension = Path.GetExtension(projectPath);
    bool isTspProject = AppHelpers.EqualsIgnoreCaseTrimmed(context.Extension, ".tsp");
    ProjectFile previousProject = (ProjectFile) null;
    context.ExerciseZipPath = (string) null;
    string filesFolder = (string) null;
    this.log.Clear();
    this.overwriteAll = overwriteAll;
    this.skipAll = false;
    string currentDirectory = Environment.CurrentDirectory;
    string configPartName = "/Config.ini";
    context.PageFiles = new List<string>();
    context.ExtentsTargetName = "/map_extents.txt";
    context.WrittenFiles = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    try
    {
      AppHelpers.ShowWaitCursor();
      // Example: "C:\Proj\Model.inp" gives "C:\Proj\Model_files\", the folder an exercise zip is
      // unpacked into.
      filesFolder = Path.Combine(Path.GetDirectoryName(projectPath), Path.GetFileNameWithoutExtension(projectPath) + "_files\\");
      // FolderPath temporarily holds the existing ".chi" path. Scenarios already defined there are
      // loaded so they can be kept when the package brings none.
      context.FolderPath = Path.ChangeExtension(projectPath, ".chi");
      if (File.Exists(context.FolderPath))
      {
        previousProject = new ProjectFile() { IniFilePath = context.FolderPath };
        previousProject.LoadScenarios(false);
      }
      // A package on a non-fixed drive is first copied to a local temp file, with a two-step
      // progress bar shown during the copy.
      if (!AppHelpers.IsOnFixedDrive(packagePath))
      {
        this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2840"), (object) this.FormatFileSize(packagePath)), 2);
        this.mainForm.Step(1);
        workPath = Path.GetTempFileName();
        File.Copy(packagePath, workPath, true);
        deleteTemp = true;
        this.mainForm.CloseBar();
      }
      if (!context.DestinationFolder.EndsWith("\\"))
        context.DestinationFolder += "\\";
      Environment.CurrentDirectory = context.DestinationFolder;
      this.destinationFolder = context.DestinationFolder;
      // First pass: parse Config.ini, so options such as includeScenarios are known before
      // extraction, and count parts for the progress bar.
      using (Package package = Package.Open(workPath, FileMode.Open, FileAccess.Read))
      {
        foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
        {
          // The config part is matched by its exact case-sensitive original URI, not by a decoded
          // name.
          if (relationship.TargetUri.OriginalString == configPartName)
          {
            context.PartUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
            context.Part = package.GetPart(context.PartUri);
            this.ParseConfigPart(context.Part);
          }
          ++partCount;
        }
      }
      using (Package package = Package.Open(workPath, FileMode.Open, FileAccess.Read))
      {
        this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2815"), (object) Path.GetFileNameWithoutExtension(workPath)), partCount);
        step = 0;
        foreach (PackageRelationship relationship in package.GetRelationshipsByType(ProjectPackager.DocumentRelationshipType))
        {
          try
          {
            // The config part is skipped here because it was parsed in the first pass; the
            // continue also skips the progress step.
            if (relationship.TargetUri.OriginalString == configPartName)
              continue;
            this.ImportRelationship(package, relationship, ref context);
            ++step;
            this.mainForm.Step(step);
          }
          catch (Exception ex)
          {
            // A failing part is logged with the exception message and the loop continues, but the
            // non-empty log makes the method return false.
            this.AppendLog(string.Format(Localizer2.GetLocalizedString("2816"), (object) relationship.TargetUri.ToString()) + AppConstants.ColonSeparator() + ex.Message);
          }
        }
        // Runs after all parts are extracted, because template files are moved into the pages
        // folder only once they are on disk.
        this.ImportPageTemplates(ref context);
        this.mainForm.CloseBar();
      }
      ProjectFile project = new ProjectFile(projectPath, false);
      this.commonFilesPath = project.BaseDirectory + project.ProjectName + "_common_files\\";
      this.commonDocsPath = project.BaseDirectory + project.ProjectName + "_common_docs\\";
      // The folder name is recorded only when the common files folder exists, which lets
      // ResolvePath rebase paths that start with it.
      if (Directory.Exists(this.commonFilesPath))
      {
        DirectoryInfo directoryInfo = new DirectoryInfo(this.commonFilesPath);
        this.commonFilesFolderName = directoryInfo.Name;
      }
      this.UpdateProjectPaths(projectPath, isTspProject);
      if (isTspProject)
      {
        if (!File.Exists(projectPath))
          return false;
      }
      else if (!context.WrittenFiles.ContainsKey(project.OutputFilePath) || !context.WrittenFiles.ContainsKey(project.ReportFilePath))
      {
        if (File.Exists(project.OutputFilePath))
          Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(project.OutputFilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        if (File.Exists(project.ReportFilePath))
          Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(project.ReportFilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
      }
    }
    catch (Exception ex)
    {
      this.AppendLog(Localizer2.GetLocalizedString("2817") + AppHelpers.GetExceptionDetails(ex));
    }
    finally
    {
      // Runs even after an error: restores the directory and cursor, deletes the temp copy while
      // ignoring errors, and extracts any exercise zip.
      Environment.CurrentDirectory = currentDirectory;
      AppHelpers.ResetCursor();
      try
      {
        if (deleteTemp)
          File.Delete(workPath);
      }
      catch
      {
      }
      this.ExtractExerciseZip(context.ExerciseZipPath, filesFolder);
    }
    if (this.log.Length > 0)
    {
      this.mainForm.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
      return false;
    }
    // For non-.tsp projects the final result depends on UpdateImportedProject succeeding.
    return isTspProject || this.UpdateImportedProject(projectPath, previousProject);
  }

  /// <summary>
  /// Finalises an imported project's ini. Access stamps are added for version 1 or 2 files, with a
  /// missing version treated as 2. Scenarios come from the package or from the previous project,
  /// package info is stamped, and paths are relocated, including those of scenarios with separate
  /// inputs.
  /// </summary>
  private bool UpdateImportedProject(string projectPath, ProjectFile previousProject)
  {
    ProjectFile project = new ProjectFile(projectPath, false);
    if (!File.Exists(project.IniFilePath))
      return false;
    IniFile ini = new IniFile(project.IniFilePath);
    try
    {
      int version = Convert.ToInt32(ini.ReadSetting("General", "Version", "2"));
      if (version == 1 || version == 2)
      {
        project.StampLastAccess();
        project.StampLastAccessShape();
      }
    }
    catch
    {
    }
    bool scenariosWritten = false;
    // Scenario lines from the package win. Otherwise the section is cleared and any scenarios from
    // the previous local project are restored.
    if (this.includeScenarios && this.scenarioLines != null && this.scenarioLines.Count > 0)
    {
      this.WriteScenarios(ini);
      project.LoadScenarios(false);
      scenariosWritten = true;
    }
    else
    {
      ini.DeleteSection("Scenarios");
      if (previousProject != null && previousProject.Scenarios.Count > 0)
      {
        project.Scenarios = previousProject.Scenarios;
        project.SaveScenarios();
      }
    }
    this.UpdateProjectFile(project, false);
    if (scenariosWritten)
    {
      // Only scenarios whose input file differs from the main project's get their own path update;
      // ones sharing the main input were already covered.
      for (int index = 0; index < project.Scenarios.Count; ++index)
      {
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.InputFilePath, project.Scenarios[index].InputPath))
        {
          project.Scenarios[index].isSameFile = false;
          this.UpdateProjectFile(project.Scenarios[index].gclass1_0, true);
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Writes the package path, the package's last-write time as an OLE Automation date formatted
  /// with the current culture, and the notify flag into the General section.
  /// </summary>
  private void StampPackageInfo(ProjectFile project)
  {
    FileInfo fileInfo = new FileInfo(this.filePath);
    project.PackagePath = this.filePath;
    project.LastModified = fileInfo.LastWriteTime;
    IniFile ini = new IniFile(project.IniFilePath);
    ini.WriteSetting("General", ProjectPackager.PackagePathKey, this.filePath);
    ini.WriteSetting("General", ProjectPackager.PackageDateKey, fileInfo.LastWriteTime.ToOADate().ToString());
    ini.WriteSetting("General", ProjectPackager.NotifyUpdatesKey, this.notifyMe.ToString());
  }

  private string GetFilesFolder(ProjectFile project) => this.GetProjectSubfolder(project, "_files\\");

  /// <summary>
  /// Example: base "C:\Proj" and project "Model" with suffix "_files\" give "C:\Proj\Model_files\";
  /// a missing trailing backslash is added.
  /// </summary>
  private string GetProjectSubfolder(ProjectFile project, string suffix)
  {
    string path = project.BaseDirectory;
    if (!path.EndsWith("\\"))
      path += "\\";
    return path + project.ProjectName + suffix;
  }

  /// <summary>
  /// Loads the model input and points data files and the backdrop image at the local files folder,
  /// then writes the model back only when something changed. Errors are shown in an error dialog
  /// rather than logged.
  /// </summary>
  private void RelocateModelFiles(ProjectFile project)
  {
    string inputPath = project.InputFilePath;
    if (!File.Exists(inputPath))
      return;
    try
    {
      bool changed = false;
      string filesFolder = this.GetFilesFolder(project);
      TBaseProject model;
      // Network-section files use a different loader that has no data-file relocation step; only
      // the backdrop is checked for them.
      if (ProjectEditHelper.IsNetworkSectionFile(inputPath))
      {
        InpFileLoader loader = new InpFileLoader(this.mainForm);
        loader.Load(inputPath, null);
        model = loader.Project();
      }
      else
      {
        ProjectInputReader reader = new ProjectInputReader(this.mainForm);
        reader.LoadFile(inputPath, null);
        model = reader.Project();
        reader.Project().RelocateDataFiles(filesFolder, this.commonFilesPath, ref changed);
      }
      if (model.Backdrop != null && !string.IsNullOrEmpty(model.Backdrop.Filename))
      {
        try
        {
          // The backdrop is re-pointed only when a file with the same name exists in the project
          // files folder.
          string backdropPath = filesFolder + Path.GetFileName(model.Backdrop.Filename);
          if (File.Exists(backdropPath))
          {
            model.Backdrop.Filename = backdropPath;
            changed = true;
          }
        }
        catch (Exception ex)
        {
          Console.Write(ex.ToString());
        }
      }
      if (changed)
      {
        project.TryReadSwmmVersion();
        model.CreateWriter(project.swmmVersion).ShouldSkipLine(inputPath);
      }
      model = (TBaseProject) null;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  /// <summary>
  /// Rebases the POI file setting onto the project folder and loads it. Its entry paths are then
  /// relocated to the "_POI" folder, or, when none match, to the "_docs" and common docs folders.
  /// The POI file is saved only when a path changed.
  /// </summary>
  private void RelocatePoiFiles(ProjectFile project)
  {
    IniFile ini = new IniFile(project.IniFilePath);
    string poiPath = ini.ReadSetting("General", "POI file", string.Empty);
    if (string.IsNullOrEmpty(poiPath))
      return;
    poiPath = project.BaseDirectory + Path.GetFileName(poiPath);
    if (!File.Exists(poiPath))
      return;
    ini.WriteSetting("General", "POI file", poiPath);
    PoiLayerManager.LoadPoiFile(poiPath);
    string targetFolder = this.GetProjectSubfolder(project, "_POI\\");
    string prefix = project.ProjectName + "_POI\\";
    bool changed;
    if (!(changed = this.RelocatePoiPaths(prefix, targetFolder)))
    {
      targetFolder = this.GetProjectSubfolder(project, "_docs\\");
      prefix = project.ProjectName + "_docs\\";
      changed = this.RelocatePoiPaths(prefix, targetFolder);
      prefix = new DirectoryInfo(this.commonDocsPath).Name;
      if (this.RelocatePoiPaths(prefix, this.commonDocsPath))
        changed = true;
    }
    if (!changed)
      return;
    PoiLayerManager.SavePoiFile(poiPath, false, null, null, null);
  }

  /// <summary>
  /// Rewrites file POI paths that start with prefix (case-sensitive) to targetFolder plus the bare
  /// file name. Example: "Model_docs\sub\a.pdf" becomes "&lt;targetFolder&gt;a.pdf", so subfolders
  /// below the prefix are flattened.
  /// </summary>
  private bool RelocatePoiPaths(string prefix, string targetFolder)
  {
    if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(targetFolder))
      return false;
    bool changed = false;
    for (int index = 0; index < this.mainForm.GetPOIs().Count; ++index)
    {
      PoiEntry poi = this.mainForm.GetPOIs()[index];
      if (poi.Source == PCSWMM.PoiEntry.PoiSource.File && poi.FilePath.StartsWith(prefix))
      {
        poi.FilePath = targetFolder + Path.GetFileName(poi.FilePath);
        changed = true;
      }
    }
    return changed;
  }

  /// <summary>
  /// Replaces the Scenarios section. Each stored line loses everything up to its first '=' and the
  /// first character of the value. The rest is prefixed with a quote and the destination folder and
  /// written under keys "Scenarios0", "Scenarios1" and so on, in order.
  /// </summary>
  private void WriteScenarios(IniFile ini)
  {
    ini.DeleteSection("Scenarios");
    for (int index = 0; index < this.scenarioLines.Count; ++index)
    {
      string line = this.scenarioLines[index];
      int separatorIndex = line.IndexOf('=');
      if (separatorIndex > 0)
        line = line.Substring(separatorIndex + 1);
      ini.WriteSetting("Scenarios", "\"Scenarios" + index.ToString() + "\"", "\"" + this.destinationFolder + line.Substring(1));
    }
  }

  /// <summary>
  /// Stamps package info, rebases the event file, and relocates model, POI and layer paths. With
  /// updatePaths, used for scenarios, it also runs the ini path rewrite on the project's input
  /// file.
  /// </summary>
  private void UpdateProjectFile(ProjectFile project, bool updatePaths)
  {
    if (!File.Exists(project.IniFilePath))
      return;
    this.StampPackageInfo(project);
    IniFile ini = new IniFile(project.IniFilePath);
    string eventFile = ini.ReadSetting("General", "Event File", string.Empty);
    // The event file is rebased only when it matches the events file named in Config.ini; other
    // event files keep their paths.
    if (eventFile == this.eventsFile && !string.IsNullOrEmpty(eventFile))
    {
      eventFile = this.destinationFolder + eventFile;
      ini.WriteSetting("General", "Event File", eventFile);
    }
    this.RelocateModelFiles(project);
    this.RelocatePoiFiles(project);
    this.RelocateLayerPaths(project);
    if (!updatePaths)
      return;
    this.UpdateProjectPaths(project.InputFilePath, false);
  }

  /// <summary>
  /// Reads "layerN=path" lines. Paths starting with the common folder name become absolute under
  /// the destination, and other lines are reduced to their value. The section is rewritten and
  /// renumbered from layer0 only when at least one path changed.
  /// </summary>
  private void RelocateLayerPaths(ProjectFile project)
  {
    IniFile ini = new IniFile(project.IniFilePath);
    string commonFolderName = new DirectoryInfo(this.commonFilesPath).Name;
    List<string> layerLines = ini.ReadSectionLines("Layers", 327670L);
    bool changed = false;
    for (int index = 0; index < layerLines.Count; ++index)
    {
      string line = layerLines[index];
      if (!string.IsNullOrEmpty(line))
      {
        int separatorIndex = line.IndexOf('=');
        string layerPath = line.Substring(separatorIndex + 1);
        if (layerPath.StartsWith(commonFolderName))
        {
          layerLines[index] = this.destinationFolder + layerPath;
          changed = true;
        }
        else
          layerLines[index] = layerPath;
      }
    }
    if (!changed)
      return;
    ini.DeleteSection("Layers");
    for (int index = 0; index < layerLines.Count; ++index)
      ini.WriteSetting("Layers", "layer" + index.ToString(), layerLines[index]);
  }

  /// <summary>
  /// Adds a path once; an existing entry is left as it is.
  /// </summary>
  private static void AddSeenFile(string path, ref ProjectPackager.SeenFileSet seen)
  {
    if (seen.SeenFiles.ContainsKey(path))
      return;
    seen.SeenFiles.Add(path, 8);
  }

  /// <summary>
  /// Returns the absolute path for a value starting with the files-folder prefix or the common
  /// folder name, ignoring case, and null otherwise. It also records the first mapping for each
  /// relative path. Common-folder paths resolve under destinationFolder, the others under the
  /// project's base directory.
  /// </summary>
  private string ResolvePath(ref ProjectPackager.ProjectContext context, ref ProjectPackager.ResolvedPathContext paths)
  {
    string resolved = (string) null;
    bool inCommonFolder = this.commonFilesFolderName != null && paths.CurrentPath.StartsWith(this.commonFilesFolderName, StringComparison.InvariantCultureIgnoreCase);
    // The non-short-circuit '|' evaluates both checks; the common-folder test, computed above,
    // takes priority when choosing the base.
    if (paths.CurrentPath.StartsWith(paths.FilesFolderPrefix, StringComparison.InvariantCultureIgnoreCase) | inCommonFolder)
    {
      if (inCommonFolder)
        resolved = this.destinationFolder + paths.CurrentPath;
      else
        resolved = context.Project.BaseDirectory + paths.CurrentPath;
      if (!paths.ResolvedPaths.ContainsKey(paths.CurrentPath))
        paths.ResolvedPaths.Add(paths.CurrentPath, resolved);
    }
    return resolved;
  }

  /// <summary>
  /// Routes one part in order: the extents file, then lookup and IDF folders by suffix, then plain
  /// extraction. Extracted files are recorded, "_pages" files are queued for ImportPageTemplates,
  /// and a file named "exercise*.zip" is remembered for later unpacking, with the last one found
  /// winning.
  /// </summary>
  private void ImportRelationship(Package package, PackageRelationship relationship, ref ProjectPackager.PackageReadContext context)
  {
    context.PartUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
    context.Part = package.GetPart(context.PartUri);
    if (relationship.TargetUri.OriginalString == context.ExtentsTargetName)
    {
      this.ImportMapExtents(context.Part);
      return;
    }
    context.FolderPath = Path.GetDirectoryName(relationship.TargetUri.OriginalString);
    if (context.FolderPath.EndsWith(ProjectPackager.LookupFolderSuffix))
    {
      this.ImportLookupPart(context.Part);
      return;
    }
    if (context.FolderPath.EndsWith(ProjectPackager.IdfFolderSuffix))
    {
      this.ImportIdfPart(context.Part);
      return;
    }
    context.FilePath = this.ExtractPart(context.Part, context.DestinationFolder, context.Log);
    if (string.IsNullOrEmpty(context.FilePath))
      return;
    if (!context.WrittenFiles.ContainsKey(context.FilePath))
      context.WrittenFiles.Add(context.FilePath, 8);
    if (context.FolderPath.EndsWith("_pages"))
      context.PageFiles.Add(context.FilePath);
    if (!context.FilePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || !Path.GetFileName(context.FilePath).StartsWith("exercise", StringComparison.OrdinalIgnoreCase))
      return;
    context.ExerciseZipPath = context.FilePath;
  }

  /// <summary>
  /// Moves each extracted ".tpl" page file into the pages folder. A missing target is filled
  /// directly. An existing target with the same content leaves the extracted copy where it is, and
  /// a different one gets a numbered name unless an identical numbered copy already exists.
  /// </summary>
  private void ImportPageTemplates(ref ProjectPackager.PackageReadContext context)
  {
    for (int index = 0; index < context.PageFiles.Count; ++index)
    {
      context.FolderPath = context.PageFiles[index];
      context.Extension = Path.GetExtension(context.FolderPath);
      if (context.Extension == ".tpl")
      {
        context.FilePath = PrintPage.GetPagesFolder() + Path.GetFileName(context.FolderPath);
        if (File.Exists(context.FilePath))
        {
          if (!this.FilesHaveSameContent(context.FolderPath, context.FilePath))
          {
            context.FilePath = this.GetUniqueTemplatePath(context.FolderPath);
            if (!string.IsNullOrEmpty(context.FilePath))
              this.MoveTemplate(context.FolderPath, context.FilePath);
          }
        }
        else
          this.MoveTemplate(context.FolderPath, context.FilePath);
      }
    }
  }

  /// <summary>
  /// None covers lines before the first recognised header, which ParseConfigLine ignores.
  /// </summary>
  private enum ConfigSection
  {
    None,
    GeneralSection,
    ReasonSection,
    ScenariosSection,
    CheckLogSection,
  }

  /// <summary>
  /// Unset means the user has not been asked yet. Merge replaces existing files and Add only fills
  /// missing ones.
  /// </summary>
  private enum MergeChoice
  {
    Merge,
    Add,
    Cancel,
    Unset,
  }

  /// <summary>
  /// Wraps the dictionary so AddSeenFile can take it by ref; additions go to the shared dictionary
  /// itself.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  private struct SeenFileSet
  {
    public Dictionary<string, int> SeenFiles;
  }

  [StructLayout(LayoutKind.Auto)]
  private struct ProjectContext
  {
    public ProjectPackager Owner;
    public ProjectFile Project;
  }

  /// <summary>
  /// CurrentPath is both the input to ResolvePath and a scratch value reused by the
  /// UpdateProjectPaths loops. ResolvedPaths collects relative-to-absolute mappings in a
  /// case-insensitive dictionary.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  private struct ResolvedPathContext
  {
    public string CurrentPath;
    public string FilesFolderPrefix;
    public Dictionary<string, string> ResolvedPaths;
  }

  /// <summary>
  /// Passed by ref through one import so the per-part helpers share the destination, the log,
  /// written files and queued page files. FolderPath, FilePath and Extension are reused for
  /// different values at each step.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  private struct PackageReadContext
  {
    public Uri PartUri;
    public PackagePart Part;
    public string ExtentsTargetName;
    public ProjectPackager Owner;
    public string FolderPath;
    public string FilePath;
    public string DestinationFolder;
    public StringBuilder Log;
    public Dictionary<string, int> WrittenFiles;
    public List<string> PageFiles;
    public string ExerciseZipPath;
    public string Extension;
  }
}
