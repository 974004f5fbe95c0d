/// <summary>
/// Struct pairing a string key with a string value; both default to null.
/// </summary>
public struct NameValue
{
	public string Key;

	public string Value;
}
