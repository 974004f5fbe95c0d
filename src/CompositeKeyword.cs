/*
 * Groups several keyword items under one name and answers name and value tests by asking each
 * child in turn, returning true as soon as one child matches. Children are keyed by Name, so a
 * later item with the same name replaces an earlier one, and null or unnamed items are dropped,
 * both at construction and when merging. DisplayText is rebuilt from the children's display texts
 * whenever the child set or a child's mappings change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class CompositeKeyword : KeywordItem
{
	internal int Category { get; private set; }

	internal KeywordItem[] Children { get; private set; }

	public CompositeKeyword(PCSWMM.TBaseProject project, string name, int category, KeywordItem[] children)
		: base(project, name)
	{
		Category = category;
		// Deduplicates by Name: for two children both named "A", the second one is kept.
		Dictionary<string, KeywordItem> dictionary = new Dictionary<string, KeywordItem>();
		KeywordItem[] array = children;
		foreach (KeywordItem item in array)
		{
			if (item != null && !string.IsNullOrEmpty(item.Name))
			{
				dictionary[item.Name] = item;
			}
		}
		Children = dictionary.Values.ToArray();
		RefreshDisplayText();
	}

	internal override bool TestValue(bool flag, string value, int code)
	{
		KeywordItem[] array = Children;
		foreach (KeywordItem item in array)
		{
			if (item.TestValue(flag, value, code))
			{
				return true;
			}
		}
		return false;
	}

	internal override bool TestName(string name)
	{
		KeywordItem[] array = Children;
		foreach (KeywordItem item in array)
		{
			if (item.TestName(name))
			{
				return true;
			}
		}
		return false;
	}

	internal override void LoadCodes(Dictionary<string, int> codes)
	{
	}

	/// <summary>
	/// Every child is visited without stopping at the first change, so all of them get the
	/// mappings; the text is rebuilt only if at least one child reported a change.
	/// </summary>
	internal override bool ApplyMappings(Dictionary<string, string> mappings, Dictionary<string, string> otherMappings)
	{
		bool result = false;
		KeywordItem[] array = Children;
		foreach (KeywordItem item in array)
		{
			if (item.ApplyMappings(mappings, otherMappings))
			{
				result = true;
			}
		}
		if (result)
		{
			RefreshDisplayText();
		}
		return result;
	}

	/// <summary>
	/// Writes one line per child, with a line break after each one, the last included.
	/// </summary>
	private void RefreshDisplayText()
	{
		StringBuilder stringBuilder = new StringBuilder();
		KeywordItem[] array = Children;
		foreach (KeywordItem item in array)
		{
			stringBuilder.AppendLine(item.DisplayText);
		}
		DisplayText = stringBuilder.ToString();
	}

	/// <summary>
	/// Returns false without adding this item when no duplicate is found; otherwise the existing
	/// entry absorbs these children and this instance is not placed in the list.
	/// </summary>
	internal override bool Upsert(List<KeywordItem> items)
	{
		if (PremiseRule.FindDuplicate(items, this) is CompositeKeyword existing)
		{
			existing.MergeFrom(this);
			return true;
		}
		return false;
	}

	internal void MergeFrom(CompositeKeyword other)
	{
		if (other == null)
		{
			return;
		}
		// Existing children go in first so that same-named children from the other keyword
		// overwrite them.
		Dictionary<string, KeywordItem> dictionary = new Dictionary<string, KeywordItem>();
		KeywordItem[] array = Children;
		foreach (KeywordItem item in array)
		{
			if (item != null && !string.IsNullOrEmpty(item.Name))
			{
				dictionary[item.Name] = item;
			}
		}
		array = other.Children;
		foreach (KeywordItem item2 in array)
		{
			if (item2 != null && !string.IsNullOrEmpty(item2.Name))
			{
				dictionary[item2.Name] = item2;
			}
		}
		Children = dictionary.Values.ToArray();
		RefreshDisplayText();
	}
}
