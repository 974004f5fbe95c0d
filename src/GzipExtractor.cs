/*
 * Decompresses a gzip file into a .tar file beside it and returns that path, or null when the path
 * is empty or the file does not exist.
 */
using System;
using System.IO;
using System.IO.Compression;

internal class GzipExtractor {
	internal static string DecompressTarGz(string archivePath) {
		string text = null;
		if (!string.IsNullOrEmpty(archivePath) && System.IO.File.Exists(archivePath)) {
			// Drops the last three characters and then ensures a .tar ending, so data.tar.gz gives
			// data.tar and data.gz also gives data.tar.
			text = archivePath.Substring(0, archivePath.Length - 3);
			if (!text.ToLower().EndsWith(".tar")) {
				text += ".tar";
			}
			using (FileStream stream = new FileStream(archivePath, FileMode.Open, FileAccess.Read))
			using (GZipStream gZipStream = new GZipStream(stream, CompressionMode.Decompress))
			using (FileStream destination = new FileStream(text, FileMode.Create)) {
				gZipStream.CopyTo(destination);
			}
			return text;
		}
		return null;
	}
}
