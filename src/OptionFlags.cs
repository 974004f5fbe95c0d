using System;

/// <summary>
/// Bit flags 1, 2 and 4 combine with OR; 0 means none set, 7 all three.
/// </summary>
[Flags]
public enum OptionFlags
{
	Option0 = 1,
	Option1 = 2,
	Option2 = 4
}
