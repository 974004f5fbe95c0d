/// <summary>
/// Enum with three values numbered 0 to 2; an unset field reads as Value0.
/// </summary>
public enum DrawMode2
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2
}
