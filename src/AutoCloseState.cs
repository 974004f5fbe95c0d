using System.Windows.Forms;
using ScintillaNET;

/// <summary>The editor and key press of FormScripts' automatic closing of brackets and quotes.</summary>
internal struct AutoCloseState
{
	public Scintilla Editor;

	public KeyEventArgs KeyArgs;
}
