using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PCSWMM;

/// <summary>
/// A settings file in the .ini format: [Section] lines followed by key=value lines. Sections and
/// keys are found without regard to case and keep the order they were first written in. The file
/// is read when the object is made and written again after each change, so several objects on
/// the same file see each other's changes once made again. Lines starting with ';' are comments
/// and are dropped when the file is written; other lines before the first section (a project
/// file's header) are kept and written first.
/// </summary>
public class IniFile
{
	// The section that holds the map viewer's settings (see GetValue).
	private const string GisSection = "GIS";

	private const string LabelsSection = "Labels";

	private const string DefaultsSection = "Defaults";

	private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

	private readonly List<string> header = new List<string>();

	public IniFile(string filePath)
	{
		FilePath = filePath;
		Load();
	}

	/// <summary>The path of the file.</summary>
	internal string FilePath { get; private set; }

	#region Reading

	/// <summary>The value of a key, or the default when the section or key is missing.</summary>
	internal string ReadString(string section, string key, string defaultValue)
	{
		List<KeyValuePair<string, string>> entries = FindSection(section);
		if (entries != null)
		{
			int index = FindKey(entries, key);
			if (index >= 0) return entries[index].Value;
		}
		return defaultValue;
	}

	/// <summary>The value of a key, or the default (see ReadString).</summary>
	internal string ReadSetting(string section, string key, string defaultValue)
	{
		return ReadString(section, key, defaultValue);
	}

	/// <summary>The value of a key, or the default (see ReadString).</summary>
	internal string ReadValue(string section, string key, string defaultValue = "")
	{
		return ReadString(section, key, defaultValue);
	}

	/// <summary>The value of a key, or the default (see ReadString).</summary>
	internal string ReadOrDefault(string section, string key, string defaultValue)
	{
		return ReadString(section, key, defaultValue);
	}

	/// <summary>The value of a key, or the default (see ReadString).</summary>
	internal string ReadValueOrDefault(string section, string key, string defaultValue)
	{
		return ReadString(section, key, defaultValue);
	}

	/// <summary>The value of a key, or the empty string.</summary>
	internal string ReadOrEmpty(string section, string key)
	{
		return ReadString(section, key, string.Empty);
	}

	/// <summary>The value of a key, or the empty string.</summary>
	internal string Read(string section, string key)
	{
		return ReadString(section, key, string.Empty);
	}

	/// <summary>The value of a key of the map viewer's settings, or the default.</summary>
	internal string GetValue(string key, string defaultValue)
	{
		return ReadString(GisSection, key, defaultValue);
	}

	/// <summary>An integer value, or the default when it is missing or not a number.</summary>
	internal int ReadInteger(string section, string key, int defaultValue)
	{
		return int.TryParse(ReadString(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
	}

	/// <summary>
	/// The lines of a section as key=value, at most maxSize characters in all (as the system
	/// call with a buffer of that size returns them); empty when the section is missing.
	/// </summary>
	internal List<string> ReadSectionLines(string section, long maxSize)
	{
		List<string> lines = new List<string>();
		List<KeyValuePair<string, string>> entries = FindSection(section);
		if (entries == null) return lines;
		long size = 0;
		foreach (KeyValuePair<string, string> entry in entries)
		{
			string line = entry.Key + "=" + entry.Value;
			size += line.Length + 1;
			if (size > maxSize) break;
			lines.Add(line);
		}
		return lines;
	}

	/// <summary>The lines of a section as key=value (see ReadSectionLines).</summary>
	internal List<string> ReadSection(string section, long maxSize)
	{
		return ReadSectionLines(section, maxSize);
	}

	#endregion

	#region Writing

	/// <summary>Sets the value of a key, adding the section and key when missing, and saves the file.</summary>
	internal void WriteString(string section, string key, string value)
	{
		List<KeyValuePair<string, string>> entries = FindSection(section);
		if (entries == null)
		{
			entries = new List<KeyValuePair<string, string>>();
			sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, entries));
		}
		KeyValuePair<string, string> entry = new KeyValuePair<string, string>(key, value ?? string.Empty);
		int index = FindKey(entries, key);
		if (index >= 0) entries[index] = entry;
		else entries.Add(entry);
		Save();
	}

	/// <summary>Sets the value of a key and saves the file (see WriteString).</summary>
	internal void WriteSetting(string section, string key, string value)
	{
		WriteString(section, key, value);
	}

	/// <summary>Sets the value of a key and saves the file (see WriteString).</summary>
	internal void WriteValue(string section, string key, string value)
	{
		WriteString(section, key, value);
	}

	/// <summary>Sets the value of a key and saves the file (see WriteString).</summary>
	internal void Write(string section, string key, string value)
	{
		WriteString(section, key, value);
	}

	/// <summary>Removes a section with its keys and saves the file.</summary>
	internal void DeleteSection(string section)
	{
		int index = FindSectionIndex(section);
		if (index < 0) return;
		sections.RemoveAt(index);
		Save();
	}

	#endregion

	#region Project defaults

	// New objects of a project take their ID prefixes and their property values from the
	// defaults. The Labels section holds the ID increment and the prefix of each list (key "ID"
	// and the list index) and of runoff objects; the Defaults section holds the default value of
	// each property slot of each list (key: list index, '.', slot index).

