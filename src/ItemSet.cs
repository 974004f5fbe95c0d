/// <summary>
/// Struct with an id, an index array defaulting to null, and an enabled flag.
/// </summary>
public struct ItemSet
{
	public int Id;

	public int[] Indexes;

	public bool Enabled;
}
