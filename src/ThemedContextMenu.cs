/*
 * Context menu strip with the palette's menu background, drawn by a ThemedMenuRenderer over a
 * ThemedColorTable.
 */
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ThemedContextMenu : ContextMenuStrip
{
	internal ThemedContextMenu()
	{
		this.BackColor = NUIManager.Palette.Menu;
		this.Renderer = new ThemedMenuRenderer(new ThemedColorTable());
	}
}
