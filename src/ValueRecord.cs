/// <summary>
/// Pairs a settable label with a six-element float array made at construction.
/// </summary>
class ValueRecord
{
	internal const int SlotCount = 5;

	private string label;

	internal float[] Values;

	internal string Label
	{
		get
		{
			return label;
		}
		set
		{
			label = value;
		}
	}

	internal ValueRecord()
	{
		Values = new float[6];
	}
}
