/*
 * Picks a result for an object from an ordered list of condition rules: each rule holds an
 * operator, a term to compare against and a value expression to return when the comparison holds.
 * FieldFilter creates the rules in AddClause, checks them with MatchesEntity or MatchesShapeValue,
 * and then tries Evaluate on each one in turn. Whether a comparison is textual or numeric is read
 * from the owner's IsTextFilter flag, so the owner must set that flag before these checks run.
 * LIKE patterns are rewritten into .NET regular expressions by IsLikeMatch.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Enums;

internal class Clause
{
	internal FieldFilter Owner;

	/// <summary>
	/// Comparison selector as set by AddClause and applied by Evaluate: Option0 is =, Option1 is
	/// &lt;&gt;, Option2 is &gt;, Option3 is &gt;=, Option4 is &lt;, Option5 is &lt;= and Option6
	/// is LIKE.
	/// </summary>
	internal StatusKind Operator;

	/// <summary>
	/// Left null for the default clause, which is never compared and is used only when no other
	/// clause matches.
	/// </summary>
	internal AttributeTerm Operand;

	internal ExpressionParser Value;

	internal Clause(FieldFilter owner)
	{
		Owner = owner;
		// Equality is the operator used when a condition has no operator prefix.
		Operator = StatusKind.Option0;
	}

	/// <summary>
	/// Checks the clause against an object name and type before any shape is read, and returns the
	/// first problem found as a localized message; the default clause skips every check that
	/// involves Operand.
	/// </summary>
	internal bool MatchesEntity(string objectName, EntityType entityType, bool isDefault, out string error)
	{
		error = null;
		// A clause with no value fails, but error stays null.
		if (Value == null)
		{
			return false;
		}
		if (Operand == null && !isDefault)
		{
			return false;
		}
		if (!isDefault && !Operand.ResolveObject(objectName, entityType))
		{
			error = Operand.ErrorMessage;
			return false;
		}
		// References are checked here only for expression values; other value kinds are not
		// checked at this stage.
		if (Value is AttributeNode)
		{
			((AttributeNode)Value).ValidateReferences(objectName, entityType);
			if (Value.HasError())
			{
				error = Value.ErrorMessage();
				return false;
			}
		}
		// LIKE is allowed only on text filters, and text filters allow only =, <> and LIKE, so
		// Evaluate never meets an operator it cannot handle.
		if (Operator == StatusKind.Option6)
		{
			if (!Owner.IsTextFilter())
			{
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("816"), Operator);
				return false;
			}
		}
		else if (Operator != StatusKind.Option0 && Operator != StatusKind.Option1 && Owner.IsTextFilter())
		{
			error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("4005"), Operator);
			return false;
		}
		// The operand's kind must match the filter's kind, so a text filter cannot be compared
		// against a number and a numeric filter cannot be compared against text.
		if (!isDefault)
		{
			if (Owner.IsTextFilter() && !Operand.IsText())
			{
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("6289") + AppConstants.ColonSeparator() + Operand.RawText;
				return false;
			}
			if (!Owner.IsTextFilter() && Operand.IsText())
			{
				error = string.Format(Localizer2.GetLocalizedString("1111"), string.Empty, Operand.TextValue);
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + error;
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Runs the same checks as MatchesEntity against a single shape, but evaluates Value on that
	/// shape for every value kind, not just expressions.
	/// </summary>
	internal bool MatchesShapeValue(TGIS_Shape shape, bool isDefault, out string error)
	{
		error = null;
		if (Value == null)
		{
			return false;
		}
		if (Operand == null && !isDefault)
		{
			return false;
		}
		if (!isDefault && !Operand.ResolveFromShape(shape))
		{
			error = Operand.ErrorMessage;
			return false;
		}
		Value.EvaluateShape(shape);
		if (Value.HasError())
		{
			error = Value.ErrorMessage();
			return false;
		}
		if (Operator == StatusKind.Option6)
		{
			if (!Owner.IsTextFilter())
			{
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("816"), Operator);
				return false;
			}
		}
		else if (Operator != StatusKind.Option0 && Operator != StatusKind.Option1 && Owner.IsTextFilter())
		{
			error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("4005"), Operator);
			return false;
		}
		if (!isDefault)
		{
			if (Owner.IsTextFilter() && !Operand.IsText())
			{
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("6289") + AppConstants.ColonSeparator() + Operand.RawText;
				return false;
			}
			if (!Owner.IsTextFilter() && Operand.IsText())
			{
				error = string.Format(Localizer2.GetLocalizedString("1111"), string.Empty, Operand.TextValue);
				error = Localizer2.GetLocalizedString("6288") + AppConstants.ColonSeparator() + error;
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Tests one value against Operand; text filters compare text and numeric filters compare value
	/// with the operand's value at valueIndex. An operator that does not apply to the filter's kind
	/// falls through and returns false.
	/// </summary>
	internal bool Evaluate(string text, double value, int valueIndex = 0)
	{
		if (Owner.IsTextFilter())
		{
			switch (Operator)
			{
			case StatusKind.Option0:
				if (text == Operand.TextValue)
				{
					return true;
				}
				break;
			case StatusKind.Option1:
				if (text != Operand.TextValue)
				{
					return true;
				}
				break;
			case StatusKind.Option6:
				if (IsLikeMatch(text, Operand.TextValue))
				{
					return true;
				}
				break;
			}
		}
		else
		{
			switch (Operator)
			{
			case StatusKind.Option0:
				if (value == Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			case StatusKind.Option1:
				if (value != Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			case StatusKind.Option2:
				if (value > Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			case StatusKind.Option3:
				if (value >= Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			case StatusKind.Option4:
				if (value < Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			case StatusKind.Option5:
				if (value <= Operand.GetValueAt(valueIndex))
				{
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns a LIKE pattern into an anchored regex: % becomes .*?, _ becomes ., and ~ escapes a
	/// following % or _. For example, "A_b%" becomes "^A.b.*?", which has no end anchor, and
	/// "%pipe" becomes ".*?pipe$".
	/// </summary>
	internal static bool IsLikeMatch(string text, string pattern)
	{
		List<char> list = new List<char>();
		string trimmed = pattern.Trim();
		if (trimmed.Length > 0)
		{
			int i;
			char c;
			for (i = 0; i < trimmed.Length; i++)
			{
				c = trimmed[i];
				// A pattern that does not begin with % must match at the start of the text.
				if (i == 0 && c != '%')
				{
					list.Add('^');
				}
				if (c == '~')
				{
					// A trailing ~ is dropped, and a ~ before any character other than % or _ is
					// dropped while that character is still processed normally.
					if (i >= trimmed.Length - 1)
					{
						continue;
					}
					if (trimmed[i + 1] == '%')
					{
						list.Add('%');
						i++;
					}
					else if (trimmed[i + 1] == '_')
					{
						list.Add('_');
						i++;
					}
				}
				else if (c == '%')
				{
					list.Add('.');
					list.Add('*');
					list.Add('?');
				}
				else if (c == '_')
				{
					list.Add('.');
				}
				else if (IsRegexSpecial(c))
				{
					list.Add('\\');
					list.Add(c);
				}
				else
				{
					list.Add(c);
				}
			}
			// The end anchor is skipped only when the pattern ends in an unescaped %; an escaped
			// "~%" still requires the match to end there.
			c = trimmed[trimmed.Length - 1];
			if (c != '%')
			{
				list.Add('$');
			}
			else
			{
				i = trimmed.Length - 2;
				if (i >= 0 && trimmed[i] == '~')
				{
					list.Add('$');
				}
			}
			pattern = new string(list.ToArray());
		}
		// An all-blank pattern is passed to Regex unchanged.
		return Regex.IsMatch(text, pattern);
	}

	/// <summary>
	/// Reports whether c gets a backslash before it in the built regex.
	/// </summary>
	private static bool IsRegexSpecial(char c)
	{
		switch (c)
		{
		case ' ':
		case '#':
		case '$':
		case '(':
		case ')':
		case '*':
		case '+':
		case '.':
		case '?':
		case '^':
		case '[':
		case '{':
		case '\\':
		case '|':
			break;
		default:
			return false;
		}
		return true;
	}
}
