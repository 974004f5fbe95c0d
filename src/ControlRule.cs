/*
 * Checks one premise clause of a control rule: an object keyword (Label), an attribute, a
 * relational prefix and a value. The constructor looks the label up in the project's full object
 * keyword list, and SetCategory turns that index into a Kind that chooses how IsValidValue tests
 * the value. CheckAttribute has to run before IsValidValue, because it sets Attribute and may
 * replace CategoryCode, and the value checks read both. Reset instead forces a plain numeric
 * check. Results depend on both the project type and the running engine.
 */
using System;
using System.Text;

public class ControlRule
{
	public string Keyword;

	public string Value;

	public string Prefix;

	public string Label { get; private set; }

	public PrintQuality Kind { get; private set; }

	public int CategoryCode { get; private set; }

	public string Attribute { get; private set; }

	public bool Matched { get; private set; }

	public bool ClockTime { get; private set; }

	internal ControlRule(PCSWMM.TBaseProject project, string label)
	{
		Label = label;
		// The return value is ignored; an unknown label leaves index at -1, which SetCategory maps
		// to Value5.
		KeywordItem.TryFindKeywordIndex(project, label, out var index);
		SetCategory(project, index);
	}

	public override string ToString()
	{
		string separator = " ";
		StringBuilder result = new StringBuilder();
		if (Prefix != null)
		{
			result.Append(Prefix + separator);
		}
		if (!string.IsNullOrEmpty(Label))
		{
			result.Append(Label + separator);
		}
		result.Append(Keyword + separator + Value);
		return result.ToString();
	}

	internal void Reset()
	{
		Kind = PrintQuality.Value4;
		Keyword = Label;
		CategoryCode = -1;
	}

	/// <summary>
	/// The order of the tests matters because the ranges overlap. For a SWMM project with the gage
	/// list, "GAGE" (8) gives Value0, "NODE" (0) gives Value1, "LINK" to "OUTLET" (1 to 6) give
	/// Value2 and "SIMULATION" (7) gives Value3. For EPANET, 0 to 3 give Value1, 4 to 7 give Value2
	/// and "SYSTEM" (8) gives Value3.
	/// </summary>
	private void SetCategory(PCSWMM.TBaseProject project, int code)
	{
		CategoryCode = code;
		if (KeywordItem.IsGageCategory(project, code))
		{
			Kind = PrintQuality.Value0;
		}
		else if (KeywordItem.IsPrimaryCategory(project, code))
		{
			Kind = PrintQuality.Value1;
		}
		else if (KeywordItem.IsValidCategory(project, code))
		{
			Kind = PrintQuality.Value2;
		}
		else if (code == 7)
		{
			Kind = PrintQuality.Value3;
		}
		else if (code == 8)
		{
			Kind = PrintQuality.Value3;
		}
		else
		{
			Kind = PrintQuality.Value5;
		}
	}

