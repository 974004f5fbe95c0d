/*
 * Static forwarders that expose the backstage view's gallery, thumbnail, project file and file
 * lock helpers under further names. Each passes its arguments through unchanged and returns the
 * helper's result.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which callers reach the backstage view's shared helpers.
/// </summary>
public partial class Backstage
{
    public static void AddItem(NGalleryPanel galleryPanel, Image image, string text, object tag) => AddGalleryItem(galleryPanel, image, text, tag);

    /// <summary>
    /// isDefault is filled by LoadProjectThumbnail, and fallback is handed to it as given.
    /// </summary>
    public static Image smethod_6(string path, Size maxSize, Image fallback, out bool isDefault) => LoadProjectThumbnail(path, maxSize, fallback, out isDefault);

    public static bool smethod_12(string caption, ProjectFile project, string path, string targetFolder, ReportSection kind, StringBuilder log, out string newPath) => SaveProjectFiles(caption, project, path, targetFolder, kind, log, out newPath);

    public static bool smethod_14(string caption, ProjectFile project, string path, ReportSection kind, out string newPath) => RenameProjectFiles(caption, project, path, kind, out newPath);

    /// <summary>
    /// Returns whatever LockFiles returns; the list of files and the fileStreams array are handed
    /// to it as given.
    /// </summary>
    public static bool HasLockedFiles(StringBuilder log, List<string> files, FileStream[] fileStreams) => LockFiles(log, files, fileStreams);

    internal static bool VerifyAccess(ProjectPackager packager, QualityKind action) => CheckFileLock(packager, action);
}
