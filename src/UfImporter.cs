/*
 * Imports a folder of UF radar files into per-file shapefiles through the main form's radar data
 * manager. ImportFolder gathers the top-level .uf files and builds the output folder from the
 * manager's root folder, its station ID and the default parameter name. It then hands each file to
 * a BatchImportRunner, with ImportContext.ConvertFile as the converter and a filter that accepts
 * every file. The date helpers read a UTC timestamp embedded at a fixed position in the file name.
 */
using System;
using System.IO;
using PCSWMM;


internal class UfImporter {
    private static LookupItem[] defaultParameters;

    /// <summary>
    /// Built on first call and then shared. Its single entry's Name becomes the output subfolder.
    /// </summary>
    internal static LookupItem[] GetDefaultParameters() {
        LookupItem[] parameters = UfImporter.defaultParameters;
        if (parameters == null) {
            UfImporter.defaultParameters = new LookupItem[]
                {
                    new LookupItem(0, "precip", "", "precip", "Precipitation rate", false)
                };
            parameters = UfImporter.defaultParameters;
        }
        return parameters;
    }

    /// <summary>
    /// UF filenames are stored in UTC.
    /// </summary>
    internal static bool TryParseFileDate(string fileName, ref DateTime fileDate) {
        try {
            if (string.IsNullOrEmpty(fileName)) {
                return false;
            }
            fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Expects at least 19 characters once the extension is removed. The first 7 characters
            // are skipped, then characters 7–10 give the year, 11–12 the month, 13–14 the day,
            // 15–16 the hour and 17–18 the minute, converted from UTC to local time. Seconds are
            // zero and characters after index 18 are ignored. Any parse or range failure returns
            // false and leaves fileDate unchanged.
            int num = 7;
            if (fileName.Length < 19) {
                return false;
            }
            fileName = fileName.Substring(num);
            short year = Convert.ToInt16(fileName.Substring(0, 4));
            short month = Convert.ToInt16(fileName.Substring(4, 2));
            short day = Convert.ToInt16(fileName.Substring(6, 2));
            short hour = Convert.ToInt16(fileName.Substring(8, 2));
            short minute = Convert.ToInt16(fileName.Substring(10, 2));
            fileDate = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
            fileDate = fileDate.ToLocalTime();
            return true;
        } catch {
            return false;
        }
    }

    /// <summary>
    /// The name only has to parse as a dated UF name. The parsed time is discarded, and whether the
    /// file exists is not checked.
    /// </summary>
    internal static bool TryGetRealFilePath(string directoryPath, string fileName, ref string filePath) {
        System.DateTime now = DateTime.Now;
        try {
            if (!UfImporter.TryParseFileDate(fileName, ref now)) {
                return false;
            }
            filePath = Path.Combine(directoryPath, fileName);
            return true;
        } catch (System.Exception ex) {
            Console.Write("UF.GetRealFilePath: " + AppHelpers.GetExceptionDetails(ex));
            return false;
        }
    }

    public static void ImportFolder(string directoryPath, bool overwrite) {
        UfImporter.ImportContext context = new UfImporter.ImportContext();
        context.Overwrite = overwrite;
        string[] files = Directory.GetFiles(directoryPath, "*.uf", SearchOption.TopDirectoryOnly);
        // With no matching files, an error naming the folder is shown and nothing else runs.
        if (files.Length == 0) {
            AppContext.MainForm.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3343"), directoryPath));
            return;
        }
        context.RadarManager = AppContext.MainForm.radarDataManager;
        context.OutputFolder = Path.Combine(context.RadarManager.OutputRootFolder, context.RadarManager.StationId, UfImporter.GetDefaultParameters()[0].Name);
        // The import stops when the output folder cannot be ensured.
        if (!ProjectFile.EnsureDirectory(context.OutputFolder, true)) {
            return;
        }
        context.Runner = new BatchImportRunner();
        // The accept-all delegate is created once and then reused from AcceptAllFilter.Predicate.
        context.Runner.RunImport(files, new Func<string, Action<string>, string>(context.ConvertFile), UfImporter.AcceptAllFilter.Predicate ?? (UfImporter.AcceptAllFilter.Predicate = new Func<string, bool>(UfImporter.AcceptAllFilter.Instance.Accept)), string.Format(Localizer2.GetLocalizedString("3344"), directoryPath));
    }

    [Serializable]
    private sealed class AcceptAllFilter {
        public static Func<string, bool> Predicate;

        public static readonly UfImporter.AcceptAllFilter Instance = new UfImporter.AcceptAllFilter();

        public AcceptAllFilter() {
        }

        internal bool Accept(string fileName) {
            return true;
        }
    }
    private sealed class ImportContext
    {
        public string OutputFolder;
        public bool Overwrite;

        public BatchImportRunner Runner;

        public RadarDataManager RadarManager;

        public ImportContext()
        {
        }

        /// <summary>
        /// The output keeps the input's base name with a .shp extension. If that output exists and
        /// overwrite is off, the skip is logged and null is returned. Otherwise the manager imports
        /// into that path, which is returned.
        /// </summary>
        internal string ConvertFile(string filePath, Action<string> log)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string result = Path.Combine(this.OutputFolder, fileName + ".shp");
            if (File.Exists(result) && !this.Overwrite)
            {
                this.Runner.AppendLog(string.Format(Localizer2.GetLocalizedString("2388"), result));
                return null;
            }
            this.RadarManager.ImportFileWithDefaultStation(filePath, result);
            return result;
        }
    }
}
