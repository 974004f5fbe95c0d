using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Other names under which callers reach the list control's members, and the list settings that
/// the forms set up.
/// </summary>
public partial class ItemGridControl
{
	/// <summary>
	/// Least width of the drop-down list; the list is never narrower than the control.
	/// </summary>
	private int dropDownWidth;

	private bool editable;

	private ImageList imageList;

	internal void SetDropDownWidth(int width)
	{
		this.dropDownWidth = width;
	}

	internal void SetSorted(bool sorted)
	{
		this.items.Sorted = sorted;
	}

	internal void SetEditable(bool value)
	{
		this.editable = value;
	}

	internal void SetListBackColor(Color color)
	{
		this.itemGrid.BackgroundColor = color;
		this.itemGrid.DefaultCellStyle.BackColor = color;
	}

	internal void SetImageList(ImageList images)
	{
		this.imageList = images;
	}
}
