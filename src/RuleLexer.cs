/*
 * Styles and auto-completes control-rule text in a Scintilla editor that uses container lexing.
 * Each line is classified by its first word, found in the active project's RuleKeyWords, and that
 * keyword's index picks a styling routine. The routine reads tokens left to right through one
 * shared position and styles each as keyword, identifier, operator, value or invalid, checking
 * names against the project's nodes, links, gages, timeseries and attribute tables. The lineState
 * field carries clause context from line to line for both styling and completion. Completion
 * chains two steps: BuildCompletionText picks a list from the current line's word count, and
 * ResolveCompletionPrefix picks the next list from the completionContext left by the last
 * GetCompletionList call. Variable names declared earlier in the text feed both the completion
 * lists and formula styling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PCSWMM;
using PCSWMM.Scripts;
using ScintillaNET;
using static PremiseRule;

/// <summary>
/// Overrides the base editor's styling, completion and key hooks. Setting Lexer.Container in the
/// constructor means OnLineStyled does all coloring.
/// </summary>
internal class RuleLexer : ScriptEditor2
{
	/// <summary>
	/// Names the list that GetCompletionList last built. ResolveCompletionPrefix switches on it to
	/// choose the list that follows the chosen word. Some members share a list: ActiveStates and
	/// StateOptions both give ACTIVE;CLOSED;OPEN.
	/// </summary>
	private enum CompletionContext
	{
		None,
		NodeNames,
		LinkNames,
		ListItems,
		ReservedWords,
		OnOff,
		StatusFlags,
		ObjectList,
		EqualsOrIs,
		SpecialValues,
		RuleKeywords,
		SectionHeaders,
		NodeOrLinkNames,
		RainIntensity,
		OptionListA,
		OptionListB,
		OptionListC,
		OptionListD,
		SettingWord,
		OptionListE,
		ListItemsIndexTwo,
		ClosedOrOpen,
		CurveTypes,
		SmallNumbers,
		ActiveStates,
		TypeCodes,
		LinkTypeList,
		ValueKeywords,
		SecondaryList,
		StateOptions
	}

	/// <summary>
	/// Clause kind of the line being styled or completed. Continuation lines (keyword index 2) take
	/// DataRow or OptionRow from an earlier line, which is why this state outlives a single line.
	/// </summary>
	private enum LineState
	{
		Default,
		Header,
		DataRow,
		OptionRow,
		NestedRow,
		Expression,
		Function,
		Comment
	}

	/// <summary>
	/// Bundles the parsed action keyword with the lexer so both can be passed by ref to
	/// IsMatchingLink.
	/// </summary>
	private struct ClauseContext
	{
		public ControlLine2 control;

		public RuleLexer owner;
	}

	private struct LinkContext
	{
		public TLink linkInfo;
	}

	private struct LineContext
	{
		public Line currentLine;
	}

	/// <summary>
	/// Words of the line being completed, passed by ref to the Complete helpers. isWholeLine lets
	/// CompleteAction treat a four-word line as if a fifth word had begun.
	/// </summary>
	private struct TokenContext
	{
		public RuleLexer owner;

		public string[] tokens;

		public bool isWholeLine;
	}

	/// <summary>
	/// Written while each line is styled and when completion reads a line's keyword. In a full
	/// restyle the next line's branch reads it, so lines must be styled top to bottom for
	/// conditions and actions to be accepted.
	/// </summary>
	private LineState lineState;

	/// <summary>
	/// Snapshot of lineState taken after the caret line is styled. OnAfterTextChanged copies it
	/// back, so completion starts from the caret line's state and not from whichever line was
	/// styled last.
	/// </summary>
	private LineState savedLineState;

	/// <summary>
	/// Each GetCompletionList call sets this to the context it served. Some callers then overwrite
	/// it with None or StatusFlags to end or redirect the chain.
	/// </summary>
	private CompletionContext completionContext;

	/// <summary>
	/// Object keyword last resolved by GetObjectNames or set by CompleteAction. Later completion
	/// steps use it to pick the attribute and value lists.
	/// </summary>
	private string currentObjectType;

	/// <summary>
	/// When true, the next BuildCompletionText reparses the text above the line to rebuild
	/// variableNames. The constructor sets it, and so do both variable-line completion helpers.
	/// </summary>
	private bool needsVariableRefresh;

	/// <summary>
	/// Names declared by composite rule items above the completion point. They are added to
	/// condition object lists and to formula completions.
	/// </summary>
	private List<string> variableNames;

	/// <summary>
	/// Case-insensitive map from declared variable names to a style index. It is filled while
	/// variable lines are styled and emptied on each styling refresh. A condition whose first word
	/// is a key here skips the object lookup.
	/// </summary>
	private Dictionary<string, int> variableStyles;

	/// <summary>
	/// Set once in the constructor. When false, lines with keyword 7 or 8 are rejected, action
	/// keywords at Position 8 are invalid, gage references fail, and the older keyword list is
	/// offered.
	/// </summary>
	internal bool UseNewSyntax { get; private set; }

	/// <summary>
	/// Parses only the text before position, so names declared further down are not offered. Every
	/// child of every composite item with children adds its name, and duplicates are kept. The flag
	/// is cleared first, so the parse runs once until a variable-line completion sets the flag
	/// again.
	/// </summary>
	private void RefreshVariableNames(int position)
	{
		if (needsVariableRefresh && UseNewSyntax)
		{
			needsVariableRefresh = false;
			string e = Text.Substring(0, position);
			List<KeywordItem> x = new List<KeywordItem>();
			PremiseRule.ParseRules(AppContext.MainForm.GetActiveProject(), e, x, null, false, out _, null);
			List<string> list = new List<string>();
			foreach (KeywordItem item in x)
			{
				CompositeKeyword cx = item as CompositeKeyword;
				if (cx != null && cx.Children != null)
				{
					foreach (KeywordItem item2 in cx.Children)
					{
						list.Add(item2.Name);
					}
				}
			}
			variableNames = list;
		}
	}

	internal RuleLexer(string text)
		: base(text)
	{
		needsVariableRefresh = true;
		// Container lexing makes Scintilla ask this class to style text instead of using a
		// built-in lexer.
		base.Lexer = Lexer.Container;
		UseNewSyntax = AppContext.MainForm.IsSwmmVersionAtLeast();
	}

	/// <summary>
	/// Prepares a restyle from the top. Line state goes back to Default, and the variable style map
	/// is emptied. The map is then rebuilt only as variable lines are restyled, so lines below a
	/// declaration depend on that line being styled first.
	/// </summary>
	protected override void OnStylingRefresh()
	{
		lineState = LineState.Default;
		savedLineState = LineState.Default;
		if (variableStyles == null)
		{
			variableStyles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		}
		else
		{
			variableStyles.Clear();
		}
	}

	protected override void OnAfterTextChanged()
	{
		lineState = savedLineState;
	}

	/// <summary>
	/// A line that starts with ';' is styled whole with style index 1. An unrecognised first word
	/// sets the Comment state and styles every token on the line as invalid. Otherwise the
	/// keyword's index chooses a branch. Each branch moves position past the text it styled, and
	/// StyleRemaining then marks any leftover tokens invalid.
	/// </summary>
	protected override void OnLineStyled(Line line, bool isFullRestyle = true)
	{
		string text = line?.Text;
		try
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			if (text[0] == ';')
			{
				StartStyling(line.Position);
				SetStyling(line.Length, 1);
				return;
			}
			int position = 0;
			if (!TryReadToken(text, ref position, out var token))
			{
				return;
			}
			// The token is upper-cased before the exact match. The index it finds in RuleKeyWords
			// drives every branch below.
			int keywordIndex = AppHelpers.IndexOfExactMatch(token.Text().ToUpper(), AppContext.MainForm.GetActiveProject().RuleKeyWords);
			if (keywordIndex < 0)
			{
				lineState = LineState.Comment;
				StyleRemaining(line, 0);
				return;
			}
			StyleKeyword(line, token);
			// Header line. Under EPANET the whole rest of the line, spaces included, is one
			// identifier and position jumps to the end. Otherwise only the next token is styled.
			if (keywordIndex == 0)
			{
				lineState = LineState.Header;
				if (AppContext.MainForm.IsEpanetEngine())
				{
					StyleIdentifier(line, new WordToken(position, line.Length - position, null));
					position = line.Length;
				}
				else if (TryReadToken(text, ref position, out token))
				{
					StyleIdentifier(line, token);
				}
			}
			else if (keywordIndex == 1)
			{
				// In an incremental restyle the line is styled as a condition whatever the state.
				// In a full pass it must follow a header; otherwise position resets to 0, and
				// StyleRemaining restyles every token, the keyword included, as invalid.
				if (!isFullRestyle || lineState == LineState.Header)
				{
					lineState = LineState.DataRow;
					StyleCondition(line, text, ref position);
				}
				else
				{
					position = 0;
				}
			}
			else if (keywordIndex == 4 || keywordIndex == 5)
			{
				lineState = LineState.OptionRow;
				StyleActionClause(line, text, ref position);
			}
			else if (keywordIndex == 2)
			{
				// Continuation line. In an incremental restyle lineState may belong to another
				// line, so the state is rebuilt by scanning upward. If the state is neither
				// DataRow nor OptionRow, the tokens after the keyword are styled invalid.
				if (!isFullRestyle)
				{
					RestoreStateFromPreviousLines(line.Index);
				}
				if (lineState == LineState.DataRow)
				{
					StyleCondition(line, text, ref position);
				}
				else if (lineState == LineState.OptionRow)
				{
					StyleActionClause(line, text, ref position);
				}
			}
			else if (keywordIndex == 3)
			{
				// Accepted only after a condition line in a full pass. Incremental restyles accept
				// it without that check.
				if (!isFullRestyle || lineState == LineState.DataRow)
				{
					StyleCondition(line, text, ref position);
				}
				else
				{
					position = 0;
				}
			}
			else if (keywordIndex == 6)
			{
				lineState = LineState.NestedRow;
				// The token after this keyword must parse as an integer to count as an identifier.
				if (TryReadToken(text, ref position, out token))
				{
					if (AppHelpers.TryToInt(token.Text(), out _))
					{
						StyleIdentifier(line, token);
					}
					else
					{
						StyleInvalid(line, token);
					}
				}
			}
			else if (keywordIndex == 7 || keywordIndex == 8)
			{
				lineState = LineState.Expression;
				// Without the new syntax, position 0 makes StyleRemaining mark the whole line
				// invalid, the keyword included.
				if (!UseNewSyntax)
				{
					position = 0;
				}
				else if (TryReadToken(text, ref position, out var nameToken) && TryReadToken(text, ref position, out var operatorToken))
				{
					if (VariableBinding.IsNewValidName(AppContext.MainForm.GetActiveProject(), nameToken.Text()))
					{
						StyleIdentifier(line, nameToken);
						// Storing the name lets conditions and formulas on later lines recognise
						// it. GetVariableStyle hands this value back to the formula parser.
						variableStyles[nameToken.Text()] = 8;
					}
					else
					{
						StyleInvalid(line, nameToken);
					}
					if (operatorToken.Text() == "=")
					{
						StyleOperator(line, operatorToken);
					}
					else
					{
						StyleInvalid(line, operatorToken);
					}
					// Keyword 8 takes a formula after '=', and keyword 7 takes an object
					// reference.
					if (keywordIndex == 8)
					{
						StyleFormula(line, text, ref position);
					}
					else
					{
						StyleObjectReference(line, text, ref position);
					}
				}
			}
			StyleRemaining(line, position);
		}
		finally
		{
			// Runs on early returns as well. Only the caret line's final state is kept for
			// OnAfterTextChanged.
			if (line.Index == CurrentLine)
			{
				savedLineState = lineState;
			}
		}
	}

	/// <summary>
	/// The formula parser tokenizes the rest of the line and gives each token a style index, using
	/// GetVariableStyle for names (-1 when unknown). Its offsets are relative to the substring, so
	/// they are shifted by start. For example, a line at document offset 100 with position 12 gives
	/// start 112, and a token at offset 3 is styled from 115. position then moves by the length the
	/// parser consumed.
	/// </summary>
	private void StyleFormula(Line line, string text, ref int position)
	{
		int start = line.Position + position;
		string src = text.Substring(position);
		FormulaParser parser = new FormulaParser();
		List<WordToken> list = parser.Tokenize(src, GetVariableStyle);
		position += parser.GetPosition();
		foreach (WordToken item in list)
		{
			StartStyling(start + item.Start());
			SetStyling(item.Length(), item.Index());
		}
	}

	/// <summary>
	/// Reads the action's object keyword and object name, then hands the attribute and value to the
	/// engine-specific routine. The keyword is invalid when ControlLine2 gives it a negative
	/// Position, or Position 8 without the new syntax. The name is looked up among project links
	/// only.
	/// </summary>
	private void StyleActionClause(Line line, string text, ref int position)
	{
		ClauseContext clause;
		clause.owner = this;
		if (TryReadToken(text, ref position, out var token))
		{
			clause.control = new ControlLine2(AppContext.MainForm.GetActiveProject(), token.Text());
			if (clause.control.Position < 0 || (clause.control.Position == 8 && !UseNewSyntax))
			{
				StyleInvalid(line, token);
			}
			else
			{
				StyleKeyword(line, token);
			}
			FormMain mainForm = AppContext.MainForm;
			if (TryReadToken(text, ref position, out var nameToken))
			{
				clause.control.Name = nameToken.Text();
				LinkContext link;
				link.linkInfo = mainForm.GetActiveProject().FindLink(nameToken.Text());
				if (IsMatchingLink(ref clause, ref link))
				{
					StyleIdentifier(line, nameToken);
				}
				else
				{
					StyleInvalid(line, nameToken);
				}
				if (mainForm.IsEpanetEngine())
				{
					StyleEpanetAction(line, text, ref position, clause.control);
				}
				else
				{
					StyleSwmmAction(line, text, ref position, clause.control);
				}
			}
		}
	}

	/// <summary>
	/// Expected order is attribute, '=', value, and for some setting words one or more further
	/// tokens. Each step returns as soon as the line runs out, keeping the styling already applied
	/// to earlier tokens.
	/// </summary>
	private void StyleSwmmAction(Line line, string text, ref int position, ControlLine2 action)
	{
		if (!TryReadToken(text, ref position, out var attributeToken))
		{
			return;
		}
		action.Attribute = attributeToken.Text().ToUpper();
		if (action.IsAttributeValid())
		{
			StyleKeyword(line, attributeToken);
		}
		else
		{
			StyleInvalid(line, attributeToken);
		}
		if (!TryReadToken(text, ref position, out var operatorToken))
		{
			return;
		}
		if (operatorToken.Text() == "=")
		{
			StyleOperator(line, operatorToken);
		}
		else
		{
			StyleInvalid(line, operatorToken);
		}
		if (!TryReadToken(text, ref position, out var valueToken))
		{
			return;
		}
		action.Value = valueToken.Text().ToUpper();
		// An unknown value is invalid. A plain value, reported through isValue, is styled and ends
		// the clause. Anything else is a setting word that reads the next token below.
		if (!action.TryParseSettingValue(out var isValue))
		{
			StyleInvalid(line, valueToken);
			return;
		}
		if (isValue)
		{
			StyleValue(line, valueToken);
			return;
		}
		WordToken settingToken = valueToken;
		// With nothing after the setting word, it is invalid for the None, Then and Else kinds,
		// the three kinds that the switch below gives a following argument. For any other kind it
		// is styled as an identifier.
		if (!TryReadToken(text, ref position, out valueToken))
		{
			ClauseRole role = action.Kind;
			if (role == ClauseRole.None || role == ClauseRole.Then || role == ClauseRole.Else)
			{
				StyleInvalid(line, settingToken);
			}
			else
			{
				StyleIdentifier(line, settingToken);
			}
			return;
		}
		StyleIdentifier(line, settingToken);
		switch (action.Kind)
		{
		// The token already read plus up to two more must each parse as a double. For example, "1
		// 2 abc" after the setting word styles 1 and 2 as values and abc as invalid. A fourth
		// number is left to StyleRemaining.
		case ClauseRole.None:
			for (int i = 0; i <= 2; i++)
			{
				if (i > 0 && !TryReadToken(text, ref position, out valueToken))
				{
					break;
				}
				if (AppHelpers.TryParseDouble(valueToken.Text(), out _))
				{
					StyleValue(line, valueToken);
				}
				else
				{
					StyleInvalid(line, valueToken);
				}
			}
			break;
		// Then looks the token up among timeseries, and Else looks it up with FindObject under
		// code 14.
		case ClauseRole.Then:
			if (AppContext.MainForm.GetProject().FindTimeseries(valueToken.Text()) != null)
			{
				StyleIdentifier(line, valueToken);
			}
			else
			{
				StyleInvalid(line, valueToken);
			}
			break;
		case ClauseRole.Else:
			if (AppContext.MainForm.GetProject().FindObject(14, valueToken.Text()) != null)
			{
				StyleIdentifier(line, valueToken);
			}
			else
			{
				StyleInvalid(line, valueToken);
			}
			break;
		}
	}

	/// <summary>
	/// Same shape as the SWMM path, with three differences: the operator must be exactly "IS" (a
	/// case-sensitive comparison), the value keeps its case, and a value that TryParseValue accepts
	/// but does not report as plain is styled as an identifier.
	/// </summary>
	private void StyleEpanetAction(Line line, string text, ref int position, ControlLine2 action)
	{
		if (!TryReadToken(text, ref position, out var attributeToken))
		{
			return;
		}
		action.Attribute = attributeToken.Text().ToUpper();
		if (action.IsStatusOrSetting())
		{
			StyleKeyword(line, attributeToken);
		}
		else
		{
			StyleInvalid(line, attributeToken);
		}
		if (!TryReadToken(text, ref position, out var operatorToken))
		{
			return;
		}
		if (operatorToken.Text() == "IS")
		{
			StyleOperator(line, operatorToken);
		}
		else
		{
			StyleInvalid(line, operatorToken);
		}
		if (!TryReadToken(text, ref position, out var valueToken))
		{
			return;
		}
		action.Value = valueToken.Text();
		if (action.TryParseValue(out var isValue))
		{
			if (isValue)
			{
				StyleValue(line, valueToken);
			}
			else
			{
				StyleIdentifier(line, valueToken);
			}
		}
		else
		{
			StyleInvalid(line, valueToken);
		}
	}

	/// <summary>
	/// Styles a condition: object or variable, attribute, value and an optional AM/PM. If the first
	/// word's rule has Kind Value5 with a negative CategoryCode and is not a declared variable, the
	/// next token is tried with SetPrefix. On success, position rewinds to that token so it is read
	/// again as the attribute. On failure, position rewinds to the first word and
	/// StyleObjectReference restyles the object, name and attribute from scratch.
	/// </summary>
	private void StyleCondition(Line line, string text, ref int position)
	{
		bool hasPrefix = false;
		if (!TryReadToken(text, ref position, out var objectToken))
		{
			return;
		}
		ControlRule rule = new ControlRule(AppContext.MainForm.GetActiveProject(), objectToken.Text());
		if (rule != null && rule.Kind == PrintQuality.Value5 && rule.CategoryCode < 0 && !variableStyles.ContainsKey(objectToken.Text()) && TryReadToken(text, ref position, out var prefixToken))
		{
			if (rule.SetPrefix(prefixToken.Text()))
			{
				hasPrefix = true;
				position = prefixToken.Start();
			}
			else
			{
				position = objectToken.Start();
			}
		}
		if (!hasPrefix && !variableStyles.ContainsKey(objectToken.Text()))
		{
			position = objectToken.Start();
			// A null result means the line ended early, and it skips the attribute and value
			// checks below.
			rule = StyleObjectReference(line, text, ref position);
		}
		else
		{
			if (hasPrefix)
			{
				// A word accepted with a prefix counts as a keyword. A declared variable is styled
				// as an identifier.
				StyleKeyword(line, objectToken);
			}
			else
			{
				StyleIdentifier(line, objectToken);
			}
			rule.Reset();
		}
		if (rule != null && TryReadToken(text, ref position, out var attributeToken))
		{
			if (rule.SetPrefix(attributeToken.Text()))
			{
				StyleKeyword(line, attributeToken);
			}
			else
			{
				StyleInvalid(line, attributeToken);
			}
			if (TryReadToken(text, ref position, out var valueToken))
			{
				if (rule.IsValidValue(valueToken.Text()))
				{
					StyleValue(line, valueToken);
				}
				else
				{
					StyleInvalid(line, valueToken);
				}
				// Only clock-time rules take an AM or PM suffix, and the match is
				// case-insensitive.
				if (!rule.ClockTime || !TryReadToken(text, ref position, out var periodToken))
				{
					return;
				}
				switch (periodToken.Text().ToUpper())
				{
				case "AM":
				case "PM":
					StyleValue(line, periodToken);
					break;
				default:
					StyleInvalid(line, periodToken);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Styles every token from position to the end of the line as invalid. Callers pass the end of
	/// the text they understood, or 0 to reject the whole line.
	/// </summary>
	private void StyleRemaining(Line line, int position)
	{
		string text = line?.Text;
		while (TryReadToken(text, ref position, out var token))
		{
			StyleInvalid(line, token);
		}
	}

	/// <summary>
	/// Goes through the base editor's StyleRange and not through a fixed style index as the other
	/// helpers below do.
	/// </summary>
	private void StyleInvalid(Line line, WordToken token)
	{
		StartStyling(line.Position + token.Start());
		base.StyleRange(line.Position + token.Start(), token.Length());
	}

	/// <summary>
	/// These helpers add line.Position to the token's line-relative start to get a document offset,
	/// then apply one fixed style index.
	/// </summary>
	private void StyleKeyword(Line line, WordToken token)
	{
		StartStyling(line.Position + token.Start());
		SetStyling(token.Length(), 3);
	}

	private void StyleIdentifier(Line line, WordToken token)
	{
		StartStyling(line.Position + token.Start());
		SetStyling(token.Length(), 10);
	}

	private void StyleOperator(Line line, WordToken token)
	{
		StartStyling(line.Position + token.Start());
		SetStyling(token.Length(), 6);
	}

	private void StyleValue(Line line, WordToken token)
	{
		StartStyling(line.Position + token.Start());
		SetStyling(token.Length(), 2);
	}

	/// <summary>
	/// Reads object type, object name and attribute, styling each one. It returns the rule so the
	/// caller can check the value, or null when the line ends before the attribute. The type is a
	/// keyword unless its Kind is Value5, or Value0 without the new syntax.
	/// </summary>
	private ControlRule StyleObjectReference(Line line, string text, ref int position)
	{
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		if (!TryReadToken(text, ref position, out var objectToken))
		{
			return null;
		}
		ControlRule rule = new ControlRule(AppContext.MainForm.GetActiveProject(), objectToken.Text());
		if (rule.Kind != PrintQuality.Value5 && (rule.Kind != PrintQuality.Value0 || UseNewSyntax))
		{
			StyleKeyword(line, objectToken);
		}
		else
		{
			StyleInvalid(line, objectToken);
		}
		if (!TryReadToken(text, ref position, out var nameToken))
		{
			return null;
		}
		// Names are checked by kind: Value0 against gages (new syntax only), Value1 against nodes,
		// Value2 against links, and Value5 is always invalid. Other kinds leave the name unstyled
		// here.
		switch (rule.Kind)
		{
		case PrintQuality.Value0:
			if (tBaseProject.FindGage(nameToken.Text()) != null && UseNewSyntax)
			{
				StyleIdentifier(line, nameToken);
			}
			else
			{
				StyleInvalid(line, nameToken);
			}
			break;
		case PrintQuality.Value1:
			if (tBaseProject.FindNode(nameToken.Text()) == null)
			{
				StyleInvalid(line, nameToken);
			}
			else
			{
				StyleIdentifier(line, nameToken);
			}
			break;
		case PrintQuality.Value2:
			if (tBaseProject.FindLink(nameToken.Text()) == null)
			{
				StyleInvalid(line, nameToken);
			}
			else
			{
				StyleIdentifier(line, nameToken);
			}
			break;
		case PrintQuality.Value5:
			StyleInvalid(line, nameToken);
			break;
		}
		WordToken attributeToken;
		// A Value3 rule uses the second token itself as the attribute. Other kinds store that
		// token as the rule's Keyword and read one more token.
		if (rule.Kind == PrintQuality.Value3)
		{
			attributeToken = nameToken;
		}
		else
		{
			rule.Keyword = nameToken.Text();
			TryReadToken(text, ref position, out attributeToken);
		}
		if (attributeToken == null)
		{
			return null;
		}
		if (rule.CheckAttribute(attributeToken.Text()))
		{
			StyleKeyword(line, attributeToken);
		}
		else
		{
			StyleInvalid(line, attributeToken);
		}
		return rule;
	}

	/// <summary>
	/// Offers names after a CURVE or TIMESERIES setting word, using list index 14 or 22. It then
	/// overwrites the ListItems context that GetCompletionList just set with None, so the chain
	/// stops. Any other word, or null, gives null.
	/// </summary>
	private string GetSeriesNames(string kind)
	{
		string result = null;
		switch (kind?.ToUpper())
		{
		case "CURVE":
			result = GetCompletionList(CompletionContext.ListItems, 14);
			completionContext = CompletionContext.None;
			break;
		case "TIMESERIES":
			result = GetCompletionList(CompletionContext.ListItems, 22);
			completionContext = CompletionContext.None;
			break;
		}
		return result;
	}

	/// <summary>
	/// Chooses the list that follows word. It first rebuilds lineState from the current line's
	/// first word, then switches on the context of the list last shown. Any exception is caught and
	/// gives null, so a failed lookup shows no list.
	/// </summary>
	protected override string ResolveCompletionPrefix(string word)
	{
		string result = null;
		bool isEpanet = AppContext.MainForm.IsEpanetEngine();
		try
		{
			LineContext context;
			context.currentLine = base.Lines[base.CurrentLine];
			int position = 0;
			if (TryReadToken(context.currentLine?.Text, ref position, out var token))
			{
				UpdateStateFromKeyword(token.Text());
			}
			switch (completionContext)
			{
			case CompletionContext.NodeNames:
				// Under EPANET the node's ObjType becomes listIndex. LinkTypeList then gives
				// NodeAttributes for 2 and PressureAttributes otherwise, including -1 for an
				// unknown node.
				if (isEpanet)
				{
					int value = -1;
					TBaseNode tBaseNode = AppContext.MainForm.GetActiveProject()?.FindNode(word);
					if (tBaseNode != null)
					{
						value = tBaseNode.ObjType;
					}
					result = GetCompletionList(CompletionContext.LinkTypeList, value);
				}
				else
				{
					result = GetCompletionList(CompletionContext.OptionListA);
				}
				break;
			case CompletionContext.LinkNames:
			{
				// In an action the name is followed by action attributes. In a condition, SWMM
				// picks the attribute list from the link's type through GetLinkAttributeContext.
				if (lineState != LineState.OptionRow)
				{
					if (isEpanet)
					{
						result = GetCompletionList(CompletionContext.ValueKeywords);
					}
					else
					{
						CompletionContext linkContext = GetLinkAttributeContext(word);
						result = GetCompletionList(linkContext);
					}
					break;
				}
				result = GetActionAttributes(currentObjectType);
				break;
			}
			case CompletionContext.ListItems:
				// In an action, choosing a name leads on to action attributes, with StatusFlags
				// set as the next step. In a condition the attribute list depends on the object
				// type and name.
				if (lineState == LineState.OptionRow)
				{
					result = GetActionAttributes(currentObjectType);
					completionContext = CompletionContext.StatusFlags;
				}
				else
				{
					result = GetAttributeList(currentObjectType, word);
				}
				break;
			case CompletionContext.StatusFlags:
				result = GetCompletionList(CompletionContext.EqualsOrIs);
				break;
			case CompletionContext.ObjectList:
				result = GetObjectNames(word);
				break;
			case CompletionContext.EqualsOrIs:
				result = GetCompletionList(CompletionContext.SpecialValues);
				completionContext = CompletionContext.None;
				break;
			case CompletionContext.SpecialValues:
				result = GetSeriesNames(word);
				completionContext = CompletionContext.None;
				break;
			case CompletionContext.RuleKeywords:
				// The chosen word is a rule keyword, and its prefix sets lineState. The state
				// decides whether numbers, object and variable keywords, or action object keywords
				// come next.
				UpdateStateFromKeyword(word);
				if (lineState == LineState.NestedRow)
				{
					result = GetCompletionList(CompletionContext.SmallNumbers);
				}
				else if (lineState == LineState.DataRow)
				{
					result = GetCompletionList(CompletionContext.NodeOrLinkNames);
				}
				else if (lineState == LineState.OptionRow)
				{
					result = GetCompletionList(CompletionContext.ObjectList);
				}
				break;
			case CompletionContext.SectionHeaders:
			case CompletionContext.NodeOrLinkNames:
				result = GetObjectNames(word);
				break;
			case CompletionContext.RainIntensity:
			case CompletionContext.OptionListA:
			case CompletionContext.OptionListB:
			case CompletionContext.OptionListC:
			case CompletionContext.OptionListD:
				// After a condition attribute, operators are offered only while the line has none.
				// In an action they are always offered.
				if (lineState == LineState.DataRow && !LineHasOperator(ref context))
				{
					result = GetCompletionList(CompletionContext.ReservedWords);
				}
				else if (lineState == LineState.OptionRow)
				{
					result = GetCompletionList(CompletionContext.ReservedWords);
				}
				break;
			case CompletionContext.SettingWord:
				result = GetCompletionList(CompletionContext.CurveTypes);
				break;
			case CompletionContext.ListItemsIndexTwo:
				result = GetCompletionList(CompletionContext.RainIntensity);
				break;
			case CompletionContext.TypeCodes:
			case CompletionContext.LinkTypeList:
			case CompletionContext.ValueKeywords:
			case CompletionContext.SecondaryList:
				if (lineState == LineState.DataRow && !LineHasOperator(ref context))
				{
					result = GetCompletionList(CompletionContext.ReservedWords);
				}
				else if (lineState == LineState.OptionRow)
				{
					result = GetCompletionList(CompletionContext.ReservedWords);
				}
				break;
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Maps a keyword prefix to lineState the way OnLineStyled maps exact keywords, except that 0
	/// and 7 or more reset to Default. Index 2 scans upward from the caret line. Any other index,
	/// such as a negative one, leaves lineState unchanged.
	/// </summary>
	private void UpdateStateFromKeyword(string word)
	{
		int index = AppHelpers.FindPrefixIndex(word, AppContext.MainForm.GetActiveProject().RuleKeyWords, 4);
		if (index == 6)
		{
			lineState = LineState.NestedRow;
			return;
		}
		if (index == 0 || index >= 7)
		{
			lineState = LineState.Default;
			return;
		}
		if (index == 1 || index == 3)
		{
			lineState = LineState.DataRow;
		}
		else if (index == 4 || index == 5)
		{
			lineState = LineState.OptionRow;
		}
		else if (index == 2)
		{
			RestoreStateFromPreviousLines(base.CurrentLine);
		}
	}

	/// <summary>
	/// Refreshes variable names from the text above the line and offers rule keywords while fewer
	/// than two words are present. Otherwise it dispatches on the first word's keyword prefix, and
	/// each helper counts words to tell which slot is being completed.
	/// </summary>
	protected override string BuildCompletionText(Line line, string[] words, bool isWholeLine)
	{
		TokenContext context;
		context.owner = this;
		context.tokens = words;
		context.isWholeLine = isWholeLine;
		RefreshVariableNames(line.Position);
		if (context.tokens.Length < 2)
		{
			return GetCompletionList(CompletionContext.RuleKeywords);
		}
		switch (AppHelpers.FindPrefixIndex(context.tokens[0], AppContext.MainForm.GetActiveProject().RuleKeyWords, 4))
		{
		case 0:
			lineState = LineState.Header;
			return null;
		case 7:
			lineState = LineState.Expression;
			return CompleteVariable(ref context);
		case 8:
			lineState = LineState.Function;
			return CompleteExpression(ref context);
		case 1:
			lineState = LineState.DataRow;
			return CompleteCondition(ref context);
		case 4:
		case 5:
			lineState = LineState.OptionRow;
			return CompleteAction(ref context);
		// Continuation lines take their kind from the nearest earlier condition or action line.
		case 2:
			RestoreStateFromPreviousLines(line.Index);
			if (lineState == LineState.DataRow)
			{
				return CompleteCondition(ref context);
			}
			if (lineState == LineState.OptionRow)
			{
				return CompleteAction(ref context);
			}
			break;
		case 3:
			// Works only if an earlier call already left lineState at DataRow.
			if (lineState == LineState.DataRow)
			{
				return CompleteCondition(ref context);
			}
			break;
		case 6:
			return GetCompletionList(CompletionContext.SmallNumbers);
		}
		return null;
	}

	/// <summary>
	/// Scans upward from the line above lineIndex. The nearest line starting with keyword 1 gives
	/// DataRow, and one starting with keyword 4 or 5 gives OptionRow, compared case-insensitively.
	/// Reaching the top leaves Default. Header lines do not stop the scan.
	/// </summary>
	private void RestoreStateFromPreviousLines(int lineIndex)
	{
		lineState = LineState.Default;
		for (int index = lineIndex - 1; index >= 0; index--)
		{
			Line line = base.Lines[index];
			if (line.Text == null)
			{
				continue;
			}
			if (line.Text.StartsWith(AppContext.MainForm.GetActiveProject().RuleKeyWords[1], StringComparison.OrdinalIgnoreCase))
			{
				lineState = LineState.DataRow;
				break;
			}
			if (line.Text.StartsWith(AppContext.MainForm.GetActiveProject().RuleKeyWords[4], StringComparison.OrdinalIgnoreCase) || line.Text.StartsWith(AppContext.MainForm.GetActiveProject().RuleKeyWords[5], StringComparison.OrdinalIgnoreCase))
			{
				lineState = LineState.OptionRow;
				break;
			}
		}
	}

	/// <summary>
	/// Returns the index of the first word that exactly equals one of the engine's operator
	/// strings, or -1. For example, the words IF, NODE, N1, DEPTH, &gt;, 5 give 4 if '&gt;' is in
	/// the list.
	/// </summary>
	private int FindOperatorIndex(string[] words)
	{
		string[] array = ((!AppContext.MainForm.IsEpanetEngine()) ? PremiseRule.ComparisonSymbols : PremiseRule.PremiseOperators);
		int result = -1;
		for (int i = 0; i < words.Length; i++)
		{
			for (int j = 0; j < array.Length; j++)
			{
				if (array[j] == words[i])
				{
					return i;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Builds the Separator-joined list for a context. listIndex picks a project list for ListItems
	/// and a node type for LinkTypeList. Contexts with no case return null.
	/// </summary>
	private string GetCompletionList(CompletionContext context, int listIndex = -1)
	{
		List<string> list = new List<string>();
		string result = null;
		bool isEpanet = AppContext.MainForm.IsEpanetEngine();
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		switch (context)
		{
		case CompletionContext.NodeNames:
			result = ScriptEditorHelper.GetKeyword(Separator, tBaseProject.GetNodes(true).Keys);
			break;
		case CompletionContext.LinkNames:
			result = ScriptEditorHelper.GetKeyword(Separator, tBaseProject.GetLinks(true).Keys);
			break;
		case CompletionContext.ListItems:
			if (listIndex >= 0 && listIndex < tBaseProject.Lists.Length)
			{
				// Index 8 comes from GetCurveNames and not from Lists[8].
				if (listIndex == 8)
				{
					result = ScriptEditorHelper.GetKeyword(Separator, GetCurveNames());
				}
				else
				{
					result = ScriptEditorHelper.GetKeyword(Separator, tBaseProject.Lists[listIndex].Keys);
				}
			}
			break;
		case CompletionContext.ReservedWords:
			if (isEpanet)
			{
				result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.PremiseOperators);
			}
			else
			{
				result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.ComparisonSymbols);
			}
			break;
		case CompletionContext.OnOff:
			result = "OFF;ON";
			break;
		case CompletionContext.StatusFlags:
			result = GetActionAttributes(currentObjectType);
			break;
		case CompletionContext.ObjectList:
			result = ScriptEditorHelper.GetKeyword(Separator, KeywordItem.GetObjectKeywords(AppContext.MainForm.GetActiveProject()));
			break;
		case CompletionContext.EqualsOrIs:
			result = ((!isEpanet) ? "=" : "IS");
			break;
		case CompletionContext.SpecialValues:
			result = GetValueOptions(currentObjectType, DottedWord);
			break;
		case CompletionContext.RuleKeywords:
			result = ((!UseNewSyntax) ? ScriptEditorHelper.GetKeyword(Separator, TBaseProject.OldRuleKeyWords) : ScriptEditorHelper.GetKeyword(Separator, AppContext.MainForm.GetActiveProject().RuleKeyWords));
			break;
		case CompletionContext.SectionHeaders:
			result = ScriptEditorHelper.GetKeyword(Separator, KeywordItem.GetAllKeywords(AppContext.MainForm.GetActiveProject()));
			break;
		case CompletionContext.NodeOrLinkNames:
			result = ScriptEditorHelper.GetKeyword(Separator, KeywordItem.GetAllKeywords(AppContext.MainForm.GetActiveProject()));
			// The joined keyword string is split on the first Separator character, the variables
			// are appended, and the list is joined again.
			if (variableNames != null && variableNames.Count > 0)
			{
				list.AddRange(result.Split(Separator[0]));
				list.AddRange(variableNames);
				result = ScriptEditorHelper.GetKeyword(Separator, list);
			}
			break;
		case CompletionContext.RainIntensity:
		{
			list.Add("INTENSITY");
			// Gives INTENSITY followed by 1-HR_DEPTH through 48-HR_DEPTH.
			for (int i = 1; i < 49; i++)
			{
				list.Add($"{i}-{"HR_DEPTH"}");
			}
			result = ScriptEditorHelper.GetKeyword(Separator, list);
			break;
		}
		case CompletionContext.OptionListA:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.TankAttributes);
			break;
		case CompletionContext.OptionListB:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.LinkAttributes);
			break;
		case CompletionContext.OptionListC:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.PumpAttributes);
			break;
		case CompletionContext.OptionListD:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.LinkSettingAttributes);
			break;
		case CompletionContext.SettingWord:
			result = "Setting";
			break;
		case CompletionContext.OptionListE:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.TimeParameters);
			break;
		case CompletionContext.ListItemsIndexTwo:
			result = ScriptEditorHelper.GetKeyword(Separator, tBaseProject.Lists[2].Keys);
			break;
		case CompletionContext.ClosedOrOpen:
			result = "CLOSED;OPEN";
			break;
		case CompletionContext.CurveTypes:
			result = ScriptEditorHelper.GetKeyword(Separator, new string[] { "CURVE", "PID", "TIMESERIES" });
			break;
		case CompletionContext.SmallNumbers:
			result = ScriptEditorHelper.GetKeyword(Separator, new string[] { "1", "2", "3", "4", "5" });
			break;
		case CompletionContext.TypeCodes:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.DemandTimeAttributes);
			break;
		case CompletionContext.LinkTypeList:
			// listIndex 2 gives NodeAttributes. Any other value, including the default -1, gives
			// PressureAttributes.
			result = ((listIndex != 2) ? ScriptEditorHelper.GetKeyword(Separator, PremiseRule.PressureAttributes) : ScriptEditorHelper.GetKeyword(Separator, PremiseRule.NodeAttributes));
			break;
		case CompletionContext.ValueKeywords:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.StatusAttributes);
			break;
		case CompletionContext.SecondaryList:
			result = ScriptEditorHelper.GetKeyword(Separator, PremiseRule.NodeAttributes);
			break;
		case CompletionContext.ActiveStates:
		case CompletionContext.StateOptions:
			result = "ACTIVE;CLOSED;OPEN";
			break;
		}
		// Runs for every context, including ones with no list. A caller that wants a different
		// next step must overwrite completionContext after this call.
		completionContext = context;
		return result;
	}

	private IEnumerable GetCurveNames()
	{
		// The argument passed below, !includeAll, equals the mesh builder's bool_4 value.
		bool includeAll = !AppContext.MainForm.GetMeshBuilder().bool_4;
		Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		AppContext.MainForm.GetProject().AddIndexEntries(8, names, !includeAll);
		return names.Keys;
	}

	/// <summary>
	/// Chooses the value list for an action from the object type and the attribute, which
	/// CompleteAction stores in DottedWord. EPANET link types get CLOSED;OPEN for the first
	/// PumpAttributes entry and ACTIVE;CLOSED;OPEN for the second. SWMM gets OFF;ON for a pump,
	/// CLOSED;OPEN for a conduit or link, and setting types for SETTING.
	/// </summary>
	private string GetValueOptions(string objectType, string attribute)
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			if (IsEpanetLinkStatus(objectType, attribute))
			{
				return GetCompletionList(CompletionContext.ClosedOrOpen);
			}
			if (IsEpanetLinkSetting(objectType, attribute))
			{
				return GetCompletionList(CompletionContext.StateOptions);
			}
		}
		else
		{
			if (IsPumpStatus(objectType, attribute))
			{
				return GetCompletionList(CompletionContext.OnOff);
			}
			if (IsLinkStatus(objectType, attribute))
			{
				return GetCompletionList(CompletionContext.ClosedOrOpen);
			}
			if (attribute == "SETTING")
			{
				return GetCompletionList(CompletionContext.CurveTypes);
			}
		}
		return null;
	}

	private bool IsPumpStatus(string objectType, string attribute)
	{
		// The attribute must equal PumpAttributes[0] exactly. Only the object type goes through
		// the case-insensitive helper.
		if (attribute == PremiseRule.PumpAttributes[0])
		{
			return AppHelpers.EqualsIgnoreCaseTrimmed(objectType, "PUMP");
		}
		return false;
	}

	private bool IsLinkStatus(string objectType, string attribute)
	{
		// A conduit counts only outside EPANET, and the LINK type counts on either engine.
		if (attribute == PremiseRule.PumpAttributes[0])
		{
			if (!AppContext.MainForm.IsEpanetEngine() && AppHelpers.EqualsIgnoreCaseTrimmed(objectType, "conduit"))
			{
				return true;
			}
			return AppHelpers.EqualsIgnoreCaseTrimmed(objectType, "LINK");
		}
		return false;
	}

	private bool IsEpanetLinkStatus(string objectType, string attribute)
	{
		if (attribute == PremiseRule.PumpAttributes[0] && KeywordItem.EpanetLinkKeywords.Contains(objectType))
		{
			return true;
		}
		return false;
	}

	private bool IsEpanetLinkSetting(string objectType, string attribute)
	{
		if (attribute == PremiseRule.PumpAttributes[1] && KeywordItem.EpanetLinkKeywords.Contains(objectType))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps the object keyword's index to an attribute list. For SWMM, index 1 is replaced by
	/// GetLinkTypeCode of the named object: ObjType 8 gives OptionListB, 9 gives OptionListC, any
	/// other found link gives OptionListD, and an unknown name falls back to OptionListB. Unknown
	/// keywords or unmapped indices give null.
	/// </summary>
	private string GetAttributeList(string objectType, string name)
	{
		if (KeywordItem.TryFindKeywordIndex(AppContext.MainForm.GetActiveProject(), objectType, out var index))
		{
			if (AppContext.MainForm.IsEpanetEngine())
			{
				switch (index)
				{
				case 0:
				case 1:
				case 2:
					return GetCompletionList(CompletionContext.LinkTypeList);
				case 3:
					return GetCompletionList(CompletionContext.SecondaryList);
				case 4:
				case 5:
				case 6:
				case 7:
					return GetCompletionList(CompletionContext.ValueKeywords);
				case 8:
					return GetCompletionList(CompletionContext.TypeCodes);
				}
			}
			else
			{
				if (index == 1)
				{
					index = GetLinkTypeCode(name);
				}
				switch (index)
				{
				case 0:
					return GetCompletionList(CompletionContext.OptionListA);
				case 2:
					return GetCompletionList(CompletionContext.OptionListB);
				case 3:
					return GetCompletionList(CompletionContext.OptionListC);
				case 4:
				case 5:
				case 6:
					return GetCompletionList(CompletionContext.OptionListD);
				case 7:
					return GetCompletionList(CompletionContext.OptionListE);
				case 8:
					return GetCompletionList(CompletionContext.RainIntensity);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same type mapping as GetLinkTypeCode feeding GetAttributeList, but returns the context
	/// directly.
	/// </summary>
	private CompletionContext GetLinkAttributeContext(string name)
	{
		TLink tLink = AppContext.MainForm.GetProject()?.FindLink(name);
		if (tLink != null)
		{
			if (tLink.ObjType == 8)
			{
				return CompletionContext.OptionListB;
			}
			if (tLink.ObjType == 9)
			{
				return CompletionContext.OptionListC;
			}
			return CompletionContext.OptionListD;
		}
		return CompletionContext.OptionListB;
	}

	/// <summary>
	/// Returns the SWMM keyword index that GetAttributeList uses for the link's attribute list: 2
	/// for ObjType 8 or an unknown name, 3 for ObjType 9, and 5 for any other link.
	/// </summary>
	internal static int GetLinkTypeCode(string name)
	{
		TLink tLink = AppContext.MainForm.GetProject()?.FindLink(name);
		if (tLink != null)
		{
			if (tLink.ObjType == 8)
			{
				return 2;
			}
			if (tLink.ObjType == 9)
			{
				return 3;
			}
			return 5;
		}
		return 2;
	}

	private string GetActionAttributes(string objectType)
	{
		// Set before returning on every path, so the next ResolveCompletionPrefix offers the
		// assignment operator. EPANET offers both attributes, while SWMM depends on the keyword
		// index and gives null for the rest.
		completionContext = CompletionContext.StatusFlags;
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return "SETTING;STATUS";
		}
		if (KeywordItem.TryFindKeywordIndex(AppContext.MainForm.GetActiveProject(), objectType, out var index))
		{
			switch (index)
			{
			case 2:
				return "STATUS";
			case 3:
				return "SETTING;STATUS";
			case 4:
			case 5:
			case 6:
				return "SETTING";
			}
		}
		return null;
	}

	/// <summary>
	/// objectType is remembered only when it resolves to a keyword index. The method then lists
	/// project names of that kind. The Lists index for each keyword differs by engine (0 to 5 for
	/// EPANET, 8 to 12 for SWMM), so this table must match the project's Lists layout.
	/// </summary>
	private string GetObjectNames(string objectType)
	{
		if (KeywordItem.TryFindKeywordIndex(AppContext.MainForm.GetActiveProject(), objectType, out var index))
		{
			currentObjectType = objectType;
			if (AppContext.MainForm.IsEpanetEngine())
			{
				switch (index)
				{
				case 0:
					return GetCompletionList(CompletionContext.NodeNames);
				case 1:
					return GetCompletionList(CompletionContext.ListItems, 0);
				case 2:
					return GetCompletionList(CompletionContext.ListItems, 1);
				case 3:
					return GetCompletionList(CompletionContext.ListItems, 2);
				case 4:
					return GetCompletionList(CompletionContext.LinkNames);
				case 5:
					return GetCompletionList(CompletionContext.ListItems, 3);
				case 6:
					return GetCompletionList(CompletionContext.ListItems, 4);
				case 7:
					return GetCompletionList(CompletionContext.ListItems, 5);
				case 8:
					return GetCompletionList(CompletionContext.TypeCodes);
				}
			}
			else
			{
				switch (index)
				{
				case 0:
					return GetCompletionList(CompletionContext.NodeNames);
				case 1:
					return GetCompletionList(CompletionContext.LinkNames);
				case 2:
					return GetCompletionList(CompletionContext.ListItems, 8);
				case 3:
					return GetCompletionList(CompletionContext.ListItems, 9);
				case 4:
					return GetCompletionList(CompletionContext.ListItems, 10);
				case 5:
					return GetCompletionList(CompletionContext.ListItems, 11);
				case 6:
					return GetCompletionList(CompletionContext.ListItems, 12);
				case 7:
					return GetCompletionList(CompletionContext.OptionListE);
				case 8:
					return GetCompletionList(CompletionContext.ListItemsIndexTwo);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Only acts while a function line is being completed. Typing ')' (char code 41) moves position
	/// back one, puts the caret and anchor there, and returns true. For any other key, if the
	/// preceding character is ')', the caret and anchor move before it.
	/// </summary>
	protected override bool TryHandleKey(int charCode, ref int position)
	{
		if (lineState == LineState.Function)
		{
			switch (charCode)
			{
			case 41:
				position--;
				CurrentPosition = (AnchorPosition = position);
				return true;
			default:
				if (GetCharAt(position - 1) == 41)
				{
					CurrentPosition = (AnchorPosition = position - 1);
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Callback for the formula parser that returns -1 for names not declared.
	/// </summary>
	private int GetVariableStyle(string name)
	{
		int value;
		return variableStyles.TryGetValue(name, out value) ? value : (-1);
	}

	/// <summary>
	/// A name matches when the link exists and either the keyword is "Link" or the keyword's
	/// Position equals the link's ObjType. Position 8 is rejected outright without the new syntax.
	/// </summary>
	private bool IsMatchingLink(ref ClauseContext clause, ref LinkContext link)
	{
		if (link.linkInfo == null)
		{
			return false;
		}
		if (clause.control.Position == 8 && !UseNewSyntax)
		{
			return false;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(clause.control.Keyword, "Link"))
		{
			return true;
		}
		if (clause.control.Position == link.linkInfo.ObjType)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses IndexOf &gt; 0, so an operator at the very start of the line does not count. An
	/// operator found inside a longer word does count.
	/// </summary>
	private static bool LineHasOperator(ref LineContext context)
	{
		string text = context.currentLine.Text;
		string[] array = ((!AppContext.MainForm.IsEpanetEngine()) ? PremiseRule.ComparisonSymbols : PremiseRule.PremiseOperators);
		for (int i = 0; i < array.Length; i++)
		{
			if (text.IndexOf(array[i]) > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts words to find the slot: four words offer object keywords, five offer names for the
	/// type in tokens[3], and six offer attributes for that type and the name in tokens[4]. Setting
	/// needsVariableRefresh makes the next completion reparse declarations.
	/// </summary>
	private string CompleteVariable(ref TokenContext context)
	{
		needsVariableRefresh = true;
		switch (context.tokens.Length)
		{
		case 4:
			return GetCompletionList(CompletionContext.SectionHeaders);
		case 5:
			return GetObjectNames(context.tokens[3]);
		case 6:
			return GetAttributeList(context.tokens[3], context.tokens[4]);
		default:
			return null;
		}
	}

	/// <summary>
	/// From the fourth word on, it offers every math function name with "()" appended, followed by
	/// declared variables.
	/// </summary>
	private string CompleteExpression(ref TokenContext context)
	{
		needsVariableRefresh = true;
		if (context.tokens.Length > 3)
		{
			List<string> list = new List<string>();
			string[] functionNames = PremiseRule.MathFunctionNames;
			foreach (string str in functionNames)
			{
				list.Add(str + "()");
			}
			if (variableNames != null && variableNames.Count > 0)
			{
				list.AddRange(variableNames);
			}
			return ScriptEditorHelper.GetKeyword(Separator, list);
		}
		return null;
	}

	/// <summary>
	/// When an operator appears after the first word, count becomes the number of words from the
	/// operator on, so slots after it restart at 2. For example, IF PUMP P1 STATUS = O gives
	/// operatorIndex 4 and count 2. Because the next-to-last word is "=", pump values are offered
	/// when STATUS equals PumpAttributes[0].
	/// </summary>
	private string CompleteCondition(ref TokenContext context)
	{
		int operatorIndex = FindOperatorIndex(context.tokens);
		int count = context.tokens.Length;
		bool hasOperator = false;
		if (operatorIndex > 0)
		{
			count = context.tokens.Length - operatorIndex;
			hasOperator = true;
		}
		switch (count)
		{
		case 2:
			if (hasOperator && (context.tokens[context.tokens.Length - 2] == "=" || context.tokens[context.tokens.Length - 2] == "IS"))
			{
				if (AppContext.MainForm.IsEpanetEngine())
				{
					if (IsEpanetLinkStatus(context.tokens[1], context.tokens[context.tokens.Length - 3]))
					{
						return GetCompletionList(CompletionContext.ActiveStates);
					}
				}
				else
				{
					if (IsPumpStatus(context.tokens[1], context.tokens[context.tokens.Length - 3]))
					{
						return GetCompletionList(CompletionContext.OnOff);
					}
					if (IsLinkStatus(context.tokens[1], context.tokens[context.tokens.Length - 3]))
					{
						return GetCompletionList(CompletionContext.ClosedOrOpen);
					}
				}
			}
			return GetCompletionList(CompletionContext.NodeOrLinkNames);
		// With no operator, three words means a name is next, unless the second word resolves to
		// the keyword at index 7, which gets OptionListE.
		case 3:
			if (IsOperatorKeyword(context.tokens[context.tokens.Length - 2]))
			{
				return GetCompletionList(CompletionContext.OptionListE);
			}
			return GetObjectNames(context.tokens[context.tokens.Length - 2]);
		case 4:
			return GetAttributeList(context.tokens[context.tokens.Length - 3], context.tokens[context.tokens.Length - 2]);
		default:
			return null;
		}
	}

	internal static bool IsOperatorKeyword(string word)
	{
		return AppHelpers.FindPrefixIndex(word, KeywordItem.GetAllKeywords(AppContext.MainForm.GetActiveProject()), 6) == 7;
	}

	/// <summary>
	/// Counts words to find the slot: object keyword, name, attribute, operator, value, then series
	/// name. A whole line of four words counts as five, so the operator follows a finished
	/// attribute. Slots six and seven store tokens[3] and tokens[1] for GetValueOptions. For
	/// example, seven words ending in "= CURVE" and a partial word list curve names.
	/// </summary>
	private string CompleteAction(ref TokenContext context)
	{
		int count = context.tokens.Length;
		if (context.isWholeLine && count == 4)
		{
			count++;
		}
		switch (count)
		{
		case 2:
			return GetCompletionList(CompletionContext.ObjectList);
		case 3:
			return GetObjectNames(context.tokens[1]);
		case 4:
			return GetActionAttributes(context.tokens[1]);
		case 5:
			return GetCompletionList(CompletionContext.EqualsOrIs);
		case 6:
			DottedWord = context.tokens[3];
			currentObjectType = context.tokens[1];
			return GetCompletionList(CompletionContext.SpecialValues);
		case 7:
			DottedWord = context.tokens[3];
			currentObjectType = context.tokens[1];
			return GetSeriesNames(context.tokens[5]);
		default:
			return null;
		}
	}
}
