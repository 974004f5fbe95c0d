/// <summary>
/// Names under which the main window reaches the radar project panel.
/// </summary>
public partial class ProjectControl
{
	/// <summary>
	/// Lets the radar project go when the main project closes: the download stops, the file list
	/// and the copied store are cleared.
	/// </summary>
	internal void DetachRapProject() => this.ResetFileList();

	/// <summary>Text of the radar status panel; the same as StatusMessage.</summary>
	internal string StatusText
	{
		set { this.StatusMessage = value; }
	}
}
