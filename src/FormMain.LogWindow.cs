/// <summary>
/// The window that messages go to instead of a modal editor.
/// </summary>
public partial class FormMain
{
	/// <summary>
	/// The script output console, or null when the scripts panel has not been created.
	/// </summary>
	internal PCSWMM.Scripts.ConsoleOutput GetLogWindow()
	{
		return scriptsForm?.consoleWriter;
	}
}
