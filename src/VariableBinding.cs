/*
 * Handles one VARIABLE line of keyword input, keeping its tokens and source line number.
 * BindTarget checks the variable name in tokens[1] and the object category and name in tokens[3]
 * and tokens[4] against the project. It reports each problem through the callback and records the
 * name and type of any node or link it resolves. ApplyMappings later puts the mapped name into
 * tokens[4] and rebuilds DisplayText. TestName and TestValue compare only against the recorded
 * link.
 */
using System;
using System.Collections.Generic;

public class VariableBinding : KeywordItem
{
	private const int ValueIndex = 4;

	private string nodeName;

	private string linkName;

	private int nodeType;

	private int linkType;

	private string[] tokens;

	private int lineNumber;

	/// <summary>
	/// Built on the first IsNewValidName call from the project passed then, and reused for all
	/// later calls and projects.
	/// </summary>
	private static Dictionary<string, int> keywordMap;

	public VariableBinding(PCSWMM.TBaseProject project, string text, int lineNumber, string[] tokens)
		: base(project, text)
	{
		this.tokens = tokens;
		this.lineNumber = lineNumber;
	}

	internal override bool ApplyMappings(Dictionary<string, string> nodeMappings, Dictionary<string, string> linkMappings)
	{
		bool result = false;
		string value;
		// A recorded node name takes precedence: once it is set, the link mapping is never
		// consulted, even if the node has no mapping.
		if (!string.IsNullOrEmpty(this.nodeName))
		{
			if (nodeMappings.ContainsKey(this.nodeName))
			{
				result = true;
				nodeMappings.TryGetValue(this.nodeName, out value);
				this.tokens[4] = value;
			}
		}
		else if (!string.IsNullOrEmpty(this.linkName) && linkMappings.ContainsKey(this.linkName))
		{
			result = true;
			linkMappings.TryGetValue(this.linkName, out value);
			this.tokens[4] = value;
		}
		// DisplayText is rebuilt only when a token actually changed.
		if (result)
		{
			this.BuildDisplayText();
		}
		return result;
	}

	/// <summary>
	/// Token 0 is always replaced by the literal VARIABLE; tokens {t0, "A", "B", "C", "N1"} give
	/// "VARIABLE A B C N1".
	/// </summary>
	private void BuildDisplayText()
	{
		this.DisplayText = "VARIABLE";
		for (int i = 1; i < this.tokens.Length; i++)
		{
			this.DisplayText = this.DisplayText + " " + this.tokens[i];
		}
	}

	internal override void LoadCodes(Dictionary<string, int> codes)
	{
	}

	internal override bool TestName(string name)
	{
		return AppHelpers.EqualsIgnoreCaseTrimmed(this.linkName, name);
	}

	internal override bool TestValue(bool matchName, string name, int objType)
	{
		if (this.linkType == objType)
		{
			if (matchName && !AppHelpers.EqualsIgnoreCaseTrimmed(this.linkName, name))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	internal void BindTarget(PCSWMM.TBaseProject project, Action<string> reportError)
	{
		// At least five tokens are needed because indices 3 and 4 are read below.
		if (this.tokens != null && this.tokens.Length >= 5)
		{
			if (!VariableBinding.IsNewValidName(project, this.tokens[1]))
			{
				string arg = string.Format(Localizer2.GetLocalizedString("10661"), this.tokens[1]) + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.DisplayText + "\r\n";
				reportError.Invoke(arg);
				return;
			}
			string text = this.tokens[3];
			string text2 = this.tokens[4];
			int num;
			if (!KeywordItem.TryFindKeywordIndex(project, text, out num))
			{
				reportError.Invoke(string.Format(Localizer2.GetLocalizedString("3797"), text, this.lineNumber) + "\r\n" + this.DisplayText + "\r\n");
			}
			else if (num != 7 && this.tokens.Length < 6)
			{
				string arg2 = string.Format(Localizer2.GetLocalizedString("10660"), this.tokens[1]) + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.DisplayText + "\r\n";
				reportError.Invoke(arg2);
			}
			else if (KeywordItem.IsGageCategory(project, num))
			{
				if (project.LookupRaingage(text2) == null)
				{
					reportError.Invoke(string.Format(Localizer2.GetLocalizedString("3798"), text, text2, this.lineNumber) + "\r\n" + this.DisplayText + "\r\n");
				}
			}
			else if (KeywordItem.IsPrimaryCategory(project, num))
			{
				// The name is stored before the lookup, so a missing node is still reported and
				// can still be remapped.
				this.nodeName = text2;
				PCSWMM.TBaseNode tBaseNode = project.FindNodeInAnyList(text2);
				if (tBaseNode == null)
				{
					reportError.Invoke(string.Format(Localizer2.GetLocalizedString("3798"), text, text2, this.lineNumber) + "\r\n" + this.DisplayText + "\r\n");
				}
				else
				{
					this.nodeType = tBaseNode.ObjType;
				}
			}
			else if (KeywordItem.IsValidCategory(project, num))
			{
				this.linkName = text2;
				PCSWMM.TLink tLink = project.FindLinkInAnyList(text2);
				if (tLink == null)
				{
					reportError.Invoke(string.Format(Localizer2.GetLocalizedString("3798"), text, text2, this.lineNumber) + "\r\n" + this.DisplayText + "\r\n");
				}
				else
				{
					this.linkType = tLink.ObjType;
				}
			}
		}
		else
		{
			// With fewer than five tokens, the message uses tokens[1] when present and an empty
			// name otherwise.
			string variableName = (this.tokens != null && this.tokens.Length > 1) ? this.tokens[1] : string.Empty;
			string arg3 = string.Format(Localizer2.GetLocalizedString("10660"), variableName) + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.DisplayText + "\r\n";
			reportError.Invoke(arg3);
		}
	}

	/// <summary>
	/// Accepts only non-empty names that are not keywords and use ASCII letters, digits and
	/// underscores. For example, "Flow_2" passes and "Flow-2" fails.
	/// </summary>
	internal static bool IsNewValidName(PCSWMM.TBaseProject project, string name)
	{
		if (keywordMap == null)
		{
			keywordMap = KeywordItem.BuildKeywordMap(project);
		}
		if (!keywordMap.ContainsKey(name) && !string.IsNullOrEmpty(name))
		{
			for (int i = 0; i < name.Length; i++)
			{
				if (!VariableBinding.IsLetterOrUnderscore(name[i]) && !VariableBinding.IsDigitChar(name[i]))
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	internal static bool IsDigitChar(char c)
	{
		if (c >= '0' && c <= '9')
		{
			return true;
		}
		return false;
	}

	internal static bool IsLetterOrUnderscore(char c)
	{
		if (c >= 'a' && c <= 'z')
		{
			return true;
		}
		if (c >= 'A' && c <= 'Z')
		{
			return true;
		}
		if (c == '_')
		{
			return true;
		}
		return false;
	}
}
