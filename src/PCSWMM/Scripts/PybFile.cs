using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Scripting.Hosting;
using Python.Runtime;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// A script bundle (.pyb): one file holding a script project's Python files and its metadata
    /// (the interpreter line and the startup script's header lines). It is a zip archive with the
    /// metadata in "metadata.txt", the startup script under "startup/" and the modules it imports
    /// under "modules/". Running a bundle unpacks the modules into a temporary folder on the
    /// module search path and runs the startup script from memory.
    /// </summary>
    internal class PybFile
    {
        private const string MetadataEntry = "metadata.txt";

        private const string StartupFolder = "startup/";

        private const string ModuleFolder = "modules/";

        private static PybFile instance;

        internal static PybFile Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PybFile();
                }
                return instance;
            }
        }

        private PybFile()
        {
        }

        /// <summary>Whether the script name or path is that of a bundle.</summary>
        internal bool IsPyb(string path)
        {
            return !string.IsNullOrEmpty(path) && string.Equals(Path.GetExtension(path.Trim()), AppConstants.PybFileExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Writes the bundle; false (after telling the user) when it cannot be written.</summary>
        internal bool CreatePyb(string path, string metadata, PyFile[] pythonFiles)
        {
            try
            {
                string temp = path + ".tmp";
                using (FileStream stream = new FileStream(temp, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    WriteEntry(archive, MetadataEntry, metadata ?? string.Empty);
                    foreach (PyFile file in pythonFiles)
                    {
                        string folder = file.Type == PyFileType.Startup ? StartupFolder : ModuleFolder;
                        WriteEntry(archive, folder + Path.GetFileName(file.FilePath), File.ReadAllText(file.FilePath, AppHelpers.DefaultEncoding()));
                    }
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(temp, path);
                return true;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return false;
            }
        }

        /// <summary>
        /// The bundle's metadata. With listFiles, the bundled files follow as comment lines; this
        /// is the text the editor shows for a bundle.
        /// </summary>
        internal string GetMetaData(string path, bool listFiles)
        {
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                string metadata = ReadEntry(archive, MetadataEntry) ?? string.Empty;
                if (!listFiles)
                {
                    return metadata;
                }
                StringBuilder text = new StringBuilder(metadata);
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName != MetadataEntry)
                    {
                        text.Append("\r\n# ").Append(entry.FullName);
                    }
                }
                return text.ToString();
            }
        }

        /// <summary>Replaces the bundle's metadata; the bundle must not be running.</summary>
        internal void SaveMetaDataNotInUse(string path, string metadata)
        {
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                archive.GetEntry(MetadataEntry)?.Delete();
                WriteEntry(archive, MetadataEntry, metadata ?? string.Empty);
            }
        }

        /// <summary>The metadata text with its interpreter line set to the saved interpreter string.</summary>
        internal string ReplacePythonInterpreter(string metadata, string interpreter)
        {
            string[] lines = metadata.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                if (ScriptFile.TryMatchInterpreterHeader(lines[i], out int index))
                {
                    lines[i] = lines[i].Substring(0, index) + interpreter;
                    break;
                }
            }
            return string.Join("\r\n", lines);
        }

        /// <summary>The interpreter named in the bundle's metadata, else the default one.</summary>
        internal PyInterpreter GetPythonInterpreter(string path)
        {
            foreach (string line in GetMetaData(path, false).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (ScriptFile.TryMatchInterpreterHeader(line, out int index))
                {
                    return ScriptEditor.ParsePythonInterpreter(line.Substring(index));
                }
            }
            return DefaultPythonInterpreter.GetInstance();
        }

        /// <summary>Runs the bundle's startup script in the IronPython scope.</summary>
        internal void ExecIronPython(string path, ScriptScope scope, ScriptEngine engine)
        {
            string code = Unpack(path, out string moduleFolder);
            ICollection<string> searchPaths = engine.GetSearchPaths();
            if (!searchPaths.Contains(moduleFolder))
            {
                searchPaths.Add(moduleFolder);
                engine.SetSearchPaths(searchPaths);
            }
            engine.CreateScriptSourceFromString(code, path, Microsoft.Scripting.SourceCodeKind.File).Execute(scope);
        }

        /// <summary>Runs the bundle's startup script in the Python.NET scope (the GIL is held by the caller).</summary>
        internal void ExecCPython(string path, PyModule scope)
        {
            string code = Unpack(path, out string moduleFolder);
            using (PyObject sysPath = Py.Import("sys").GetAttr("path"))
            {
                using (PyString folder = new PyString(moduleFolder))
                {
                    if (!sysPath.InvokeMethod("__contains__", folder).IsTrue())
                    {
                        sysPath.InvokeMethod("insert", new PyInt(0), folder);
                    }
                }
            }
            PyObject compiled = PythonEngine.Compile(code + "\r\n", path.ToLower(), RunFlagType.File);
            scope.Execute(compiled);
        }

        /// <summary>
        /// The startup script's code; the modules are written to a temporary folder named after
        /// the bundle, which is returned for the module search path.
        /// </summary>
        private string Unpack(string path, out string moduleFolder)
        {
            moduleFolder = Path.Combine(AppHelpers.GetTempDirectory(), "pyb", Path.GetFileNameWithoutExtension(path));
            Directory.CreateDirectory(moduleFolder);
            string code = null;
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName.StartsWith(ModuleFolder, StringComparison.Ordinal) && entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(Path.Combine(moduleFolder, entry.Name), true);
                    }
                    else if (code == null && entry.FullName.StartsWith(StartupFolder, StringComparison.Ordinal) && entry.Name.Length > 0)
                    {
                        code = ReadEntry(entry);
                    }
                }
            }
            if (code == null)
            {
                throw new InvalidDataException(path);
            }
            return code;
        }

        private static void WriteEntry(ZipArchive archive, string name, string text)
        {
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        private static string ReadEntry(ZipArchive archive, string name)
        {
            ZipArchiveEntry entry = archive.GetEntry(name);
            return entry == null ? null : ReadEntry(entry);
        }

        private static string ReadEntry(ZipArchiveEntry entry)
        {
            using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
