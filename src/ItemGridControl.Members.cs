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

	internal void method_9(int width) => this.SetDropDownWidth(width);

	internal void SetDropDownWidth(int width)
	{
		this.dropDownWidth = width;
	}

	internal void method_13(bool sorted) => this.SetSorted(sorted);

	internal void SetSorted(bool sorted)
	{
		this.items.Sorted = sorted;
	}

	internal void method_15(bool value) => this.SetEditable(value);

	internal void SetEditable(bool value)
	{
		this.editable = value;
	}

	internal void method_17(Color color) => this.SetListBackColor(color);

	internal void SetListBackColor(Color color)
	{
		this.itemGrid.BackgroundColor = color;
		this.itemGrid.DefaultCellStyle.BackColor = color;
	}

	internal void method_11(ImageList images) => this.SetImageList(images);

	internal void SetImageList(ImageList images)
	{
		this.imageList = images;
	}
}
