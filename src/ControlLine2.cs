/*
 * Holds one action line of a control rule: an object keyword, and an attribute and value that are
 * checked against what that keyword allows. The constructor maps the keyword to a Position from
 * its index in the engine's link keyword list, and the checks below branch on that Position.
 * TryParseSettingValue records in Kind whether a setting names a PID, curve or time series.
 */
using System;
using System.Linq;
using System.Text;

public class ControlLine2
{
	public string Prefix;

	public string Name;

	public string Attribute;

	public string Value;

	public int Position { get; private set; }

	public string Keyword { get; private set; }

	public PremiseRule.ClauseRole Kind { get; private set; }

	public ControlLine2(PCSWMM.TBaseProject project, string keyword)
	{
		Keyword = keyword;
		Kind = PremiseRule.ClauseRole.Other;
		Position = -1;
		if (KeywordItem.TryFindIndex(project, keyword, out var index))
		{
			if (AppContext.MainForm.IsEpanetEngine())
			{
				// Shifts the index down by one and clamps at zero: "LINK" and "PIPE" (indexes 0
				// and 1) both give Position 3, and "PUMP" gives 4.
				index--;
				if (index < 0)
				{
					index = 0;
				}
				Position = 3 + index;
			}
			else
			{
				// For SWMM keywords, "CONDUIT" gives 8 and "PUMP" gives 9, the two Positions
				// tested in the checks below.
				Position = 8 + index;
			}
		}
	}

	internal bool IsStatusOrSetting()
	{
		if (!(Attribute == "STATUS"))
		{
			return Attribute == "SETTING";
		}
		return true;
	}

	/// <summary>
	/// STATUS accepts only OPEN or CLOSED, compared case-sensitively; any other value passes if it
	/// parses as a number or, once uppercased, is in PremiseRule.PumpStatusWords.
	/// </summary>
	internal bool TryParseValue(out bool isNumeric)
	{
		if (Attribute == "STATUS")
		{
			isNumeric = false;
			if (!(Value == "OPEN"))
			{
				return Value == "CLOSED";
			}
			return true;
		}
		if (AppHelpers.TryParseDouble(Value, out var _))
		{
			isNumeric = true;
			return true;
		}
		isNumeric = false;
		if (PremiseRule.PumpStatusWords.Contains(Value?.ToUpper()))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Position 9 allows STATUS or SETTING, Position 8 only STATUS, and every other Position only
	/// SETTING.
	/// </summary>
	internal bool IsAttributeValid()
	{
		if (Position == 9)
		{
			if (!(Attribute == "STATUS"))
			{
				return Attribute == "SETTING";
			}
			return true;
		}
		if (Position == 8)
		{
			return Attribute == "STATUS";
		}
		return Attribute == "SETTING";
	}

	internal bool TryParseSettingValue(out bool isNumeric)
	{
		if (Attribute == "SETTING")
		{
			isNumeric = false;
			switch (Value?.ToUpper())
			{
			case "PID":
				Kind = PremiseRule.ClauseRole.None;
				return true;
			case "CURVE":
				Kind = PremiseRule.ClauseRole.Else;
				return true;
			case "TIMESERIES":
				Kind = PremiseRule.ClauseRole.Then;
				return true;
			default:
				isNumeric = true;
				if (!AppHelpers.TryParseDouble(Value, out var _))
				{
					return false;
				}
				return true;
			}
		}
		isNumeric = false;
		if (Position == 9)
		{
			if (!(Value == "ON"))
			{
				return Value == "OFF";
			}
			return true;
		}
		if (Position == 8)
		{
			if (!(Value == "OPEN"))
			{
				return Value == "CLOSED";
			}
			return true;
		}
		return false;
	}

	public override string ToString()
	{
		string text = " ";
		StringBuilder stringBuilder = new StringBuilder();
		if (Prefix != null)
		{
			stringBuilder.Append(Prefix + text);
		}
		stringBuilder.Append(Keyword + text + Name + text + Value);
		return stringBuilder.ToString();
	}

	internal void ParseLine(string line)
	{
		int next = 0;
		Value = line;
		// The first token becomes the attribute, the second is skipped and the third becomes the
		// value.
		if (ScriptEditor2.TryReadToken2(line, ref next, out var token))
		{
			Attribute = token.Text().ToUpper();
			if (ScriptEditor2.TryReadToken2(line, ref next, out var token2) && ScriptEditor2.TryReadToken2(line, ref next, out var token3))
			{
				Value = token3.Text().ToUpper();
				bool isNumeric = false;
				if (TryParseSettingValue(out isNumeric))
				{
					if (isNumeric)
					{
						Kind = PremiseRule.ClauseRole.Other;
					}
					else if (ScriptEditor2.TryReadToken2(line, ref next, out token3))
					{
						// Only a PID, curve or time-series setting that is followed by a fourth
						// token takes that token, in its original case, as the value.
						switch (Kind)
						{
						case PremiseRule.ClauseRole.None:
						case PremiseRule.ClauseRole.Then:
						case PremiseRule.ClauseRole.Else:
							Value = token3.Text();
							break;
						}
					}
				}
			}
		}
		Value = line;
	}
}
