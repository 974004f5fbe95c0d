/// <summary>
/// Enum with four values numbered 0 to 3; an unset field reads as Value0.
/// </summary>
public enum ProcessStage
{
	Value0 = 0,
	Value1 = 1,
	Value2 = 2,
	Value3 = 3
}
