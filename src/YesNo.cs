/// <summary>
/// Two-valued enum, 0 and 1; the default value is Value0.
/// </summary>
public enum YesNo
{
	Value0 = 0,
	Value1 = 1
}
