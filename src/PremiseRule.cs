/*
 * Turns rule-control text into PremiseRule objects, plus variable and expression entries, inside a
 * caller-supplied section list, and writes rules back out as text. ParseRules reads the text line
 * by line and maps each line's first field to an index in the project's RuleKeyWords. It then
 * sends the line to AddPremise or AddAction, or stores it as a variable or expression entry. A
 * private ParseContext holds the rule being built, its collected display text and the error
 * messages. FinishRule commits each rule, and Consolidate regroups the list at the end. The
 * keyword indices 0 to 8 line up with the ParseSection values, which lets the parser cast one to
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.EPANET;

/// <summary>
/// One rule: its premises, its Then and Else actions and an optional priority. It also holds the
/// static parser that builds these rules. Sorting compares rules by Name.
/// </summary>
public class PremiseRule : KeywordItem, IComparable
{
	/// <summary>
	/// Used as ControlLine2.Kind by ReportThenMessages and ReportElseMessages.
	/// </summary>
	public enum ClauseRole
	{
		None,
		Then,
		Else,
		Other
	}

	/// <summary>
	/// Rule through Control have values 0 to 8, the same as the keyword indices, so ParseRules can
	/// cast a keyword index straight to a section. Unknown is the state at the start and after an
	/// unrecognised keyword.
	/// </summary>
	public enum ParseSection
	{
		Rule,
		If,
		And,
		Or,
		Then,
		Else,
		Priority,
		Curve,
		Control,
		Comment,
		Unknown
	}

	/// <summary>
	/// Mutable state for a single ParseRules call. Sections is the caller's own list and is changed
	/// in place.
	/// </summary>
	private sealed class ParseContext
	{
		public TBaseProject Project;

		public List<KeywordItem> Sections;

		public PremiseRule CurrentRule;

		public StringBuilder CurrentText;

		public StringBuilder Messages;

		// Methods
		public ParseContext()
		{
		}

		/// <summary>
		/// Commits the rule being built, with the collected text as its DisplayText. A rule whose
		/// trimmed, case-insensitive name and runtime type match an entry already in Sections is
		/// dropped with a message. It does nothing when no rule is open, and it does not reset
		/// CurrentRule or CurrentText.
		/// </summary>
		internal void FinishRule()
		{
			if (CurrentRule != null)
			{
				if (PremiseRule.ContainsDuplicate(Sections, CurrentRule))
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("3795"), CurrentRule.Name));
				}
				else
				{
					CurrentRule.DisplayText = CurrentText.ToString();
					Sections.Add(CurrentRule);
				}
			}
		}

		internal void AddMessage(string message)
		{
			Messages.AppendLine(message);
		}

		/// <summary>
		/// Rebuilds Sections in this order: one variables group (category 0), one expressions group
		/// (category 1), then the rules in their original order. Any other kind of entry already in
		/// the list is discarded.
		/// </summary>
		internal void Consolidate()
		{
			List<KeywordItem> rules = new List<KeywordItem>();
			List<VariableBinding> variables = PremiseRule.FilterByType<VariableBinding>(Sections, false, null);
			string variablesName = Localizer2.GetLocalizedString("10658");
			int variablesCategory = 0;
			CompositeKeyword variablesGroup;
			List<ControlLine> expressions;
			CompositeKeyword expressionsGroup;
			KeywordItem[] items = variables.ToArray();
			variablesGroup = CreateGroup(variablesName, variablesCategory, items);
			expressions = PremiseRule.FilterByType<ControlLine>(Sections, false, null);
			string expressionsName = Localizer2.GetLocalizedString("10659");
			int expressionsCategory = 1;
			items = expressions.ToArray();
			expressionsGroup = CreateGroup(expressionsName, expressionsCategory, items);
			foreach (var item in Sections)
			{
				if (item is PremiseRule)
				{
					rules.Add(item);
				}
			}
			// Clearing is safe only here, after the groups and the rule list have copied every
			// entry they keep.
			Sections.Clear();
			if (variablesGroup != null)
			{
				Sections.Add(variablesGroup);
			}
			if (expressionsGroup != null)
			{
				Sections.Add(expressionsGroup);
			}
			Sections.AddRange(rules);
		}

		/// <summary>
		/// Returns null for a null or empty array, so Consolidate leaves out empty groups.
		/// </summary>
		internal CompositeKeyword CreateGroup(string name, int category, KeywordItem[] items)
		{
			if (items != null && items.Length != 0)
			{
				return new CompositeKeyword(Project, name, category, items);
			}
			return null;
		}
	}

	/// <summary>
	/// Values that the rule text uses to mean off and on.
	/// </summary>
	internal const int OffValue = 0;

	internal const int OnValue = 1;

	internal const string HrDepthName = "HR_DEPTH";

	/// <summary>
	/// Indices into project.RuleKeyWords, in the same order as ParseSection. ToString reads entries
	/// 0 and 6 directly.
	/// </summary>
	internal const int RuleKeyword = 0;

	internal const int IfKeyword = 1;

	internal const int AndKeyword = 2;

	internal const int OrKeyword = 3;

	internal const int ThenKeyword = 4;

	internal const int ElseKeyword = 5;

	internal const int PriorityKeyword = 6;

	internal const int SpareKeywordSeven = 7;

	internal const int SpareKeywordEight = 8;

	internal static string[] MathFunctionNames = new string[]
	{
		"abs",
		"sgn",
		"step",
		"sqrt",
		"log",
		"log10",
		"exp",
		"sin",
		"cos",
		"tan",
		"cot",
		"asin",
		"acos",
		"atan",
		"acot",
		"sinh",
		"cosh",
		"tanh",
		"coth"
	};

	internal static string[] ComparisonSymbols = new string[]
	{
		"=",
		"<>",
		"<",
		"<=",
		">",
		">="
	};

	internal static string[] TankAttributes = new string[]
	{
		"DEPTH",
		"MAXDEPTH",
		"HEAD",
		"VOLUME",
		"INFLOW"
	};

	internal static string[] LinkAttributes = new string[]
	{
		"FLOW",
		"FULLFLOW",
		"DEPTH",
		"FULLDEPTH",
		"VELOCITY",
		"LENGTH",
		"SLOPE",
		"STATUS",
		"TIMEOPEN",
		"TIMECLOSED"
	};

	internal static string[] LinkSettingAttributes = new string[]
	{
		"SETTING",
		"FLOW",
		"TIMEOPEN",
		"TIMECLOSED"
	};

	internal static string[] PumpAttributes = new string[]
	{
		"STATUS",
		"SETTING",
		"FLOW",
		"TIMEOPEN",
		"TIMECLOSED"
	};

	internal static string[] TimeParameters = new string[]
	{
		"TIME",
		"DATE",
		"MONTH",
		"DAY",
		"DAYOFYEAR",
		"CLOCKTIME"
	};

	/// <summary>
	/// Holds every name in TankAttributes, LinkAttributes, LinkSettingAttributes and
	/// TimeParameters, plus INTENSITY, in alphabetical order.
	/// </summary>
	internal static readonly string[] ObjectAttributes = new string[]
	{
		"CLOCKTIME",
		"DATE",
		"DAY",
		"DAYOFYEAR",
		"DEPTH",
		"FLOW",
		"FULLDEPTH",
		"FULLFLOW",
		"HEAD",
		"INFLOW",
		"INTENSITY",
		"LENGTH",
		"MAXDEPTH",
		"MONTH",
		"SETTING",
		"SLOPE",
		"STATUS",
		"TIME",
		"TIMECLOSED",
		"TIMEOPEN",
		"VELOCITY",
		"VOLUME"
	};

	/// <summary>
	/// The first six entries match ComparisonSymbols, and the word operators follow them.
	/// </summary>
	internal static string[] PremiseOperators = new string[]
	{
		"=",
		"<>",
		"<",
		"<=",
		">",
		">=",
		"IS",
		"NOT",
		"BELOW",
		"ABOVE"
	};

	internal static string[] PressureAttributes = new string[]
	{
		"DEMAND",
		"HEAD",
		"PRESSURE"
	};

	internal static string[] StatusAttributes = new string[]
	{
		"FLOW",
		"STATUS",
		"SETTING"
	};

	internal static string[] NodeAttributes = new string[]
	{
		"DEMAND",
		"HEAD",
		"PRESSURE",
		"LEVEL",
		"FILLTIME",
		"DRAINTIME"
	};

	internal static string[] DemandTimeAttributes = new string[]
	{
		"DEMAND",
		"TIME",
		"CLOCKTIME"
	};

	internal static string[] PumpStatusWords = new string[]
	{
		"ACTIVE",
		"OPEN",
		"CLOSED"
	};

	internal static readonly string[] ControlAttributes = new string[]
	{
		"DEMAND",
		"HEAD",
		"PRESSURE",
		"FLOW",
		"STATUS",
		"SETTING",
		"LEVEL",
		"FILLTIME",
		"DRAINTIME",
		"DEMAND",
		"TIME",
		"CLOCKTIME"
	};

	/// <summary>
	/// Filled only by AddPremise while parsing.
	/// </summary>
	private List<ControlRule> Premises;

	public List<ControlLine2> ThenActions;

	public List<ControlLine2> ElseActions;

	/// <summary>
	/// Written out by ToString only when HasPriority is set. The parser sets both together.
	/// </summary>
	public int Priority;

	public bool HasPriority;

	// Methods
	public PremiseRule(TBaseProject project, string name) : base(project, name)
	{
		Name = name;
		DisplayText = null;
		Premises = new List<ControlRule>();
		ThenActions = new List<ControlLine2>();
		ElseActions = new List<ControlLine2>();
		HasPriority = false;
	}

	/// <summary>
	/// Maps each action name to its Position. When a name repeats, the first one wins, and Then
	/// actions come before Else actions. Premises add no codes.
	/// </summary>
	internal override void LoadCodes(Dictionary<string, int> codes)
	{
		for (int i = 0; i < ThenActions.Count; i++)
		{
			if (!codes.ContainsKey(ThenActions[i].Name))
			{
				codes.Add(ThenActions[i].Name, ThenActions[i].Position);
			}
		}
		for (int i = 0; i < ElseActions.Count; i++)
		{
			if (!codes.ContainsKey(ElseActions[i].Name))
			{
				codes.Add(ElseActions[i].Name, ElseActions[i].Position);
			}
		}
	}

	/// <summary>
	/// Compares against action names only, trimmed and ignoring case. Premise keywords are not
	/// checked. FilterByType relies on this when it filters by name.
	/// </summary>
	internal override bool TestName(string name)
	{
		bool result = false;
		for (int i = 0; i < ThenActions.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(ThenActions[i].Name, name))
			{
				result = true;
				break;
			}
		}
		if (!result)
		{
			for (int i = 0; i < ElseActions.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(ElseActions[i].Name, name))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// True when any premise has Kind Value0, the kind that AddPremise checks against the project's
	/// nodes.
	/// </summary>
	internal bool HasPlainPremise()
	{
		foreach (ControlRule premise in Premises)
		{
			if (premise.Kind == PrintQuality.Value0)
			{
				return true;
			}
		}
		return false;
	}

	internal bool HasPremise(PrintQuality kind, string attribute)
	{
		foreach (ControlRule premise in Premises)
		{
			if (premise.Kind == kind && AppHelpers.EqualsIgnoreCaseTrimmed(premise.Attribute, attribute))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The position must always match. The name is compared only when checkName is true.
	/// </summary>
	internal override bool TestValue(bool checkName, string name, int position)
	{
		bool result = false;
		for (int i = 0; i < ThenActions.Count; i++)
		{
			if (ThenActions[i].Position == position && (!checkName || AppHelpers.EqualsIgnoreCaseTrimmed(ThenActions[i].Name, name)))
			{
				result = true;
				break;
			}
		}
		if (!result)
		{
			for (int i = 0; i < ElseActions.Count; i++)
			{
				if (ElseActions[i].Position == position && (!checkName || AppHelpers.EqualsIgnoreCaseTrimmed(ElseActions[i].Name, name)))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public override string ToString()
	{
		string separator = " ";
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(Project.RuleKeyWords[0] + separator + this.Name);
		for (int i = 0; i < this.Premises.Count; i++)
		{
			stringBuilder.AppendLine(this.Premises[i].ToString());
		}
		for (int i = 0; i < this.ThenActions.Count; i++)
		{
			stringBuilder.AppendLine(this.ThenActions[i].ToString());
		}
		for (int i = 0; i < this.ElseActions.Count; i++)
		{
			stringBuilder.AppendLine(this.ElseActions[i].ToString());
		}
		if (this.HasPriority)
		{
			stringBuilder.AppendLine(Project.RuleKeyWords[6] + separator + this.Priority.ToString());
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Renames referenced objects. Premises of Kind Value1 take new names from linkNames, and
	/// premises of Kind Value2 from objectNames. Actions always take them from objectNames, and
	/// Value0 premises are left as they are. For example, with linkNames mapping P1 to P1a, a
	/// Value1 premise keyed P1 becomes P1a and the method returns true.
	/// </summary>
	internal override bool ApplyMappings(Dictionary<string, string> linkNames, Dictionary<string, string> objectNames)
	{
		bool result;
		string key;
		result = false;
		for (int i = 0; i < this.Premises.Count; i++)
		{
			if (this.Premises[i].Kind == PrintQuality.Value1)
			{
				if (linkNames.ContainsKey(this.Premises[i].Keyword))
				{
					result = true;
					linkNames.TryGetValue(this.Premises[i].Keyword, out key);
					this.Premises[i].Keyword = key;
				}
			}
			else if (this.Premises[i].Kind == PrintQuality.Value2 && objectNames.ContainsKey(this.Premises[i].Keyword))
			{
				result = true;
				objectNames.TryGetValue(this.Premises[i].Keyword, out key);
				this.Premises[i].Keyword = key;
			}
		}
		for (int i = 0; i < this.ThenActions.Count; i++)
		{
			if (objectNames.ContainsKey(this.ThenActions[i].Name))
			{
				result = true;
				objectNames.TryGetValue(this.ThenActions[i].Name, out key);
				this.ThenActions[i].Name = key;
			}
		}
		for (int i = 0; i < this.ElseActions.Count; i++)
		{
			if (objectNames.ContainsKey(this.ElseActions[i].Name))
			{
				result = true;
				objectNames.TryGetValue(this.ElseActions[i].Name, out key);
				this.ElseActions[i].Name = key;
			}
		}
		// DisplayText is regenerated only after a change, so rules that were not renamed keep
		// their original comments.
		if (result)
		{
			this.DisplayText = this.ToString();
		}
		return result;
	}

	/// <summary>
	/// Returns true only when non-empty text was read to the end without an exception. hasErrors is
	/// set whenever any message was produced. Messages go to messageOutput when it is given.
	/// Otherwise they go to the main form's log, but only if showMessages is true.
	/// </summary>
	public static bool ParseRules(TBaseProject project, string ruleText, List<KeywordItem> sections, StringBuilder messageOutput, bool showMessages, out bool hasErrors, Dictionary<string, int> variableCodes = null)
	{
		ParseContext context = new ParseContext();
		context.Sections = sections;
		context.Project = project;
		string text;
		string content;
		List<string> fields = new List<string>();
		int fieldCount = 0;
		StreamReader streamReader = null;
		int index;
		int keywordIndex;
		int commentPosition;
		PremiseRule.ParseSection section = PremiseRule.ParseSection.Unknown;
		context.CurrentRule = null;
		context.CurrentText = new StringBuilder();
		int lineNumber = 0;
		context.Messages = new StringBuilder();
		hasErrors = false;
		FormMain mainForm = AppContext.MainForm;
		Encoding encoding = AppHelpers.DefaultEncoding();
		// When the caller passes variableCodes, names registered here stay visible to the caller
		// and to later calls.
		Dictionary<string, int> variables = variableCodes ?? new Dictionary<string, int>();
		try
		{
			if (string.IsNullOrEmpty(ruleText))
			{
				return false;
			}
			streamReader = AppHelpers.CreateStreamReader(new MemoryStream(encoding.GetBytes(ruleText)));
			while (!streamReader.EndOfStream)
			{
				text = streamReader.ReadLine();
				lineNumber++;
				if (text != null)
				{
					text = text.Trim();
				}
				if (!string.IsNullOrEmpty(text))
				{
					// A line that starts with ';' is kept only as display text. For other lines,
					// anything after ';' is left out of parsing, but the whole line is still kept
					// in the display text.
					commentPosition = text.IndexOf(";");
					if (commentPosition == 0)
					{
						context.CurrentText.AppendLine(text);
					}
					else
					{
						if (commentPosition > 0)
						{
							content = text.Substring(0, commentPosition);
						}
						else
						{
							content = text;
						}
						AppHelpers.SplitQuotedFields(content, ref fields, ref fieldCount);
						// A line with fewer than two fields is reported but kept in the display
						// text, and the section state does not change.
						if (fields.Count < 2)
						{
							context.AddMessage(Localizer2.GetLocalizedString("2755") + string.Format(Localizer2.GetLocalizedString("2769"), lineNumber) + "\r\n" + text);
							context.CurrentText.AppendLine(text);
						}
						else
						{
							// Gives a negative index when the first field matches no rule keyword.
							keywordIndex = AppHelpers.FindPrefixIndex(fields[0], context.Project.RuleKeyWords, 4);
							if (keywordIndex == 0)
							{
								// Under the EPANET engine, the extra fields are joined into the
								// name. For example, fields RULE, My, Rule are stored as the name
								// "My Rule". Otherwise the line is rejected and no new rule
								// starts, so the lines that follow attach to the previous rule.
								if (fields.Count > 2)
								{
									if (mainForm.IsEpanetEngine())
									{
										for (index = 2; index < fields.Count; index++)
										{
											fields[1] += " " + fields[index];
										}
									}
									else
									{
										context.AddMessage(string.Format(Localizer2.GetLocalizedString("3793"), lineNumber) + "\r\n" + text);
										context.CurrentText.AppendLine(text);
										continue;
									}
								}
								// Comment lines at the end of the previous rule's text are moved
								// to the new rule. This makes comments written just above a RULE
								// line belong to that rule.
								if (context.CurrentRule != null)
								{
									string trailingComments = PremiseRule.SplitTrailingComments(ref context.CurrentText);
									context.FinishRule();
									context.CurrentText = new StringBuilder();
									if (!string.IsNullOrEmpty(trailingComments))
									{
										context.CurrentText.Append(trailingComments);
									}
								}
								context.CurrentRule = new PremiseRule(context.Project, fields[1]);
								section = PremiseRule.ParseSection.Rule;
							}
							else if (keywordIndex == 1)
							{
								// AddPremise does nothing when no RULE line has opened a rule.
								PremiseRule.AddPremise(context.Project, variables, context.CurrentRule, fields, new Action<string>(context.AddMessage), lineNumber, content);
								section = PremiseRule.ParseSection.If;
							}
							else if (keywordIndex == 4 || keywordIndex == 5)
							{
								// This cast relies on ParseSection.Then and Else being 4 and 5.
								section = (PremiseRule.ParseSection)keywordIndex;
								PremiseRule.AddAction(context.Project, context.CurrentRule, fields, new Action<string>(context.AddMessage), lineNumber, content, section);
							}
							else if (keywordIndex == 2)
							{
								// AND continues whichever clause is open. After a Priority line or
								// an unknown keyword, it is kept only as text.
								if (section == PremiseRule.ParseSection.If)
								{
									PremiseRule.AddPremise(context.Project, variables, context.CurrentRule, fields, new Action<string>(context.AddMessage), lineNumber, content);
								}
								else if (section == PremiseRule.ParseSection.Then || section == PremiseRule.ParseSection.Else)
								{
									PremiseRule.AddAction(context.Project, context.CurrentRule, fields, new Action<string>(context.AddMessage), lineNumber, content, section);
								}
							}
							else if (keywordIndex == 3)
							{
								// OR counts only inside the IF clause.
								if (section == PremiseRule.ParseSection.If)
								{
									PremiseRule.AddPremise(context.Project, variables, context.CurrentRule, fields, new Action<string>(context.AddMessage), lineNumber, content);
								}
							}
							else if (keywordIndex == 6 && fields.Count == 2)
							{
								context.CurrentRule.Priority = AppHelpers.ToIntOrZero(fields[1]);
								context.CurrentRule.HasPriority = true;
								section = (PremiseRule.ParseSection)keywordIndex;
							}
							else if (keywordIndex == 7)
							{
								// Variable and expression lines go straight into Sections, not
								// into any rule. The continue also keeps them out of the current
								// rule's text. Registering the name makes a later premise that
								// starts with it be treated as a variable.
								section = PremiseRule.ParseSection.Curve;
								VariableBinding variable = new VariableBinding(context.Project, fields[1], lineNumber, fields.ToArray());
								variable.DisplayText = text;
								variable.BindTarget(context.Project, new Action<string>(context.AddMessage));
								context.Sections.Add(variable);
								variables[variable.Name] = 8;
								continue;
							}
							else if (keywordIndex == 8)
							{
								section = PremiseRule.ParseSection.Control;
								ControlLine expression = new ControlLine(context.Project, fields[1]);
								expression.DisplayText = text;
								context.Sections.Add(expression);
								variables[expression.Name] = 8;
								continue;
							}
							else if (keywordIndex < 0)
							{
								section = PremiseRule.ParseSection.Unknown;
								context.AddMessage(string.Format(Localizer2.GetLocalizedString("2756"), fields[0]) + string.Format(Localizer2.GetLocalizedString("2769"), lineNumber) + "\r\n" + text);
							}
							else
							{
								section = (PremiseRule.ParseSection)keywordIndex;
							}
							context.CurrentText.AppendLine(text);
						}
					}
				}
			}
			// Text that produced no entries at all, such as comments only, is kept in a
			// placeholder rule named with a single space, so the text is not lost.
			if (context.Sections.Count == 0 && context.CurrentText.Length > 0 && context.CurrentRule == null)
			{
				context.CurrentRule = new PremiseRule(context.Project, " ");
				context.CurrentRule.DisplayText = context.CurrentText.ToString();
				context.Sections.Add(context.CurrentRule);
				context.CurrentRule = null;
			}
			// Commits the last rule, which no following RULE line has closed.
			context.FinishRule();
			return true;
		}
		catch (Exception ex)
		{
			context.AddMessage(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			// Runs on every exit, including empty input and exceptions, so the caller's list is
			// always regrouped.
			context.Consolidate();
			if (streamReader != null)
			{
				streamReader.Close();
			}
			text = context.Messages.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				hasErrors = true;
				text = Localizer2.GetLocalizedString("3796") + "\r\n\r\n" + text;
				if (messageOutput == null)
				{
					if (showMessages)
					{
						mainForm.WriteLogMessage(text, AppConstants.ApplicationTitle);
					}
				}
				else
				{
					messageOutput.AppendLine(text);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps the list order. With filterByName, each entry's own TestName decides; for rules this
	/// matches action names.
	/// </summary>
	internal static List<T> FilterByType<T>(List<KeywordItem> items, bool filterByName = false, string name = null) where T : KeywordItem
	{
		List<T> list = new List<T>();
		foreach (KeywordItem current in items)
		{
			T typed = current as T;
			if (typed != null)
			{
				if (!filterByName)
				{
					list.Add(typed);
				}
				else if (current.TestName(name))
				{
					list.Add(typed);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Two entries count as the same when their runtime type names are equal and their names match,
	/// trimmed and ignoring case. A null item is never a duplicate.
	/// </summary>
	internal static bool ContainsDuplicate(List<KeywordItem> items, KeywordItem item)
	{
		if (item != null)
		{
			string name = item.GetType().Name;
			for (int i = 0; i < items.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(items[i].Name, item.Name) && name == items[i].GetType().Name)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same match as ContainsDuplicate but returns the first matching entry, or null.
	/// </summary>
	internal static KeywordItem FindDuplicate(List<KeywordItem> items, KeywordItem item)
	{
		if (item != null)
		{
			string name = item.GetType().Name;
			for (int i = 0; i < items.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(items[i].Name, item.Name) && name == items[i].GetType().Name)
				{
					return items[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Splits at CRLF, dropping empty lines, and walks back from the last line toward index 1 to
	/// find the last line that is not a comment. The lines after it are returned, and ruleText is
	/// replaced by the rest. For example, RULE A, IF, THEN, "; c" returns "; c" and keeps the first
	/// three lines. If every line after the first is a comment, nothing is moved. The result is an
	/// empty string when nothing moves and null on an exception.
	/// </summary>
	private static string SplitTrailingComments(ref StringBuilder ruleText)
	{
		try
		{
			StringBuilder stringBuilder = new StringBuilder();
			int i;
			string[] lines;
			string text = ruleText.ToString();
			string[] separators = new string[1]
			{
				"\r\n"
			};
			lines = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			int lastContentLine = lines.Length - 1;
			for (i = lastContentLine; i > 0; i--)
			{
				text = lines[i].Trim();
				if (!string.IsNullOrEmpty(text) && !lines[i].StartsWith(";"))
				{
					lastContentLine = i;
					break;
				}
			}
			if (lastContentLine < lines.Length - 1)
			{
				ruleText = new StringBuilder();
				for (i = 0; i <= lastContentLine; i++)
				{
					ruleText.AppendLine(lines[i]);
				}
				for (i = lastContentLine + 1; i < lines.Length; i++)
				{
					stringBuilder.AppendLine(lines[i]);
				}
			}
			return stringBuilder.ToString();
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Needs an open rule and at least three fields. fields[1] gives the action's object type, and
	/// a negative Position rejects the line. If the named object is missing, the line is reported,
	/// but the action is still added. For example, fields THEN, PUMP, P1, STATUS, =, OPEN give the
	/// name P1 and the value "STATUS = OPEN".
	/// </summary>
	private static void AddAction(TBaseProject project, PremiseRule rule, List<string> fields, Action<string> addMessage, int lineNumber, string line, PremiseRule.ParseSection section)
	{
		if (rule != null && fields.Count >= 3)
		{
			int index;
			ControlLine2 action = new ControlLine2(project, fields[1]);
			if (action.Position < 0)
			{
				addMessage(string.Format(Localizer2.GetLocalizedString("3797"), fields[1], lineNumber) + "\r\n" + line + "\r\n");
				return;
			}
			string text = fields[2];
			TLink tLink = (project != null) ? project.FindLinkOfType(action.Position, text) : null;
			if (tLink == null)
			{
				// For this project type, a Link action whose name matches no link may also name a
				// pump.
				TProject2 tproject = project as TProject2;
				if (tproject != null && AppHelpers.EqualsIgnoreCaseTrimmed(action.Keyword, "Link"))
				{
					tLink = tproject.FindPump(text);
				}
			}
			if (tLink == null)
			{
				addMessage(string.Format(Localizer2.GetLocalizedString("2759"), text) + string.Format(Localizer2.GetLocalizedString("2769"), lineNumber) + "\r\n" + line + "\r\n");
			}
			// When there are exactly three fields, the value stays null when it reaches ParseLine.
			string value = null;
			for (index = 3; index < fields.Count; index++)
			{
				if (value == null)
				{
					value = fields[index];
				}
				else
				{
					value = value + " " + fields[index];
				}
			}
			action.Name = text;
			action.Prefix = fields[0];
			if (section == PremiseRule.ParseSection.Then)
			{
				rule.ThenActions.Add(action);
			}
			else if (section == PremiseRule.ParseSection.Else)
			{
				rule.ElseActions.Add(action);
			}
			action.ParseLine(value);
		}
	}

	/// <summary>
	/// Needs an open rule, a project and at least three fields. If fields[1] is a registered
	/// variable, the premise is reset and keyed by the variable name, and its value starts at
	/// fields[2]; for example, AND X &gt; 5 gives keyword X and value "&gt; 5". Otherwise Kind
	/// Value5 is rejected, and the object in fields[2] is checked against nodes, links or pumps by
	/// kind. Link and pump kinds also have fields[3] checked as an attribute. A failed check only
	/// adds a message.
	/// </summary>
	private static void AddPremise(TBaseProject project, Dictionary<string, int> variables, PremiseRule rule, List<string> fields, Action<string> addMessage, int lineNumber, string line)
	{
		if (rule != null && project != null && fields.Count >= 3)
		{
			int firstValueIndex;
			ControlRule premise = new ControlRule(project, fields[1]);
			string text;
			if (variables.ContainsKey(fields[1]))
			{
				text = fields[1];
				firstValueIndex = 2;
				// The premise was already built from fields[1] before this line blanks it. The
				// caller keeps its display text from the raw line, not from fields.
				fields[1] = string.Empty;
				premise.Reset();
			}
			else
			{
				if (premise.Kind == PrintQuality.Value5)
				{
					addMessage(string.Format(Localizer2.GetLocalizedString("3797"), fields[1], lineNumber) + "\r\n" + line + "\r\n");
					return;
				}
				text = fields[2];
				firstValueIndex = 3;
				if (premise.Kind == PrintQuality.Value0)
				{
					if (project.FindNode(text) == null)
					{
						addMessage(string.Format(Localizer2.GetLocalizedString("3798"), fields[1], text, lineNumber) + "\r\n" + line + "\r\n");
					}
				}
				else if (premise.Kind == PrintQuality.Value1)
				{
					if (project.FindLink(text) == null)
					{
						addMessage(string.Format(Localizer2.GetLocalizedString("3798"), fields[1], text, lineNumber) + "\r\n" + line + "\r\n");
					}
					if (fields.Count > 3 && !premise.CheckAttribute(fields[3]))
					{
						addMessage(string.Format(Localizer2.GetLocalizedString("3798"), fields[3], text, lineNumber) + "\r\n" + line + "\r\n");
					}
				}
				else if (premise.Kind == PrintQuality.Value2)
				{
					if (project.FindPump(text) == null)
					{
						addMessage(string.Format(Localizer2.GetLocalizedString("3798"), fields[1], text, lineNumber) + "\r\n" + line + "\r\n");
					}
					if (fields.Count > 3 && !premise.CheckAttribute(fields[3]))
					{
						addMessage(string.Format(Localizer2.GetLocalizedString("3798"), fields[3], text, lineNumber) + "\r\n" + line + "\r\n");
					}
				}
			}
			string value = null;
			for (int i = firstValueIndex; i < fields.Count; i++)
			{
				if (value == null)
				{
					value = fields[i];
				}
				else
				{
					value = value + " " + fields[i];
				}
			}
			premise.Prefix = fields[0];
			premise.Keyword = text;
			premise.Value = value;
			rule.Premises.Add(premise);
		}
	}

	/// <summary>
	/// Orders rules by Name with culture-sensitive string comparison. Anything that is not a
	/// PremiseRule compares as -1.
	/// </summary>
	public int CompareTo(object target)
	{
		PremiseRule rule = target as PremiseRule;
		if (rule != null)
		{
			return this.Name.CompareTo(rule.Name);
		}
		return -1;
	}

	/// <summary>
	/// Each action's Kind decides, not the list it is in. Actions of Kind Then in either list are
	/// reported.
	/// </summary>
	internal void ReportThenMessages(Action<string> report)
	{
		foreach (ControlLine2 action in this.ThenActions)
		{
			if (action.Kind == ClauseRole.Then)
			{
				report(action.Value);
			}
		}
		foreach (ControlLine2 action in this.ElseActions)
		{
			if (action.Kind == ClauseRole.Then)
			{
				report(action.Value);
			}
		}
	}

	/// <summary>
	/// The mirror of ReportThenMessages: it reports the Value of every action in either list whose
	/// Kind is Else.
	/// </summary>
	internal void ReportElseMessages(Action<string> report)
	{
		foreach (ControlLine2 action in this.ThenActions)
		{
			if (action.Kind == ClauseRole.Else)
			{
				report(action.Value);
			}
		}
		foreach (ControlLine2 action in this.ElseActions)
		{
			if (action.Kind == ClauseRole.Else)
			{
				report(action.Value);
			}
		}
	}
}
