/// <summary>
/// Minimal contract pairing Run and Cancel, both taking no arguments.
/// </summary>
internal interface IRunnable
{
	void Run();

	void Cancel();
}
