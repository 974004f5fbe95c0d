/*
 * Works out a field's value from a header expression and an ordered set of condition clauses.
 * TryParseHeader parses the first line of a definition into Parser, and each AddClause call
 * appends one comparison rule or sets the default rule. TryInitialize (against an object name and
 * type) and ReadShape (against a shape) both set the shared isText flag before they check the
 * clauses, because the clauses read that flag through IsTextFilter. GetText and GetValueAt then
 * return the value of the first clause that matches, or else the default clause, or else the raw
 * field value saved by ReadShape, or else an empty or zero result.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Enums;

internal class FieldFilter : FieldBase
{
	internal FileType FileKind;

	internal AttributeNode Parser;

	/// <summary>
	/// True when the header is a single text term; this decides whether clauses compare text or
	/// numbers.
	/// </summary>
	private bool isText;

	internal List<Clause> Clauses;

	internal Clause DefaultClause;

	/// <summary>
	/// Raw value of the target field, captured in ReadShape only when there is no default clause,
	/// and used as the last fallback.
	/// </summary>
	private object fieldValue;

	internal bool IsTextFilter()
	{
		return isText;
	}

	internal FieldFilter(FileType fileKind)
	{
		FileKind = fileKind;
		isText = false;
		Clauses = new List<Clause>();
	}

	internal override bool TryInitialize(string objectName, EntityType entityType, out string error)
	{
		// Runs the base ReadShape with no shape; the error it sets is what returns if Parser is
		// missing.
		base.ReadShape(null, out error);
		if (Parser == null)
		{
			return false;
		}
		Parser.ValidateReferences(objectName, entityType);
		if (Parser.HasError())
		{
			error = Parser.ErrorMessage();
			return false;
		}
		FieldBase root = Parser.Root();
		isText = false;
		// The header counts as text only when its root is a single term of this form whose term
		// reports text; anything else is treated as numeric.
		if (root.fourthChild == null && root.index == 8 && root.sourceTable != null && root.sourceTable.TermKind() != ChoiceKind.Option1 && root.sourceTable.IsText())
		{
			isText = true;
		}
		// Each clause is checked, and the first failure stops initialization and passes its
		// message on.
		for (int i = 0; i < Clauses.Count; i++)
		{
			if (!Clauses[i].MatchesEntity(objectName, entityType, isDefault: false, out error))
			{
				return false;
			}
		}
		if (DefaultClause != null && !DefaultClause.MatchesEntity(objectName, entityType, isDefault: true, out error))
		{
			return false;
		}
		return true;
	}

	internal override bool ReadShape(TGIS_Shape shape, out string error)
	{
		error = null;
		if (Parser == null)
		{
			return false;
		}
		// The header is evaluated on this shape first, so that GetText and GetValueAt later read
		// values from this shape.
		Parser.EvaluateShape(shape);
		if (Parser.HasError())
		{
			error = Parser.ErrorMessage();
			return false;
		}
		FieldBase root = Parser.Root();
		isText = false;
		if (root.fourthChild == null && root.index == 8 && root.sourceTable != null && root.sourceTable.TermKind() != ChoiceKind.Option1 && root.sourceTable.IsText())
		{
			isText = true;
		}
		for (int i = 0; i < Clauses.Count; i++)
		{
			if (!Clauses[i].MatchesShapeValue(shape, isDefault: false, out error))
			{
				return false;
			}
		}
		if (DefaultClause == null)
		{
			// The raw field is kept only when there is no default clause, since a default clause
			// would always be chosen before it.
			if (TargetField != null)
			{
				fieldValue = shape.GetField(TargetField.Name);
				TProject tProject = AppContext.MainForm.imethod_0();
				if (TargetField.Expression == LayerFieldConfig.WidthFavorite && tProject != null)
				{
					// When Length is zero and Width is positive, Length is derived as area times
					// 10000 (SI) or 43560 (other units) divided by width, rounded to 3 places and
					// written back; for example, SI area 2 and width 50 give 400.
					double length = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Length"));
					if (length == 0.0)
					{
						double width = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Width"));
						double area = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Area"));
						if (width > 0.0)
						{
							length = ((tProject.UnitSystem != FieldCatalog.TUnitSystem.SI) ? (area * 43560.0 / width) : (area * 10000.0 / width));
							length = Math.Round(length, 3);
							shape.SetField("Length", length);
						}
					}
				}
			}
		}
		else if (!DefaultClause.MatchesShapeValue(shape, isDefault: true, out error))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Clauses are tried in the order they were added, and the first match wins, so that order
	/// decides which label is returned.
	/// </summary>
	internal override string GetText()
	{
		double argument;
		string text;
		if (IsTextFilter())
		{
			// Text filters compare the header term's text and ignore the numeric argument.
			text = Parser.Root().sourceTable.TextValue;
			argument = 0.0;
		}
		else
		{
			text = null;
			argument = Parser.GetValue(0);
		}
		Clause clause;
		for (int i = 0; i < Clauses.Count; i++)
		{
			clause = Clauses[i];
			if (clause.Evaluate(text, argument, 0))
			{
				return clause.Value.GetLabel();
			}
		}
		if (DefaultClause != null)
		{
			return DefaultClause.Value.GetLabel();
		}
		if (fieldValue != null)
		{
			return fieldValue.ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// Works like GetText but yields the number at valueIndex, using that index both for the header
	/// value and for the comparison operand.
	/// </summary>
	internal override double GetValueAt(int valueIndex)
	{
		double argument;
		string text;
		if (IsTextFilter())
		{
			text = Parser.Root().sourceTable.TextValue;
			argument = 0.0;
		}
		else
		{
			text = null;
			argument = Parser.GetValue(valueIndex);
		}
		Clause clause;
		for (int i = 0; i < Clauses.Count; i++)
		{
			clause = Clauses[i];
			if (clause.Evaluate(text, argument, valueIndex))
			{
				return clause.Value.GetValue(valueIndex);
			}
		}
		if (DefaultClause != null)
		{
			return DefaultClause.Value.GetValue(valueIndex);
		}
		if (fieldValue != null)
		{
			// The saved raw field value is converted to a number, with zero as the fallback.
			return AppHelpers.ToDoubleOrZero(fieldValue);
		}
		return 0.0;
	}

	/// <summary>
	/// Parses the first CRLF-terminated line as the header expression; lineEnd returns that line's
	/// end position, or -1 when there is no line break.
	/// </summary>
	internal bool TryParseHeader(string definition, out int lineEnd)
	{
		lineEnd = definition.IndexOf("\r\n");
		if (lineEnd > 0)
		{
			string header = definition.Substring(0, lineEnd).Trim();
			// A header that contains "Condition" or "if" anywhere, in any case, is rejected before
			// it is parsed.
			if (header.IndexOf("Condition", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				return false;
			}
			if (header.IndexOf("if", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				return false;
			}
			Parser = new AttributeNode(FileKind);
			Parser.ParseText(header);
			if (Parser.HasError())
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Splits an optional operator prefix from condition, parses the rest as the operand, and
	/// parses valueText as an expression or a function, according to valueIsExpression. For
	/// example, "&gt;= 5" gives Option3 with operand "5"; "&lt;&gt;x" gives Option1; and a bare "7"
	/// means = 7.
	/// </summary>
	internal bool AddClause(string condition, string valueText, bool valueIsExpression, out string error)
	{
		error = null;
		Clause clause = new Clause(this);
		int num = 0;
		condition = condition.Trim();
		valueText = valueText.Trim();
		// The trailing space is part of the test, so "LIKE" without a following space is parsed as
		// an ordinary operand.
		if (condition.StartsWith("LIKE ", StringComparison.InvariantCultureIgnoreCase))
		{
			clause.Operator = StatusKind.Option6;
			num = 5;
		}
		else if (condition.Length > 0 && condition[num] == '=')
		{
			clause.Operator = StatusKind.Option0;
			num++;
		}
		else if (condition.Length > 0 && condition[num] == '<')
		{
			num++;
			if (num < condition.Length && condition[num] == '=')
			{
				clause.Operator = StatusKind.Option5;
				num++;
			}
			else if (num < condition.Length && condition[num] == '>')
			{
				clause.Operator = StatusKind.Option1;
				num++;
			}
			else
			{
				clause.Operator = StatusKind.Option4;
			}
		}
		else if (condition.Length > 0 && condition[num] == '>')
		{
			num++;
			if (num < condition.Length && condition[num] == '=')
			{
				clause.Operator = StatusKind.Option3;
				num++;
			}
			else
			{
				clause.Operator = StatusKind.Option2;
			}
		}
		else
		{
			clause.Operator = StatusKind.Option0;
		}
		if (num > 0)
		{
			condition = condition.Substring(num);
		}
		bool isDefault;
		// A condition of "default", even after an operator prefix, makes the default clause; a
		// later default replaces an earlier one.
		if (!(isDefault = AppHelpers.EqualsIgnoreCaseTrimmed(condition, "default")))
		{
			AttributeNode termParser = new AttributeNode(FileKind);
			clause.Operand = termParser.ParseTerm(condition, FileKind);
			if (termParser.HasError())
			{
				error = termParser.ErrorMessage();
				return false;
			}
		}
		if (valueIsExpression)
		{
			clause.Value = new AttributeNode(FileKind);
		}
		else
		{
			clause.Value = new FunctionParser();
		}
		clause.Value.ParseText(valueText);
		if (clause.Value.HasError())
		{
			error = clause.Value.ErrorMessage();
			return false;
		}
		// The clause is stored only after both the operand and the value have parsed without
		// errors.
		if (isDefault)
		{
			DefaultClause = clause;
		}
		else
		{
			Clauses.Add(clause);
		}
		return true;
	}
}
