/*
 * Base for keyword entries keyed by Name, with shared static lookups that map keyword text to
 * integer codes for each project type. Subclasses supply the name, value and mapping tests.
 * Matches, RemoveFrom and Upsert let callers find, replace or remove the entry in a list that
 * shares a name and type. The static helpers choose an EPANET list when the project says so and a
 * SWMM list otherwise, and the index found in those lists is the code that ControlLine2 and
 * ControlRule branch on.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

public abstract class KeywordItem
{
	internal const int Level0 = 0;

	internal const int Level1 = 1;

	internal const int Level2 = 2;

	internal const int Level3 = 3;

	internal const int Level4 = 4;

	internal const int Level5 = 5;

	internal const int Level6 = 6;

	internal const int Level7 = 7;

	internal const int Level8 = 8;

	internal const int AltLevel0 = 0;

	internal const int AltLevel1 = 1;

	internal const int AltLevel2 = 2;

	internal const int AltLevel3 = 3;

	internal const int AltLevel4 = 4;

	internal const int AltLevel5 = 5;

	internal const int AltLevel6 = 6;

	internal const int AltLevel7 = 7;

	internal const int AltLevel8 = 8;

	public string Name;

	public string DisplayText;

	private TBaseProject project;

	internal TBaseProject Project
	{
		get
		{
			return project;
		}
		private set
		{
			project = value;
		}
	}

	public KeywordItem(TBaseProject project, string name)
	{
		Project = project;
		Name = name;
	}

	public override string ToString()
	{
		return DisplayText;
	}

	/// <summary>
	/// Names are compared through AppHelpers.EqualsIgnoreCaseTrimmed and types by simple type name,
	/// so two classes with the same name in different namespaces count as the same type.
	/// </summary>
	internal bool Matches(KeywordItem other)
	{
		if (other == null)
		{
			return false;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(Name, other.Name))
		{
			return false;
		}
		if (other.GetType().Name != GetType().Name)
		{
			return false;
		}
		return true;
	}

	internal abstract bool ApplyMappings(Dictionary<string, string> mappings, Dictionary<string, string> otherMappings);

	internal abstract void LoadCodes(Dictionary<string, int> codes);

	internal abstract bool TestValue(bool flag, string value, int code);

	internal abstract bool TestName(string name);

	/// <summary>
	/// Removes only the first matching entry.
	/// </summary>
	internal virtual void RemoveFrom(List<KeywordItem> items)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].Matches(this))
			{
				items.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Replaces the first match only when its display text differs, and returns true only then; a
	/// missing entry is not added.
	/// </summary>
	internal virtual bool Upsert(List<KeywordItem> items)
	{
		bool result = false;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].Matches(this))
			{
				if (items[i].DisplayText != DisplayText)
				{
					result = true;
					items[i] = this;
				}
				break;
			}
		}
		return result;
	}

	internal static bool TryFindIndex(TBaseProject project, string keyword, out int index)
	{
		// The keyword is uppercased before the exact match: "PUMP" gives 1 for SWMM, and "PIPE"
		// gives 1 for EPANET.
		index = AppHelpers.IndexOfExactMatch(keyword?.ToUpper(), GetObjectKeywords(project));
		return index >= 0;
	}

	/// <summary>
	/// A null project falls back to the SWMM list.
	/// </summary>
	internal static string[] GetObjectKeywords(TBaseProject project)
	{
		if (project != null && project.IsEPANETProject)
		{
			return EpanetLinkKeywords;
		}
		return SwmmLinkKeywords;
	}

	internal static bool IsGageCategory(TBaseProject project, int code)
	{
		// Only SWMM projects have a gage code, 8, which is the index of "GAGE" in the list that
		// includes gages.
		if (project != null && !project.IsEPANETProject)
		{
			return code == 8;
		}
		return false;
	}

	internal static bool IsValidCategory(TBaseProject project, int code)
	{
		if (project != null && project.IsEPANETProject)
		{
			return code >= 0 && code < 8;
		}
		return code >= 0 && code < 7;
	}

	internal static bool IsPrimaryCategory(TBaseProject project, int code)
	{
		if (project != null && project.IsEPANETProject)
		{
			return code >= 0 && code < 4;
		}
		return code == 0;
	}

	/// <summary>
	/// Searches the full object list, so the index depends on which list GetAllKeywords picks.
	/// </summary>
	internal static bool TryFindKeywordIndex(TBaseProject project, string keyword, out int index)
	{
		index = AppHelpers.IndexOfExactMatch(keyword?.ToUpper(), GetAllKeywords(project));
		return index >= 0;
	}

	internal static string[] GetAllKeywords(TBaseProject project)
	{
		if (project != null && project.IsEPANETProject)
		{
			return EpanetObjectKeywords;
		}
		// For SWMM, the list that ends in "GAGE" is used when RequiresSWMM52 returns true; both
		// SWMM lists share indexes 0 to 7.
		if (!project.RequiresSWMM52())
		{
			return SwmmObjectKeywords;
		}
		return SwmmObjectKeywordsWithGage;
	}

	internal static Dictionary<string, int> BuildKeywordMap(TBaseProject project)
	{
		// Keys compare case-insensitively and every value is 8; a name that appears in both arrays
		// keeps a single entry.
		Dictionary<string, int> keywordMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		if (project != null && project.IsEPANETProject)
		{
			string[] array = EpanetObjectKeywords;
			foreach (string key in array)
			{
				keywordMap[key] = 8;
			}
			array = PremiseRule.ControlAttributes;
			foreach (string key2 in array)
			{
				keywordMap[key2] = 8;
			}
		}
		else
		{
			string[] array = SwmmObjectKeywordsWithGage;
			foreach (string key3 in array)
			{
				keywordMap[key3] = 8;
			}
			array = PremiseRule.ObjectAttributes;
			foreach (string key4 in array)
			{
				keywordMap[key4] = 8;
			}
		}
		return keywordMap;
	}

	private static readonly string[] SwmmLinkKeywords = new string[] { "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET" };

	private static readonly string[] SwmmObjectKeywords = new string[] { "NODE", "LINK", "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET", "SIMULATION" };

	private static readonly string[] SwmmObjectKeywordsWithGage = new string[] { "NODE", "LINK", "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET", "SIMULATION", "GAGE" };

	internal static readonly string[] EpanetLinkKeywords = new string[] { "LINK", "PIPE", "PUMP", "VALVE" };

	private static readonly string[] EpanetObjectKeywords = new string[] { "NODE", "JUNCTION", "RESERVOIR", "TANK", "LINK", "PIPE", "PUMP", "VALVE", "SYSTEM" };
}
