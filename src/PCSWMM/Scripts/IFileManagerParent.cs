/*
 * Callbacks a file manager makes into its owner: list, create, copy, load and save file items,
 * test names for existence, and refresh or build the project list, including a gallery panel
 * refresh and a rename after duplication. Save's askForSave parameter defaults to true, so callers
 * must pass false explicitly to turn it off.
 */
using System.Collections.Generic;

using Nevron.UI.WinForm.Controls;

namespace PCSWMM.Scripts
{
    public interface IFileManagerParent
    {
        int ItemHeight { get; }
        bool HasChanged { get; }
        List<IFileItem> GetFileList();
        IFileItem CreateOne(string name);
        IFileItem CreateCopy(IFileItem lastScript, string name);
        void LoadFile(IFileItem temp);
        bool Save(IFileItem lastScript, string title, bool askForSave = true);
        bool FileExists(string name);
        void UpdateProjectList(NGalleryPanel galPages);
        List<IFileItem> GetProjectList(List<IFileItem> templates);
        void UpdateProjectListForDuplicate(string oldName, string name);
    }
}
