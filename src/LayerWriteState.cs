/// <summary>The project ini file ProjectFile.WriteLayerList writes to; method_0 writes a value of the "GIS" section.</summary>
internal class LayerWriteState
{
	public IniFile gclass33_0;

	public void method_0(string key, string value)
	{
		this.gclass33_0.method_3("GIS", key, value);
	}
}
