/*
 * Checks single-line link control statements of the form "LINK id status IF NODE id ABOVE|BELOW
 * value" or "LINK id status AT TIME|CLOCKTIME value [AM|PM]" against a project's links and nodes.
 * ParseLine splits the line into tokens and sends each one to ParseToken, a token-by-token state
 * machine. The virtual On* hooks report comments, token positions, accepted tokens and invalid
 * spans, so a subclass can act on them. The optional ErrorHandler receives localized messages that
 * include the line number and line text.
 */
using System;

internal class ControlRuleParser
{
	/// <summary>
	/// Grammar positions. Each value names the kind of token expected next, and Error swallows
	/// every remaining token on the line.
	/// </summary>
	internal enum RuleParseState
	{
		Start,
		LinkId,
		AfterLinkId,
		IfKeyword,
		AtKeyword,
		ExpectNodeKeyword,
		ExpectNodeId,
		TimeKeyword,
		TimeValue,
		ClockTimeKeyword,
		ClockTimeValue,
		ExpectLevelKeyword,
		ExpectLevelValue,
		ExpectAmPm,
		Error
	}

	internal enum ControlClause
	{
		Category0,
		Category1,
		Category2,
		Category3,
		Category4,
		Category5,
		Category6,
		Category7,
		Category8,
		Category9
	}

	/// <summary>
	/// state drives the switch in ParseToken. previousState trails it by one token, which lets the
	/// token after the status word choose between the IF and AT branches.
	/// </summary>
	private ControlRuleParser.RuleParseState state;

	private ControlRuleParser.RuleParseState previousState;

	private PCSWMM.EPANET.TProject2 project;

	/// <summary>
	/// Keyword lists separated by semicolons and sorted alphabetically; they hold the same words
	/// that ParseToken compares against.
	/// </summary>
	internal static string NodeKeyword;

	internal static string IfKeyword;

	internal static string LinkKeyword;

	internal static string StatusOptions;

	internal static string ConditionOptions;

	internal static string TimeOptions;

	internal static string LevelOptions;

	internal static string ClockOptions;

	/// <summary>
	/// Object type of the link named on the line; it starts at 3 for each LINK line. Only types 4
	/// and 5 allow a numeric setting in place of OPEN/CLOSED.
	/// </summary>
	private int linkType;

	/// <summary>
	/// Optional. Each report is skipped when this is null, but the On* hooks still fire.
	/// </summary>
	protected Action<string> ErrorHandler;

	private string invalidTokenFormat;

	private string currentLine;

	private int lineNumber;

	public ControlRuleParser(PCSWMM.EPANET.TProject2 project)
	{
		this.project = project;
		this.invalidTokenFormat = Localizer2.GetLocalizedString("2756");
	}

	/// <summary>
	/// lineStart is the line's offset in the whole text. Every token position passed to the hooks
	/// is lineStart plus the token's offset within the line.
	/// </summary>
	internal void ParseLine(string line, int lineNumber, int lineStart)
	{
		this.currentLine = line;
		this.lineNumber = lineNumber;
		if (string.IsNullOrEmpty(line))
		{
			return;
		}
		if (line[0] == ';')
		{
			this.OnComment();
			return;
		}
		WordToken token;
		int e = 0;
		// The trailing space is part of the match, so a bare "LINK" or "LINKX" counts as invalid.
		if (line.StartsWith("LINK ", StringComparison.OrdinalIgnoreCase))
		{
			ControlRuleParser parser = this;
			ControlRuleParser.RuleParseState initialState = ControlRuleParser.RuleParseState.Start;
			// Both states are reset to Start so nothing left over from an earlier line affects
			// this one.
			this.state = ControlRuleParser.RuleParseState.Start;
			parser.previousState = initialState;
			this.linkType = 3;
			this.OnLinkStart();
			// e is advanced by TryReadToken2, so the loop ends when the line has no tokens left.
			while (ScriptEditor2.TryReadToken2(line, ref e, out token))
			{
				this.ParseToken(lineStart + token.Start(), token.Length(), token);
			}
		}
		else
		{
			// Any other line is marked invalid from start to end. Only its first token is quoted
			// in the error message.
			this.OnTokenStart(lineStart);
			this.OnInvalidToken(lineStart, line.Length);
			if (this.ErrorHandler != null && ScriptEditor2.TryReadToken2(line, ref e, out token))
			{
				this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
			}
		}
	}

