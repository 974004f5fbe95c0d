using System.Windows.Forms;

internal partial class Control7
{
	/// <summary>The panel this line belongs to (the documents list); set by the main window.</summary>
	internal Control Source { get; set; }
}
