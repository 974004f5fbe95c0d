using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// A script class used to open time series files.
    /// </summary>
    /// <seealso cref="PCSWMM.Scripts.ScriptBase" />
    class ScriptOpenTimeseries : ScriptBase
    {
        string arguments;
        string filePath;
        string fileName;
        System.Text.RegularExpressions.Regex regex;
        bool lastestFileOnly;

        /// <summary>
        /// Gets a list of opened files.
        /// </summary>
        internal List<PyTimeSeriesFile> FileOpened { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptOpenTimeseries"/> class.
        /// </summary>
        /// <param name="filePath">The file path of the time series file.</param>
        /// <param name="useLatestFile">Open latest file that contains the fileName.</param>
        internal ScriptOpenTimeseries(string filePath, int useLatestFile = 0)
        {
            // The path is escaped and quoted so the generated Python call reproduces it as a
            // string literal.
            arguments = string.Format("'{0}'", ScriptCloseTimeSeries.EscapePythonString(filePath));

            if (useLatestFile > 0)
            {
                arguments += ", " + useLatestFile.ToString();
            }

            this.filePath = filePath;
            setFileName();
            // Any positive useLatestFile turns on latest-only; zero or a negative value opens
            // every match.
            lastestFileOnly = useLatestFile > 0;
        }

        /// <summary>
        /// Sets the name of the file.
        /// </summary>
        private void setFileName()
        {
            fileName = Path.GetFileName(filePath);
            regex = ScriptCloseTimeSeries.GetFileMatchRegex(fileName);

            // Check the word of the fileName.
            // I.e. "*Sim*1.out"  is converted to a regular expression "(.*)Sim(.*)1.out"
            if(regex != null)
            {
                // With a wildcard, filePath is cut to its directory and fileName keeps the
                // pattern, so the two are searched separately.
                filePath = Path.GetDirectoryName(filePath);
            }
        }

        /// <summary>
        /// Run this script.
        /// </summary>
        internal override void Run()
        {
            try
            {
                FileOpened = new List<PyTimeSeriesFile>();

                List<string> filesToOpen = getFilesToOpen();

                if (filesToOpen != null && filesToOpen.Any())
                {
                    List<FileType> files = new List<FileType>();

                    for (int i = 0; i < filesToOpen.Count; i++)
                    {
                        FileType f;
                        if (mainForm.GetContext().OpenFile(filesToOpen[i], true, false, out f))
                        {
                            files.Add(f);
                        }
                    }

                    FormMain fm = mainForm as FormMain;
                    if (fm != null)
                    {
                        // Display is marshalled to the UI thread with Invoke because Run can be
                        // called off that thread.
                        fm.Invoke(new Action<List<FileType>>(fm.Graph.GraphToDisplay), new object[] { files });
                    }

                    // Only files that OpenFile reported as opened are wrapped and returned to
                    // Python.
                    for (int i=0; i<files.Count; i++)
                    {
                        FileOpened.Add(new PyTimeSeriesFile(files[i]));
                    }
                }
            }
            catch(Exception exc)
            {
                SetError(exc.Message);
            }
        }

        /// <summary>
        /// Gets the files to open.
        /// </summary>
        /// <returns>A list of files to open.</returns>
        private List<string> getFilesToOpen()
        {
            List<string> files = new List<string>();

            // Prepare a list of files for openning.
            if (regex != null)
            {
                if (!Directory.Exists(filePath))
                {
                    SetError(String.Format(StringTable.LookupText("986"), filePath));
                    // A missing directory returns null, which Run treats the same as no files.
                    return null;
                }

                // Directory.GetFiles uses its own wildcard matching of fileName, not the regex
                // built from it.
                getMatchingFiles(files);

                if (files.Count == 0)
                {
                    SetError(StringTable.LookupText("2771") + fileName);
                }                

                return files;
            }
            else
            {
                if (!File.Exists(filePath))
                {
                    SetError(string.Format(StringTable.LookupText("376"), filePath));
                    // A missing single file returns an empty list; the error is set but nothing is
                    // opened.
                    return files;
                }
            }

            files.Add(filePath);

            return files;
        }

        /// <summary>
        /// Gets the matching files.
        /// </summary>
        /// <param name="filesToOpen">The files matches the pattern that include * character.</param>
        private void getMatchingFiles(List<string> filesToOpen)
        {
            string[] files = Directory.GetFiles(filePath, fileName);

            if (files.Length > 0)
            {
                filesToOpen.AddRange(files);
            }

            // Use latest file only if requested.
            checkLatestFile(filesToOpen);
        }

        /// <summary>
        /// Keeps only the most recently written file if requested.
        /// </summary>
        /// <param name="filesToOpen">List of files to open</param>
        private void checkLatestFile(List<string> filesToOpen)
        {
            // Get the latest file
            if(lastestFileOnly && filesToOpen.Count > 1)
            {
                FileInfo fileInfo;
                // The search starts at DateTime.MinValue, so any real write time replaces it.
                DateTime lastWriteTime=new DateTime();
                string f = filesToOpen[0];
                for (int i =0; i<filesToOpen.Count; i++)
                {
                    fileInfo = new FileInfo(filesToOpen[i]);
                    // Strict greater-than keeps the earliest-listed file when write times tie.
                    if (fileInfo.LastWriteTime > lastWriteTime)
                    {
                        lastWriteTime = fileInfo.LastWriteTime;
                        f = filesToOpen[i];
                    }
                }

                filesToOpen.Clear();

                filesToOpen.Add(f);
            }
        }

        /// <summary>
        /// Get the python code string.
        /// </summary>
        /// <returns>python code string.</returns>
        internal override string GetMethodBody()
        {
            return string.Format("pcpy.Graph.open({0})", arguments);
        }
    }
}
