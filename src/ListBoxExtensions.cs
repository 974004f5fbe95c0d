/*
 * Bulk helpers: check or uncheck every list item, and add commands through
 * OwnedCommandCollection's own AddCommands when the collection is one, else with AddRange.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public static class ListBoxExtensions
{
	public static void SetAllChecked(this NListBox listBox, bool isChecked)
	{
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			listBox.Items[i].Checked = isChecked;
		}
	}

	public static void AddCommands(this NCommandCollection commandCollection, params NCommand[] commands)
	{
		if (commandCollection is OwnedCommandCollection)
		{
			((OwnedCommandCollection)commandCollection).AddCommands(commands);
		}
		else
		{
			commandCollection.AddRange(commands);
		}
	}
}
