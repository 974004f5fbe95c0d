/// <summary>
/// Plain list entry whose shown text in list controls is DisplayText.
/// </summary>
public class ListItem2
{
	public string Id;

	public string Name;

	public string Description;

	public string Path;

	public string DisplayText;

	public override string ToString()
	{
		return DisplayText;
	}
}