	/// <summary>
	/// Example "LINK P1 OPEN IF NODE N1 ABOVE 10": LINK goes Start to LinkId (style 3). P1 is
	/// looked up and moves to AfterLinkId (style 10). OPEN is accepted there. IF, seen while
	/// previousState is AfterLinkId, jumps to IfKeyword. NODE, then N1 (style 10), then ABOVE, then
	/// 10 (style 2) leave the state at Error.
	/// </summary>
	private void ParseToken(int position, int length, WordToken token)
	{
		if (length <= 0)
		{
			return;
		}
		// Comparisons ignore case because the text is uppercased. The uppercased form is also what
		// gets passed to the link and node lookups.
		string e = token.Text().ToUpper();
		if (string.IsNullOrWhiteSpace(e))
		{
			this.OnTokenStart(position);
			this.OnTokenAccepted(position, 0);
			return;
		}
		// This branch runs on the token after the status word. That token must be IF or AT;
		// anything else moves to Error, so it is both reported and marked invalid by the Error
		// case below.
		if (this.previousState == ControlRuleParser.RuleParseState.AfterLinkId)
		{
			if (e == "IF")
			{
				this.state = ControlRuleParser.RuleParseState.IfKeyword;
			}
			else if (e == "AT")
			{
				this.state = ControlRuleParser.RuleParseState.AtKeyword;
			}
			else
			{
				this.state = ControlRuleParser.RuleParseState.Error;
				if (this.ErrorHandler != null)
				{
					this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				}
			}
		}
		else if (this.previousState == ControlRuleParser.RuleParseState.AtKeyword)
		{
			// AtKeyword stays put after accepting AT, so the next token arrives here and must be
			// TIME or CLOCKTIME.
			if (e == "TIME")
			{
				this.state = ControlRuleParser.RuleParseState.TimeKeyword;
			}
			else if (e == "CLOCKTIME")
			{
				this.state = ControlRuleParser.RuleParseState.ClockTimeKeyword;
			}
			else
			{
				this.state = ControlRuleParser.RuleParseState.Error;
				if (this.ErrorHandler != null)
				{
					this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				}
			}
		}
		// This must run before the switch. The switch then moves state one step ahead, and
		// previousState keeps the step this token used.
		this.previousState = this.state;
		this.OnTokenStart(position);
		PCSWMM.TLink x;
		switch (this.state)
		{
		case ControlRuleParser.RuleParseState.Start:
			this.state = ControlRuleParser.RuleParseState.LinkId;
			this.OnTokenAccepted(length, 3);
			return;
		case ControlRuleParser.RuleParseState.LinkId:
			this.state = ControlRuleParser.RuleParseState.AfterLinkId;
			// The state has already moved on, so an unknown link is reported but parsing carries
			// on with the rest of the line.
			x = this.project.FindLinkInAnyList(e);
			if (x != null)
			{
				this.linkType = x.ObjType;
				this.OnTokenAccepted(length, 10);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(Localizer2.GetLocalizedString("2759"), e) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		// State stays AfterLinkId. This makes the next token go through the IF/AT check at the top
		// of the method.
		case ControlRuleParser.RuleParseState.AfterLinkId:
		{
			if (e == "OPEN" || e == "CLOSED")
			{
				this.OnTokenAccepted(length, 3);
				return;
			}
			if (this.linkType != 4 && this.linkType != 5)
			{
				this.OnInvalidToken(position, length);
				if (this.ErrorHandler != null)
				{
					this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
					return;
				}
				return;
			}
			double number;
			if (AppHelpers.TryParseDouble(e, out number))
			{
				this.OnTokenAccepted(length, 2);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(Localizer2.GetLocalizedString("2762"), token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		}
		// The IF token is accepted here; the pre-check already chose this branch.
		case ControlRuleParser.RuleParseState.IfKeyword:
			this.state = ControlRuleParser.RuleParseState.ExpectNodeKeyword;
			this.OnTokenAccepted(length, 3);
			return;
		case ControlRuleParser.RuleParseState.AtKeyword:
			this.OnTokenAccepted(length, 3);
			return;
		case ControlRuleParser.RuleParseState.ExpectNodeKeyword:
			this.state = ControlRuleParser.RuleParseState.ExpectNodeId;
			if (e == "NODE")
			{
				this.OnTokenAccepted(length, 3);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		case ControlRuleParser.RuleParseState.ExpectNodeId:
			this.state = ControlRuleParser.RuleParseState.ExpectLevelKeyword;
			if (this.project.FindNodeInAnyList(e) != null)
			{
				this.OnTokenAccepted(length, 10);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(Localizer2.GetLocalizedString("2758"), token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		case ControlRuleParser.RuleParseState.TimeKeyword:
			this.state = ControlRuleParser.RuleParseState.TimeValue;
			this.OnTokenAccepted(length, 3);
			return;
		// Any value ends the statement, whether valid or not. Tokens after it fall into Error.
		case ControlRuleParser.RuleParseState.TimeValue:
		{
			this.state = ControlRuleParser.RuleParseState.Error;
			if (ScriptEditor2.IsNumberOrClockTime(e))
			{
				this.OnTokenAccepted(length, 2);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(Localizer2.GetLocalizedString("2766") + AppConstants.ColonSeparator() + token.Text() + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		}
		case ControlRuleParser.RuleParseState.ClockTimeKeyword:
			this.state = ControlRuleParser.RuleParseState.ClockTimeValue;
			this.OnTokenAccepted(length, 3);
			return;
		case ControlRuleParser.RuleParseState.ClockTimeValue:
		{
			// A clock value is accepted with style 3, not 2. It may be followed by AM or PM, which
			// then moves to Error.
			this.state = ControlRuleParser.RuleParseState.ExpectAmPm;
			if (ScriptEditor2.IsNumberOrClockTime(e))
			{
				this.OnTokenAccepted(length, 3);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(Localizer2.GetLocalizedString("2766") + AppConstants.ColonSeparator() + token.Text() + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		}
		case ControlRuleParser.RuleParseState.ExpectLevelKeyword:
			this.state = ControlRuleParser.RuleParseState.ExpectLevelValue;
			if (e == "ABOVE" || e == "BELOW")
			{
				this.OnTokenAccepted(length, 3);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		// The threshold must be a number. After it the line is complete, and every later token is
		// invalid.
		case ControlRuleParser.RuleParseState.ExpectLevelValue:
		{
			this.state = ControlRuleParser.RuleParseState.Error;
			double level;
			if (AppHelpers.TryParseDouble(e, out level))
			{
				this.OnTokenAccepted(length, 2);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(Localizer2.GetLocalizedString("2762"), token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		}
		case ControlRuleParser.RuleParseState.ExpectAmPm:
			this.state = ControlRuleParser.RuleParseState.Error;
			if (e == "AM" || e == "PM")
			{
				this.OnTokenAccepted(length, 3);
				return;
			}
			this.OnInvalidToken(position, length);
			if (this.ErrorHandler != null)
			{
				this.ErrorHandler(string.Format(this.invalidTokenFormat, token.Text()) + string.Format(Localizer2.GetLocalizedString("2769"), this.lineNumber) + "\r\n" + this.currentLine + "\r\n");
				return;
			}
			return;
		// Reached after a statement ends or after an IF/AT failure. Only the hook is called here,
		// with no extra message.
		case ControlRuleParser.RuleParseState.Error:
		default:
			this.OnInvalidToken(position, length);
			return;
		}
	}

	/// <summary>
	/// The base hooks do nothing. For each token, OnTokenStart comes first with the absolute
	/// position, then one of OnTokenAccepted (length and style code) or OnInvalidToken.
	/// </summary>
	protected virtual void OnInvalidToken(int start, int length)
	{
	}

	/// <summary>
	/// Style codes in use: 0 for whitespace, 2 for numbers and time values, 3 for keywords and
	/// clock values, and 10 for IDs found in the project.
	/// </summary>
	protected virtual void OnTokenAccepted(int length, int style)
	{
	}

	protected virtual void OnTokenStart(int position)
	{
	}

	protected virtual void OnComment()
	{
	}

	protected virtual void OnLinkStart()
	{
	}

	/// <summary>
	/// Fills the keyword lists once, before first use of the class.
	/// </summary>
	static ControlRuleParser()
	{
		ControlRuleParser.NodeKeyword = "NODE";
		ControlRuleParser.IfKeyword = "IF";
		ControlRuleParser.LinkKeyword = "LINK";
		ControlRuleParser.StatusOptions = "CLOSED;OPEN";
		ControlRuleParser.ConditionOptions = "AT;IF";
		ControlRuleParser.TimeOptions = "CLOCKTIME;TIME";
		ControlRuleParser.LevelOptions = "ABOVE;BELOW";
		ControlRuleParser.ClockOptions = "AM;PM";
	}
}
