public partial class ProfileRenderer
{
	/// <summary>
	/// The caption of the current result line in the run legend: the active scenario's name, or
	/// the base scenario's when none is active (as DrawHglLegend writes it).
	/// </summary>
	private string GetHglLegendText()
	{
		string text = MainForm.Project.BaseScenarioName;
		if (MainForm.Project.TryGetScenario(MainForm.Project.ActiveScenarioName, out var scenario))
		{
			text = scenario.DisplayName;
		}
		return text;
	}
}
