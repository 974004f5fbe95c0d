/*
 * Defines a KeywordItem whose constructor only passes project and text to the base; its overrides
 * match no name or value and apply no mappings.
 */
using System.Collections.Generic;

public class ControlLine : KeywordItem
{
	public ControlLine(PCSWMM.TBaseProject project, string text)
		: base(project, text)
	{

	}


	internal override bool TestValue(bool flag, string value, int index)
	{
		return false;
	}


	internal override bool TestName(string name)
	{
		return false;
	}


	/// <summary>
	/// Leaves the given codes dictionary untouched.
	/// </summary>
	internal override void LoadCodes(Dictionary<string, int> codes)
	{
		return;
	}


	internal override bool ApplyMappings(Dictionary<string, string> mappings, Dictionary<string, string> otherMappings)
	{
		return false;
	}
}
