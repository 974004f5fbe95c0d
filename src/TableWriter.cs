/*
 * Writes the column-header blocks for sections of a text input file. Each method sends one or two
 * header lines and then a dash ruler through the Output delegate. The separator and the Output
 * delegate are taken from the input writer in the constructor, so every method writes to the same
 * sink with the same separator. Several methods add or drop columns depending on the writer's
 * version number. Some widen localized header text with InsertPadding at fixed character positions
 * so the labels stay over their dash segments. The methods share no other state and can be called
 * in any order.
 */
using System;

internal class TableWriter
{
	internal const string DashSix = "------";

	internal const string DashEight = "--------";

	internal const string DashTen = "----------";

	internal const string DashSixteen = "----------------";

	/// <summary>
	/// Sixteen characters: two semicolons and fourteen dashes. Most rulers below open with this
	/// same literal, so the name column of a ruler is 16 wide.
	/// </summary>
	internal const string LinePrefix = ";;--------------";

	/// <summary>
	/// Read once from the input writer in the constructor. Changing the writer's separator later
	/// does not affect lines this instance writes.
	/// </summary>
	internal char Separator;

	/// <summary>
	/// Every line goes through this delegate rather than straight to the writer, so assigning
	/// another delegate after construction redirects all output from these methods.
	/// </summary>
	internal Action<string> Output;

	/// <summary>
	/// Kept for its project lists (read by WriteColumnHeaders) and its version number, which
	/// decides which optional columns several methods emit.
	/// </summary>
	private SwmmInputWriter writer;

	internal TableWriter(SwmmInputWriter inputWriter)
	{
		writer = inputWriter;
		Separator = inputWriter.ColumnSeparator();
		Output = inputWriter.AddLine;
	}

	/// <summary>
	/// Writes no lines at this level; a derived class must override it for the hook to produce
	/// output.
	/// </summary>
	internal virtual void WriteEmptySection()
	{
	}

	internal virtual void WriteTitle()
	{
		// The label gets width 20 from PadWithSpaces; the ruler's first segment below is two
		// semicolons plus eighteen dashes, also 20 characters, so it lines up with the label.
		Output(AppHelpers.PadWithSpaces(20, ";;" + Localizer2.GetLocalizedString("215")) + Separator.ToString() + Localizer2.GetLocalizedString("109"));
		Output(";;------------------" + Separator.ToString() + "------------");
	}

	internal virtual void WriteColumnHeaders(out int nameWidth)
	{
		// Starts at the default name width of 16 and grows to the longest key in the project's
		// list at index 2. An empty list leaves the width at 16.
		nameWidth = 16;
		foreach (string key in writer.project.Lists[2].Keys)
		{
			if (key.Length > nameWidth)
			{
				nameWidth = key.Length;
			}
		}
		// Extra width beyond the default. Example: a longest key of 20 characters gives nameWidth
		// 20 and num 4, so 4 spaces are inserted at position 16 of each header line and 4 dashes
		// are added to the ruler's first segment.
		int num = nameWidth - 16;
		// string.Format puts the separator in place of each {0} in the localized template, so the
		// columns use whatever separator the writer chose.
		string text = string.Format(Localizer2.GetLocalizedString("8663"), Separator);
		// Positions are padded from highest to lowest (41, then 34, then 16). Inserting at a later
		// position first leaves the earlier positions pointing at the same characters; the
		// opposite order would shift them.
		InsertPadding(ref text, 41, ' ', 2);
		InsertPadding(ref text, 34, ' ', 2);
		if (num > 0)
		{
			InsertPadding(ref text, 16, ' ', num);
		}
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8664"), Separator);
		InsertPadding(ref text, 41, ' ', 2);
		InsertPadding(ref text, 34, ' ', 2);
		if (num > 0)
		{
			InsertPadding(ref text, 16, ' ', num);
		}
		Output(text);
		// Repeat(num) lengthens the 16-character name segment by the same amount as the name
		// column, so the dashes stay under the widened name. When num is zero or negative, Repeat
		// adds nothing.
		text = ";;--------------" + Repeat('-', num) + Separator.ToString() + "---------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "----------";
		Output(text);
	}

	/// <summary>
	/// Splits text at position and inserts count copies of padChar there. A count of zero or less
	/// leaves text unchanged, as does a position beyond the text length (a shorter localized header).
	/// </summary>
	private void InsertPadding(ref string text, int position, char padChar, int count)
	{
		if (count > 0 && position <= text.Length)
		{
			// A position equal to the text length is allowed: the second Substring returns an
			// empty string and the padding is appended at the end.
			string str = text.Substring(0, position);
			string str2 = text.Substring(position);
			text = str + Repeat(padChar, count) + str2;
		}
	}

