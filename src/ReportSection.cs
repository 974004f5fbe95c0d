/// <summary>
/// Enum with six values numbered 0 to 5; an unset field reads as Value0.
/// </summary>
public enum ReportSection
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2,
	Value3 = 3,
	Value4 = 4,
	Value5 = 5
}
