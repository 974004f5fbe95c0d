using System.IO;

internal partial class SupplementWriter
{
	/// <summary>
	/// Writes the product's selected name to outputPath + "_info.txt". When there is no selected
	/// name, no file is created.
	/// </summary>
	internal static void WriteProductInfo(string outputPath, IIndexedNameProvider provider)
	{
		string name = provider.GetSelectedName();
		if (name == null)
		{
			return;
		}
		StreamWriter streamWriter = new StreamWriter(new FileStream(outputPath + "_info.txt", FileMode.Create, FileAccess.Write));
		streamWriter.WriteLine(name);
		streamWriter.Close();
	}

	/// <summary>
	/// Appends the product's names, read one by one through their index, to outputPath +
	/// "_info.txt". When the names are null, nothing is written.
	/// </summary>
	internal static void WriteProductDetails(string outputPath, IIndexedNameProvider provider)
	{
		string[] names = provider.GetNames();
		if (names == null)
		{
			return;
		}
		StreamWriter streamWriter = new StreamWriter(new FileStream(outputPath + "_info.txt", FileMode.Append, FileAccess.Write));
		for (int i = 0; i < names.Length; i++)
		{
			streamWriter.WriteLine(provider.GetNameAt(i));
		}
		streamWriter.Close();
	}
}
