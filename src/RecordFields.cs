/// <summary>
/// Holds five strings taken by position from an array; an array shorter than five leaves all of
/// them null.
/// </summary>
internal class RecordFields
{
	internal const int FieldCount = 5;

	internal string Name;

	internal string Kind;

	internal string Unit;

	internal string Source;

	internal string Note;

	internal RecordFields(string[] values)
	{
		if (values.Length >= 5)
		{
			Name = values[0];
			Kind = values[1];
			Unit = values[2];
			Source = values[3];
			Note = values[4];
		}
	}

	public override string ToString()
	{
		return Name + " : " + Kind;
	}
}
