/*
 * Exposes open time-series files to IronPython scripts in three levels of wrappers. PyTimeseries
 * lists, opens, adds, updates and closes files held in the main form context's list_0.
 * PyTimeSeriesFile wraps one FileType and its functions, and PyTimeSeriesFunction wraps one
 * FunctionType and its locations. Opening and closing run script objects through a ScriptExec and
 * read their result fields back after RunScript returns. The function and location collections are
 * built on first access and then cached, and each edit calls the owning file's EnsureWritable
 * before the change and MarkChanged after it.
 */
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using IronPython.Runtime;
using System.Linq;
using Microsoft.Scripting.Utils;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Entry object that scripts use for file-level operations; one ScriptExec bound to the given
    /// PCSWMMpy is built in the constructor and reused by every open_file and close_file call.
    /// </summary>
    public class PyTimeseries
    {
        private ScriptExec exec;
        private PCSWMMpy pcpy;

        /// <summary>
        /// The getter reads through method_13 and the setter writes through SetAutoRefresh, both on
        /// the main form's graph.
        /// </summary>
        public bool AutoRefresh
        {
            get { return AppContext.MainForm.Graph.method_13(); }
            set { AppContext.MainForm.Graph.SetAutoRefresh(value); }
        }

        public PyTimeseries(PCSWMMpy pcpy)
        {
            this.pcpy = pcpy;
            exec = new ScriptExec(this.pcpy, null);
        }

        /// <summary>
        /// A new array of new wrappers is built on every read, so the result is a snapshot of the
        /// context at that moment.
        /// </summary>
        public PyTimeSeriesFile[] Files
        {
            get { return getFiles(); }
        }

        /// <summary>
        /// Walks list_0 in order and wraps only the entries whose IsScenario is false; because
        /// scenarios are skipped, positions in the result need not match positions in list_0.
        /// </summary>
        private PyTimeSeriesFile[] getFiles()
        {
            var mainForm = AppContext.MainForm;
            var list = new List<PyTimeSeriesFile>();
            for (int i = 0; i < mainForm.GetContext().list_0.Count; i++)
            {
                if(!mainForm.GetContext().list_0[i].IsScenario)
                    list.Add(new PyTimeSeriesFile(mainForm.GetContext().list_0[i]));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the FileOpened list that ScriptOpenTimeseries holds after exec runs it;
        /// useLatestFile is passed through unchanged and defaults to 0.
        /// </summary>
        public List<PyTimeSeriesFile> open_file(string filePath, int useLatestFile = 0)
        {
            var script = new ScriptOpenTimeseries(filePath, useLatestFile);
            exec.RunScript(script); 
            return script.FileOpened;
        }

        /// <summary>
        /// A file already in the context for which CanBeLoaded returns false is left alone and the
        /// method returns quietly. A path not yet in the context is passed to method_12 as
        /// non-scenario. method_12 replaces file through its out argument, and the graph's
        /// method_95 runs only when method_12 returns true.
        /// </summary>
        public void update(string filepath)
        {
            var formMain = AppContext.MainForm;
            
            var file = formMain.GetContext().FindByPath(filepath);
            bool isScenario = false;
            if (file != null)
            {
                if (!file.CanBeLoaded())
                    return;
                isScenario = file.IsScenario;
            }

            if (formMain.GetContext().method_12(filepath, true, isScenario, out file))
                formMain.Graph.method_95(file);
        }

        /// <summary>
        /// Returns the FileClosed count that ScriptCloseTimeSeries holds after exec runs it.
        /// </summary>
        public int close_file(string fileName)
        {
            var script = new ScriptCloseTimeSeries(fileName);
            exec.RunScript(script);
            return script.FileClosed;
        }

        /// <summary>
        /// Throws when the path is already in the context. The new FileType is added to list_0 on
        /// the calling thread, while LoadFiles runs on the main form's thread through Invoke, which
        /// waits until it finishes.
        /// </summary>
        public PyTimeSeriesFile add_file(string filePath)
        {
            var formMain = AppContext.MainForm;
            var file = formMain.GetContext().FindByPath(filePath);
            if (file != null)
                throw new Exception("File already opened: " + filePath);

            file = FileType.FromPath(filePath);
            formMain.GetContext().list_0.Add(file);
            formMain.Invoke(new Action<List<FileType>>(formMain.Graph.LoadFiles), new List<FileType>() {file});
            return new PyTimeSeriesFile(file);
        }

        public void refresh()
        {
            AppContext.MainForm.Graph.RefreshOnUiThread();
        }
    }

    /// <summary>
    /// Script view of one FileType. Name and FilePath are copied once in the constructor and keep
    /// those values afterwards; a null file gives null for both and an empty Functions array.
    /// </summary>
    public class PyTimeSeriesFile
    {
        private FileType file;
        private PyTimeSeriesFunction[] _functions;

        internal PyTimeSeriesFile(FileType file)
        {
            this.file = file;
            this.Name = file?.Name;
            this.FilePath = file?.FilePath;
        }

        public override string ToString()
        {
            return this.FilePath;
        }

        public string Name { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Built on the first read and then reused by later reads and by the function indexer.
        /// </summary>
        public PyTimeSeriesFunction[] Functions
        {
            get
            {
                if (_functions == null)
                    _functions = getFunctions();
                return _functions;
            }
        }

        /// <summary>
        /// Wraps each entry of file.Fns in order; a null file or a null Fns gives an empty array.
        /// </summary>
        private PyTimeSeriesFunction[] getFunctions()
        {
            var list = new List<PyTimeSeriesFunction>();
            if (file != null && file.Fns != null)
            {
                for (int i = 0; i < file.Fns.Count; i++)
                {
                    list.Add(new PyTimeSeriesFunction(file.Fns[i]));
                }
            }

            return list.ToArray();
        }
        
        /// <summary>
        /// Scripts reach this as function(name, units, category). An exact match is tried first. If
        /// none is found and units is ft3, m3, m3/s or m3/day, one retry is made with the digit 3
        /// replaced by Resources.strSuper3, e.g. "m3/s" becomes "m" + strSuper3 + "/s". Any other
        /// units, or a failed retry, return null rather than throwing.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("function")]
        public PyTimeSeriesFunction this[string name, string units, string category = "General"]
        {
            get
            {
                PyTimeSeriesFunction fn = getFunction(name, units, category);
                if (fn == null)
                {
                    if (units == "ft3")
                    {
                        fn = getFunction(name, "ft" + Resources.strSuper3, category);
                    }
                    else if (units == "m3")
                    {
                        fn = getFunction(name, "m" + Resources.strSuper3, category);
                    }
                    else if (units == "m3/s")
                    {
                        fn = getFunction(name, "m" + Resources.strSuper3 + "/s", category);
                    }
                    else if (units == "m3/day")
                    {
                        fn = getFunction(name, "m" + Resources.strSuper3 + "/day", category);
                    }
                }
                return fn;
            }
        }

        /// <summary>
        /// Linear scan over Functions in which the first match wins; running off the end returns
        /// null.
        /// </summary>
        private PyTimeSeriesFunction getFunction(string name, string units, string category)
        {
            int id = 0;
            for (; id < this.Functions.Length; id++)
            {
                if(this.Functions[id].Match(name, units, category))
                    break;
            }

            if (id >= Functions.Length)
                return null;
            
            return this.Functions[id];
        }
        /// <summary>
        /// Throws if the category, name and units combination already exists; otherwise wraps the
        /// function that GetOrAddFunction returns.
        /// </summary>
        public PyTimeSeriesFunction add_function(string name, string units, string category="General")
        {
            file.EnsureWritable();
            if (file.ContainsFunction(category, name, units)) throw new Exception($"Time series '{name}' already exists.");
            var fn = file.GetOrAddFunction(category, name, units);
            file.MarkChanged();
            return new PyTimeSeriesFunction(fn);
        }

        /// <summary>
        /// A missing function is a silent no-op; a found one is removed from Fns at its own Index.
        /// </summary>
        public void delete_function(string name, string units, string category = "General")
        {
            file.EnsureWritable();
            if (file.TryGetFunction(category, name, units, out var fn))
            {
                this.file.Fns.RemoveAt(fn.Index);
                file.MarkChanged();
            }
        }

        public void refresh()
        {
            AppContext.MainForm.Graph.method_95(file);
        }

        /// <summary>
        /// Needs a non-empty path and a format that is either FileTimeseriesData or the enum's
        /// default value; any other format throws with only the file name in the message.
        /// ImportData does the write itself.
        /// </summary>
        public void save()
        {
            if (string.IsNullOrEmpty(this.file.FilePath)) throw new Exception("Empty file path.");
           
            if(this.file.Format != FileFormat.FileTimeseriesData && this.file.Format != default(FileFormat))
                throw new Exception("Invalid file type: " + Path.GetFileName(this.file.FilePath));

            this.file.ImportData();
        }

        /// <summary>
        /// Two formats are refused before the extension is looked at. The extension is compared in
        /// lower case, so ".TSF" passes mode 2 and ".Tsb" passes mode 1; any other extension, or
        /// none, throws.
        /// </summary>
        public void save_as(string newFilePath)
        {
            if (this.file.Format == FileFormat.FileRainfallRunoffModel || this.file.Format == FileFormat.FileSwmmTimeseries)
                throw new Exception("Output file is not supported.");

            var ext = Path.GetExtension(newFilePath)?.ToLower();
            if(ext == ".tsf")
                AppContext.MainForm.Graph.ProcessFileOnUiThread(file, newFilePath, 2);
            else if(ext == ".tsb")
                AppContext.MainForm.Graph.ProcessFileOnUiThread(file, newFilePath, 1);
            else
                throw new Exception("Invalid file type: " + Path.GetFileName(newFilePath));
        }

        /// <summary>
        /// Chains the function indexer and the location indexer. A missing function gives null
        /// through ?., but a missing location throws from the location indexer. Null is also
        /// returned when Data is not a PyDateTimeValue array.
        /// </summary>
        public PyDateTimeValue[] get_data(string category, string fnName, string fnUnits, string location)
        {
            var loc = this[fnName, fnUnits, category]?[location];
            if (loc != null)
            {
                var v = loc.Data as PyDateTimeValue[];
                if (v != null)
                    return v;
            }

            return null;
        }
    }

    /// <summary>
    /// Script view of one FunctionType. Name maps to the function's Type field, and each setter
    /// wraps its assignment in the owning TSFile's EnsureWritable and MarkChanged.
    /// </summary>
    public class PyTimeSeriesFunction
    {
        private FunctionType function;
        /// <summary>
        /// Built on first use and keyed by location ID; add_location and delete_location change it
        /// together with function.Locations.
        /// </summary>
        PythonDictionary locations;

        public PyTimeSeriesFunction(FunctionType function)
        {
            this.function = function;
        }

        public override string ToString()
        {
            return function?.Name;
        }

        /// <summary>
        /// A null function never matches; otherwise category, type and units must all agree.
        /// </summary>
        internal bool Match(string name, string units, string category)
        {
            if (this.function != null)
                return function.CategoryIs(category) && function.TypeIs(name) && function.UnitsAre(units);
            return false;
        }

        public string Name
        {
            get { return function.Type; }
            set
            {
                function.TSFile.EnsureWritable();
                function.Type = value;
                function.TSFile.MarkChanged();
            }
        }

        public string Units
        {
            get { return function.DataUnits; }
            set
            {
                function.TSFile.EnsureWritable();
                function.DataUnits = value;
                function.TSFile.MarkChanged();
            }
        }

        public string Category
        {
            get { return function.Category; }
            set
            {
                function.TSFile.EnsureWritable();
                function.Category = value;
                function.TSFile.MarkChanged();
            }
        }

        public IronPython.Runtime.PythonDictionary Locations
        {
            get
            {
                if (locations == null)
                    locations = getLocations();
                return locations;
            }
        }

        /// <summary>
        /// Keys are location IDs and values are new PyTimeSeriesLocation wrappers; a null function
        /// or null Locations gives an empty dictionary.
        /// </summary>
        private PythonDictionary getLocations()
        {
            var dict = new PythonDictionaryExt();
            if (function != null && function.Locations != null)
            {
                for (int i = 0; i < this.function.Locations.Count; i++)
                {
                    dict.Add(this.function.Locations[i].ID, new PyTimeSeriesLocation(this.function.Locations[i]));
                }
            }
            return dict;

        }


        /// <summary>
        /// Duplicate names throw before anything changes. Reading Locations first makes sure the
        /// cache exists, so the new TimeSeriesType goes into both the function's list and the
        /// cache. The returned wrapper is a separate instance from the one stored in the
        /// dictionary.
        /// </summary>
        public PyTimeSeriesLocation add_location(string name)
        {
            function.TSFile.EnsureWritable();
            if (this.Locations.Contains(name)) throw new Exception($"Time series '{name}' already exists.");
            var tsLoc = new PCSWMM.TimeSeriesType();
            tsLoc.ID = name;
            tsLoc.Fn = function;
            function.Locations.Add(tsLoc);    
            this.Locations.Add(name, new PyTimeSeriesLocation(tsLoc));
            function.TSFile.MarkChanged();
            return new PyTimeSeriesLocation(tsLoc);
        }

        /// <summary>
        /// An absent name is a no-op; a present one is removed from the cache and, through
        /// RemoveLocation, from the function.
        /// </summary>
        public void delete_location(string name)
        {
            function.TSFile.EnsureWritable();
            if (this.Locations.ContainsKey(name))
            {
                this.Locations.Remove(name);
                this.function.RemoveLocation(name);
                function.TSFile.MarkChanged();
            }
        }

        /// <summary>
        /// Unlike the function indexer, this one throws for an unknown name instead of returning
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("location")]
        public PyTimeSeriesLocation this[string name]
        {
            get
            {
                object dictValue;
                this.Locations.TryGetValue(name, out dictValue);
                var value = dictValue as PyTimeSeriesLocation;
                if (value == null) throw new Exception($"Time series '{name}' does not exist.");
                return value;
            }
        }
    }
}
