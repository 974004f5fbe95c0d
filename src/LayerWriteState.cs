/// <summary>The project ini file ProjectFile.WriteLayerList writes to; WriteGisValue writes a value of the "GIS" section.</summary>
internal class LayerWriteState
{
	public IniFile iniFile;

	public void WriteGisValue(string key, string value)
	{
		this.iniFile.WriteSetting("GIS", key, value);
	}
}
