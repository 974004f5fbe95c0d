/*
 * Adds files to a zip archive opened in update mode, and extracts an archive into a folder,
 * skipping entries whose resolved path falls outside it. Extraction keeps going after per-entry
 * failures and shows all the collected messages in one text dialog at the end.
 */
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

internal class ZipHelper
{
	internal static void AddFileToZip(string zipPath, string filePath, string entryName, bool overwrite)
	{
		// An empty or nonexistent filePath returns without opening the archive. An existing entry
		// is kept unless overwrite is set, in which case it is deleted and re-added.
		if (!string.IsNullOrEmpty(filePath))
		{
			if (File.Exists(filePath))
			{
				using (FileStream fileStream = new FileStream(zipPath, FileMode.OpenOrCreate))
				{
					using (ZipArchive zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Update))
					{
						ZipArchiveEntry entry = zipArchive.GetEntry(entryName);
						if (entry != null)
						{
							if (overwrite)
							{
								entry.Delete();
							}
							else
							{
								return;
							}
						}
						zipArchive.CreateEntryFromFile(filePath, entryName);
						return;
					}
				}
			}
			return;
		}
		return;
	}

	internal static void ExtractZipArchive(ZipArchive archive, string destinationDirectory, bool overwrite, ProgressCounter progress = null)
	{
		if (archive == null)
		{
			throw new ArgumentNullException("source");
		}
		if (destinationDirectory == null)
		{
			throw new ArgumentNullException("destinationDirectoryName");
		}
		string fullName = Directory.CreateDirectory(destinationDirectory).FullName;
		// The trailing separator makes the prefix test exact: with root C:\out, a resolved
		// C:\out2\a.txt does not start with C:\out\ and is skipped.
		string rootPrefix = fullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullName : fullName + Path.DirectorySeparatorChar;
		StringBuilder stringBuilder = new StringBuilder();
		if (progress != null)
		{
			progress.Progress = archive.Entries.Count;
		}
		foreach (ZipArchiveEntry entry in archive.Entries)
		{
			progress?.Increment(0);
			string text = Path.GetFullPath(Path.Combine(fullName, entry.FullName));
			if (text.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					// An empty file name means the entry names a directory, which is created only
					// when the entry length is 0.
					if (Path.GetFileName(text).Length == 0)
					{
						if (entry.Length != 0)
						{
							continue;
						}
						Directory.CreateDirectory(text);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(text));
					entry.ExtractToFile(text, overwrite);
					continue;
				}
				catch (Exception ex)
				{
					stringBuilder.AppendLine(ex.Message + ": " + text);
					continue;
				}
			}
		}
		progress?.Finish();
		if (stringBuilder.Length > 0)
		{
			FormTextEditor formTextEditor = new FormTextEditor(null, true, progress?.Caption)
			{
				showActionButton = false
			};
			formTextEditor.SetEditorText(stringBuilder.ToString());
			formTextEditor.ShowDialog();
			formTextEditor.Dispose();
			stringBuilder.Clear();
		}
	}

	internal static void AddFilesToZip(string zipPath, List<string> files, bool overwrite = true)
	{
		foreach (string item in files)
		{
			// Entry names are bare file names, so same-named files from different folders share
			// one entry, and the later file wins when overwrite is true. Each file reopens the
			// archive.
			AddFileToZip(zipPath, item, Path.GetFileName(item), overwrite);
		}
	}
}
