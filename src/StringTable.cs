/// <summary>
/// The name the scripting and time-series files use for Localizer2: its static members
/// (GetLocalizedString, GetLanguage, GetEnglishCulture, Languages) are reached through this class.
/// </summary>
public class StringTable : Localizer2
{
	/// <summary>The localized text for a key, as Localizer2.GetLocalizedString gives it.</summary>
	public static string LookupText(string key)
	{
		return GetLocalizedString(key);
	}
}
