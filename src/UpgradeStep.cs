/// <summary>
/// Base for upgrade steps run through IRunnable: Run calls Execute and Cancel calls Undo, both
/// no-ops unless overridden. Project returns the ReportBuilder passed to the constructor.
/// </summary>
internal abstract class UpgradeStep : IRunnable
{
	private ReportBuilder project;

	[System.Runtime.CompilerServices.SpecialName]
	internal ReportBuilder Project()
	{
		return project;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetProject(ReportBuilder value)
	{
		project = value;
	}

	internal UpgradeStep(ReportBuilder builder)
	{
		SetProject(builder);
	}

	internal virtual void Execute()
	{
	}

	internal virtual void Undo()
	{
	}

	void IRunnable.Run()
	{
		Execute();
	}

	void IRunnable.Cancel()
	{
		Undo();
	}
}
