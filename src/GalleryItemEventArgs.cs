/*
 * Carries a gallery item and its index to handlers of gallery item events.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class GalleryItemEventArgs : EventArgs
{
	public int Index;

	public NGalleryItem Item;

	public GalleryItemEventArgs(NGalleryItem item, int index)
	{
		Index = index;
		Item = item;
	}
}
