/// <summary>
/// Value access by row and column, with a bool-returning setter and a size.
/// </summary>
public interface IGrid
{
	int GetSize();

	object GetValue(int row, int column);

	bool TrySetValue(int row, int column, object value);
}
