using System.Text;

/// <summary>
/// One condition of the query builder: attribute (Attribute), operator (Operator) and value
/// (Value), with its connector to the previous condition (AND or OR), NOT, opening and closing
/// brackets, quotes around the value and square brackets around the attribute. ToString gives
/// the text FormBuildQuery.TryParseCondition reads back, e.g. "AND NOT ([Depth] &gt;= '2')".
/// </summary>
internal class QueryCondition
{
	public string Attribute;

	public string Operator;

	public string Value;

	private bool and;

	private bool or;

	private bool not;

	private bool openBracket;

	private bool closeBracket;

	private bool quoted;

	private bool fieldBrackets;

	/// <summary>A condition; the connector, NOT, brackets and quotes are taken from flags when given.</summary>
	public QueryCondition(string attribute, string op, string value, QueryCondition flags)
	{
		this.Attribute = attribute;
		this.Operator = op;
		this.Value = value;
		if (flags != null)
		{
			this.and = flags.and;
			this.or = flags.or;
			this.not = flags.not;
			this.openBracket = flags.openBracket;
			this.closeBracket = flags.closeBracket;
			this.quoted = flags.quoted;
			this.fieldBrackets = flags.fieldBrackets;
		}
	}

	/// <summary>Joined to the previous condition with AND.</summary>
	public bool IsAnd()
	{
		return this.and;
	}

	public void SetAnd(bool value)
	{
		this.and = value;
	}

	/// <summary>Joined to the previous condition with OR.</summary>
	public void SetOr(bool value)
	{
		this.or = value;
	}

	public void SetNot(bool value)
	{
		this.not = value;
	}

	/// <summary>Opens a bracket before the condition.</summary>
	public void SetOpenBracket(bool value)
	{
		this.openBracket = value;
	}

	/// <summary>Closes a bracket after the condition.</summary>
	public void SetCloseBracket(bool value)
	{
		this.closeBracket = value;
	}

	/// <summary>The value is quoted (text and date fields).</summary>
	public void SetQuoted(bool value)
	{
		this.quoted = value;
	}

	/// <summary>The attribute is written in square brackets.</summary>
	public void SetFieldBrackets(bool value)
	{
		this.fieldBrackets = value;
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		if (this.and)
		{
			builder.Append(FormBuildQuery.AndKeyword).Append(' ');
		}
		else if (this.or)
		{
			builder.Append(FormBuildQuery.OrKeyword).Append(' ');
		}
		if (this.not)
		{
			builder.Append(FormBuildQuery.NotKeyword).Append(' ');
		}
		if (this.openBracket)
		{
			builder.Append('(');
		}
		builder.Append(this.fieldBrackets ? "[" + this.Attribute + "]" : this.Attribute);
		builder.Append(' ').Append(this.Operator).Append(' ');
		builder.Append(this.quoted ? "'" + this.Value + "'" : this.Value);
		if (this.closeBracket)
		{
			builder.Append(')');
		}
		return builder.ToString();
	}
}
