/// <summary>
/// Implements both provider interfaces with no data: the getters return null and Load does nothing.
/// </summary>
internal class NullProductInfo : IIndexedNameProvider, INameProvider
{
	public string[] GetNames()
	{
		return null;
	}

	public void Load(IAction action)
	{
	}

	public string GetNameAt(int index)
	{
		return null;
	}

	public string GetSelectedName()
	{
		return null;
	}
}
