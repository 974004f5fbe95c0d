/*
 * Builds a project from a script folder whose project file is assumed to be "<folder>/<folder
 * name>.pyproj", and fills its file list from the folder's contents. For example, "C:\p\Demo"
 * gives "C:\p\Demo\Demo.pyproj".
 */
using System.IO;

namespace PCSWMM.Scripts
{
    internal class TPyFolderProject : TPyProject
    {
        /// <summary>
        /// The folder should not end with a separator, because Path.GetFileName would then return
        /// an empty name and the project file would become just ".pyproj".
        /// </summary>
        internal TPyFolderProject(string folder) : base(Path.Combine(folder, Path.GetFileName(folder) + ".pyproj"))
        {
        }
        /// <summary>
        /// Reports whether the folder holds any .pyb file. When it does, it also loads the folder's
        /// files as a side effect, so callers do not need to call Open for that case.
        /// </summary>
        internal bool IsPyb()
        {
            string[] files = Directory.GetFiles(ProjectFolder, "*.pyb");
            if (files != null && files.Length > 0)
            {
                loadFolder();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads the folder only if the base open succeeds, so a failed open leaves the file list
        /// untouched.
        /// </summary>
        internal override bool Open()
        {
            if (!base.Open())
            {
                return false;
            }
            loadFolder();
            return true;
        }
        /// <summary>
        /// Scans only the top level of the folder. The extension is lowercased, so ".PY" counts as
        /// Python. Python files are registered by file name alone, while other files use their full
        /// path. The project file itself is skipped.
        /// </summary>
        void loadFolder()
        {
            string[] files = Directory.GetFiles(this.ProjectFolder);
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file).ToLower();
                if (ext == ".py")
                {
                    AddPythonFile(Path.GetFileName(file), false);
                    continue;
                }
                if (ext == ".pyproj") continue;
                AddFile(file, false);
            }
        }
    }
}
