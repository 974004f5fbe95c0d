/// <summary>
/// Enum with seven values numbered 0 to 6; the default value is Value0.
/// </summary>
public enum TextAlign
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2,
	Value3 = 3,
	Value4 = 4,
	Value5 = 5,
	Value6 = 6
}
