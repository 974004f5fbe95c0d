/*
 * Manages radar rainfall products on disk and in memory. It builds the output folder tree,
 * converts raw radar files to shapefiles through an external Java exporter or FileCopier, and
 * derives rainfall from each shapefile. It also samples those shapefiles at rain gage locations to
 * extend gage time series. Folder preparation sets shared path fields (OutputRootFolder,
 * InputFolder2, BaseOutputFolder, ConnectionString) that later listing, export and import steps
 * read. A processing run loads and validates gages into RadarRecords before looping over radar
 * files. StartDate and EndDate bound both the file listing and the gage window, and LogBuilder and
 * ErrorBuilder collect validation messages for GetLogText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;

public partial class RadarDataManager {
    /// <summary>
    /// Lists the shapefiles in the AnimateProduct subfolder of BaseOutputFolder whose file-name
    /// timestamp lies within StartDate..EndDate inclusive, ordered oldest first. The timestamp is
    /// read as UTC and converted to local time. The result is empty when the folder is missing,
    /// holds no shapefiles, or the count limit below is reached.
    /// </summary>
    public List<string> GetShapeFilesInRange() {
        int i;
        List<string> list = new List<string>();
        string folder = BaseOutputFolder + "\\" + AnimateProduct;
        if (!Directory.Exists(folder)) {
            return list;
        }
        // Leftover temporary shapefiles are removed first; one that cannot be deleted is silently
        // skipped.
        string[] files = Directory.GetFiles(folder, "*.shp~tmp", SearchOption.TopDirectoryOnly);
        for (i = 0; i < files.Length; i++) {
            try {
                File.Delete(files[i]);
            } catch {
            }
        }
        files = Directory.GetFiles(folder, "*.shp", SearchOption.TopDirectoryOnly);
        if (files.Length == 0) {
            return list;
        }
        // Keying on the parsed time gives ascending time order. When two files share a timestamp,
        // ContainsKey rejects the later one, so only the first returned by GetFiles is kept.
        SortedList<DateTime, string> sortedList = new SortedList<DateTime, string>();
        DateTime fileTime = DateTime.Now;
        for (i = 0; i < files.Length; i++) {
            // Files whose names fail to parse are dropped; fileTime is only compared after a
            // successful parse because && short-circuits.
            if (TryParseLocalFileDate(files[i], ref fileTime) && fileTime >= StartDate && fileTime <= EndDate && !sortedList.ContainsKey(fileTime)) {
                sortedList.Add(fileTime, files[i]);
            }
        }
        // At or above this fixed count a message is shown and an empty list is returned rather
        // than a partial one.
        if (sortedList.Count >= 16777216) {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3286"), MessageBoxIcon.Hand);
            return list;
        }
        foreach (KeyValuePair<DateTime, string> item in sortedList) {
            list.Add(item.Value);
        }
        return list;
    }
    /// <summary>
    /// Same parse as TryParseLocalFileDate, but the stamp is returned without any time zone
    /// conversion. Any parse or DateTime range error, such as month 13 or minute 75, is caught and
    /// gives false, leaving date unchanged.
    /// </summary>
    internal static bool TryParseFileDate(string fileName, ref DateTime date) {
        try {
            int[] parts = ParseFileNameParts(fileName);
            if (parts != null) {
                date = new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], 0);
                return true;
            }
        } catch {
        }
        return false;
    }

    /// <summary>
    /// Returns year, month, day, hour and minute read at fixed character positions of the base file
    /// name, or null when the name is shorter than 22 characters. Convert.ToInt16 throws on
    /// non-numeric text, and both callers catch that.
    /// </summary>
    private static int[] ParseFileNameParts(string fileName) {
        fileName = Path.GetFileNameWithoutExtension(fileName);
        // One more extension is stripped when a dot remains past the first character, so
        // "stamp.xml.shp" becomes "stamp".
        if (fileName.IndexOf('.') > 0) {
            fileName = Path.GetFileNameWithoutExtension(fileName);
        }
        // Longer names are cut to their first 22 characters, so any text after the stamp is
        // ignored.
        if (fileName != null && fileName.Length > 22) {
            fileName = fileName.Substring(0, 22);
        }
        if (fileName != null && fileName.Length == 22) {
            // The year comes from characters 9 to 12; the other four fields are two characters
            // each, at the offsets held in the index members used here.
            int year = Convert.ToInt16(fileName.Substring(9, 4));
            int month = Convert.ToInt16(fileName.Substring(DayStartIndex, 2));
            int day = Convert.ToInt16(fileName.Substring(HourStartIndex, 2));
            int hour = Convert.ToInt16(fileName.Substring(MinuteStartIndex, 2));
            int minute = Convert.ToInt16(fileName.Substring(AverageRateSeriesIndex, 2));
            return new int[] { year, month, day, hour, minute };
        }
        return null;
    }

    /// <summary>
    /// Reads the stamp as UTC and converts it to the machine's local time, the form
    /// GetShapeFilesInRange compares with StartDate and EndDate. For example, a 23:30 UTC stamp on
    /// a machine five hours behind UTC becomes 18:30 local on the same day.
    /// </summary>
    internal static bool TryParseLocalFileDate(string fileName, ref DateTime date) {
        try {
            int[] parts = ParseFileNameParts(fileName);
            if (parts != null) {
                date = new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], 0, DateTimeKind.Utc);
                date = date.ToLocalTime();
                return true;
            }
        } catch {
        }
        return false;
    }

    /// <summary>
    /// Restores the settings to their starting values: folder and path fields cleared, a one-day
    /// window ending now, NEXRAD radar type and no database link.
    /// </summary>
    private void ResetToDefaults() {
        AnimationHourCount = 5;
        IsEnabled = true;
        DataDestination = (GridFolder = null);
        ConnectionString = null;
        InputFolder2 = (OutputRootFolder = null);
        BaseOutputFolder = null;
        IntervalHours = 10;
        UseStandardDeviation = true;
        DeviationRange2 = 1;
        MaxLagFraction = 0.5;
        DeviationRange = 0.8;
        GageInterval = HourStartIndex;
        MaxLatitude = "NONE";
        LayerName = "NONE";
        InputFolder = "NONE";
        MinLongitude = "NONE";
        ImportEnabled = false;
        ScaleFactor = 300.0;
        BaseArea = 1.4;
        // An existing BiasOptions is reset in place, so the same instance stays in use; only a
        // missing one is newly created.
        if (BiasOptions == null) {
            BiasOptions = new BiasSettings();
        } else {
            BiasOptions.BiasApplied = false;
            BiasOptions.DataLoaded = false;
            BiasOptions.LagHours = 10;
            BiasOptions.Scale = 1f;
            BiasOptions.MinWeight = 0.5f;
            BiasOptions.MaxRatio = 2.5f;
            BiasOptions.MinGageCount = 3;
            BiasOptions.Offset = 0f;
            BiasOptions.IsEnabled = false;
        }
        MinRainfall = 0.0;
        MaxRainfall = 500.0;
        AfterDownload = TAfterDownload.DisplayLast;
        RainfallLayerName = (LayerName2 = null);
        // EndDate is set first because StartDate is derived from it: a reset at 14:00 gives a
        // window from 14:00 yesterday to 14:00 today.
        EndDate = DateTime.Now;
        StartDate = EndDate.AddDays(-1.0);
        ForecastLength = 120;
        ForecastInterval = 5;
        ConeAngle = 50.0;
        DefaultDirection = 0.0;
        ExtendToGround = false;
        ForecastLengthType = TForecastLength.Manual;
        UseCone = false;
        AlwaysShift = true;
        ForecastHours = 6.0;
        ForecastHours2 = 3;
        ShowPcswmmVelocity = false;
        ConeAngle2 = 10;
        ConeOption = TCone.None;
        IsRealtime = false;
        StatusReporterInstance = null;
        RainfallLayerId = null;
        LastRadarTime = DateTime.Now;
        OutputPath = null;
        CopyPath = null;
        SecondaryDatabaseType = DatabaseType.None;
        SecondaryAccessPath = null;
        PlotTimeSeriesLink = null;
        plotSettings = null;
        ExportFileName = null;
        RadarType = TRadarType.NEXRAD;
        GridTypeSetting = TGridType.Canadian;
        DatabaseKind = DatabaseType.None;
        AccessDatabasePath = null;
        IsGridFormat = true;
    }

    /// <summary>
    /// Stores both values as given; no range check is made.
    /// </summary>
    internal void SetLimits(double scaleFactor, double baseArea) {
        ScaleFactor = scaleFactor;
        BaseArea = baseArea;
    }

    /// <summary>
    /// For the Canadian grid source, the product subfolder name is the site id from
    /// LayerStyleInstance, which is also stored as StationId. Other sources keep the
    /// DataDestination already set.
    /// </summary>
    internal bool TryPrepareOutput() {
        if (RadarType == TRadarType.Grid && GridTypeSetting == TGridType.Canadian) {
            DataDestination = (StationId = LayerStyleInstance.SiteId);
        }
        return PrepareWorkFolders(GridFolder, DataSource, DataDestination);
    }

    /// <summary>
    /// Creates root\temp and root\productFolder and points the shared path fields at them. It
    /// returns false, with any error already shown, when either name is empty or a step fails.
    /// Fields are assigned as it goes, so a failure part way can leave OutputRootFolder and
    /// InputFolder2 updated while BaseOutputFolder keeps its earlier value.
    /// </summary>
    internal bool PrepareWorkFolders(string rootFolder, string dataSource, string productFolder) {
        try {
            if (string.IsNullOrEmpty(rootFolder) || string.IsNullOrEmpty(productFolder)) {
                return false;
            }
            OutputRootFolder = rootFolder;
            DataSource = dataSource;
            // InputFolder2 is the temp folder that CopyToTempFolder downloads into.
            InputFolder2 = OutputRootFolder + "\\temp";
            if (!EnsureDirectory(OutputRootFolder)) {
                return false;
            }
            if (!EnsureDirectory(InputFolder2)) {
                return false;
            }
            string folder = OutputRootFolder + "\\" + productFolder;
            if (!EnsureDirectory(folder)) {
                return false;
            }
            // BaseOutputFolder is set only once the product folder exists; GetShapeFilesInRange
            // and the index path depend on it.
            BaseOutputFolder = folder;
            ConnectionString = BaseOutputFolder + "\\Index.mdb";
            if (RadarType == TRadarType.NEXRAD) {
                if (FileList != null) {
                    // Creates one subfolder per FileList entry, named by its Name.
                    for (int i = 0; i < FileList.Count; i++) {
                        folder = BaseOutputFolder + "\\" + FileList[i].Name;
                        if (!EnsureDirectory(folder)) {
                            return false;
                        }
                    }
                }
                dataFolderPath = BaseOutputFolder + "\\jneBatchConfig.xml";
                KmlFileName = BaseOutputFolder + "\\bias.mdb";
                // The bias database is seeded with unit definitions. The connection is closed in
                // finally even when seeding fails or throws.
                MdbTimeSeriesStore store = new MdbTimeSeriesStore(MainForm);
                try {
                    if (!store.SeedUnitDefinitions(KmlFileName)) {
                        return false;
                    }
                } finally {
                    store.CloseConnection();
                }
                int j;
                // Linear search of the graph's open files for the bias database, compared trimmed
                // and case-insensitively. j ends equal to Files.Count only when nothing matches,
                // and only then is the database added, so repeated preparation does not register
                // it twice.
                for (j = 0; j < MainForm.GetGraphSettings().Files.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(MainForm.GetGraphSettings().Files[j].FilePath, KmlFileName); j++) {
                }
                if (j >= MainForm.GetGraphSettings().Files.Count) {
                    MainForm.Graph.AddDatabase(KmlFileName, false);
                }
            } else if (RadarType == TRadarType.Grib2) {
                // Grib2 needs a non-empty name from StatusReporterInstance and a RainfallLayerId,
                // because both are formatted into GridLayerId.
                if (StatusReporterInstance == null || string.IsNullOrEmpty(StatusReporterInstance.GetName()) || string.IsNullOrEmpty(RainfallLayerId)) {
                    return false;
                }
                GridLayerId = string.Format("http://dd.weather.gc.ca/model_hrdps/{0}/grib2/{1}/", StatusReporterInstance, RainfallLayerId);
            }
            return true;
        } catch (Exception ex) {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Returns true when the folder already existed or was created; a creation error is shown to
    /// the user and gives false. Callers stop at the first false.
    /// </summary>
    internal bool EnsureDirectory(string folder) {
        try {
            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
            return true;
        } catch (Exception ex) {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// A status line stays up while the export source lists ExportFileName, then is hidden before
    /// the result is returned.
    /// </summary>
    private ExportResult ReadExportData() {
        MainForm.ShowStatus(Localizer2.GetLocalizedString("3287"));
        ExportResult result = exportSource.ListDetails(ExportFileName);
        MainForm.HideStatus();
        return result;
    }

    /// <summary>
    /// Downloads fileName into the temp folder under its own file name. A failure is written only
    /// to the console, and the caller sees false.
    /// </summary>
    internal bool CopyToTempFolder(ExportSource source, string fileName) {
        string tempPath = InputFolder2 + "\\" + Path.GetFileName(fileName);
        try {
            source.DownloadFile(fileName, tempPath, true);
            return true;
        } catch (Exception ex) {
            Console.Write(ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Probes for Java by launching "java -version" and waiting at most 60 seconds. A
    /// Win32Exception from Process.Start means the executable could not be launched, which is
    /// reported as Java being absent; any other exception is shown with its details.
    /// </summary>
    private bool CheckJavaInstalled() {
        try {
            ProcessStartInfo startInfo = new ProcessStartInfo("java") {
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = " -version"
            };
            Process process = Process.Start(startInfo);
            process.WaitForExit(60000);
            process.Close();
            return true;
        } catch (Exception ex) {
            string message = ((!(ex is System.ComponentModel.Win32Exception)) ? AppHelpers.GetExceptionDetails(ex) : "This function requires Java to be installed. \r\n\r\nPlease install the latest Java and try again.");
            MainForm.ShowError(message);
        }
        return false;
    }

    /// <summary>
    /// Same as ExportFileWithLog, but the conversion log is never written.
    /// </summary>
    private double ExportFile(string sourceFile, int productCode, string outputFile, string outputExtension, bool deletePrevious, LookupItem product, bool silent, bool biasEstimated, StringBuilder log) {
        return ExportFileWithLog(sourceFile, productCode, outputFile, outputExtension, deletePrevious, product, silent, biasEstimated, log, false);
    }

    /// <summary>
    /// Converts one radar file to outputFile, derives a rainfall figure from the result, removes
    /// side files and returns the figure, which is 0 when no branch sets it. The three listed
    /// product codes are converted in-process by FileCopier; all others go through the exporter
    /// jar. ProductDescription carries the source file of the previous call between calls.
    /// </summary>
    private double ExportFileWithLog(string sourceFile, int productCode, string outputFile, string outputExtension, bool deletePrevious, LookupItem product, bool silent, bool biasEstimated, StringBuilder log, bool writeLog) {
        string errorText = null;
        string outputText = null;
        double rainfall = 0.0;
        if (productCode != 176 && productCode != -21 && productCode != 32) {
            MainForm.ShowStatus(string.Format(Localizer2.GetLocalizedString("3288"), Path.GetFileName(sourceFile)));
            // The exporter is given the file from GetDataFolder; a default one is written when it
            // is absent.
            if (!File.Exists(GetDataFolder())) {
                FormOptions.CreateDefaultFile(GetDataFolder(), this);
            }
            // A missing jar is thrown to the caller as an exception rather than returned as a
            // result.
            if (!File.Exists(JarPath)) {
                throw new Exception(string.Format(Localizer2.GetLocalizedString("535"), string.Format("exporter.jar = '{0}'\r\n", JarPath)));
            }
            ProcessStartInfo processStartInfo = new ProcessStartInfo("java");
            // Each path is quoted so spaces survive. The jar receives the source, output, output
            // extension and data file in that order.
            string arguments = string.Format(" -jar \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\"", JarPath, sourceFile, outputFile, outputExtension, GetDataFolder());
            if (writeLog) {
                arguments += string.Format(" > \"{0}\"", ConversionLogPath);
            }
            processStartInfo.Arguments = arguments;
            processStartInfo.UseShellExecute = false;
            if (writeLog) {
                processStartInfo.RedirectStandardError = true;
                processStartInfo.RedirectStandardOutput = true;
            }
            processStartInfo.CreateNoWindow = true;
            Process process = Process.Start(processStartInfo);
            if (writeLog) {
                // Standard output is read in the background while standard error is read, so
                // neither pipe can fill and block the child.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                errorText = process.StandardError.ReadToEnd();
                outputText = outputTask.Result;
                if (string.IsNullOrEmpty(errorText) && string.IsNullOrEmpty(outputText)) {
                    writeLog = false;
                }
            }
            // Waits up to ten minutes, and closes the process afterwards whether or not it has
            // exited.
            process.WaitForExit(600000);
            process.Close();
            MainForm.HideStatus();
        } else {
            FileCopier.ConvertToShapefile(sourceFile, outputFile, FileCopier.CopyMode.Format3);
        }
        // Rainfall is computed only when the output is a shapefile. UF radar always uses
        // CalculateRainfall. Otherwise product.Id decides: 0 is bias-adjusted, other values below
        // 6 use CalculateRainfall, 6 gives inches, 7 only updates the maximum and returns 0, and 8
        // and above use raw rainfall.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(outputExtension, ShapeExtension)) {
            if (RadarType == TRadarType.UF) {
                rainfall = CalculateRainfall(outputFile, product.Id, biasEstimated, log, silent);
            } else if (product.Id == 0) {
                rainfall = ApplyRadarBias(outputFile, biasEstimated, log, silent);
            } else if (product.Id < 6) {
                rainfall = CalculateRainfall(outputFile, product.Id, biasEstimated, log, silent);
            } else if (product.Id == 6) {
                rainfall = CalculateRainfallInches(outputFile);
            } else if (product.Id == 7) {
                UpdateMaxRainfall(outputFile, 0.0);
            } else if (product.Id >= 8) {
                rainfall = CalculateRawRainfall(outputFile);
            }
        }
        // Projection and tilde-named side files beside the output are removed after rainfall has
        // been read from it.
        DeleteProjectFile(outputFile);
        DeleteShapeSidecarFiles(outputFile);
        // With deletePrevious, the source file from the previous call is deleted, not the current
        // one. The current source is then recorded for the next call.
        if (deletePrevious) {
            try {
                if (!string.IsNullOrEmpty(ProductDescription) && File.Exists(ProductDescription)) {
                    File.Delete(ProductDescription);
                }
            } catch (Exception ex) {
                Console.Write(ex.ToString());
            }
        }
        ProductDescription = sourceFile;
        // The log file is overwritten with standard output first, then standard error. writeLog
        // was cleared above when both were empty, so no empty log is written.
        if (writeLog) {
            StreamWriter streamWriter = File.CreateText(ConversionLogPath);
            if (!string.IsNullOrEmpty(outputText)) {
                streamWriter.WriteLine(outputText);
            }
            if (!string.IsNullOrEmpty(errorText)) {
                streamWriter.WriteLine(errorText);
            }
            streamWriter.Close();
        }
        return rainfall;
    }

    /// <summary>
    /// Deletes the .prj file beside fileName; errors go only to the console.
    /// </summary>
    private void DeleteProjectFile(string fileName) {
        string path = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName);
        try {
            string path2 = path + ".prj";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
        } catch (Exception ex) {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// The tilde-extension paths are built from the name without its extension, while .fld and
    /// .~fld are appended to the full name. For "C:\out\a.shp" it removes "C:\out\a.~shp" and
    /// "C:\out\a.shp.fld". One try covers all of them, so the first failing delete skips the rest.
    /// </summary>
    private void DeleteShapeSidecarFiles(string fileName) {
        string path = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName);
        try {
            string path2 = path + ".~shp";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = path + ".~shx";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = path + ".~dbf";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = path + ".~prj";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = fileName + ".fld";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = fileName + ".~fld";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
            path2 = path + ".shp.~rtree";
            if (File.Exists(path2)) {
                File.Delete(path2);
            }
        } catch (Exception ex) {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Processes converted radar files for productIndex across the project's radar file list. Any
    /// type other than NEXRAD or UF returns early, after Grid and Grib2 run their own importers.
    /// For NEXRAD and UF, each file gets bias estimation, rainfall calculation, optional writing
    /// into a gage layer and gage sampling. The finally block always releases the viewer lock,
    /// restores the cursor and graph auto-update, and reloads the time series store when layer
    /// writes were enabled.
    /// </summary>
    internal void RunRadarProcessing(int productIndex, bool interactive) {
        if (RadarType != TRadarType.NEXRAD) {
            if (RadarType == TRadarType.Grid) {
                GridHelper gridHelper = new GridHelper();
                gridHelper.Run(interactive);
            } else if (RadarType == TRadarType.Grib2) {
                RadarRainfall.ImportListedFiles(interactive);
            }
            if (RadarType != TRadarType.UF) {
                return;
            }
        }
        AppHelpers.ShowWaitCursor();
        bool addToLayer = false;
        bool graphUpdating = false;
        ViewerLock viewerLock = new ViewerLock(MainForm.GisViewer);
        ImportBuffers = new BiasHistoryLog();
        try {
            // IsInitialized also acts as a stop flag: the loop below breaks as soon as it is true.
            IsInitialized = false;
            bool applyToLayer = TryGetGageLayer(interactive, out var layer, out var shapes);
            // Results go into the gage layer only for the product equal to ForecastSourceIndex,
            // and never for NEXRAD products 8 and above.
            if (productIndex == ForecastSourceIndex) {
                if (productIndex >= 8 && RadarType == TRadarType.NEXRAD) {
                    applyToLayer = false;
                }
            } else {
                applyToLayer = false;
            }
            MainForm.ShowStatus(Localizer2.GetLocalizedString("3289"));
            List<string> radarFiles = MainForm.ProjectCtrl.GetRadarFiles(false);
            MainForm.ProjectCtrl.SetActiveLayer(null);
            bool gagesLoaded;
            // Gages are loaded only for products below 6. If bias correction is on with data
            // loaded but the gages fail to load, the run stops and shows the validation log; the
            // finally block still runs.
            if (productIndex < 6) {
                gagesLoaded = TryLoadGages(false);
                if (!gagesLoaded && BiasOptions.BiasApplied && BiasOptions.DataLoaded) {
                    MainForm.HideStatus();
                    MainForm.ShowReport(GetLogText(), AppConstants.ApplicationTitle);
                    return;
                }
            } else {
                gagesLoaded = false;
            }
            MainForm.HideStatus();
            CoefficientRadarIndex = productIndex;
            if (applyToLayer) {
                // Auto-update is switched off while many series change, and graphUpdating records
                // that it must be switched back on in finally.
                if (graphUpdating = MainForm.Graph.IsAutoUpdate()) {
                    MainForm.Graph.SetAutoUpdate(false);
                }
                addToLayer = true;
                if (DatabaseKind == DatabaseType.SQL && PrimaryTimeseriesLink.Type == TSLType.CHI_SQL) {
                    MainForm.RadarManager.PrimaryTimeseriesLink.OpenConnection();
                }
            }
            int progressStep = radarFiles.Count;
            MainForm.StartProgress(string.Format(Localizer2.GetLocalizedString("3290"), AnimateProduct), progressStep);
            // progressStep becomes the number of files per one percent. The bar refreshes and
            // messages are pumped every progressStep+1 files: 1000 files refresh every 11 files,
            // and under 100 files the step is 0, so every file refreshes.
            progressStep /= 100;
            int counter = 0;
            for (int i = 0; i < radarFiles.Count; i++) {
                if (IsInitialized) {
                    break;
                }
                counter++;
                if (counter > progressStep) {
                    counter = 0;
                    MainForm.UpdateProgress(i);
                    Application.DoEvents();
                }
                StringBuilder biasLog = new StringBuilder();
                bool biasEstimated;
                // Bias is estimated only for products below 6. UF always uses CalculateRainfall,
                // product 0 applies bias, other values below 6 use CalculateRainfall, 8 and above
                // use raw rainfall, and 6 and 7 get no calculation here.
                if (productIndex < 6) {
                    biasEstimated = TryEstimateBias(radarFiles[i], false, gagesLoaded, biasLog);
                } else {
                    biasEstimated = false;
                }
                if (RadarType == TRadarType.UF) {
                    CalculateRainfall(radarFiles[i], productIndex, biasEstimated, biasLog, false);
                } else if (productIndex < 6) {
                    if (productIndex == 0) {
                        ApplyRadarBias(radarFiles[i], biasEstimated, biasLog, false);
                    } else {
                        CalculateRainfall(radarFiles[i], productIndex, biasEstimated, biasLog, false);
                    }
                } else if (productIndex >= 8) {
                    CalculateRawRainfall(radarFiles[i]);
                }
                if (applyToLayer) {
                    MainForm.ProjectCtrl.AddRainfallToLayer(radarFiles[i], layer, shapes, true);
                }
                // When gage data is loaded, each file is sampled at the gage locations to extend
                // their series.
                if (BiasOptions.DataLoaded) {
                    ImportRainfallShape(radarFiles[i]);
                }
            }
            MainForm.EndProgress();
            // After the loop, NEXRAD imports records over the full StartDate..EndDate window and
            // exports time series; UF skips this step.
            if (RadarType == TRadarType.NEXRAD) {
                ImportRecords(StartDate, EndDate);
                ExportTimeSeries();
            }
        } catch (Exception ex) {
            // Errors are shown only in interactive runs; otherwise they are swallowed.
            if (interactive) {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        } finally {
            viewerLock.ReleaseLock();
            AppHelpers.ResetCursor();
            // The store is reloaded only when layer writes were enabled, using the SQL link or the
            // Access file according to DatabaseKind.
            if (addToLayer) {
                if (DatabaseKind == DatabaseType.SQL) {
                    MainForm.Graph.ReloadLink(MainForm, MainForm.RadarManager.PrimaryTimeseriesLink, true);
                } else if (DatabaseKind == DatabaseType.Access) {
                    MainForm.Graph.ReloadDatabase(AccessDatabasePath, true);
                }
            }
            if (graphUpdating) {
                MainForm.Graph.SetAutoUpdate(true);
            }
            AppHelpers.CollectGarbageAsync();
        }
    }

    /// <summary>
    /// Samples one rainfall shapefile at each gage in RadarRecords and appends the value to that
    /// gage's series in the first function of ExportFileType, stamped with the time parsed from the
    /// file name. Nothing happens without an ExportFileType, an existing file or a date in the
    /// name.
    /// </summary>
    private void ImportRainfallShape(string fileName) {
        if (ExportFileType == null || !File.Exists(fileName)) {
            return;
        }
        FunctionType functionType = ExportFileType.Fns[0];
        if (!RainfallDataHelper.TryGetDate(fileName, out var time)) {
            return;
        }
        string name = Path.GetFileNameWithoutExtension(fileName);
        try {
            // A same-named layer is removed first, and the new layer is fetched back from the
            // viewer by name so the loop reads the instance the viewer holds.
            MainForm.RemoveLayerIfPresent(name);
            TGIS_LayerVector layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(name, fileName);
            MainForm.AddLayer(layer, false);
            layer = (TGIS_LayerVector)MainForm.GisViewer.Get(name);
            for (int i = 0; i < RadarRecords.Count; i++) {
                TGIS_Shape shape = AppHelpers.FindShapeAtPoint(layer, RadarRecords[i].Location);
                float result;
                // A gage that falls in no shape gets 0.
                if (shape == null) {
                    result = 0f;
                } else {
                    result = AppHelpers.ToFloatOrZero(shape.GetField("Rainfall"));
                }
                // With ClampRainfall, values below MinRainfall become 0 and values above
                // MaxRainfall are capped. With limits 0.2 and 500, a reading of 0.1 becomes 0 and
                // 620 becomes 500.
                if (ClampRainfall) {
                    if (result < MinRainfall) {
                        result = 0f;
                    }
                    if ((double)result > MaxRainfall) {
                        result = (float)MaxRainfall;
                    }
                }
                // Row selects the gage's series. A value is appended only when its time is later
                // than the series' last time, so re-importing a file or importing out of order
                // adds nothing and times stay ascending.
                TimeSeriesType timeSeriesType = functionType.Locations[RadarRecords[i].Row];
                if (timeSeriesType.Time != null && timeSeriesType.Time.Length != 0 && time <= timeSeriesType.Time[timeSeriesType.Time.Length - 1]) {
                    continue;
                }
                // Grows the series by one point and writes the new last slot: a series of 4 points
                // is resized to 5, and index 4 gets the time and value.
                int lastIndex = timeSeriesType.NumPoints + 1;
                timeSeriesType.ResizeData(lastIndex);
                lastIndex--;
                timeSeriesType.Time[lastIndex] = time;
                timeSeriesType.Value[lastIndex] = result;
            }
            MainForm.CloseLayer(name);
        } catch (Exception ex) {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Returns LogBuilder's text, then ErrorBuilder's after a blank line. An empty or null part is
    /// left out, so the result is an empty string when both are.
    /// </summary>
    internal string GetLogText() {
        string logText = string.Empty;
        if (LogBuilder != null && LogBuilder.Length > 0) {
            logText = LogBuilder.ToString();
        }
        if (ErrorBuilder != null && ErrorBuilder.Length > 0) {
            logText = logText + "\r\n\r\n" + ErrorBuilder.ToString();
        }
        return logText;
    }

    /// <summary>
    /// Clears RadarRecords first, so every false return leaves no gages. It needs both BiasApplied
    /// and DataLoaded, and copies the run window and gage layer name into BiasOptions before
    /// ValidateGages reads them. Grid sources also build a gage index before the lag period is
    /// imported.
    /// </summary>
    internal bool TryLoadGages(bool realtime) {
        if (RadarRecords != null) {
            RadarRecords.Clear();
        }
        if (!BiasOptions.BiasApplied) {
            return false;
        }
        if (!BiasOptions.DataLoaded) {
            return false;
        }
        BiasOptions.StartTime = StartDate;
        BiasOptions.EndTime = EndDate;
        BiasOptions.GageLayerName = LayerName2;
        if (!ValidateGages(BiasOptions, realtime)) {
            return false;
        }
        if (RadarType == TRadarType.Grid) {
            string message;
            if (!GridHelper.TryBuildGageIndex(RadarRecords, out message)) {
                LogBuilder.AppendLine(Localizer2.GetLocalizedString("3307"));
                LogBuilder.AppendLine(message);
                return false;
            }
        }
        ProcessGageRecords(realtime);
        return true;
    }

    /// <summary>
    /// Imports the LagHours before the run start, or before the radar start time in realtime, so
    /// gage series have history. StartDate and EndDate are narrowed to that window only while
    /// LoadTable and the import run, and are restored in finally even if an exception escapes. A
    /// start of 12:00 with LagHours 10 loads 02:00 to 12:00.
    /// </summary>
    private void ProcessGageRecords(bool realtime) {
        DateTime time = ((!realtime) ? StartDate : GetRadarStartDate());
        DateTime from = time.AddHours(-BiasOptions.LagHours);
        DateTime savedStart = StartDate;
        DateTime savedEnd = EndDate;
        try {
            StartDate = from;
            EndDate = time;
            DataTable table = LoadTable();
            int progressStep = table.Rows.Count;
            int counter = 0;
            MainForm.SetProgressBar(Localizer2.GetLocalizedString("3292"), progressStep);
            progressStep /= 100;
            for (int i = 0; i < table.Rows.Count; i++) {
                if (RadarType == TRadarType.Grid) {
                    GridHelper.ImportRecord(table.Rows[i].ItemArray);
                } else if (RadarType == TRadarType.NEXRAD || RadarType == TRadarType.UF) {
                    // For NEXRAD and UF, the first column holds a file name; its shapefile is
                    // imported only if TryGetOutputFile finds it under the product folder.
                    string fileName = table.Rows[i].ItemArray[0].ToString();
                    if (TryGetOutputFile(GetProductFolder(), fileName + ".shp", ref fileName)) {
                        ImportRainfallShape(fileName);
                    }
                }
                counter++;
                if (counter > progressStep) {
                    counter = 0;
                    MainForm.SetProgress(i);
                }
            }
            MainForm.CloseBar();
        } finally {
            StartDate = savedStart;
            EndDate = savedEnd;
        }
    }

    /// <summary>
    /// Matches gage time series to gage shapes and fills RadarRecords with each gage that has an
    /// ID, enough data in the lag window and one located shape. Problems with a single gage go to
    /// ErrorBuilder and do not fail the call. The method returns false, with a reason in
    /// LogBuilder, when the layer, rain gage setup or ID field is missing, too few gages qualify,
    /// InitializeRainfallSeries fails, or an exception occurs.
    /// </summary>
    internal bool ValidateGages(BiasSettings settings, bool realtime) {
        TGIS_LayerVector gageLayer = null;
        TGIS_Shape shape;
        string gageId;
        TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(MainForm.GisViewer, settings.GageLayerName);
        StringBuilder idList = new StringBuilder();
        Dictionary<string, MapLabel> gagesById = new Dictionary<string, MapLabel>(StringComparer.InvariantCultureIgnoreCase);
        string duplicateFormat = null;
        string shortRecordFormat = null;
        string noDataFormat = null;
        string missingIdFormat = null;
        string duplicateShapeFormat = null;
        try {
            LogBuilder = new StringBuilder();
            ErrorBuilder = new StringBuilder();
            // The three last-time fields start at a fixed early date that precedes any data.
            LastGageTime = new DateTime(1500, 1, 1);
            LastFileTime = new DateTime(1500, 1, 1);
            LastCoefficientTime = new DateTime(1500, 1, 1);
            if (layer == null) {
                LogBuilder.AppendLine(Localizer2.GetLocalizedString("3293"));
                return false;
            }
            string message;
            if (!TryPrepareRainGage(layer, realtime, out message)) {
                LogBuilder.AppendLine(message);
                return false;
            }
            // Series are taken from the function at index LogLevel of the gage file.
            FunctionType functionType = gageFileType.Fns[LogLevel];
            TimeSeriesType timeSeriesType;
            DateTime startTime;
            DateTime endTime;
            if (realtime) {
                startTime = GetRadarStartDate();
                endTime = DateTime.Now;
            } else {
                startTime = settings.StartTime;
                endTime = settings.EndTime;
            }
            bool loadOnDemand = false;
            // For a PI Server time series link, each series is loaded on demand for the window. In
            // realtime the end is pinned to the start, so only the lag period is fetched.
            if (gageFileType.Format == FileFormat.TimeSeriesLink && gageFileType.TSL.Type == TSLType.PIServer) {
                loadOnDemand = true;
                if (realtime) {
                    endTime = startTime;
                }
            }
            // The window starts LagHours before the run start.
            startTime = startTime.AddHours(-settings.LagHours);
            for (int i = 0; i < functionType.Locations.Count; i++) {
                timeSeriesType = functionType.Locations[i];
                if (loadOnDemand) {
                    timeSeriesType.SetPeriod(startTime, endTime);
                    timeSeriesType.EnsureLoaded();
                }
                // IDs compare case-insensitively; a repeated ID is reported and its later series
                // ignored.
                if (gagesById.ContainsKey(timeSeriesType.ID)) {
                    if (duplicateFormat == null) {
                        duplicateFormat = "    " + Localizer2.GetLocalizedString("5235");
                    }
                    ErrorBuilder.AppendLine(string.Format(duplicateFormat, timeSeriesType.ID));
                    continue;
                }
                MapLabel value = new MapLabel(timeSeriesType.ID, new TGIS_Point(0, 0));
                gagesById.Add(timeSeriesType.ID, value);
                // A series qualifies when its data, clipped to the window, spans at least
                // LagHours. With LagHours 10, window 02:00–18:00 and data 11:00–20:00, the clip
                // gives 11:00–18:00, which is 7 hours, so the gage is tagged as a short record. A
                // qualifying gage remembers its series index in Column.
                if (timeSeriesType.Time != null && timeSeriesType.Time.Length != 0) {
                    DateTime firstTime = timeSeriesType.Time[0];
                    DateTime lastTime = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
                    if (startTime > firstTime) {
                        firstTime = startTime;
                    }
                    if (lastTime > endTime) {
                        lastTime = endTime;
                    }
                    TimeSpan timeSpan = lastTime - firstTime;
                    if (timeSpan.TotalHours >= settings.LagHours) {
                        value.Column = i;
                        continue;
                    }
                    if (shortRecordFormat == null) {
                        shortRecordFormat = "    " + Localizer2.GetLocalizedString("3306");
                    }
                    value.Tag = string.Format(shortRecordFormat, timeSeriesType.ID);
                } else {
                    if (noDataFormat == null) {
                        noDataFormat = "    " + Localizer2.GetLocalizedString("1947");
                    }
                    value.Tag = string.Format(noDataFormat, timeSeriesType.ID);
                }
            }
            if (layer is TGIS_LayerVector) {
                gageLayer = (TGIS_LayerVector)layer;
            }
            if (gageLayer == null) {
                LogBuilder.AppendLine(Localizer2.GetLocalizedString("3293"));
                return false;
            }
            string idField;
            if (!TryFindIdField(gageLayer, out idField)) {
                LogBuilder.AppendLine(Localizer2.GetLocalizedString("3294"));
                return false;
            }
            // A shape whose ID matches a series gives that gage its centroid location and its Uid.
            // Shapes with no ID, with an ID no series has, or that repeat an already located gage
            // are reported instead.
            List<long> list = AppHelpers.GetAllShapeIds(gageLayer);
            for (int i = 0; i < list.Count; i++) {
                shape = gageLayer.GetShape(list[i]);
                shape = shape.MakeEditable();
                gageId = AppHelpers.GetShapeFieldString(shape, idField);
                if (string.IsNullOrEmpty(gageId)) {
                    if (missingIdFormat == null) {
                        missingIdFormat = "    " + Localizer2.GetLocalizedString("8125");
                    }
                    ErrorBuilder.AppendLine(string.Format(missingIdFormat, gageLayer.Name) + string.Format("  UID={0}", shape.Uid));
                    continue;
                }
                if (!gagesById.ContainsKey(gageId)) {
                    idList.Append("\r\n       " + gageId);
                    continue;
                }
                gagesById.TryGetValue(gageId, out var value);
                if (value.FirstShapeId > 0) {
                    if (duplicateShapeFormat == null) {
                        duplicateShapeFormat = "    " + Localizer2.GetLocalizedString("8126");
                    }
                    ErrorBuilder.AppendLine(string.Format(duplicateShapeFormat, gageLayer.Name) + string.Format("  UID={0}, {1}={2}", shape.Uid, idField, gageId));
                    continue;
                }
                value.Location = shape.Centroid();
                value.FirstShapeId = shape.Uid;
            }
            if (idList.Length > 0) {
                ErrorBuilder.AppendLine(Localizer2.GetLocalizedString("3295") + idList.ToString());
                idList.Length = 0;
            }
            // Gages whose FirstShapeId is still negative found no shape, and are tagged so they
            // are reported rather than used.
            foreach (MapLabel value2 in gagesById.Values) {
                if (value2.FirstShapeId < 0) {
                    idList.Append("\r\n       " + value2.Text);
                    value2.Tag = "Gage shape not found.";
                }
            }
            if (idList.Length > 0) {
                ErrorBuilder.AppendLine(Localizer2.GetLocalizedString("3296") + idList.ToString());
            }
            if (RadarRecords == null) {
                RadarRecords = new List<MapLabel>();
            } else {
                RadarRecords.Clear();
            }
            // Only untagged gages, those with a long enough record and a shape, become
            // RadarRecords.
            foreach (MapLabel value3 in gagesById.Values) {
                if (value3.Tag != null) {
                    ErrorBuilder.AppendLine(value3.Tag);
                } else {
                    RadarRecords.Add(value3);
                }
            }
            // Too few gages fails the whole validation. The message differs for none, one (named)
            // and several (counted and listed).
            if (RadarRecords.Count < settings.MinGageCount) {
                idList.Length = 0;
                for (int i = 0; i < RadarRecords.Count; i++) {
                    idList.Append("\r\n       " + RadarRecords[i].Text);
                }
                string report = Localizer2.GetLocalizedString("3298") + string.Format(Localizer2.GetLocalizedString("3299"), settings.MinGageCount);
                report = ((RadarRecords.Count <= 1) ? ((RadarRecords.Count != 1) ? (report + Localizer2.GetLocalizedString("3302")) : (report + Localizer2.GetLocalizedString("3301") + idList.ToString())) : (report + string.Format(Localizer2.GetLocalizedString("3300"), RadarRecords.Count) + idList.ToString()));
                LogBuilder.AppendLine(report);
                return false;
            }
            if (!InitializeRainfallSeries()) {
                return false;
            }
        } catch (Exception ex) {
            LogBuilder.AppendLine(Localizer2.GetLocalizedString("3307") + AppHelpers.GetExceptionDetails(ex));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Averages the rainfall over interval at time for all gages with at least two points. It uses
    /// the first-point, last-point or interpolating helper depending on whether time is at or
    /// before the first point, at or after the last, or between them. Returns true only when at
    /// least minCount gages give a value: readings of 2.0, 4.0 and 6.0 with minCount 2 give average
    /// 4.0 and count 3. An exception gives false, with count possibly already raised.
    /// </summary>
    internal bool GetAverageRainfall(DateTime time, int interval, int minCount, out float average, out int count) {
        count = 0;
        average = 0f;
        try {
            if (gageFileType == null) {
                return false;
            }
            count = 0;
            float total = 0f;
            FunctionType functionType = gageFileType.Fns[LogLevel];
            // Whether the function's units are "mm" is passed to each helper.
            bool isMillimetres = functionType.UnitsAre("mm");
            for (int i = 0; i < functionType.Locations.Count; i++) {
                TimeSeriesType timeSeriesType = functionType.Locations[i];
                if (timeSeriesType.Time == null || timeSeriesType.Value == null || timeSeriesType.Time.Length < 2) {
                    continue;
                }
                float value;
                if (time <= timeSeriesType.Time[0]) {
                    if (!TryGetFirstRainfall(timeSeriesType, time, interval, isMillimetres, out value)) {
                        continue;
                    }
                } else {
                    if (time >= timeSeriesType.Time[timeSeriesType.Time.Length - 1]) {
                        if (!TryGetLastRainfall(timeSeriesType, time, interval, isMillimetres, out value)) {
                            continue;
                        }
                    } else {
                        if (!TryGetInterpolatedRainfall(timeSeriesType, time, interval, isMillimetres, out value)) {
                            continue;
                        }
                    }
                }
                count++;
                total += value;
            }
            if (count >= minCount) {
                average = total / count;
                return true;
            }
        } catch {
        }
        return false;
    }
}
