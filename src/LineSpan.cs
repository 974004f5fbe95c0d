/// <summary>
/// A highlighted stretch of an input line: its start offset, its length, and the index of the
/// field it covers (method_0, method_1, method_2). When two section groups are compared, a span
/// also marks one block of changed lines: int_2 and int_4 are its first line and line count in
/// the first group, int_3 and int_5 in the second.
/// </summary>
public class LineSpan
{
	private readonly int offset;

	private readonly int length;

	private readonly int field;

	public int int_2;

	public int int_3;

	public int int_4;

	public int int_5;

	public LineSpan(int offset, int length, int field)
	{
		this.offset = offset;
		this.length = length;
		this.field = field;
	}

	public int method_0()
	{
		return this.offset;
	}

	public int method_1()
	{
		return this.length;
	}

	public int method_2()
	{
		return this.field;
	}
}
