/*
 * Writes each provider name as one line of outputPath + "_sup.txt", replacing any existing file; a
 * null name list writes nothing.
 */
using System.IO;

internal partial class SupplementWriter
{
	internal static void WriteSupplement(string outputPath, INameProvider provider)
	{
		string[] names = provider.GetNames();
		if (names == null)
		{
			return;
		}
		StreamWriter streamWriter = new StreamWriter(new FileStream(outputPath + "_sup.txt", FileMode.Create, FileAccess.Write));
		for (int i = 0; i < names.Length; i++)
		{
			streamWriter.WriteLine(names[i]);
		}
		streamWriter.Close();
	}
}
