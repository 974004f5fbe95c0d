/*
 * InputLine holds one line of a compared input file: its text, where it sits in the whole
 * document, a DragState, and the LineSpan ranges that mark tokens within it. For comparison,
 * MarkDifferences walks two lines token by token with SkipToken, records spans where they differ
 * and pairs them as DragState.Value1. CompareTokens records the matching tokens instead and sets
 * DragState.Value4. HighlightIn then paints those spans into a RichTextBox. ApplyEdit takes one
 * span, reads the line's key and the text under the span, and writes that value into the loaded
 * project through a handler chosen by Section.TypeCode. SetState reports each state change to the
 * owning Section.
 */
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

internal class InputLine
{
	/// <summary>
	/// Both constructors turn tabs into single spaces, which keeps the length unchanged, so every
	/// column counted in this text matches a character of the document shown in the text box.
	/// </summary>
	private string text;

	/// <summary>
	/// Absolute position of the line's first character in the whole document; spans add it to a
	/// column to get a text box offset. Only the four-argument constructor sets it, so lines built
	/// with two arguments keep 0 here and in endOffset, length and lineNumber.
	/// </summary>
	private int startOffset;

	/// <summary>
	/// Equals startOffset plus length, so it points one past the last character, where the line
	/// break sits.
	/// </summary>
	private int endOffset;

	private int length;

	/// <summary>
	/// MarkDifferences sets this on both lines, each pointing at the other, only when it found a
	/// difference.
	/// </summary>
	internal InputLine PairedLine;

	/// <summary>
	/// May be null, and SetState, ReadKeyAt and IsPumpKeyword check for that. ReadLeadingKey,
	/// ApplyEdit and ApplyEpanetEdit read it directly, so it must be assigned before those run.
	/// </summary>
	internal ComparisonGroup Section;

	/// <summary>
	/// Spans hold absolute document offsets and lengths. The third constructor value is the running
	/// token index in MarkDifferences, 0 in CompareTokens, and -99 for a differing trailing
	/// comment.
	/// </summary>
	internal List<LineSpan> Spans;

	private DragState state;

	private int lineNumber;

	/// <summary>
	/// One callback shared by every line. RaiseActivated invokes it without a null check, so a
	/// handler must be assigned before any DragState.Value4 line raises it.
	/// </summary>
	internal static Action<InputLine> Activated;

	internal int GetStartOffset()
	{
		return startOffset;
	}

	internal int GetLength()
	{
		return length;
	}

	internal string GetText()
	{
		return text;
	}

	internal DragState GetState()
	{
		return state;
	}

	/// <summary>
	/// Every state change except ResetState goes through here, so the owning Section can keep its
	/// status in step with its lines.
	/// </summary>
	internal void SetState(DragState newState)
	{
		state = newState;
		if (Section != null)
		{
			Section.UpdateStatus(state);
		}
	}

	internal int GetLineNumber()
	{
		return lineNumber;
	}

	/// <summary>
	/// With this constructor the offsets stay 0. ContainsOffset then matches only offset 0, and
	/// HighlightIn selects an empty range for the whole line.
	/// </summary>
	public InputLine(string lineText, DragState initialState)
	{
		if (lineText.IndexOf('\t') >= 0)
		{
			lineText = lineText.Replace('\t', ' ');
		}
		text = lineText;
		// Section has not been assigned yet at this point, so this call stores the state without
		// notifying any section.
		SetState(initialState);
	}

	public InputLine(string lineText, int offset, int number, DragState initialState)
	{
		if (lineText.IndexOf('\t') >= 0)
		{
			lineText = lineText.Replace('\t', ' ');
		}
		text = lineText;
		startOffset = offset;
		length = lineText.Length;
		// Example: offset 100 and a 20-character line give endOffset 120.
		endOffset = offset + length;
		lineNumber = number;
		SetState(initialState);
	}

	internal bool ContainsOffset(int offset)
	{
		// Both ends are inclusive. With start 100 and end 120, offsets 100 through 120 match,
		// including the position of the line break.
		return startOffset <= offset && offset <= endOffset;
	}

