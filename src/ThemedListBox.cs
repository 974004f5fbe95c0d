/*
 * A list box base that, outside design mode, takes its row height and image size from layout
 * helpers and attaches a tooltip handler. It uses a check-box renderer and adds bulk adding and
 * removal of selected items.
 */
using System;
using System.Runtime.CompilerServices;
using Nevron.UI.WinForm.Controls;

public class ThemedListBox : NListBox
{
	public ThemedListBox()
	{
		if (!base.DesignMode)
		{
			ItemHeight = LayoutHelpers.ButtonHeight;
			ImageSize = AppHelpers.ScaleSize(ImageSize);
			new ItemTooltipHandler(this);
		}
	}

	protected override NListBoxRenderer CreateRendererCore()
	{
		return new ListBoxCheckRenderer(this);
	}

	internal void AddItems(object[] items)
	{
		BeginUpdate();
		Items.AddRange(items);
		EndUpdate();
	}

	internal void RemoveSelectedItems()
	{
		if (Items.Count == 0 || SelectedIndices.Count == 0)
		{
			return;
		}
		int[] array = new int[SelectedIndices.Count];
		for (int i = 0; i < SelectedIndices.Count; i++)
		{
			array[i] = SelectedIndices[i];
		}
		Array.Sort(array);
		// Removing from the highest index down keeps the remaining indices valid; for example,
		// with 1 and 3 selected, 3 is removed before 1.
		for (int i = array.Length - 1; i >= 0; i--)
		{
			Items.RemoveAt(array[i]);
		}
	}
}
