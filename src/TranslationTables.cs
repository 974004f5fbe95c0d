/*
 * Holds four string tables (translations, labels, captions and tooltips), all keyed
 * case-insensitively under the invariant culture, so "Ok" and "OK" reach the same entry. Only
 * translations have a lookup method; the other tables are read through their fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

class TranslationTables
{
	internal Dictionary<string, string> Translations;

	internal Dictionary<string, string> Labels;

	internal Dictionary<string, string> Captions;

	internal Dictionary<string, string> Tooltips;

	internal TranslationTables()
	{
		this.Labels = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		this.Translations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		this.Captions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		this.Tooltips = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
	}

	internal void ClearAll()
	{
		this.Labels.Clear();
		this.Translations.Clear();
		this.Captions.Clear();
		this.Tooltips.Clear();
	}

	/// <summary>
	/// Returns false with value null when the key is absent; a null key makes the dictionary throw.
	/// </summary>
	internal bool TryGetTranslation(string key, out string value)
	{
		value = null;
		if (this.Translations.ContainsKey(key))
		{
			this.Translations.TryGetValue(key, out value);
			return true;
		}
		return false;
	}

	internal void AddTooltip(string key, string value)
	{
		this.SetEntry(this.Tooltips, key, value);
	}

	internal void AddCaption(string key, string value)
	{
		this.SetEntry(this.Captions, key, value);
	}

	internal void AddLabel(string key, string value)
	{
		this.SetEntry(this.Labels, key, value);
	}

	internal void AddTranslation(string key, string value)
	{
		this.SetEntry(this.Translations, key, value);
	}

	/// <summary>
	/// Adding an existing key replaces its value rather than throwing, so the last value written
	/// wins.
	/// </summary>
	private void SetEntry(Dictionary<string, string> table, string key, string value)
	{
		if (table.ContainsKey(key))
		{
			table.Remove(key);
		}
		table.Add(key, value);
	}
}
