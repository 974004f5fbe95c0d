/*
 * Copies the main project into the given project unless the mode is Value0, then logs a localized
 * label followed by the completion message; a null project skips the copy, but the log line is
 * still written.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;

internal class ProjectActionRunner : ProjectSyncTask
{
    internal ProjectActionRunner(string name)
        : base(name)
    {
    }

    internal override void ApplyChanges(TBaseProject project, DrawMode2 mode)
    {
        if (mode != DrawMode2.Value0)
        {
            project?.ApplyFrom(GetMainProject());
            logger("\r\n" + Localizer2.GetLocalizedString("8984") + AppConstants.ColonSeparator() + completionMessage);
        }
    }
}
