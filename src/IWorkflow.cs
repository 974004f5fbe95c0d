/// <summary>
/// Lifecycle contract with Begin, Pause, Resume and Finish, all argument-free.
/// </summary>
internal interface IWorkflow
{
	void Begin();

	void Pause();

	void Resume();

	void Finish();
}
