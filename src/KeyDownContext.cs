using System.Windows.Forms;

/// <summary>The key press FormScripts.HandleKeyDown passes on to its shortcut handling.</summary>
internal struct KeyDownContext
{
	public KeyEventArgs KeyArgs;

	public FormScripts Owner;

	public object Sender;
}
