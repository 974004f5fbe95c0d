/*
 * Stores a named set of key-to-name mappings as key=value lines in an .ini file under an
 * application-data folder, with one file per favorite name. Load reads that file once and marks
 * the favorite loaded, while Save, AllowsGroup and Rename write or move the file by name.
 * ApplyMappedNames fills a grid's last column in two lookups: each row's first-column key goes
 * through the mappings, and the mapped name then goes through a caller-supplied dictionary. Names
 * missing from that dictionary are reported together in one message.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

internal class AreaWeightingFavorite : BaseFavorite
{
	private bool IsLoaded()
	{
		return this.isLoaded;
	}

	private void SetLoaded(bool value)
	{
		this.isLoaded = value;
	}

	internal AreaWeightingFavorite(string name) : base(name)
	{
	}

	/// <summary>
	/// Null or empty keys are ignored, and a key already present (compared without case) has its
	/// value replaced.
	/// </summary>
	internal void SetSetting(string key, string value)
	{
		if (string.IsNullOrEmpty(key))
		{
			return;
		}
		this.mappings[key] = value;
	}

	/// <summary>
	/// Once loaded, later calls return without rereading; a missing file leaves the favorite
	/// unloaded, so the next call tries again.
	/// </summary>
	internal void Load()
	{
		if (this.IsLoaded())
		{
			return;
		}
		this.LoadFromFile(this.GetFilePath(base.Name));
	}

	private void LoadFromFile(string path)
	{
		if (!string.IsNullOrEmpty(path) && File.Exists(path))
		{
			string[] array = File.ReadAllLines(path);
			foreach (string text in array)
			{
				// Splitting at the first '=' only keeps later '=' characters in the value, so
				// "a=b=c" maps "a" to "b=c"; lines without '=' are skipped, and a repeated key
				// keeps the last line's value.
				string[] array2 = text.Split(new char[] { '=' }, 2);
				if (array2.Length == 2)
				{
					this.mappings[array2[0]] = array2[1];
				}
			}
			this.SetLoaded(true);
		}
	}

	internal void Save()
	{
		this.SaveToFile(this.GetFilePath(base.Name));
	}

	private void SaveToFile(string path)
	{
		if (!string.IsNullOrEmpty(path) && this.mappings != null)
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, string> item in this.mappings)
			{
				list.Add(item.Key + "=" + item.Value);
			}
			File.WriteAllLines(path, list);
		}
	}

	private string GetFilePath(string name)
	{
		return Path.Combine(AreaWeightingFavorite.GetFolderPath(), name + ".ini");
	}

	internal static string GetFolderPath()
	{
		string text = Path.Combine(AppHelpers.GetAppDataDirectory(), FolderName);
		ProjectFile.EnsureDirectory(text, true);
		return text;
	}

	internal override bool AllowsGroup(string name)
	{
		// Writes the mappings under the given name, asking first when a file of that name already
		// exists; any answer but Yes returns false with nothing written.
		string text = this.GetFilePath(name);
		if (File.Exists(text) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(Path.GetFileName(text)), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
		{
			return false;
		}
		this.SaveToFile(text);
		return true;
	}

	internal void ApplyMappedNames(ScrollableDataGridView grid, Dictionary<string, string> names, string source)
	{
		if (grid == null || this.mappings.Count == 0)
		{
			return;
		}
		int lastColumn = grid.Columns.Count - 1;
		List<string> missing = new List<string>();
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			// When names is null or the key has no mapping, the row gets the caption text as its
			// value.
			string key = grid.Rows[i].Cells[0].Value.ToString();
			string value = FormMain.InfoCaption();
			string key2;
			if (names != null && this.mappings.TryGetValue(key, out key2))
			{
				string text;
				if (names.TryGetValue(key2, out text))
				{
					value = text;
				}
				else
				{
					missing.Add(key2);
				}
			}
			grid.Rows[i].Cells[lastColumn].Value = value;
		}
		if (missing.Count > 0)
		{
			FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("357"), string.Join("', '", missing), source), MessageButtons.const_0, MessageBoxIcon.Hand);
		}
	}

	internal override void Rename(string name)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(base.Name, name))
		{
			return;
		}
		// The old path must be taken before base.Rename changes Name. An existing file at the new
		// path is deleted so the move can go ahead, and any IO exception is swallowed, leaving the
		// files as they were at that point.
		string fileName = this.GetFilePath(base.Name);
		base.Rename(name);
		string text = this.GetFilePath(base.Name);
		try
		{
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			File.Move(fileName, text);
		}
		catch
		{
		}
	}

	internal override void OnLoaded()
	{
		base.OnLoaded();
		// After the base handling, this favorite's file is deleted, with any failure ignored.
		string path = this.GetFilePath(base.Name);
		try
		{
			File.Delete(path);
		}
		catch
		{
		}
	}

	private const string FolderName = "AreaWeighting";

	/// <summary>
	/// Keys compare ordinally ignoring case, so "Area1" and "AREA1" are one entry.
	/// </summary>
	private Dictionary<string, string> mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	private bool isLoaded;
}
