/// <summary>
/// Reads the general settings of a project saved in the older settings-file format.
/// </summary>
internal class SettingsLoader
{
	internal IniFile iniFile;

	/// <summary>The value of key in the General section, or defaultValue when absent.</summary>
	internal string ReadGeneralValue(string key, string defaultValue)
	{
		return iniFile.ReadSetting("General", key, defaultValue);
	}
}
