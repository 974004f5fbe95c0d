/*
 * Holds a layer's file path together with its original source text. BuildExportPath relocates the
 * file into a package folder, and for GeoPackages it replaces the path inside the source text.
 */
using System;
using System.IO;

namespace PCSWMM;

internal class LayerSource
{
	private string sourceText;

	internal string FilePath { get; private set; }

	public bool IsGeoPackage { get; private set; }

	internal LayerSource(string filePath, string source)
	{
		FilePath = filePath;
		sourceText = source;
		IsGeoPackage = FilePath != null && FilePath.EndsWith(".gpkg", StringComparison.OrdinalIgnoreCase);
	}

	internal string BuildExportPath(string folder)
	{
		string result = folder + Path.GetFileName(FilePath);
		if (IsGeoPackage)
		{
			result = sourceText.Replace(FilePath, result);
		}
		return result;
	}

	public override string ToString()
	{
		return sourceText;
	}
}
