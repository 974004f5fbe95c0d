/*
 * Describes a dropped list view row: OldIndex is read from the row on creation, and NewIndex is
 * set by the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Nevron.Graphics;
using Nevron.Presentation.DocumentModel;

internal class ItemDroppedEventArgs : EventArgs
{
	internal System.Windows.Forms.ListViewItem Item;

	internal int OldIndex;

	internal int NewIndex;

	internal ItemDroppedEventArgs(System.Windows.Forms.ListViewItem item)
	{
		Item = item;
		OldIndex = item.Index;
	}
}
