/*
 * Event argument types that carry a script file item and, for LineEventArgs, a line number within
 * that file.
 */
using System;

namespace PCSWMM.Scripts
{
    class FileEventArgs : EventArgs
    {
        internal IFileItem File { get; private set; }
        internal FileEventArgs(IFileItem file)
        {
            this.File = file;
        }
    }

    class LineEventArgs : FileEventArgs
    {
        internal int Line;
        internal LineEventArgs(IFileItem file,int line)
            : base(file)
        {
            this.Line = line;
        }
    }
}
