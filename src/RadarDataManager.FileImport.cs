/*
 * Moves radar data from archives, local folders and a remote server into per-product shapefile
 * output folders, and prepares related rainfall and gauge data. ImportArchive and
 * ImportRadarFolder follow the same path: they collect candidate files and put names containing
 * N1P ahead of the rest. Each file is then checked with TryValidateRadarFile, and characters 5–7
 * of the validated name pick the product folder and lookup item before ExportFileWithLog converts
 * it. Both loops stop early once the shared CancelRequested flag is set. ImportSelectedFolders
 * instead copies whole folder trees in scan, optional clear and copy phases, and then logs a
 * summary. TryGetRainfallInterval checks a rainfall series' units and regular step, and
 * WriteTimeseriesFile writes a series using that unit flag and interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class RadarDataManager
{
    /// <summary>
    /// Extracts the selected product entries from a radar archive into the input folder, converts
    /// them to shapefiles, and deletes every extracted file afterwards. stationChecked is passed by
    /// ref, so across calls that share the flag only the first extracted file has its station ID
    /// compared with StationId. A mismatch sets CancelRequested and returns before any conversion.
    /// onForecastFile receives each output path whose lookup item Id equals ForecastSourceIndex.
    /// </summary>
    private void ImportArchive(string archivePath, bool overwrite, Dictionary<string, int> productIndex, StringBuilder log, Action<string> onForecastFile, ref bool stationChecked)
    {
        char[] separator = new char[] { '_' };
        string entryName = string.Empty;
        string extractedPath = null;
        string sourcePath = archivePath;
        string archiveName = Path.GetFileName(sourcePath);
        List<string> primaryFiles = new List<string>();
        List<string> otherFiles = new List<string>();
        string inputFolder = InputFolder2;
        // The trailing backslash lets an entry name be appended directly to form a path inside the
        // input folder.
        if (!inputFolder.EndsWith("\\"))
        {
            inputFolder += "\\";
        }
        MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3345"), archiveName));
        try
        {
            try
            {
                if (sourcePath.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                {
                    // The decompressed result replaces sourcePath, so the reader below opens the
                    // inner archive rather than the .gz file.
                    sourcePath = GzipExtractor.DecompressTarGz(sourcePath);
                }
                using (FileStream stream = File.OpenRead(sourcePath))
                {
                    RadarFileReader reader = new RadarFileReader(stream);
                    while (reader.MoveNext(true))
                    {
                        entryName = reader.CurrentEntry().GetName();
                        if (entryName == null)
                        {
                            continue;
                        }
                        // Entries are kept only if the name splits into exactly four
                        // underscore-separated parts with a first part of at most four characters.
                        // For example, "K_a_N1Pz_b" yields parts[2] "N1Pz", whose first three
                        // characters "N1P" must be a key of productIndex.
                        string[] parts = entryName.Split(separator);
                        if (parts.Length != 4 || parts[0].Length > 4)
                        {
                            continue;
                        }
                        string product = parts[2];
                        if (product == null || product.Length < 3)
                        {
                            continue;
                        }
                        product = product.Substring(0, 3);
                        // productIndex is used here only as the set of wanted product codes; its
                        // values are not read.
                        if (!productIndex.ContainsKey(product))
                        {
                            continue;
                        }
                        extractedPath = inputFolder + reader.CurrentEntry().GetName();
                        // Full-path resolution catches entry names with ".." or rooted paths, so
                        // any entry whose resolved path falls outside the input folder is skipped
                        // and never written.
                        if (!IsPathInsideFolder(inputFolder, extractedPath))
                        {
                            continue;
                        }
                        using (FileStream output = File.Create(extractedPath))
                        {
                            reader.CopyCurrentTo(output);
                        }
                        if (!File.Exists(extractedPath))
                        {
                            continue;
                        }
                        // Only the first file that reaches this point has its header read. Later
                        // files in this archive, and in later archives sharing the flag, skip the
                        // station comparison.
                        if (!stationChecked)
                        {
                            stationChecked = true;
                            int headerCode;
                            string station;
                            ReadRadarFileHeader(extractedPath, out headerCode, out station);
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(station, StationId))
                            {
                                log.AppendFormat("File {0} has a different station ID {1} than {2}.", Path.GetFileName(extractedPath), station, StationId.ToUpper());
                                CancelRequested = true;
                                // Adding the mismatched file to the list lets the outer finally
                                // block delete it, because this early return bypasses the
                                // conversion loop.
                                primaryFiles.Add(extractedPath);
                                MainForm.HideRadarWait();
                                return;
                            }
                        }
                        // N1P files are kept in a separate list so that, after the merge below,
                        // they are converted before all other products, each group in archive
                        // order.
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(product, "N1P"))
                        {
                            primaryFiles.Add(extractedPath);
                        }
                        else
                        {
                            otherFiles.Add(extractedPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure ends extraction only. Files already extracted are still converted
                // below and removed in the finally block.
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("3346"), archivePath, ex.Message));
            }
            MainForm.HideRadarWait();
            primaryFiles.AddRange(otherFiles);
            otherFiles.Clear();
            if (primaryFiles.Count == 0)
            {
                log.AppendFormat("Tar file '{0}' does not contain any selected radar products.", archiveName);
                return;
            }
            MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3344"), archiveName), primaryFiles.Count);
            // Conversion stops at the first iteration after CancelRequested is set. Files not
            // reached stay in primaryFiles for the outer cleanup.
            for (int i = 0; i < primaryFiles.Count && !CancelRequested; i++)
            {
                MainForm.SetRadarProgressValue(i + 1);
                string filePath = primaryFiles[i];
                try
                {
                    if (!File.Exists(filePath))
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("376"), filePath));
                        continue;
                    }
                    string outputName;
                    int fileCode;
                    if (!TryValidateRadarFile(filePath, out outputName, out fileCode, log))
                    {
                        continue;
                    }
                    string outputFolder = GetOutputFolder(outputName);
                    LookupItem station = FindStationByCode(outputName);
                    if (station == null)
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), outputName));
                        continue;
                    }
                    outputName += ".shp";
                    string folder = outputFolder + "\\";
                    // On success TryGetOutputFile replaces outputName with the full target path,
                    // so the existence check and the export below use that path.
                    if (!TryGetOutputFile(folder, outputName, ref outputName))
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), outputName));
                        continue;
                    }
                    // Existing outputs are kept and logged unless overwrite is set.
                    if (File.Exists(outputName) && !overwrite)
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2388"), outputName));
                        continue;
                    }
                    ExportFileWithLog(filePath, fileCode, outputName, ShapeExtension, false, station, false, false, null, false);
                    if (station.Id == ForecastSourceIndex)
                    {
                        // The forecast callback runs only after the export call has returned.
                        onForecastFile(outputName);
                    }
                }
                finally
                {
                    // The extracted input is deleted whether it was converted, skipped or failed.
                    // An exception from the body still propagates after this deletion and after
                    // the outer cleanup.
                    File.Delete(filePath);
                }
            }
            if (!CancelRequested)
            {
                // After a full run every file has already been deleted in the loop, so clearing
                // the list stops the outer finally from checking them again. After a cancel the
                // list is kept so the remaining files get removed.
                primaryFiles.Clear();
            }
            MainForm.HideRadarProgress();
        }
        finally
        {
            // This cleanup runs on every exit, including the station-mismatch return and
            // exceptions. Any extracted file still present in either list is removed.
            for (int i = 0; i < primaryFiles.Count; i++)
            {
                if (File.Exists(primaryFiles[i]))
                {
                    File.Delete(primaryFiles[i]);
                }
            }
            for (int i = 0; i < otherFiles.Count; i++)
            {
                if (File.Exists(otherFiles[i]))
                {
                    File.Delete(otherFiles[i]);
                }
            }
        }
    }

    /// <summary>
    /// Converts every file in a folder, optionally including subfolders, to shapefiles in
    /// per-product output folders, N1P files first. If a gauge layer exists, the map's auto refresh
    /// is turned off during the run and forecast-source outputs update the project. With reviewLog
    /// set, each file's conversion log is shown for editing until the user turns reviewing off. All
    /// messages are collected and written to the log window at the end.
    /// </summary>
    internal void ImportRadarFolder(string folder, bool overwrite, bool includeSubfolders, bool reviewLog)
    {
        string fileName = "";
        StringBuilder log = new StringBuilder();
        bool refreshSuspended = false;
        string[] files;
        if (!CheckJavaInstalled())
        {
            return;
        }
        MainForm.ShowRadarWait(Localizer2.GetLocalizedString("3350"));
        if (includeSubfolders)
        {
            files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
        }
        else
        {
            files = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
        }
        if (files.Length == 0)
        {
            MainForm.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3343"), folder));
            MainForm.HideRadarWait();
            return;
        }
        List<string> primaryFiles = new List<string>();
        List<string> otherFiles = new List<string>();
        for (int i = 0; i < files.Length; i++)
        {
            fileName = Path.GetFileNameWithoutExtension(files[i]);
            // The match must start after the first character (index greater than zero), so a name
            // that begins with N1P is placed in the second group.
            if (fileName.IndexOf("N1P", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                primaryFiles.Add(files[i]);
            }
            else
            {
                otherFiles.Add(files[i]);
            }
        }
        primaryFiles.AddRange(otherFiles);
        files = primaryFiles.ToArray();
        MainForm.HideRadarWait();
        CancelRequested = false;
        try
        {
            TGIS_LayerVector layer;
            List<AreaBasedShape> shapes;
            bool hasLayer = TryGetGageLayer(true, out layer, out shapes);
            if (hasLayer)
            {
                // refreshSuspended stays true only when auto refresh was on, so the finally block
                // re-enables it only in that case.
                refreshSuspended = MainForm.Graph.IsAutoRefresh();
                if (refreshSuspended)
                {
                    MainForm.Graph.SetAutoRefresh(false);
                }
            }
            MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3344"), folder), files.Length);
            for (int i = 0; i < files.Length && !CancelRequested; i++)
            {
                MainForm.SetRadarProgressValue(i + 1);
                string filePath = files[i];
                fileName = Path.GetFileName(filePath);
                if (!File.Exists(filePath))
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("376"), filePath));
                    continue;
                }
                string outputName;
                int fileCode;
                if (!TryValidateRadarFile(filePath, out outputName, out fileCode, log))
                {
                    continue;
                }
                string outputFolder = GetOutputFolder(outputName);
                LookupItem station = FindStationByCode(outputName);
                if (station == null)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), outputName));
                    continue;
                }
                outputName += ".shp";
                string targetFolder = outputFolder + "\\";
                if (!TryGetOutputFile(targetFolder, outputName, ref outputName))
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), outputName));
                    continue;
                }
                if (!overwrite && File.Exists(outputName))
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("2388"), outputName));
                    continue;
                }
                if (reviewLog && File.Exists(ConversionLogPath))
                {
                    try
                    {
                        // Removing the previous log before exporting means any log found
                        // afterwards belongs to this file alone. A failed delete is ignored and
                        // the export still runs.
                        File.Delete(ConversionLogPath);
                    }
                    catch
                    {
                    }
                }
                ExportFileWithLog(filePath, fileCode, outputName, ShapeExtension, false, station, false, false, null, reviewLog);
                if (hasLayer && station.Id == ForecastSourceIndex)
                {
                    MainForm.ProjectCtrl.UpdateFromRadarFile(outputName, layer, shapes, true);
                }
                if (reviewLog && File.Exists(ConversionLogPath))
                {
                    string conversionLog = AppHelpers.ReadTextFile(ConversionLogPath);
                    if (!string.IsNullOrEmpty(conversionLog))
                    {
                        // The prompt's result replaces reviewLog, so once it returns false no
                        // later file deletes or shows its conversion log.
                        reviewLog = MainForm.PromptEditText(conversionLog, Localizer2.GetLocalizedString("3351") + Path.GetFileName(filePath), reviewLog);
                    }
                }
            }
            MainForm.HideRadarProgress();
            if (hasLayer)
            {
                // The graph series are reloaded from whichever database kind is configured. For
                // any other DatabaseKind nothing is reloaded.
                if (DatabaseKind == RadarDataManager.DatabaseType.SQL)
                {
                    MainForm.Graph.LoadSqlSeries(MainForm, MainForm.RadarManager.PrimaryTimeseriesLink, false);
                }
                else if (DatabaseKind == RadarDataManager.DatabaseType.Access)
                {
                    MainForm.Graph.LoadAccessSeries(AccessDatabasePath, false);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the whole loop. fileName holds the last name assigned, which is
            // normally the file being processed when the failure happened.
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("3346"), fileName, ex.Message));
            log.AppendLine();
            log.AppendLine(ex.StackTrace);
            MainForm.HideRadarProgress();
            MainForm.HideRadarWait();
        }
        finally
        {
            if (refreshSuspended)
            {
                MainForm.Graph.SetAutoRefresh(true);
            }
        }
        string message = log.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            MainForm.WriteLogMessage(message, Localizer2.GetLocalizedString("3349"));
        }
    }

    /// <summary>
    /// Resolves both paths and checks that the target starts with the folder plus a separator,
    /// ignoring case. With folder "C:\in", the root becomes "C:\in\", so "C:\in\..\x.dat"
    /// (resolving to "C:\x.dat") and "C:\input\a" both give false. Any exception from path
    /// resolution also gives false.
    /// </summary>
    private static bool IsPathInsideFolder(string folder, string path)
    {
        try
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith("\\"))
            {
                root += "\\";
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Characters 5–7 of the validated name select a product, and the output goes to a subfolder
    /// named after that product under BaseOutputFolder. If no product code matches,
    /// BaseOutputFolder itself is used. Names shorter than eight characters make Substring throw.
    /// The chosen folder is created if it does not exist.
    /// </summary>
    private string GetOutputFolder(string fileName)
    {
        string folder = BaseOutputFolder;
        string code = fileName.Substring(5, 3);
        LookupItem[] products = GetRadarProducts();
        for (int i = 0; i < products.Length; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(code, products[i].Code))
            {
                folder = folder + "\\" + products[i].Name;
                break;
            }
        }
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        return folder;
    }

    /// <summary>
    /// Uses the same three-character code as GetOutputFolder. Both callers treat a null result as
    /// an unknown product and log it.
    /// </summary>
    private LookupItem FindStationByCode(string fileName)
    {
        string code = fileName.Substring(5, 3);
        return LookupArrayExtensions.FindLookup(GetRadarProducts(), code);
    }

    /// <summary>
    /// Lists every file under /pub/has/&lt;order number&gt;/ on the given host through an anonymous
    /// login with an empty password. It then hands the list to a BatchImportRunner, which calls the
    /// context's IsMatchingRadar and ProcessFile callbacks. Nothing is listed when Java is not
    /// installed, and an empty listing shows an error.
    /// </summary>
    internal void DownloadHasProducts(string orderNumber, string host, bool overwrite, bool deleteSource)
    {
        FileDownloadContext context = new FileDownloadContext();
        context.owner = this;
        context.Overwrite = overwrite;
        context.DeleteSource = deleteSource;
        context.source = new ExportSource(host, "anonymous", "");
        string remoteFolder = "/pub/has/" + orderNumber.Trim() + "/";
        context.HasErrors = false;
        if (!CheckJavaInstalled())
        {
            return;
        }
        List<string> remoteFiles = new List<string>();
        ListRemoteFilesRecursive(context.source, remoteFolder, remoteFiles);
        if (remoteFiles.Count == 0)
        {
            MainForm.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3352"), orderNumber));
            return;
        }
        // The code-to-position map is case-insensitive. Add throws if two radar products share a
        // code.
        context.FileIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < GetRadarProducts().Length; i++)
        {
            context.FileIndex.Add(GetRadarProducts()[i].Code, i);
        }
        context.Reporter = new BatchImportRunner();
        context.Reporter.RunImport(remoteFiles.ToArray(), context.ProcessFile, context.IsMatchingRadar, string.Format(Localizer2.GetLocalizedString("3344"), orderNumber));
    }

    /// <summary>
    /// Appends file names to the list and recurses into directories, adding "/" to each directory
    /// name. An exception at any level shows its message and ends that level's listing, but names
    /// already added are kept.
    /// </summary>
    private void ListRemoteFilesRecursive(ExportSource source, string remoteFolder, List<string> files)
    {
        try
        {
            MainForm.ShowRadarWait(Localizer2.GetLocalizedString("3287"));
            ExportResult entries = source.ListDetails(remoteFolder);
            MainForm.HideRadarWait();
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].GetKind() == FileEntry.ItemKind.File)
                {
                    files.Add(entries[i].GetName());
                }
                else if (entries[i].GetKind() == FileEntry.ItemKind.Directory)
                {
                    ListRemoteFilesRecursive(source, entries[i].GetName() + "/", files);
                }
            }
        }
        catch (Exception ex)
        {
            MainForm.ShowErrorSafe(ex.Message);
            MainForm.HideRadarWait();
        }
    }

    /// <summary>
    /// Converts a single file using the first entry of UfImporter.GetDefaultParameters() as the
    /// lookup item and the fixed file code -21, without a conversion log review.
    /// </summary>
    internal void ImportFileWithDefaultStation(string sourcePath, string outputPath)
    {
        LookupItem station = UfImporter.GetDefaultParameters()[0];
        ExportFileWithLog(sourcePath, -21, outputPath, ShapeExtension, false, station, false, false, null, false);
    }

    /// <summary>
    /// Cuts off the first prefixLength characters and rebases the remainder under OutputRootFolder.
    /// For example, sourceRoot "D:\src" gives prefixLength 7, so "D:\src\a\b" becomes
    /// OutputRootFolder + "\a\b".
    /// </summary>
    private string BuildOutputPath(string sourcePath, int prefixLength)
    {
        string path = sourcePath.Substring(prefixLength);
        path = MainForm.RadarManager.OutputRootFolder + "\\" + path;
        return path;
    }

    /// <summary>
    /// Orders paths by file name alone, ignoring case. When two paths share a file name, the later
    /// Add throws and is swallowed, so only the first path with that name is returned.
    /// </summary>
    private List<string> SortFilesByName(string[] files)
    {
        SortedList<string, string> sorted = new SortedList<string, string>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < files.Length; i++)
        {
            try
            {
                string name = Path.GetFileName(files[i]);
                sorted.Add(name, files[i]);
            }
            catch
            {
            }
        }
        List<string> result = new List<string>();
        foreach (string path in sorted.Values)
        {
            result.Add(path);
        }
        return result;
    }

    /// <summary>
    /// Deletes the files directly inside each immediate subfolder of folder. Files in folder itself
    /// and in deeper subfolders are left, and failed deletions are ignored.
    /// </summary>
    private void ClearSubfolderFiles(string folder)
    {
        string[] subfolders = Directory.GetDirectories(folder);
        for (int i = 0; i < subfolders.Length; i++)
        {
            MainForm.ShowRadarWait(Localizer2.GetLocalizedString("3354"));
            string[] files = Directory.GetFiles(subfolders[i]);
            MainForm.HideRadarWait();
            int step = files.Length;
            if (step == 0)
            {
                continue;
            }
            int counter = 0;
            MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3355"), subfolders[i]), step);
            // step becomes the file count divided by 100, and progress updates after every step +
            // 1 files. For example, 250 files give step 2, so every third file updates progress.
            // Below 100 files step is 0 and every file updates.
            step /= 100;
            for (int j = 0; j < files.Length; j++)
            {
                try
                {
                    File.Delete(files[j]);
                }
                catch
                {
                }
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    MainForm.SetRadarProgressValue(j);
                }
            }
            MainForm.HideRadarProgress();
        }
    }

    /// <summary>
    /// Copies every file with a supported extension from each selected tree node's folder into a
    /// matching folder under OutputRootFolder, then updates the max rainfall table. Phase one scans
    /// and filters files per node, phase two optionally empties the output subfolders, and phase
    /// three copies. A summary report with counts and the node list is written to the log window
    /// unless the run returns early because there are no nodes or it was cancelled.
    /// </summary>
    internal void ImportSelectedFolders(FormImportRadarFiles importForm, Dictionary<string, string> extensions, List<TreeNode> nodes, string sourceRoot, bool clearExisting, bool skipExisting)
    {
        StringBuilder log = new StringBuilder();
        // The extra character covers the path separator after sourceRoot, so BuildOutputPath
        // produces a relative remainder.
        int prefixLength = sourceRoot.Length + 1;
        int copiedCount = 0;
        int unsupportedCount = 0;
        int existingCount = 0;
        int failedCount = 0;
        int totalCount = 0;
        DateTime startTime = DateTime.Now;
        // elapsed starts at zero so the report has a value even if an exception occurs before it
        // is recomputed.
        TimeSpan elapsed = DateTime.Now - startTime;
        int seconds;
        int minutes;
        string status;
        try
        {
            if (nodes.Count == 0)
            {
                return;
            }
            List<string>[] folderFiles = new List<string>[nodes.Count];
            List<string> outputFolders = new List<string>();
            CancelRequested = false;
            MainForm.SetProgressBar(Localizer2.GetLocalizedString("3356"), nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (CancelRequested)
                {
                    break;
                }
                folderFiles[i] = new List<string>();
                string sourceFolder = nodes[i].Tag.ToString();
                string outputFolder = BuildOutputPath(sourceFolder, prefixLength);
                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }
                outputFolders.Add(outputFolder);
                MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3357"), sourceFolder));
                string[] allFiles = Directory.GetFiles(sourceFolder, "*.*", SearchOption.AllDirectories);
                MainForm.HideRadarWait();
                List<string> files = SortFilesByName(allFiles);
                int step = files.Count;
                if (step == 0)
                {
                    MainForm.Step(i + 1);
                    continue;
                }
                int counter = 0;
                MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3358"), nodes[i].Text), step);
                step /= 100;
                int processed = 0;
                // Walking backwards lets RemoveAt drop rejected files without shifting the indices
                // still to be visited. processed counts from the scan start, so progress still
                // rises.
                for (int j = files.Count - 1; j >= 0; j--)
                {
                    processed++;
                    if (CancelRequested)
                    {
                        break;
                    }
                    string filePath = files[j];
                    string extension = Path.GetExtension(filePath);
                    // Path.GetExtension includes the leading dot, so the keys of extensions must
                    // include it too. Matching follows that dictionary's comparer.
                    if (!extensions.ContainsKey(extension))
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3359"), filePath));
                        files.RemoveAt(j);
                        unsupportedCount++;
                    }
                    else
                    {
                        string targetPath = outputFolder + "\\";
                        if (!TryGetOutputFile(targetPath, Path.GetFileName(filePath), ref targetPath))
                        {
                            log.AppendLine(string.Format(Localizer2.GetLocalizedString("3359"), filePath));
                            files.RemoveAt(j);
                            unsupportedCount++;
                        }
                        else if (skipExisting && File.Exists(targetPath))
                        {
                            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2388"), targetPath));
                            files.RemoveAt(j);
                            existingCount++;
                        }
                    }
                    counter++;
                    if (counter > step)
                    {
                        counter = 0;
                        MainForm.SetRadarProgressValue(processed);
                    }
                }
                // Only files that passed the extension, target-path and skip-existing checks
                // remain here for the copy phase.
                folderFiles[i].AddRange(files);
                MainForm.HideRadarProgress();
                MainForm.Step(i + 1);
            }
            if (CancelRequested)
            {
                return;
            }
            if (clearExisting)
            {
                MainForm.SetProgressBar(Localizer2.GetLocalizedString("3360"), outputFolders.Count);
                for (int i = 0; i < outputFolders.Count; i++)
                {
                    if (CancelRequested)
                    {
                        break;
                    }
                    ClearSubfolderFiles(outputFolders[i]);
                    MainForm.Step(i + 1);
                }
                MainForm.CloseBar();
            }
            if (CancelRequested)
            {
                return;
            }
            for (int i = 0; i < folderFiles.Length; i++)
            {
                totalCount += folderFiles[i].Count;
            }
            MainForm.SetProgressBar(Localizer2.GetLocalizedString("3361"), totalCount);
            // Progress updates every updateStep + 1 files, where updateStep is one percent of the
            // total capped at 100. For example, 50,000 files would give 500, which is capped to
            // 100.
            int updateStep = totalCount / 100;
            if (updateStep > 100)
            {
                updateStep = 100;
            }
            int sinceUpdate = 0;
            int copiedIndex = 0;
            // For each folder, copiedNames maps a copied file's base name to the copiedIndex at
            // its first copy. SyncMaxRainfallTable uses it afterwards.
            Dictionary<string, int>[] copiedNames = new Dictionary<string, int>[folderFiles.Length];
            DateTime copyStart = DateTime.Now;
            for (int f = 0; f < folderFiles.Length && !CancelRequested; f++)
            {
                copiedNames[f] = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
                for (int i = 0; i < folderFiles[f].Count && !CancelRequested; i++)
                {
                    string filePath = folderFiles[f][i];
                    string targetPath = outputFolders[f] + "\\";
                    if (!TryGetOutputFile(targetPath, Path.GetFileName(filePath), ref targetPath))
                    {
                        continue;
                    }
                    try
                    {
                        File.Copy(filePath, targetPath, true);
                        copiedCount++;
                        string name = Path.GetFileNameWithoutExtension(targetPath);
                        // Up to two extensions are stripped, so "a.b.shp" and "a.b.dbf" both map
                        // to "a" and only the first one is recorded.
                        if (name.IndexOf('.') > 0)
                        {
                            name = Path.GetFileNameWithoutExtension(name);
                        }
                        if (!copiedNames[f].ContainsKey(name))
                        {
                            copiedNames[f].Add(name, copiedIndex);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3362"), filePath, targetPath, ex.Message));
                        failedCount++;
                    }
                    // copiedIndex counts attempts, including failed copies, so progress and the
                    // estimate advance past errors. Skipped target paths are not counted.
                    copiedIndex++;
                    sinceUpdate++;
                    if (sinceUpdate > updateStep)
                    {
                        sinceUpdate = 0;
                        MainForm.Step(copiedIndex);
                        elapsed = DateTime.Now - copyStart;
                        // Remaining time is elapsed time scaled by remaining over done. For
                        // example, 30 s elapsed with 300 of 1200 done gives 30 × 900 / 300 = 90 s,
                        // which shows as 1 minute. copiedIndex is at least 1 here, so there is no
                        // division by zero.
                        seconds = (int)(elapsed.TotalSeconds * (totalCount - copiedIndex) / copiedIndex);
                        minutes = seconds / 60;
                        if (minutes > 0)
                        {
                            status = string.Format(Localizer2.GetLocalizedString("3363"), copiedCount, totalCount, minutes);
                        }
                        else
                        {
                            status = string.Format(Localizer2.GetLocalizedString("3364"), copiedCount, totalCount, seconds);
                        }
                        importForm.SetStatusMessage(status);
                    }
                }
            }
            MainForm.HideRadarProgress();
            MainForm.CloseBar();
            SyncMaxRainfallTable(nodes, copiedNames, log);
            elapsed = DateTime.Now - startTime;
            seconds = (int)elapsed.TotalSeconds;
            minutes = seconds / 60;
            if (minutes > 0)
            {
                status = string.Format(Localizer2.GetLocalizedString("3365"), copiedCount, minutes);
            }
            else
            {
                status = string.Format(Localizer2.GetLocalizedString("3366"), copiedCount, seconds);
            }
            importForm.SetStatusMessage(status);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        StringBuilder report = new StringBuilder();
        report.AppendLine("=========================================================");
        report.AppendLine(Localizer2.GetLocalizedString("3367"));
        report.AppendLine("=========================================================");
        report.AppendLine();
        // The report is built even after an exception, so the counts show whatever was reached
        // before the failure.
        report.AppendLine(string.Format(Localizer2.GetLocalizedString("909") + ":           {0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm tt")));
        report.AppendLine(Localizer2.GetLocalizedString("3369") + sourceRoot);
        report.AppendLine(Localizer2.GetLocalizedString("6140") + AppConstants.ColonSeparator() + OutputRootFolder);
        report.AppendLine();
        report.AppendLine(Localizer2.GetLocalizedString("321") + AppConstants.ColonSeparator());
        report.AppendLine(Localizer2.GetLocalizedString("3372") + totalCount.ToString());
        report.AppendLine(Localizer2.GetLocalizedString("3373") + copiedCount.ToString());
        // The skipped total adds existing, failed and unsupported files.
        report.AppendLine(Localizer2.GetLocalizedString("3374") + (existingCount + failedCount + unsupportedCount).ToString());
        if (skipExisting)
        {
            report.AppendLine(Localizer2.GetLocalizedString("3375") + existingCount.ToString());
        }
        report.AppendLine(Localizer2.GetLocalizedString("3376") + unsupportedCount.ToString());
        report.AppendLine(Localizer2.GetLocalizedString("3377") + failedCount.ToString());
        report.AppendLine(string.Format(Localizer2.GetLocalizedString("3378"), (int)elapsed.TotalMinutes));
        report.AppendLine();
        report.AppendLine(Localizer2.GetLocalizedString("3379"));
        string lastParent = "";
        for (int i = 0; i < nodes.Count; i++)
        {
            // Each node must have a parent. Consecutive nodes with the same parent text are listed
            // under one parent header.
            string parent = nodes[i].Parent.Text;
            if (lastParent != parent)
            {
                report.AppendLine(parent);
                lastParent = parent;
            }
            report.AppendLine("     " + nodes[i].Text);
        }
        report.AppendLine();
        report.AppendLine(Localizer2.GetLocalizedString("3380"));
        string text = report.ToString() + log.ToString();
        MainForm.WriteLogMessage(text, Localizer2.GetLocalizedString("3381"));
        MainForm.CloseBar();
        MainForm.HideRadarProgress();
        MainForm.HideRadarWait();
    }

    /// <summary>
    /// Writes a rainfall series as text: a unit flag (2 metric, 1 otherwise), a header with the
    /// series ID and start time, the interval in minutes, the value count, one value per line and a
    /// closing -1. An irregular first or last step drops that end point. At least two points are
    /// needed, or indexing throws and the error is only shown when showErrors is set.
    /// </summary>
    internal void WriteTimeseriesFile(string path, TimeSeriesType series, bool metricUnits, double intervalMinutes, bool showErrors)
    {
        FileStream stream = null;
        StreamWriter writer = null;
        bool skipFirst = false;
        bool skipLast = false;
        try
        {
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            writer = AppHelpers.CreateStreamWriter(stream);
            if (metricUnits)
            {
                writer.WriteLine(2);
            }
            else
            {
                writer.WriteLine(1);
            }
            DateTime start = series.Time[0];
            int count = series.Value.Length;
            DateTime next = series.Time[1];
            TimeSpan interval = next - start;
            // If the first gap differs from the interval, the first value is dropped and the start
            // moves to the second time. For example, times 0:00, 0:07, 0:12, 0:17 with a 5-minute
            // interval start at 0:07 with one value fewer.
            if (interval.TotalMinutes != intervalMinutes)
            {
                skipFirst = true;
                count--;
                start = next;
            }
            writer.WriteLine(string.Format(Localizer2.GetLocalizedString("3382"), series.ID, start.ToString("MMM d, yyyy hh:mm:ss tt")));
            writer.WriteLine(intervalMinutes);
            DateTime last = series.Time[series.Value.Length - 1];
            DateTime beforeLast = series.Time[series.Value.Length - 2];
            interval = last - beforeLast;
            // The last gap is checked the same way. A mismatch drops the final value, and the
            // count written below is already reduced by one.
            if (interval.TotalMinutes != intervalMinutes)
            {
                skipLast = true;
                count--;
            }
            writer.WriteLine(count);
            for (int i = 0; i < series.Value.Length; i++)
            {
                if (i == 0 && skipFirst)
                {
                    continue;
                }
                if (i == series.Value.Length - 1 && skipLast)
                {
                    break;
                }
                writer.WriteLine(series.Value[i]);
            }
            // -1 is written after the last value.
            writer.WriteLine(-1f);
            writer.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            if (showErrors)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            if (writer != null)
            {
                writer.Close();
            }
            if (stream != null)
            {
                stream.Close();
            }
        }
    }

    /// <summary>
    /// Accepts only Rainfall functions whose units are RainfallUnit (metric) or one of three
    /// inch-per-hour spellings compared in lower case, and sets metricUnits to match. It then reads
    /// the series step from Time[2] − Time[1] and requires every gap from Time[3] − Time[2] up to
    /// the gap ending at the second-to-last time to match it. A mismatch returns false without a
    /// log entry, and series with fewer than five points are logged and rejected.
    /// </summary>
    internal bool TryGetRainfallInterval(FunctionType function, TimeSeriesType series, ref bool metricUnits, ref double intervalMinutes, StringBuilder log)
    {
        if (!function.TypeIs("Rainfall"))
        {
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("3383"), function.Type));
            return false;
        }
        string units = function.DataUnits.ToLower();
        if (units == RainfallUnit)
        {
            metricUnits = true;
        }
        else
        {
            if (units != "in/hr" && units != "in./hr" && units != "inches/hr")
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("3384"), function.Type, units));
                return false;
            }
            metricUnits = false;
        }
        // For example, with times 0:00, 0:10, 0:15, 0:20, 0:25, 0:31 the step is 5 minutes. Only
        // the gaps ending at 0:20 and 0:25 are checked, so the irregular first and last gaps are
        // accepted, and WriteTimeseriesFile later drops those end points.
        if (series.Time != null && series.Value != null && series.Time.Length >= 5 && series.Value.Length >= 5)
        {
            DateTime previous = series.Time[1];
            TimeSpan interval = series.Time[2] - previous;
            // The step is held in seconds during the comparison and converted to minutes only on
            // success.
            intervalMinutes = interval.TotalSeconds;
            for (int i = 3; i < series.Time.Length - 1; i++)
            {
                previous = series.Time[i - 1];
                if ((series.Time[i] - previous).TotalSeconds != intervalMinutes)
                {
                    return false;
                }
            }
            intervalMinutes = intervalMinutes / 60d;
            return true;
        }
        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3385"), series.ID));
        return false;
    }

    /// <summary>
    /// Builds one gauge record per shape in the layer, holding its centroid, uid and ID field
    /// value. Records are marked selected either all, or only where the shape is selected when
    /// selectedOnly is set. Shapes with an empty or duplicate ID are collected into one error
    /// message, and the method then returns false. Records added before the error was found stay in
    /// the list.
    /// </summary>
    private bool CollectStationShapes(TGIS_LayerVector layer, List<GaugeVelocityCalculator.GaugeRecord> records, bool selectedOnly)
    {
        TGIS_ViewerWnd viewer = new TGIS_ViewerWnd();
        viewer.Add(layer);
        // The layer is added to a temporary viewer and fetched back by name, so the shapes and
        // centroids below come from the copy the viewer holds.
        viewer.FullExtent();
        ViewerExtensions.InvalidateMapSafe(viewer);
        layer = (TGIS_LayerVector)viewer.Get(layer.Name);
        string idField;
        if (!TryFindIdField(layer, out idField))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3386"), MessageBoxIcon.Hand);
            return false;
        }
        List<long> uids = AppHelpers.GetAllShapeIds(layer);
        if (uids.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3387"), MessageBoxIcon.Hand);
            return false;
        }
        StringBuilder errors = new StringBuilder();
        // IDs are compared ignoring case, so "G1" and "g1" count as duplicates. Only the first
        // shape with a given ID becomes a record.
        Dictionary<string, string> ids = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(uids[i]);
            shape = shape.MakeEditable();
            string id = AppHelpers.GetShapeFieldString(shape, idField);
            if (string.IsNullOrEmpty(id))
            {
                errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3388"), shape.Uid));
            }
            else if (ids.ContainsKey(id))
            {
                errors.AppendLine(string.Format(Localizer2.GetLocalizedString("3389"), shape.Uid));
            }
            else
            {
                ids.Add(id, id);
                GaugeVelocityCalculator.GaugeRecord record = default(GaugeVelocityCalculator.GaugeRecord);
                record.X = shape.Centroid().X;
                record.Y = shape.Centroid().Y;
                record.GaugeNumber = shape.Uid;
                record.Id = id;
                record.Name = id;
                record.IsFlagged = true;
                if (selectedOnly)
                {
                    record.IsSelected = shape.IsSelected;
                }
                else
                {
                    record.IsSelected = true;
                }
                records.Add(record);
            }
        }
        string errorText = errors.ToString();
        if (!string.IsNullOrEmpty(errorText))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3390"), layer.Name) + errorText, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }
}
