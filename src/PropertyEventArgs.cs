using System;

/// <summary>
/// Event data of CustomProperty's GetValue and SetValue: the row asked about, and one value slot.
/// On SetValue the slot holds the new value; a GetValue handler puts the value to show into it.
/// </summary>
public class PropertyEventArgs : EventArgs
{
	private readonly CustomPropertyItem property;

	private object value;

	public PropertyEventArgs(CustomPropertyItem property, object value)
	{
		this.property = property;
		this.value = value;
	}

	public CustomPropertyItem GetProperty()
	{
		return property;
	}

	public CustomPropertyItem GetPropertyItem()
	{
		return property;
	}

	public object GetValue()
	{
		return value;
	}

	public object GetNewValue()
	{
		return value;
	}

	public object GetChangedValue()
	{
		return value;
	}

	public void SetValue(object value)
	{
		this.value = value;
	}

	public void SetChangedValue(object value)
	{
		this.value = value;
	}
}
