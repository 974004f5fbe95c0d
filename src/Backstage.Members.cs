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
    internal static string smethod_2(string text, string color) => FormatGalleryLabel(text, color);

    public static void smethod_3(NGalleryPanel galleryPanel, Image image, string text, object tag) => AddGalleryItem(galleryPanel, image, text, tag);

    public static void AddItem(NGalleryPanel galleryPanel, Image image, string text, object tag) => AddGalleryItem(galleryPanel, image, text, tag);

    internal static string smethod_4(string text, int maxWidth, Graphics graphics, Font font) => TruncateText(text, maxWidth, graphics, font);

    public static Image smethod_6(string path, Size maxSize, Image fallback, out bool isDefault) => LoadProjectThumbnail(path, maxSize, fallback, out isDefault);

    public static bool smethod_12(string caption, ProjectFile project, string path, string targetFolder, ReportSection kind, StringBuilder log, out string newPath) => SaveProjectFiles(caption, project, path, targetFolder, kind, log, out newPath);

    public static bool smethod_14(string caption, ProjectFile project, string path, ReportSection kind, out string newPath) => RenameProjectFiles(caption, project, path, kind, out newPath);

    public static bool smethod_21(string caption, ProjectFile project, string path, ReportSection kind, StringBuilder log) => DeleteProjectFiles(caption, project, path, kind, log);

    public static void smethod_23(FileStream[] fileStreams) => CloseStreams(fileStreams);

    public static bool smethod_24(StringBuilder log, List<string> files, FileStream[] fileStreams) => LockFiles(log, files, fileStreams);

    public static bool HasLockedFiles(StringBuilder log, List<string> files, FileStream[] fileStreams) => LockFiles(log, files, fileStreams);

    internal static bool VerifyAccess(ProjectPackager packager, QualityKind action) => CheckFileLock(packager, action);

    internal void method_0(ProjectScenario scenario) => LoadProject(scenario);
}
