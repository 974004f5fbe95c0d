/*
 * Keeps two dictionaries that ignore case: primaryNames maps a current name to the name first
 * registered, and aliasNames maps that registered name back to its current name. Reset must run
 * before Register or Rename, because it creates both dictionaries.
 */
using System;
using System.Collections.Generic;

internal class NameMapping
{
	internal Dictionary<string, string> GetPrimaryNames()
	{
		return this.primaryNames;
	}

	internal Dictionary<string, string> GetAliasNames()
	{
		return this.aliasNames;
	}

	internal NameMapping()
	{
	}

	internal void Reset()
	{
		if (this.primaryNames == null)
		{
			this.primaryNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			this.primaryNames.Clear();
		}
		if (this.aliasNames == null)
		{
			this.aliasNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			return;
		}
		this.aliasNames.Clear();
	}

	internal void Register(string name)
	{
		// Add throws when the name is already a key in either dictionary.
		this.primaryNames.Add(name, name);
		this.aliasNames.Add(name, name);
	}

	internal void Rename(string oldName, string newName)
	{
		// Example: after Register("A") and Rename("A", "B"), primaryNames holds B→A and aliasNames
		// holds A→B; a later Rename("B", "C") gives C→A and A→C.
		if (this.primaryNames.ContainsKey(oldName))
		{
			string key;
			this.primaryNames.TryGetValue(oldName, out key);
			if (this.aliasNames.ContainsKey(key))
			{
				this.aliasNames[key] = newName;
				this.primaryNames.Remove(oldName);
				this.primaryNames.Add(newName, key);
			}
		}
	}

	internal bool ContainsPrimary(string name)
	{
		return this.primaryNames.ContainsKey(name);
	}

	internal bool ContainsName(string name)
	{
		return this.primaryNames.ContainsKey(name) || this.aliasNames.ContainsKey(name);
	}

	internal void Unregister(string name)
	{
		if (this.primaryNames == null)
		{
			return;
		}
		if (this.primaryNames.ContainsKey(name))
		{
			string key;
			this.primaryNames.TryGetValue(name, out key);
			this.primaryNames.Remove(name);
			if (this.aliasNames.ContainsKey(key))
			{
				this.aliasNames.Remove(key);
			}
		}
	}

	private Dictionary<string, string> aliasNames;

	private Dictionary<string, string> primaryNames;
}
