/*
 * Holds a column's title, index, color ramp, items and style; items start empty.
 */
using System.Collections.Generic;

public class ColumnInfo3
{
	public string Title;

	public int Index;

	public ColorRamp2 ColorRamp;

	public List<object> Items;

	public LineStyle Style;

	public ColumnInfo3()
	{
		Items = new List<object>();
		Style = LineStyle.Value0;
	}
}
