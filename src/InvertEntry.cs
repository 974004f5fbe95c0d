/// <summary>
/// Holds a numeric value together with a name and label.
/// </summary>
internal class InvertEntry
{
	internal double Value;

	internal string Name;

	internal string Label;
}
