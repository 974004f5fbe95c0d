/// <summary>
/// Reads the general settings of a project saved in the older settings-file format.
/// </summary>
internal class SettingsLoader
{
	internal IniFile gclass33_0;

	/// <summary>The value of key in the General section, or defaultValue when absent.</summary>
	internal string method_0(string key, string defaultValue)
	{
		return gclass33_0.method_5("General", key, defaultValue);
	}
}
