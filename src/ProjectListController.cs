/// <summary>
/// The owner of the project list that the project information pane acts on: its commands rename,
/// move, remove from the list or delete the selected project, and are enabled from the selection.
/// </summary>
internal interface ProjectListController
{
	void RenameProject(Backstage backstage);

	void MoveProject(Backstage backstage);

	void RemoveProject();

	void DeleteProject(Backstage backstage);

	/// <summary>Whether rename and delete apply to the selection, and the kind of the selected entry.</summary>
	void GetCommandStates(out bool renameEnabled, out bool deleteEnabled, out ReportSection location);
}
