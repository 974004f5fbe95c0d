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

	internal ShapeList class232_0 => this.items;

	internal ShapeList Items => this.items;

	internal ShapeList ItemList => this.items;

	internal ShapeList itemList => this.items;

	internal int method_2() => base.SelectedIndex();

	internal int GetSelectedIndex() => base.SelectedIndex();

	internal void method_3(int index) => base.SelectedIndex(index);

	internal void SetSelectedIndex(int index) => base.SelectedIndex(index);

	internal void method_5(string text) => this.ApplyText(text);

	internal void SelectText(string text) => this.ApplyText(text);

	internal void SelectByText(string text) => this.ApplyText(text);

	internal void method_18(EventHandler handler) => base.SelectedIndexChanged(handler);

	internal void AddSelectedIndexChangedHandler(EventHandler handler) => base.SelectedIndexChanged(handler);

	/// <summary>
	/// The text shown greyed while nothing is selected.
	/// </summary>
	internal void SetEmptyText(string text) => base.Caption(text);

	internal string GetEmptyText() => base.Caption();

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
