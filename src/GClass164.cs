using System;
using System.IO;

/// <summary>
/// File names for downloaded service responses.
/// </summary>
internal static class GClass164
{
	/// <summary>
	/// The destination with the extension that matches the response content type, e.g.
	/// "image/png" gives ".png" and any XML type ".xml". Parameters after ';' are ignored, and an
	/// unknown type or an extension the destination already has leaves it unchanged.
	/// </summary>
	internal static string WithContentExtension(string destination, string contentType)
	{
		if (string.IsNullOrEmpty(destination) || string.IsNullOrEmpty(contentType))
		{
			return destination;
		}
		string type = contentType.Split(';')[0].Trim().ToLowerInvariant();
		string extension;
		if (type == "image/png")
		{
			extension = ".png";
		}
		else if (type == "image/jpeg" || type == "image/jpg")
		{
			extension = ".jpg";
		}
		else if (type == "image/gif")
		{
			extension = ".gif";
		}
		else if (type == "image/tiff")
		{
			extension = ".tif";
		}
		else if (type == "image/bmp")
		{
			extension = ".bmp";
		}
		else if (type.Contains("xml"))
		{
			extension = ".xml";
		}
		else if (type == "text/html")
		{
			extension = ".html";
		}
		else if (type == "text/plain")
		{
			extension = ".txt";
		}
		else
		{
			return destination;
		}
		if (string.Equals(Path.GetExtension(destination), extension, StringComparison.OrdinalIgnoreCase))
		{
			return destination;
		}
		return destination + extension;
	}
}
