/// <summary>
/// State contract with IsActive, Start and Stop, all taking no arguments.
/// </summary>
internal interface IStateful
{
	bool IsActive();

	void Start();

	void Stop();
}
