/// <summary>
/// Enum with six values numbered 0 to 5; the default value is Value0.
/// </summary>
public enum PrintQuality
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2,
	Value3 = 3,
	Value4 = 4,
	Value5 = 5
}