	/// <summary>
	/// Scans the spans in list order and returns the first whose half-open range covers the offset.
	/// A span at 40 with length 5 covers 40 to 44. When nothing matches or there are no spans, the
	/// result is null and index is -1.
	/// </summary>
	internal LineSpan FindSpan(int offset, out int index)
	{
		index = -1;
		if (Spans != null && Spans.Count != 0)
		{
			for (int i = 0; i < Spans.Count; i++)
			{
				LineSpan span = Spans[i];
				if (span.GetOffset() <= offset && offset < span.GetOffset() + span.GetLength())
				{
					index = i;
					return span;
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Index is bounds-checked, so out-of-range values and a null or empty list both give null
	/// instead of throwing.
	/// </summary>
	internal LineSpan SpanAt(int index)
	{
		if (Spans != null && Spans.Count != 0)
		{
			if (index >= 0 && index < Spans.Count)
			{
				return Spans[index];
			}
			return null;
		}
		return null;
	}

	public override string ToString()
	{
		return text;
	}

	/// <summary>
	/// Finds which of the first four tokens contains the column offset, counting tokens passed over
	/// in tokenCount, 0 for the first. The first token, trimmed, is the default result. Only an
	/// offset in the second or third token can replace it with that token's text, depending on the
	/// layer type, the section and objectType. Because objectType is passed by ref, those branches
	/// can also rewrite it to 1 or 5 for the caller.
	/// </summary>
	internal string ReadKeyAt(int offset, ref int objectType)
	{
		int start = 0;
		int end = 0;
		int tokenCount = 0;
		string result = null;
		FormMain mainForm = AppContext.MainForm;
		end = SkipToken(GetText(), 0);
		if (end > 0)
		{
			result = GetText().Substring(start, end - start).Trim();
		}
		if (Section == null)
		{
			// Without a section the line cannot be interpreted further, so only the first token
			// comes back.
			return result;
		}
		// SkipToken returns its start once the text is used up, so end equal to start ends the
		// walk.
		while (end > start)
		{
			if (start <= offset && offset < end)
			{
				break;
			}
			// Offsets in the fifth or a later token give up here, after three tokens have been
			// passed over.
			if (tokenCount > 2)
			{
				return result;
			}
			tokenCount++;
			start = end;
			end = SkipToken(GetText(), start);
		}
		// The offset lies past the last token, so the first token is kept.
		if (end <= start)
		{
			return result;
		}
		if (tokenCount == 1)
		{
			if (mainForm.IsLayerTypeExtended(objectType))
			{
				if (Section.IsIndexedType())
				{
					objectType = 1;
					result = GetText().Substring(start, end - start).Trim();
				}
				else if (Section.SectionName == "Highest Flow Instability Indexes")
				{
					result = GetText().Substring(start, end - start).Trim();
				}
				else if (Section.SectionName == "Time-Step Critical Elements")
				{
					// At this point result still holds the first token, so the line's own first
					// word decides objectType before result is replaced by the second token.
					if (result == "Link")
					{
						objectType = 5;
					}
					else if (result == "Node")
					{
						objectType = 1;
					}
					result = GetText().Substring(start, end - start).Trim();
				}
			}
			else if (mainForm.IsLayerTypeEnabled(objectType) && (Section.SectionName == "Highest Continuity Errors" || Section.SectionName == "Most Frequent Nonconverging Nodes"))
			{
				result = GetText().Substring(start, end - start).Trim();
			}
		}
		else if (tokenCount == 2)
		{
			if (mainForm.IsLayerTypeExtended(objectType))
			{
				if (Section.IsIndexedType())
				{
					objectType = 1;
					result = GetText().Substring(start, end - start).Trim();
				}
			}
			else if (objectType == 0 && (Section.TypeCode == 5 || Section.TypeCode == 9))
			{
				objectType = 1;
				result = GetText().Substring(start, end - start).Trim();
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the line's prefix of one, two or three tokens, as Section.CompareType asks, and
	/// reports how many tokens it used. The prefix keeps the spaces that follow it, so callers trim
	/// it. Example: a two-key line "P1  J1  J2" gives "P1  J1  " with keyCount 2.
	/// </summary>
	internal string ReadLeadingKey(out int keyCount)
	{
		int start = 0;
		int end = 0;
		FormMain mainForm = AppContext.MainForm;
		CompareSectionType compareType = Section.CompareType;
		// On the IsEpanetEngine branch, the first character of the line can override the section's
		// own key count for section codes 11 and 21.
		if (GetText() != null && GetText().Length > 0 && mainForm.IsEpanetEngine())
		{
			if (Section.TypeCode == 11 && GetText()[0] == 'P')
			{
				compareType = CompareSectionType.ThreeKey;
			}
			else if (Section.TypeCode == 21 && (GetText()[0] == 'P' || GetText()[0] == 'R'))
			{
				compareType = CompareSectionType.TwoKey;
			}
		}
		keyCount = 1;
		end = SkipToken(GetText(), start);
		if (compareType == CompareSectionType.TwoKey)
		{
			// For section 46 the named keywords return only the first token, and keyCount is left
			// at 1.
			if (Section.TypeCode == 46 && mainForm.IsSwmmEngine())
			{
				string firstToken = GetText().Substring(0, end);
				string keyword = firstToken.Trim().ToUpper();
				if (keyword == "TIMESERIES" || keyword == "FILE" || keyword == "SNOWMELT")
				{
					return firstToken;
				}
			}
			keyCount = 2;
			end = SkipToken(GetText(), end);
		}
		else if (compareType == CompareSectionType.ThreeKey)
		{
			keyCount = 3;
			int middle = SkipToken(GetText(), end);
			end = SkipToken(GetText(), middle);
			// A missing third token means end did not move past middle. The key then drops back to
			// the first token alone; "PATTERN P1" gives "PATTERN " with keyCount 1.
			if (end == middle)
			{
				keyCount = 1;
				end = SkipToken(GetText(), start);
			}
		}
		return GetText().Substring(start, end);
	}

	/// <summary>
	/// Only lines in DragState.Value4 notify listeners; any other state does nothing.
	/// </summary>
	internal void RaiseActivated()
	{
		if (GetState() == DragState.Value4)
		{
			Activated(this);
		}
	}

	/// <summary>
	/// Each range is a document offset, so the RichTextBox must hold the same text that the offsets
	/// were counted against. Value3 paints the whole line. Value1 paints the whole line and then
	/// its spans on top, so the spans stay visible. Value4 paints only its spans. Other states
	/// leave the box unchanged.
	/// </summary>
	internal void HighlightIn(RichTextBox textBox)
	{
		LineSpan span = null;
		switch (GetState())
		{
		case DragState.Value3:
			textBox.Select(startOffset, length);
			textBox.SelectionBackColor = RemovedColor;
			break;
		case DragState.Value1:
			textBox.Select(startOffset, length);
			textBox.SelectionBackColor = ChangedColor;
			if (Spans == null)
			{
				break;
			}
			for (int i = 0; i < Spans.Count; i++)
			{
				span = Spans[i];
				textBox.Select(span.GetOffset(), span.GetLength());
				textBox.SelectionBackColor = ChangedSpanColor;
			}
			break;
		case DragState.Value4:
			if (Spans != null)
			{
				for (int j = 0; j < Spans.Count; j++)
				{
					span = Spans[j];
					textBox.Select(span.GetOffset(), span.GetLength());
					textBox.SelectionBackColor = MatchColor;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Replaces any earlier spans with a new list holding just this one.
	/// </summary>
	internal void SetSingleSpan(LineSpan span)
	{
		Spans = new List<LineSpan>();
		Spans.Add(span);
	}

	/// <summary>
	/// Walks both strings in lockstep and adds a span on this line for each pair of tokens that are
	/// equal, either as text or as the same plain number ("10.0" against "10"). Span offsets are
	/// positions in first plus startOffset plus offsetShift. Walking stops when either string runs
	/// out. If resetSpans is false, Spans must already exist. If nothing matched, the state is left
	/// alone and DragState.Value0 comes back. Example: "J1 10.0 5" against "J1 10 6" gives two
	/// spans.
	/// </summary>
	internal DragState CompareTokens(string first, string second, int offsetShift, bool resetSpans)
	{
		bool matched = false;
		DragState result = DragState.Value0;
		if (resetSpans)
		{
			Spans = new List<LineSpan>();
		}
		int position1 = 0;
		int position2 = 0;
		while (true)
		{
			int end1 = SkipToken(first, position1);
			int end2 = SkipToken(second, position2);
			if (end1 <= position1 || end2 <= position2)
			{
				break;
			}
			string token1 = first.Substring(position1, end1 - position1).Trim();
			string token2 = second.Substring(position2, end2 - position2).Trim();
			if (token1 == token2)
			{
				// In sections where IsProjectType5 holds, pump keywords that appear on both lines
				// do not count as a match.
				if (!IsPumpKeyword(token1))
				{
					LineSpan item = new LineSpan(position1 + startOffset + offsetShift, end1 - position1, 0);
					Spans.Add(item);
					matched = true;
				}
			}
			else if (IsPlainNumber(token1) && IsPlainNumber(token2) && AppHelpers.TryParseDouble(token1, out var number1) && AppHelpers.TryParseDouble(token2, out var number2) && number1 == number2)
			{
				LineSpan item2 = new LineSpan(position1 + startOffset + offsetShift, end1 - position1, 0);
				Spans.Add(item2);
				matched = true;
			}
			position1 = end1;
			position2 = end2;
		}
		if (!matched)
		{
			return result;
		}
		SetState(DragState.Value4);
		return DragState.Value4;
	}

	/// <summary>
	/// Case-insensitive match of HEAD, POWER, SPEED or PATTERN, applied only when the section
	/// reports IsProjectType5; everywhere else it returns false.
	/// </summary>
	private bool IsPumpKeyword(string token)
	{
		if (Section != null && Section.IsProjectType5())
		{
			if (string.IsNullOrEmpty(token))
			{
				return false;
			}
			token = token.ToUpper().Trim();
			if (token == "HEAD")
			{
				return true;
			}
			if (token == "POWER")
			{
				return true;
			}
			if (token == "SPEED")
			{
				return true;
			}
			if (token == "PATTERN")
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Accepts characters for which char.IsNumber is true plus at most one '.'. "12.5" passes,
	/// "1.2.3", "-3" and "1e5" fail, and a lone "." passes.
	/// </summary>
	private bool IsPlainNumber(string token)
	{
		if (string.IsNullOrEmpty(token))
		{
			return false;
		}
		int pointCount = 0;
		for (int i = 0; i < token.Length; i++)
		{
			char c = token[i];
			if (c == '.')
			{
				if (pointCount > 0)
				{
					return false;
				}
				pointCount++;
			}
			else if (!char.IsNumber(c))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Compares this line with other from the same column startPosition on both. It rebuilds both
	/// span lists and numbers token pairs upward from firstIndex. Pairs that differ get a span on
	/// each line, except plain numbers of equal value. When one line runs out of tokens, the rest
	/// of the longer line becomes one span. The shorter line also gets a span over its trailing
	/// text, but only if it reaches that column and has nothing but spaces from there on.
	/// </summary>
	internal void MarkDifferences(InputLine other, int startPosition, int firstIndex)
	{
		LineSpan span = null;
		Spans = new List<LineSpan>();
		other.Spans = new List<LineSpan>();
		string ownText = GetText();
		string otherText = other.GetText();
		string otherComment = null;
		string ownComment;
		otherComment = (ownComment = null);
		// On this engine branch, a trailing ';' comment is cut off both lines first, so it is
		// compared as a whole rather than token by token.
		if (AppContext.MainForm.IsEpanetEngine())
		{
			ownComment = SplitOffComment(ref ownText);
			otherComment = SplitOffComment(ref otherText);
		}
		int index = firstIndex;
		int otherPosition = startPosition;
		int ownPosition = startPosition;
		bool changed = false;
		while (true)
		{
			int ownEnd = SkipToken(ownText, ownPosition);
			int otherEnd = SkipToken(otherText, otherPosition);
			if (ownEnd <= ownPosition)
			{
				if (otherEnd > otherPosition)
				{
					string extraOther = otherText.Substring(otherPosition, otherEnd - otherPosition).Trim();
					if (extraOther.Length > 0)
					{
						span = new LineSpan(otherPosition + other.startOffset, otherText.Length - otherPosition, index);
						other.Spans.Add(span);
						// Example: own "J1 5" against other "J1 5 7" marks "7" at column 5 on
						// other. Own is only 4 long, so it gets no span.
						if (otherPosition < ownText.Length && string.IsNullOrEmpty(ownText.Substring(otherPosition).Trim()))
						{
							span = new LineSpan(otherPosition + startOffset, ownText.Length - otherPosition, index);
							Spans.Add(span);
						}
						changed = true;
					}
				}
				break;
			}
			if (otherEnd <= otherPosition)
			{
				string extraOwn = ownText.Substring(ownPosition, ownEnd - ownPosition).Trim();
				if (extraOwn.Length > 0)
				{
					span = new LineSpan(ownPosition + startOffset, ownText.Length - ownPosition, index);
					Spans.Add(span);
					if (ownPosition < otherText.Length && string.IsNullOrEmpty(otherText.Substring(ownPosition).Trim()))
					{
						span = new LineSpan(ownPosition + other.startOffset, otherText.Length - ownPosition, index);
						other.Spans.Add(span);
					}
					changed = true;
				}
				break;
			}
			string ownToken = ownText.Substring(ownPosition, ownEnd - ownPosition).Trim();
			string otherToken = otherText.Substring(otherPosition, otherEnd - otherPosition).Trim();
			if (ownToken != otherToken)
			{
				bool different = true;
				if (IsPlainNumber(ownToken) && IsPlainNumber(otherToken) && AppHelpers.TryParseDouble(ownToken, out var ownNumber) && AppHelpers.TryParseDouble(otherToken, out var otherNumber) && ownNumber == otherNumber)
				{
					different = false;
				}
				if (different)
				{
					span = new LineSpan(ownPosition + startOffset, ownEnd - ownPosition, index);
					Spans.Add(span);
					span = new LineSpan(otherPosition + other.startOffset, otherEnd - otherPosition, index);
					other.Spans.Add(span);
					changed = true;
				}
			}
			ownPosition = ownEnd;
			otherPosition = otherEnd;
			index++;
		}
		if (otherComment != null && ownComment != null && otherComment != ownComment)
		{
			// The +1 skips the ';', so the span starts at the first comment character. A comment
			// present on only one side is not marked.
			span = new LineSpan(ownText.Length + startOffset + 1, ownComment.Length, -99);
			Spans.Add(span);
			span = new LineSpan(otherText.Length + other.startOffset + 1, otherComment.Length, -99);
			other.Spans.Add(span);
			changed = true;
		}
		// Any difference pairs the two lines as DragState.Value1. With no difference, an other
		// line in DragState.Value3 moves both lines to DragState.Value2.
		if (changed)
		{
			SetState(DragState.Value1);
			PairedLine = other;
			other.PairedLine = this;
			other.SetState(DragState.Value1);
		}
		else if (other.GetState() == DragState.Value3)
		{
			other.SetState(DragState.Value2);
			SetState(DragState.Value2);
		}
	}

	/// <summary>
	/// Splits at the first ';' found after column 0. It returns the text after it and leaves the
	/// text before it in lineText. If there is no ';', or it sits at column 0, the line is
	/// unchanged and the result is null. Example: "J1 10 ;main" gives "main" and leaves "J1 10 ".
	/// </summary>
	private string SplitOffComment(ref string lineText)
	{
		string result = null;
		int separatorIndex = lineText.IndexOf(';');
		if (separatorIndex > 0)
		{
			result = lineText.Substring(separatorIndex + 1);
			lineText = lineText.Substring(0, separatorIndex);
		}
		return result;
	}

	/// <summary>
	/// Returns where the next token starts: it skips leading spaces, one token, then the spaces
	/// after it. A token that opens with '"' runs to the closing quote, or to the end if that quote
	/// is missing. `"My Node" 5` from 0 returns 10. A run of trailing spaces still advances, giving
	/// a token that trims to empty. Only ' ' separates tokens, and lineText must not be null.
	/// </summary>
	internal static int SkipToken(string lineText, int start)
	{
		int position = start;
		for (; position < lineText.Length && lineText[position] == ' '; position++)
		{
		}
		if (position < lineText.Length && lineText[position] == '"')
		{
			for (position++; position < lineText.Length && lineText[position] != '"'; position++)
			{
			}
			if (position < lineText.Length && lineText[position] == '"')
			{
				position++;
			}
		}
		else
		{
			while (position < lineText.Length)
			{
				if (lineText[position] == ' ')
				{
					break;
				}
				position++;
			}
		}
		while (position < lineText.Length && lineText[position] == ' ')
		{
			position++;
		}
		return position;
	}

	/// <summary>
	/// Skips tokenCount tokens and returns the rest of the line, with position set to where that
	/// rest begins. If there are fewer tokens, position ends at the text length and the result is
	/// empty. Null or empty text comes back as is, with position 0.
	/// </summary>
	internal string SubstringAfterTokens(int tokenCount, out int position)
	{
		position = 0;
		if (string.IsNullOrEmpty(GetText()))
		{
			return GetText();
		}
		for (int i = 0; i < tokenCount; i++)
		{
			int next = SkipToken(GetText(), position);
			position = next;
		}
		return GetText().Substring(position);
	}

	/// <summary>
	/// The span's absolute offset minus this line's start gives the column, so the span must lie
	/// within this line. Section.TypeCode picks the target object and setter, and span.GetField()
	/// is passed as the field selector. Codes with no case, missing objects or rejected values
	/// leave changed false. Only a change marks the project and refreshes the status display.
	/// </summary>
	internal void ApplyEdit(LineSpan span)
	{
		FormMain mainForm = AppContext.MainForm;
		TProject project = mainForm.GetProject();
		bool changed = false;
		TNode node;
		TLink link;
		string[] fields;
		// Splitting on spaces with empty entries removed does not respect quotes. The cases that
		// need quoted ids use SplitQuotedFields into tokens instead.
		char[] separator = new char[1] { ' ' };
		List<string> tokens = new List<string>();
		if (mainForm.IsEpanetEngine())
		{
			ApplyEpanetEdit(span);
			return;
		}
		if (project == null)
		{
			return;
		}
		// This variable is reused: it first receives the key count, then serves as the ref counter
		// for SplitQuotedFields, and in case 56 it becomes a zero-based column.
		int index = default(int);
		string key = ReadLeadingKey(out index).Trim();
		string value = GetText().Substring(span.GetOffset() - GetStartOffset(), span.GetLength()).Trim();
		switch (Section.TypeCode)
		{
		case 1:
		{
			// The key is prefix-matched against FieldCatalog.OptionKeywordList, and a negative
			// result leaves the options untouched.
			int optionIndex = AppHelpers.FindPrefixIndex(key, FieldCatalog.OptionKeywordList, 17);
			if (optionIndex >= 0)
			{
				project.Options.Data[optionIndex] = value;
				changed = true;
			}
			break;
		}
		case 2:
			changed = SwmmFieldWriter.SetRaingageField(project.FindRaingage(key), span.GetField(), value);
			break;
		case 3:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetHydrographField(project.FindHydrograph(fields[0]), fields, span.GetField(), value);
			break;
		}
		case 4:
			changed = SwmmFieldWriter.SetEvaporationField(project.Climatology, key, span.GetField(), value);
			break;
		case 5:
			changed = SwmmFieldWriter.SetSubcatchMainField(project.FindSubcatch(key), span.GetField(), value);
			break;
		case 6:
			changed = SwmmFieldWriter.SetSubcatchParameterField(project.FindSubcatch(key), span.GetField(), value);
			break;
		case 7:
			changed = SwmmFieldWriter.SetSubcatchInfiltrationField(project.FindSubcatch(key), span.GetField(), value);
			break;
		case 8:
			changed = SwmmFieldWriter.SetAquiferField(project.FindAquifer(key), span.GetField(), value);
			break;
		case 9:
			changed = SwmmFieldWriter.SetSubcatchGroundwaterField(project.FindSubcatch(key), span.GetField(), value);
			break;
		case 10:
		{
			node = project.FindNodeInList(4, key);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, null);
			}
			break;
		}
		case 11:
		{
			node = project.FindNodeInList(5, key);
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, fields);
			}
			break;
		}
		case 12:
		{
			node = project.FindNodeInList(7, key);
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, fields);
			}
			break;
		}
		case 13:
		{
			node = project.FindNodeInList(6, key);
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, fields);
			}
			break;
		}
		case 14:
			link = project.FindLink(8, key);
			if (link != null)
			{
				changed = link.TrySetField(span.GetField(), value, null);
			}
			break;
		case 15:
			link = project.FindLink(9, key);
			if (link != null)
			{
				changed = link.TrySetField(span.GetField(), value, null);
			}
			break;
		case 16:
			link = project.FindLink(10, key);
			if (link != null)
			{
				changed = link.TrySetField(span.GetField(), value, null);
			}
			break;
		case 17:
			link = project.FindLink(11, key);
			if (link != null)
			{
				changed = link.TrySetField(span.GetField(), value, null);
			}
			break;
		case 18:
		{
			link = project.FindLink(12, key);
			if (link != null)
			{
				fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
				// The fifth whitespace field of the line goes to TrySetField as its extra
				// argument, so the line needs at least five fields.
				changed = link.TrySetField(span.GetField(), value, fields[4]);
			}
			break;
		}
		case 19:
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			link = project.FindAnyLink(key);
			changed = SwmmFieldWriter.SetLinkTypeField(link, fields[1], span.GetField(), value);
			break;
		case 21:
			link = project.FindLink(8, key);
			changed = SwmmFieldWriter.SetLinkSecondaryField(link, span.GetField(), value);
			break;
		case 23:
			changed = SwmmFieldWriter.SetPollutantField(project.FindPollutant(key), span.GetField(), value);
			break;
		case 24:
			changed = SwmmFieldWriter.SetLanduseField(project.FindLanduse(key), span.GetField(), value);
			break;
		case 25:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetLanduseBuildupField(project.FindLanduse(fields[0]), fields[1], span.GetField(), value);
			break;
		}
		case 26:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetLanduseWashoffField(project.FindLanduse(fields[0]), fields[1], span.GetField(), value);
			break;
		}
		case 27:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetSubcatchLandUsePercent(project.FindSubcatch(fields[0]), fields[1], value);
			break;
		}
		case 28:
		{
			AppHelpers.SplitQuotedFields(GetText(), ref tokens, ref index);
			node = project.FindNodeById(tokens[0]);
			// Here the key is the second quote-aware token, not the prefix from ReadLeadingKey.
			key = tokens[1];
			changed = SwmmFieldWriter.SetNodeInflow(node, key, span.GetField(), value);
			break;
		}
		case 29:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			node = project.FindNodeById(fields[0]);
			changed = SwmmFieldWriter.SetNodeDryWeatherInflow(node, fields[1], span.GetField(), value);
			break;
		}
		case 31:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			node = project.FindNodeById(fields[0]);
			changed = SwmmFieldWriter.SetNodeInflowArea(node, value);
			break;
		}
		case 32:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetSubcatchPollutantLoading(project.FindSubcatch(fields[0]), fields[1], value);
			break;
		}
		case 37:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetMapDimensionField(project, fields[0], span.GetField(), value);
			break;
		}
		case 38:
		{
			node = project.FindNodeById(key);
			changed = SwmmFieldWriter.SetBaseNodeField(node, span.GetField(), value);
			break;
		}
		case 41:
			changed = SwmmFieldWriter.SetRaingageCoordinate(project.FindRaingage(key), span.GetField(), value);
			break;
		case 43:
			changed = SwmmFieldWriter.SetMapBackdropField(project.Backdrop, key, span.GetField(), value);
			break;
		case 46:
		{
			AppHelpers.SplitQuotedFields(GetText(), ref tokens, ref index);
			changed = SwmmFieldWriter.SetClimatologyTimeseries(project.Climatology, tokens, span.GetField(), value);
			break;
		}
		case 47:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetSnowpackField(project.FindSnowpack(fields[0]), fields[1], span.GetField(), value);
			break;
		}
		case 48:
		{
			AppHelpers.SplitQuotedFields(GetText(), ref tokens, ref index);
			node = project.FindNodeById(tokens[0]);
			key = tokens[1];
			changed = SwmmFieldWriter.SetNodeTreatment(node, key, value);
			break;
		}
		case 49:
			changed = ApplyObjectValue(project);
			break;
		case 50:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetLidLayerField(project.FindLidControl(fields[0]), fields, span.GetField(), value);
			break;
		}
		case 51:
		{
			AppHelpers.SplitQuotedFields(GetText(), ref tokens, ref index);
			changed = SwmmFieldWriter.SetLidUnitField(project.FindSubcatch(tokens[0]), tokens[1], span.GetField(), value);
			break;
		}
		case 52:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetGwFlowEquation(project.FindSubcatch(fields[0]), fields[1], value);
			break;
		}
		case 53:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetClimatologyAdjustment(project, fields, span.GetField(), value);
			break;
		}
		case 55:
		{
			TStreet street = project.FindStreet(key);
			if (street != null)
			{
				changed = street.SetDataField(span.GetField(), value);
			}
			break;
		}
		case 56:
			link = project.FindLink(8, key);
			if (link != null && link.Inlet != null)
			{
				// The span's field is treated as 1-based while the inlet property table is
				// 0-based; field 3 selects entry 2.
				index = span.GetField() - 1;
				changed = SwmmFieldWriter.ApplyLinkValue(5, link, FormInletUsage.GetInletProperties()[index], index, value, true);
			}
			break;
		case 57:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			TInlet inlet = project.FindInlet(fields[0]);
			if (inlet != null)
			{
				changed = inlet.SetParameter(fields, span.GetField(), value);
			}
			break;
		}
		case 58:
		{
			fields = GetText().Split(separator, StringSplitOptions.RemoveEmptyEntries);
			changed = SwmmFieldWriter.SetSeasonalPatternField(project.FindSubcatch(fields[0]), fields[1], value);
			break;
		}
		}
		if (changed)
		{
			project.SetHasChanged(false);
			mainForm.RefreshStatusSafe(true);
		}
	}

	/// <summary>
	/// Looks up the object named on the line and hands it the line's third token through
	/// SwmmFieldWriter.SetObjectField; if no object is found, nothing is written.
	/// </summary>
	private bool ApplyObjectValue(TBaseProject project)
	{
		string value;
		TObject target = ResolveObject(project, out value);
		if (target != null)
		{
			return SwmmFieldWriter.SetObjectField(target, value);
		}
		return false;
	}

	/// <summary>
	/// Reads a quote-aware "kind id value" line; the kind "subcatch", "node", "link" or "gage" is
	/// matched case-insensitively. Example: "Node J1 12.5" looks up J1 with FindNodeInAnyList and
	/// yields "12.5". The value is set whenever three tokens are present, even if the kind is
	/// unknown or no object is found.
	/// </summary>
	internal TObject ResolveObject(TBaseProject project, out string value)
	{
		List<string> tokens = SplitTokens();
		TObject result = null;
		value = null;
		if (tokens.Count > 2 && project != null)
		{
			value = tokens[2];
			string objectKind = tokens[0]?.ToLower();
			if (objectKind == "subcatch")
			{
				result = project.FindSubcatch(tokens[1]);
			}
			else if (objectKind == "node")
			{
				result = project.FindNodeInAnyList(tokens[1]);
			}
			else if (objectKind == "link")
			{
				result = project.FindAnyLink(tokens[1]);
			}
			else if (objectKind == "gage")
			{
				result = project.FindRaingage(tokens[1]);
			}
		}
		return result;
	}

	/// <summary>
	/// Mirrors ApplyEdit for the project returned by GetEpanetProject, using the same key and span
	/// value extraction and the same change handling. The codes listed together near the end, and
	/// any code with no case, change nothing.
	/// </summary>
	private void ApplyEpanetEdit(LineSpan span)
	{
		bool changed = false;
		FormMain mainForm = AppContext.MainForm;
		TProject2 project = mainForm.GetEpanetProject();
		TBaseNode node;
		TLink link;
		if (project == null)
		{
			return;
		}
		int keyCount = default(int);
		string key = ReadLeadingKey(out keyCount).Trim();
		string value = GetText().Substring(span.GetOffset() - GetStartOffset(), span.GetLength()).Trim();
		switch (Section.TypeCode)
		{
		case 99:
			changed = ApplyReactionOption(project, value);
			break;
		case 1:
			node = project.LookupNode(0, key);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, null);
			}
			break;
		case 2:
			node = project.LookupNode(1, key);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, null);
			}
			break;
		case 3:
			node = project.LookupNode(2, key);
			if (node != null)
			{
				changed = node.SetFieldValue(span.GetField(), value, null);
			}
			break;
		case 4:
			link = project.FindLink(3, key);
			if (link != null)
			{
				changed = link.TrySetField(span.GetField(), value, null);
			}
			break;
		case 5:
			link = project.FindLink(4, key);
			if (link != null)
			{
				// Columns 1 and 2 are set directly; beyond them, ApplyPumpOption resolves the
				// field from the keyword and value pair around the span.
				changed = ((span.GetField() <= 2) ? link.TrySetField(span.GetField(), value, null) : ApplyPumpOption(link, span));
			}
			break;
		case 6:
			link = project.FindLink(5, key);
			if (link != null)
			{
				// For column 5, the token before the span is passed along with the value; key is
				// reused to carry it.
				key = ((span.GetField() == 5) ? GetPrecedingToken(span) : null);
				changed = link.TrySetField(span.GetField(), value, key);
			}
			break;
		case 11:
			changed = ApplyReactionLine(project);
			break;
		case 12:
		{
			node = project.LookupNode(0, key);
			// Whatever column was edited, this section always writes entry 9 of
			// JunctionColumnList.
			int fieldIndex = 9;
			if (node != null)
			{
				changed = SwmmFieldWriter.SetNodeField(0, node, ModelConstants.JunctionColumnList()[fieldIndex], fieldIndex, value);
			}
			break;
		}
		case 13:
			changed = ApplyNodeSecondaryField(project, span.GetField(), key, value);
			break;
		case 16:
			changed = ApplyNodePrimaryField(project, key, value);
			break;
		case 17:
			changed = ApplyLinkCurveField(project, key, value);
			break;
		case 18:
			changed = ApplyQualityField(project);
			break;
		case 19:
			changed = ApplyTankField(project, span.GetField(), key, value);
			break;
		case 21:
			changed = ApplyKeyedOption(project);
			break;
		case 22:
			changed = ApplyOptionLine(project, key, value);
			break;
		case 24:
			node = project.FindNodeInAnyList(key);
			changed = SwmmFieldWriter.SetBaseNodeField(node, span.GetField(), value);
			break;
		case 29:
			changed = ApplyObjectValue(project);
			break;
		case 7:
		case 8:
		case 9:
		case 10:
		case 14:
		case 15:
		case 20:
		case 23:
		case 25:
		case 26:
		case 27:
		case 28:
			break;
		}
		if (changed)
		{
			project.SetHasChanged(false);
			mainForm.RefreshStatusSafe(true);
		}
	}

	/// <summary>
	/// Column 1 maps to tank field 12 and column 2 to field 13; any other column returns false
	/// without touching the node.
	/// </summary>
	private bool ApplyTankField(TProject2 project, int column, string id, string value)
	{
		TBaseNode node = project.LookupNode(2, id);
		int fieldIndex;
		if (column == 1)
		{
			fieldIndex = 12;
		}
		else
		{
			if (column != 2)
			{
				return false;
			}
			fieldIndex = 13;
		}
		if (node != null && fieldIndex > 0 && SwmmFieldWriter.SetNodeField(node.ObjType, node, ModelConstants.TankColumnList()[fieldIndex], fieldIndex, value))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Needs at least three quote-aware tokens: keyword, id, value. The keyword is prefix-matched
	/// against ModelConstants.QualityKeywords. Results 4 and 5 write pipe fields 10 and 11, 6
	/// writes tank field 14, and anything else returns false.
	/// </summary>
	private bool ApplyQualityField(TProject2 project)
	{
		int index = 0;
		List<string> tokens = SplitTokens();
		TLink link;
		TBaseNode node;
		if (tokens.Count >= 3)
		{
			index = AppHelpers.FindPrefixIndex(tokens[0], ModelConstants.QualityKeywords, 4);
			if (index == 4)
			{
				link = project.FindLink(3, tokens[1]);
				index = 10;
				if (link != null)
				{
					return SwmmFieldWriter.ApplyLinkValue(link.ObjType, link, ModelConstants.PipeColumnList()[index], index, tokens[2], false);
				}
			}
			else if (index == 5)
			{
				link = project.FindLink(3, tokens[1]);
				index = 11;
				if (link != null)
				{
					return SwmmFieldWriter.ApplyLinkValue(link.ObjType, link, ModelConstants.PipeColumnList()[index], index, tokens[2], false);
				}
			}
			else if (index == 6)
			{
				node = project.LookupNode(2, tokens[1]);
				index = 14;
				if (node != null)
				{
					return SwmmFieldWriter.SetNodeField(node.ObjType, node, ModelConstants.TankColumnList()[index], index, tokens[2]);
				}
			}
		}
		return false;
	}

	private bool ApplyLinkCurveField(TProject2 project, string id, string value)
	{
		TLink link = project.FindAnyLink(id);
		if (TryGetLinkCurveField(link, out var field, out var fieldIndex))
		{
			return SwmmFieldWriter.ApplyLinkValue(link.ObjType, link, field, fieldIndex, value, false);
		}
		return false;
	}

	/// <summary>
	/// Only pumps (ObjType 4, field 7) and valves (ObjType 5, field 10) have a curve field here; a
	/// null link or any other type gives false.
	/// </summary>
	private bool TryGetLinkCurveField(TLink link, out FieldCatalog.FieldDefinition field, out int fieldIndex)
	{
		field = null;
		fieldIndex = -1;
		if (link == null)
		{
			return false;
		}
		if (link.ObjType == 4)
		{
			fieldIndex = 7;
			field = ModelConstants.PumpColumnList()[fieldIndex];
			return true;
		}
		if (link.ObjType == 5)
		{
			fieldIndex = 10;
			field = ModelConstants.ValveColumnList()[fieldIndex];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds an offset for the column to the node's secondary index: column 1 adds 2, column 3 adds
	/// 1, column 2 adds nothing. With a base of 5 that gives 7, 6 and 5. Other columns, a
	/// non-positive index and missing definitions all return false.
	/// </summary>
	private bool ApplyNodeSecondaryField(TProject2 project, int column, string id, string value)
	{
		TBaseNode node = project.FindNodeInAnyList(id);
		if (node != null)
		{
			FieldCatalog.FieldDefinition[] fields = node.GetFieldDefinitions();
			int fieldIndex = node.GetSecondaryIndex();
			if (column == 1)
			{
				fieldIndex += 2;
			}
			else if (column == 3)
			{
				fieldIndex++;
			}
			else if (column != 2)
			{
				return false;
			}
			if (fieldIndex > 0 && fields != null)
			{
				return SwmmFieldWriter.SetNodeField(node.ObjType, node, fields[fieldIndex], fieldIndex, value);
			}
		}
		return false;
	}

	/// <summary>
	/// The index comes from node.GetPrimaryIndex(), while the field definition is always entry 10
	/// of JunctionColumnList.
	/// </summary>
	private bool ApplyNodePrimaryField(TBaseProject project, string id, string value)
	{
		TBaseNode node = project.FindNodeInAnyList(id);
		if (node != null)
		{
			int fieldIndex = node.GetPrimaryIndex();
			if (fieldIndex > 0)
			{
				return SwmmFieldWriter.SetNodeField(node.ObjType, node, ModelConstants.JunctionColumnList()[10], fieldIndex, value);
			}
		}
		return false;
	}

	/// <summary>
	/// Works whether the span covers the keyword or its value. On a keyword, the value is the next
	/// token after the span, and a missing one gives -1. On a value, the keyword is the token
	/// before the span. In "P1 J1 J2 HEAD C1", clicking either "HEAD" or "C1" sets the HEAD field
	/// to "C1". A field index of 0 or below returns false.
	/// </summary>
	private bool ApplyPumpOption(TLink link, LineSpan span)
	{
		int position = span.GetOffset() - GetStartOffset();
		string fieldValue = GetText().Substring(position, span.GetLength()).Trim();
		string rest;
		int fieldIndex;
		if (InpFileLoader.TryGetLinkFieldIndex(fieldValue, out fieldIndex))
		{
			rest = GetText().Substring(position + span.GetLength())?.Trim();
			position = SkipToken(rest, 0);
			if (position > 0)
			{
				fieldValue = rest.Substring(0, position)?.Trim();
			}
			else
			{
				fieldIndex = -1;
			}
		}
		else
		{
			rest = GetPrecedingToken(span);
			InpFileLoader.TryGetLinkFieldIndex(rest, out fieldIndex);
		}
		if (fieldIndex <= 0)
		{
			return false;
		}
		return link.ApplyFieldValue(fieldIndex, fieldValue);
	}

	/// <summary>
	/// Takes the trimmed text before the span and returns its last space-separated word; "P1 J1 J2
	/// HEAD " gives "HEAD". Quotes are not honoured, and with no space it returns all of the
	/// preceding text.
	/// </summary>
	private string GetPrecedingToken(LineSpan span)
	{
		string before = GetText().Substring(0, span.GetOffset() - GetStartOffset())?.Trim();
		int spaceIndex = before.LastIndexOf(' ');
		if (spaceIndex > 0)
		{
			return before.Substring(spaceIndex)?.Trim();
		}
		return before.Trim();
	}

	/// <summary>
	/// Branches on the first character, so the text must not be empty. 'P' lines need four tokens
	/// and write tokens[3] to the pump named in tokens[1]. 'G' lines are re-parsed by
	/// InpFileLoader. 'D' lines store tokens[2] in option slot 35.
	/// </summary>
	private bool ApplyReactionLine(TProject2 project)
	{
		if (GetText()[0] == 'P')
		{
			List<string> tokens = SplitTokens();
			if (tokens.Count > 3)
			{
				int fieldIndex = InpFileLoader.GetReactionIndex(tokens);
				if (fieldIndex > 0)
				{
					TLink link = project.FindLink(4, tokens[1]);
					return SwmmFieldWriter.ApplyLinkValue(4, link, ModelConstants.PumpColumnList()[fieldIndex], fieldIndex, tokens[3], false);
				}
			}
		}
		else
		{
			if (GetText()[0] == 'G')
			{
				List<string> globalTokens = SplitTokens();
				return InpFileLoader.TryParseQualityOption(project, globalTokens);
			}
			if (GetText()[0] == 'D')
			{
				List<string> demandTokens = SplitTokens();
				if (demandTokens.Count > 2)
				{
					project.Options.Data[35] = demandTokens[2];
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Quote-aware split of the whole line; the count that SplitQuotedFields reports is discarded.
	/// </summary>
	internal List<string> SplitTokens()
	{
		List<string> tokens = new List<string>();
		int count = 0;
		AppHelpers.SplitQuotedFields(GetText(), ref tokens, ref count);
		return tokens;
	}

	/// <summary>
	/// Option 11 is re-parsed from all tokens of the line through TryParseHydraulicFlag; every
	/// other matched option stores the span value directly.
	/// </summary>
	private bool ApplyOptionLine(TProject2 project, string key, string value)
	{
		int optionIndex = project.Options.GetCodeIndex(key, GetText());
		if (optionIndex >= 0)
		{
			if (optionIndex == 11)
			{
				List<string> tokens = SplitTokens();
				return InpFileLoader.TryParseHydraulicFlag(project, tokens, tokens.Count);
			}
			project.Options.Data[optionIndex] = value;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The stored value is the whole rest of the line from the position that TryParseOptionKey
	/// reports, not just the text under the span.
	/// </summary>
	private bool ApplyKeyedOption(TProject2 project)
	{
		if (Section.TryParseOptionKey(GetText(), out var valueStart, out var optionIndex))
		{
			string optionValue = GetText().Substring(valueStart)?.Trim();
			project.Options.Data[optionIndex] = optionValue;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Index 0 is rejected along with negatives. For index 18, the value is replaced by a name:
	/// integer 0, or anything ToIntOrZero reads as 0, maps to ReactionOrderNames[0]; any other
	/// integer, such as "2", maps to entry 1.
	/// </summary>
	private bool ApplyReactionOption(TProject2 project, string value)
	{
		int optionIndex = InpFileWriter.GetReactionOptionIndex(GetText());
		if (optionIndex > 0)
		{
			if (optionIndex == 18)
			{
				if (AppHelpers.ToIntOrZero(value) == 0)
				{
					value = ModelConstants.ReactionOrderNames[0];
				}
				else
				{
					value = ModelConstants.ReactionOrderNames[1];
				}
			}
			project.Options.Data[optionIndex] = value;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike SetState, this does not notify Section, and it empties the existing span list instead
	/// of replacing it.
	/// </summary>
	internal void ResetState(DragState newState)
	{
		state = newState;
		if (Spans != null && Spans.Count > 0)
		{
			Spans.Clear();
		}
	}

	/// <summary>
	/// HighlightIn uses RemovedColor for DragState.Value3 lines, ChangedColor for whole
	/// DragState.Value1 lines, ChangedSpanColor for their spans and MatchColor for spans on
	/// DragState.Value4 lines. These are static and writable, so a change affects every line.
	/// </summary>
	internal static Color RemovedColor = Color.FromArgb(178, 227, 137);

	internal static Color ChangedColor = Color.FromArgb(255, 192, 87);

	internal static Color ChangedSpanColor = Color.FromArgb(255, 128, 0);

	internal static Color MatchColor = Color.FromArgb(251, 236, 168);
}
