/// <summary>
/// A highlighted stretch of an input line: its start offset, its length, and the index of the
/// field it covers (GetOffset, GetLength, GetField). When two section groups are compared, a span
/// also marks one block of changed lines: firstLineA and lineCountA are its first line and line count in
/// the first group, firstLineB and lineCountB in the second.
/// </summary>
public class LineSpan
{
	private readonly int offset;

	private readonly int length;

	private readonly int field;

	public int firstLineA;

	public int firstLineB;

	public int lineCountA;

	public int lineCountB;

	public LineSpan(int offset, int length, int field)
	{
		this.offset = offset;
		this.length = length;
		this.field = field;
	}

	public int GetOffset()
	{
		return this.offset;
	}

	public int GetLength()
	{
		return this.length;
	}

	public int GetField()
	{
		return this.field;
	}
}
