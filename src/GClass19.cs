/// <summary>
/// Warms up the localized texts of a newly chosen language off the UI thread, as the main window
/// does for a language other than English at start-up.
/// </summary>
internal static class GClass19
{
	internal static void WarmUpLocalizedTexts()
	{
		Localizer2.GetLocalizedString("AA03");
	}
}
