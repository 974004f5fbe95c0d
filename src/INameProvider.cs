/// <summary>
/// Loads names with an IAction and returns them as a string array.
/// </summary>
public interface INameProvider
{
	void Load(IAction action);

	string[] GetNames();
}
