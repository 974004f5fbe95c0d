/*
 * A named page collects entries, marks itself as their Owner, and can drop entries whose ToString
 * text repeats.
 */
using System;
using System.Collections.Generic;

public class PageCache
{
	public string Name;

	public List < Entry > Entries;

	public PageCache(string name)
	{
		this.Name = name;
		this.Entries = new List < Entry >();
	}

	public void AddEntry(Entry entry)
	{
		if (entry == null)
		{
			return;
		}
		entry.Owner = this;
		this.Entries.Add(entry);
	}

	/// <summary>
	/// Keeps the first entry for each ToString key and rebuilds the list only when at least one
	/// duplicate was found.
	/// </summary>
	internal void RemoveDuplicates()
	{
		string str;
		Dictionary < string, Entry > strs = new Dictionary < string, Entry >();
		for (int i = 0; i < this.Entries.Count; i++)
		{
			str = this.Entries[i].ToString();
			if (!strs.ContainsKey(str))
			{
				strs.Add(str, this.Entries[i]);
			}
		}
		if (strs.Count < this.Entries.Count)
		{
			this.Entries.Clear();
			foreach (Entry value in strs.Values)
			{
				this.Entries.Add(value);
			}
		}
	}
}
