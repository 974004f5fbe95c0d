/// <summary>
/// Other names under which callers reach a list item's text and value.
/// </summary>
public partial class ListItem
{
	internal object object_0
	{
		get { return Value; }
		set { Value = value; }
	}

	internal object Tag
	{
		get { return Value; }
		set { Value = value; }
	}
}
