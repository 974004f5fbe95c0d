/*
 * A text entry in a ShapeList that carries an arbitrary Value, its position (index) and its owning
 * list. Changing the text repaints the owner's row when the item belongs to a list at a valid
 * index. Sorting compares the text of items.
 */
using System;

public partial class ListItem : IComparable
{
	private string text;

	private int index;

	internal object Value;

	internal ShapeList Owner;

	internal string GetText()
	{
		return this.text;
	}

	/// <summary>
	/// Repaints only when the text actually changes and the item belongs to a list at a
	/// non-negative index.
	/// </summary>
	internal void SetText(string value)
	{
		if (this.text != value)
		{
			this.text = value;
			if (this.Owner != null && this.GetIndex() >= 0)
			{
				this.Owner.RefreshRow(this.GetIndex());
			}
		}
	}

	public int GetIndex()
	{
		return this.index;
	}

	internal void SetIndex(int value)
	{
		this.index = value;
	}

	/// <summary>
	/// A null value leaves the text null.
	/// </summary>
	public ListItem(object value)
	{
		this.Value = value;
		if (value != null)
		{
			this.SetText(value.ToString());
		}
	}

	public override string ToString()
	{
		return this.GetText();
	}

	int IComparable.CompareTo(object obj)
	{
		return this.CompareItem(obj);
	}

	/// <summary>
	/// An item with null text sorts first against anything; non-ListItem objects sort after this
	/// item. Otherwise the result is string.CompareTo on the two texts.
	/// </summary>
	protected int CompareItem(object obj)
	{
		if (this.GetText() == null)
		{
			return -1;
		}
		if (obj is ListItem)
		{
			return this.GetText().CompareTo(((ListItem)obj).GetText());
		}
		return 1;
	}
}
