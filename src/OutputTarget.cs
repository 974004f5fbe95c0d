/// <summary>
/// Holds an output file path; executing it as an action does nothing.
/// </summary>
internal class OutputTarget : IAction
{
	public string FilePath;

	public OutputTarget(string filePath)
	{
		FilePath = filePath;
	}

	void IAction.Execute()
	{
	}
}
