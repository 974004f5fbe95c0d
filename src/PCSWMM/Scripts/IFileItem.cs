/*
 * A file entry carrying a name, path, modification time, icon and script text, with delete and
 * rename operations that report success as bool and a setter that points the entry at another
 * path.
 */
using System;
using System.Drawing;

namespace PCSWMM.Scripts
{
    public interface IFileItem
    {
        string Name { get; }

        string FilePath { get; }

        DateTime LastModified { get; set; }

        Image Icon { get; set; }

        string Script { get; set; }

        bool Delete();

        bool Rename(string newFilePath, string newName);

        void SetFilePath(string filePath);
    }
}
