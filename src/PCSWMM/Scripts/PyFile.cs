namespace PCSWMM.Scripts
{
    /// <summary>
    /// A script file to bundle into a .pyb: its path, whether it is the startup script or a
    /// module, and a number the bundle keeps with it (0 for the files of a project).
    /// </summary>
    internal class PyFile
    {
        internal PyFile(string filePath, PyFileType type, int number)
        {
            this.FilePath = filePath;
            this.Type = type;
            this.Number = number;
        }

        internal string FilePath { get; }

        internal PyFileType Type { get; private set; }

        internal int Number { get; }

        internal void SetType(PyFileType type)
        {
            this.Type = type;
        }
    }
}
