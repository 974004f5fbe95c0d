/// <summary>
/// Pairs a start Angle with an end Angle in one value type.
/// </summary>
public struct RangePair
{
	public Angle Start;

	public Angle End;
}