	/// <summary>
	/// The prefix is stored even when it is not in the engine's operator list; the return value
	/// only reports whether it was.
	/// </summary>
	internal bool SetPrefix(string prefix)
	{
		Prefix = prefix;
		string[] array;
		if (AppContext.MainForm.IsEpanetEngine())
		{
			array = PremiseRule.PremiseOperators;
		}
		else
		{
			array = PremiseRule.ComparisonSymbols;
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == prefix)
			{
				return true;
			}
		}
		return false;
	}

	internal bool CheckAttribute(string attribute)
	{
		Matched = ValidateAttribute(attribute);
		return Matched;
	}

	private bool IsInList(string value, string[] list)
	{
		for (int i = 0; i < list.Length; i++)
		{
			if (value == list[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Value is stored before testing. Value5, and any exception such as a null Attribute in the
	/// SWMM time check, end in false.
	/// </summary>
	internal bool IsValidValue(string value)
	{
		Value = value;
		try
		{
			switch (Kind)
			{
			case PrintQuality.Value2:
				return IsValidObjectValue();
			case PrintQuality.Value3:
				return IsValidTimeValue();
			case PrintQuality.Value0:
			case PrintQuality.Value1:
			case PrintQuality.Value4:
				if (!AppHelpers.TryParseDouble(value, out var _))
				{
					return false;
				}
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	private bool IsValidObjectValue()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return IsValidEpanetObjectValue();
		}
		return IsValidSwmmObjectValue();
	}

	/// <summary>
	/// Codes 1 and 2 accept OPEN or CLOSED for STATUS, a number or clock time for TIMEOPEN and
	/// TIMECLOSED, and otherwise a number. Code 3 accepts ON or OFF for STATUS, and codes 4 to 6
	/// need a number.
	/// </summary>
	private bool IsValidSwmmObjectValue()
	{
		string upperValue = Value?.ToUpper();
		int category = CategoryCode;
		switch (category)
		{
		case 1:
		case 2:
			if (Attribute == "STATUS")
			{
				if (!(upperValue == "OPEN"))
				{
					return upperValue == "CLOSED";
				}
				return true;
			}
			if (Attribute == "TIMEOPEN" || Attribute == "TIMECLOSED")
			{
				return ScriptEditor2.IsNumberOrClockTime(upperValue);
			}
			if (!AppHelpers.TryParseDouble(upperValue, out var _))
			{
				return false;
			}
			return true;
		case 3:
			if (Attribute == "STATUS")
			{
				if (!(upperValue == "ON"))
				{
					return upperValue == "OFF";
				}
				return true;
			}
			if (!AppHelpers.TryParseDouble(upperValue, out var _))
			{
				return false;
			}
			return true;
		case 4:
		case 5:
			if (!AppHelpers.TryParseDouble(upperValue, out var _))
			{
				return false;
			}
			return true;
		case 6:
			if (!AppHelpers.TryParseDouble(upperValue, out var _))
			{
				return false;
			}
			return true;
		default:
			return false;
		}
	}

	private bool IsValidEpanetObjectValue()
	{
		string upperValue = Value?.ToUpper();
		int category = CategoryCode;
		// Only codes 4 to 7 are accepted here, and STATUS also allows ACTIVE.
		if (category >= 4 && category <= 7)
		{
			if (Attribute == "STATUS")
			{
				return upperValue == "OPEN" || upperValue == "CLOSED" || upperValue == "ACTIVE";
			}
			if (!AppHelpers.TryParseDouble(upperValue, out var _))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	private bool IsValidTimeValue()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return IsValidEpanetTimeValue();
		}
		return IsValidSwmmTimeValue();
	}

	private bool IsValidSwmmTimeValue()
	{
		// Uppercasing here lets MONTH, DAY and the other names match regardless of case; a null
		// Attribute throws, and IsValidValue catches it.
		Attribute = Attribute.ToUpper();
		switch (Attribute)
		{
		case "TIME":
			if (AppHelpers.TryParseDouble(Value, out var _))
			{
				return true;
			}
			return IsValidClockTime(Value);
		case "DATE":
			return IsValidDate(Value);
		case "MONTH":
			if (AppHelpers.TryToInt(Value, out var month) && month >= 1 && month <= 12)
			{
				return true;
			}
			return false;
		case "DAY":
			if (AppHelpers.TryToInt(Value, out var day) && day >= 1 && day <= 7)
			{
				return true;
			}
			return false;
		case "DAYOFYEAR":
			return IsValidDayOfYear(Value);
		case "CLOCKTIME":
			return IsValidClockTime(Value);
		default:
			return false;
		}
	}

	/// <summary>
	/// Expects three slash-separated parts in the order month, day, year, with month 1 to 12, day 1
	/// to 31 and a year of at least 1000; days are not checked against the length of the month.
	/// </summary>
	private bool IsValidDate(string value)
	{
		string[] parts = value?.Split('/');
		if (parts != null && parts.Length == 3)
		{
			if (!AppHelpers.TryToInt(parts[0], out var result) || result < 1 || result > 12)
			{
				return false;
			}
			if (!AppHelpers.TryToInt(parts[1], out result) || result < 1 || result > 31)
			{
				return false;
			}
			if (!AppHelpers.TryToInt(parts[2], out result) || result < 1000)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Expects two slash-separated parts, month then day, with the same ranges as in IsValidDate.
	/// </summary>
	private bool IsValidDayOfYear(string value)
	{
		string[] parts = value?.Split('/');
		if (parts != null && parts.Length == 2)
		{
			if (!AppHelpers.TryToInt(parts[0], out var result) || result < 1 || result > 12)
			{
				return false;
			}
			if (!AppHelpers.TryToInt(parts[1], out result) || result < 1 || result > 31)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Needs exactly three colon-separated parts: hours 0 to 24, and minutes and seconds 0 to 60,
	/// so a value with only hours and minutes fails.
	/// </summary>
	private bool IsValidClockTime(string value)
	{
		string[] parts = value?.Split(':');
		if (parts != null && parts.Length == 3)
		{
			if (!AppHelpers.TryToInt(parts[0], out var result) || result < 0 || result > 24)
			{
				return false;
			}
			if (!AppHelpers.TryToInt(parts[1], out result) || result < 0 || result > 60)
			{
				return false;
			}
			if (!AppHelpers.TryToInt(parts[2], out result) || result < 0 || result > 60)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	private bool IsValidEpanetTimeValue()
	{
		if (Attribute == "TIME")
		{
			return ScriptEditor2.IsNumberOrClockTime(Value);
		}
		if (Attribute == "CLOCKTIME")
		{
			return ScriptEditor2.IsNumberOrClockTime(Value);
		}
		if (!AppHelpers.TryParseDouble(Value, out var _))
		{
			return false;
		}
		return true;
	}

	private bool ValidateAttribute(string attribute)
	{
		attribute = attribute.ToUpper();
		Attribute = attribute;
		if (AppContext.MainForm.IsSwmmEngine())
		{
			// Code 1 is replaced by the code RuleLexer.GetLinkTypeCode returns for the keyword,
			// and the new code is kept for the later value check.
			if (CategoryCode == 1)
			{
				CategoryCode = RuleLexer.GetLinkTypeCode(Keyword);
			}
			switch (CategoryCode)
			{
			case 0:
				return IsInList(attribute, PremiseRule.TankAttributes);
			case 2:
				return IsInList(attribute, PremiseRule.LinkAttributes);
			case 3:
				return IsInList(attribute, PremiseRule.PumpAttributes);
			case 4:
			case 5:
			case 6:
				return IsInList(attribute, PremiseRule.LinkSettingAttributes);
			case 7:
				return IsInList(attribute, PremiseRule.TimeParameters);
			case 8:
			{
				if (attribute == "INTENSITY")
				{
					return true;
				}
				// Otherwise the attribute must start with digits that form a number from 1 to 48:
				// "24" and "6X" pass, while "0", "49" and "X6" fail.
				int digitCount = 0;
				while (digitCount < attribute.Length && char.IsDigit(attribute[digitCount]))
				{
					digitCount++;
				}
				if (digitCount == 0)
				{
					return false;
				}
				if (!AppHelpers.TryToInt(attribute.Substring(0, digitCount), out var result))
				{
					return false;
				}
				if (result <= 0 || result >= 49)
				{
					return false;
				}
				return true;
			}
			default:
				return false;
			}
		}
		switch (CategoryCode)
		{
		case 0:
		case 1:
		case 2:
			return IsInList(attribute, PremiseRule.PressureAttributes);
		case 3:
			return IsInList(attribute, PremiseRule.NodeAttributes);
		case 4:
		case 5:
		case 6:
		case 7:
			return IsInList(attribute, PremiseRule.StatusAttributes);
		case 8:
			// ClockTime is set only on this path, so it keeps its last value until a category 8
			// attribute is checked again.
			ClockTime = attribute == "CLOCKTIME";
			return IsInList(attribute, PremiseRule.DemandTimeAttributes);
		default:
			return false;
		}
	}
}
