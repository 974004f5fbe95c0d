/// <summary>
/// Enum with five values numbered 0 to 4; the default value is Value0.
/// </summary>
public enum DragState
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2,
	Value3 = 3,
	Value4 = 4
}
