/// <summary>
/// Other names under which callers reach a list item's text and value.
/// </summary>
public partial class ListItem
{
	internal string method_0() => GetText();

	internal void method_1(string value) => SetText(value);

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
