/// <summary>
/// Holds an identifier and a title, reachable both as internal fields and through plain get and set
/// methods.
/// </summary>
internal class OperationOption
{
	internal string Identifier;

	internal string Title;

	public string GetIdentifier()
	{
		return Identifier;
	}

	public void SetIdentifier(string value)
	{
		Identifier = value;
	}

	public string GetTitle()
	{
		return Title;
	}

	public void SetTitle(string value)
	{
		Title = value;
	}
}
