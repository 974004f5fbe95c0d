/// <summary>
/// Extends INameProvider with name lookup by index and the selected name.
/// </summary>
public interface IIndexedNameProvider : INameProvider
{
	string GetNameAt(int index);

	string GetSelectedName();
}