	/// <summary>Saves the ID increment and prefixes of a project as the defaults.</summary>
	internal void SaveIdPrefixes(TBaseProject project)
	{
		if (project == null) return;
		WriteString(LabelsSection, "Increment", project.IDincrement.ToString(CultureInfo.InvariantCulture));
		for (int i = 0; i < project.IDPrefix.Length; i++)
		{
			if (project.IDPrefix[i] != null && !string.IsNullOrEmpty(project.IDPrefix[i].Prefix)) WriteString(LabelsSection, "ID" + i.ToString(CultureInfo.InvariantCulture), project.IDPrefix[i].Prefix);
		}
		if (project.IDPrefixRunoff != null) WriteString(LabelsSection, "Runoff", project.IDPrefixRunoff.Prefix);
	}

	/// <summary>Saves the default property values of a project as the defaults.</summary>
	internal void SaveDefaultProperties(TBaseProject project)
	{
		if (project == null) return;
		for (int i = 0; i < project.DefProp.Length; i++)
		{
			string[] data = project.DefProp[i]?.Data;
			if (data == null) continue;
			for (int j = 0; j < data.Length; j++)
			{
				if (data[j] != null) WriteString(DefaultsSection, i.ToString(CultureInfo.InvariantCulture) + "." + j.ToString(CultureInfo.InvariantCulture), data[j]);
			}
		}
	}

	/// <summary>Gives a project the saved ID increment and prefixes.</summary>
	internal void LoadIdPrefixes(TBaseProject project)
	{
		if (project == null) return;
		project.IDincrement = ReadInteger(LabelsSection, "Increment", project.IDincrement);
		for (int i = 0; i < project.IDPrefix.Length; i++)
		{
			string prefix = ReadString(LabelsSection, "ID" + i.ToString(CultureInfo.InvariantCulture), null);
			if (prefix != null) project.IDPrefix[i] = new TIDPrefix(prefix);
		}
		string runoff = ReadString(LabelsSection, "Runoff", null);
		if (runoff != null) project.IDPrefixRunoff = new TIDPrefix(runoff);
	}

	/// <summary>Gives a project the saved default property values.</summary>
	internal void LoadDefaultProperties(TBaseProject project)
	{
		if (project == null) return;
		for (int i = 0; i < project.DefProp.Length; i++)
		{
			string[] data = project.DefProp[i]?.Data;
			if (data == null) continue;
			for (int j = 0; j < data.Length; j++)
			{
				data[j] = ReadString(DefaultsSection, i.ToString(CultureInfo.InvariantCulture) + "." + j.ToString(CultureInfo.InvariantCulture), data[j]);
			}
		}
	}

	/// <summary>Gives a project the saved ID prefixes and default property values.</summary>
	internal void ApplyTo(TBaseProject project)
	{
		LoadIdPrefixes(project);
		LoadDefaultProperties(project);
	}

	#endregion

	#region File

	private void Load()
	{
		sections.Clear();
		header.Clear();
		if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath)) return;
		List<KeyValuePair<string, string>> entries = null;
		foreach (string rawLine in File.ReadAllLines(FilePath, Encoding.Default))
		{
			string line = rawLine.Trim();
			if (line.Length == 0 || line[0] == ';') continue;
			if (line[0] == '[' && line[line.Length - 1] == ']')
			{
				string name = line.Substring(1, line.Length - 2).Trim();
				entries = FindSection(name);
				if (entries == null)
				{
					entries = new List<KeyValuePair<string, string>>();
					sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, entries));
				}
				continue;
			}
			if (entries == null)
			{
				header.Add(rawLine);
				continue;
			}
			int equals = line.IndexOf('=');
			string key = (equals < 0 ? line : line.Substring(0, equals)).Trim();
			string value = equals < 0 ? string.Empty : line.Substring(equals + 1).Trim();
			// As with the system's reader, a value in matching quotes loses them.
			if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\''))) value = value.Substring(1, value.Length - 2);
			// The first of two equal keys is the one read.
			if (FindKey(entries, key) < 0) entries.Add(new KeyValuePair<string, string>(key, value));
		}
	}

	private void Save()
	{
		StringBuilder text = new StringBuilder();
		foreach (string line in header) text.Append(line).Append("\r\n");
		foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> section in sections)
		{
			text.Append('[').Append(section.Key).Append(']').Append("\r\n");
			foreach (KeyValuePair<string, string> entry in section.Value)
			{
				text.Append(entry.Key).Append('=').Append(entry.Value).Append("\r\n");
			}
			text.Append("\r\n");
		}
		string folder = Path.GetDirectoryName(Path.GetFullPath(FilePath));
		if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
		File.WriteAllText(FilePath, text.ToString(), Encoding.Default);
	}

	private int FindSectionIndex(string section)
	{
		for (int i = 0; i < sections.Count; i++)
		{
			if (string.Equals(sections[i].Key, section, StringComparison.OrdinalIgnoreCase)) return i;
		}
		return -1;
	}

	private List<KeyValuePair<string, string>> FindSection(string section)
	{
		int index = FindSectionIndex(section);
		return index < 0 ? null : sections[index].Value;
	}

	private static int FindKey(List<KeyValuePair<string, string>> entries, string key)
	{
		for (int i = 0; i < entries.Count; i++)
		{
			if (string.Equals(entries[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
		}
		return -1;
	}

	#endregion
}