	private string Repeat(char padChar, int count)
	{
		// Guards the constructor call below, which throws ArgumentOutOfRangeException on a
		// negative count. This lets callers pass a raw difference such as nameWidth - 16 without
		// checking it first.
		if (count <= 0)
		{
			return string.Empty;
		}
		return new string(padChar, count);
	}

	internal virtual void WriteDividerRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8665"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8666"), Separator);
		Output(text);
		// The ruler has the 16-wide name segment, one 16-dash column and seven 8-dash columns,
		// matching the two localized header lines above.
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------";
		Output(text);
	}

	internal void WriteSubDivider()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8665"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8667"), Separator);
		Output(text);
		// Holds six 8-dash columns, each preceded by the separator. Appending it twice gives
		// twelve such columns after the name and the 16-dash column.
		string text2 = Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------";
		text = ";;--------------" + Separator.ToString() + "----------------" + text2 + text2;
		Output(text);
	}

	internal virtual void WriteUnitsRow()
	{
		Output(string.Format(Localizer2.GetLocalizedString("8668"), Separator));
		// The first segment here is two semicolons and thirteen dashes, 15 characters, not the
		// usual 16.
		Output(";;-------------" + Separator.ToString() + "----------");
	}

	internal virtual void WriteParameterHeader()
	{
		// Literal English text, not a localized string. The label ";;Parameter   " is 14
		// characters and "Subcatchment    " is 16, matching the 14-character first ruler segment
		// and the 16-dash second segment.
		string text = ";;Parameter   " + Separator.ToString() + "Subcatchment    " + Separator.ToString() + "Monthly Adjustments";
		Output(text);
		text = ";;------------" + Separator.ToString() + "----------------" + Separator.ToString() + "--------------------------------";
		Output(text);
	}

	internal virtual void WriteValueHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8669"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8670"), Separator);
		Output(text);
		// Three 8-dash columns with leading separators. Used twice, it yields six columns after
		// the two 16-dash segments.
		string text2 = Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------";
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + text2 + text2;
		Output(text);
	}

	internal virtual void WriteRuleRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8671"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteShortRuleRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8672"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteCompactRuleRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8673"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteMinimalRuleRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8674"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteFlagColumns(out int columnCount)
	{
		string text = string.Format(Localizer2.GetLocalizedString("8675"), Separator);
		// At version 51006 or later, both header lines get one more label after a separator, so
		// the two lines stay the same shape.
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("2606");
		}
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8676"), Separator);
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("5164");
		}
		Output(text);
		text = ";;--------------";
		// columnCount is also passed back to the caller, so the caller learns how many columns the
		// header now spans: 14 at version 51006 or later, otherwise 13.
		if (writer.swmmVersionNumber >= 51006.0)
		{
			columnCount = 14;
		}
		else
		{
			columnCount = 13;
		}
		// The loop runs columnCount - 1 times because the opening ";;--------------" already
		// covers the first column. Example: 14 columns give the prefix plus 13 six-dash segments.
		for (int i = 0; i < columnCount - 1; i++)
		{
			text = text + Separator.ToString() + "------";
		}
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text += "------";
		}
		Output(text);
	}

	internal virtual void WriteFooterColumns()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8678"), Separator);
		if (writer.swmmVersionNumber >= 51006.0)
		{
			// Adds three more labels, each with its own separator, at version 51006 or later. The
			// ruler gains three matching six-dash segments further down.
			text += string.Format("{0}Ebot  {0}Wgr  {0}Umc   ", Separator);
		}
		Output(text);
		// Four 6-dash columns with leading separators, used twice for eight columns after the name
		// and the two 16-dash segments.
		string text2 = Separator.ToString() + "------" + Separator.ToString() + "------" + Separator.ToString() + "------" + Separator.ToString() + "------";
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + text2 + text2;
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + "------" + Separator.ToString() + "------" + Separator.ToString() + "------";
		}
		Output(text);
	}

	internal virtual void WriteSizeDivider()
	{
		string text;
		// An exact equality test: only version 51006 itself takes the alternate template and the
		// two-segment ruler. Both earlier and later versions use the other template and the
		// three-segment ruler.
		if (writer.swmmVersionNumber == 51006.0)
		{
			text = string.Format(Localizer2.GetLocalizedString("3714"), Separator);
		}
		else
		{
			text = string.Format(Localizer2.GetLocalizedString("8801"), Separator);
		}
		Output(text);
		if (writer.swmmVersionNumber == 51006.0)
		{
			text = $";;--------------{Separator}----------------";
		}
		else
		{
			text = $";;--------------{Separator}-------{Separator}--------";
		}
		Output(text);
	}

	internal virtual void WriteDoubleRuleRow()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8679"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8680"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteOptionalColumns(bool includeExtra)
	{
		string text = string.Format(Localizer2.GetLocalizedString("8681"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8682"), Separator);
		// With includeExtra, the second header line gets four spaces, a separator and the extra
		// localized label followed by eight spaces. The ruler then gains a 16-dash segment.
		if (includeExtra)
		{
			string str = Localizer2.GetLocalizedString("8897");
			text = text + "    " + Separator.ToString() + string.Format("{0}        ", str);
		}
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------------" + Separator.ToString() + "--------";
		if (includeExtra)
		{
			text = text + Separator.ToString() + "----------------";
		}
		Output(text);
	}

	internal virtual void WriteStatusHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8685"), Separator);
		// Inserts from the highest position to the lowest, as in WriteColumnHeaders, so each
		// insertion leaves the lower positions where they were. A localized line shorter than a
		// position is left as it is at that point.
		InsertPadding(ref text, 91, ' ', 2);
		InsertPadding(ref text, 44, ' ', 2);
		InsertPadding(ref text, 35, ' ', 2);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8686"), Separator);
		InsertPadding(ref text, 91, ' ', 2);
		InsertPadding(ref text, 44, ' ', 2);
		InsertPadding(ref text, 35, ' ', 2);
		// Again an exact match on 51006: only that version appends the first key, and every other
		// version appends the second.
		if (writer.swmmVersionNumber == 51006.0)
		{
			text += Localizer2.GetLocalizedString("7727");
		}
		else
		{
			text += Localizer2.GetLocalizedString("2939");
		}
		Output(text);
		text = ";;--------------" + Separator.ToString() + "--------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "---------" + Separator.ToString() + "---------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "-----------------------";
		Output(text);
	}

	internal virtual void WriteRowSeparator()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8683"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8684"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteWideDivider()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8687"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8688"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteKindHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8689"), Separator);
		InsertPadding(ref text, 75, ' ', 2);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8690"), Separator);
		InsertPadding(ref text, 75, ' ', 2);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------";
		Output(text);
	}

	internal virtual void WriteCodeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8691"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8692"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteSurchargeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8693"), Separator);
		// The same 4-space insertion at 91 is applied to both header lines, so their columns stay
		// aligned with each other. It is applied to the second line after its version columns are
		// added, so it acts on the complete line.
		InsertPadding(ref text, 91, ' ', 4);
		Output(text);
		text = BuildSurchargeHeaderLine();
		InsertPadding(ref text, 91, ' ', 4);
		Output(text);
		text = BuildSurchargeRuleLine();
		Output(text);
	}

	private string BuildSurchargeRuleLine()
	{
		string text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "----------";
		// The three version thresholds add up. Example: version 51012 passes the first two checks,
		// so it adds one 10-dash segment and then two more. Version 51006 exactly passes none,
		// because the first test is strictly greater. BuildSurchargeHeaderLine uses the same
		// thresholds so that labels and segments correspond.
		if (writer.swmmVersionNumber > 51006.0)
		{
			text = text + Separator.ToString() + "----------";
		}
		if (writer.swmmVersionNumber >= 51010.0)
		{
			text = text + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		}
		if (writer.swmmVersionNumber >= 51013.0)
		{
			text = text + Separator.ToString() + "----------------";
		}
		return text;
	}

	private string BuildSurchargeHeaderLine()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8694"), Separator);
		if (writer.swmmVersionNumber > 51006.0)
		{
			// Under Chinese, the label is a localized string passed to PadField with width 10.
			// Other languages use the literal "Surcharge ", which is already 10 characters,
			// matching the 10-dash segment.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				text = text + Separator.ToString() + SwmmInputWriter.PadField(10, Localizer2.GetLocalizedString("8812"), 0, 0);
			}
			else
			{
				text = text + Separator.ToString() + "Surcharge ";
			}
		}
		if (writer.swmmVersionNumber >= 51010.0)
		{
			// "RoadWidth " and "RoadSurf  " are both 10 characters, one for each of the two
			// 10-dash segments the rule line adds at the same version.
			text = text + Separator.ToString() + "RoadWidth " + Separator.ToString() + "RoadSurf  ";
		}
		if (writer.swmmVersionNumber >= 51013.0)
		{
			text = text + Separator.ToString() + "Coeff. Curve";
		}
		return text;
	}

	internal virtual void WriteFlowHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8695"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8696"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----";
		Output(text);
	}

	internal virtual void WriteLinkRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8697"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteAreaHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8698"), Separator);
		// At version 51006 or later, the header gains a fifth column after a separator, and the
		// ruler below gains a matching 10-dash segment.
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("7727");
		}
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + "----------";
		}
		Output(text);
	}

	internal virtual void WriteSlopeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8699"), Separator);
		// The padding goes in before the version columns are appended, so position 74 refers to
		// the localized base text. If it were done after, a base shorter than 74 characters could
		// take the spaces inside the appended labels.
		InsertPadding(ref text, 74, ' ', 5);
		// The two thresholds are independent and add up. Example: version 51000 passes only the
		// 50017 check and gets one extra column; 51006 or later gets two.
		if (writer.swmmVersionNumber >= 50017.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("8700");
		}
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("7773");
		}
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8701"), Separator);
		InsertPadding(ref text, 74, ' ', 5);
		if (writer.swmmVersionNumber >= 50017.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("8702");
		}
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + Localizer2.GetLocalizedString("34");
		}
		Output(text);
		text = ";;--------------" + Separator.ToString() + "------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------";
		if (writer.swmmVersionNumber >= 50017.0)
		{
			text = text + Separator.ToString() + "----------";
		}
		if (writer.swmmVersionNumber >= 51006.0)
		{
			text = text + Separator.ToString() + "----------";
		}
		Output(text);
	}

	internal virtual void WriteGroupRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8703"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8704"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteTypeRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8705"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteOutletHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8706"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8707"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal void WriteShortDivider()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8708"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteInletRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8709"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal void WriteCurveRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8710"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteTimeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8711"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8712"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------" + Separator.ToString() + "--------";
		Output(text);
	}

	internal virtual void WriteRegimeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8713"), Separator);
		Output(text);
		text = string.Format(Localizer2.GetLocalizedString("8714"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteSimpleRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8715"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal void WriteDetailRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8716"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "-----------";
		Output(text);
	}

	internal void WriteMiscRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8717"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal void WriteLossRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8718"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal void WriteStubRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8719"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------";
		Output(text);
	}

	internal virtual void WriteLengthHeader(out int nameWidth)
	{
		// Always reports the default width of 16, unlike WriteColumnHeaders, which widens it to
		// the longest project key.
		nameWidth = 16;
		string text = string.Format(Localizer2.GetLocalizedString("8720"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------";
		Output(text);
	}

	internal virtual void WriteSlopeRule()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8721"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------";
		Output(text);
	}

	internal virtual void WriteDepthHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8722"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------";
		Output(text);
	}

	internal virtual void WriteVolumeHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8723"), Separator);
		Output(text);
		text = ";;--------------" + Separator.ToString() + "----------------" + Separator.ToString() + "----------------";
		Output(text);
	}

	internal virtual void WriteHeadlossHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8543"), Separator);
		Output(text);
		// An interpolated string gives the same result as the concatenations used elsewhere;
		// {Separator} is written as the character itself.
		text = $";;--------------{Separator}----------{Separator}----------";
		Output(text);
	}

	internal virtual void WriteCoeffHeader()
	{
		string text = string.Format(Localizer2.GetLocalizedString("8557"), Separator);
		// The inner 51013 check can only run once 51009 is met, which any version of 51013 or
		// later already satisfies. Its ruler counterpart below is tested separately with the same
		// effect.
		if (writer.swmmVersionNumber >= 51009.0)
		{
			string str = Localizer2.GetLocalizedString("8898");
			// Thirteen spaces come before the separator here, and the ruler adds thirteen dashes
			// to its last segment before its separator, so the padding and dashes have the same
			// width.
			text = text + "             " + Separator.ToString() + string.Format("{0}        ", str);
			if (writer.swmmVersionNumber >= 51013.0)
			{
				text = text + Separator.ToString() + "FromPerv";
			}
		}
		Output(text);
		text = $";;--------------{Separator}----------------{Separator}-------{Separator}----------{Separator}----------{Separator}----------{Separator}----------{Separator}----------{Separator}-----------";
		if (writer.swmmVersionNumber >= 51009.0)
		{
			text = text + "-------------" + Separator.ToString() + "----------------";
		}
		if (writer.swmmVersionNumber >= 51013.0)
		{
			text = text + Separator.ToString() + "----------------";
		}
		Output(text);
	}

	internal void WriteNameHeader()
	{
		// Literal English, like WriteParameterHeader. ";;Name          " is 16 characters and
		// "Surface   " is 10, matching the 16-character prefix and the 10-dash segment below.
		Output(";;Name          " + Separator.ToString() + "Surface   " + Separator.ToString() + "Parameters");
		Output(";;--------------" + Separator.ToString() + "----------" + Separator.ToString() + "----------");
	}
}
