/*
 * Records a list box item move with its index before and after; the values are set only through
 * the constructor.
 */
using System;
using System.Runtime.CompilerServices;
using Nevron.UI.WinForm.Controls;

public class ItemMovedEventArgs : EventArgs
{
	public int OldIndex { get; private set; }

	public int NewIndex { get; private set; }

	public NListBoxItem Item { get; private set; }

	public ItemMovedEventArgs(NListBoxItem item, int oldIndex, int newIndex)
	{
		OldIndex = oldIndex;
		NewIndex = newIndex;
		Item = item;
	}
}
