/*
 * Stores a favorite's attribute names as one .ini file per name. The files sit in a folder under
 * the application data directory, and the folder depends on whether the SWMM engine is active.
 * Each file holds an [Attributes] header followed by one attribute per line. Names are written
 * when a name is accepted for saving and read lazily on the first GetAttributes call, and the file
 * is moved when the favorite is renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;

internal class PushFavorite : BaseFavorite
{
	private const string AttributesSection = "[Attributes]";

	private bool needsLoad;

	private List<string> attributes;

	internal PushFavorite()
	{
		this.needsLoad = true;
		this.attributes = new List<string>();
	}

	internal static string GetFavoritesFolder()
	{
		string folder = AppHelpers.GetAppDataDirectory();
		if (AppContext.MainForm.IsSwmmEngine())
		{
			folder = Path.Combine(folder, "PushSWMM5");
		}
		else
		{
			folder = Path.Combine(folder, "PushEPANET");
		}
		ProjectFile.EnsureDirectory(folder, true);
		return folder;
	}

	/// <summary>
	/// Returns false for an empty name or when the user declines to overwrite an existing file.
	/// Otherwise it writes the attributes immediately, replacing any file of that name.
	/// </summary>
	internal override bool AllowsGroup(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string path = this.GetFilePath(name);
		if (File.Exists(path))
		{
			DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.GetOverwritePrompt(Path.GetFileName(path)), MessageButtons.YesNo, MessageBoxIcon.Question);
			if (dlgResult != DlgResult.Yes)
			{
				return false;
			}
		}
		this.SaveAttributes(path);
		return true;
	}

	private void SaveAttributes(string path)
	{
		using (StreamWriter streamWriter = File.CreateText(path))
		{
			streamWriter.WriteLine(AttributesSection);
			foreach (string attribute in this.attributes)
			{
				streamWriter.WriteLine(attribute);
			}
		}
	}

	private string GetFilePath(string name)
	{
		return Path.Combine(PushFavorite.GetFavoritesFolder(), name + ".ini");
	}

	internal override void OnLoaded()
	{
		base.OnLoaded();
		string path = this.GetFilePath(this.Name);
		try
		{
			File.Delete(path);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The old path must be taken before base.Rename changes Name. Names that are equal after
	/// trimming and ignoring case leave the file alone. Any existing target file is deleted first,
	/// and any I/O failure is swallowed.
	/// </summary>
	internal override void Rename(string newName)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(this.Name, newName))
		{
			return;
		}
		string oldPath = this.GetFilePath(this.Name);
		base.Rename(newName);
		string newPath = this.GetFilePath(this.Name);
		try
		{
			if (File.Exists(newPath))
			{
				File.Delete(newPath);
			}
			File.Move(oldPath, newPath);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Collects every line after the first header line, matched trimmed and case-insensitively,
	/// including blank lines; later header lines are not added. A missing file makes the
	/// StreamReader constructor throw.
	/// </summary>
	private void LoadAttributes()
	{
		if (string.IsNullOrEmpty(this.Name))
		{
			return;
		}
		this.attributes.Clear();
		bool inSection = false;
		StreamReader streamReader = new StreamReader(this.GetFilePath(this.Name));
		try
		{
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(line, AttributesSection))
				{
					inSection = true;
				}
				else if (inSection)
				{
					this.attributes.Add(line);
				}
			}
		}
		finally
		{
			if (streamReader != null)
			{
				((IDisposable)streamReader).Dispose();
			}
		}
	}

	/// <summary>
	/// Only the keys are kept; the integer values are discarded.
	/// </summary>
	internal void SetAttributes(Dictionary<string, int> selectedAttributes)
	{
		this.attributes.Clear();
		foreach (KeyValuePair<string, int> keyValuePair in selectedAttributes)
		{
			this.attributes.Add(keyValuePair.Key);
		}
	}

	/// <summary>
	/// The file is read at most once per instance; if reading throws, needsLoad stays true and the
	/// next call tries again. Keys compare case-insensitively, so [Depth, depth, Flow] yields Depth
	/// and Flow, each mapped to 0.
	/// </summary>
	internal Dictionary<string, int> GetAttributes()
	{
		if (this.needsLoad)
		{
			this.LoadAttributes();
			this.needsLoad = false;
		}
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string attribute in this.attributes)
		{
			if (!dictionary.ContainsKey(attribute))
			{
				dictionary.Add(attribute, 0);
			}
		}
		return dictionary;
	}
}
